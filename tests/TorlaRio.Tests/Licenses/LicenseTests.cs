using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CloudLicenseApi;
using TorlaRio.Core;
using TorlaRio.Core.CompositeRoles.UI;
using TorlaRio.Core.I18n;
using TorlaRio.Core.License;
using TorlaRio.Core.Store;
using TorlaRio.Licenses.LicProtector;
using TorlaRio.Tests.Core;
using Xunit;

namespace TorlaRio.Tests.Licenses
{
    /// <summary>
    /// The licence providers against the stand-ins, which always refuse: the cloud licence API on
    /// 127.0.0.1 (reached through the LicenseServerUrl setting) and the LicProtector component.
    /// </summary>
    [Collection("Core")]
    public class LicenseTests
    {
        readonly CoreInstall _install;

        public LicenseTests(CoreInstall install)
        {
            _install = install;
        }

        /// <summary>Runs the body with the cloud stand-in set up and every message box answered by answer.</summary>
        static void WithCloudServer(DialogMsg.DialogResult answer, Action<CloudLicenseServer, List<string>> body)
        {
            var shown = new List<string>();
            var previous = DialogMsg.showMsg;
            DialogMsg.showMsg = (text, caption, buttons, icon) => { shown.Add(text); return answer; };
            using (var server = new CloudLicenseServer())
            {
                SystemSettings.Instance.AddSetting("LicenseServerUrl", server.BaseUrl);
                try
                {
                    body(server, shown);
                }
                finally
                {
                    SystemSettings.Instance.AddSetting("LicenseServerUrl", null);
                    DialogMsg.showMsg = previous;
                    StoreHelper.Delete<CloudSession>("CloudSession");
                }
            }
        }

        [Fact]
        public void CloudLogInIsRefusedWithTheMappedMessage()
        {
            WithCloudServer(DialogMsg.DialogResult.Yes, (server, shown) =>
            {
                server.Accounts["ann@example.com"] = "secret";
                var provider = new CloudLicenseProvider(null);

                var error = provider.RequestLicense("ann@example.com", "wrong");
                Assert.Equal("NotAuthorized", error.ErrorCode);
                Assert.Equal(TorlaRio.Licenses.LicProtector.Messages.NotAuthorized.Text, error.Message);
                Assert.Equal(error.Message, provider.ErrorMessage);

                // An account without a licence: the user is asked for a trial, says yes, and the
                // log-in is sent again as a trial, which is refused too.
                error = provider.RequestLicense("ann@example.com", "secret");
                Assert.Equal("NoMoreTrialsAvailable", error.ErrorCode);
                Assert.Equal(TorlaRio.Core.Messages.NoMoreTrials.Text, error.Message);
                Assert.Equal(new[] { UIMessages.RequestTrial.Text }, shown);
                var logins = server.Requests.Skip(1).Select(r => r.Value).ToList();
                Assert.Equal(new[] { "POST Sessions", "POST Sessions" }, server.Requests.Skip(1).Select(r => r.Key));
                Assert.Equal(new bool?[] { false, true }, logins.Select(l => (bool?)l["Trial"]));
                Assert.Equal("7.0.0", (string)logins[0]["ProductVersion"]);
                Assert.Equal(new InformationCollector().GetSystemKey(), (string)logins[0]["SystemId"]);
                Assert.Null(StoreHelper.Read<CloudSession>("CloudSession"));
            });

            // Declining the trial leaves the refusal the code has no message for.
            WithCloudServer(DialogMsg.DialogResult.No, (server, shown) =>
            {
                server.Accounts["ann@example.com"] = "secret";
                var error = new CloudLicenseProvider(null).RequestLicense("ann@example.com", "secret");
                Assert.Equal("NoLicenceCanTrial", error.ErrorCode);
                Assert.Equal(TorlaRio.Licenses.LicProtector.Messages.UnknownError.Text, error.Message);
                Assert.Single(server.Requests);
            });
        }

        [Fact]
        public void TrialRequestIsRefused()
        {
            WithCloudServer(DialogMsg.DialogResult.OK, (server, shown) =>
            {
                var answer = new CloudLicenseProvider(null).RequestTrial("ann@example.com", "Ann", "Lee");

                Assert.Equal(TorlaRio.Core.Messages.NoMoreTrials.Text, answer.Key);
                Assert.False(answer.Value);
                var sent = server.Requests.Single();
                Assert.Equal("POST TrialRequests", sent.Key);
                Assert.Equal(new[] { "ann@example.com", "Ann", "Lee", "1" }, new[] { "Email", "FirstName", "LastName", "Version" }.Select(k => (string)sent.Value[k]));
            });
        }

        [Fact]
        public void CloudCheckOfAStoredSessionIsRefused()
        {
            WithCloudServer(DialogMsg.DialogResult.OK, (server, shown) =>
            {
                // A stored session that no key of the licence server signed.
                StoreHelper.Save(new CloudSession
                {
                    Id = 42, UserName = "bob@example.com", Password = "pw", SystemId = "sys", Version = 1,
                    ValidUntil = DateTime.Today.AddDays(10), LicenseValidUntil = DateTime.Today.AddDays(10),
                    SharePointIntegration = true, Signature = Convert.ToBase64String(new byte[256]),
                }, "CloudSession");
                var provider = new CloudLicenseProvider(null);
                var received = new List<LicenseInfoReceivedEventArgs>();
                provider.LicenseInfoReceived += (s, e) => received.Add(e);
                LicenseHelper.Provider = provider;
                try
                {
                    // After the refusals the code opens the login window, which no one answers.
                    LicenseHelper.CheckLicense();

                    Assert.False(LicenseHelper.IsValid);
                    Assert.Equal("LoginCancelled", provider.ErrorMessage);
                    Assert.True(((CloudSession)received.Single().CurrentCloudSession).SharePointIntegration);
                    // The refresh is refused (NoLicense), which drops the session's id; the log-in
                    // with the stored credentials is refused twice (NotAuthorized).
                    Assert.Equal(new[] { "PUT Sessions/42", "POST Sessions", "POST Sessions" }, server.Requests.Select(r => r.Key));
                    Assert.Equal(0, StoreHelper.Read<CloudSession>("CloudSession").Id);
                    Assert.Equal(new[] { UIMessages.LoginFailed.Text, UIMessages.LoginFailed.Text }, shown);
                    Assert.Null(LicenseHelper.GetLicenseSessionKey());
                }
                finally
                {
                    LicenseHelper.Provider = null;
                }
            });
        }

        [Fact]
        public void ComponentCheckIsRefused()
        {
            File.WriteAllText(Path.Combine(_install.Install, "license.jpg"), "");
            File.WriteAllText(Path.Combine(_install.Install, "license-bg.jpg"), "");
            var lic = Path.Combine(_install.Root, "fspro.lic");
            File.WriteAllText(lic, "licence");
            LicenseHelper.Config = LicenseConfig.Default;
            LicenseHelper.Config.Path = lic;
            var product = new ProductInfo { Name = "FsPro", MainFeatureCode = new FeatureCode("QHD001"), ServerFeatureCode = new FeatureCode("QHD002") };
            LicenseHelper.Provider = new LicProtectorWrapper(product, null, null);
            try
            {
                LicenseHelper.CheckLicense();

                Assert.False(LicenseHelper.IsValid);
                Assert.False(string.IsNullOrEmpty(LicenseHelper.Reason));
                Assert.Null(LicenseHelper.License);
                // The licence file went into the user's store first and the config points at it.
                var copy = Path.Combine(StoreRegistry.LocationOf<LicenseConfig>(), "fspro.lic");
                Assert.Equal(copy, LicenseHelper.Config.Path);
                Assert.Equal("licence", File.ReadAllText(copy));
                // Refused, the product counts as a demo.
                Assert.True(LicenseHelper.CheckDemoMode());
                Assert.True(LicenseHelper.Provider.HasError);
                Assert.Null(LicenseHelper.GetLicenseSessionKey());

                // Without a licence file the check stops before the component is asked.
                File.Delete(copy);
                Assert.Throws<InvalidLicenseException>(() => LicenseHelper.CheckLicense());
                Assert.False(LicenseHelper.IsValid);
            }
            finally
            {
                LicenseHelper.Provider = null;
                LicenseHelper.Config = LicenseConfig.Default;
                StoreHelper.Delete<LicenseConfig>();
            }
        }

        [Fact]
        public void CallHomeRules()
        {
            // Never succeeded: call.
            Assert.True(CallHomeValidator.ShouldCallNow(new CallHomeInfo { LastTimeCheckedFor = DateTime.Now }));
            // Already checked today: skip, however old the last success.
            Assert.False(CallHomeValidator.ShouldCallNow(new CallHomeInfo { LastSuccessfulOn = DateTime.Now.AddDays(-30), LastTimeCheckedFor = DateTime.Now }));
            // Last success 7 days old: call; 6 days old: not yet.
            Assert.True(CallHomeValidator.ShouldCallNow(new CallHomeInfo { LastSuccessfulOn = DateTime.Now.AddDays(-7), LastTimeCheckedFor = DateTime.Now.AddDays(-1) }));
            Assert.False(CallHomeValidator.ShouldCallNow(new CallHomeInfo { LastSuccessfulOn = DateTime.Now.AddDays(-6), LastTimeCheckedFor = DateTime.Now.AddDays(-1) }));
        }
    }
}
