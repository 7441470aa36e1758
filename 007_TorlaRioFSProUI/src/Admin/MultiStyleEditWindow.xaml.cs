/*
 * Runs a dialog that applies one set of font changes (family, size, colour, alignment, bold,
 * italic, underline) to many styles of a font set at once. Assigning FontSet builds the checklist
 * of character style names, with list-style entries slotted in after the bullet and numbered
 * styles, and the select-all box follows that list. Each option checkbox and the font combo re-run
 * SetControls, which decides whether an apply is allowed. Every apply path gathers the options
 * through GetParameters, hands them to a MultiStyleEditController with either all styles or a set
 * of names, then saves the font set through FontSetManager and closes the dialog with a true
 * result. FontSet and FontSetManager must be set before the window loads, since loading copies the
 * font set's first style.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TorlaRio.Core;
using TorlaRio.Core.Helpers;
using TorlaRio.Core.I18n;
using TorlaRio.Core.UI;
using TorlaRio.FSPro.Domain;
using TorlaRio.FSPro.Enums;
using TorlaRio.FSPro.Store;
using TorlaRio.FSPro.UI.Controls.BasicControls;

namespace TorlaRio.FSPro.UI.Admin
{
    public partial class MultiStyleEditWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Gets or sets the Size of the Font Style to Be Changed to 
        /// </summary>
        public float StyleFontSize { get; set; }

        /// <summary>
        /// Gets or sets the color of the Font Style to Be Changed to 
        /// </summary>
        public Color StyleFontColor { get; set; }

        /// <summary>
        /// Gets or sets the font set manager.
        /// </summary>
        /// <value>The font set manager.</value>
        public FontSetManager FontSetManager { get; set; }

        /// <summary>
        /// Registered with Left as the default and a change callback that does nothing, so setting
        /// it only stores the value for bindings and for GetParameters.
        /// </summary>
        public readonly static DependencyProperty HAlignmentProperty =
            DependencyProperty.Register("HAlignment", typeof(HAlignment), typeof(MultiStyleEditWindow),
                                        new PropertyMetadata(HAlignment.Left,
                                                             (o, args) =>
                                                             {
                                                             }));

        /// <summary>
        /// Gets or sets the horizontal alignment of the single style to change (null where multiple styles selected)
        /// </summary>
        public HAlignment HAlignment
        {
            get { return (HAlignment) GetValue(HAlignmentProperty); }
            set
            {
                SetValue(HAlignmentProperty, value);
            }
        }

        private FontSet _fontSet;

        public FontSet FontSet
        {
            get { return _fontSet; }
            set
            {
                // A null value is stored and then fails on the next line, because its Styles are
                // read straight away.
                _fontSet = value;

                // Styles are gathered group by group in a fixed order: paragraph, table, table
                // paragraph, table contents, only the TOC title from front matter, footer, then
                // header styles in reverse order; that order becomes the checklist order.
                var paragraphStyles = _fontSet.Styles.Where(s => s.Group == FSPro.Store.FontSet.TypeGroup.Paragraph).ToArray();
                var tableStyles = _fontSet.Styles.Where(s => s.Group == FSPro.Store.FontSet.TypeGroup.Table).ToArray();
                var tableParagraphStyles = _fontSet.Styles.Where(s => s.Group == FSPro.Store.FontSet.TypeGroup.TableParagraph).ToArray();
                var tableContentsStyles = _fontSet.Styles.Where(s => s.Group == FSPro.Store.FontSet.TypeGroup.TableContents).ToArray();
                var frontMatter = _fontSet.Styles.Where(s => s.Group == FSPro.Store.FontSet.TypeGroup.FrontMatter && s.Name == StyleNames.TOCTitle.Name).ToArray();
                var footer = _fontSet.Styles.Where(s => s.Group == FSPro.Store.FontSet.TypeGroup.Footer).ToArray();
                var header = _fontSet.Styles.Where(s => s.Group == FSPro.Store.FontSet.TypeGroup.Header).Reverse().ToArray();

                var allStyles = paragraphStyles
                    .Concat(tableStyles)
                    .Concat(tableParagraphStyles)
                    .Concat(tableContentsStyles)
                    .Concat(frontMatter)
                    .Concat(footer)
                    .Concat(header)
                    .ToArray();

                // Only character styles become choices, each carrying just the style name; other
                // style kinds in these groups are dropped.
                var choices = allStyles.Where(style => style is FSPro.Store.FontSet.CharacterStyle && style.Group != FSPro.Store.FontSet.TypeGroup.Contents)
                    .Select(style => new Choice {DisplayText = style.Name}).ToList();

                // Each list entry is placed right after its text style, e.g. [A, BulletText1, B]
                // becomes [A, BulletText1, Bullet1Name entry, B]; every named text style must
                // already be among the choices, or InsertListStyle throws.
                InsertListStyle(choices, StyleNames.BulletText1.Name, MultiStyleEditController.Bullet1Name);
                InsertListStyle(choices, StyleNames.BulletText2.Name, MultiStyleEditController.Bullet2Name);
                InsertListStyle(choices, StyleNames.BulletText3.Name, MultiStyleEditController.Bullet3Name);
                InsertListStyle(choices, StyleNames.NumberedList1.Name, MultiStyleEditController.Number1Name);
                InsertListStyle(choices, StyleNames.NumberedList2.Name, MultiStyleEditController.Number2Name);
                InsertListStyle(choices, StyleNames.NumberedList3.Name, MultiStyleEditController.Number3Name);

                // Assigning through the property hooks the select-all sync and notifies bindings
                // of the new list.
                Choices = new TrulyObservableCollection<Choice>(choices);
            }
        }

        /// <summary>
        /// Finds the first choice whose text equals styleName and inserts a new choice holding
        /// listStyleName at the following index; First throws InvalidOperationException when no
        /// choice matches, and with duplicate names only the first is used.
        /// </summary>
        private void InsertListStyle(List<Choice> choices, string styleName, string listStyleName)
        {
            var style = choices.First(x => x.DisplayText == styleName);
            var index = choices.IndexOf(style);
            choices.Insert(++index, new Choice { DisplayText = listStyleName });
        }

        /// <summary>
        /// Checklist row: a style name plus a Selected flag that raises PropertyChanged on every
        /// set, even when the value is unchanged, so bound checkboxes refresh.
        /// </summary>
        public class Choice : INotifyPropertyChanged
        {
            private bool _selected;
            public string DisplayText { get; set; }

            public bool Selected
            {
                get { return _selected; }
                set
                {
                    _selected = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Selected"));
                }
            }

            #region INotifyPropertyChanged Members

            public event PropertyChangedEventHandler PropertyChanged;

            protected void OnPropertyChanged(PropertyChangedEventArgs e)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, e);
                }
            }

            #endregion
        }

        private TrulyObservableCollection<Choice> _choices;

        public TrulyObservableCollection<Choice> Choices
        {
            get { return _choices; }
            set
            {
                _choices = value;
                // Each assigned collection gets the handler that keeps chkSelectAll in step with
                // the selections.
                _choices.CollectionChanged += _choices_CollectionChanged;
                OnPropertyChanged(new PropertyChangedEventArgs("Choices"));
            }
        }

        private void _choices_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Checked only when every choice is selected; an empty list counts as all selected,
            // since 0 equals 0.
            chkSelectAll.IsChecked = Choices.Count == Choices.Where(c => c.Selected).Count();
        }

        /// <summary>
        /// Gets or sets the bold value of the single style to change (null where multiple styles selected)
        /// </summary>
        public bool? Bold
        {
            get { return _bold; }
            set
            {
                // Each of these three flags re-runs SetControls, where any non-null value is
                // enough to allow an apply; null on all three does not enable it by itself.
                _bold = value;
                SetControls();
            }
        }

        /// <summary>
        /// Gets or sets the italic value of the single style to change (null where multiple styles selected)
        /// </summary>
        public bool? Italic
        {
            get { return _italic; }
            set
            {
                _italic = value;
                SetControls();
            }
        }

        /// <summary>
        /// Gets or sets the underline value of the single style to change (null where multiple styles selected)
        /// </summary>
        public bool? Underline
        {
            get { return _underline; }
            set
            {
                _underline = value;
                SetControls();
            }
        }

        /// <summary>
        /// The four option checkboxes whose checked state decides which of font family, colour,
        /// alignment and size GetParameters passes on.
        /// </summary>
        List<CheckBox> _selectBoxes;
        private bool? _bold;
        private bool? _italic;
        private bool? _underline;

        public MultiStyleEditWindow()
        {
            // Defaults used when the size or colour box is checked without the user changing the
            // value; the size is the twelfth entry of the shared size list.
            StyleFontSize = StyleDetailHelper.Sizes[11];
            StyleFontColor = Color.Black;
            // Named controls exist only after InitializeComponent, so every line below that
            // touches them must stay after it.
            InitializeComponent();
            cboFontName.ItemsSource = FontSetManager.GetFontNames();
            cboFontSize.ItemsSource = StyleDetailHelper.Sizes;

            _selectBoxes = new List<CheckBox>
                {
                    chkFontFamily,
                    chkFontColor,
                    chkAlignment,
                    chkFontSize
                };

            // All four boxes share one handler for both checking and unchecking, which just
            // re-runs SetControls.
            foreach (var box in _selectBoxes)
            {
                box.Checked += chkFontFamily_CheckChanged;
                box.Unchecked += chkFontFamily_CheckChanged;
            }

            cboFontName.SelectionChanged += cboFontName_SelectionChanged;

            // The window is its own binding source, which is why it implements
            // INotifyPropertyChanged.
            DataContext = this;
            Title = TranslationHelper.GetTranslation("Windows.MultiStyleEditWindow", "Edit multiple styles");
            // Each label falls back to the text set in XAML when no translation is found.
            lblChange.Text = TranslationHelper.GetTranslation("Controls.MultiStyleEditWindow.lblChange", lblChange.Text.ToString());
            lblFont.Text = TranslationHelper.GetTranslation("Controls.MultiStyleEditWindow.lblFont", lblFont.Text.ToString());
            lblSize.Text = TranslationHelper.GetTranslation("Controls.MultiStyleEditWindow.lblSize", lblSize.Text.ToString());
            lblStyle.Text = TranslationHelper.GetTranslation("Controls.MultiStyleEditWindow.lblStyle", lblStyle.Text.ToString());
            lblAlignment.Text = TranslationHelper.GetTranslation("Controls.MultiStyleEditWindow.lblAlignment", lblAlignment.Text.ToString());
            lblColor.Text = TranslationHelper.GetTranslation("Controls.MultiStyleEditWindow.lblColor", lblColor.Text.ToString());
            lblSelectTheStyles.Text = TranslationHelper.GetTranslation("Controls.MultiStyleEditWindow.lblSelectTheStyles", lblSelectTheStyles.Text.ToString());
            chkSelectAll.Content = TranslationHelper.GetTranslation("Controls.MultiStyleEditWindow.chkSelectAll", chkSelectAll.Content.ToString());
            btnChangeSelected.Content = TranslationHelper.GetTranslation("Controls.MultiStyleEditWindow.btnChangeSelected", btnChangeSelected.Content.ToString());
            btnCancel.Content = TranslationHelper.GetTranslation("Common.Controls.btnCancel", btnCancel.Content.ToString());
        }

        private void cboFontName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetControls();
        }

        private void chkFontFamily_CheckChanged(object sender, RoutedEventArgs e)
        {
            SetControls();
        }

        /// <summary>
        /// Rules in order: a checked font-family box with no font chosen blocks the apply even if
        /// other options are set; otherwise any checked option box, or any of Bold, Italic and
        /// Underline being non-null, allows it. Example: only Bold set to true with no boxes
        /// checked gives true; the font box checked with no font chosen gives false.
        /// </summary>
        private void SetControls()
        {
            if (chkFontFamily.IsChecked.GetValueOrDefault() && cboFontName.SelectedItem == null)
            {
                IsOperationEnabled = false;
            }
            else
            {
                foreach (var box in _selectBoxes)
                {
                    if (box.IsChecked.GetValueOrDefault())
                    {
                        IsOperationEnabled = true;
                        return;
                    }
                }
                if (Bold.HasValue || Italic.HasValue || Underline.HasValue)
                {
                    IsOperationEnabled = true;
                }
                else
                    IsOperationEnabled = false;
            }
        }

        /// <summary>
        /// Each boxed option becomes null when its box is unchecked; Bold, Italic and Underline
        /// pass through as they are, null included. FontFamily calls ToString on the selected font,
        /// so it needs a selection whenever its box is checked.
        /// </summary>
        private MultiStyleEditParameters GetParameters()
        {
            var parameters = new MultiStyleEditParameters
            {
                FontSetManager = FontSetManager,
                FontSet = FontSet,
                FontFamily = chkFontFamily.IsChecked.GetValueOrDefault() ? cboFontName.SelectedItem.ToString() : null,
                FontSize = chkFontSize.IsChecked.GetValueOrDefault() ? StyleFontSize : (float?) null,
                FontColor = chkFontColor.IsChecked.GetValueOrDefault() ? StyleFontColor : (Color?) null,
                Bold = Bold,
                Italic = Italic,
                Underline = Underline,
                HAlignment = chkAlignment.IsChecked.GetValueOrDefault() ? HAlignment : (HAlignment?) null,
            };
            return parameters;
        }

        private void btnChangeAll_Click(object sender, RoutedEventArgs e)
        {
            // Applies the options to every style through ChangeAll; saving comes after the change
            // so the stored font set includes it.
            var controller = new MultiStyleEditController();
            controller.ChangeAll(GetParameters());
            FontSetManager.Save(FontSet);
            // Setting DialogResult closes the modal window and returns true from the caller's
            // ShowDialog.
            DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes the dialog with a false result; nothing is changed or saved.
            DialogResult = false;
        }

        private void btnSelectStyles_Click(object sender, RoutedEventArgs e)
        {
            // Candidate names are the character styles of both the standard and the custom style
            // lists, in that order.
            var choices = new List<string>(Select(FontSet.Styles));
            choices.AddRange(Select(FontSet.CustomStyles));
            var selectionForm = new MultiStyleEditSelectionForm
                                    {
                                        Topic = "Edit",
                                        ChoiceStrings = choices.ToArray()
                                    };
            // The second dialog is set up by UIMgr and shown modally; cancelling it leaves this
            // window open and the font set unchanged.
            UIMgr.Inst.InitWindow(selectionForm, true);
            if (selectionForm.ShowDialog().GetValueOrDefault())
            {
                var controller = new MultiStyleEditController();
                // Only the names picked in the second dialog are changed, then the font set is
                // saved and this window closes.
                controller.ChangeSelected(GetParameters(), selectionForm.SelectedStrings);
                FontSetManager.Save(FontSet);
                DialogResult = true;
            }
        }

        /// <summary>
        /// Yields names lazily, keeping only character styles, the same filter the FontSet setter
        /// uses.
        /// </summary>
        private IEnumerable<string> Select(IList<FontSet.StyleBase> styles)
        {
            return styles.Where(style => style is FontSet.CharacterStyle).Select(style => style.Name);
        }

        private bool isOperationEnabled;

        /// <summary>
        /// Raises PropertyChanged on every set so anything bound to it follows the result of
        /// SetControls.
        /// </summary>
        public bool IsOperationEnabled
        {
            get { return isOperationEnabled; }
            set
            {
                isOperationEnabled = value;
                OnPropertyChanged(new PropertyChangedEventArgs("IsOperationEnabled"));
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }

        #endregion

        private void btnChangeSelected_Click(object sender, RoutedEventArgs e)
        {
            var controller = new MultiStyleEditController();
            // Names of ticked rows go into a HashSet, so a duplicate name counts once; this
            // includes the list-style entries added by InsertListStyle.
            controller.ChangeSelected(GetParameters(), new HashSet<string>(Choices.Where(c => c.Selected).Select(c => c.DisplayText)));
            FontSetManager.Save(FontSet);
            DialogResult = true;
        }

        private void MultiStyleEditWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The alignment control edits a clone of the first style, so choosing an alignment
            // there never touches the font set itself; FontSet must hold at least one style or
            // indexing throws.
            var styleCopy = IOHelper.Clone(FontSet.Styles[0]);
            // Forcing the copy to Left and then calling UpdateTarget on the three toggle buttons
            // makes them show Left, matching the HAlignment default.
            AlignmentControl.SelectedStyle = styleCopy;
            ((FSPro.Store.FontSet.Style) AlignmentControl.SelectedStyle).Paragraph.HorizontalAlign = HAlignment.Left;
            AlignmentControl.LeftButton.GetBindingExpression(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty).UpdateTarget();
            AlignmentControl.CenterButton.GetBindingExpression(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty).UpdateTarget();
            AlignmentControl.RightButton.GetBindingExpression(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty).UpdateTarget();

            // Runs after the constructor's labelling and replaces two texts, now falling back to
            // fixed English strings instead of the XAML text.
            SetTranslation();
        }

        private void SetTranslation()
        {
            lblSelectTheStyles.Text = TranslationHelper.GetTranslation("Controls.MultiStyleEditWindow.lblSelectTheStyles", "Select the styles you want to change");
            btnChangeSelected.Content = TranslationHelper.GetTranslation("Controls.MultiStyleEditWindow.btnChangeSelected", "Change Selected Styles");
        }

        /// <summary>
        /// Pushes the select-all state onto every choice; an indeterminate (null) state counts as
        /// unchecked and clears all.
        /// </summary>
        private void chkSelectAll_Click(object sender, RoutedEventArgs e)
        {
            if (chkSelectAll.IsChecked == true)
            {
                foreach (var choice in Choices)
                {
                    choice.Selected = true;
                }
            }
            else
            {
                foreach (var choice in Choices)
                {
                    choice.Selected = false;
                }
            }
        }
    }
}
