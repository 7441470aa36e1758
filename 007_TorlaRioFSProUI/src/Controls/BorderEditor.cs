using System;
using System.Windows;
using System.Windows.Controls;
using TorlaRio.Core.UI.Themes;
using TorlaRio.FSPro.Converters;
using static TorlaRio.FSPro.Store.FontSet;

namespace TorlaRio.FSPro.UI.Controls
{
    /// <summary>
    /// Edits one border of a style: its line style, width and colour. Each change is written into
    /// Border, marks it set and is reported through PropertyChanged with the property edited.
    /// </summary>
    public class BorderEditor : UserControl
    {
        public enum PropertyName
        {
            Width,
            Style,
            Color
        }

        public static readonly DependencyProperty BorderProperty = DependencyProperty.Register(
            "Border", typeof(BorderInfo), typeof(BorderEditor), new PropertyMetadata(null, (d, e) => ((BorderEditor)d).ShowBorder()));

        private readonly ComboBox _style = new ComboBox { ItemsSource = Enum.GetValues(typeof(BorderStyle)), Width = 80 };
        private readonly ComboBox _width = new ComboBox { ItemsSource = UnitConverters.LineWidths(), Width = 60 };
        private readonly ColorPickerExtendedControl _color = new ColorPickerExtendedControl();

        public event Action<PropertyName, object> PropertyChanged;

        public BorderEditor()
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(_style);
            panel.Children.Add(_width);
            panel.Children.Add(_color);
            Content = panel;

            _style.SelectionChanged += (s, e) => Edit(PropertyName.Style, b => b.Style = (BorderStyle)_style.SelectedItem, _style.SelectedItem);
            _width.SelectionChanged += (s, e) => Edit(PropertyName.Width, b => b.Width = (float)_width.SelectedItem, _width.SelectedItem);
            _color.SelectedColorChanged += (s, e) => Edit(PropertyName.Color, b => b.Color = System.Drawing.Color.FromArgb(_color.SelectedColor.A, _color.SelectedColor.R, _color.SelectedColor.G, _color.SelectedColor.B), _color);
        }

        public BorderInfo Border
        {
            get { return (BorderInfo)GetValue(BorderProperty); }
            set { SetValue(BorderProperty, value); }
        }

        private bool _showing;

        private void ShowBorder()
        {
            if (Border == null) return;
            _showing = true;
            _style.SelectedItem = Border.Style;
            _width.SelectedItem = Border.Width;
            _color.SelectedColor = Border.Color.ToMediaColor();
            _showing = false;
        }

        private void Edit(PropertyName property, Action<BorderInfo> apply, object sender)
        {
            if (_showing || Border == null) return;
            apply(Border);
            Border.IsSet = true;
            PropertyChanged?.Invoke(property, sender);
        }
    }
}
