/*
 * An obsolete modal dialog that binds its XAML to itself and reports OK as a true dialog result.
 */
using System.Windows;

namespace TorlaRio.FSPro.UI.Dialogs
{
    /// <summary>
    /// Interaction logic for XmlOptions.xaml
    /// </summary>
    [System.Obsolete]
    public partial class XmlOptions : Window
    {
        public XmlOptions()
        {
            InitializeComponent();
            // Binding paths in the XAML resolve against this window instance.
            DataContext = this;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult requires the window to have been opened with ShowDialog;
            // otherwise it throws.
            DialogResult = true;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closing without setting DialogResult makes ShowDialog return false.
            Close();
        }

    }
}
