// Stand-in for Word's object model (Microsoft.Office.Interop.Word): Range, a live span of a story that follows edits.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Microsoft.Office.Interop.Word
{
    internal static class Opt
    {
        public static bool Given(object o) => o != null && !(o is Missing);
        public static int Int(object o, int def) => Given(o) ? Convert.ToInt32(o) : def;
        public static bool Bool(object o, bool def) => Given(o) ? Convert.ToBoolean(o) : def;
        public static WdUnits Unit(object o, WdUnits def) => Given(o) ? (WdUnits)Convert.ToInt32(o) : def;
        public static int Tri(bool b) => b ? -1 : 0;
    }

    public class Range
    {
        internal readonly Story Story;
        internal int _start, _end;

        internal Range(Story story, int start, int end)
        {
            Story = story;
            _start = Math.Max(0, Math.Min(start, story.Length));
            _end = Math.Max(_start, Math.Min(end, story.Length));
            story.Track(this);
        }

        internal Story S => Story;
        public int Start { get => _start; set { _start = Math.Max(0, Math.Min(value, S.Length)); if (_end < _start) _end = _start; } }
        public int End { get => _end; set { _end = Math.Max(0, Math.Min(value, S.Length)); if (_start > _end) _start = _end; } }
        public void SetRange(int Start, int End) { _start = Math.Max(0, Math.Min(Start, S.Length)); _end = Math.Max(_start, Math.Min(End, S.Length)); }
        public Document Document => S.Doc;
        public Range Duplicate => new Range(S, _start, _end);
        public bool IsEqual(Range Range) => Range != null && Range.S == S && Range._start == _start && Range._end == _end;

        public string Text
        {
            get => S.Read(_start, _end);
            set
            {
                int p = S.Clamp(_start);
                S.Delete(_start, _end);
                int len = S.Length;
                S.Insert(p, value, this);
                _start = p;
                _end = p + S.Length - len;
            }
        }

        public void InsertBefore(string Text)
        {
            int p = S.Clamp(_start), len = S.Length;
            S.Insert(p, Text, this);
            _end += S.Length - len;
            _start = p;
        }

        public void InsertAfter(string Text)
        {
            int p = S.Clamp(_end), len = S.Length;
            S.Insert(p, Text, this);
            if (_start > p) _start = p;
            _end = p + S.Length - len;
        }

        public void InsertParagraphAfter() => InsertAfter("\r");
        public void InsertParagraphBefore() => InsertBefore("\r");
        public void InsertParagraph() => Text = "\r";
        public void InsertBreak(ref object Type) => InsertBreak(Type);
        /// <summary>
        /// Type is ignored and a page break is always inserted, whereas Word inserts the kind of
        /// break that Type names.
        /// </summary>
        public void InsertBreak(object Type = null) => Text = "\f";

        public int Delete(object Unit = null, object Count = null)
        {
            // Unit is ignored, so a collapsed range always loses Count characters and the result
            // is 1 whenever anything was removed; Word deletes by the given unit and returns the
            // number of units it deleted.
            int e = _start == _end ? _start + Math.Max(1, Opt.Int(Count, 1)) : _end;
            int len = S.Length;
            S.Delete(_start, Math.Min(e, S.Length));
            return len == S.Length ? 0 : 1;
        }

        public void Collapse(ref object Direction) => Collapse(Direction);
        public void Collapse(object Direction = null)
        {
            if (Opt.Int(Direction, 1) == (int)WdCollapseDirection.wdCollapseEnd) _start = _end; else _end = _start;
        }

        public void Select() => S.Doc?.Select(this);

        // ---- units ----
        internal int[] UnitAt(WdUnits u, int x)
        {
            if (x < 0 || x >= S.Length) return null;
            switch (u)
            {
                case WdUnits.wdCharacter: return new[] { x, x + 1 };
                case WdUnits.wdCell:
                    var c = S.CellAt(x);
                    return c == null ? null : S.CellSpan(c);
                case WdUnits.wdWord:
                    if (S.IsMark(x)) return new[] { x, x + 1 };
                    int a = x, b = x;
                    while (a > 0 && char.IsLetterOrDigit(S.Text[a - 1]) && char.IsLetterOrDigit(S.Text[x])) a--;
                    while (b < S.Length && char.IsLetterOrDigit(S.Text[b])) b++;
                    if (b == x) b++;
                    while (b < S.Length && S.Text[b] == ' ') b++;
                    return new[] { a, b };
                case WdUnits.wdSentence:
                    int ps = S.ParaStart(x), pe = S.MarkAtOrAfter(x) + 1, ss = ps;
                    for (int i = ps; i < pe - 1; i++)
                        if (".!?".IndexOf(S.Text[i]) >= 0 && S.Text[i + 1] == ' ')
                        {
                            int j = i + 1;
                            while (j < pe - 1 && S.Text[j] == ' ') j++;
                            if (x < j) return new[] { ss, j };
                            ss = j;
                        }
                    return new[] { ss, pe };
                default:
                    // Any other unit, such as wdLine or wdStory, is treated as a paragraph in this
                    // stub, unlike Word, which moves and measures by that unit.
                    return new[] { S.ParaStart(x), S.MarkAtOrAfter(x) + 1 };
            }
        }

        private int NextPos(WdUnits u, int x)
        {
            if (u == WdUnits.wdCell) { var c = S.CellAt(x)?.NextCell; return c == null ? -1 : S.CellSpan(c)[0]; }
            return UnitAt(u, x)?[1] ?? -1;
        }

        private int BackPos(WdUnits u, int x)
        {
            if (u == WdUnits.wdCell)
            {
                var c = S.CellAt(x);
                if (c == null) return -1;
                int s = S.CellSpan(c)[0];
                if (s < x) return s;
                c = c.PrevCell;
                return c == null ? -1 : S.CellSpan(c)[0];
            }
            return x <= 0 ? -1 : UnitAt(u, x - 1)[0];
        }

        private int Walk(WdUnits u, int count, ref int pos)
        {
            int moved = 0;
            for (; moved < Math.Abs(count); moved++)
            {
                int np = count > 0 ? NextPos(u, pos) : BackPos(u, pos);
                if (np < 0) break;
                pos = np;
            }
            return count > 0 ? moved : -moved;
        }

        public int Move(object Unit = null, object Count = null)
        {
            var u = Opt.Unit(Unit, WdUnits.wdCharacter);
            int count = Opt.Int(Count, 1), moved = 0;
            if (count == 0) return 0;
            if (_start != _end) { Collapse(count > 0 ? WdCollapseDirection.wdCollapseEnd : WdCollapseDirection.wdCollapseStart); moved = Math.Sign(count); count -= Math.Sign(count); }
            int pos = _start;
            moved += Walk(u, count, ref pos);
            _start = _end = pos;
            return moved;
        }

        public int MoveStart(object Unit = null, object Count = null)
        {
            int pos = _start, moved = Walk(Opt.Unit(Unit, WdUnits.wdCharacter), Opt.Int(Count, 1), ref pos);
            Start = pos;
            return moved;
        }

        public int MoveEnd(ref object Unit, ref object Count) => MoveEnd(Unit, Count);
        public int MoveEnd(object Unit = null, object Count = null)
        {
            int pos = _end, moved = Walk(Opt.Unit(Unit, WdUnits.wdCharacter), Opt.Int(Count, 1), ref pos);
            End = pos;
            return moved;
        }

        public Range Next(ref object Unit, ref object Count) => Next(Unit, Count);
        public Range Next(object Unit = null, object Count = null)
        {
            var u = Opt.Unit(Unit, WdUnits.wdCharacter);
            int pos = _start == _end ? _start : _end - 1;
            for (int i = Opt.Int(Count, 1); i > 0 && pos >= 0; i--) pos = NextPos(u, pos);
            var span = UnitAt(u, pos);
            return span == null ? null : new Range(S, span[0], span[1]);
        }

        public Range Previous(object Unit = null, object Count = null)
        {
            var u = Opt.Unit(Unit, WdUnits.wdCharacter);
            int pos = UnitAt(u, Math.Min(_start, S.Length - 1))?[0] ?? _start;
            for (int i = Opt.Int(Count, 1); i > 0 && pos >= 0; i--) pos = BackPos(u, pos);
            var span = UnitAt(u, pos);
            return span == null ? null : new Range(S, span[0], span[1]);
        }

        /// <summary>
        /// What and Name are ignored, so this stub always goes by page, whereas Word goes to the
        /// kind of item that What names.
        /// </summary>
        public Range GoTo(object What = null, object Which = null, object Count = null, object Name = null) => S.Doc.GoToPage(this, Which, Count);

        // ---- contents ----
        public Paragraphs Paragraphs => new Paragraphs(this);
        public Characters Characters => new Characters(this, WdUnits.wdCharacter);
        public Sentences Sentences => new Sentences(this, WdUnits.wdSentence);
        internal Words Words => new Words(this, WdUnits.wdWord);
        public Bookmarks Bookmarks => new Bookmarks(S, this);
        public Fields Fields => new Fields(this);
        public InlineShapes InlineShapes => new InlineShapes(this);
        public Hyperlinks Hyperlinks => new Hyperlinks(this);
        /// <summary>
        /// Gives every section of the document, not only the sections the range spans as in Word.
        /// </summary>
        public Sections Sections => S.Doc.Sections;
        public ListFormat ListFormat => new ListFormat(this);
        public ParagraphFormat ParagraphFormat => new ParagraphFormat(this);
        public Font Font => new Font(this);
        public TextRetrievalMode TextRetrievalMode { get; } = new TextRetrievalMode();
        public RangeInformation Information => new RangeInformation(this);
        public dynamic get_Information(WdInformation Type) => Information[Type];

        internal Table InnerTable
        {
            get
            {
                if (_start >= S.Length) return null;
                var ch = S.Chars[_start];
                var t = ch.RowEnd?.Table ?? ch.Cell?.Row.Table;
                while (t != null && S.TableSpan(t)[1] < _end) t = t.ParentCell?.Row.Table;
                return t;
            }
        }

        public Tables Tables => new Tables(() => InnerTable is Table t ? new List<Table> { t } : S.TablesIn(_start, _end, null).ToList(), this);
        public Tables TopLevelTables => new Tables(() => S.TablesIn(_start, _end, null).ToList(), this);
        public Rows Rows => new Rows(InnerTable, this);
        public Cells Cells => new Cells(() =>
        {
            var t = InnerTable;
            if (t == null) return new List<Cell>();
            return t.RowList.SelectMany(r => r.CellList).Where(c => { var sp = S.CellSpan(c); return sp[0] < Math.Max(_end, _start + 1) && sp[1] > _start; }).ToList();
        });
        public bool IsEndOfRowMark => _start < S.Length && S.Chars[_start].RowEnd != null;

        // ---- formatting ----
        internal IEnumerable<Ch> CharsIn() { for (int i = _start; i < Math.Min(_end, S.Length); i++) if (!S.IsMark(i) || _end - _start == 1) yield return S.Chars[i]; }
        internal IEnumerable<ParaProps> ParasIn() => S.Paras(_start, _end).Select(p => S.Chars[p[1] - 1].Para);

        internal int TriGet(Func<CharProps, int> f)
        {
            var v = CharsIn().Select(c => f(c.Font)).Distinct().ToList();
            if (v.Count == 0) v.Add(f(S.Chars[Math.Min(_start, S.Length - 1)].Font));
            return v.Count > 1 ? (int)WdConstants.wdUndefined : v[0];
        }

        internal void CharSet(Action<CharProps> f) { foreach (var c in CharsIn().ToList()) f(c.Font); }

        public int Bold { get => TriGet(f => f.Bold); set => CharSet(f => f.Bold = Opt.Tri(value != 0)); }
        public int Italic { get => TriGet(f => f.Italic); set => CharSet(f => f.Italic = Opt.Tri(value != 0)); }
        public WdUnderline Underline { get => (WdUnderline)TriGet(f => (int)f.Underline); set => CharSet(f => f.Underline = value); }
        public WdLanguageID LanguageID { get => (WdLanguageID)TriGet(f => (int)f.Language); set => CharSet(f => f.Language = value); }

        public dynamic Style { get => get_Style(); set => ApplyStyle(value); }
        public dynamic get_Style(int _ = 0)
        {
            var cs = CharsIn().Where(c => c.Para == null).Select(c => c.Font.Style).Distinct().ToList();
            if (cs.Count == 1 && cs[0] != null) return cs[0];
            var ps = ParasIn().Select(p => p.Style).Distinct().ToList();
            return ps.Count == 1 ? ps[0] : null;
        }
        public void set_Style(ref object Style) => ApplyStyle(Style);
        public void set_Style(Style Style) => ApplyStyle(Style);
        public void set_Style(WdBuiltinStyle Style) => ApplyStyle(Style);
        public void set_Style(string Style) => ApplyStyle(Style);

        internal void ApplyStyle(object value)
        {
            var st = S.Doc.Styles.Resolve(value);
            if (st.Type == WdStyleType.wdStyleTypeCharacter) CharSet(f => f.Style = st);
            // As in Word, a paragraph style brings its own page break before the paragraph.
            else foreach (var p in ParasIn()) { p.Style = st; p.PageBreakBefore = st.Para.PageBreakBefore; }
        }

        public void SetListLevel(short Level) { foreach (var p in ParasIn()) p.ListLevel = Level; }

        // ---- OpenXml and clipboard ----
        public string WordOpenXML => OpenXmlIO.ToFlatOpc(this);
        /// <summary>
        /// DataOnly is ignored and the Flat OPC text of WordOpenXML is returned, whereas Word's XML
        /// property gives the older Word XML format.
        /// </summary>
        public string get_XML(bool DataOnly = false) => WordOpenXML;
        /// <summary>
        /// Transform is ignored, whereas Word applies the given XSL transform before inserting.
        /// </summary>
        public void InsertXML(string XML, object Transform = null) => OpenXmlIO.Insert(this, OpenXmlIO.ReadXml(XML));
        public void ExportFragment(string FileName, WdSaveFormat Format) => OpenXmlIO.Save(this, FileName, Format == WdSaveFormat.wdFormatXML);
        public void ImportFragment(string FileName, bool MatchDestination = false) => OpenXmlIO.Insert(this, OpenXmlIO.ReadFile(FileName));
        /// <summary>
        /// Every argument but FileName is ignored, so the whole file is always inserted, whereas in
        /// Word the Range argument can name a bookmark so that only part of the file goes in.
        /// </summary>
        public void InsertFile(string FileName, object Range = null, object ConfirmConversions = null, object Link = null, object Attachment = null) => ImportFragment(FileName);
        public Range FormattedText { get => Duplicate; set => InsertXML(value.WordOpenXML); }
        public void Copy() => S.Doc.Application.Copy(Text, WordOpenXML);
        public void Cut() { Copy(); Delete(); }
        public void Paste() { if (S.Doc.Application.Pasted() is string xml) InsertXML(xml); }
        /// <summary>
        /// All options are dropped and a plain paste is done.
        /// </summary>
        public void PasteSpecial(object IconIndex = null, object Link = null, object Placement = null, object DisplayAsIcon = null, object DataType = null, object IconFileName = null, object IconLabel = null) => Paste();
        /// <summary>
        /// Pastes plainly, unlike Word, which puts copied cells into the current cell as a nested
        /// table.
        /// </summary>
        public void PasteAsNestedTable() => Paste();
    }

    /// <summary>Range.Information[...]: VARIANT results, so dynamic.</summary>
    public class RangeInformation
    {
        private readonly Range _r;
        internal RangeInformation(Range r) { _r = r; }

        public dynamic this[WdInformation Type]
        {
            get
            {
                var s = _r.Story;
                var ch = _r._start < s.Length ? s.Chars[_r._start] : null;
                var cell = s.CellAt(_r._start);
                switch (Type)
                {
                    case WdInformation.wdWithInTable: return ch != null && (ch.Cell != null || ch.RowEnd != null);
                    case WdInformation.wdAtEndOfRowMarker: return ch?.RowEnd != null;
                    case WdInformation.wdActiveEndPageNumber: return s.Doc.PageOf(_r.Story, _r._end > _r._start ? _r._end - 1 : _r._end);
                    case WdInformation.wdStartOfRangeRowNumber: return cell == null ? -1 : cell.RowIndex;
                    case WdInformation.wdStartOfRangeColumnNumber: return cell == null ? -1 : cell.ColumnIndex;
                    // Any other information type gives 1 in this stub, whereas Word gives the
                    // value that type asks for.
                    default: return 1;
                }
            }
        }
    }
}
