// Stands in for the update source that TorlaRio.Update.Updater reads: an HttpListener on 127.0.0.1
// that answers GET <BaseUrl>/UpdateVersion.dat with the offered update level, in the same XML form
// as the installed UpdateVersion.dat, and 404 for anything else. The updater is pointed here by the
// UpdateUrl of its UpdateSettings.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace UpdateServer
{
    public sealed class UpdateSource : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();

        public string BaseUrl { get; }

        /// <summary>The XML of the offered UpdateVersion; null offers nothing (404).</summary>
        public string OfferedVersionXml { get; set; }

        public UpdateSource()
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

        void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = _listener.GetContext(); }
                catch (Exception) { return; }
                var xml = ctx.Request.Url.AbsolutePath == "/UpdateVersion.dat" ? OfferedVersionXml : null;
                ctx.Response.StatusCode = xml == null ? 404 : 200;
                var body = Encoding.UTF8.GetBytes(xml ?? "");
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
