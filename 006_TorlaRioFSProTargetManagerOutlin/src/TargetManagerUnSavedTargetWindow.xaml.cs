/*
 * Modal prompt shown for a target name that was typed but not added. Apply and Cancel store OK or
 * Cancel in Result and close; Result stays null if the window is closed any other way. The window
 * is its own DataContext so the markup can bind TargetName. The message text is set on load from a
 * translation lookup with an English fallback.
 */
using System.Windows;
using System.Windows.Controls;

namespace TorlaRio.FSPro.TargetManagerOutline
{
    /// <summary>
    /// Interaction logic for TargetManagerUnSavedTargetWindow.xaml
    /// </summary>
    public partial class TargetManagerUnSavedTargetWindow : Window
    {
        private string _targetname;
        public System.Nullable<MessageBoxResult> Result { get; private set; }
        
        public string TargetName
        {
            get {
                return _targetname;
            }
            set {
                _targetname = value;
            }
        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.OK;
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.Cancel;
            this.Close();
        }
        public TargetManagerUnSavedTargetWindow(string _TargetName)
        {
            this.InitializeComponent();
            this.DataContext = this;
            this.TargetName = _TargetName;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SetTranslaion();
        }
        private void SetTranslaion()
        {
            runAddNewTarget.Text = TorlaRio.Core.I18n.TranslationHelper.GetTranslation("Controls.TargetManager.runAddNewTarget", "You have typed a new target. This target was not created. Click on the + button to add the target.");
        }
    }
}
