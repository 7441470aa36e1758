/*
 * Runs CloudPublishController against a local CloudPublishServer that knows two session keys and
 * two templates; the controller gets the server's URL through SystemSettings. The test covers
 * capabilities, existence checks, the upload of a zipped publication folder, and the password
 * guard on an existing publication. It then swaps LicenseHelper.Provider for proxies that hand out
 * other session keys. Provider is static, so the finally block sets it back to null.
 */
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using CloudPublishApi;
using Ionic.Zip;
using TorlaRio.Core;
using TorlaRio.Core.License;
using TorlaRio.FSPro.Publish;
using TorlaRio.Tests.Core;
using Xunit;

namespace TorlaRio.Tests.FSPro
{
    [Collection("Core")]
    public class CloudPublishTests
    {
        public CloudPublishTests(CoreInstall install)
        {
            FSProInstall.Ensure(install);
        }

        /// <summary>A licence provider whose session key is the one given (null: no cloud session).</summary>
        private class Session : RealProxy
        {
            readonly string _key;

            /// <summary>
            /// Every call made through the transparent proxy returns the stored key as its result
            /// with no out arguments, whatever ILicenseProvider member is called.
            /// </summary>
            public Session(string key) : base(typeof(ILicenseProvider)) { _key = key; }

            public override IMessage Invoke(IMessage msg) => new ReturnMessage(_key, null, 0, null, (IMethodCallMessage)msg);
        }

        [Fact]
        public void PublishesToTheCloudServiceWithTheSessionKey()
        {
            using (var server = new CloudPublishServer { OpenForBusiness = true, CustomerHasAccess = true, DefaultTemplate = "manual" })
            {
                server.Sessions.Add("TestKey13081");
                server.Sessions.Add("Other");
                server.Templates.Add(new Template { Code = "manual", Name = "Manual" });
                server.Templates.Add(new Template { Code = "site", Name = "Site" });
                SystemSettings.Instance.AddSetting("CloudPublishServerUrl", server.BaseUrl);
                // With Provider null, the session key in use is "TestKey13081", as the publication
                // lookup below under that key shows.
                LicenseHelper.Provider = null;
                var controller = new CloudPublishController();

                var capabilities = controller.RequestCapabilities();
                Assert.Equal(RequestResultStatus.OK, capabilities.ResultStatus);
                Assert.True(capabilities.Result.IsServiceAvailable && capabilities.Result.CanPublish);
                Assert.Equal(new[] { "manual", "site" }, capabilities.Result.Templates.Select(t => t.Code));
                Assert.Equal("manual", capabilities.Result.DefaultTemplate);
                // The publications link ends in an empty access token.
                Assert.Equal(server.BaseUrl + "publications?access_token=", CloudPublishController.GoToPublicationsUrl);

                Assert.False(controller.RequestExistance("Manual 1"));
                var settings = controller.GetPublisherSettings("Manual 1");
                Directory.CreateDirectory(settings.Folder);
                File.WriteAllText(Path.Combine(settings.Folder, "Manual 1.html"), "<html/>");
                settings.CloudPublishSettings = new CloudPublishSettings { PublicationName = "Manual 1", Password = "secret", TemplateCode = "site" };

                var upload = controller.GetUploadInfo(settings);
                // The publication name is escaped in the upload URL, so its space becomes %20.
                Assert.Equal(server.BaseUrl + "publications/Manual%201", upload.Result);
                Assert.True(controller.RequestExistance("Manual 1"));
                var publication = server.Publications["TestKey13081"]["Manual 1"];
                Assert.Equal(new[] { "site", "secret" }, new[] { publication.Template, publication.Password });
                using (var zip = ZipFile.Read(new MemoryStream(publication.Content)))
                    Assert.Equal("Manual 1.html", zip.Entries.Single().FileName);
                // Publishing over it takes its password
                settings.CloudPublishSettings.Password = "guess";
                // The second upload with the wrong password is refused as a server error.
                Assert.Equal(RequestResultStatus.ServerError, controller.GetUploadInfo(settings).ResultStatus);
                Assert.Equal("secret", server.Publications["TestKey13081"]["Manual 1"].Password);
                Directory.Delete(settings.Folder, true);

                try
                {
                    // Another session has publications of its own; a key the service doesn't know has no session.
                    LicenseHelper.Provider = (ILicenseProvider)new Session("Other").GetTransparentProxy();
                    // RequestExistance gives false when the session has no such publication, and
                    // null further down when there is no session key at all.
                    Assert.False(controller.RequestExistance("Manual 1"));
                    LicenseHelper.Provider = (ILicenseProvider)new Session("Expired").GetTransparentProxy();
                    // The server refuses a key it does not know, and the controller reports that
                    // as NoCloudSession.
                    Assert.Equal(RequestResultStatus.NoCloudSession, controller.RequestCapabilities().ResultStatus);
                    // Without a session key the service is not asked.
                    LicenseHelper.Provider = (ILicenseProvider)new Session(null).GetTransparentProxy();
                    var refused = controller.RequestCapabilities();
                    Assert.Equal(RequestResultStatus.NoCloudSession, refused.ResultStatus);
                    // A refused request still carries a Result, but with no default template.
                    Assert.Null(refused.Result.DefaultTemplate);
                    Assert.Null(controller.RequestExistance("Manual 1"));
                }
                finally
                {
                    LicenseHelper.Provider = null;
                }
            }
        }
    }
}
