/*
 * Sends HTTP POST, GET, PUT and DELETE requests, uploads files as multipart form data and
 * downloads response bodies to disk, returning response text, a parsed upload result or a saved
 * file path. Callers describe a request with a list of key/value pairs: keys starting with _HEAD_,
 * _Authorization_ and _ContentType_ become headers, an authorization value and a content type, and
 * the remaining pairs become form fields where the verb sends a body. Most request methods also
 * append an szUserAgent pair taken from MesEngine to that list before using it. Each request
 * builds its own HttpClient, blocks on the task's Result and disposes the client in a finally
 * block. The string-array overloads pair up consecutive elements into that list, and the methods
 * taking synA run the request on the calling thread when it is true or on a new background thread
 * otherwise. Most methods log failures and return an empty string instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using net.Yw.cmlog.log;
using System.Threading;

namespace com.rallarex.working.tool
{
    /// <summary>
    /// Every member is static and keeps no per-request state; each call creates its own HttpClient,
    /// so concurrent calls from the background threads started below never share a client.
    /// </summary>
    public class YwHttpWorker
    {

        /// <summary>
        /// One logger serves every method; request parameter lists are logged through printKeyVal,
        /// which masks authorization and cookie values.
        /// </summary>
        private static Log LOG = LogFactory.getLog(typeof(YwHttpWorker));

        private static Encoding utf8 = Encoding.GetEncoding("UTF-8");
        private static Encoding gbk = Encoding.GetEncoding("GBK");

        /// <summary>
        /// Sends with request and response logging on. The list passed in is changed in place: an
        /// szUserAgent pair is appended to it on every call, so a reused list grows by one entry
        /// each time.
        /// </summary>
        public static string Post(string url, string restfullJson, List<KeyValuePair<string, string>> paramList)
        {
            return Post(url, restfullJson, paramList, true);
        }
        /// <summary>
        /// Returns the response body, or the status code name and reason phrase when the body is
        /// blank, or an empty string when anything throws, including a malformed URL, a header
        /// value the headers collections reject or the 5 second timeout. A non-success status that
        /// comes with a body is returned exactly like a success, so the string alone does not tell
        /// them apart. showLog only silences the request and response debug lines; errors are
        /// logged either way.
        /// </summary>
        public static string Post(string url, string restfullJson, List<KeyValuePair<string, string>> paramList, bool showLog)
        {
            HttpClient client = null;
            try
            {
                bool usingCookie = false;
                // A null list is replaced so that the szUserAgent pair can always be appended,
                // which also keeps the form branch below from ever seeing an empty list.
                if (paramList == null) 
                {
                    paramList = new List<KeyValuePair<string, string>>();
                }
                paramList.Add(new KeyValuePair<string, string>("szUserAgent", MesEngine.Get_szUserAgent()));

                ByteArrayContent content = null;

                // A nonblank JSON string becomes the whole body and no pairs are sent as form
                // fields, but _HEAD_, _Authorization_ and _ContentType_ pairs are still applied by
                // the loop further down.
                if (!string.IsNullOrWhiteSpace(restfullJson))
                {
                    content = new StringContent(restfullJson);
                    MediaTypeHeaderValue media = new MediaTypeHeaderValue("application/json");
                    media.CharSet = "UTF-8";
                    content.Headers.ContentType = media;
                } 
                else if (paramList != null && paramList.Count > 0)
                {
                    // Because szUserAgent was just appended, this branch always runs when there is
                    // no JSON, so content is never null when the header loop uses it. Each pair is
                    // URL-encoded as key=value&. Example: pairs a=1 and b="x y" give
                    // "a=1&b=x+y&szUserAgent=<encoded value>&" before the final ampersand is
                    // trimmed.
                    string httpRestfullBuilderStr = "";
                    foreach (KeyValuePair<string, string> kv in paramList)
                    {
                        // IndexOf(...) != 0 is a prefix test: only keys that begin with _HEAD_ or
                        // _Authorization_ are left out, so _ContentType_ entries and szUserAgent
                        // are still sent as fields.
                        if (kv.Key.IndexOf("_HEAD_") != 0 && kv.Key.IndexOf("_Authorization_") != 0)
                        {
                            httpRestfullBuilderStr += string.Format("{0}={1}&", System.Web.HttpUtility.UrlEncode(kv.Key), System.Web.HttpUtility.UrlEncode(kv.Value));
                        }
                    }
                    // Drops the ampersand left after the last pair.
                    if (httpRestfullBuilderStr.Length > 0 && httpRestfullBuilderStr.Substring(httpRestfullBuilderStr.Length - 1, 1) == "&")
                    {
                        httpRestfullBuilderStr = httpRestfullBuilderStr.Remove(httpRestfullBuilderStr.Length - 1);
                    }

                    content = new StringContent(httpRestfullBuilderStr, Encoding.UTF8);
                    // StringContent with an encoding already sets text/plain with charset utf-8,
                    // and Content-Type holds a single value, so the old one has to be removed
                    // before the form type is added; the new value carries no charset.
                    content.Headers.Remove("Content-Type");
                    content.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
                }

                // If several _Authorization_ pairs are given, the last one wins; it is applied
                // only after the client exists.
                string AuthorizationStr = "";
                // Header names that the content headers collection refuses, such as request-only
                // headers, are collected here and added to the client's default request headers
                // once the client has been created.
                List<KeyValuePair<string, string>> requestHeads = new List<KeyValuePair<string, string>>();
                foreach (KeyValuePair<string, string> kv in paramList)
                {
                    string _key = kv.Key;
                    string _value = kv.Value;
                    // Example: the key _HEAD_X-Token becomes the header name X-Token with the
                    // pair's value.
                    if (_key.IndexOf("_HEAD_") == 0)
                    {
                        string hhead = _key.Replace("_HEAD_", "");
                        // The content collection is tried first so that entity headers travel with
                        // the body; a header it accepts is not added to the request headers as
                        // well.
                        if (!content.Headers.TryAddWithoutValidation(hhead, _value))
                        {
                            requestHeads.Add(new KeyValuePair<string, string>(hhead, _value));
                        }
                        if (hhead.Equals("Cookie"))
                        {
                            usingCookie = true;
                        }
                    }

                    if (_key.IndexOf("_Authorization_") == 0)
                    {
                        AuthorizationStr = _value;
                    }


                    // _ContentType_ replaces the body's content type. Example: "text/plain;
                    // charset=GBK" splits into "text/plain" and " charset=GBK", giving text/plain
                    // with charset GBK. A value without ';' keeps charset UTF-8, a value with two
                    // or more ';' keeps only the part before the first one with charset UTF-8, and
                    // a blank value means JSON with UTF-8.
                    if (_key.IndexOf("_ContentType_") == 0)
                    {
                        if (string.IsNullOrWhiteSpace(_value))
                        {
                            _value = "application/json; charset=UTF-8";
                        }
                        string[] cSplit = _value.Split(';');
                        string _content_type_str = "";
                        string _content_charset_str = "UTF-8";
                        if (cSplit.Length == 2)
                        {
                            _content_type_str = cSplit[0];
                            _content_charset_str = cSplit[1];
                            _content_charset_str = _content_charset_str.Replace("charset=", "").Trim();
                        }
                        else
                        {
                            _content_type_str = cSplit[0];
                        }
                        MediaTypeHeaderValue media = new MediaTypeHeaderValue(_content_type_str);
                        media.CharSet = _content_charset_str;
                        content.Headers.ContentType = media;
                    }
                }

                // A Cookie header from the caller switches to a handler with UseCookies off, so
                // the handler does not manage cookies itself and the header is sent as given. The
                // client is created only now because this flag is known only after the loop.
                if (usingCookie)
                {
                    HttpClientHandler clientHandler = new HttpClientHandler { UseCookies = false };
                    client = new HttpClient(clientHandler);
                }
                else
                {
                    client = new HttpClient();
                }
                // Add validates names and values, so a malformed request header throws here and
                // the method returns an empty string.
                foreach (KeyValuePair<string, string> kv in requestHeads)
                {
                    client.DefaultRequestHeaders.Add(kv.Key, kv.Value);
                }


                if (!string.IsNullOrWhiteSpace(AuthorizationStr))
                {
                    // Example: "Bearer abc" splits into scheme Bearer and parameter abc. A value
                    // with no space, or with more than one space, is sent whole as the parameter
                    // of a Basic scheme.
                    string[] authorSplit = AuthorizationStr.Split(' ');
                    if (authorSplit.Length == 2)
                    {
                        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(authorSplit[0], authorSplit[1]);
                    }
                    else
                    {
                        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", AuthorizationStr);
                    }
                }
                // Sending the request and buffering the response must finish within 5 seconds; a
                // timeout surfaces as an exception from Result and ends in the catch below.
                client.Timeout = TimeSpan.FromMilliseconds(5000);

                // Both branches write the same text apart from a trailing newline; printKeyVal
                // masks secrets before they reach the log.
                if (!string.IsNullOrWhiteSpace(restfullJson))
                {
                    if (showLog)
                        LOG.debug("POST : {0} \n {1} \n",url,printKeyVal(paramList));
                }
                else
                {
                    if(showLog)
                        LOG.debug("POST : {0} \n {1}", url, printKeyVal(paramList));
                }

                // A relative or malformed URL makes the Uri constructor throw, which ends in an
                // empty string. The path and query only tag the response log line.
                Uri requestUri = new Uri(url);
                var _path_and_query = requestUri.PathAndQuery;
                // Every request also carries the fixed user-agent Mozilla/5.0, alongside the
                // szUserAgent form field.
                client.DefaultRequestHeaders.Add("user-agent", "Mozilla/5.0");

                // Result blocks the calling thread until the response body is buffered; failures
                // arrive wrapped in an AggregateException, which the catch logs in full.
                var result = client.PostAsync(requestUri, content).Result;

                string httpResult = result.Content.ReadAsStringAsync().Result;

                // Example: an empty 404 response gives "NotFound" followed by the server's reason
                // phrase, such as "NotFound Not Found".
                if (string.IsNullOrWhiteSpace(httpResult))
                {
                    httpResult = result.StatusCode.ToString()+" "+result.ReasonPhrase;
                }

                if(showLog)
                    LOG.debug("[{1}] RESP : {0}", httpResult, _path_and_query);
                return httpResult;
            }
            catch (Exception e)
            {
                // Logged whether or not showLog is set.
                LOG.debug("POST " + url + " ERROR "+e.ToString());
                LOG.debug(e.StackTrace);
            }
            finally {
                // Disposing the client also disposes the handler it was built with; an error from
                // disposal is ignored so that it cannot replace the value already being returned.
                try{
                    if(client != null){
                        client.Dispose();
                    }
                }catch(Exception){

                }
            }

            // Reached only after an exception, so callers see the same empty string that the
            // background overloads return at once.
            return "";
        }
        

        /// <summary>
        /// Posts paramData as an already formatted form body through HttpWebRequest instead of
        /// HttpClient. The caller chooses the byte encoding, and no szUserAgent pair, headers or
        /// timeout are added here. Every exception is swallowed without logging, giving an empty
        /// string.
        /// </summary>
        public static string PostWebRequest(string postUrl, string paramData, Encoding dataEncode)
        {
            string ret = string.Empty;
            try
            {
                byte[] byteArray = dataEncode.GetBytes(paramData); //转化
                HttpWebRequest webReq = (HttpWebRequest)WebRequest.Create(new Uri(postUrl));
                webReq.Method = "POST";
                webReq.ContentType = "application/x-www-form-urlencoded";
                // ContentLength must equal the number of encoded bytes, not characters; with a
                // multi-byte encoding the two differ.
                webReq.ContentLength = byteArray.Length;
                Stream newStream = webReq.GetRequestStream();
                newStream.Write(byteArray, 0, byteArray.Length);//写入参数
                newStream.Close();
                HttpWebResponse response = (HttpWebResponse)webReq.GetResponse();
                // The response text is decoded with Encoding.Default, whatever dataEncode was and
                // whatever charset the server names.
                StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.Default);
                ret = sr.ReadToEnd();
                sr.Close();
                response.Close();
                newStream.Close();
            }
            catch (Exception)
            {
            }
            return ret;
        }
        /// <summary>
        /// Posts a form holding only szUserAgent and returns the subtype part of the response's
        /// Content-Type without reading the body. Returns an empty string when the response has no
        /// Content-Type or anything throws.
        /// </summary>
        public static string PostFileType(string url)
        {
            HttpClient client = null;
            try
            {
                client = new HttpClient();
                Uri requestUri = new Uri(url);

                List<KeyValuePair<string, string>> paramList = new List<KeyValuePair<string, string>>();
                paramList.Add(new KeyValuePair<string, string>("szUserAgent", MesEngine.Get_szUserAgent()));

                FormUrlEncodedContent content = new FormUrlEncodedContent(paramList);

                HttpResponseMessage result = client.PostAsync(requestUri, content).Result;

                // Parses the text form of the response message, whose header listing includes the
                // content's Content-Type line.
                String retHeadStr = result.ToString();
                if (retHeadStr.Contains("Content-Type"))
                {
                    // Example: from "Content-Type: image/png" followed by CR LF, the first cut
                    // starts at Content-Type and the second keeps the text between the first '/'
                    // and the first ';', CR or LF, giving "png". If none of those characters
                    // follow, the computed length is negative, Substring throws and the catch
                    // leads to an empty string.
                    retHeadStr = retHeadStr.Substring(retHeadStr.IndexOf("Content-Type"), retHeadStr.Length - retHeadStr.IndexOf("Content-Type"));
                    retHeadStr = retHeadStr.Substring(retHeadStr.IndexOf("/") + 1, retHeadStr.IndexOfAny(new char[] { ';', '\r', '\n' }) - retHeadStr.IndexOf("/") - 1);
                    return retHeadStr;
                }
            }
            catch (Exception ex)
            {
                LOG.debug("获取文件类型出错,{0}", ex.Message.ToString());
            }
            finally {
                if(client != null){
                    client.Dispose();
                }
            }
            return "";
        }

        /// <summary>
        /// Formats the pairs one per line as "key = value" for the logs. Values of keys starting
        /// with _Authorization_, and of the exact keys _HEAD_Cookie and _HEAD_Authorization, are
        /// shown as asterisks; other _HEAD_ values appear as given.
        /// </summary>
        public static string printKeyVal(List<KeyValuePair<string, string>> paramList)
        {
            StringBuilder stringBuilder = new StringBuilder();
            foreach (var kv in paramList)
            {
                string value = kv.Value;
                // The null check comes first so a null key is written without a masking test; only
                // these key spellings are masked, so a header such as _HEAD_cookie in another case
                // prints in full.
                if (kv.Key != null && (kv.Key.IndexOf("_Authorization_") == 0 || kv.Key == "_HEAD_Cookie" || kv.Key == "_HEAD_Authorization"))
                {
                    value = "******";
                }
                stringBuilder.Append(kv.Key).Append(" = ").Append(value).Append("\n");
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Turns alternating key and value strings into the pair list and posts it synchronously.
        /// </summary>
        private static string Post_m(string url, string restfullJson, params string[] param)
        {
            List<KeyValuePair<string, string>> paramList = new List<KeyValuePair<string, string>>();
            // Integer division then doubling rounds the count down to an even number. Example:
            // {"a","1","b"} has length 3, paramCnt becomes 2 and only (a, 1) is kept; an odd last
            // element is dropped.
            int paramCnt = param.Length / 2;
            paramCnt = paramCnt * 2;
            for (int i = 0; i < paramCnt; i += 2)
            {
                KeyValuePair<string, string> kv = new KeyValuePair<string, string>(param[i], param[i + 1]);
                paramList.Add(kv);
            }

            return Post(url, restfullJson, paramList);
        }

        /// <summary>
        /// synA is passed as false, so this starts a background request and returns an empty string
        /// at once; the response is never seen by the caller.
        /// </summary>
        public static string Post(string url, params string[] param)
        {
            return PostRestful(false, url, null, param);
        }
        /// <summary>
        /// With synA true the response text is returned; with false the request runs in the
        /// background and the result is an empty string.
        /// </summary>
        public static string Post(bool synA, string url, params string[] param)
        {
            return PostRestful(synA, url, null, param);
        }

        /// <summary>
        /// Runs in the background like the two-argument Post, sending restfullJson as the body when
        /// it is not blank.
        /// </summary>
        public static string PostRestful(string url, string restfullJson, params string[] param)
        {

            return PostRestful(false, url, restfullJson, param);
        }

        /// <summary>
        /// With synA true the request runs on the calling thread and its response text is returned.
        /// Otherwise a background thread named HttpWorker.&lt;caller's managed thread id&gt; sends
        /// it and the response is discarded, so the empty string returned here says nothing about
        /// the outcome. Background threads do not keep the process alive, so a request still
        /// running at shutdown is abandoned.
        /// </summary>
        public static string PostRestful(bool synA, string url, string restfullJson, params string[] param)
        {
            if (synA)
            {
                return Post_m(url, restfullJson, param);
            }
            int tid = Thread.CurrentThread.ManagedThreadId;

            Thread th = new Thread(delegate()
                {
                    Post_m(url, restfullJson, param);
                });
            th.Name = "HttpWorker." + tid;
            th.IsBackground = true;
            th.Start();

            return "";
        }

        /// <summary>
        /// Receives the name passed as resultSynACallBackFunction together with the response text.
        /// </summary>
        public delegate void PostCallBackDelegate(string func, string message);
        /// <summary>
        /// With synA true the response is returned directly and cb is not called. Otherwise the
        /// request runs on a new background thread, cb is handed to it as the thread's start
        /// argument, and cb is then invoked on that thread with resultSynACallBackFunction and the
        /// response, so cb must not assume it runs on the caller's thread. The empty string
        /// returned in that case is not the response.
        /// </summary>
        public static string Post(bool synA, string url, string restfullJson, List<KeyValuePair<string, string>> paramList, string resultSynACallBackFunction, PostCallBackDelegate cb)
        {
            if (synA)
            {
                return Post(url, restfullJson, paramList);
            }
            int tid = Thread.CurrentThread.ManagedThreadId;

            Thread th = new Thread(delegate(object obj)
            {
                string result = Post(url, restfullJson, paramList);
                PostCallBackDelegate _tmpcb = obj as PostCallBackDelegate;
                _tmpcb(resultSynACallBackFunction, result);
            });
            th.Name = "HttpWorker." + tid;
            th.IsBackground = true;
            th.Start(cb);
            return "";
        }


        /// <summary>
        /// Sends a GET in which only _HEAD_ and _Authorization_ pairs affect the request: no query
        /// string is built, other pairs including szUserAgent are only logged, and restfullJson is
        /// not sent but only changes the log format. The timeout is 40 seconds, against 5 for the
        /// other verbs, and request and response are always logged. Returns the body, the status
        /// text when the body is blank, or an empty string on any exception.
        /// </summary>
        public static string Get(string url, string restfullJson, List<KeyValuePair<string, string>> paramList)
        {

            HttpClient client = null;
            try
            {
                // The client must be built before headers are added to it, so the cookie decision
                // is made up front from the exact key _HEAD_Cookie; a null list means no cookies.
                bool usingCookie = paramList != null && paramList.Exists(kv => kv.Key == "_HEAD_Cookie");
                if (usingCookie)
                {
                    HttpClientHandler clientHandler = new HttpClientHandler { UseCookies = false };
                    client = new HttpClient(clientHandler);
                }
                else
                {
                    client = new HttpClient();
                }
                
                if (paramList == null)
                {
                    paramList = new List<KeyValuePair<string, string>>();
                }
                paramList.Add(new KeyValuePair<string, string>("szUserAgent", MesEngine.Get_szUserAgent()));

                string AuthorizationStr = "";
                foreach (KeyValuePair<string, string> kv in paramList)
                {
                    string _key = kv.Key;
                    string _value = kv.Value;
                    if (_key.IndexOf("_HEAD_") == 0)
                    {
                        string hhead = _key.Replace("_HEAD_", "");
                        if (hhead.Equals("Cookie"))
                        {
                            usingCookie = true;
                        }
                        // Headers go straight onto the client and Add validates them, so a
                        // content-only name such as Content-Type or a malformed value throws and
                        // the call returns an empty string.
                        client.DefaultRequestHeaders.Add(hhead, _value);
                    }

                    if (_key.IndexOf("_Authorization_") == 0)
                    {
                        AuthorizationStr = _value;
                    }


                    if (_key.IndexOf("_ContentType_") == 0)
                    {
                        if (string.IsNullOrWhiteSpace(_value))
                        {
                            _value = "application/octet-stream;charset=UTF-8";
                        }
                        string[] cSplit = _value.Split(';');
                        string _content_type_str = "";
                        string _content_charset_str = "UTF-8";
                        if (cSplit.Length == 2)
                        {
                            _content_type_str = cSplit[0];
                            _content_charset_str = cSplit[1];
                            _content_charset_str = _content_charset_str.Replace("charset=", "").Trim();
                        }
                        else
                        {
                            _content_type_str = cSplit[0];
                        }
                        MediaTypeHeaderValue media = new MediaTypeHeaderValue(_content_type_str);
                        media.CharSet = _content_charset_str;
                    }
                }

                if (!string.IsNullOrWhiteSpace(AuthorizationStr))
                {
                    string[] authorSplit = AuthorizationStr.Split(' ');
                    if (authorSplit.Length == 2)
                    {
                        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(authorSplit[0], authorSplit[1]);
                    }
                    else
                    {
                        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", AuthorizationStr);
                    }
                }
                // 40 seconds for sending and buffering the response, eight times the limit used by
                // Post, Put and Delete.
                client.Timeout = TimeSpan.FromMilliseconds(40000);

                if (!string.IsNullOrWhiteSpace(restfullJson))
                {
                    LOG.debug("GET : {0} \n {1} \n", url, printKeyVal(paramList));
                }
                else
                {
                    LOG.debug("GET : {0} \n {1}", url, printKeyVal(paramList));
                }

                Uri requestUri = new Uri(url);
                var _path_and_query = requestUri.PathAndQuery;
                client.DefaultRequestHeaders.Add("user-agent", "Mozilla/5.0");

                // No body is sent; Result blocks until the response has been buffered.
                var result = client.GetAsync(requestUri).Result;

                String httpResult = result.Content.ReadAsStringAsync().Result;
                if (string.IsNullOrWhiteSpace(httpResult))
                {
                    httpResult = result.StatusCode.ToString() + " " + result.ReasonPhrase;
                }

                LOG.debug("[{1}] RESP : {0}", httpResult, _path_and_query);
                return httpResult;
            }
            catch (Exception e)
            {
                // Logs only the message at warn level, unlike Post, which logs the whole exception
                // and stack trace.
                LOG.warn("GET " + url + " ERROR " + e.Message);
            }
            finally {
                try{
                    if(client != null){
                        client.Dispose();
                    }
                }catch(Exception){
                    
                }
            }

            return "";
        }


        /// <summary>
        /// Same threading rule as PostRestful: synA true returns the response, false sends in the
        /// background and returns an empty string at once.
        /// </summary>
        public static string GetRestful(bool synA, string url, string restfullJson, params string[] param)
        {
            if (synA)
            {
                return Get_m(url, restfullJson, param);
            }
            int tid = Thread.CurrentThread.ManagedThreadId;

            Thread th = new Thread(delegate()
            {
                Get_m(url, restfullJson, param);
            });
            th.Name = "HttpWorker." + tid;
            th.IsBackground = true;
            th.Start();

            return "";
        }

        /// <summary>
        /// Pairs alternating strings as Post_m does, dropping an odd last element, then sends the
        /// GET synchronously.
        /// </summary>
        private static string Get_m(string url, string restfullJson, params string[] param)
        {
            List<KeyValuePair<string, string>> paramList = new List<KeyValuePair<string, string>>();
            int paramCnt = param.Length / 2;
            paramCnt = paramCnt * 2;
            for (int i = 0; i < paramCnt; i += 2)
            {
                KeyValuePair<string, string> kv = new KeyValuePair<string, string>(param[i], param[i + 1]);
                paramList.Add(kv);
            }

            return Get(url, restfullJson, paramList);
        }


        /// <summary>
        /// Sends a PUT whose body is restfullJson as UTF-8 JSON when it is not blank, otherwise the
        /// form-encoded pairs. Pair handling, header placement, cookie handling and the 5 second
        /// timeout follow Post, but request and response are always logged and an error logs only
        /// its message.
        /// </summary>
        public static string Put(string url, string restfullJson, List<KeyValuePair<string, string>> paramList)
        {
            HttpClient client = null;
            try
            {
                bool usingCookie = false;

                if (paramList == null)
                {
                    paramList = new List<KeyValuePair<string, string>>();
                }
                paramList.Add(new KeyValuePair<string, string>("szUserAgent", MesEngine.Get_szUserAgent()));

                ByteArrayContent content = null;

                if (!string.IsNullOrWhiteSpace(restfullJson))
                {
                    // The constructor already sets application/json for UTF-8; the header set next
                    // gives the same type with the charset written as UTF-8.
                    content = new StringContent(restfullJson, Encoding.UTF8, "application/json");

                    MediaTypeHeaderValue media = new MediaTypeHeaderValue("application/json");
                    media.CharSet = "UTF-8";
                    content.Headers.ContentType = media;
                }
                else
                {
                    // FormUrlEncodedContent encodes the pairs, joins them with '&' and sets the
                    // form content type. Like Post it leaves out keys starting with _HEAD_ or
                    // _Authorization_ and keeps _ContentType_ entries and szUserAgent. szUserAgent
                    // was already appended, so the body is never empty.
                    content = new FormUrlEncodedContent(paramList.FindAll(kv => kv.Key.IndexOf("_HEAD_") != 0 && kv.Key.IndexOf("_Authorization_") != 0));
                }


                string AuthorizationStr = "";
                List<KeyValuePair<string, string>> requestHeads = new List<KeyValuePair<string, string>>();
                foreach (KeyValuePair<string, string> kv in paramList)
                {
                    string _key = kv.Key;
                    string _value = kv.Value;
                    if (_key.IndexOf("_HEAD_") == 0)
                    {
                        string hhead = _key.Replace("_HEAD_", "");
                        // Content headers are tried first; names the content collection refuses
                        // wait in requestHeads until the client exists.
                        if (!content.Headers.TryAddWithoutValidation(hhead, _value))
                        {
                            requestHeads.Add(new KeyValuePair<string, string>(hhead, _value));
                        }
                        if (hhead.Equals("Cookie"))
                        {
                            usingCookie = true;
                        }
                    }

                    if (_key.IndexOf("_Authorization_") == 0)
                    {
                        AuthorizationStr = _value;
                    }


                    if (_key.IndexOf("_ContentType_") == 0)
                    {
                        if (string.IsNullOrWhiteSpace(_value))
                        {
                            _value = "application/json; charset=UTF-8";
                        }
                        string[] cSplit = _value.Split(';');
                        string _content_type_str = "";
                        string _content_charset_str = "UTF-8";
                        if (cSplit.Length == 2)
                        {
                            _content_type_str = cSplit[0];
                            _content_charset_str = cSplit[1];
                            _content_charset_str = _content_charset_str.Replace("charset=", "").Trim();
                        }
                        else
                        {
                            _content_type_str = cSplit[0];
                        }
                        MediaTypeHeaderValue media = new MediaTypeHeaderValue(_content_type_str);
                        media.CharSet = _content_charset_str;
                        content.Headers.ContentType = media;
                    }
                }

                if (usingCookie)
                {
                    HttpClientHandler clientHandler = new HttpClientHandler { UseCookies = false };
                    client = new HttpClient(clientHandler);
                }
                else
                {
                    client = new HttpClient();
                }
                foreach (KeyValuePair<string, string> kv in requestHeads)
                {
                    client.DefaultRequestHeaders.Add(kv.Key, kv.Value);
                }


                if (!string.IsNullOrWhiteSpace(AuthorizationStr))
                {
                    string[] authorSplit = AuthorizationStr.Split(' ');
                    if (authorSplit.Length == 2)
                    {
                        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(authorSplit[0], authorSplit[1]);
                    }
                    else
                    {
                        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", AuthorizationStr);
                    }
                }
                // Sending and buffering the response must finish within 5 seconds, as in Post.
                client.Timeout = TimeSpan.FromMilliseconds(5000);

                if (!string.IsNullOrWhiteSpace(restfullJson))
                {
                    LOG.debug("PUT : {0} \n {1} \n", url, printKeyVal(paramList));
                }
                else
                {
                    LOG.debug("PUT : {0} \n {1}", url, printKeyVal(paramList));
                }

                Uri requestUri = new Uri(url);
                var _path_and_query = requestUri.PathAndQuery;
                client.DefaultRequestHeaders.Add("user-agent", "Mozilla/5.0");

                // Result blocks until the response has been buffered; failures end in the catch
                // below with an empty string.
                var result = client.PutAsync(requestUri, content).Result;

                String httpResult = result.Content.ReadAsStringAsync().Result;
                if (string.IsNullOrWhiteSpace(httpResult))
                {
                    httpResult = result.StatusCode.ToString() + " " + result.ReasonPhrase;
                }

                LOG.debug("[{1}] RESP : {0}", httpResult, _path_and_query);
                return httpResult;
            }
            catch (Exception e)
            {
                LOG.warn("PUT " + url + " ERROR " + e.Message);
            }
            finally {
                try{
                    if(client != null){
                        client.Dispose();
                    }
                }catch(Exception){
                    
                }
            }

            return "";
        }



        /// <summary>
        /// Same threading rule as PostRestful: synA true returns the response, false sends in the
        /// background and returns an empty string at once.
        /// </summary>
        public static string PutRestful(bool synA, string url, string restfullJson, params string[] param)
        {
            if (synA)
            {
                return Put_m(url, restfullJson, param);
            }
            int tid = Thread.CurrentThread.ManagedThreadId;

            Thread th = new Thread(delegate()
            {
                Put_m(url, restfullJson, param);
            });
            th.Name = "HttpWorker." + tid;
            th.IsBackground = true;
            th.Start();

            return "";
        }

        /// <summary>
        /// Pairs alternating strings as Post_m does, dropping an odd last element, then sends the
        /// PUT synchronously.
        /// </summary>
        private static string Put_m(string url, string restfullJson, params string[] param)
        {
            List<KeyValuePair<string, string>> paramList = new List<KeyValuePair<string, string>>();
            int paramCnt = param.Length / 2;
            paramCnt = paramCnt * 2;
            for (int i = 0; i < paramCnt; i += 2)
            {
                KeyValuePair<string, string> kv = new KeyValuePair<string, string>(param[i], param[i + 1]);
                paramList.Add(kv);
            }

            return Put(url, restfullJson, paramList);
        }



        /// <summary>
        /// Sends a DELETE built like Get: only _HEAD_ and _Authorization_ pairs reach the server,
        /// no body is sent, and the timeout is 5 seconds. Returns the body, the status text when
        /// the body is blank, or an empty string on any exception.
        /// </summary>
        public static string Delete(string url, string restfullJson, List<KeyValuePair<string, string>> paramList)
        {
            HttpClient client = null;
            try
            {
                // The cookie decision is made before the client exists, from the exact key
                // _HEAD_Cookie, because the handler choice cannot change afterwards.
                bool usingCookie = paramList != null && paramList.Exists(kv => kv.Key == "_HEAD_Cookie");

                if (usingCookie)
                {
                    HttpClientHandler clientHandler = new HttpClientHandler { UseCookies = false };
                    client = new HttpClient(clientHandler);
                }
                else
                {
                    client = new HttpClient();
                }



                if (paramList == null)
                {
                    paramList = new List<KeyValuePair<string, string>>();
                }
                paramList.Add(new KeyValuePair<string, string>("szUserAgent", MesEngine.Get_szUserAgent()));

                string AuthorizationStr = "";
                foreach (KeyValuePair<string, string> kv in paramList)
                {
                    string _key = kv.Key;
                    string _value = kv.Value;
                    if (_key.IndexOf("_HEAD_") == 0)
                    {
                        string hhead = _key.Replace("_HEAD_", "");
                        if (hhead.Equals("Cookie"))
                        {
                            usingCookie = true;
                        }
                        // Add validates, so a content-only header name or a malformed value throws
                        // and the call returns an empty string.
                        client.DefaultRequestHeaders.Add(hhead, _value);
                    }

                    if (_key.IndexOf("_Authorization_") == 0)
                    {
                        AuthorizationStr = _value;
                    }


                    if (_key.IndexOf("_ContentType_") == 0)
                    {
                        if (string.IsNullOrWhiteSpace(_value))
                        {
                            _value = "application/json; charset=UTF-8";
                        }
                        string[] cSplit = _value.Split(';');
                        string _content_type_str = "";
                        string _content_charset_str = "UTF-8";
                        if (cSplit.Length == 2)
                        {
                            _content_type_str = cSplit[0];
                            _content_charset_str = cSplit[1];
                            _content_charset_str = _content_charset_str.Replace("charset=", "").Trim();
                        }
                        else
                        {
                            _content_type_str = cSplit[0];
                        }
                        MediaTypeHeaderValue media = new MediaTypeHeaderValue(_content_type_str);
                        media.CharSet = _content_charset_str;
                    }
                }

                if (!string.IsNullOrWhiteSpace(AuthorizationStr))
                {
                    string[] authorSplit = AuthorizationStr.Split(' ');
                    if (authorSplit.Length == 2)
                    {
                        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(authorSplit[0], authorSplit[1]);
                    }
                    else
                    {
                        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", AuthorizationStr);
                    }
                }
                // Sending and buffering the response must finish within 5 seconds.
                client.Timeout = TimeSpan.FromMilliseconds(5000);

                if (!string.IsNullOrWhiteSpace(restfullJson))
                {
                    LOG.debug("Delete : {0} \n {1} \n", url, printKeyVal(paramList));
                }
                else
                {
                    LOG.debug("Delete : {0} \n {1}", url, printKeyVal(paramList));
                }

                Uri requestUri = new Uri(url);
                var _path_and_query = requestUri.PathAndQuery;
                client.DefaultRequestHeaders.Add("user-agent", "Mozilla/5.0");

                // DeleteAsync sends no body, so restfullJson only changes the log text above.
                var result = client.DeleteAsync(requestUri).Result;

                String httpResult = result.Content.ReadAsStringAsync().Result;
                if (string.IsNullOrWhiteSpace(httpResult))
                {
                    httpResult = result.StatusCode.ToString() + " " + result.ReasonPhrase;
                }

                LOG.debug("[{1}] RESP : {0}", httpResult, _path_and_query);
                return httpResult;
            }
            catch (Exception e)
            {
                LOG.warn("Delete " + url + " ERROR " + e.Message);
            }
            finally {
                try{
                    if(client != null){
                        client.Dispose();
                    }
                }catch(Exception){
                    
                }
            }

            return "";
        }

        /// <summary>
        /// Same threading rule as PostRestful: synA true returns the response, false sends in the
        /// background and returns an empty string at once.
        /// </summary>
        public static string DeleteRestful(bool synA, string url, string restfullJson, params string[] param)
        {
            if (synA)
            {
                return Delete_m(url, restfullJson, param);
            }
            int tid = Thread.CurrentThread.ManagedThreadId;

            Thread th = new Thread(delegate()
            {
                Delete_m(url, restfullJson, param);
            });
            th.Name = "HttpWorker." + tid;
            th.IsBackground = true;
            th.Start();

            return "";
        }

        /// <summary>
        /// Pairs alternating strings as Post_m does, dropping an odd last element, then sends the
        /// DELETE synchronously.
        /// </summary>
        private static string Delete_m(string url, string restfullJson, params string[] param)
        {
            List<KeyValuePair<string, string>> paramList = new List<KeyValuePair<string, string>>();
            int paramCnt = param.Length / 2;
            paramCnt = paramCnt * 2;
            for (int i = 0; i < paramCnt; i += 2)
            {
                KeyValuePair<string, string> kv = new KeyValuePair<string, string>(param[i], param[i + 1]);
                paramList.Add(kv);
            }

            return Delete(url, restfullJson, paramList);
        }

        /// <summary>
        /// Receives the upload result on the worker thread. PostFile_m dereferences its result
        /// before returning, so a null PkgVo is never handed to the callback.
        /// </summary>
        public delegate void FilePostCallBackDelegate(PkgVo pkgVo);
        /// <summary>
        /// With no callback the single file is uploaded on the calling thread and the result is
        /// returned.
        /// </summary>
        public static PkgVo PostFile(string url, string filePath)
        {
            return PostFile(true, url, new string[] { filePath }, null);
        }
        /// <summary>
        /// Passing a callback makes the upload run in the background; this call returns null and
        /// the result goes to cb.
        /// </summary>
        public static PkgVo PostFile(string url, string filePath, FilePostCallBackDelegate cb)
        {
            return PostFile(false, url, new string[] { filePath }, cb);
        }

        /// <summary>
        /// Uploads all paths in one request on the calling thread and returns the result.
        /// </summary>
        public static PkgVo PostFile(string url, string[] filePaths)
        {
            return PostFile(true, url, filePaths, null);
        }
        /// <summary>
        /// Uploads all paths in the background; this call returns null and the result goes to cb.
        /// </summary>
        public static PkgVo PostFile(string url, string[] filePaths, FilePostCallBackDelegate cb)
        {
            return PostFile(false, url, filePaths, cb);
        }

        /// <summary>
        /// With synA true the upload runs here and its PkgVo is returned. Otherwise a background
        /// thread named HttpWorker.&lt;caller's thread id&gt; runs it and passes the PkgVo to cb on
        /// that thread, and this method returns null at once.
        /// </summary>
        public static PkgVo PostFile(bool synA, string url, string[] filePaths, FilePostCallBackDelegate cb)
        {
            if (synA)
            {
                return PostFile_m(url, filePaths);
            }
            int tid = Thread.CurrentThread.ManagedThreadId;

            Thread th = new Thread(delegate(object obj)
            {
                PkgVo pkgVo = PostFile_m(url, filePaths);
                FilePostCallBackDelegate _cb = obj as FilePostCallBackDelegate;
                _cb(pkgVo);
            });
            th.Name = "HttpWorker." + tid;
            th.IsBackground = true;
            th.Start(cb);
            return null;
        }


        /// <summary>
        /// Sends every readable file in one multipart POST with the X-Requested-With:
        /// XMLHttpRequest header and HttpClient's default 100 second timeout, then parses the body
        /// as a PkgVo. A file that cannot be read is logged and left out, so the request still goes
        /// out with the remaining parts, or with none. Any status code is accepted: the body is
        /// parsed whatever the code.
        /// </summary>
        public static PkgVo PostFile_m(string url, string[] filePaths)
        {
            HttpClient client = null;
            string retBodyStr = "";

            try
            {
                LOG.debug("上传路径：[{0}]", url);
                client = new HttpClient();

                client.DefaultRequestHeaders.Add("X-Requested-With", "XMLHttpRequest");

                HttpResponseMessage result = null;
                try
                {
                    // The multipart content and the file parts added to it are disposed when this
                    // block ends, after the response has been read.
                    using (var multipart = new MultipartFormDataContent())
                    {
                        if (filePaths != null)
                        {
                            foreach (string filePath in filePaths)
                            {
                                AddFileContent(filePath, multipart);
                            }
                        }

                        // The response is read inside the using block while the multipart content
                        // is still alive; a send or read failure goes to the inner catch and
                        // leaves retBodyStr empty.
                        result = client.PostAsync(new Uri(url), multipart).Result;
                        Uri requestUri = new Uri(url);
                        var _path_and_query = requestUri.PathAndQuery;
                        retBodyStr = (result == null) ? "" : result.Content.ReadAsStringAsync().Result;
                        LOG.debug("[{1}] RESP : {0}", retBodyStr, _path_and_query);
                    }
                }
                catch (Exception exHttpWork)
                {
                    LOG.warn("",exHttpWork);
                }

            }
            catch (Exception)
            {
                LOG.warn("POST " + url + " ERROR");
            }
            finally
            {
                try{
                    if(client != null){
                        client.Dispose();
                    }
                }catch(Exception){
                    
                }
            }

            // An empty or non-JSON body, or one the parser turns into null, falls back to the
            // default result below.
            PkgVo pkgVo = null;
            try
            {
                pkgVo = YwJson.JsonParse<PkgVo>(retBodyStr);
            }
            catch (Exception)
            {

            }

            if (pkgVo == null)
            {
                // Default result: no files, empty id and name lists and error code 1000, so
                // callers get a failure value instead of null.
                string defaultBodyStr = "{\"pkgFileCnt\":0,\"pkgIDs\":[],\"pkgNames\":[],\"errorCode\":1000,\"errorMsg\":\"\"}";
                try
                {
                    pkgVo = YwJson.JsonParse<PkgVo>(defaultBodyStr);
                }
                catch (Exception)
                {

                }
            }
            // Set on both the parsed and the default result, so callers can inspect the raw body,
            // which is empty when the request itself failed.
            pkgVo.pureResponse = retBodyStr;
            return pkgVo;
        }

        /// <summary>
        /// Reads the whole file into memory and adds it to multipart as one part whose form name
        /// and file name are both the last path segment wrapped in double quotes, with a MIME type
        /// looked up from the extension. An error while opening or reading the file is logged and
        /// no part is added; the stream is closed in every case.
        /// </summary>
        public static void AddFileContent(string filePath, MultipartFormDataContent multipart)
        {
            FileStream uploadStream = null;
            try
            {
                // Backslashes become forward slashes so that Windows paths are split on '/' below.
                filePath = filePath.Replace("\\", "/");
                uploadStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);

                string filename = filePath;
                // The length is cast to int and filled by a single Read call, so the whole file is
                // held in memory at once.
                int fileLength = (int)uploadStream.Length;
                byte[] fileByteArray = new byte[fileLength];
                uploadStream.Read(fileByteArray, 0, fileByteArray.Length);


                var fileContent = new ByteArrayContent(fileByteArray);

                // Example: C:\data\a.txt has become C:/data/a.txt; the last '/' is at index 7,
                // Substring gives "/a.txt" and the leading slash is stripped below, leaving
                // "a.txt". A path with no '/' keeps its full text as the name.
                int _idx = filePath.LastIndexOf("/");

                if (_idx > 0)
                {
                    filename = filePath.Substring(_idx);
                }
                else
                {
                    _idx = filePath.LastIndexOf("\\");
                }
                if (_idx > 0)
                {
                    filename = filePath.Substring(_idx);
                }
                // Covers both the "/name" cut above and a path such as "/a.txt", where the '/' is
                // at index 0, so no cut is made and only this step removes it.
                if (filename.IndexOf("/") == 0)
                {
                    filename = filename.Substring(1);
                }
                LOG.debug("PostFile FileName = {0}", filename);
                LOG.debug("Add Headers:X-Requested-With");
                // The names are passed already wrapped in quotes, so they appear quoted in the
                // part's Content-Disposition.
                multipart.Add(fileContent, "\"" + filename + "\"", "\"" + filename + "\"");
                // MimeMapping picks the type from the path's extension and gives
                // application/octet-stream for unknown ones; setting it after Add still takes
                // effect because the multipart holds this same content object.
                string mimeType = System.Web.MimeMapping.GetMimeMapping(filePath);
                fileContent.Headers.ContentType = new MediaTypeHeaderValue(mimeType);
            }
            catch (Exception ex)
            {
                LOG.warn("",ex);
            }
            finally
            {
                if (uploadStream != null)
                {
                    try
                    {
                        uploadStream.Close();
                    }
                    catch (Exception)
                    {

                    }
                }
            }
        }

        private static string ToLeafFileName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return name;
            }
            string leaf = Path.GetFileName(name.Replace("\\", "/"));
            if (leaf == null || leaf == "." || leaf == "..")
            {
                return "";
            }
            return leaf;
        }

        /// <summary>
        /// Called with the saved file path once the file has been written, on the thread doing the
        /// download.
        /// </summary>
        public delegate void FileDownloadCallBackDelegate(string filePath);
        /// <summary>
        /// return real file name
        /// </summary>
        /// <param name="url"></param>
        /// <param name="savePath"></param>
        /// <returns>file path</returns>
        public static string DownloadFile(string url, string savePath)
        {
            // Saves under a name built from YwDateFmt.GetMillisecondsSince1970() plus the original
            // extension, with no callback.
            return DownloadFile(url, savePath, false, null);
        }
        public static string DownloadFile(string url, bool useOrgName, string savePath)
        {
            // Argument order differs from the full overload: useOrgName comes before savePath
            // here.
            return DownloadFile(url, savePath, useOrgName, null);
        }
        /// <summary>
        /// return real file name
        /// </summary>
        /// <param name="url"></param>
        /// <param name="savePath">保存目录</param>
        ///<param name="useOrgName">使用源文件名，如有相同的文件名，就在文件名后面加上 _num</param>
        /// <param name="cb">下载结束后的回调</param>
        /// <param name="param"></param>
        /// <returns>file path</returns>
        public static string DownloadFile(string url, string savePath, bool useOrgName, FileDownloadCallBackDelegate cb, params string[] param)
        {
            // Runs on the calling thread even though it takes a callback: pairs from param become
            // form fields, DownloadFile_m writes the file and calls cb before this returns.
            // Example: param {"id","7"} posts id=7 plus szUserAgent; an odd last element is
            // dropped.
            List<KeyValuePair<string, string>> paramList = new List<KeyValuePair<string, string>>();
            int paramCnt = param.Length / 2;
            paramCnt = paramCnt * 2;
            for (int i = 0; i < paramCnt; i += 2)
            {
                KeyValuePair<string, string> kv = new KeyValuePair<string, string>(param[i], param[i + 1]);
                paramList.Add(kv);
            }

            string retstr = DownloadFile_m(url, savePath, useOrgName, cb, paramList);
            // On any failure the result is an empty string; otherwise backslashes produced by
            // Path.Combine become '/'.
            retstr = retstr.Replace("\\", "/");
            return retstr;
        }

        /// <summary>
        /// POSTs every pair, with szUserAgent appended, as form fields; _HEAD_ keys get no special
        /// handling here and go out as ordinary fields. After a success status it picks a file
        /// name, chooses a free path in saveDirectory and writes the whole body there. Returns that
        /// path with forward slashes, or an empty string when the status is not a success, no name
        /// can be found or any step throws. paramList is changed in place, and a null list throws
        /// inside the try, which also ends in an empty string.
        /// </summary>
        public static string DownloadFile_m(string url, string saveDirectory, bool useOrgName, FileDownloadCallBackDelegate cb, List<KeyValuePair<string, string>> paramList)
        {
            HttpClient client = null;

            try
            {
                client = new HttpClient();
                paramList.Add(new KeyValuePair<string, string>("szUserAgent", MesEngine.Get_szUserAgent()));
                LOG.debug("POST : {0} \n {1}", url, printKeyVal(paramList));
                Uri requestUri = new Uri(url);
                var _path_and_query = requestUri.PathAndQuery;

                FormUrlEncodedContent content = new FormUrlEncodedContent(paramList);

                HttpResponseMessage response = client.PostAsync(requestUri, content).Result;
                LOG.debug("response={0}", response.ToString());
                // A non-2xx status throws here and the outer catch returns an empty string without
                // the body being saved.
                response.EnsureSuccessStatusCode();

                Stream streamToReadFrom = response.Content.ReadAsStreamAsync().Result;
                // 截取文件名
                string orgFileName = response.Content.Headers.ContentDisposition != null ? (response.Content.Headers.ContentDisposition.FileName ?? response.Content.Headers.ContentDisposition.FileNameStar ?? "").Replace("\"", "") : "";
                string orgSubfix = YwFile.GetFileExt(orgFileName);
                LOG.debug("ContentDisposition.FileName:{0}", orgFileName);

                // The name taken from Content-Disposition, preferring filename over filename* and
                // stripped of quotes, is percent-decoded; example report%20v2.pdf becomes "report
                // v2.pdf", and UrlDecode also turns '+' into a space.
                orgFileName = System.Web.HttpUtility.UrlDecode(orgFileName);

                if (orgFileName.IndexOf("\"") == 0)
                {
                    orgFileName = orgFileName.Substring(1)+orgSubfix;
                }
                // On an empty name LastIndexOf returns -1, which equals Length - 1, so the length
                // check is what keeps Substring from running; a single quote character is also
                // left as it is.
                if(orgFileName.LastIndexOf("\"") == orgFileName.Length - 1 && orgFileName.Length > 1)
                {
                    orgFileName = orgFileName.Substring(0,orgFileName.Length - 1);
                }
                LOG.debug("orgFileName:{0}", orgFileName);

                if (string.IsNullOrWhiteSpace(orgFileName))
                {
                    int i1 = url.LastIndexOf("/");
                    if (i1 > 0)
                    {
                        orgFileName = url.Substring(i1 + 1);
                    }
                }


                // 由Base64进行二次编码解码
                if (!string.IsNullOrWhiteSpace(orgFileName))
                {
                    // Handles a MIME encoded word of the form =?utf-8?B?payload?=, matched
                    // case-sensitively. The prefix is 10 characters and the closing ?= is 2, so
                    // the payload starts at index 10 and is Length - 12 long, padding included.
                    // Example: "=?utf-8?B?QUJD?=" has length 16, ?= sits at 14 = 16 - 2, and
                    // "QUJD" goes to YwBase64.Base64Decode; for "=?utf-8?B?QQ==?=" the ==?= match
                    // at 12 = 16 - 4 passes instead. A decode error is logged and the encoded name
                    // kept.
                    int _fidx = orgFileName.IndexOf("=?utf-8?B?");
                    int _eidx = orgFileName.LastIndexOf("==?=");
                    int _sublen = orgFileName.Length - 12;
                    int _eidxlen = orgFileName.Length - 4;
                    if (_eidx == -1)
                    {
                        _eidx = orgFileName.LastIndexOf("?=");

                        _eidxlen = orgFileName.Length - 2;
                    }
                    if (_fidx == 0 && _eidx == _eidxlen )
                    {
                        LOG.debug("_fidx = {0},orgFileName.Length = {1}", _fidx, orgFileName.Length);
                        string subStr = orgFileName.Substring(_fidx + 10, _sublen);
                        try {
                            orgFileName = YwBase64.Base64Decode(subStr);
                        } catch(Exception ex) {
                            LOG.warn("{0}",ex);
                        }
                    }
                }
                // Applied after decoding, because a decoded name can contain path separators too.
                orgFileName = ToLeafFileName(orgFileName);
                LOG.debug("orgFileName:{0}", orgFileName);

                string savePath = saveDirectory;
                // Example with useOrgName: "report.pdf" is saved as saveDirectory/report.pdf; if
                // that exists, report_1.pdf is tried, then report_2.pdf, until a free name is
                // found. Without useOrgName the name is the value of
                // YwDateFmt.GetMillisecondsSince1970() plus the original extension.
                if (!string.IsNullOrWhiteSpace(orgFileName))
                {
                    string f_name = orgFileName;
                    string subfix_name = "";
                    // The split point must be past index 0, so ".env" keeps its whole name and has
                    // no extension, while "a.tar.gz" splits into "a.tar" and ".gz".
                    int _idx = orgFileName.LastIndexOf(".");
                    if (_idx > 0)
                    {
                        f_name = orgFileName.Substring(0, _idx);
                        subfix_name = orgFileName.Substring(_idx);
                        LOG.debug("f_name = {0},subfix = {1}", f_name, subfix_name);
                    }

                    string _thisName = "";
                    if (useOrgName)
                    {
                        _thisName = Path.Combine(savePath, orgFileName);
                    }
                    else
                    {
                        string _newName = YwDateFmt.GetMillisecondsSince1970() + subfix_name;
                        _thisName = Path.Combine(savePath, _newName);
                    }
                    int _numsuffix = 1;
                    // _numsuffix only matters for useOrgName; the other branch asks for a new
                    // value on each pass and keeps looping until it yields a path not yet on disk.
                    while (File.Exists(_thisName))
                    {
                        if (useOrgName)
                        {
                            string _newName = f_name + "_" + _numsuffix + subfix_name;
                            LOG.debug("_newName:{0}", _newName);
                            _thisName = Path.Combine(savePath, _newName);
                        }
                        else
                        {
                            string _newName = YwDateFmt.GetMillisecondsSince1970() + subfix_name;
                            _thisName = Path.Combine(savePath, _newName);
                        }
                        _numsuffix++;
                    }
                    savePath = _thisName;
                    savePath = savePath.Replace("\\", "/");
                }
                else
                {
                    // Nothing is written when neither the header, the encoded-word step nor the
                    // URL gave a name.
                    return "";
                }

                BinaryReader br = null;
                try
                {
                    br = new BinaryReader(streamToReadFrom);
                    // PostAsync buffered the body, so its stream reports a Length and is read
                    // whole in one call.
                    byte[] byteArray = br.ReadBytes((int)streamToReadFrom.Length);// 将流读入到字节数组中

                    // The target directory is created when missing, so saveDirectory need not
                    // exist beforehand. An empty saveDirectory leaves no directory part, and
                    // creating "" throws, so the call then returns an empty string.
                    string _dir = Path.GetDirectoryName(savePath);
                    if (!Directory.Exists(_dir))
                    {
                        Directory.CreateDirectory(_dir);
                    }
                    File.WriteAllBytes(savePath, byteArray);//保存成文件
                    // The callback runs on this thread after the file is complete; if it throws,
                    // the catch logs it and the method returns an empty string even though the
                    // file stays on disk.
                    if (cb != null)
                    {
                        cb(savePath);
                    }
                    return savePath;
                }
                catch (Exception ex)
                {
                    LOG.warn("{0}",ex);
                }
                finally
                {
                    // Closing the reader also closes the response stream it wraps.
                    if (br != null)
                    {
                        br.Close();//释放
                    }
                }



            }
            catch (Exception ex)
            {
                // Covers network errors, the default 100 second timeout, a non-success status and
                // any failure before a name was chosen.
                LOG.warn("POST " + url + " ERROR", ex);
            }
            finally{
                try{
                    if(client != null){
                        client.Dispose();
                    }
                }catch(Exception){
                    
                }
            }
            return "";
        }




        public static string DownloadFile_Get(string url, string savePath, params string[] param)
        {
            // Default overload: a name from YwDateFmt.GetMillisecondsSince1970() plus the
            // extension, and no callback.
            return DownloadFile_Get(url, savePath, false, null, param);
        }
        /// <summary>
        /// Pairs param into a list, dropping an odd last element, and runs DownloadFile_Get_m on
        /// the calling thread; unlike DownloadFile, the returned path's separators are not
        /// rewritten.
        /// </summary>
        public static string DownloadFile_Get(string url, string savePath, bool useOrgName, FileDownloadCallBackDelegate cb, params string[] param)
        {
            List<KeyValuePair<string, string>> paramList = new List<KeyValuePair<string, string>>();
            int paramCnt = param.Length / 2;
            paramCnt = paramCnt * 2;
            for (int i = 0; i < paramCnt; i += 2)
            {
                KeyValuePair<string, string> kv = new KeyValuePair<string, string>(param[i], param[i + 1]);
                paramList.Add(kv);
            }

            return DownloadFile_Get_m(url, savePath, useOrgName, cb, paramList);
        }
        /// <summary>
        /// Downloads with GET. Only _HEAD_ pairs reach the server, as request headers, and no query
        /// string is built, so the other pairs, including szUserAgent, are only logged. After a
        /// success status the naming, free-path and write steps follow DownloadFile_m, except that
        /// quotes are not stripped from the header name before URL decoding, and the saved path is
        /// returned as Path.Combine built it.
        /// </summary>
        public static string DownloadFile_Get_m(string url, string saveDirectory, bool useOrgName, FileDownloadCallBackDelegate cb, List<KeyValuePair<string, string>> paramList)
        {
            HttpClient client = null;

            try
            {
                client = new HttpClient();
                paramList.Add(new KeyValuePair<string, string>("szUserAgent", MesEngine.Get_szUserAgent()));
                LOG.debug("POST : {0} \n {1}", url, printKeyVal(paramList));
                Uri requestUri = new Uri(url);
                var _path_and_query = requestUri.PathAndQuery;

                foreach (KeyValuePair<string, string> kv in paramList)
                {
                    string _key = kv.Key;
                    string _value = kv.Value;
                    if (_key.IndexOf("_HEAD_") == 0)
                    {
                        string hhead = _key.Replace("_HEAD_", "");
                        // Add validates, so a content header name such as Content-Type or a
                        // malformed value throws and the call returns an empty string.
                        client.DefaultRequestHeaders.Add(hhead,_value);
                    }

                    if (_key.IndexOf("_ContentType_") == 0)
                    {
                        if (string.IsNullOrWhiteSpace(_value))
                        {
                            _value = "application/octet-stream;charset=UTF-8";
                        }
                        string[] cSplit = _value.Split(';');
                        string _content_type_str = "";
                        string _content_charset_str = "UTF-8";
                        if (cSplit.Length == 2)
                        {
                            _content_type_str = cSplit[0];
                            _content_charset_str = cSplit[1];
                            _content_charset_str = _content_charset_str.Replace("charset=", "").Trim();
                        }
                        else
                        {
                            _content_type_str = cSplit[0];
                        }
                        MediaTypeHeaderValue media = new MediaTypeHeaderValue(_content_type_str);
                        media.CharSet = _content_charset_str;
                    }
                }

                HttpResponseMessage response = client.GetAsync(requestUri).Result;
                // A non-2xx status throws here; the outer catch logs it and returns an empty
                // string.
                response.EnsureSuccessStatusCode();

                Stream streamToReadFrom = response.Content.ReadAsStreamAsync().Result;
                // 截取文件名
                string orgFileName = response.Content.Headers.ContentDisposition != null ? (response.Content.Headers.ContentDisposition.FileName ?? response.Content.Headers.ContentDisposition.FileNameStar ?? "") : "";
                LOG.debug("ContentDisposition.FileName:{0}", orgFileName);

                orgFileName = System.Web.HttpUtility.UrlDecode(orgFileName);

                // The header name can still be wrapped in quotes here, since they were not removed
                // before decoding. Example: "r%20a.pdf" with its quotes decodes to "r a.pdf" with
                // quotes, and these two steps leave r a.pdf.
                if (orgFileName.IndexOf("\"") == 0)
                {
                    orgFileName = orgFileName.Substring(1);
                }
                if (orgFileName.LastIndexOf("\"") == orgFileName.Length-1 && orgFileName.Length > 1)
                {
                    orgFileName = orgFileName.Substring(0,orgFileName.Length - 1);
                }
                LOG.debug("orgFileName:{0}", orgFileName);

                // Falls back to the last URL segment, query string included, exactly as the POST
                // variant does.
                if (string.IsNullOrWhiteSpace(orgFileName))
                {
                    int i1 = url.LastIndexOf("/");
                    if (i1 > 0)
                    {
                        orgFileName = url.Substring(i1 + 1);
                    }
                }


                // 由Base64进行二次编码解码
                if (!string.IsNullOrWhiteSpace(orgFileName))
                {
                    // Same encoded-word handling as DownloadFile_m: the payload starts at index 10
                    // and is Length - 12 characters long.
                    int _fidx = orgFileName.IndexOf("=?utf-8?B?");
                    int _eidx = orgFileName.LastIndexOf("==?=");
                    int _sublen = orgFileName.Length - 12;
                    int _eidxlen = orgFileName.Length - 4;
                    if (_eidx == -1)
                    {
                        _eidx = orgFileName.LastIndexOf("?=");

                        _eidxlen = orgFileName.Length - 2;
                    }
                    if (_fidx == 0 && _eidx == _eidxlen)
                    {
                        LOG.debug("_fidx = {0},orgFileName.Length = {1}", _fidx, orgFileName.Length);
                        string subStr = orgFileName.Substring(_fidx + 10, _sublen);
                        try
                        {
                            orgFileName = YwBase64.Base64Decode(subStr);
                        }
                        catch (Exception ex)
                        {
                            LOG.warn("{0}",ex);
                        }
                    }
                }
                // Reduced to its last segment after decoding, so the name carries no directory
                // parts into Path.Combine.
                orgFileName = ToLeafFileName(orgFileName);
                LOG.debug("orgFileName:{0}", orgFileName);

                string savePath = saveDirectory;
                // Free-name search as in DownloadFile_m: name_1.ext, name_2.ext and so on with
                // useOrgName, otherwise a new YwDateFmt.GetMillisecondsSince1970() value until the
                // path is free.
                if (!string.IsNullOrWhiteSpace(orgFileName))
                {
                    string f_name = orgFileName;
                    string subfix_name = "";
                    int _idx = orgFileName.LastIndexOf(".");
                    if (_idx > 0)
                    {
                        f_name = orgFileName.Substring(0, _idx);
                        subfix_name = orgFileName.Substring(_idx);
                        LOG.debug("f_name = {0},subfix = {1}", f_name, subfix_name);
                    }

                    string _thisName = "";
                    if (useOrgName)
                    {
                        _thisName = Path.Combine(savePath, orgFileName);
                    }
                    else
                    {
                        string _newName = YwDateFmt.GetMillisecondsSince1970() + subfix_name;
                        _thisName = Path.Combine(savePath, _newName);
                    }
                    int _numsuffix = 1;
                    while (File.Exists(_thisName))
                    {
                        if (useOrgName)
                        {
                            string _newName = f_name + "_" + _numsuffix + subfix_name;
                            LOG.debug("_newName:{0}", _newName);
                            _thisName = Path.Combine(savePath, _newName);
                        }
                        else
                        {
                            string _newName = YwDateFmt.GetMillisecondsSince1970() + subfix_name;
                            _thisName = Path.Combine(savePath, _newName);
                        }
                        _numsuffix++;
                    }
                    // Unlike DownloadFile_m, the separators are left as Path.Combine produced
                    // them.
                    savePath = _thisName;
                }
                else
                {
                    return "";
                }

                BinaryReader br = null;
                try
                {
                    br = new BinaryReader(streamToReadFrom);
                    // GetAsync buffered the body, so its stream reports a Length and is read whole
                    // in one call.
                    byte[] byteArray = br.ReadBytes((int)streamToReadFrom.Length);// 将流读入到字节数组中

                    string _dir = Path.GetDirectoryName(savePath);
                    if (!Directory.Exists(_dir))
                    {
                        Directory.CreateDirectory(_dir);
                    }
                    File.WriteAllBytes(savePath, byteArray);//保存成文件
                    // Runs on this thread after the write; an exception from it is logged by the
                    // catch and the method returns an empty string, with the file left in place.
                    if (cb != null)
                    {
                        cb(savePath);
                    }
                    return savePath;
                }
                catch (Exception ex)
                {
                    LOG.warn("{0}",ex);
                }
                finally
                {
                    if (br != null)
                    {
                        br.Close();//释放
                    }
                }



            }
            catch (Exception ex)
            {
                // Covers network errors, the default 100 second timeout, a non-success status and
                // any header rejected by Add.
                LOG.warn("POST " + url + " ERROR", ex);
            }
            finally{
                try{
                    if(client != null){
                        client.Dispose();
                    }
                }catch(Exception){
                    
                }
            }
            return "";
        }


    }

}
