/*
 * Code-behind for the dialog window; passing a CustomDialogMessage makes it the DataContext, so
 * the XAML bindings read its properties and command.
 */
using System.Windows;

namespace TorlaRio.Core.UI.Dialogs
{
    /// <summary>
    /// Interaction logic for CustomMessageBox.xaml
    /// </summary>
    public partial class CustomMessageBox : Window
    {
        public CustomMessageBox()
        {
            InitializeComponent();
        }

        public CustomMessageBox(CustomDialogMessage context)
            : this()
        {
            this.DataContext = context;
        }
    }
}
