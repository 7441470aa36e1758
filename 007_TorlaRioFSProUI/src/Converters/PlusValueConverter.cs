/*
 * Adds the numeric converter parameter to a double binding value, returning Binding.DoNothing when
 * either one is missing or cannot be read.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace TorlaRio.FSPro.UI.Converters
{
    public class PlusValueConverter : ValueConverterBase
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

                var result = (double)value;
                // Parsed with the current culture. With '.' as the decimal separator, a parameter
                // of "2.5" on a value of 10 gives 12.5. An unparsable parameter lands in the
                // catch.
                var amount = double.Parse(parameter.ToString());

                return result + amount;
            }
            catch
            {
                return Binding.DoNothing;
            }
        }
    }
}
