/*
 * Dialog for naming a new custom property: Ok is enabled only while the name box holds
 * non-whitespace text, and clicking it rejects a trimmed name found in Existing or holding
 * non-letter-or-digit characters before setting DialogResult true.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using TorlaRio.Core;
using TorlaRio.FSPro.UI.Themes;

namespace TorlaRio.FSPro.UI.Dialogs
{
    public partial class NewCustomPropertyWindow
    {
        /// <summary>
        /// Stays null until Existing is assigned, and while null the duplicate check is skipped.
        /// </summary>
        HashSet<string> _existingSet;
        IList<string> _existing;

        public IList<string> Existing
        {
            get { return _existing; }
            // Built once from the assigned list, so items added to that list afterwards are not
            // seen by the duplicate check.
            set { _existing = value; _existingSet = new HashSet<string>(_existing, new UpperStringEqualityComparer()); }
        }

        public string NewName
        {
            get { return (txtName.Text ?? string.Empty).Trim(); }
        }

        public NewCustomPropertyWindow()
        {
            InitializeComponent();
            Background = ThemeManager.BackColor2;
            txtName.TextChanged += txtName_TextChanged;
            SetStatus();
        }

        /// <summary>
        /// True while txtName_TextChanged runs, so the TextChanged handler skips a second
        /// SetStatus.
        /// </summary>
        private bool _updating;

        private void txtName_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            _updating = true;
            SetStatus();
            _updating = false;
        }

        private void TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (_updating)
                return;
            SetStatus();
        }

        private void SetStatus()
        {
            btnOk.IsEnabled = !string.IsNullOrWhiteSpace(txtName.Text);
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (_existingSet != null)
            {
                if (_existingSet.Contains(NewName))
                {
                    UIMessages.CustomPropertyNameExists.Show();
                    return;
                }
            }

            // Runs on the trimmed name, so " ab1 " passes while "ab 1" fails at the space.
            if (!IsAlfaNumeric(NewName))
            {
                UIMessages.CustomPropertyNameHasInvalidChars.Show();
                return;
            }
            this.DialogResult = true;
        }

        private bool IsAlfaNumeric(string s)
        {
            // char.IsLetterOrDigit accepts any Unicode letter or digit, so an underscore or hyphen
            // fails.
            foreach (var ch in s)
                if (!char.IsLetterOrDigit(ch))
                    return false;
            return true;
        }
    }
}
