/*
 * Wraps a bound Color in a new SolidColorBrush on each conversion; a null or non-Color value
 * throws at the cast.
 */
using System;
using System.Windows.Markup;
using System.Windows.Media;
using TorlaRio.FSPro.UI.Converters;

namespace TorlaRio.FSPro.TargetManagerOutline.Converters
{
    public sealed class ColorToSolidColorBrushConverter : ValueConverterBase 
    {
        protected override object ConvertInternal(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Color color = (Color)value;            
            return new SolidColorBrush(color);

        }
 
    }
}
