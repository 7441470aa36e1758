using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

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
            Title = "Colors";
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            var ok = new Button { Content = "OK", IsDefault = true, MinWidth = 60, Margin = new Thickness(5) };
            var cancel = new Button { Content = "Cancel", IsCancel = true, MinWidth = 60, Margin = new Thickness(5) };
            ok.Click += (s, e) =>
            {
                try
                {
                    SelectedColor = (Color)ColorConverter.ConvertFromString(_text.Text);
                    DialogResult = true;
                }
                catch (System.FormatException)
                {
                    _text.Focus();
                }
            };
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(_text);
            panel.Children.Add(ok);
            panel.Children.Add(cancel);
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
