using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TorlaRio.Core.I18n;
using TorlaRio.FSPro.Enums.UserInput;
using TorlaRio.FSPro.Store;

namespace TorlaRio.FSPro.UI.Dialogs
{
    /// <summary>
    /// Asks where the table of contents goes and what it holds. The page is one of the document's
    /// pages; OK is accepted only for such a page.
    /// </summary>
    public class InsertTOCWindow : Window, UIData.InsertTOC
    {
        private readonly int _pagesCount;
        private readonly TextBox _page = new TextBox { Text = "1", Width = 50, Margin = new Thickness(5) };
        private readonly ComboBox _location = new ComboBox { Margin = new Thickness(5) };
        private readonly CheckBox _publicationTitle = new CheckBox { Content = TranslationHelper.GetTranslation("Controls.InsertTOCWindow.chkPublicationTitle", "Add the publication title"), IsChecked = true, Margin = new Thickness(5) };
        private readonly CheckBox _blockLabels = new CheckBox { Content = TranslationHelper.GetTranslation("Controls.InsertTOCWindow.chkBlockLabels", "Include block labels"), Margin = new Thickness(5) };

        public InsertTOCWindow(int pagesCount)
        {
            _pagesCount = Math.Max(pagesCount, 1);
            Title = TranslationHelper.GetTranslation("Windows.InsertTOCWindow", "Insert Table of Contents");
            Width = 320;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;

            foreach (var location in Enum.GetValues(typeof(DocLocation)).Cast<DocLocation>())
                _location.Items.Add(new ComboBoxItem { Content = EnumTranslator.GetEnumText(location), Tag = location });
            _location.SelectedIndex = 0;

            var page = new StackPanel { Orientation = Orientation.Horizontal };
            page.Children.Add(new TextBlock { Text = TranslationHelper.GetTranslation("Controls.InsertTOCWindow.lblPage", "Page (1-XX)").Replace("XX", $"{_pagesCount}"), Margin = new Thickness(5), VerticalAlignment = VerticalAlignment.Center });
            page.Children.Add(_page);
            var panel = new StackPanel();
            panel.Children.Add(page);
            panel.Children.Add(_location);
            panel.Children.Add(_publicationTitle);
            panel.Children.Add(_blockLabels);
            panel.Children.Add(DialogButtons.OkCancel(this, () => PageNumber.HasValue));
            Content = panel;
        }

        /// <summary>
        /// The page entered, or null when it is not a page of the document.
        /// </summary>
        public int? PageNumber => int.TryParse(_page.Text, out var n) && n >= 1 && n <= _pagesCount ? n : (int?)null;

        public bool AddPublicationTitle => _publicationTitle.IsChecked == true;

        public bool IncludeBlockLabels => _blockLabels.IsChecked == true;

        public DocLocation Location => (DocLocation)((ComboBoxItem)_location.SelectedItem).Tag;
    }
}
