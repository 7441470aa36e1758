using System;
using System.IO;
using System.Net;
using Ionic.Zip;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TorlaRio.Core;
using TorlaRio.Core.Helpers;
using TorlaRio.Core.License;
using TorlaRio.FSPro.Store;

namespace TorlaRio.FSPro.Publish
{
    /// <summary>
    /// The answer of the publishing service: Result is meant only when ResultStatus is OK.
    /// </summary>
    public class RequestResult<T>
    {
        public T Result { get; set; }

        public RequestResultStatus ResultStatus { get; set; }
    }

    /// <summary>
    /// Talks to the cloud publishing service: what the customer may publish, whether a publication
    /// name is taken, and the upload of a document published into a local folder. Every request
    /// carries the licence session key; without one the service is not asked and the answer is
    /// NoCloudSession. The system setting CloudPublishServerUrl names the service, else the
    /// production address is used.
    /// </summary>
    public class CloudPublishController
    {
        private const string ProductionUrl = "https://publish.example/api/";
        private const int RequestTimeOut = 10 * 1000;

        private static string ServerUrl
        {
            get
            {
                var url = SystemSettings.Instance.GetSetting("CloudPublishServerUrl") ?? ProductionUrl;
                return url.EndsWith("/") ? url : url + "/";
            }
        }

        /// <summary>
        /// The page listing the customer's publications; the session key goes at its end.
        /// </summary>
        public static string GoToPublicationsUrl => ServerUrl + "publications?access_token=";

        public RequestResult<CloudPublishCapabilities> RequestCapabilities()
        {
            var reply = Request("GET", "capabilities", null, null, null);
            return new RequestResult<CloudPublishCapabilities>
            {
                ResultStatus = reply.ResultStatus,
                Result = reply.ResultStatus == RequestResultStatus.OK
                    ? JsonConvert.DeserializeObject<CloudPublishCapabilities>(reply.Result)
                    : new CloudPublishCapabilities(),
            };
        }

        /// <summary>
        /// True when a publication of that name exists; null when the service gave no answer.
        /// </summary>
        public bool? RequestExistance(string publicationName)
        {
            var reply = Request("GET", "publications/exists", "name=" + Uri.EscapeDataString(publicationName), null, null);
            if (reply.ResultStatus != RequestResultStatus.OK)
                return null;
            return JObject.Parse(reply.Result).Value<bool>("exists");
        }

        /// <summary>
        /// Settings that publish the document as HTML into a new local folder, from where
        /// GetUploadInfo sends it.
        /// </summary>
        public UIData.PublisherSettings GetPublisherSettings(string publicationName)
        {
            return new UIData.PublisherSettings
            {
                Name = publicationName,
                Folder = Path.Combine(Path.GetTempPath(), "FSProCloudPublish", Guid.NewGuid().ToString("N")),
                Output = new UIData.PublisherSettings.OutputOptions(),
            };
        }

        /// <summary>
        /// Sends the published folder as a ZIP; the result holds the address of the publication.
        /// </summary>
        public RequestResult<string> GetUploadInfo(UIData.PublisherSettings settings)
        {
            var cloud = settings.CloudPublishSettings;
            byte[] content;
            using (var zip = new ZipFile())
            using (var stream = new MemoryStream())
            {
                zip.AddDirectory(settings.Folder);
                zip.Save(stream);
                content = stream.ToArray();
            }
            var query = "name=" + Uri.EscapeDataString(cloud.PublicationName) + "&template=" + Uri.EscapeDataString(cloud.TemplateCode);
            var reply = Request("POST", "publications", query, cloud.Password, content);
            return new RequestResult<string>
            {
                ResultStatus = reply.ResultStatus,
                Result = reply.ResultStatus == RequestResultStatus.OK ? JObject.Parse(reply.Result).Value<string>("url") : null,
            };
        }

        private static RequestResult<string> Request(string method, string path, string query, string password, byte[] content)
        {
            var key = LicenseHelper.GetLicenseSessionKey();
            if (string.IsNullOrEmpty(key))
                return new RequestResult<string> { ResultStatus = RequestResultStatus.NoCloudSession };

            var url = ServerUrl + path + "?access_token=" + Uri.EscapeDataString(key) + (query == null ? string.Empty : "&" + query);
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.Timeout = RequestTimeOut;
            request.Proxy = ProxyHelper.GetProxy();
            if (password != null)
                request.Headers.Add("X-Publication-Password", password);
            try
            {
                if (content != null)
                {
                    request.ContentType = "application/zip";
                    using (var stream = request.GetRequestStream())
                        stream.Write(content, 0, content.Length);
                }
                using (var response = request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                    return new RequestResult<string> { ResultStatus = RequestResultStatus.OK, Result = reader.ReadToEnd() };
            }
            catch (WebException ex)
            {
                LogHelper.Error("Cloud publish request failed: " + path, ex, true);
                var status = ex.Status == WebExceptionStatus.Timeout ? RequestResultStatus.TimeOut
                    : (ex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.Unauthorized ? RequestResultStatus.NoCloudSession
                    : RequestResultStatus.ServerError;
                return new RequestResult<string> { ResultStatus = status };
            }
        }
    }
}
