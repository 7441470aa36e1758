using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;

namespace TorlaRio.FSPro.UI.Controls
{
    /// <summary>
    /// A colour swatch button that drops down the ColorPicker; the colour chosen there becomes
    /// SelectedColor and raises SelectedColorChanged.
    /// </summary>
    public class ColorPickerExtendedControl : UserControl
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
            "SelectedColor", typeof(Color), typeof(ColorPickerExtendedControl),
            new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly RoutedEvent SelectedColorChangedEvent =
            ColorPicker.SelectedColorChangedEvent.AddOwner(typeof(ColorPickerExtendedControl));

        public ColorPickerExtendedControl()
        {
            var swatch = new SolidColorBrush();
            BindingOperations.SetBinding(swatch, SolidColorBrush.ColorProperty, new Binding("SelectedColor") { Source = this });
            var toggle = new ToggleButton { Content = new Rectangle { Width = 40, Height = 14, Fill = swatch } };

            var picker = new ColorPicker();
            picker.SetBinding(ColorPicker.SelectedColorProperty, new Binding("SelectedColor") { Source = this });
            picker.SelectedColorChanged += (s, e) =>
            {
                e.Handled = true;
                toggle.IsChecked = false;
                RaiseEvent(new RoutedEventArgs(SelectedColorChangedEvent, this));
            };

            var popup = new Popup { PlacementTarget = toggle, StaysOpen = false, Child = new Border { Background = Brushes.White, BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), Child = picker } };
            popup.SetBinding(Popup.IsOpenProperty, new Binding("IsChecked") { Source = toggle, Mode = BindingMode.TwoWay });

            var grid = new Grid();
            grid.Children.Add(toggle);
            grid.Children.Add(popup);
            Content = grid;
        }

        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        public event RoutedEventHandler SelectedColorChanged
        {
            add { AddHandler(SelectedColorChangedEvent, value); }
            remove { RemoveHandler(SelectedColorChangedEvent, value); }
        }
    }
}
