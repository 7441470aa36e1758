/*
 * Dialog for editing the proxy and TLS part of the stored FSPro5Settings. Window_Loaded copies the
 * stored values into the controls, then enables the custom-proxy group to match the chosen mode
 * and localizes the texts. The check box and radio handlers keep the credential fields and that
 * group enabled only while they apply. On OK, btnOK_Click reads the settings again, validates a
 * custom proxy entry, copies the control values back with the password encrypted, applies TLS,
 * saves and closes with a true DialogResult; Cancel closes with false and saves nothing.
 */
using TorlaRio.Core.Helpers;
using TorlaRio.Core.Store;
using TorlaRio.Core.UI;
using TorlaRio.FSPro.Store;
using System;
using System.Security.Cryptography;
using System.Windows;

using TranslationHelper = TorlaRio.Core.I18n.TranslationHelper;

namespace Core.UI
{
    /// <summary>
    /// Interaction logic for NetworkSettingsWindow.xaml
    /// </summary>
    public partial class NetworkSettingsWindow : Window
    {
        #region Initialize

        public NetworkSettingsWindow()
        {
            InitializeComponent();

            this.SetWordOwner();
        }

        #endregion

        #region Events

        /// <summary>
        /// The Ok button has been clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Get the settings
            FSPro5Settings settings = StoreHelper.ReadOrDefault<FSPro5Settings>();

            // Stored settings may have no network section yet; creating it here lets every branch
            // below, and the TLS line after them, write into it without a null check.
            if (settings.NetworkSettings == null)
            {
                settings.NetworkSettings = new NetworkSettings();
            }

            // IsChecked is a nullable bool, so comparing with true treats a null state as
            // unchecked.
            if (radCustomProxy.IsChecked == true) // Custom proxy
            {
                settings.NetworkSettings.ProxyMode = ProxyMode.Custom;

                string proxy = this.txtProxy.Text.Trim();

                Uri uri = null;
                if (!Uri.TryCreate(proxy, UriKind.RelativeOrAbsolute, out uri))
                {
                    string message = TranslationHelper.GetTranslation("DialogMessages.NetworkSettings.InvalidProxyUrl", "Invalid proxy URL");
                    LogHelper.Error("NetworkSettings - " + message);
                    MessageBox.Show(this, message, "", MessageBoxButton.OK, MessageBoxImage.Warning);
                    // Returning without setting DialogResult keeps the dialog open and leaves the
                    // stored settings untouched, so the user can correct the entry.
                    return;
                }

                // A colon with no usable port means the text did not parse as host and port, e.g.
                // "proxy:abc", and is rejected. An address such as "10.0.0.1:8080" parses as a
                // relative URI, which has no port to ask for.
                if (proxy.Contains(":") && uri.IsAbsoluteUri && uri.Port < 0)
                {
                    string message = TranslationHelper.GetTranslation("DialogMessages.NetworkSettings.InvalidProxyUrl", "Invalid proxy URL");
                    LogHelper.Error("NetworkSettings - " + message);
                    MessageBox.Show(this, message, "", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Runs after the URI checks, so an address that parses but names a PAC file is
                // still refused; ToLower makes ".PAC" match as well.
                if (proxy.ToLower().EndsWith(".pac")) {
                    string message = TranslationHelper.GetTranslation("DialogMessages.NetworkSettings.PACNotSupported", "Proxy PAC files aren't supported");
                    LogHelper.Error("NetworkSettings - " + message);
                    MessageBox.Show(this, message, "", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                settings.NetworkSettings.ProxyURL = proxy;
                settings.NetworkSettings.UserName = txtLogin.Text;

                // An empty password box clears the stored password instead of encrypting an empty
                // string; otherwise it is protected with the CurrentUser scope, the same scope
                // Window_Loaded passes to Unprotect when reading it back.
                if (String.IsNullOrEmpty(txtPassword.Password))
                {
                    settings.NetworkSettings.Password = null;
                }
                else
                {
                    settings.NetworkSettings.Password = EncryptHelper.Protect(txtPassword.Password, null, DataProtectionScope.CurrentUser);
                }

                settings.NetworkSettings.Domain = txtDomain.Text;

                // IsChecked.Value throws if the check box is ever in its null state.
                settings.NetworkSettings.AuthRequired = chkProxy.IsChecked.Value;
            }
            else if (radWithoutProxy.IsChecked == true)
            {
                // The other modes change only ProxyMode, so an earlier custom proxy, user name,
                // password and domain stay stored and reappear the next time the dialog opens.
                settings.NetworkSettings.ProxyMode = ProxyMode.NoProxy;
            }
            else if (radSystemProxy.IsChecked == true)
            {
                settings.NetworkSettings.ProxyMode = ProxyMode.Default;
            }

            // TLS
            settings.NetworkSettings.ForceTLS12 = chkForceTLS.IsChecked.Value;

            // Only the network flag takes the check box value; a SharePoint account section, if
            // present, always has its own ForceTLS12 cleared.
            if (settings.SharePointAccountSettings != null)
            {
                settings.SharePointAccountSettings.ForceTLS12 = false;
            }

            // Apply TLS
            settings.ApplyTls();

            // Save
            StoreHelper.Save(settings);

            // Setting DialogResult on a window shown with ShowDialog closes it and hands the value
            // back to the caller.
            this.DialogResult = true;
        }

        /// <summary>
        /// The Cancel button has been clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Setting chkProxy.IsChecked in Window_Loaded raises this handler or the next one whenever
        /// it changes the value, so the credential fields follow the loaded AuthRequired flag.
        /// </summary>
        private void chkProxy_Checked(object sender, RoutedEventArgs e)
        {
            this.lblUserName.IsEnabled =
                this.txtLogin.IsEnabled =
                this.lblPassword.IsEnabled =
                this.txtPassword.IsEnabled =
                this.lblDomain.IsEnabled =
                this.txtDomain.IsEnabled = true;
        }

        private void chkProxy_Unchecked(object sender, RoutedEventArgs e)
        {
            this.lblUserName.IsEnabled =
                this.txtLogin.IsEnabled =
                this.lblPassword.IsEnabled =
                this.txtPassword.IsEnabled =
                this.lblDomain.IsEnabled =
                this.txtDomain.IsEnabled = false;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Each text is looked up by key with the control's current text as the fallback, so a
        /// missing translation keeps the text the control already shows; chkForceTLS reuses a key
        /// of the SharePoint login window.
        /// </summary>
        private void Localize()
        {
            this.lblProxyUrl.Text = TranslationHelper.GetTranslation("Controls.NetworkSettingsWindow.lblProxyUrl", this.lblProxyUrl.Text);
            this.Title = TranslationHelper.GetTranslation("Window.NetworkSettingsWindow.Title", this.Title);
            this.chkProxy.Content = TranslationHelper.GetTranslation("Controls.NetworkSettingsWindow.chkProxy", (string)this.chkProxy.Content);
            this.chkForceTLS.Content = TranslationHelper.GetTranslation("Controls.SharePointLoginWindow.chkForceTLS12", (string)this.chkForceTLS.Content);
            this.lblUserName.Text = TranslationHelper.GetTranslation("Controls.NetworkSettingsWindow.lblUserName", this.lblUserName.Text);
            this.lblPassword.Text = TranslationHelper.GetTranslation("Controls.NetworkSettingsWindow.lblPassword", this.lblPassword.Text);
            this.lblDomain.Text = TranslationHelper.GetTranslation("Controls.NetworkSettingsWindow.lblDomain", this.lblDomain.Text);
            this.lblTitle.Text = TranslationHelper.GetTranslation("Controls.NetworkSettingsWindow.lblTitle", this.lblTitle.Text);
            this.btnOK.Content = TranslationHelper.GetTranslation("Common.Controls.btnOk", (string)this.btnOK.Content);
            this.btnCancel.Content = TranslationHelper.GetTranslation("Common.Controls.btnCancel", (string)this.btnCancel.Content);
            this.grpProxyOptions.Header = TranslationHelper.GetTranslation("Controls.NetworkSettingsWindow.grpProxyOptions", (string)this.grpProxyOptions.Header);
            this.radCustomProxy.Content = TranslationHelper.GetTranslation("Controls.NetworkSettingsWindow.radCustomProxy", (string)this.radCustomProxy.Content);
            this.radSystemProxy.Content = TranslationHelper.GetTranslation("Controls.NetworkSettingsWindow.radSystemProxy", (string)this.radSystemProxy.Content);
            this.radWithoutProxy.Content = TranslationHelper.GetTranslation("Controls.NetworkSettingsWindow.radWithoutProxy", (string)this.radWithoutProxy.Content);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var settings = StoreHelper.ReadOrDefault<FSPro5Settings>();
            if (settings != null)
            {
                this.chkForceTLS.IsChecked = settings.IsTlsEnabled;

                if (settings.NetworkSettings != null)
                {
                    this.txtProxy.Text = settings.NetworkSettings.ProxyURL;
                    this.chkProxy.IsChecked = settings.NetworkSettings.AuthRequired;
                    this.txtLogin.Text = settings.NetworkSettings.UserName;

                    // Only a non-empty stored password is decrypted; otherwise the box stays
                    // empty, and pressing OK in custom mode stores null again.
                    if (!String.IsNullOrEmpty(settings.NetworkSettings.Password))
                    {
                        this.txtPassword.Password = EncryptHelper.Unprotect(settings.NetworkSettings.Password, null, DataProtectionScope.CurrentUser);
                    }

                    this.txtDomain.Text = settings.NetworkSettings.Domain;

                    // A ProxyMode outside the three cases leaves the radio buttons unchanged.
                    switch (settings.NetworkSettings.ProxyMode)
                    {
                        case ProxyMode.Default:
                            this.radSystemProxy.IsChecked = true;
                            break;
                        case ProxyMode.NoProxy:
                            this.radWithoutProxy.IsChecked = true;
                            break;
                        case ProxyMode.Custom:
                            this.radCustomProxy.IsChecked = true;
                            break;
                        default:
                            break;
                    }
                }
            }

            // UpdateState runs after the mode is restored so the custom-proxy group matches it;
            // Localize runs last.
            UpdateState();

            Localize();
        }

        private void UpdateState()
        {
            // GetValueOrDefault turns a null IsChecked into false, which disables the group.
            this.grpCustomProxySettings.IsEnabled = this.radCustomProxy.IsChecked.GetValueOrDefault();
        }

        /// <summary>
        /// Both the Checked and Unchecked events of the custom radio call UpdateState, so choosing
        /// another option, which unchecks this one, disables the group again.
        /// </summary>
        private void radCustomProxy_Checked(object sender, RoutedEventArgs e)
        {
            UpdateState();
        }

        private void radCustomProxy_Unchecked(object sender, RoutedEventArgs e)
        {
            UpdateState();
        }

        #endregion
    }
}
