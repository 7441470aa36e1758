/*
 * Collects a SharePoint site URL, login and password in a dialog, checks them, and on success
 * stores them both in the persisted FSPro5Settings and in the SharePointAccountSettings property
 * for the caller. On load the window translates its labels, refills the fields from the stored
 * settings and enables or disables the credential controls to match the web-auth checkbox. OK runs
 * Validate first, then, when a password is needed, a live login test through SharePointHelper, and
 * maps each kind of failure to its own message. The _login flag, set in the constructor, decides
 * whether a password and a live test are required even when the password is not being saved.
 */
using TorlaRio.Core;
using TorlaRio.Core.Helpers;
using TorlaRio.Core.I18n;
using TorlaRio.Core.Store;
using TorlaRio.FSPro.Store;
using Microsoft.SharePoint.Client;
using SharePoint.Integration.Lib;
using System;
using System.Net;
using System.Windows;

namespace SharePoint.Integration.UI
{
    /// <summary>
    /// Interaction logic for SharePointLoginWindow.xaml
    /// </summary>
    public partial class SharePointLoginWindow : Window
    {
        /// <summary>
        /// When true, a password and a live login test are required; when false they are required
        /// only if the save-password box is checked.
        /// </summary>
        private bool _login;

        public SharePointLoginWindow(bool login = true)
        {
            InitializeComponent();
            this._login = login;
        }

        /// <summary>
        /// Set only on the success path of btnOK_Click, just before the dialog result is set.
        /// </summary>
        public SharePointAccountSettings SharePointAccountSettings { get; private set; }

        /// <summary>
        /// Runs from Window_Loaded, so the labels are translated each time the window is shown.
        /// </summary>
        private void Localize()
        {
            Title = TranslationHelper.GetTranslation("Window.SharePointLoginWindow.Title", Title);

            lblSite.Text = TranslationHelper.GetTranslation("Controls.SharePointLoginWindow.lblSite", lblSite.Text);
            lblLogin.Text = TranslationHelper.GetTranslation("Controls.SharePointLoginWindow.lblLogin", lblLogin.Text);
            lblPassword.Text = TranslationHelper.GetTranslation("Controls.SharePointLoginWindow.lblPassword", lblPassword.Text);
            chkSavePassword.Content = TranslationHelper.GetTranslation("Controls.SharePointLoginWindow.chkSavePassword", (string)chkSavePassword.Content);
            chkWebAuth.Content = TranslationHelper.GetTranslation("Controls.SharePointLoginWindow.chkWebAuth", (string)chkWebAuth.Content);
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, showing one warning per call: site
        /// present, site an absolute URL, then, unless web auth is checked, login present, password
        /// present when needed, and credentials constructible.
        /// </summary>
        private bool Validate()
        {
            // Site text is required
            if (string.IsNullOrEmpty(txtSite.Text))
            {
                string msg = TranslationHelper.GetTranslation("DialogMessages.SharePointLoginWindow.SiteIsRequired", "'Site' is a required field");
                MessageBox.Show(this, msg, "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            // Site text is a valid URL
            Uri uri = null;
            // UriKind.Absolute rejects input without a scheme, such as 'sites/team', which fails
            // here.
            if (!Uri.TryCreate(txtSite.Text, UriKind.Absolute, out uri))
            {
                string msg = TranslationHelper.GetTranslation("DialogMessages.SharePointLoginWindow.WrongSiteURL", "Site URL is wrong");
                MessageBox.Show(this, msg, "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            // only if web auth is not checked
            if (chkWebAuth.IsChecked != true)
            {
                // login text is required
                if (string.IsNullOrEmpty(txtLogin.Text))
                {
                    string msg = TranslationHelper.GetTranslation("DialogMessages.SharePointLoginWindow.LoginIsRequired", "'Login' is a required field");
                    MessageBox.Show(this, msg, "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
                // Password is required when logging in or if it was selected to save password
                if ((this._login || chkSavePassword.IsChecked == true) && string.IsNullOrEmpty(txtPassword.Password))
                {
                    string msg = TranslationHelper.GetTranslation("DialogMessages.SharePointLoginWindow.PasswordIsRequired", "'Password' is a required field");
                    MessageBox.Show(this, msg, "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
                // login and passowrd must be a valid sharepoint credentials
                try
                {
                    // Only whether the constructor throws matters here; any exception is reported
                    // as an incorrect login. Inside this branch web auth is unchecked, so the last
                    // argument is false.
                    SharePointCredentials credential = new SharePointCredentials(txtSite.Text, txtLogin.Text, txtPassword.Password, chkWebAuth.IsChecked == true);
                }
                catch (Exception)
                {
                    string msg = TranslationHelper.GetTranslation("DialogMessages.SharePointLoginWindow.LoginIncorrect", "Login is incorrect");
                    MessageBox.Show(this, msg, "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
            }

            // With web auth checked, only the two site checks apply.
            return true;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (!Validate())
            {
                return;
            }

            string site = txtSite.Text;
            string login = txtLogin.Text;
            string password = txtPassword.Password;
            // Built again from the same fields that Validate just accepted.
            SharePointCredentials credentials = new SharePointCredentials(site, login, password, chkWebAuth.IsChecked == true);
            SharePointHelper spH = new SharePointHelper(txtSite.Text);
            Exception exception = null;
            bool result = false;
            // The live test runs under the same condition that made the password required in
            // Validate; otherwise the entry is accepted without contacting the site.
            if (this._login || chkSavePassword.IsChecked == true)
            {
                result = spH.TestLogin(credentials, out exception);
            }
            else
            {
                result = true;
            }

            if (!result)
            {
                // TestLogin returned false without an exception, so only a generic failure message
                // can be shown.
                if (exception == null)
                {
                    string msg = TranslationHelper.GetTranslation("DialogMessages.SharePointLoginWindow.LoginFailed", "Login failed");
                    MessageBox.Show(this, msg, "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {
                    // Only an HTTP 404 gets its own message; other WebExceptions, including ones
                    // whose Response is not an HttpWebResponse, fall through to the network-error
                    // message below.
                    if (exception is WebException)
                    {
                        WebException webException = (WebException)exception;
                        HttpWebResponse resp = webException.Response as HttpWebResponse;
                        if (resp != null)
                        {
                            if (resp.StatusCode == HttpStatusCode.NotFound)
                            {
                                LogHelper.Error($"Sharepoint site not found: {credentials.Site}. {webException}");
                                string msg = TranslationHelper.GetTranslation("DialogMessages.SharePointLoginWindow.SiteNotFound", "Site not found !");
                                MessageBox.Show(this, msg, "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                                return;
                            }
                        }
                    }
                    else if (exception is IdcrlException)
                    {
                        // An IdcrlException is treated as rejected credentials and logged with its
                        // details.
                        LogHelper.Error($"Invalid login or password: {exception}");
                        string msg = TranslationHelper.GetTranslation("DialogMessages.SharePointLoginWindow.InvalidLoginOrPassword", "Invalid login or password");
                        MessageBox.Show(this, msg, "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    // Reached for any exception not handled above; the window stays open so the
                    // user can correct the input and retry.
                    string message = TranslationHelper.GetTranslation("DialogMessages.SharePointLoginWindow.NetworkError", "Login failed - network error");
                    MessageBox.Show(this, message, "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            else
            {
                // Session copy handed back to the caller, a separate object from the persisted
                // settings.
                SharePointAccountSettings sharepointAccountSettings = new SharePointAccountSettings();

                var settings = StoreHelper.ReadOrDefault<FSPro5Settings>();
                if (settings != null)
                {
                    // Created on first save so the assignments below have a target.
                    if (settings.SharePointAccountSettings == null)
                    {
                        settings.SharePointAccountSettings = new SharePointAccountSettings();
                    }
                    // Each chained assignment writes the same value to the stored and the session
                    // object.
                    settings.SharePointAccountSettings.Site = sharepointAccountSettings.Site = txtSite.Text;
                    settings.SharePointAccountSettings.UserName = sharepointAccountSettings.UserName = txtLogin.Text;
                    settings.SharePointAccountSettings.UseWebAuth = sharepointAccountSettings.UseWebAuth = chkWebAuth.IsChecked == true;
                    // save empty password if saving the password is not selected
                    if (chkSavePassword.IsChecked.Value)
                    {
                        settings.SharePointAccountSettings.SetAndProtectPassword(txtPassword.Password);
                    }
                    else
                    {
                        settings.SharePointAccountSettings.SetAndProtectPassword(string.Empty);
                    }
                    // set password for SharePoint session
                    if (!string.IsNullOrEmpty(txtPassword.Password))
                    {
                        // The session copy gets the typed password regardless of the save choice,
                        // so the current session can still use it.
                        sharepointAccountSettings.SetAndProtectPassword(txtPassword.Password);
                    }
                    settings.SharePointAccountSettings.SavePassword = sharepointAccountSettings.SavePassword = chkSavePassword.IsChecked.Value;
                    StoreHelper.Save(settings);
                }

                SharePointAccountSettings = sharepointAccountSettings;

                // Reset runs after the new settings are saved and before DialogResult is set;
                // setting DialogResult to true closes a window shown with ShowDialog and makes
                // that call return true.
                AuthManager.Reset();
                DialogResult = true;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Localize();

            // Restores the last saved site, login, password and checkbox states into the controls.
            var settings = StoreHelper.ReadOrDefault<FSPro5Settings>();
            if (settings != null && settings.SharePointAccountSettings != null)
            {
                txtSite.Text = settings.SharePointAccountSettings.Site;
                txtLogin.Text = settings.SharePointAccountSettings.UserName;
                // The stored password is unprotected before being placed in the password box.
                txtPassword.Password = settings.SharePointAccountSettings.GetUnprotectedPassword();
                chkSavePassword.IsChecked = settings.SharePointAccountSettings.SavePassword;
                chkWebAuth.IsChecked = settings.SharePointAccountSettings.UseWebAuth;
            }

            // Called after the web-auth checkbox is restored so the enabled state of the
            // credential controls matches it.
            UpdateWebAuthEnabled();
        }

        /// <summary>
        /// Web auth needs no login or password, so these controls are disabled while it is checked;
        /// the site field stays enabled.
        /// </summary>
        private void UpdateWebAuthEnabled()
        {
            bool webAuth = chkWebAuth.IsChecked == true;

            txtLogin.IsEnabled = !webAuth;
            txtPassword.IsEnabled = !webAuth;
            chkSavePassword.IsEnabled = !webAuth;
            lblLogin.IsEnabled = !webAuth;
            lblPassword.IsEnabled = !webAuth;
        }

        private void chkWebAuth_Click(object sender, RoutedEventArgs e)
        {
            // Click handles user toggles only, which is why Window_Loaded calls
            // UpdateWebAuthEnabled itself after setting IsChecked.
            UpdateWebAuthEnabled();
        }
    }
}
