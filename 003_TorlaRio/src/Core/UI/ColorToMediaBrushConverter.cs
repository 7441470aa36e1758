/*
 * WPF binding converter that turns either a System.Drawing colour or a WPF colour into a
 * SolidColorBrush, so a brush property can be bound to a colour value; any other value, including
 * null, converts to null.
 */
using System;
using System.Windows.Media;
using System.Windows.Data;

namespace Core.UI
{
    public class ColorToMediaBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is System.Drawing.Color)
            {
                System.Drawing.Color colorValue = (System.Drawing.Color)value;
                // The two Color types are unrelated structs, so each channel is copied across,
                // alpha included, e.g. a half-transparent red (128,255,0,0) stays
                // half-transparent.
                Color color = Color.FromArgb(colorValue.A, colorValue.R, colorValue.G, colorValue.B);

                return new SolidColorBrush(color);
            }
            else if (value is Color)
            {
                Color color = (Color)value;

                return new SolidColorBrush(color);
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
