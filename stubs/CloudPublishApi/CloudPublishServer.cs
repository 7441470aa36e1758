// Stands in for the cloud publishing service that TorlaRio.FSPro.Publish.CloudPublishController
// calls. Written from that caller only: an HttpListener on 127.0.0.1 that keeps the publications
// of each session key in memory and answers
//   GET  /capabilities?access_token=                    -> 200 capabilities JSON (the offer set on it)
//   GET  /publications/exists?name=&access_token=       -> 200 {"exists"} among the session's own
//   POST /publications?name=&template=&access_token= (ZIP body, X-Publication-Password header)
//                                                       -> 200 {"url"}; 403 when the name is the
//                                                          session's and the password differs
//   GET  /publications?access_token=                    -> 200 HTML list of the session's publications
// A request whose access token is not one of Sessions gets 401. The client is pointed here by the
// SystemSettings value "CloudPublishServerUrl".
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

    public class Template
    {
        public string Code;
        public string Name;
        public string Description;
    }

    public sealed class CloudPublishServer : LocalHttpServer
    {
        /// <summary>The session keys the service knows.</summary>
        public HashSet<string> Sessions { get; } = new HashSet<string>();

        public bool OpenForBusiness { get; set; }
        public bool CustomerHasAccess { get; set; }
        public string CloudName { get; set; }
        public List<Template> Templates { get; } = new List<Template>();
        public string DefaultTemplate { get; set; }

        /// <summary>The publications of each session key, by name.</summary>
        public Dictionary<string, Dictionary<string, Publication>> Publications { get; } = new Dictionary<string, Dictionary<string, Publication>>();

        protected override void Handle(HttpListenerRequest req, HttpListenerResponse resp)
        {
            var path = req.Url.AbsolutePath.Trim('/');
            var token = req.QueryString["access_token"];
            lock (Publications)
            {
                if (token == null || !Sessions.Contains(token)) { Reply(resp, 401, new { error = "unknown session" }); return; }
                if (!Publications.TryGetValue(token, out var mine))
                    Publications[token] = mine = new Dictionary<string, Publication>();
                if (req.HttpMethod == "GET" && path == "capabilities")
                {
                    Reply(resp, 200, new
                    {
                        open_for_business = OpenForBusiness,
                        customer_has_access = CustomerHasAccess,
                        access_url = BaseUrl + "publications",
                        cloud_name = CloudName,
                        available_templates = Templates.Select(t => new { code = t.Code, name = t.Name, description = t.Description }),
                        default_template = DefaultTemplate,
                    });
                }
                else if (req.HttpMethod == "GET" && path == "publications/exists")
                {
                    Reply(resp, 200, new { exists = mine.ContainsKey(req.QueryString["name"] ?? string.Empty) });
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
                    if (mine.TryGetValue(publication.Name, out var old) && old.Password != publication.Password)
                    {
                        Reply(resp, 403, new { error = "wrong password" });
                        return;
                    }
                    using (var ms = new MemoryStream())
                    {
                        req.InputStream.CopyTo(ms);
                        publication.Content = ms.ToArray();
                    }
                    mine[publication.Name] = publication;
                    Reply(resp, 200, new { url = BaseUrl + "publications/" + Uri.EscapeDataString(publication.Name) });
                }
                else if (req.HttpMethod == "GET" && path == "publications")
                {
                    var html = "<html><body>" + string.Concat(mine.Keys.Select(n => "<p>" + WebUtility.HtmlEncode(n) + "</p>")) + "</body></html>";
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
