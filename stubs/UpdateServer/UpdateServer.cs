// Stands in for the update source that TorlaRio.Update.Updater reads: an HttpListener on 127.0.0.1
// that answers GET <BaseUrl>/UpdateVersion.dat with the offered update level, in the same XML form
// as the installed UpdateVersion.dat, and 404 for anything else. The updater is pointed here by the
// UpdateUrl of its UpdateSettings.
using System.Net;
using System.Text;
using LocalHttp;

namespace UpdateServer
{
    public sealed class UpdateSource : LocalHttpServer
    {
        /// <summary>The XML of the offered UpdateVersion; null offers nothing (404).</summary>
        public string OfferedVersionXml { get; set; }

        protected override void Handle(HttpListenerRequest req, HttpListenerResponse resp)
        {
            var xml = req.Url.AbsolutePath == "/UpdateVersion.dat" ? OfferedVersionXml : null;
            Write(resp, xml == null ? 404 : 200, "application/xml", Encoding.UTF8.GetBytes(xml ?? ""));
        }
    }
}
