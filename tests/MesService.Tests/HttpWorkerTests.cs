using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using com.rallarex.working;
using com.rallarex.working.tool;
using Xunit;

namespace MesService.Tests
{
    public class HttpWorkerTests
    {
        [Fact]
        public void PostSendsTheJsonBodyHeadersAndAuthorization()
        {
            using (LoopbackServer server = new LoopbackServer((req, resp) => LoopbackServer.Write(resp, "{\"ok\":1}")))
            {
                // The _HEAD_ prefix is stripped, so _HEAD_X-Token goes out as X-Token. An
                // _Authorization_ value that already starts with Bearer is expected to pass
                // unchanged.
                string answer = YwHttpWorker.PostRestful(true, server.Url + "api/json", "{\"a\":\"中\"}",
                    "_HEAD_X-Token", "t1", "_Authorization_", "Bearer abc");
                Assert.Equal("{\"ok\":1}", answer);
                LoopbackServer.Request request = server.Next();
                Assert.Equal("POST", request.Method);
                Assert.Equal("/api/json", request.PathAndQuery);
                // LoopbackServer decodes bodies as UTF-8, so equality here shows the client sent
                // the non-ASCII character as UTF-8.
                Assert.Equal("{\"a\":\"中\"}", request.Body);
                // With no _ContentType_ pair, the JSON post is expected to be labelled
                // application/json with UTF-8.
                Assert.Equal("application/json; charset=UTF-8", request.Headers["Content-Type"]);
                Assert.Equal("t1", request.Headers["X-Token"]);
                Assert.Equal("Bearer abc", request.Headers["Authorization"]);

                // A bare _Authorization_ value is expected to get the Basic prefix added, and
                // _ContentType_ replaces the default JSON type.
                YwHttpWorker.PostRestful(true, server.Url + "api/json", "<a/>",
                    "_Authorization_", "dXNlcjpwdw==", "_ContentType_", "text/xml; charset=GBK");
                request = server.Next();
                Assert.Equal("Basic dXNlcjpwdw==", request.Headers["Authorization"]);
                Assert.Equal("text/xml; charset=GBK", request.Headers["Content-Type"]);
            }
        }

        [Fact]
        public void PostSendsAFormWithTheUserAgent()
        {
            // The handler writes no body, and Post is expected to report that empty answer as OK
            // OK.
            using (LoopbackServer server = new LoopbackServer((req, resp) => { }))
            {
                string userAgent = MesEngine.Get_szUserAgent();
                // The user agent must be 1 to 32 characters long; Post is expected to append it as
                // the szUserAgent field.
                Assert.InRange(userAgent.Length, 1, 32);

                Assert.Equal("OK OK", YwHttpWorker.Post(true, server.Url + "api/form", "a", "1 & b=中", "b", "2",
                    "_HEAD_Cookie", "sid=7", "_HEAD_Authorization", "Bearer abc"));
                LoopbackServer.Request request = server.Next();
                // Fields are form-encoded in the order given. For example, 1 & b=中 becomes
                // 1+%26+b%3d%e4%b8%ad: the spaces become plus signs, the ampersand and equals sign
                // are escaped so they cannot split fields, and 中 becomes its three UTF-8 bytes in
                // lowercase hex. szUserAgent comes last.
                Assert.Equal("a=1+%26+b%3d%e4%b8%ad&b=2&szUserAgent=" + System.Uri.EscapeDataString(userAgent), request.Body);
                Assert.Equal("application/x-www-form-urlencoded", request.Headers["Content-Type"]);
                Assert.Equal("sid=7", request.Headers["Cookie"]);
                Assert.Equal("Bearer abc", request.Headers["Authorization"]);
            }
        }

        [Fact]
        public void AnAsyncPostHandsTheAnswerToTheCallback()
        {
            using (LoopbackServer server = new LoopbackServer((req, resp) => LoopbackServer.Write(resp, "done")))
            {
                string func = null, message = null;
                ManualResetEvent called = new ManualResetEvent(false);
                // With false as the first argument the call is expected to return an empty string.
                // The answer is handed to the callback later, together with the onDone name passed
                // before it, which is why the test waits on an event.
                Assert.Equal("", YwHttpWorker.Post(false, server.Url + "api/async", "{}", null, "onDone", (f, m) =>
                {
                    func = f;
                    message = m;
                    called.Set();
                }));
                // The callback sets func and message before signalling, so both can be read once
                // the wait succeeds within ten seconds.
                Assert.True(called.WaitOne(10000));
                Assert.Equal("onDone", func);
                Assert.Equal("done", message);
            }
        }

        [Fact]
        public void GetPutAndDeleteReachTheServer()
        {
            using (LoopbackServer server = new LoopbackServer((req, resp) => LoopbackServer.Write(resp, req.Method + " answered")))
            {
                // The query string stays in the URL and both _HEAD_ pairs arrive as headers.
                Assert.Equal("GET answered", YwHttpWorker.GetRestful(true, server.Url + "item?id=3", null, "_HEAD_X-Token", "t1",
                    "_HEAD_Cookie", "sid=7"));
                LoopbackServer.Request request = server.Next();
                Assert.Equal("/item?id=3", request.PathAndQuery);
                Assert.Equal("t1", request.Headers["X-Token"]);
                Assert.Equal("sid=7", request.Headers["Cookie"]);

                Assert.Equal("PUT answered", YwHttpWorker.PutRestful(true, server.Url + "item", "{\"v\":2}"));
                Assert.Equal("{\"v\":2}", server.Next().Body);
                // With a null body and name/value pairs, PutRestful is expected to send a form
                // with szUserAgent appended instead of a JSON body.
                Assert.Equal("PUT answered", YwHttpWorker.PutRestful(true, server.Url + "item", null, "v", "3", "_HEAD_Authorization", "Bearer abc"));
                request = server.Next();
                // The agent is compared here without escaping, so this check holds only while the
                // agent contains no characters that form encoding changes.
                Assert.Equal("v=3&szUserAgent=" + MesEngine.Get_szUserAgent(), request.Body);
                Assert.Equal("Bearer abc", request.Headers["Authorization"]);

                Assert.Equal("DELETE answered", YwHttpWorker.DeleteRestful(true, server.Url + "item/3", null));
                Assert.Equal("/item/3", server.Next().PathAndQuery);
            }
        }

        [Fact]
        public void PostWebRequestAndPostFileTypeReadTheAnswer()
        {
            using (LoopbackServer server = new LoopbackServer((req, resp) =>
            {
                // Only /type answers with a charset parameter. PostFileType is expected to return
                // the subtype alone: png here, and jpeg for the plain image/jpeg answer.
                resp.ContentType = req.PathAndQuery == "/type" ? "image/png; charset=utf-8" : "image/jpeg";
                // Both paths send a png file name in the disposition, yet /plain must give jpeg.
                // This shows the type is taken from Content-Type and not from the name.
                resp.AddHeader("Content-Disposition", "attachment; filename=\"a;b.png\"");
                LoopbackServer.Write(resp, "raw " + req.Body);
            }))
            {
                // PostWebRequest is expected to send the string as the raw body in the given
                // encoding and to return the answer text.
                Assert.Equal("raw k=v", YwHttpWorker.PostWebRequest(server.Url + "raw", "k=v", Encoding.UTF8));
                Assert.Equal("k=v", server.Next().Body);
                Assert.Equal("png", YwHttpWorker.PostFileType(server.Url + "type"));
                // PostFileType is expected to post a form holding only the szUserAgent field.
                Assert.Equal("szUserAgent=" + MesEngine.Get_szUserAgent(), server.Next().Body);
                Assert.Equal("jpeg", YwHttpWorker.PostFileType(server.Url + "plain"));
            }
        }

        [Fact]
        public void PostFileReadsTheServersJsonIntoPkgVo()
        {
            string dir = TestConf.NewFolder();
            string a = Path.Combine(dir, "a.txt");
            string b = Path.Combine(dir, "b.png");
            File.WriteAllText(a, "first file");
            File.WriteAllText(b, "second file");
            // PkgVo fields are expected to be filled from this JSON by name, and pureResponse
            // keeps the raw text.
            string json = "{\"pkgFileCnt\":2,\"pkgIDs\":[\"7\",\"8\"],\"pkgNames\":[\"a.txt\",\"b.png\"],\"errorCode\":0,\"errorMsg\":\"ok\"}";
            using (LoopbackServer server = new LoopbackServer((req, resp) =>
                LoopbackServer.Write(resp, req.PathAndQuery == "/upload" ? json : "<html>error</html>")))
            {
                // Both files go in one multipart/form-data request. Each part carries its file
                // name and content, and b.png also gets an image/png content type.
                PkgVo pkgVo = YwHttpWorker.PostFile(server.Url + "upload", new[] { a, b });
                Assert.Equal(2, pkgVo.pkgFileCnt);
                Assert.Equal(new List<string> { "7", "8" }, pkgVo.pkgIDs);
                Assert.Equal(new List<string> { "a.txt", "b.png" }, pkgVo.pkgNames);
                Assert.Equal("ok", pkgVo.errorMsg);
                Assert.Equal(json, pkgVo.pureResponse);
                LoopbackServer.Request request = server.Next();
                Assert.StartsWith("multipart/form-data", request.Headers["Content-Type"]);
                Assert.Contains("filename=\"a.txt\"", request.Body);
                Assert.Contains("first file", request.Body);
                Assert.Contains("filename=\"b.png\"", request.Body);
                Assert.Contains("Content-Type: image/png", request.Body);

                // The second call passes a bare file name, so the working folder is set to dir for
                // that name to resolve.
                Directory.SetCurrentDirectory(dir);
                pkgVo = YwHttpWorker.PostFile(server.Url + "broken", "a.txt");
                // An answer that is not JSON is expected to give errorCode 1000, a zero count, an
                // empty but non-null pkgIDs list, and the raw text in pureResponse.
                Assert.Equal(1000, pkgVo.errorCode);
                Assert.Equal(0, pkgVo.pkgFileCnt);
                Assert.Empty(pkgVo.pkgIDs);
                Assert.Equal("<html>error</html>", pkgVo.pureResponse);
                Assert.Contains("filename=\"a.txt\"", server.Next().Body);
            }
        }

        /// <summary>
        /// Each row gives a Content-Disposition value and the names that the first and second
        /// downloads must get. The rows cover a plain name, a percent-encoded name, a MIME
        /// encoded-word, that encoded-word percent-encoded, a filename* extended value, a path cut
        /// to its last part, and no header, where the last URL segment none is used.
        /// </summary>
        [Theory]
        [InlineData("attachment; filename=\"report.txt\"", "report.txt", "report_1.txt")]
        [InlineData("attachment; filename=\"%E6%8A%A5%E5%91%8A.txt\"", "报告.txt", "报告_1.txt")]
        [InlineData("attachment; filename=\"=?utf-8?B?5oql5ZGK5LiA5LqMLnR4dA==?=\"", "报告一二.txt", "报告一二_1.txt")]
        [InlineData("attachment; filename=\"%3D%3Futf-8%3FB%3FYeaKpeWRii50eHQ%3D%3F%3D\"", "a报告.txt", "a报告_1.txt")]
        [InlineData("attachment; filename*=UTF-8''%E6%97%A5%E6%8A%A5.txt", "日报.txt", "日报_1.txt")]
        [InlineData("attachment; filename=\"../../up.txt\"", "up.txt", "up_1.txt")]
        [InlineData(null, "none", "none_1")]
        public void DownloadFileNamesTheFileAfterTheServer(string disposition, string first, string second)
        {
            string dir = TestConf.NewFolder();
            using (LoopbackServer server = new LoopbackServer((req, resp) =>
            {
                if (disposition != null)
                {
                    resp.AddHeader("Content-Disposition", disposition);
                }
                LoopbackServer.Write(resp, "content");
            }))
            {
                // A second download under the same name is expected to get _1 before the extension
                // instead of overwriting the first. With no extension the suffix goes at the end.
                Assert.Equal(Path.Combine(dir, first), YwHttpWorker.DownloadFile(server.Url + "download/none", true, dir));
                Assert.Equal(Path.Combine(dir, second), YwHttpWorker.DownloadFile(server.Url + "download/none", true, dir));
                Assert.Equal("content", File.ReadAllText(Path.Combine(dir, second)));
                // Next returns the first recorded request, which shows that DownloadFile is
                // expected to use POST.
                Assert.Equal("POST", server.Next().Method);
            }
        }

        [Fact]
        public void DownloadFileGetKeepsOrTimestampsTheName()
        {
            string dir = TestConf.NewFolder();
            using (LoopbackServer server = new LoopbackServer((req, resp) =>
            {
                if (req.PathAndQuery == "/missing")
                {
                    resp.StatusCode = 404;
                }
                else if (req.PathAndQuery == "/download/star")
                {
                    resp.AddHeader("Content-Disposition", "attachment; filename*=UTF-8''%E6%97%A5%E6%8A%A5.txt");
                }
                LoopbackServer.Write(resp, "content");
            }))
            {
                // A 404 answer is expected to give an empty string from both download methods and
                // to leave no file in the folder.
                Assert.Equal("", YwHttpWorker.DownloadFile_Get(server.Url + "missing", dir, true, null));
                Assert.Equal("", YwHttpWorker.DownloadFile(server.Url + "missing", true, dir));
                Assert.Empty(Directory.GetFiles(dir));
                // With the trailing true argument, DownloadFile_Get is expected to keep the
                // server's name and follow the same _1 rule as DownloadFile.
                Assert.Equal(Path.Combine(dir, "日报.txt"), YwHttpWorker.DownloadFile_Get(server.Url + "download/star", dir, true, null));
                Assert.Equal(Path.Combine(dir, "none"), YwHttpWorker.DownloadFile_Get(server.Url + "download/none", dir, true, null));
                Assert.Equal(Path.Combine(dir, "none_1"), YwHttpWorker.DownloadFile_Get(server.Url + "download/none", dir, true, null));
                // Without those arguments the server name is not kept. The file is expected to get
                // 13 digits followed by the extension of the URL's last segment, here .txt from
                // a.txt.
                string stamped = YwHttpWorker.DownloadFile_Get(server.Url + "download/a.txt", dir);
                Assert.Matches("^[0-9]{13}\\.txt$", Path.GetFileName(stamped));
                Assert.Equal("content", File.ReadAllText(stamped));
                // The first recorded request is the 404 one from DownloadFile_Get, which shows
                // that it uses GET.
                Assert.Equal("GET", server.Next().Method);
            }
        }
    }
}
