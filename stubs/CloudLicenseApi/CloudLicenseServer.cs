// Stands in for the cloud licence API ("capi" at https://console.example) that
// TorlaRio.Licenses.LicProtector.CloudLicenseProvider calls. Written from that caller only: an
// HttpListener on 127.0.0.1 that holds accounts but no licence, so it always refuses, with HTTP 422
// and an error list {"errors":[{"errorCode","message"}]}:
//   POST Sessions (log in)  -> NotAuthorized for an unknown user or a wrong password; for an account
//                              NoLicenceCanTrial, or NoMoreTrialsAvailable when a trial is asked
//   PUT  Sessions/{id}      -> NoLicense (no session is ever handed out, so none can be refreshed)
//   POST TrialRequests      -> NoMoreTrialsAvailable
//   POST GenerateKey        -> NotAuthorized
// It signs nothing and hands out no session or key. The client is pointed here by the
// SystemSettings value "LicenseServerUrl".
using System.Collections.Generic;
using System.IO;
using System.Net;
using LocalHttp;
using Newtonsoft.Json.Linq;

namespace CloudLicenseApi
{
    public sealed class CloudLicenseServer : LocalHttpServer
    {
        /// <summary>Known accounts: user name to password.</summary>
        public Dictionary<string, string> Accounts { get; } = new Dictionary<string, string>();

        /// <summary>Every request as received: "METHOD path" and its JSON body.</summary>
        public List<KeyValuePair<string, JObject>> Requests { get; } = new List<KeyValuePair<string, JObject>>();

        protected override void Handle(HttpListenerRequest req, HttpListenerResponse resp)
        {
            var path = req.Url.AbsolutePath.Trim('/');
            var body = JObject.Parse(new StreamReader(req.InputStream).ReadToEnd());
            lock (Requests)
                Requests.Add(new KeyValuePair<string, JObject>(req.HttpMethod + " " + path, body));
            var parts = path.Split('/');
            string error;
            if (req.HttpMethod == "POST" && path == "Sessions")
                error = !Accounts.TryGetValue((string)body["UserName"] ?? "", out var password) || password != (string)body["Password"]
                    ? "NotAuthorized" : (bool?)body["Trial"] == true ? "NoMoreTrialsAvailable" : "NoLicenceCanTrial";
            else if (req.HttpMethod == "PUT" && parts.Length == 2 && parts[0] == "Sessions")
                error = "NoLicense";
            else if (req.HttpMethod == "POST" && path == "TrialRequests")
                error = "NoMoreTrialsAvailable";
            else if (req.HttpMethod == "POST" && path == "GenerateKey")
                error = "NotAuthorized";
            else
            {
                Reply(resp, 404, new { error = "not found" });
                return;
            }
            Reply(resp, 422, new { errors = new[] { new { errorCode = error, message = error } } });
        }
    }
}
