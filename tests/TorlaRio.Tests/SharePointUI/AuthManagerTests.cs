/*
 * Checks how AuthManager builds SharePoint credentials from the account stored in FSPro5Settings.
 * It keeps the credentials it made until Reset. When no password is stored it asks the UI
 * manager's login window, except for web sign-in. The constructor creates a fresh site with two
 * accounts and hands AuthManager a LoginWindow that counts its calls and returns a preset answer.
 * Store writes the settings and resets, so the next GetCredentials reads them afresh.
 */
using System;
using SharePoint.Integration.Lib;
using SharePoint.Integration.UI;
using Stubs.SharePoint;
using TorlaRio.Core.Store;
using TorlaRio.FSPro;
using TorlaRio.FSPro.Enums;
using TorlaRio.FSPro.Store;
using TorlaRio.Tests.Core;
using TorlaRio.Tests.FSPro;
using Xunit;

namespace TorlaRio.Tests.SharePointUI
{
    /// <summary>
    /// The SharePoint sign-in that the add-in's SharePoint jobs and 011's windows get from AuthManager,
    /// tried against a fresh in-memory site (stubs/SharePoint) with two accounts.
    /// </summary>
    [Collection("Core")]
    public class AuthManagerTests
    {
        const string SiteUrl = "https://contoso.example/sites/units";
        const string Anna = "anna@contoso.example", Bert = "bert@contoso.example";

        /// <summary>
        /// A new instance per test, passed to Initialize in the constructor, so Asked starts at
        /// zero in every test.
        /// </summary>
        readonly LoginWindow _login = new LoginWindow();

        public AuthManagerTests(CoreInstall install)
        {
            FSProInstall.Ensure(install);
            var site = SharePointSite.Create(SiteUrl);
            site.Users[Anna] = "secret";
            site.Users[Bert] = "hunter2";
            AuthManager.Initialize(_login);
        }

        // What SharePointLoginWindow's OK button stores, then resets AuthManager as the window does.
        static void Store(string user, string password, bool webAuth = false)
        {
            var settings = StoreHelper.ReadOrDefault<FSPro5Settings>();
            // SavePassword is true only when a password is given, so Store(user, null) leaves
            // nothing to sign in with.
            settings.SharePointAccountSettings = new SharePointAccountSettings { Site = SiteUrl, UserName = user, UseWebAuth = webAuth, SavePassword = password != null };
            settings.SharePointAccountSettings.SetAndProtectPassword(password);
            StoreHelper.Save(settings);
            // Without this reset, AuthManager would keep returning the credentials it already
            // built.
            AuthManager.Reset();
        }

        static string SignedInAs(SharePointCredentials credentials)
        {
            // A real login against the site proves the credentials work before the user name is
            // compared.
            Assert.True(new SharePointHelper(credentials.Site).TestLogin(credentials, out _));
            return credentials.Credentials.UserName;
        }

        [Fact]
        public void UsesTheStoredAccountUntilReset()
        {
            Store(Anna, "secret");
            var anna = AuthManager.GetCredentials();
            Assert.Equal(Anna, SignedInAs(anna));

            // Another account stored without a reset leaves the session's sign-in as it was.
            var settings = StoreHelper.ReadOrDefault<FSPro5Settings>();
            settings.SharePointAccountSettings.UserName = Bert;
            settings.SharePointAccountSettings.SetAndProtectPassword("hunter2");
            StoreHelper.Save(settings);
            // Same instance, showing that the earlier credentials are cached rather than rebuilt
            // from the changed settings.
            Assert.Same(anna, AuthManager.GetCredentials());

            AuthManager.Reset();
            Assert.Equal(Bert, SignedInAs(AuthManager.GetCredentials()));
            // Both accounts had stored passwords, so the window was never opened.
            Assert.Equal(0, _login.Asked);
        }

        [Fact]
        public void AsksForALoginWhenNoPasswordIsStored()
        {
            Store(Anna, null);

            // Cancelled: no credentials, and the next call asks again.
            Assert.Null(AuthManager.GetCredentials());
            _login.Answer = new SharePointAccountSettings { Site = SiteUrl, UserName = Anna };
            _login.Answer.SetAndProtectPassword("secret");
            Assert.Equal(Anna, SignedInAs(AuthManager.GetCredentials()));
            // Two asks: one for the cancelled call and one for this one, each with the login flag
            // set.
            Assert.Equal((2, true), (_login.Asked, _login.Login));

            // Web sign-in needs no user or password.
            Store(null, null, webAuth: true);
            Assert.True(AuthManager.GetCredentials().WebAuth);
            // Asked stays at 2, so web sign-in never opens the window.
            Assert.Equal(2, _login.Asked);
        }

        /// <summary>
        /// The add-in's UI manager as far as AuthManager calls it: its login window answers Answer.
        /// </summary>
        class LoginWindow : IUIManager
        {
            /// <summary>
            /// Null until a test sets it, which the window reports as a cancelled login.
            /// </summary>
            public SharePointAccountSettings Answer;
            public int Asked;
            public bool Login;

            public SharePointAccountSettings LaunchSharePointAuthWindow(bool login)
            {
                Asked++;
                Login = login;
                return Answer;
            }

            public bool IsWindowOpen => false;
            /// <summary>
            /// Every member AuthManager has no need of throws, so an unexpected call fails the
            /// test.
            /// </summary>
            public bool LaunchSaveToSharePoint(Func<string> exportBlock, ReusableItemType reusableItemType, string title) => throw new NotSupportedException();
            public bool LaunchSearchInSharePoint(ReusableItemType? reusableItemType, Func<ReusableItemType, string, bool> insertUnit) => throw new NotSupportedException();
            public bool LaunchUI(DialogName dlg) => throw new NotSupportedException();
            public bool LaunchUI(DialogName dlg, Func<object, object> callBack) => throw new NotSupportedException();
            public bool LaunchUI(PopupName pop) => throw new NotSupportedException();
            public bool LaunchUI(PopupName pop, bool? considerPartAsMap, object param = null) => throw new NotSupportedException();
            public UIData.InsertTOC LaunchInsertTOCWindow(int pagesCount) => throw new NotSupportedException();
            public T GetLastUserInput<T>() => throw new NotSupportedException();
        }
    }
}
