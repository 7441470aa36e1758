/*
 * Maps the product's horizontal alignment onto WPF's TextAlignment through an extension method, so
 * code can write alignment.HAlign().
 */
using System.Windows;
using TorlaRio.FSPro.Enums;

namespace TorlaRio.FSPro.UI
{
    /// <summary>
    /// Turns the product's units into their WPF counterparts.
    /// </summary>
    public static class WpfUnitConverters
    {
        public static TextAlignment HAlign(this HAlignment alignment)
        {
            switch (alignment)
            {
                case HAlignment.Center:
                    return TextAlignment.Center;
                case HAlignment.Right:
                    return TextAlignment.Right;
                // Any value other than Center and Right falls back to left alignment.
                default:
                    return TextAlignment.Left;
            }
        }
    }
}
