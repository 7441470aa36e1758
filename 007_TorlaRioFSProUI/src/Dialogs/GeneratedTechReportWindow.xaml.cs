using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;

using TorlaRio.Core.UI;
using TorlaRio.FSPro.UI.Controls;
using TorlaRio.Core.I18n;

namespace TorlaRio.FSPro.UI.Dialogs
{
    /// <summary>
    /// Using to show user path to generated technical report
    /// </summary>
    public partial class GeneratedTechReportWindow : Window
    {
        /// <summary>
        /// Flag that show what content was transfered to window. It is url or path.
        /// </summary>
        private bool _isUrl = false;

        /// <summary>
        /// Show user path to generated technical report
        /// </summary>
        /// <param name="link">Url or path to technical report</param>
        /// <param name="isUrl">Flag that show what content was transfered to window. It is url or path.</param>
        public GeneratedTechReportWindow(string link, bool isUrl)
        {
            // The Hyperlink has no RequestNavigate handler, so NavigateUri is never followed by
            // itself; the click on lnkText opens it instead.
            InitializeComponent();

            this._isUrl = isUrl;
            if (!isUrl)
            {
                lbl.Text = "Path:";
                // Only the folder is kept in the link, so a click opens the folder holding the
                // report, not the report file. new Uri throws if the directory is not an absolute
                // path.
                lnk.NavigateUri = new Uri(System.IO.Path.GetDirectoryName(link));
                // The visible text is just the file name, while the link targets its folder.
                lnkText.Text = System.IO.Path.GetFileName(link);
            }
            else
            {
                lbl.Text = "Ticket URL:";
                // The ticket address must be absolute or new Uri throws and the window is never
                // shown.
                lnk.NavigateUri = new Uri(link);
                lnkText.Text = link;
            }
        }

        /// <summary>
        /// Open URL or PATH in browser
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Arguments</param>
        private void lnkText_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The stored Uri is read back in the form that matches how it was built in the
            // constructor.
            if (this._isUrl)
            {
                Process.Start(lnk.NavigateUri.AbsoluteUri);
            }
            else
            {
                // LocalPath turns the file Uri back into a plain folder path for the shell to
                // open.
                Process.Start(lnk.NavigateUri.LocalPath);
            }
        }

        /// <summary>
        /// Close window
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Arguments</param>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
