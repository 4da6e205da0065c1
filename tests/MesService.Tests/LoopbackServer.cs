/*
 * Test HTTP server. The constructor picks a free loopback port and starts an HttpListener on it,
 * plus a thread that serves requests one at a time. Each request is copied into a Request, passed
 * to the handler, closed, and then queued in Requests. Tests take the queued requests in arrival
 * order with Next.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MesService.Tests
{
    // An HTTP server on 127.0.0.1 for the tests: records each request and answers it with the test's handler.
    class LoopbackServer : IDisposable
    {
        public class Request
        {
            public string Method;
            public string PathAndQuery;
            public NameValueCollection Headers;
            public string Body;
        }

        private HttpListener listener = new HttpListener();
        private Action<Request, HttpListenerResponse> handler;
        public BlockingCollection<Request> Requests = new BlockingCollection<Request>();
        public string Url;

        public LoopbackServer(Action<Request, HttpListenerResponse> handler)
        {
            this.handler = handler;
            // Binding to port 0 lets the system choose an unused port. The probe is stopped so
            // that HttpListener can take the same port number.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            Thread thread = new Thread(Serve);
            // As a background thread it does not keep the test process alive after the tests
            // finish.
            thread.IsBackground = true;
            thread.Start();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // Dispose closes the listener, which makes GetContext throw, and returning here
                // ends the serving thread.
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                Request request = new Request();
                request.Method = context.Request.HttpMethod;
                request.PathAndQuery = context.Request.Url.PathAndQuery;
                request.Headers = context.Request.Headers;
                // The body is read as UTF-8 before the handler runs, so handlers can inspect
                // req.Body.
                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    request.Body = reader.ReadToEnd();
                }
                handler(request, context.Response);
                // The response is closed before the request is queued, so by the time Next
                // returns, the client has had its full answer.
                context.Response.Close();
                Requests.Add(request);
            }
        }

        public Request Next()
        {
            Request request;
            // Waits up to ten seconds and then throws, so a request that never arrives fails the
            // test instead of hanging it.
            if (!Requests.TryTake(out request, 10000))
            {
                throw new TimeoutException("no request reached the server");
            }
            return request;
        }

        public static void Write(HttpListenerResponse response, string body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
