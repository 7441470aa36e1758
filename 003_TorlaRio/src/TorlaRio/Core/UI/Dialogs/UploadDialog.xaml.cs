/*
 * Lets the user send or fetch a license by an ID typed in a text box; the constructor flag picks
 * the mode, and each action button passes the trimmed ID to the license helper, then closes the
 * window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TorlaRio.Core.License;

namespace TorlaRio.Core.UI.Dialogs
{
    /// <summary>
    /// UploadDialog.xaml 的交互逻辑
    /// </summary>
    public partial class UploadDialog : Window
    {
        public UploadDialog(bool upload)
        {
            InitializeComponent();
            
            UIMgr.Inst.InitWindow(this);

            // The two buttons get opposite flag values, so exactly one action shows.
            btnUpload.Visibility = VisConverter.VisibilityValue(upload);
            btnDownload.Visibility = VisConverter.VisibilityValue(!upload);
            if (!upload)
            {
                this.Title = I18n.TranslationHelper.GetTranslation("Windows.UploadDialog.DownloadTitle", "Download License");
            }
            // The box is prefilled from the stored download ID in both modes.
            txtUniqueId.Text = LicenseHelper.Config.Download.UniqueID;
        }

        private void btnUpload_Click(object sender, RoutedEventArgs e)
        {
            // Surrounding whitespace is trimmed before the ID is passed on.
            var UniqueId = txtUniqueId.Text.Trim();
            LicenseHelper.Upload (UniqueId);
            Close ();
        }

        private void btnDownload_Click(object sender, RoutedEventArgs e)
        {
            var UniqueId = txtUniqueId.Text.Trim ();
            LicenseHelper.DownLoad(UniqueId);
            Close ();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close ();
        }
    }
}
