using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TorlaRio.Core.UI
{
    /// <summary>
    /// Keeps number boxes to numbers: typed characters and pasted text that would not leave a
    /// whole (or, where allowed, decimal) number are refused.
    /// </summary>
    public static class NumValidator
    {
        public static void IntBoxPasting(object sender, DataObjectPastingEventArgs e, bool allowDecimal)
        {
            var text = e.DataObject.GetDataPresent(typeof(string)) ? (string)e.DataObject.GetData(typeof(string)) : null;
            if (text == null || !IsNumber(text, allowDecimal))
                e.CancelCommand();
        }

        public static void RestrictInt(params TextBox[] boxes)
        {
            Restrict(boxes, false);
        }

        public static void RestrictDecimal(params TextBox[] boxes)
        {
            Restrict(boxes, true);
        }

        private static void Restrict(TextBox[] boxes, bool allowDecimal)
        {
            foreach (var box in boxes)
            {
                box.PreviewTextInput += (s, e) =>
                {
                    var b = (TextBox)s;
                    var result = b.Text.Remove(b.SelectionStart, b.SelectionLength).Insert(b.SelectionStart, e.Text);
                    e.Handled = !IsNumber(result, allowDecimal);
                };
            }
        }

        /// <summary>
        /// Digits, with one decimal separator of the current culture where decimals are allowed.
        /// </summary>
        private static bool IsNumber(string text, bool allowDecimal)
        {
            var separator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            var parts = text.Split(new[] { separator }, System.StringSplitOptions.None);
            return parts.Length <= (allowDecimal ? 2 : 1) && parts.All(p => p.All(char.IsDigit));
        }
    }
}
