// Shared by the local stand-in servers under stubs/ (helpdesk, cloud publish, update source): an
// HttpListener on a free port of 127.0.0.1 that hands each request to Handle on a background thread.
// A handler that throws answers 500 with the message as JSON.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace LocalHttp
{
    public abstract class LocalHttpServer : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();

        /// <summary>http://127.0.0.1:port/, ending in a slash.</summary>
        public string BaseUrl { get; }

        protected LocalHttpServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        protected abstract void Handle(HttpListenerRequest req, HttpListenerResponse resp);

        void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = _listener.GetContext(); }
                catch (Exception) { return; }
                try { Handle(ctx.Request, ctx.Response); }
                catch (Exception ex) { Reply(ctx.Response, 500, new { error = ex.Message }); }
            }
        }

        protected static void Reply(HttpListenerResponse resp, int status, object body)
        {
            Write(resp, status, "application/json", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body)));
        }

        protected static void Write(HttpListenerResponse resp, int status, string contentType, byte[] data)
        {
            resp.StatusCode = status;
            resp.ContentType = contentType;
            resp.ContentLength64 = data.Length;
            resp.OutputStream.Write(data, 0, data.Length);
            resp.Close();
        }

        public void Dispose()
        {
            _listener.Stop();
            _listener.Close();
        }
    }
}
