using System.Windows;
using TorlaRio.Core.I18n;

namespace TorlaRio.FSPro.TargetManagerOutline
{
    /// <summary>
    /// Asks whether the target manager's changes are saved before it closes.
    /// </summary>
    public partial class TargetManagerSaveChangesWindow : Window
    {
        /// <summary>
        /// OK saves, No discards; it stays null when the window is cancelled or closed, which keeps
        /// the target manager open.
        /// </summary>
        public MessageBoxResult? Result { get; private set; }

        public TargetManagerSaveChangesWindow()
        {
            InitializeComponent();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.OK;
            Close();
        }

        private void btnDontSave_Click(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.No;
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            txtSaveChanges.Text = TranslationHelper.GetTranslation("Controls.TargetManager.txtSaveChanges", txtSaveChanges.Text);
            btnSave.Content = TranslationHelper.GetTranslation("Common.Controls.btnSave", "Save");
            btnDontSave.Content = TranslationHelper.GetTranslation("Controls.TargetManager.btnDontSave", "Don't save");
            btnCancel.Content = TranslationHelper.GetTranslation("Common.Controls.btnCancel", "Cancel");
        }
    }
}
