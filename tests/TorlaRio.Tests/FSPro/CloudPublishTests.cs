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

        /// <summary>A licence provider that answers every call with null: no cloud session.</summary>
        private class NoSession : RealProxy
        {
            public NoSession() : base(typeof(ILicenseProvider)) { }

            public override IMessage Invoke(IMessage msg) => new ReturnMessage(null, null, 0, null, (IMethodCallMessage)msg);
        }

        [Fact]
        public void PublishesToTheCloudServiceWithTheSessionKey()
        {
            using (var server = new CloudPublishServer())
            {
                SystemSettings.Instance.AddSetting("CloudPublishServerUrl", server.BaseUrl);
                LicenseHelper.Provider = null;
                var controller = new CloudPublishController();

                var capabilities = controller.RequestCapabilities();
                Assert.Equal(RequestResultStatus.OK, capabilities.ResultStatus);
                Assert.True(capabilities.Result.IsServiceAvailable && capabilities.Result.CanPublish);
                Assert.Equal(new[] { "web", "web2" }, capabilities.Result.Templates.Select(t => t.Code));
                Assert.Equal("web", capabilities.Result.DefaultTemplate);
                Assert.Equal(server.BaseUrl + "publications?access_token=", CloudPublishController.GoToPublicationsUrl);

                Assert.False(controller.RequestExistance("Manual 1"));
                var settings = controller.GetPublisherSettings("Manual 1");
                Directory.CreateDirectory(settings.Folder);
                File.WriteAllText(Path.Combine(settings.Folder, "Manual 1.html"), "<html/>");
                settings.CloudPublishSettings = new CloudPublishSettings { PublicationName = "Manual 1", Password = "secret", TemplateCode = "web" };

                var upload = controller.GetUploadInfo(settings);
                Assert.Equal(server.BaseUrl + "publications/Manual%201", upload.Result);
                Assert.True(controller.RequestExistance("Manual 1"));
                var publication = server.Publications["Manual 1"];
                Assert.Equal(new[] { "web", "secret", "TestKey13081" }, new[] { publication.Template, publication.Password, publication.AccessToken });
                using (var zip = ZipFile.Read(new MemoryStream(publication.Content)))
                    Assert.Equal("Manual 1.html", zip.Entries.Single().FileName);
                Directory.Delete(settings.Folder, true);

                // Without a session key the service is not asked.
                LicenseHelper.Provider = (ILicenseProvider)new NoSession().GetTransparentProxy();
                try
                {
                    var refused = controller.RequestCapabilities();
                    Assert.Equal(RequestResultStatus.NoCloudSession, refused.ResultStatus);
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
