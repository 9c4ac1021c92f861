// Base of the stand-in servers: an HttpListener on 127.0.0.1 that answers each request on its own
// thread until Stop.
using System;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Threading;

namespace StubServers
{
    public abstract class StubServer
    {
        private readonly HttpListener listener = new HttpListener();

        protected StubServer(int port)
        {
            BaseAddress = string.Format("http://127.0.0.1:{0}/", port);
            listener.Prefixes.Add(BaseAddress);
        }

        public string BaseAddress { get; private set; }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); }
                    catch (Exception) { return; }
                    ThreadPool.QueueUserWorkItem(_ => Answer(context));
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Answer(HttpListenerContext context)
        {
            try
            {
                Handle(context.Request.Url.AbsolutePath, context.Request.QueryString, context.Response);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                context.Response.StatusCode = 500;
            }
            context.Response.Close();
        }

        protected abstract void Handle(string path, NameValueCollection query, HttpListenerResponse response);

        protected static void Send(HttpListenerResponse response, int status, string contentType, byte[] body)
        {
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }

        protected static void SendText(HttpListenerResponse response, int status, string contentType, string body)
        {
            Send(response, status, contentType, Encoding.UTF8.GetBytes(body));
        }
    }
}
