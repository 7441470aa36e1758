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
    /// Asks which titles the TSP table lists, and whether to ask again for this document. The
    /// main title above the table is shown; when parts count as maps, part titles are not
    /// offered.
    /// </summary>
    public class UpdateTSPOptionsWindow : Window, UIData.UpdateTSPOptions
    {
        private readonly ListBox _types = new ListBox { Margin = new Thickness(5) };
        private readonly CheckBox _notAgain = new CheckBox { Content = TranslationHelper.GetTranslation("Controls.UpdateTSPOptionsWindow.chkNotAgain", "Don't ask again for this document"), Margin = new Thickness(5) };

        public UpdateTSPOptionsWindow(string mainTitle, bool considerPartAsMap)
        {
            Title = TranslationHelper.GetTranslation("Windows.UpdateTSPOptionsWindow", "Update TSP Table");
            Width = 320;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;

            // One entry per TitleType in enum order, with ChapterTitle preselected; PartTitle is
            // left out when parts count as maps.
            foreach (var type in Enum.GetValues(typeof(TitleType)).Cast<TitleType>())
                if (!(considerPartAsMap && type == TitleType.PartTitle))
                    _types.Items.Add(new ListBoxItem { Content = EnumTranslator.GetEnumText(type), Tag = type, IsSelected = type == TitleType.ChapterTitle });

            var panel = new StackPanel();
            if (!string.IsNullOrEmpty(mainTitle))
                panel.Children.Add(new TextBlock { Text = mainTitle, Margin = new Thickness(5), FontWeight = FontWeights.Bold });
            panel.Children.Add(_types);
            panel.Children.Add(_notAgain);
            panel.Children.Add(DialogButtons.OkCancel(this, () => true));
            Content = panel;
        }

        /// <summary>
        /// With nothing selected, the first listed type is used.
        /// </summary>
        public TitleType TitleType => (TitleType)((ListBoxItem)_types.SelectedItem ?? (ListBoxItem)_types.Items[0]).Tag;

        /// <summary>
        /// IsChecked is a bool?, so the indeterminate state counts as not checked.
        /// </summary>
        public bool NotAgain => _notAgain.IsChecked == true;
    }
}
