/*
 * Writes a font set out as a CSS stylesheet. Save builds the text in one StringBuilder: a header
 * comment, the contents of the shared positional.css file, then one rule per qualifying style. It
 * writes the result to the path GetCssPath picks. Append decides whether a style yields a rule,
 * GetCssAttributes builds its declarations, and the border helpers add border properties.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using TorlaRio.Core.Helpers;
using TorlaRio.Core.Store;
using TorlaRio.FSPro.Domain;
using TorlaRio.FSPro.Store;

namespace TorlaRio.FSPro.Converters
{
	public static class StyleToCss
	{
		/// <summary>
		/// The three paths are resolved once, when the class is first used, and stay fixed for the
		/// rest of the process.
		/// </summary>
		static readonly string StylesetPath = StoreRegistry.ProgFilesFol(@"Data\CSS", "Couldnt find CSS folder: ");
		static readonly string CustomStylesetPath = StoreRegistry.FolderOf(StoreLocation.Local, "CSS");
		static readonly string Positional = StoreRegistry.ProgFilesFile(@"Data\CSS\positional.css", "Positional css file");

		public static string GetCssPath(string fontsetName)
		{
			return GetCssPath(StoreHelper.Read<FontSet>(fontsetName));
		}

		public static string GetCssPath(FontSet item)
		{
			// Built-in sets go to the program's Data\CSS folder and others to the local CSS
			// folder, and a null FileName gives default.css; e.g. a custom set with FileName
			// Report maps to Report.css in the local folder.
			var folder = item.IsBuiltin ? StylesetPath : CustomStylesetPath;
			var file = (item.FileName ?? "default") + ".css";
			return Path.Combine(folder, file);
		}

		public static void Save(FontSet item)
		{
			var sb = new StringBuilder();

			sb.AppendFormat(@"/*
   Name: {0}
   Created By: {1}
   Created On: {2}
*/", item.FileName ?? "default", "FS Pro 6", System.DateTime.Now.ToLongDateString()).AppendLine().AppendLine();

			var positional = File.ReadAllText(Positional);
			sb.AppendLine(positional);

			foreach (FontSet.StyleBase style in item.Styles) Append(style, sb);
			foreach (FontSet.StyleBase style in item.CustomStyles) Append(style, sb);

			var path = GetCssPath(item);
			IOHelper.Write(path, sb.ToString());
		}
		
		static void Append(FontSet.StyleBase style, StringBuilder sb)
		{
			// A style yields a rule only if it is built in, has a CSS class name from StyleNames
			// and is a CharacterStyle; each rule is followed by a blank line.
			if (!style.IsBuiltin) return;

			var name = StyleNames.GetCssClassFor(style.Name);
			if (name == null) return;

			if (!(style is FontSet.CharacterStyle)) return;

			string atts = GetCssAttributes(style as FontSet.CharacterStyle);
			sb.AppendLine(name + " { " + atts + "; }").AppendLine();
		}

		static string GetCssAttributes(FontSet.CharacterStyle s)
		{
			var atts = new List<string>();
			// The font shorthand puts italic, then bold, then size and name, e.g. a bold 12-point
			// Arial gives font: bold 12pt 'Arial'.
			atts.Add(string.Format(
				"font: {2}{3}{0}pt '{1}'",
				s.Font.Size,
				s.Font.Name,
				s.Font.Italic.When("italic "),
				s.Font.Bold.When("bold ")
				));
			s.Font.Underline.When("text-decoration: underline", atts);
			atts.Add("color: " + s.ColorRGB);
			var ps = s as FontSet.Style;
			// Borders are added only when the style is also a FontSet.Style.
			if (ps != null) AddBorders(ps, atts);
			return string.Join("; ", atts.ToArray());
		}

		static string When(this bool when, string what) { return when ? what : string.Empty; }
		static void When(this bool when, string what, List<string> list) { if (when) list.Add(what); }

		static void AddBorders(FontSet.Style s, List<string> list)
		{
			if (!HasBorders(s)) return;

			// Same IsSet on all sides, together with HasBorders, means all four sides are set, so
			// the single border shorthand, taken from the top, is used only then.
			if (BordersSame(s)) AddBorderIfSet(s.TopBorder, "border", list);
			else
			{
				AddBorderIfSet(s.TopBorder, "border-top", list);
				AddBorderIfSet(s.BottomBorder, "border-bottom", list);
				AddBorderIfSet(s.LeftBorder, "border-left", list);
				AddBorderIfSet(s.RightBorder, "border-right", list);
			}
		}

		static void AddBorderIfSet(FontSet.BorderInfo b, string name, List<string> atts)
		{
			if (!b.IsSet) return;
			// Width is written in px, followed by ColorRGB and the CSS style word, e.g. a width of
			// 2 with Dotted gives border-left: 2px, the color, then dotted.
			atts.Add(string.Format("{0}: {1}px {2} {3}", name, b.Width, b.ColorRGB, b.Style.ToCss()));
		}

		static bool HasBorders(FontSet.Style s)
		{
			return s.TopBorder.IsSet || s.BottomBorder.IsSet || s.LeftBorder.IsSet || s.RightBorder.IsSet;
		}
		static bool BordersSame(FontSet.Style s)
		{
			return
				Same(s.TopBorder.IsSet, s.BottomBorder.IsSet, s.LeftBorder.IsSet, s.RightBorder.IsSet)
				&& Same(s.TopBorder.Style, s.BottomBorder.Style, s.LeftBorder.Style, s.RightBorder.Style)
				&& Same(s.TopBorder.Width, s.BottomBorder.Width, s.LeftBorder.Width, s.RightBorder.Width)
				&& Same(s.TopBorder.ColorRGB, s.BottomBorder.ColorRGB, s.LeftBorder.ColorRGB, s.RightBorder.ColorRGB);
		}
		static bool Same<T>(T a, T b, T c, T d) where T : System.IComparable
		{
			// Checks a=b, c=d and c=b, which by transitivity makes all four equal.
			return a.CompareTo(b) == 0 && c.CompareTo(d) == 0 && c.CompareTo(b) == 0;
		}
	}
}
