/*
 * Maps internal style names to display labels for a binding. Some labels depend on the NameType
 * passed as the converter parameter. Names with no matching rule pass through unchanged, and
 * conversion is one-way only.
 */
using TorlaRio.FSPro.Domain;
using TorlaRio.FSPro.UI.Enums;
using System;
using System.Globalization;
using System.Windows.Data;

namespace TorlaRio.FSPro.UI.Converters
{
    public class NameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                var str = (string)value;
                // Unboxing requires a NameType parameter. A null or a different type throws, and
                // the catch returns Binding.DoNothing.
                var nameType = (NameType)parameter;

                // Checked first and regardless of nameType. The test asks whether the memo line
                // name contains the input, so any substring of that name matches. A null input
                // throws here and ends in the catch.
                if (StyleNames.MemoLine.Name.Contains(str))
                {
                    return "TOC Line";
                }
                else if (str == StyleNames.BlockLineContinued.Name)
                {
                    return "Continued on next page";
                }
                else if (str == StyleNames.TableHeaderText.Name && nameType == NameType.StyleDetail)
                {
                    return "Table";
                }
                else if (str == StyleNames.TableHeaderText.Name && nameType == NameType.MultiStyleDetail)
                {
                    return "Table Header";
                }
                else if (str == StyleNames.TOCTitle.Name && nameType == NameType.StyleDetail)
                {
                    return "Table of Contents";
                }
                else if (str == StyleNames.NumberedList1.Name && nameType == NameType.StyleDetail)
                {
                    // Removes all trailing '1' and space characters, so a name such as "List 1"
                    // becomes "List".
                    return str.TrimEnd('1', ' ');
                }
                else if (str == StyleNames.BulletText1.Name && nameType == NameType.StyleDetail)
                {
                    return "Bulleted List";
                }
                else
                    return value;
            }
            catch
            {
                return Binding.DoNothing;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
