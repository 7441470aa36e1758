using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace TorlaRio.Core.UI
{
    /// <summary>
    /// Shows a registered text in place of one value, e.g. "*" for a column width of 1; the
    /// ConverterParameter names the registration. Other values pass through, and back they are
    /// converted to the bound type.
    /// </summary>
    public class SwapConverter : IValueConverter
    {
        private static readonly Dictionary<string, KeyValuePair<object, object>> Swaps = new Dictionary<string, KeyValuePair<object, object>>();

        /// <summary>
        /// A later registration under the same name replaces the earlier one.
        /// </summary>
        public static void Register(string name, object value, object shownAs)
        {
            Swaps[name] = new KeyValuePair<object, object>(value, shownAs);
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter != null && Swaps.TryGetValue(parameter.ToString(), out var swap) && Equals(value, swap.Key))
                return swap.Value;
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter != null && Swaps.TryGetValue(parameter.ToString(), out var swap) && Equals(value, swap.Value))
                return swap.Key;
            var type = Nullable.GetUnderlyingType(targetType) ?? targetType;
            try
            {
                return value == null || type.IsInstanceOfType(value) ? value : System.Convert.ChangeType(value, type, culture);
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
            {
                return Binding.DoNothing;
            }
        }
    }
}
