/*
 * Stores a custom proxy with a login and forced TLS 1.2 in FSPro5Settings. It then checks three
 * things: ApplyTls sets ServicePointManager's protocol and gives back the earlier one when turned
 * off, the stored settings read back as a WebProxy with the plain credentials, and NoProxy mode
 * gives no proxy. ServicePointManager is process-wide, so the protocol in force before is saved
 * first and put back in the finally block.
 */
using System.Net;
using System.Security.Cryptography;
using TorlaRio.Core.Helpers;
using TorlaRio.Core.Store;
using TorlaRio.FSPro.Store;
using TorlaRio.Tests.Core;
using TorlaRio.Tests.FSPro;
using Xunit;

namespace TorlaRio.Tests.CoreUI
{
    [Collection("Core")]
    public class NetworkSettingsTests
    {
        public NetworkSettingsTests(CoreInstall install)
        {
            // Ensure does its work once per process, so FSPro5Settings has a shipped default for
            // ReadOrDefault to copy.
            FSProInstall.Ensure(install);
        }

        [Fact]
        public void SavesAndAppliesProxyAndTlsSettings()
        {
            var before = ServicePointManager.SecurityProtocol;
            try
            {
                // What NetworkSettingsWindow's OK button stores for a custom proxy with a login.
                var settings = StoreHelper.ReadOrDefault<FSPro5Settings>();
                settings.NetworkSettings.ProxyMode = ProxyMode.Custom;
                settings.NetworkSettings.ProxyURL = "http://proxy.local:8080";
                settings.NetworkSettings.AuthRequired = true;
                settings.NetworkSettings.UserName = "anna";
                // The password is stored protected for the current user, yet the credential check
                // below gets the plain text back, so GetWebProxy unprotects it.
                settings.NetworkSettings.Password = EncryptHelper.Protect("secret", null, DataProtectionScope.CurrentUser);
                settings.NetworkSettings.Domain = "corp";
                settings.NetworkSettings.ForceTLS12 = true;
                settings.ApplyTls();
                StoreHelper.Save(settings);
                Assert.Equal(SecurityProtocolType.Tls12, ServicePointManager.SecurityProtocol);

                var proxy = (WebProxy)StoreHelper.ReadOrDefault<FSPro5Settings>().NetworkSettings.GetWebProxy();
                // Address is a Uri, and its string form adds the trailing slash to the host and
                // port.
                Assert.Equal("http://proxy.local:8080/", proxy.Address.ToString());
                var login = proxy.Credentials.GetCredential(proxy.Address, "Basic");
                Assert.Equal(new[] { "anna", "secret", "corp" }, new[] { login.UserName, login.Password, login.Domain });

                // Turning TLS off again gives back the protocol that was in force before.
                settings.NetworkSettings.ForceTLS12 = false;
                settings.ApplyTls();
                Assert.Equal(before, ServicePointManager.SecurityProtocol);

                settings.NetworkSettings.ProxyMode = ProxyMode.NoProxy;
                StoreHelper.Save(settings);
                Assert.Null(StoreHelper.ReadOrDefault<FSPro5Settings>().NetworkSettings.GetWebProxy());
            }
            finally
            {
                ServicePointManager.SecurityProtocol = before;
            }
        }
    }
}
