// Stand-in for Word's object model (Microsoft.Office.Interop.Word): styles and list numbering.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
    public class Style
    {
        internal readonly Document Doc;
        internal string Id;
        internal bool BuiltIn;
        internal int Outline;
        internal int OutlineLevel => Outline > 0 ? Outline : NameLocal.StartsWith("Heading ") && int.TryParse(NameLocal.Substring(8), out int n) ? n : 0;
        internal readonly ParaProps Para = new ParaProps();
        internal readonly CharProps CharFmt = new CharProps();
        private ListTemplate _list;
        internal Style(Document doc, string name, WdStyleType type, string id = null)
        {
            Doc = doc; NameLocal = name; Type = type; Id = id ?? new string(name.Where(char.IsLetterOrDigit).ToArray());
            Para.Style = this;
        }

        public string NameLocal { get; set; }
        public WdStyleType Type { get; }
        public Font Font { get => new Font(() => new[] { CharFmt }); set => Font.CopyFrom(value); }
        public ParagraphFormat ParagraphFormat { get => new ParagraphFormat(() => new[] { Para }); set => ParagraphFormat.CopyFrom(value); }
        private Borders _borders = new Borders();
        public Borders Borders { get => _borders; set => _borders.CopyFrom(value); }
        public ListTemplate ListTemplate => _list ?? (Type == WdStyleType.wdStyleTypeList ? _list = new ListTemplate(true) : null);
        public void LinkToListTemplate(ListTemplate ListTemplate, object ListLevelNumber = null) { _list = ListTemplate; Para.ListLevel = Opt.Int(ListLevelNumber, Para.ListLevel); }

        /// <summary>As in Word, paragraphs on the deleted style go to Normal and characters on it to the default paragraph font.</summary>
        public void Delete()
        {
            Doc.StyleList.Remove(this);
            foreach (var c in Doc.Stories.SelectMany(x => x.Chars))
            {
                if (c.Para?.Style == this) c.Para.Style = Doc.StyleOrNull("Normal");
                if (c.Font.Style == this) c.Font.Style = null;
            }
        }
    }

    public class Styles : WordCollection<Style>
    {
        private readonly Document _doc;
        internal Styles(Document doc) : base(() => doc.StyleList.ToList()) { _doc = doc; }

        public Style Add(string Name, ref object Type) => Add(Name, Type);
        public Style Add(string Name, object Type = null)
        {
            if (_doc.StyleOrNull(Name) != null) throw new COMException("That style name already exists.");
            var s = new Style(_doc, Name, (WdStyleType)Opt.Int(Type, (int)WdStyleType.wdStyleTypeParagraph));
            _doc.StyleList.Add(s);
            return s;
        }

        /// <summary>
        /// Only these built-in styles exist in the stub, so Resolve throws for any other
        /// WdBuiltinStyle, such as a title style, that Word finds in every document.
        /// </summary>
        internal static readonly Dictionary<WdBuiltinStyle, string> BuiltinNames = new Dictionary<WdBuiltinStyle, string>
        {
            { WdBuiltinStyle.wdStyleNormal, "Normal" }, { WdBuiltinStyle.wdStyleHeading1, "Heading 1" }, { WdBuiltinStyle.wdStyleHeading2, "Heading 2" },
            { WdBuiltinStyle.wdStyleHeading3, "Heading 3" }, { WdBuiltinStyle.wdStyleHeading4, "Heading 4" }, { WdBuiltinStyle.wdStyleHeading5, "Heading 5" },
            { WdBuiltinStyle.wdStyleHeading6, "Heading 6" }, { WdBuiltinStyle.wdStyleTOC1, "TOC 1" }, { WdBuiltinStyle.wdStyleTOC2, "TOC 2" },
            { WdBuiltinStyle.wdStyleTOC3, "TOC 3" }, { WdBuiltinStyle.wdStyleTOC4, "TOC 4" }, { WdBuiltinStyle.wdStyleTOC5, "TOC 5" },
            { WdBuiltinStyle.wdStyleHeader, "Header" }, { WdBuiltinStyle.wdStyleFooter, "Footer" }, { WdBuiltinStyle.wdStyleCaption, "Caption" },
            { WdBuiltinStyle.wdStyleBlockQuotation, "Block Text" }, { WdBuiltinStyle.wdStyleHyperlink, "Hyperlink" }
        };

        internal static void AddBuiltins(Document doc)
        {
            foreach (var n in BuiltinNames.Values)
                doc.StyleList.Add(new Style(doc, n, n == "Hyperlink" ? WdStyleType.wdStyleTypeCharacter : WdStyleType.wdStyleTypeParagraph) { BuiltIn = true });
            doc.StyleList.Add(new Style(doc, "Default Paragraph Font", WdStyleType.wdStyleTypeCharacter) { BuiltIn = true });
            doc.StyleList.Add(new Style(doc, "Table Normal", WdStyleType.wdStyleTypeTable) { BuiltIn = true });
            doc.StyleList.Add(new Style(doc, "No List", WdStyleType.wdStyleTypeList) { BuiltIn = true });
        }

        /// <summary>The style meant by a Style, a name or a WdBuiltinStyle; Word fails the same way on an unknown one.</summary>
        internal Style Resolve(object value)
        {
            Style found = null;
            if (value is Style st) found = _doc.StyleList.Contains(st) ? st : _doc.StyleOrNull(st.NameLocal);
            else if (value is string name) found = _doc.StyleOrNull(name);
            else if (value is WdBuiltinStyle || value is int) { BuiltinNames.TryGetValue((WdBuiltinStyle)Convert.ToInt32(value), out var n); found = n == null ? null : _doc.StyleOrNull(n) ?? _doc.StyleList.FirstOrDefault(x => x.BuiltIn && x.NameLocal.StartsWith(n + ",")); }
            return found ?? throw new COMException("The requested member of the collection does not exist.");
        }
    }

    public class ListTemplate
    {
        internal readonly List<ListLevel> Levels;
        internal ListTemplate(bool outline)
        {
            OutlineNumbered = outline;
            Levels = Enumerable.Range(1, 9).Select(i => new ListLevel(i)).ToList();
        }
        public ListLevels ListLevels => new ListLevels(this);
        public bool OutlineNumbered { get; set; }
    }

    public class ListLevels : WordCollection<ListLevel>
    {
        internal ListLevels(ListTemplate t) : base(() => t.Levels) { }
        public ListLevel this[int Index] => At(Index);
    }

    public class ListLevel
    {
        internal ListLevel(int i) { Index = i; NumberFormat = "%" + i + "."; }
        public int Index { get; }
        public string NumberFormat { get; set; }
        public WdListNumberStyle NumberStyle { get; set; }
        public WdListLevelAlignment Alignment { get; set; }
        public string LinkedStyle { get; set; } = "";
        public float NumberPosition { get; set; }
        public float TextPosition { get; set; }
        public int StartAt { get; set; } = 1;
        public WdTrailingCharacter TrailingCharacter { get; set; }
    }

    /// <summary>
    /// Empty here, while Word's List object has members such as its Range and its paragraphs.
    /// </summary>
    public class List { }

    public class ListFormat
    {
        private readonly Range _r;
        internal ListFormat(Range r) { _r = r; }
        private ParaProps First => _r.ParasIn().First();
        private IEnumerable<ParaProps> All => _r.ParasIn().ToList();

        public ListTemplate ListTemplate => First.List ?? First.Style?.ListTemplate;
        public List List => ListTemplate == null ? null : new List();
        public WdListType ListType => ListTemplate == null ? WdListType.wdListNoNumbering : ListTemplate.OutlineNumbered ? WdListType.wdListOutlineNumbering : WdListType.wdListSimpleNumbering;
        public int ListLevelNumber { get => First.ListLevel; set { foreach (var p in All) p.ListLevel = value; } }
        /// <summary>
        /// NumberType is ignored and all numbering is removed, whereas Word removes only the kind
        /// of numbers that NumberType names.
        /// </summary>
        public void RemoveNumbers(object NumberType = null) { foreach (var p in All) p.List = null; }
        public void ApplyOutlineNumberDefault(object DefaultListBehavior = null) { var t = new ListTemplate(true); foreach (var p in All) p.List = t; }
        public void ApplyListTemplate(ListTemplate ListTemplate, ref object ContinuePreviousList, ref object ApplyTo) => ApplyListTemplate(ListTemplate, ContinuePreviousList, ApplyTo);
        /// <summary>
        /// ContinuePreviousList, ApplyTo and DefaultListBehavior are ignored and the template is
        /// set on every paragraph the range touches, while Word uses them to decide whether
        /// numbering continues and what the template is applied to.
        /// </summary>
        public void ApplyListTemplate(ListTemplate ListTemplate, object ContinuePreviousList = null, object ApplyTo = null, object DefaultListBehavior = null)
        {
            foreach (var p in All) p.List = ListTemplate;
        }

        /// <summary>The number Word would show: this paragraph's count among the earlier ones of its list, at its level.</summary>
        public string ListString
        {
            get
            {
                var t = ListTemplate;
                if (t == null) return "";
                var s = _r.Story;
                int mark = s.Paras(_r._start, _r._end)[0][1] - 1;
                var counts = new int[10];
                foreach (var p in s.Paras(0, mark + 1))
                {
                    var pp = s.Chars[p[1] - 1].Para;
                    if ((pp.List ?? pp.Style?.ListTemplate) != t) continue;
                    int lv = Math.Max(1, Math.Min(9, pp.ListLevel));
                    counts[lv] = counts[lv] == 0 ? t.Levels[lv - 1].StartAt : counts[lv] + 1;
                    for (int i = lv + 1; i < 10; i++) counts[i] = 0;
                }
                int level = Math.Max(1, Math.Min(9, First.ListLevel));
                string f = t.Levels[level - 1].NumberFormat ?? "";
                for (int i = 1; i <= level; i++) f = f.Replace("%" + i, Format(Math.Max(counts[i], 1), t.Levels[i - 1].NumberStyle));
                return f;
            }
        }

        private static string Format(int n, WdListNumberStyle style)
        {
            switch (style)
            {
                case WdListNumberStyle.wdListNumberStyleNone: return "";
                // Letters wrap to a single letter after 26, so 27 gives "A" here, where Word shows
                // "AA".
                case WdListNumberStyle.wdListNumberStyleUppercaseLetter: return ((char)('A' + (n - 1) % 26)).ToString();
                case WdListNumberStyle.wdListNumberStyleLowercaseLetter: return ((char)('a' + (n - 1) % 26)).ToString();
                case WdListNumberStyle.wdListNumberStyleUppercaseRoman: return Roman(n);
                case WdListNumberStyle.wdListNumberStyleLowercaseRoman: return Roman(n).ToLowerInvariant();
                default: return n.ToString();
            }
        }

        private static string Roman(int n)
        {
            var map = new[] { (1000, "M"), (900, "CM"), (500, "D"), (400, "CD"), (100, "C"), (90, "XC"), (50, "L"), (40, "XL"), (10, "X"), (9, "IX"), (5, "V"), (4, "IV"), (1, "I") };
            var sb = new System.Text.StringBuilder();
            foreach (var (v, s) in map) while (n >= v) { sb.Append(s); n -= v; }
            return sb.ToString();
        }
    }
}
