using System.Windows;
using TorlaRio.Core.I18n;

namespace TorlaRio.Core.UI.Dialogs
{
    public static class WPFMessageBox
    {
        /// <summary>
        /// Shows a WPF message box owned by the given window. DialogMsg's button types and results
        /// carry the numbers of WPF's MessageBoxButton and MessageBoxResult, so they convert by
        /// value.
        /// </summary>
        public static DialogMsg.DialogResult Show(Window owner, string text, string caption, DialogMsg.ButtonType button, MessageBoxImage icon)
        {
            return (DialogMsg.DialogResult)MessageBox.Show(owner, text, caption, (MessageBoxButton)button, icon);
        }
    }
}
