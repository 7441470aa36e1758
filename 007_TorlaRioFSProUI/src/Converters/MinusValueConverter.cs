/*
 * Subtracts the converter parameter from a double binding value. It falls back to the original
 * value when the difference would be negative, and yields Binding.DoNothing on missing or
 * unreadable input.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace TorlaRio.FSPro.UI.Converters
{
    public class MinusValueConverter : ValueConverterBase
    {
        protected override object ConvertInternal(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            try
            {
                if (value == null)
                    return Binding.DoNothing;

                if (parameter == null)
                    return Binding.DoNothing;

                // The value must be a boxed double, so an int or a string fails the unboxing and
                // ends in the catch. double.Parse uses the current culture, not the culture
                // argument.
                var result = (double)value;
                var amount = double.Parse(parameter.ToString());
                var calc = result - amount;

                // For example, value 10 with parameter "4" gives 6, while value 3 gives -1, so 3
                // is returned unchanged.
                return calc < 0 ? value : calc;
            }
            catch
            {
                return Binding.DoNothing;
            }
        }
    }
}
