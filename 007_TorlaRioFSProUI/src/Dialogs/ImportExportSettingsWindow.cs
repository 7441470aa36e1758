using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using TorlaRio.Core.Helpers;
using TorlaRio.Core.I18n;
using TorlaRio.FSPro.Enums;
using TorlaRio.FSPro.Store;

namespace TorlaRio.FSPro.UI.Dialogs
{
    /// <summary>
    /// Asks which kinds of settings to import from, or export to, which settings file. OK is
    /// accepted once a file and at least one kind are chosen.
    /// </summary>
    public class ImportExportSettingsWindow : Window, UIData.Settings
    {
        private readonly RadioButton _import = new RadioButton { Content = TranslationHelper.GetTranslation("Controls.ImportExportSettingsWindow.rdBtnImport", "Import"), IsChecked = true, Margin = new Thickness(5) };
        private readonly RadioButton _export = new RadioButton { Content = TranslationHelper.GetTranslation("Controls.ImportExportSettingsWindow.rdBtnExport", "Export"), Margin = new Thickness(5) };
        private readonly TextBox _file = new TextBox { Width = 260, Margin = new Thickness(5) };
        private readonly List<CheckBox> _names;

        public ImportExportSettingsWindow()
        {
            Title = TranslationHelper.GetTranslation("Windows.ImportExportSettingsWindow", "Import / Export Settings");
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;

            _names = Enum.GetValues(typeof(SettingName)).Cast<SettingName>().Distinct()
                .Select(x => new CheckBox { Content = EnumTranslator.GetEnumText(x), Tag = x, Margin = new Thickness(5, 2, 5, 2) })
                .ToList();

            var browse = new Button { Content = "...", MinWidth = 30, Margin = new Thickness(5) };
            browse.Click += (s, e) =>
            {
                FileDialog dlg = ImportNotExport ? (FileDialog)new OpenFileDialog() : new SaveFileDialog();
                dlg.Filter = ZipHelper.GetFilters();
                if (dlg.ShowDialog(this) == true)
                    _file.Text = dlg.FileName;
            };

            var panel = new StackPanel { Margin = new Thickness(5) };
            var direction = new StackPanel { Orientation = Orientation.Horizontal };
            direction.Children.Add(_import);
            direction.Children.Add(_export);
            panel.Children.Add(direction);
            var file = new StackPanel { Orientation = Orientation.Horizontal };
            file.Children.Add(_file);
            file.Children.Add(browse);
            panel.Children.Add(file);
            _names.ForEach(x => panel.Children.Add(x));
            panel.Children.Add(DialogButtons.OkCancel(this, () => !string.IsNullOrEmpty(FileName) && Names.Count > 0));
            Content = panel;
        }

        public string FileName => _file.Text;

        public List<SettingName> Names => _names.Where(x => x.IsChecked == true).Select(x => (SettingName)x.Tag).ToList();

        public bool ImportNotExport => _import.IsChecked == true;
    }
}
