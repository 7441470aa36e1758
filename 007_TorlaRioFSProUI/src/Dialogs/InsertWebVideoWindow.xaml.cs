/*
 * Dialog that takes an online video URL from its bound view model and checks it before accepting.
 * On Insert, ShowCheckUrl is raised while UrlHelper checks the URL and a first-frame image is
 * downloaded to the temp folder through the YouTube or Vimeo helper. Any failure clears
 * ShowCheckUrl, sets ShowError and leaves the dialog open. Success, or a DataContext that is not
 * an InsertWebVideoViewModel, sets DialogResult to true. Labels are translated when the window
 * loads.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using TorlaRio.Core.Helpers;
using TorlaRio.Core.I18n;
using TorlaRio.Core.UI;
using TorlaRio.FSPro.UI.ViewModels;

namespace TorlaRio.FSPro.UI.Dialogs
{
    /// <summary>
    /// Interaction logic for InsertWebVideoWindow.xaml
    /// </summary>
    public partial class InsertWebVideoWindow 
    {
        public InsertWebVideoWindow()
        {
            InitializeComponent();

            WindowsHelper.SetWordOwner(this);
        }

        private void Hyperlink_InsertingOnlineVideos(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // Opens the clicked help link with the system's default handler for its absolute URI.
            Process.Start(e.Uri.AbsoluteUri);
        }

        private void Insert_OnClick(object sender, RoutedEventArgs e)
        {
            var viewmodel = this.DataContext as InsertWebVideoViewModel;
            if (viewmodel != null)
            {
                viewmodel.ShowCheckUrl = true;

                // The || short-circuits, so the image download is attempted only after CheckUrl
                // passes.
                if (!UrlHelper.CheckUrl(viewmodel.Url) || !TryToDownloadImageForVideo(viewmodel.Url))
                {
                    viewmodel.ShowCheckUrl = false;
                    viewmodel.ShowError = true;
                    return;
                }
                else
                {
                    // Both flags are cleared so neither the check nor an old error stays visible.
                    viewmodel.ShowCheckUrl = viewmodel.ShowError = false;
                }
            }

            DialogResult = true;
            Close();
        }

        private void Cancel_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Any URL that IsYoutube rejects is handled by VimeoHelper. Exceptions from either helper
        /// become false, so the caller shows the error instead of throwing.
        /// </summary>
        private bool TryToDownloadImageForVideo(string url)
        {
            try
            {
                if (UrlHelper.IsYoutube(url))
                {
                    var firstFrameUrl = YoutubeHelper.GetUrlForFirstFrame(url);
                    YoutubeHelper.DownloadImageFromUrl(firstFrameUrl, Path.GetTempPath());
                }
                else
                {
                    var firstFrameUrl = VimeoHelper.GetUrlForFirstFrame(url);
                    VimeoHelper.DownloadImageFromUrl(firstFrameUrl, Path.GetTempPath());
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        private void InsertWebVideoWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Each call pairs a translation key with English text, overriding the XAML text once
            // the window has loaded.
            this.Title = TranslationHelper.GetTranslation("Windows.InsertVideoWindow", "Insert Video");
            txtDescription.Text = TranslationHelper.GetTranslation("Controls.InsertVideoWindow.txtDescription", "Enter the URL or embed code for the online video");
            this.txtPrivacyPolicy.Text = TranslationHelper.GetTranslation("Controls.InsertVideoWindow.txtPrivacyPolicy", "Online video use is subject to the video provider's terms of use and privacy policy.");
            this.txtLearnMore.Text = TranslationHelper.GetTranslation("Controls.InsertVideoWindow.txtLearnMore", "Learn more about inserting online videos");
            this.btnInsert.Content = TranslationHelper.GetTranslation("Common.Controls.btnInsert", "Insert");
            this.btnCancel.Content = TranslationHelper.GetTranslation("Common.Controls.btnCancel", "Cancel");
        }
    }
}
