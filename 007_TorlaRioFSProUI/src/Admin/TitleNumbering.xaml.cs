/*
 * Shows a dialog for editing a document's title-numbering settings, with a live preview of the
 * first number. The constructor loads the settings from StoreInfo through IOHelper.Clone into
 * DocumentSettings, fills the controls, then calls SetupLists to build the heading list and the
 * number-type list. Selection handlers write into DocumentSettings or refresh the preview as the
 * user edits. Only btnOk_Click passes DocumentSettings to SaveDocSettings and copies the chosen
 * values into the read-only properties; Cancel closes the dialog without saving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TorlaRio.Core.I18n;
using TorlaRio.Core.Helpers;
using TorlaRio.Core.Store;
using TorlaRio.Core.UI;
using TorlaRio.FSPro.Converters;
using TorlaRio.FSPro.Enums;
using TorlaRio.FSPro.Store;
using FontSet = TorlaRio.FSPro.Store.FontSet;
using Xceed.Wpf.Toolkit;

namespace TorlaRio.FSPro.UI.Admin
{
    /// <summary>
    /// One combo box entry: Id is the entry's position in the translated NumberType names, which
    /// btnOk_Click casts straight back to FontSet.NumberType.
    /// </summary>
    public class NumberTypeItem
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public partial class TitleNumbering : Window, TorlaRio.FSPro.Store.UIData.TitleNumbering
    {
        /// <summary>
        /// Positions in the NumberType name list that SetupLists offers; any other position is left
        /// out of the combo box.
        /// </summary>
        private static HashSet<int> _retainedNumberTypeSet = new HashSet<int> { 2, 3, 1, 4, 5 };

        public TitleNumbering()
        {
            InitializeComponent();
            // In silent mode the constructor stops here, so DocumentSettings, the lists and the
            // preview are never set.
            if (UIMgr.IsSilent) return;
            chkAutoNumber.Content = TranslationHelper.GetTranslation("TitleNumbering.chkAutoNumber", "Autonumber Overview Map");
            this.lblApplyTo.Text = TranslationHelper.GetTranslation("TitleNumbering.lblApplyTo", "Apply Title Numbering to");
            DocumentSettings = IOHelper.Clone(FSPro.Store.StoreInfo.GetDocSettings());
            chkAutoNumber.IsChecked = DocumentSettings.AutoNumberFirstMap;
            // A stored start of 0 is shown as 1, so a stored 0 with type Number previews "1".
            intStartAtNumbering.Value = DocumentSettings.StartAtNumbering == 0 ? 1 : DocumentSettings.StartAtNumbering;
            txtBlockPreviewNumber.Text = GetPreviewNumber(intStartAtNumbering.Value.Value, DocumentSettings.NumberType);
          
            SetupLists();
            DataContext = this;
        }

        public FSProDocumentSettings DocumentSettings { get; set; }

        public List<Headings> Headings { get; private set; }

        public FontSet.NumberType NumberType { get; private set; }

        public bool AutoNumberFirstMap { get; private set; }

        public int StartAtNumbering { get; private set; }

        #region UI

        private void SetupLists()
        {
            var useableHeadings = FSPro.Store.UIData.HeadingsInUse;
            // Removes ungov from the usable headings before the rest are sorted by numeric value
            // and shown as translated texts.
            useableHeadings.Remove(FSPro.Enums.Headings.ungov);
            useableHeadings = useableHeadings.OrderBy(f => (int)f).ToList();

            this.lstAppliesTo.ItemsSource = EnumTranslator.GetEnumTexts(useableHeadings);
            var appliesTo = EnumTranslator.GetEnumTexts(DocumentSettings.ApplyTitleNumberingTo);

            // Preselection uses the same translated texts as the items, so each stored heading
            // matches an item by text.
            appliesTo.ForEach(x => this.lstAppliesTo.SelectedItems.Add(x));
            // Subscribed only after preselection, so adding the stored headings does not pass
            // through the handler and rewrite ApplyTitleNumberingTo.
            this.lstAppliesTo.SelectionChanged += this.lstUseTitleNumbering_SelectionChanged;

            var types = new List<NumberTypeItem>();
            var names = EnumTranslator.GetEnumTexts<FontSet.NumberType>();
            for (var i = 0; i < names.Count; i++)
            {
                if (_retainedNumberTypeSet.Contains(i))
                {
                    var numberType = new NumberTypeItem();
                    numberType.Id = i;
                    numberType.Name = names[i];
                    types.Add(numberType);

                }
            }
            this.cboOrderedType.ItemsSource = types;

            // If no entry's Id equals the stored type, nothing is selected and the preview
            // handlers have no type to work from.
            foreach (NumberTypeItem t in this.cboOrderedType.Items)
            {
                if (t.Id == (int)DocumentSettings.NumberType)
                {
                    this.cboOrderedType.SelectedItem = t;
                    break;
                }
            }

        }

        private void lstUseTitleNumbering_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Turns the selected texts back into Headings values and replaces the whole
            // ApplyTitleNumberingTo list, so deselecting everything stores an empty selection.
            var appliesTo = EnumTranslator.GetValuesOf<Headings>(lstAppliesTo.SelectedItems.Cast<string>());
            DocumentSettings.ApplyTitleNumberingTo = appliesTo;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Headings = DocumentSettings.ApplyTitleNumberingTo;
            // With no type selected, the stored type is kept.
            NumberType = DocumentSettings.NumberType = cboOrderedType.SelectedItem is NumberTypeItem item ? (FontSet.NumberType)item.Id : DocumentSettings.NumberType;
            AutoNumberFirstMap = DocumentSettings.AutoNumberFirstMap = chkAutoNumber.IsChecked.GetValueOrDefault();
            // An empty spinner is saved as 1, and an unset checkbox as false.
            StartAtNumbering = DocumentSettings.StartAtNumbering = intStartAtNumbering.Value ?? 1;
            FSPro.Store.StoreInfo.SaveDocSettings(DocumentSettings);
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Roman and letter styles take the converter's text and force it to lower or upper case;
        /// any type without a case here previews as an empty string.
        /// </summary>
        private string GetPreviewNumber(int number, FontSet.NumberType numberType)
        {
            switch (numberType)
            {
                case FontSet.NumberType.Number:
                    return number.ToString();

                case FontSet.NumberType.RomanLowercase:

                    return NumberStyleConverter.ToRomanNumeral(number).ToLower();

                case FontSet.NumberType.Roman:

                    return NumberStyleConverter.ToRomanNumeral(number).ToUpper();

                case FontSet.NumberType.LetterLowercase:

                    return NumberStyleConverter.GetLetterNumber(number).ToLower();

                case FontSet.NumberType.Letter:

                    return NumberStyleConverter.GetLetterNumber(number).ToUpper();

                default:
                    return string.Empty;
            }
        }

        private void IntStartAtNumbering_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                // With no type selected the preview keeps its current text.
                if (cboOrderedType.SelectedItem == null) return;
                var startAtNumbering = intStartAtNumbering.Value ?? 1;
                // Also sets the NumberType property, which btnOk_Click overwrites from the combo
                // box anyway.
                var numberType = NumberType = (FontSet.NumberType)((NumberTypeItem)cboOrderedType.SelectedItem).Id;
                txtBlockPreviewNumber.Text = GetPreviewNumber(startAtNumbering, numberType);

            }
            catch (Exception ex)
            {
                LogHelper.Error("Failed to update preview number after changing of the number", ex, true);
            }
        }

        private void CboOrderedType_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                var cb = sender as ComboBox;
                if (cb == null) return;

                var startAtNumbering = intStartAtNumbering.Value ?? 1;
                // If the combo box has no selection, reading Id throws; the catch logs it and the
                // preview keeps its old text.
                var numberType = NumberType = (FontSet.NumberType)((NumberTypeItem)cb.SelectedItem).Id;
                txtBlockPreviewNumber.Text = GetPreviewNumber(startAtNumbering, numberType);

            }
            catch (Exception ex)
            {
                LogHelper.Error("Failed to update preview number after changing of type number", ex, true);
            }
        }
        #endregion
    }
}
