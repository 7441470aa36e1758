using System.IO;
using System.Net;
using LocalHttp;
using TorlaRio.Core;
using TorlaRio.Core.Helpers;
using TorlaRio.Core.License;
using Xunit;

namespace TorlaRio.Tests.Core
{
    [Collection("Core")]
    public class SmallJobsTests
    {
        readonly CoreInstall _install;

        public SmallJobsTests(CoreInstall install)
        {
            _install = install;
        }

        [Fact]
        public void ReadsSystemSettingsAndFlags()
        {
            var settings = SystemSettings.Instance;
            settings.AddSetting("TestFlagOn", "TRUE");
            settings.AddSetting("TestFlagOdd", "1");
            settings.AddSetting("TestFlagOdd", "yes");

            Assert.Equal("yes", settings.GetSetting("TestFlagOdd"));
            Assert.Null(settings.GetSetting("TestNoSuchSetting"));
            Assert.True(settings.GetSettingFlag("TestFlagOn"));
            Assert.False(settings.GetSettingFlag("TestFlagOdd"));
            Assert.False(settings.GetSettingFlag("TestNoSuchSetting"));
        }

        [Fact]
        public void LicenceFacadeWithoutProviderNeverPasses()
        {
            LicenseHelper.Provider = null;

            Assert.Equal("TestKey13081", LicenseHelper.GetLicenseSessionKey());
            Assert.NotNull(LicenseHelper.Config);
            Assert.False(LicenseHelper.IsValid);
        }

        [Fact]
        public void VideoHelpersAndUrlCheckOnALocalServer()
        {
            Assert.Equal("http://img.youtube.com/vi/abc-12_X/0.jpg", YoutubeHelper.GetUrlForFirstFrame("https://www.youtube.com/watch?v=abc-12_X"));
            Assert.Contains("youtube.com/embed/abc-12_X\"", YoutubeHelper.UrlToEmbedCode("https://youtu.be/abc-12_X"));
            Assert.Equal("https://vumbnail.com/76979871.jpg", VimeoHelper.GetUrlForFirstFrame("https://vimeo.com/channels/staff/76979871"));
            Assert.Contains("player.vimeo.com/video/76979871\"", VimeoHelper.UrlToEmbedCode("https://vimeo.com/76979871"));
            Assert.Equal(string.Empty, VimeoHelper.GetUrlForFirstFrame("https://example.invalid/video"));

            using (var server = new FrameServer())
            {
                var prefix = server.BaseUrl;
                Assert.True(UrlHelper.CheckUrl(prefix + "frame.jpg"));
                Assert.False(UrlHelper.CheckUrl(prefix + "missing.jpg"));
                Assert.False(UrlHelper.CheckUrl("not a url"));
                var folder = Directory.CreateDirectory(Path.Combine(_install.Root, "frames")).FullName;
                var youtube = YoutubeHelper.DownloadImageFromUrl(prefix + "frame.jpg", folder);
                var vimeo = VimeoHelper.DownloadImageFromUrl(prefix + "frame.jpg", folder);
                Assert.NotEqual(youtube, vimeo);
                Assert.Equal(new byte[] { 1, 2, 3, 4 }, File.ReadAllBytes(vimeo));
            }
        }

        /// <summary>A local server that answers /frame.jpg with four bytes and everything else with 404.</summary>
        sealed class FrameServer : LocalHttpServer
        {
            protected override void Handle(HttpListenerRequest req, HttpListenerResponse resp) =>
                Write(resp, req.Url.AbsolutePath == "/frame.jpg" ? 200 : 404, "image/jpeg",
                    req.HttpMethod == "HEAD" ? new byte[0] : new byte[] { 1, 2, 3, 4 });
        }
    }
}
