/*
 * Returns false for a null bound value and true for anything else, which makes the result usable
 * as an enabled flag driven by a selection.
 */
using System;
using System.Windows;
using System.Windows.Markup;
using TorlaRio.FSPro.UI.Converters;

namespace TorlaRio.FSPro.TargetManagerOutline.Converters
{
    public sealed class SelectedItemToEnabledConverter : ValueConverterBase
    {
        protected override object ConvertInternal(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return false;
            }

            return true;
        }
    }
}
