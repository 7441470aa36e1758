// Stands in for the cloud publishing service that TorlaRio.FSPro.Publish.CloudPublishController
// calls. Written from that caller only: an HttpListener on 127.0.0.1 that keeps publications in
// memory and answers
//   GET  /capabilities?access_token=                    -> 200 capabilities JSON (two templates)
//   GET  /publications/exists?name=&access_token=       -> 200 {"exists"}
//   POST /publications?name=&template=&access_token= (ZIP body, X-Publication-Password header)
//                                                       -> 200 {"url"}
//   GET  /publications?access_token=                    -> 200 HTML list of the publications
// A request without an access token gets 401. The client is pointed here by the SystemSettings
// value "CloudPublishServerUrl".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using LocalHttp;

namespace CloudPublishApi
{
    public class Publication
    {
        public string Name;
        public string Template;
        public string Password;
        public string AccessToken;
        public byte[] Content;
    }

    public sealed class CloudPublishServer : LocalHttpServer
    {
        public Dictionary<string, Publication> Publications { get; } = new Dictionary<string, Publication>();

        protected override void Handle(HttpListenerRequest req, HttpListenerResponse resp)
        {
            var path = req.Url.AbsolutePath.Trim('/');
            var token = req.QueryString["access_token"];
            if (string.IsNullOrEmpty(token)) { Reply(resp, 401, new { error = "access_token missing" }); return; }
            lock (Publications)
            {
                if (req.HttpMethod == "GET" && path == "capabilities")
                {
                    Reply(resp, 200, new
                    {
                        open_for_business = true,
                        customer_has_access = true,
                        access_url = BaseUrl + "publications",
                        cloud_name = "Local cloud",
                        available_templates = new[]
                        {
                            new { code = "web", name = "Web", description = "Web pages" },
                            new { code = "web2", name = "Web 2", description = "Web pages, advanced" },
                        },
                        default_template = "web",
                    });
                }
                else if (req.HttpMethod == "GET" && path == "publications/exists")
                {
                    Reply(resp, 200, new { exists = Publications.ContainsKey(req.QueryString["name"] ?? string.Empty) });
                }
                else if (req.HttpMethod == "POST" && path == "publications")
                {
                    var publication = new Publication
                    {
                        Name = req.QueryString["name"],
                        Template = req.QueryString["template"],
                        Password = req.Headers["X-Publication-Password"],
                        AccessToken = token,
                    };
                    using (var ms = new MemoryStream())
                    {
                        req.InputStream.CopyTo(ms);
                        publication.Content = ms.ToArray();
                    }
                    Publications[publication.Name] = publication;
                    Reply(resp, 200, new { url = BaseUrl + "publications/" + Uri.EscapeDataString(publication.Name) });
                }
                else if (req.HttpMethod == "GET" && path == "publications")
                {
                    var html = "<html><body>" + string.Concat(Publications.Keys.Select(n => "<p>" + WebUtility.HtmlEncode(n) + "</p>")) + "</body></html>";
                    Write(resp, 200, "text/html", Encoding.UTF8.GetBytes(html));
                }
                else
                {
                    Reply(resp, 404, new { error = "not found" });
                }
            }
        }
    }
}
