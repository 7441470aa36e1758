/*
 * Passes every bound value through unchanged, giving a binding a converter that alters nothing.
 */
using TorlaRio.FSPro.UI.Converters;
using System;
using System.Windows.Markup;

namespace TorlaRio.FSPro.TargetManagerOutline.Converters
{
    public sealed class DummyConverter : ValueConverterBase
    {
        protected override object ConvertInternal(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}
