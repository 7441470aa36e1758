// Stand-in for Word's object model (Microsoft.Office.Interop.Word): paragraphs and the units of a range, with their formatting.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Word
{
    public class Paragraph
    {
        private readonly Range _mark;
        internal Paragraph(Story s, int markIndex) { _mark = new Range(s, markIndex, markIndex + 1); }

        private Story S => _mark.Story;
        private int Mark => S.MarkAtOrAfter(Math.Min(_mark._start, S.Length - 1));
        internal ParaProps Props => S.Chars[Mark].Para;
        public Range Range { get { int m = Mark; return new Range(S, S.ParaStart(m), m + 1); } }
        public Paragraph Next(object Count = null) => Step(Opt.Int(Count, 1));
        public Paragraph Previous(object Count = null) => Step(-Opt.Int(Count, 1));

        private Paragraph Step(int n)
        {
            var all = S.Paras(0, S.Length);
            int i = all.FindIndex(p => p[1] == Mark + 1) + n;
            return i < 0 || i >= all.Count ? null : new Paragraph(S, all[i][1] - 1);
        }

        public dynamic get_Style() => Props.Style;
        public void set_Style(Style Style) => Range.ApplyStyle(Style);
        public WdParagraphAlignment Alignment { get => Props.Alignment; set => Props.Alignment = value; }
        public float LeftIndent { get => Props.LeftIndent; set => Props.LeftIndent = value; }
        public int PageBreakBefore { get => Props.PageBreakBefore; set => Props.PageBreakBefore = value; }
        public ParagraphFormat Format => new ParagraphFormat(() => new[] { Props });
        public void Reset() { var p = Props; var st = p.Style; var fresh = st?.Para.Clone() ?? new ParaProps(); fresh.Style = st; S.Chars[Mark].Para = fresh; }
    }

    public class Paragraphs : WordCollection<Paragraph>
    {
        private readonly Range _r;
        internal Paragraphs(Range r) : base(() => r.Story.Paras(r._start, r._end).Select(p => new Paragraph(r.Story, p[1] - 1)).ToList()) { _r = r; }
        public override int Count => _r.Story.Paras(_r._start, _r._end).Count;
        internal override Paragraph At(int index) { var l = _r.Story.Paras(_r._start, _r._end); Check(index, l.Count); return new Paragraph(_r.Story, l[index - 1][1] - 1); }
        public Paragraph this[int Index] => At(Index);
        public Paragraph First => At(1);
        public Paragraph Last => At(Count);
        /// <summary>
        /// The getter reads only the first paragraph's alignment in this stub, whereas Word returns
        /// wdUndefined when the paragraphs in the collection differ.
        /// </summary>
        public WdParagraphAlignment Alignment { get => Items[0].Alignment; set { foreach (var p in Items) p.Alignment = value; } }

        public Paragraph Add(object Range = null)
        {
            var at = Range as Range;
            int p = at != null ? at._start : _r.Story.Length - 1;
            new Range(_r.Story, p, p).InsertBefore("\r");
            return new Paragraph(_r.Story, at != null ? p : _r.Story.Length - 1);
        }
    }

    /// <summary>Characters, Sentences and Words: the units of a range as ranges.</summary>
    public class RangeUnits : WordCollection<Range>
    {
        private readonly Range _r;
        private readonly WdUnits _u;
        internal RangeUnits(Range r, WdUnits u) : base(() => Spans(r, u).Select(s => new Range(r.Story, s[0], s[1])).ToList()) { _r = r; _u = u; }

        private static List<int[]> Spans(Range r, WdUnits u)
        {
            var list = new List<int[]>();
            int p = r._start;
            do
            {
                var span = r.UnitAt(u, p);
                if (span == null) break;
                list.Add(span);
                p = span[1];
            } while (p < r._end);
            return list;
        }

        public override int Count => Spans(_r, _u).Count;
        internal override Range At(int index) { var l = Spans(_r, _u); Check(index, l.Count); return new Range(_r.Story, l[index - 1][0], l[index - 1][1]); }
        public Range this[int Index] => At(Index);
        public Range Last => At(Count);
    }

    public class Characters : RangeUnits { internal Characters(Range r, WdUnits u) : base(r, u) { } }
    public class Sentences : RangeUnits { internal Sentences(Range r, WdUnits u) : base(r, u) { } }
    public class Words : RangeUnits { internal Words(Range r, WdUnits u) : base(r, u) { } }

    public class ParagraphFormat
    {
        private readonly Func<IEnumerable<ParaProps>> _targets;
        internal ParagraphFormat(Func<IEnumerable<ParaProps>> targets) { _targets = targets; }
        internal ParagraphFormat(Range r) : this(() => r.ParasIn()) { }
        /// <summary>
        /// Every getter below reads only the first targeted paragraph, so a range of mixed
        /// paragraphs reports that paragraph's value here, unlike Word, which returns wdUndefined
        /// for a mixed property.
        /// </summary>
        private ParaProps First => _targets().First();
        private void Set(Action<ParaProps> a) { foreach (var p in _targets().ToList()) a(p); }

        internal void CopyFrom(ParagraphFormat other) { var o = other.First; Set(p => Copy(o, p)); }
        internal static void Copy(ParaProps from, ParaProps to)
        {
            to.Alignment = from.Alignment; to.LeftIndent = from.LeftIndent; to.RightIndent = from.RightIndent; to.FirstLineIndent = from.FirstLineIndent;
            to.SpaceBefore = from.SpaceBefore; to.SpaceAfter = from.SpaceAfter; to.LineSpacing = from.LineSpacing; to.LineSpacingRule = from.LineSpacingRule; to.PageBreakBefore = from.PageBreakBefore;
        }

        public WdParagraphAlignment Alignment { get => First.Alignment; set => Set(p => p.Alignment = value); }
        public float LeftIndent { get => First.LeftIndent; set => Set(p => p.LeftIndent = value); }
        public float RightIndent { get => First.RightIndent; set => Set(p => p.RightIndent = value); }
        public float FirstLineIndent { get => First.FirstLineIndent; set => Set(p => p.FirstLineIndent = value); }
        public float SpaceBefore { get => First.SpaceBefore; set => Set(p => p.SpaceBefore = value); }
        public float SpaceAfter { get => First.SpaceAfter; set => Set(p => p.SpaceAfter = value); }
        public float LineSpacing { get => First.LineSpacing; set => Set(p => p.LineSpacing = value); }
        public WdLineSpacing LineSpacingRule { get => First.LineSpacingRule; set => Set(p => p.LineSpacingRule = value); }
        public int PageBreakBefore { get => First.PageBreakBefore; set => Set(p => p.PageBreakBefore = value); }
    }

    public class Font
    {
        private readonly Func<IEnumerable<CharProps>> _targets;
        private readonly Range _range;
        internal Font(Func<IEnumerable<CharProps>> targets) { _targets = targets; }
        internal Font(Range r) { _range = r; _targets = () => r.CharsIn().Select(c => c.Font); }
        /// <summary>
        /// Size, Name, Underline and Color read only the first targeted character in this stub,
        /// whereas Word reports a mixed range as wdUndefined (an empty string for Name); Bold,
        /// Italic and Hidden check for mixed values only when a range was given.
        /// </summary>
        private CharProps First => _targets().FirstOrDefault() ?? _range?.Story.Chars[Math.Min(_range._start, _range.Story.Length - 1)].Font ?? new CharProps();
        private void Set(Action<CharProps> a) { foreach (var f in _targets().ToList()) a(f); }
        private int Tri(Func<CharProps, int> f) => _range != null ? _range.TriGet(f) : f(First);

        internal void CopyFrom(Font other) { var o = other.First; Set(f => { f.Bold = o.Bold; f.Italic = o.Italic; f.Hidden = o.Hidden; f.Underline = o.Underline; f.Size = o.Size; f.Name = o.Name; f.Color = o.Color; }); }

        public int Bold { get => Tri(f => f.Bold); set => Set(f => f.Bold = Opt.Tri(value != 0)); }
        public int Italic { get => Tri(f => f.Italic); set => Set(f => f.Italic = Opt.Tri(value != 0)); }
        public int Hidden { get => Tri(f => f.Hidden); set => Set(f => f.Hidden = Opt.Tri(value != 0)); }
        public WdUnderline Underline { get => First.Underline; set => Set(f => f.Underline = value); }
        public float Size { get => First.Size; set => Set(f => f.Size = value); }
        public string Name { get => First.Name; set => Set(f => f.Name = value); }
        public WdColor Color { get => First.Color; set => Set(f => f.Color = value); }
    }

    public class Borders
    {
        private readonly Dictionary<WdBorderType, Border> _all = new Dictionary<WdBorderType, Border>();
        public Border this[WdBorderType Index] => _all.TryGetValue(Index, out var b) ? b : _all[Index] = new Border();
        internal IEnumerable<KeyValuePair<WdBorderType, Border>> All => _all;
        internal void CopyFrom(Borders other) { foreach (var kv in other._all) { var b = this[kv.Key]; b.LineStyle = kv.Value.LineStyle; b.LineWidth = kv.Value.LineWidth; b.Color = kv.Value.Color; } }
    }

    public class Border
    {
        public WdLineStyle LineStyle { get; set; }
        public WdLineWidth LineWidth { get; set; } = WdLineWidth.wdLineWidth050pt;
        public WdColor Color { get; set; } = WdColor.wdColorAutomatic;
    }

    public class Shading
    {
        public WdColor BackgroundPatternColor { get; set; } = WdColor.wdColorAutomatic;
    }

    public class TextRetrievalMode
    {
        public bool IncludeHiddenText { get; set; }
        public bool IncludeFieldCodes { get; set; }
    }
}
