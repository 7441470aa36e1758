/*
 * Builds lookup tables from the styles in an Open XML word-processing style part. It gives a set
 * of style ids that match a set of names, a map from style id to display name or its reverse, and
 * an index from style id to Style element. The display name is the style name alone, or the
 * capitalized name, the current culture's list separator and the aliases when aliases are present.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using TorlaRio.Core.Helpers;

namespace TorlaRio.FSPro
{
	public static class PureOpenXmlHelper
	{
		public static HashSet<string> CreateIdSet(StyleDefinitionsPart stylePart, HashSet<string> aliases)
		{
			var styles = stylePart.Styles.Elements<Style>();
			var ids = new HashSet<string>();
			foreach (var style in styles)
			{
				// A style matches when its name, or its whole aliases value, is in the given set;
				// only the style id is collected, so duplicates collapse.
				if (  aliases.Contains(style.StyleName.Val)
				  || (style.Aliases != null && style.Aliases.Val != null && style.Aliases.Val.HasValue
					  && aliases.Contains(style.Aliases.Val)))
				{
					ids.Add(style.StyleId);
				}
			}
			return ids;
		}

		public static Dictionary<string, string> CreateStyleMap(StyleDefinitionsPart stylePart)
		{
			var styles = stylePart.Styles.Elements<Style>();
			return CreateStyleMap(styles, false);
		}
		
		public static Dictionary<string, string> CreateInvertedStyleMap(Styles styles)
		{
			var style = styles.Elements<Style>();
			return CreateStyleMap(style, true);
		}
		
		private static Dictionary<string, string> CreateStyleMap(IEnumerable<Style> styles, bool inverted)
		{
			var mapping = new Dictionary<string, string>();
			foreach (var style in styles)
			{
				string name = string.Empty;

				// With aliases, for example the name "heading 1", aliases "H1" and the list
				// separator ",", the name becomes the capitalized form of "heading 1" followed by
				// ",H1".
				if(style.Aliases != null && style.Aliases.Val != null && style.Aliases.Val.HasValue) 
				{
					name = string.Format("{0}{1}{2}", StringHelper.Capitalize(style.StyleName.Val.Value), 
						CultureInfo.CurrentCulture.TextInfo.ListSeparator, style.Aliases.Val.Value);
				}
				else
				{
					name = style.StyleName.Val.Value;
				}

				// When not inverted, the map is StyleId to name, for example "Heading1" to
				// "heading 1"; when inverted, it is name to StyleId.
				string key = inverted ? name : style.StyleId.Value;
				if(mapping.ContainsKey(key))
					LogHelper.Error("Key already exists: " + key);
				// A duplicate key is logged first, but Dictionary.Add then throws
				// ArgumentException for that key.
				mapping.Add(inverted ? name : style.StyleId.Value, inverted ? style.StyleId.Value : name);
			}
			return mapping;
		}

		public static Dictionary<string, Style> CreateStyleIndex(StyleDefinitionsPart stylePart)
		{
			var styleCatalog = new Dictionary<string, Style>();
			var styles = stylePart.Styles.Elements<Style>();
			foreach (var style in styles)
			{
				// Dictionary.Add throws if two styles share a StyleId.
				styleCatalog.Add(style.StyleId.Value, style);
			}
			return styleCatalog;
		}
	}
}
