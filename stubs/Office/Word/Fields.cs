// Stand-in for Word's object model (Microsoft.Office.Interop.Word): fields, hyperlinks, tables of contents and inline shapes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Word
{
    public class Field
    {
        internal readonly Range Result0;
        private readonly Story _code;
        internal Field(Range result, WdFieldType type, string code)
        {
            Result0 = result; Type = type;
            _code = new Story(result.Story.Doc);
            new Range(_code, 0, 0).InsertBefore(code);
        }
        public Range Result => Result0.Duplicate;
        public Range Code => new Range(_code, 0, _code.Length - 1);
        public WdFieldType Type { get; }

        public bool Update()
        {
            var doc = Result0.Story.Doc;
            string code = Code.Text.Trim(), arg = Regex.Match(code, "^\\S+\\s+\"?([^\"\\\\]*)\"?").Groups[1].Value.Trim();
            string word = code.Split(' ')[0].ToUpperInvariant(), value = null;
            // Only these field codes are evaluated; for any other code the result is left
            // unchanged, unlike Word, which updates every field type.
            switch (word)
            {
                case "DOCPROPERTY": value = doc.PropertyText(arg); break;
                case "TITLE": value = doc.PropertyText("Title"); break;
                case "SUBJECT": value = doc.PropertyText("Subject"); break;
                case "AUTHOR": value = doc.PropertyText("Author"); break;
                case "KEYWORDS": value = doc.PropertyText("Keywords"); break;
                case "COMMENTS": value = doc.PropertyText("Comments"); break;
                case "PAGE": value = doc.PageOf(Result0.Story, Result0.Start).ToString(); break;
                case "STYLEREF":
                    var s = Result0.Story;
                    // As in Word, a style is named by its name or by one of its aliases ("Heading 4,Map Title").
                    Func<int[], bool> named = p => s.Chars[p[1] - 1].Para.Style?.NameLocal.Split(',').Contains(arg, StringComparer.OrdinalIgnoreCase) == true;
                    var para = s.Paras(0, Result0.Start).LastOrDefault(named) ?? s.Paras(0, s.Length).FirstOrDefault(named);
                    value = para == null ? "Error! No text of specified style in document." : s.Read(para[0], para[1] - 1);
                    break;
            }
            // Rewriting the result removes the text the field stands on; the field itself stays.
            if (value != null && Result0.Story.Fields.Contains(this)) { Result0.Text = value; if (!Result0.Story.Fields.Contains(this)) Result0.Story.Fields.Add(this); }
            // Always true in this stub, whereas Word's Field.Update returns False when the update
            // fails.
            return true;
        }

        public void Delete() { Result0.Story.Fields.Remove(this); Result0.Story.Delete(Result0.Start, Result0.End); }

        internal static readonly Dictionary<WdFieldType, string> Words = new Dictionary<WdFieldType, string>
        {
            { WdFieldType.wdFieldTitle, "TITLE" }, { WdFieldType.wdFieldSubject, "SUBJECT" }, { WdFieldType.wdFieldAuthor, "AUTHOR" }, { WdFieldType.wdFieldKeyWord, "KEYWORDS" },
            { WdFieldType.wdFieldComments, "COMMENTS" }, { WdFieldType.wdFieldPage, "PAGE" }, { WdFieldType.wdFieldStyleRef, "STYLEREF" }, { WdFieldType.wdFieldDocProperty, "DOCPROPERTY" }
        };

        internal static WdFieldType TypeOf(string code)
        {
            string w = (code ?? "").Trim().Split(' ')[0].ToUpperInvariant();
            return Words.FirstOrDefault(kv => kv.Value == w).Key;
        }
    }

    public class Fields : WordCollection<Field>
    {
        private readonly Range _r;
        internal Fields(Range r) : base(() => r.Story.Fields.Where(f => f.Result0.Start >= r._start && f.Result0.Start <= r._end && (f.Result0.Start < r._end || r._start == r._end || f.Result0.End == f.Result0.Start))
            .OrderBy(f => f.Result0.Start).ToList()) { _r = r; }
        public Field this[int Index] => At(Index);
        /// <summary>
        /// Always 0 in this stub, whereas Word returns the index of the first field that failed to
        /// update.
        /// </summary>
        public int Update() { foreach (var f in Items.ToList()) f.Update(); return 0; }

        public Field Add(Range Range, ref object Type, object Text = null, object PreserveFormatting = null) => Add(Range, Type, Text, PreserveFormatting);
        public Field Add(Range Range, object Type = null, object Text = null, object PreserveFormatting = null)
        {
            string text = Opt.Given(Text) ? Convert.ToString(Text) : "";
            var type = Opt.Given(Type) && Convert.ToInt32(Type) != -1 ? (WdFieldType)Convert.ToInt32(Type) : Field.TypeOf(text);
            string code = Field.Words.TryGetValue(type, out var w) && !text.TrimStart().StartsWith(w, StringComparison.OrdinalIgnoreCase) ? w + " " + text.Trim() : text;
            var at = Range.Duplicate;
            at.Text = "";
            var f = new Field(new Range(at.Story, at._start, at._start), type, " " + code + " ");
            at.Story.Fields.Add(f);
            f.Update();
            // As in Word, the range the field replaces is the field's afterwards.
            Range._start = f.Result0._start;
            Range._end = f.Result0._end;
            return f;
        }
    }

    /// <summary>
    /// The members are internal in this stub, whereas Word's Hyperlink exposes Address, SubAddress,
    /// TextToDisplay and Range publicly.
    /// </summary>
    public class Hyperlink
    {
        internal string Address, SubAddress, TextToDisplay;
        internal Range Range;
    }

    public class Hyperlinks
    {
        private readonly Range _r;
        internal Hyperlinks(Range r) { _r = r; }

        public Hyperlink Add(object Anchor, ref object Address, ref object SubAddress, ref object ScreenTip, ref object TextToDisplay, ref object Target) => Add(Anchor, Address, SubAddress, ScreenTip, TextToDisplay, Target);
        /// <summary>
        /// ScreenTip and Target are ignored in this stub; in Word they set the link's tooltip and
        /// target frame.
        /// </summary>
        public Hyperlink Add(object Anchor, object Address = null, object SubAddress = null, object ScreenTip = null, object TextToDisplay = null, object Target = null)
        {
            var at = (Anchor as Range ?? _r).Duplicate;
            string text = Opt.Given(TextToDisplay) ? Convert.ToString(TextToDisplay) : at._start == at._end ? Convert.ToString(Address) : null;
            if (text != null) at.Text = text;
            var st = at.Story.Doc.StyleOrNull("Hyperlink");
            if (st != null) at.CharSet(f => f.Style = st);
            var h = new Hyperlink { Address = Opt.Given(Address) ? Convert.ToString(Address) : "", SubAddress = SubAddress is Bookmark b ? b.Name : Opt.Given(SubAddress) ? Convert.ToString(SubAddress) : "", TextToDisplay = at.Text, Range = at };
            at.Story.Links.Add(h);
            return h;
        }
    }

    public class TableOfContents
    {
        internal readonly Range Anchor;
        internal TableOfContents(Range anchor) { Anchor = anchor; }
        public Range Range => Anchor.Duplicate;
        internal int UpperHeadingLevel { get; set; } = 1;
        public int LowerHeadingLevel { get; set; } = 3;

        /// <summary>Rewrites the entries: one "TOC n" paragraph per heading of a level in range, with its page.</summary>
        public void Update()
        {
            var s = Anchor.Story;
            var doc = s.Doc;
            var entries = new List<KeyValuePair<int, string>>();
            var starts = doc.PageStarts();
            foreach (var p in s.Paras(0, s.Length))
            {
                if (p[0] >= Anchor.Start && p[1] <= Anchor.End) continue;
                int level = s.Chars[p[1] - 1].Para.Style?.OutlineLevel ?? 0;
                if (level >= UpperHeadingLevel && level <= LowerHeadingLevel && s.Chars[p[1] - 1].Cell == null)
                    entries.Add(new KeyValuePair<int, string>(level, s.Read(p[0], p[1] - 1) + "\t" + doc.PageOf(s, p[0], starts)));
            }
            if (entries.Count == 0) entries.Add(new KeyValuePair<int, string>(0, "No table of contents entries found."));
            // Entries are written as plain text, each being the heading, a tab and the page
            // number, with no hyperlinks and no page-number fields, unlike the entries Word
            // builds.
            Anchor.Text = string.Join("\r", entries.Select(e => e.Value)) + "\r";
            if (!s.Tocs.Contains(this)) s.Tocs.Add(this);
            var paras = s.Paras(Anchor.Start, Anchor.End);
            for (int i = 0; i < paras.Count && i < entries.Count; i++)
                s.Chars[paras[i][1] - 1].Para.Style = doc.StyleOrNull("TOC " + Math.Max(1, entries[i].Key)) ?? s.Chars[paras[i][1] - 1].Para.Style;
        }
    }

    public class TablesOfContents : WordCollection<TableOfContents>
    {
        internal TablesOfContents(Story s) : base(() => s.Tocs.OrderBy(t => t.Anchor.Start).ToList()) { }
        public TableOfContents this[int Index] => At(Index);

        public TableOfContents Add(Range Range, ref object UseHeadingStyles, ref object UpperHeadingLevel, ref object LowerHeadingLevel, ref object UseFields, ref object TableID,
            ref object RightAlignPageNumbers, ref object IncludePageNumbers, ref object AddedStyles, ref object UseHyperlinks, ref object HidePageNumbersInWeb, ref object UseOutlineLevels)
            => Add(Range, UseHeadingStyles, UpperHeadingLevel, LowerHeadingLevel);

        /// <summary>
        /// Only the heading levels are used; UseHeadingStyles, UseFields, AddedStyles,
        /// UseHyperlinks, IncludePageNumbers and the other switches are ignored, unlike Word.
        /// </summary>
        public TableOfContents Add(Range Range, object UseHeadingStyles = null, object UpperHeadingLevel = null, object LowerHeadingLevel = null, object UseFields = null, object TableID = null,
            object RightAlignPageNumbers = null, object IncludePageNumbers = null, object AddedStyles = null, object UseHyperlinks = null, object HidePageNumbersInWeb = null, object UseOutlineLevels = null)
        {
            var at = Range.Duplicate;
            at.Text = "";
            var toc = new TableOfContents(new Range(at.Story, at._start, at._start)) { UpperHeadingLevel = Opt.Int(UpperHeadingLevel, 1), LowerHeadingLevel = Opt.Int(LowerHeadingLevel, 9) };
            at.Story.Tocs.Add(toc);
            toc.Update();
            return toc;
        }
    }

    public class InlineShape
    {
        internal readonly Range Anchor;
        internal InlineShape(Range anchor) { Anchor = anchor; }
        public Range Range => Anchor.Duplicate;
        public float Width { get; set; } = 100f;
        /// <summary>
        /// Internal in this stub, whereas Word's InlineShape.Height is public and writable.
        /// </summary>
        internal float Height { get; set; } = 100f;
        /// <summary>
        /// The scale values are only stored; in Word, setting them resizes the shape.
        /// </summary>
        public float ScaleWidth { get; set; } = 100f;
        public float ScaleHeight { get; set; } = 100f;
        public Microsoft.Office.Core.MsoTriState LockAspectRatio { get; set; }
        internal byte[] Image;
    }

    public class InlineShapes : WordCollection<InlineShape>
    {
        private readonly Range _r;
        internal InlineShapes(Range r) : base(() => r.Story.Shapes.Where(x => x.Anchor.Start >= r._start && x.Anchor.End <= Math.Max(r._end, r._start + 1)).OrderBy(x => x.Anchor.Start).ToList()) { _r = r; }
        public InlineShape this[int Index] => At(Index);

        public InlineShape AddPicture(string FileName, object LinkToFile = null, object SaveWithDocument = null, object Range = null)
        {
            var x = Add(Range as Range);
            // When the file is missing, this stub still adds a shape, with no image; Word raises
            // an error instead.
            if (File.Exists(FileName)) x.Image = File.ReadAllBytes(FileName);
            return x;
        }

        /// <summary>
        /// EmbedCode, PosterFrameImage and Url are ignored, so no video is embedded in this stub.
        /// </summary>
        public InlineShape AddWebVideo(string EmbedCode, ref object VideoWidth, ref object VideoHeight, ref object PosterFrameImage, object Url = null, object Range = null)
        {
            var x = Add(Range as Range);
            if (Opt.Given(VideoWidth)) x.Width = Convert.ToSingle(VideoWidth);
            if (Opt.Given(VideoHeight)) x.Height = Convert.ToSingle(VideoHeight);
            return x;
        }

        private InlineShape Add(Range at)
        {
            at = (at ?? _r).Duplicate;
            at.Text = "/";
            var x = new InlineShape(at);
            at.Story.Shapes.Add(x);
            return x;
        }
    }

    public class Shape { }
    /// <summary>
    /// Shapes and Frames are always empty in this stub, unlike Word, where they list the document's
    /// floating shapes and frames.
    /// </summary>
    public class Shapes : WordCollection<Shape> { internal Shapes() : base(() => new List<Shape>()) { } }
    public class Frames : WordCollection<Shape> { internal Frames() : base(() => new List<Shape>()) { } }
    public class StoryRanges : WordCollection<Range> { internal StoryRanges(Func<IList<Range>> items) : base(items) { } }
}
