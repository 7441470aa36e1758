/*
 * Lets a bool property, such as IsChecked, stand for one member of an enum: Convert gives true
 * when the value's name equals the converter parameter ignoring case, and ConvertBack turns true
 * into the enum member the parameter names.
 */
using System;
using System.Linq;
using System.Windows.Data;

namespace TorlaRio.Core.UI
{
    public class EnumToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // A missing value or parameter gives null, not false, so the target gets no bool
                // at all.
                if (value == null || parameter == null) return null;

                string valueToCompare = value.ToString().ToLower();
                string valueToMatch = parameter.ToString().ToLower();

                if (valueToCompare == valueToMatch) return true;

                return false;
            }
            catch
            {
                return Binding.DoNothing;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // For a nullable enum target the single generic argument is the enum to parse,
                // e.g. Nullable<ProxyMode> gives ProxyMode; false yields Binding.DoNothing, so
                // unchecking writes nothing back.
                Type actualTargetType = targetType.GenericTypeArguments.SingleOrDefault() ?? targetType;

                return value != null && value.Equals(true)
                    ? Enum.Parse(actualTargetType, parameter.ToString())
                    : Binding.DoNothing;
            }
            catch
            {
                return Binding.DoNothing;
            }
        }
    }
}
