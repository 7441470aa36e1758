/*
 * Code-behind for a license window that binds its feature grid to the main license feature and
 * offers refresh, viewer and close buttons.
 */
using TorlaRio.Core.License;
using System.Windows;

namespace TorlaRio.Core.UI.Dialogs
{
    /// <summary>
    /// Interaction logic for LicenseViewer.xaml
    /// </summary>
    public partial class LicenseViewer : Window
    {
        public LicenseViewer()
        {
            InitializeComponent();
            // In silent mode the window is still initialized, but no converter is registered and
            // nothing is bound.
            if (UIMgr.IsSilent) return;
            SwapConverter.Register("LicServerVersion", false, "Demo");
            var feature = LicenseHelper.License.MainFeature;
            // Every occurrence of "FSPro" in the feature's Name is replaced, not only the first.
            feature.Name = feature.Name.Replace("FSPro", "FS Pro");
            grdFeatures.DataContext = feature;
            //licserver version invalid
            if (null == feature.ValidServerVersion)
            {
                lblServer.Visibility = txtServer.Visibility = VisConverter.VisibilityValue(false);
            }
        }

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            LicenseHelper.Refresh();
        }

        private void btnShowLicenseViewer_Click(object sender, RoutedEventArgs e)
        {
            LicenseHelper.ShowViewer();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
