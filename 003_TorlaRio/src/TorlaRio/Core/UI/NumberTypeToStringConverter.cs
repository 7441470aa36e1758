/*
 * Turns a numbering type into a sample of the sequence it produces, such as "I,II,III,..." for
 * Roman, for display. A null or non-NumberType value makes the unboxing cast throw, which is
 * caught and gives Binding.DoNothing, as does any type without a case.
 */
using System;
using System.Windows;
using System.Windows.Data;
using TorlaRio.FSPro.Store;

namespace TorlaRio.Core.UI
{
    public class NumberTypeToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                FontSet.NumberType numberType = (FontSet.NumberType)value;
                switch (numberType)
                {
                    case (FontSet.NumberType.Number):
                        {
                            return "1,2,3,...";
                        }
                    case (FontSet.NumberType.Roman):
                        {
                            return "I,II,III,...";
                        }
                    case (FontSet.NumberType.RomanLowercase):
                        {
                            return "i,ii,iii,...";
                        }
                    case (FontSet.NumberType.Letter):
                        {
                            return "A,B,C,...";
                        }
                    case (FontSet.NumberType.LetterLowercase):
                        {
                            return "a,b,c,...";
                        }
                    default:
                        {
                            return Binding.DoNothing;
                        }
                }
            }
            catch
            {
                return Binding.DoNothing;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The input is ignored, so any value written back through this converter sets the
            // numbering type to Number.
            return FontSet.NumberType.Number;
        }
    }
}
