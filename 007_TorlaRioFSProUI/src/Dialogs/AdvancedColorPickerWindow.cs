using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TorlaRio.Core.I18n;

namespace TorlaRio.FSPro.UI.Dialogs
{
    /// <summary>
    /// Asks for any colour, typed as #RRGGBB or by name; OK is accepted only for a colour that
    /// parses.
    /// </summary>
    public class AdvancedColorPickerWindow : Window
    {
        private readonly TextBox _text = new TextBox { Width = 120, Margin = new Thickness(5) };

        public AdvancedColorPickerWindow()
        {
            Title = TranslationHelper.GetTranslation("Windows.AdvancedColorPickerWindow", "Colors");
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(_text);
            panel.Children.Add(DialogButtons.OkCancel(this, () =>
            {
                try
                {
                    SelectedColor = (Color)ColorConverter.ConvertFromString(_text.Text);
                    return true;
                }
                catch (System.FormatException)
                {
                    _text.Focus();
                    return false;
                }
            }));
            Content = panel;
        }

        public Color SelectedColor
        {
            get { return _selected; }
            set { _selected = value; _text.Text = value.ToString(); }
        }

        private Color _selected = Colors.Black;
    }
}
