using System;
using System.Drawing;

namespace TorlaRio.Core
{
	/// <summary>
	/// Colours as "#RRGGBB" text for settings files and as Word colour numbers.
	/// </summary>
	public static class ColorExtensions
	{
		public static string ToHex(Color color)
		{
			return string.Format("#{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
		}

		/// <summary>
		/// Reads "#RRGGBB" (the '#' is optional); empty text gives Color.Empty, and text that is not
		/// hex throws.
		/// </summary>
		public static Color FromHex(string hex)
		{
			if (string.IsNullOrEmpty(hex))
				return Color.Empty;
			var rgb = Convert.ToInt32(hex.TrimStart('#'), 16);
			return Color.FromArgb((rgb >> 16) & 0xFF, (rgb >> 8) & 0xFF, rgb & 0xFF);
		}

		public static Color FromByte(byte r, byte g, byte b)
		{
			return Color.FromArgb(r, g, b);
		}

		/// <summary>
		/// The colour as Word numbers it (WdColor): red in the low byte, then green, then blue.
		/// </summary>
		public static int ToHexInt(this Color color)
		{
			return color.R | (color.G << 8) | (color.B << 16);
		}
	}
}
