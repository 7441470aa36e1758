// Stands in for the helpdesk ticket API (the "Tickets" service at https://shop-broker.example) that
// TorlaRio.Core.TechIssueAPI and Uploader call. Written from those callers only: an HttpListener on
// 127.0.0.1 that keeps tickets and their attachments in memory and answers
//   POST /users/tickets/create                          -> 201 {"id","url"}
//   PUT  /users/tickets/{id}                            -> 200 {"id","url"}, 404 for an unknown ticket
//   POST /users/tickets/{id}/attachFile?file_name=&access_token= (multipart/form-data)
//                                                       -> 200 {"id","url"}, 404 for an unknown ticket
// A request without an access token gets 401. The client is pointed here by the SystemSettings
// value "HelpdeskServerUrl".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using LocalHttp;
using Newtonsoft.Json.Linq;

namespace HelpdeskApi
{
    public class Ticket
    {
        public long Id;
        public string AccessToken;
        public string Subject;
        public List<string> Comments = new List<string>();
        public List<Attachment> Attachments = new List<Attachment>();
    }

    public class Attachment
    {
        public long Id;
        public string FileName;
        public Dictionary<string, string> Fields = new Dictionary<string, string>();
        public string PartFileName;
        public string ContentType;
        public byte[] Content;
    }

    public sealed class HelpdeskServer : LocalHttpServer
    {
        long _nextId = 1000;

        public Dictionary<long, Ticket> Tickets { get; } = new Dictionary<long, Ticket>();

        protected override void Handle(HttpListenerRequest req, HttpListenerResponse resp)
        {
            var parts = req.Url.AbsolutePath.Trim('/').Split('/');
            byte[] body;
            using (var ms = new MemoryStream())
            {
                req.InputStream.CopyTo(ms);
                body = ms.ToArray();
            }
            if (parts.Length < 3 || parts[0] != "users" || parts[1] != "tickets")
            {
                Reply(resp, 404, new { error = "not found" });
                return;
            }
            lock (Tickets)
            {
                if (req.HttpMethod == "POST" && parts.Length == 3 && parts[2] == "create")
                {
                    var json = JObject.Parse(Encoding.UTF8.GetString(body));
                    if (string.IsNullOrEmpty((string)json["access_token"])) { Reply(resp, 401, new { error = "access_token missing" }); return; }
                    var ticket = new Ticket { Id = ++_nextId, AccessToken = (string)json["access_token"] };
                    Fill(ticket, json);
                    Tickets.Add(ticket.Id, ticket);
                    Reply(resp, 201, new { id = ticket.Id, url = TicketUrl(ticket.Id) });
                    return;
                }
                long id;
                Ticket found;
                if (!long.TryParse(parts[2], out id) || !Tickets.TryGetValue(id, out found))
                {
                    Reply(resp, 404, new { error = "no such ticket" });
                    return;
                }
                if (req.HttpMethod == "PUT" && parts.Length == 3)
                {
                    var json = JObject.Parse(Encoding.UTF8.GetString(body));
                    if (string.IsNullOrEmpty((string)json["access_token"])) { Reply(resp, 401, new { error = "access_token missing" }); return; }
                    Fill(found, json);
                    Reply(resp, 200, new { id = found.Id, url = TicketUrl(found.Id) });
                }
                else if (req.HttpMethod == "POST" && parts.Length == 4 && parts[3] == "attachFile")
                {
                    if (string.IsNullOrEmpty(req.QueryString["access_token"])) { Reply(resp, 401, new { error = "access_token missing" }); return; }
                    var attachment = new Attachment { Id = ++_nextId, FileName = req.QueryString["file_name"] };
                    ReadMultipart(req.ContentType, body, attachment);
                    found.Attachments.Add(attachment);
                    Reply(resp, 200, new { id = attachment.Id, url = TicketUrl(found.Id) + "/attachments/" + attachment.Id });
                }
                else
                {
                    Reply(resp, 405, new { error = "method not allowed" });
                }
            }
        }

        static void Fill(Ticket ticket, JObject json)
        {
            ticket.Subject = (string)json["ticket"]?["subject"];
            var comment = (string)json["ticket"]?["comment"]?["body"];
            if (comment != null)
                ticket.Comments.Add(comment);
        }

        /// <summary>
        /// Splits a multipart/form-data body at its boundary: parts with a filename become the
        /// attachment's content, the others its form fields.
        /// </summary>
        static void ReadMultipart(string contentType, byte[] body, Attachment attachment)
        {
            var boundary = Encoding.ASCII.GetBytes("--" + contentType.Split(new[] { "boundary=" }, StringSplitOptions.None)[1]);
            var starts = new List<int>();
            for (int i = IndexOf(body, boundary, 0); i >= 0; i = IndexOf(body, boundary, i + boundary.Length))
                starts.Add(i);
            for (int n = 0; n + 1 < starts.Count; n++)
            {
                int from = starts[n] + boundary.Length + 2, to = starts[n + 1] - 2;
                int split = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), from);
                var headers = Encoding.UTF8.GetString(body, from, split - from);
                var content = new byte[to - split - 4];
                Buffer.BlockCopy(body, split + 4, content, 0, content.Length);
                var name = Header(headers, "name");
                var fileName = Header(headers, "filename");
                if (fileName == null)
                {
                    attachment.Fields[name] = Encoding.UTF8.GetString(content);
                    continue;
                }
                attachment.PartFileName = fileName;
                attachment.ContentType = headers.Split(new[] { "\r\n" }, StringSplitOptions.None)
                    .Where(h => h.StartsWith("Content-Type:")).Select(h => h.Substring(13).Trim()).FirstOrDefault();
                attachment.Content = content;
            }
        }

        static int IndexOf(byte[] data, byte[] what, int from)
        {
            for (int i = from; i <= data.Length - what.Length; i++)
            {
                int j = 0;
                while (j < what.Length && data[i + j] == what[j]) j++;
                if (j == what.Length) return i;
            }
            return -1;
        }

        static string Header(string headers, string attribute)
        {
            var key = " " + attribute + "=\"";
            var i = headers.IndexOf(key, StringComparison.Ordinal);
            return i < 0 ? null : headers.Substring(i + key.Length, headers.IndexOf('"', i + key.Length) - i - key.Length);
        }

        string TicketUrl(long id)
        {
            return BaseUrl + "tickets/" + id;
        }
    }
}
