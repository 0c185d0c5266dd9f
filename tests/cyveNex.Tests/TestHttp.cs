/*
 * Serves HTTP on a loopback port for tests, handing each request and its body to the handler and
 * writing back the status code and text the handler returns. The port comes from briefly binding a
 * TcpListener to port 0 and releasing it before HttpListener claims the same address. Requests are
 * handled one at a time: Answer re-arms BeginGetContext only after the previous response is
 * closed. Dispose closes the listener, which ends that chain.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace ImporterTests
{
    // An HttpListener on a free port of this machine that answers each request through the handler given.
    internal sealed class TestHttp : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Func<HttpListenerRequest, string, Tuple<int, string>> handler;

        public TestHttp(Func<HttpListenerRequest, string, Tuple<int, string>> handler)
        {
            // Port 0 lets the operating system choose a free port; the TcpListener is stopped so
            // HttpListener can bind it.
            var tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)tcp.LocalEndpoint).Port + "/";
            tcp.Stop();
            this.handler = handler;
            listener.Prefixes.Add(Url);
            listener.Start();
            // Only one context is pending at a time; Answer queues the next.
            listener.BeginGetContext(Answer, null);
        }

        public string Url { get; }

        private void Answer(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(result);
            }
            catch (Exception)
            {
                // After Dispose closes the listener, EndGetContext throws; returning here stops
                // the re-arming loop.
                return;
            }
            string body;
            using (var reader = new StreamReader(context.Request.InputStream))
            {
                body = reader.ReadToEnd();
            }
            var answer = handler(context.Request, body);
            // A null text from the handler gives an empty body rather than an exception.
            var bytes = Encoding.UTF8.GetBytes(answer.Item2 ?? string.Empty);
            context.Response.StatusCode = answer.Item1;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
            // Re-armed only after the response is closed, so a throwing handler stops all later
            // requests.
            listener.BeginGetContext(Answer, null);
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
