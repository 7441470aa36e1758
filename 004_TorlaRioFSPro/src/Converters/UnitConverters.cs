/*
 * Rounds line widths down to a fixed descending set and maps border styles to CSS keywords.
 */
using System.Collections.Generic;
using System.Linq;
using TorlaRio.FSPro.Store;

namespace TorlaRio.FSPro.Converters
{
	public static class UnitConverters
	{
		private static List<float> WordLineWidths = new List<float>()
		{
			6.0f, 4.5f, 3.0f, 2.25f, 1.5f, 1.0f, 0.75f, 0.5f, 0.25f, 0.0f
		};

		public static float RoundToNearestLineWidth(float val)
		{
			// Picks the first listed width not above val, so 2.0 gives 1.5 and 7 gives 6.0; a
			// negative value matches nothing and First throws.
			return WordLineWidths.First(x => val >= x);
		}

		public static float[] LineWidths()
		{
			return WordLineWidths.ToArray();
		}

		public static string ToCss(this FontSet.BorderStyle border)
		{
			switch (border)
			{
				case FontSet.BorderStyle.Solid: return "solid";
				case FontSet.BorderStyle.Dashed: return "dashed";
				case FontSet.BorderStyle.Dotted: return "dotted";
			}
			// Any other style falls back to solid.
			return "solid";
		}
	}
}
