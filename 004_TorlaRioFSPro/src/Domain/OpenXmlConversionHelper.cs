/*
 * Maps font set border styles, line widths and colours to the values Open XML and CSS output
 * expect.
 */
using System.Drawing;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using TorlaRio.FSPro.Converters;
using TorlaRio.FSPro.Enums;
using Color = System.Drawing.Color;
using TorlaRio.FSPro.Store;

namespace TorlaRio.FSPro.Domain
{
    public static class OpenXmlConversionHelper
    {
        /// <summary>
        /// Dashed and Dotted map directly; Solid and any other value become Single.
        /// </summary>
        public static BorderValues GetBorderValue(FontSet.BorderStyle borderStyle)
        {
            switch (borderStyle)
            {
                case FontSet.BorderStyle.Dashed:
                    return new EnumValue<BorderValues>(BorderValues.Dashed).Value;
                case FontSet.BorderStyle.Dotted:
                    return new EnumValue<BorderValues>(BorderValues.Dotted).Value;
                case FontSet.BorderStyle.Solid:
                    return new EnumValue<BorderValues>(BorderValues.Single).Value;
                default:
                    return new EnumValue<BorderValues>(BorderValues.Single).Value;
            }
        }




        /// <summary>
        /// Counts eighths, the unit of Open XML border sizes, after rounding; if rounding leaves
        /// 0.5, the result is 4.
        /// </summary>
        public static UInt32Value GetLineWidth(float val)
        {
            val = UnitConverters.RoundToNearestLineWidth(val);
            return (UInt32Value)(uint)(val / 0.125);
        }

        public static string GetColorString(Color color)
        {
            // Alpha is dropped, so red 255, green 128, blue 0 gives FF8000.
            return string.Format("{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
        }

        /// <summary>
        /// Blank input and auto in any case give null; a hex value becomes a lowercase CSS colour,
        /// e.g. FF8000 gives #ff8000; anything else is returned unchanged.
        /// </summary>
        public static string GetCssColor(string color)
        {
            if (string.IsNullOrWhiteSpace(color))
                return null;

            if (color.Equals("auto", System.StringComparison.CurrentCultureIgnoreCase))
                return null;
            int i;
            if (int.TryParse(color, System.Globalization.NumberStyles.HexNumber,
                System.Globalization.NumberFormatInfo.InvariantInfo, out i))
                return "#" + color.ToLower();
            return color;
        }

    }
}
