using System.Linq;
using System.Windows;
using TorlaRio.Core.I18n;
using TorlaRio.FSPro.Store;

namespace TorlaRio.FSPro.TargetManagerOutline
{
    /// <summary>
    /// Names a target and picks its colour, for a new target (Create) or an existing one (Edit).
    /// The values go into Target.Current only when confirmed; the name must be set and not be
    /// another target's.
    /// </summary>
    public partial class EditTargetWindow : Window
    {
        public enum ActionType
        {
            Create,
            Edit
        }

        private readonly ActionType _action;
        private bool _confirmed;

        public EditTargetWindow(ActionType action)
        {
            InitializeComponent();
            _action = action;
        }

        public EditableCollection<Target, EditableTarget> TargetsCollection { get; set; }

        public EditableTarget Target { get; set; }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Title = _action == ActionType.Create
                ? TranslationHelper.GetTranslation("Controls.EditTarget.TitleCreate", "New target")
                : TranslationHelper.GetTranslation("Controls.EditTarget.TitleEdit", "Edit target");
            lblName.Text = TranslationHelper.GetTranslation("Controls.EditTarget.lblName", lblName.Text);
            lblColor.Text = TranslationHelper.GetTranslation("Controls.EditTarget.lblColor", lblColor.Text);
            // The unsaved-target prompt names the + button, so that is the create button's text.
            btnApply.Content = _action == ActionType.Create ? "+" : TranslationHelper.GetTranslation("Common.Controls.btnOK", "OK");
            btnCancel.Content = TranslationHelper.GetTranslation("Common.Controls.btnCancel", "Cancel");
            txtName.Text = Target.Current.Name;
            if (_action == ActionType.Edit)
                colorPicker.SelectedColor = Target.Current.Color;
            txtName.Focus();
        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            string name = txtName.Text.Trim();
            string error = null;
            if (name.Length == 0)
                error = TranslationHelper.GetTranslation("Controls.EditTarget.NameEmpty", "Enter a name for the target.");
            else if (TargetsCollection.Copy.Any(t => t != Target && t.Current.Name == name))
                error = TranslationHelper.GetTranslation("Controls.EditTarget.NameUsed", "A target with this name exists already.");
            if (error != null)
            {
                txtError.Text = error;
                txtError.Visibility = Visibility.Visible;
                return;
            }
            Target.Current.Name = name;
            Target.Current.Color = colorPicker.SelectedColor;
            _confirmed = true;
            DialogResult = true;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // A name typed for a new target and not added with + is pointed out; OK drops it,
            // anything else keeps this window open.
            if (_confirmed || _action != ActionType.Create || txtName.Text.Trim().Length == 0)
                return;
            var unsaved = new TargetManagerUnSavedTargetWindow(txtName.Text.Trim()) { Owner = this };
            unsaved.ShowDialog();
            if (unsaved.Result != MessageBoxResult.OK)
                e.Cancel = true;
        }
    }
}
