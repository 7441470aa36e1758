/*
 * Converts between a stored list-numbering format and the text shown for editing it. The ListStyle
 * dependency property supplies the style, so it can be set by binding in XAML. Convert ignores its
 * input value and builds the text from ListStyle alone, putting a sample symbol for the numbering
 * type in place of the leading level marker; ConvertBack swaps the first character of the edited
 * text for a percent sign and the level. Any exception ends in Binding.DoNothing, leaving the
 * other side of the binding unchanged.
 */
using System;
using System.Windows;
using System.Windows.Data;
using TorlaRio.FSPro.Store;

namespace TorlaRio.Core.UI
{
    public class NumberFormatConverter : DependencyObject, IValueConverter
    {
        #region ListStyleProperty

        /// <summary>
        /// <c>ListStyleProperty</c> is a dependency property. It holds the value of the 
        /// FontSet.ListStyle this converter is bound to.
        /// </summary>
        public static readonly DependencyProperty ListStyleProperty =
            DependencyProperty.Register("ListStyle", typeof(FontSet.ListStyle), typeof(NumberFormatConverter), new PropertyMetadata(null));

        public FontSet.ListStyle ListStyle
        {
            get { return (FontSet.ListStyle)GetValue(ListStyleProperty); }
            set { SetValue(ListStyleProperty, value); }
        }

        #endregion

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                FontSet.ListStyle listStyle = this.ListStyle;
                // A style not yet supplied leaves the target as it is.
                if (listStyle == null)
                    return Binding.DoNothing;

                // Trace: NumberFormat "%1." trims to "1.", the first character is dropped to give
                // ".", and for Letter "A" is put in front, so the text shown is "A.".
                string format = listStyle.NumberFormat;
                format = format.TrimStart('%');

                string numberType;
                // Each numbering type is shown by the first symbol of its sequence; an unlisted
                // type falls back to "1".
                switch (this.ListStyle.NumberType)
                {
                    case FontSet.NumberType.Number:
                        {
                            numberType = "1";
                        }
                        break;

                    case FontSet.NumberType.Letter:
                        {
                            numberType = "A";
                        }
                        break;

                    case FontSet.NumberType.LetterLowercase:
                        {
                            numberType = "a";
                        }
                        break;

                    case FontSet.NumberType.Roman:
                        {
                            numberType = "I";
                        }
                        break;

                    case FontSet.NumberType.RomanLowercase:
                        {
                            numberType = "i";
                        }
                        break;

                    default:
                        {
                            numberType = "1";
                        }
                        break;
                }

                // The first character left after trimming, the level marker, is replaced; an empty
                // format makes Remove throw, which is caught below.
                format = format.Remove(0, 1);
                format = format.Insert(0, numberType);

                return format;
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
                // Trace: edited text "A." loses its first character to give ".", then the level
                // and "%" go in front, so level 2 gives "%2."; null text or a null ListStyle
                // throws and is caught.
                string format = (string)value;
                format = format.Remove(0, 1);
                format = format.Insert(0, this.ListStyle.Level.ToString());
                format = format.Insert(0, "%");

                return format;
            }
            catch
            {
                return Binding.DoNothing;
            }
        }
    }
}
