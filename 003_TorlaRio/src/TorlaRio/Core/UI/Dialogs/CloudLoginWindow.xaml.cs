using System.Windows;

namespace TorlaRio.Core.UI.Dialogs
{
    /// <summary>
    /// Logs in to the cloud licence through the handler, or asks it for a password reset or a
    /// trial; the handler's answers are shown in the window.
    /// </summary>
    public partial class CloudLoginWindow : Window
    {
        public CloudLoginWindow()
        {
            InitializeComponent();
        }

        public ICloudLicenseHandler LicenseHandler { get; set; }

        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            var error = LicenseHandler.RequestLicense(txtEmail.Text.Trim(), txtPassword.Password);
            // An empty message means the licence was granted; "MessageShown" means the handler has
            // already told the user (an expired licence).
            if (string.IsNullOrEmpty(error.Message) || error.Message == "MessageShown")
            {
                DialogResult = string.IsNullOrEmpty(error.Message);
                return;
            }
            txtMessage.Text = error.Message;
        }

        private void btnResetPassword_Click(object sender, RoutedEventArgs e)
        {
            txtMessage.Text = LicenseHandler.RequestPasswordReset(txtEmail.Text.Trim()).Key;
        }

        /// <summary>
        /// The answer's flag says whether the trial request went through.
        /// </summary>
        private void btnTrial_Click(object sender, RoutedEventArgs e)
        {
            var answer = LicenseHandler.RequestTrial(txtEmail.Text.Trim(), txtFirstName.Text.Trim(), txtLastName.Text.Trim());
            if (answer.Value)
                LicenseHandler.TrialRequested = true;
            txtMessage.Text = answer.Key;
        }
    }
}
