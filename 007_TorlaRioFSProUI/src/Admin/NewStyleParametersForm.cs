/*
 * Builds a small dialog in code, with no markup: a name box, a combo box of existing items to
 * start from, an error line and OK/Cancel buttons from DialogButtons.OkCancel. The caller sets
 * ExistingNames and SourceNames before showing it and reads NewName and SelectedIndex afterwards.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TorlaRio.Core.I18n;
using TorlaRio.FSPro.UI.Dialogs;

namespace TorlaRio.FSPro.UI.Admin
{
    /// <summary>
    /// Asks for the name of a new item and for the existing item it starts from. OK is accepted
    /// for a name that is not empty, not taken and a valid file name.
    /// </summary>
    public class NewStyleParametersForm : Window
    {
        public enum Topic
        {
            FontSet
        }

        private readonly TextBox _name = new TextBox { Margin = new Thickness(5) };
        private readonly ComboBox _source = new ComboBox { Margin = new Thickness(5) };
        private readonly TextBlock _error = new TextBlock { Margin = new Thickness(5), Foreground = System.Windows.Media.Brushes.Red };

        public NewStyleParametersForm(Topic topic)
        {
            Title = TranslationHelper.GetTranslation("Windows.NewStyleParametersForm", "New Style Set");
            Width = 320;
            // The width is fixed and the height follows the content, so the window grows when the
            // error line shows text.
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            var panel = new StackPanel();
            panel.Children.Add(new TextBlock { Text = TranslationHelper.GetTranslation("Controls.NewStyleParametersForm.lblName", "Name"), Margin = new Thickness(5, 5, 5, 0) });
            panel.Children.Add(_name);
            panel.Children.Add(new TextBlock { Text = TranslationHelper.GetTranslation("Controls.NewStyleParametersForm.lblBasedOn", "Based on"), Margin = new Thickness(5, 5, 5, 0) });
            panel.Children.Add(_source);
            panel.Children.Add(_error);
            // Each OK attempt overwrites the error line and returns true only when Validate gives
            // an empty message.
            panel.Children.Add(DialogButtons.OkCancel(this, () =>
            {
                _error.Text = Validate();
                return _error.Text.Length == 0;
            }));
            Content = panel;
        }

        /// <summary>
        /// Starts as an empty set, so Validate still works when the caller never assigns one;
        /// matching follows the comparer of whichever set is assigned.
        /// </summary>
        public ISet<string> ExistingNames { get; set; } = new HashSet<string>();

        public string[] SourceNames
        {
            get { return _source.ItemsSource as string[]; }
            // Assigning a list selects its first entry.
            set { _source.ItemsSource = value; _source.SelectedIndex = 0; }
        }

        public string NewName => _name.Text;

        /// <summary>
        /// Index into SourceNames; -1 when nothing is selected.
        /// </summary>
        public int SelectedIndex => _source.SelectedIndex;

        public void SetSelectedName(string name)
        {
            _source.SelectedItem = name;
        }

        private string Validate()
        {
            // Checks run in order and the first failure wins; the name is not trimmed, so "  "
            // passes the empty check, while "A/B" fails the character check.
            if (string.IsNullOrEmpty(NewName))
                return Translations.FieldIsEmpty.Text;
            if (ExistingNames.Contains(NewName))
                return Translations.SpecifiedNameAlreadyExists.Text;
            if (NewName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                return Translations.ContainsInvalidCharacters.Text;
            return string.Empty;
        }
    }
}
