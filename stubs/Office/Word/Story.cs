// Stand-in for Word's object model (Microsoft.Office.Interop.Word): one story's text, each character with its formatting and table marks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Microsoft.Office.Interop.Word
{
    internal sealed class ParaProps
    {
        public Style Style;
        public WdParagraphAlignment Alignment;
        public float LeftIndent, RightIndent, FirstLineIndent, SpaceBefore, SpaceAfter, LineSpacing = 12f;
        public WdLineSpacing LineSpacingRule;
        public int PageBreakBefore;
        public ListTemplate List;
        public int ListLevel = 1;
        public ParaProps Clone() => (ParaProps)MemberwiseClone();
    }

    internal sealed class CharProps
    {
        public Style Style;
        public int Bold, Italic, Hidden;
        public WdUnderline Underline;
        public float Size = 11f;
        public string Name = "Calibri";
        public WdColor Color = WdColor.wdColorAutomatic;
        public WdLanguageID Language = WdLanguageID.wdEnglishUS;
        public CharProps Clone() => (CharProps)MemberwiseClone();
    }

    /// <summary>Attributes of one character: the innermost cell holding it, its table marks, its formatting.</summary>
    internal sealed class Ch
    {
        public Cell Cell;
        public bool Placed;
        public bool CellEnd;
        public Row RowEnd;
        public ParaProps Para;
        public CharProps Font = new CharProps();
        public Ch Clone() { var c = (Ch)MemberwiseClone(); c.Font = Font.Clone(); c.Para = Para?.Clone(); return c; }
    }

    /// <summary>The text of the body, a header or a footer. Paragraphs end at '\r' or at a cell or row mark ('\a').</summary>
    internal sealed class Story
    {
        public readonly Document Doc;
        public readonly StringBuilder Text = new StringBuilder();
        public readonly List<Ch> Chars = new List<Ch>();
        public readonly List<Table> Tables = new List<Table>();
        public readonly List<Field> Fields = new List<Field>();
        public readonly List<InlineShape> Shapes = new List<InlineShape>();
        public readonly List<TableOfContents> Tocs = new List<TableOfContents>();
        public readonly List<Bookmark> Marks = new List<Bookmark>();
        public readonly List<Hyperlink> Links = new List<Hyperlink>();
        private readonly List<WeakReference> _live = new List<WeakReference>();

        public Story(Document doc)
        {
            Doc = doc;
            Text.Append('\r');
            Chars.Add(new Ch { Para = new ParaProps { Style = doc?.StyleOrNull("Normal") } });
        }

        public int Length => Text.Length;

        private int _limit = 256;

        public void Track(Range r)
        {
            if (_live.Count >= _limit) { _live.RemoveAll(w => !w.IsAlive); _limit = Math.Max(256, _live.Count * 2); }
            _live.Add(new WeakReference(r));
        }

        public bool IsMark(int i) => i >= 0 && i < Length && (Text[i] == '\r' || Chars[i].CellEnd || Chars[i].RowEnd != null);

        public int MarkAtOrAfter(int p)
        {
            for (int i = Math.Max(0, p); i < Length; i++) if (IsMark(i)) return i;
            return Length - 1;
        }

        public int ParaStart(int p)
        {
            int i = Math.Min(p, Length) - 1;
            while (i >= 0 && !IsMark(i)) i--;
            return i + 1;
        }

        public ParaProps ParaAt(int p) => Chars[MarkAtOrAfter(Math.Min(p, Length - 1))].Para;

        /// <summary>Start and end of each paragraph touching [s, e).</summary>
        public List<int[]> Paras(int s, int e)
        {
            var list = new List<int[]>();
            int last = Math.Max(s, e - 1);
            for (int p = ParaStart(Math.Min(s, Length - 1)); p < Length && p <= last;)
            {
                int m = MarkAtOrAfter(p);
                list.Add(new[] { p, m + 1 });
                p = m + 1;
            }
            return list;
        }

        public static bool Within(Cell inner, Cell c)
        {
            for (var x = inner; x != null; x = x.Row.Table.ParentCell) if (x == c) return true;
            return false;
        }

        public int CellMark(Cell c)
        {
            for (int i = 0; i < Length; i++) if (Chars[i].CellEnd && Chars[i].Cell == c) return i;
            return -1;
        }

        public int[] CellSpan(Cell c)
        {
            int m = CellMark(c);
            if (m < 0) return null;
            int s = m;
            while (s > 0 && Within(Chars[s - 1].Cell, c)) s--;
            return new[] { s, m + 1 };
        }

        public int[] RowSpan(Row r)
        {
            int m = -1;
            for (int i = 0; i < Length; i++) if (Chars[i].RowEnd == r) { m = i; break; }
            if (m < 0) return null;
            var first = r.CellList.Count > 0 ? CellSpan(r.CellList[0]) : null;
            return new[] { first?[0] ?? m, m + 1 };
        }

        public int[] TableSpan(Table t)
        {
            if (t.RowList.Count == 0) return null;
            var a = RowSpan(t.RowList[0]);
            var b = RowSpan(t.RowList[t.RowList.Count - 1]);
            return a == null || b == null ? null : new[] { a[0], b[1] };
        }

        /// <summary>Innermost cell at p, or null in the body.</summary>
        public Cell CellAt(int p) => p >= 0 && p < Length ? (Chars[p].RowEnd != null ? null : Chars[p].Cell) : null;

        public IEnumerable<Table> TablesIn(int s, int e, Cell parent)
        {
            return Tables.Where(t => t.ParentCell == parent).Select(t => new { t, sp = TableSpan(t) })
                .Where(x => x.sp != null && x.sp[0] < Math.Max(e, s + 1) && x.sp[1] > s).OrderBy(x => x.sp[0]).Select(x => x.t);
        }

        /// <summary>As in Word, "\r\a", the end-of-cell mark that a cell's Text ends in, inserts nothing.</summary>
        private static string Normalize(string s) => (s ?? "").Replace("\r\a", "").Replace("\r\n", "\r").Replace('\n', '\r');

        public void Insert(int p, string s, Range actor)
        {
            s = Normalize(s);
            if (s.Length == 0) return;
            p = Clamp(p);
            var items = new List<KeyValuePair<char, Ch>>();
            foreach (char c in s) items.Add(new KeyValuePair<char, Ch>(c, new Ch()));
            InsertChars(p, items, actor, null);
        }

        public int Clamp(int p) => Math.Max(0, Math.Min(p, Length - 1));

        /// <summary>Inserts characters at p; those without cell or formatting take them from where they land.</summary>
        public void InsertChars(int p, List<KeyValuePair<char, Ch>> items, Range actor, IEnumerable<Table> newTables)
        {
            Cell owner = Chars[p].Cell;
            var near = p > 0 && !IsMark(p - 1) && Chars[p - 1].Cell == owner ? Chars[p - 1] : Chars[p];
            var splitPara = p > 0 && Text[p - 1] == '\r' && Chars[p - 1].Cell == owner ? Chars[p - 1].Para : ParaAt(p);
            foreach (var kv in items)
            {
                var ch = kv.Value;
                if (ch.Cell == null && ch.RowEnd == null && !ch.Placed) ch.Cell = owner;
                if (ch.Font == null) ch.Font = near.Font.Clone();
                if (kv.Key == '\r' && ch.Para == null) ch.Para = splitPara.Clone();
            }
            if (newTables != null)
                foreach (var t in newTables)
                {
                    if (t.ParentCell == null) t.ParentCell = owner;
                    foreach (var r in t.RowList) { int m = items.FindIndex(x => x.Value.RowEnd == r); if (m >= 0) items[m].Value.Cell = t.ParentCell; }
                    Tables.Add(t);
                }
            Text.Insert(p, new string(items.Select(x => x.Key).ToArray()));
            Chars.InsertRange(p, items.Select(x => x.Value));
            int n = items.Count;
            foreach (var w in _live)
            {
                if (!(w.Target is Range r) || r == actor) continue;
                bool collapsedAt = r._start == p && r._end == p;
                if (r._start > p || r._start == p && !collapsedAt) r._start += n;
                if (r._end > p) r._end += n;
            }
            Doc?.Changed();
        }

        public void Remove(int p, int n)
        {
            if (n <= 0) return;
            bool Gone(Range a) => a._end > a._start ? a._start >= p && a._end <= p + n : a._start > p && a._start < p + n;
            Fields.RemoveAll(f => Gone(f.Result0));
            Shapes.RemoveAll(x => Gone(x.Anchor));
            Tocs.RemoveAll(x => Gone(x.Anchor));
            Marks.RemoveAll(b => Gone(b.Anchor));
            Links.RemoveAll(h => Gone(h.Range));
            Text.Remove(p, n);
            Chars.RemoveRange(p, n);
            foreach (var w in _live)
                if (w.Target is Range r)
                {
                    r._start = r._start >= p + n ? r._start - n : Math.Min(r._start, p);
                    r._end = r._end >= p + n ? r._end - n : Math.Min(r._end, p);
                }
            Prune();
            Doc?.Changed();
        }

        /// <summary>Deletes [s, e) but keeps the marks of tables that are not wholly inside and the story's last mark.</summary>
        public void Delete(int s, int e)
        {
            s = Math.Max(0, s); e = Math.Min(e, Length);
            var whole = new HashSet<Table>(Tables.Where(t => { var sp = TableSpan(t); return sp != null && sp[0] >= s && sp[1] <= e; }));
            int runEnd = -1;
            for (int i = e - 1; i >= s - 1; i--)
            {
                bool keep = i < s || i == Length - 1 || KeepsMark(i, whole);
                if (!keep && runEnd < 0) runEnd = i + 1;
                if (keep && runEnd >= 0) { Remove(i + 1, runEnd - i - 1); runEnd = -1; }
            }
        }

        private bool KeepsMark(int i, HashSet<Table> whole)
        {
            var c = Chars[i];
            if (c.CellEnd) return !whole.Contains(c.Cell.Row.Table);
            if (c.RowEnd != null) return !whole.Contains(c.RowEnd.Table);
            return false;
        }

        private void Prune()
        {
            var cells = new HashSet<Cell>(Chars.Where(c => c.CellEnd).Select(c => c.Cell));
            var rows = new HashSet<Row>(Chars.Where(c => c.RowEnd != null).Select(c => c.RowEnd));
            foreach (var t in Tables)
            {
                t.RowList.RemoveAll(r => !rows.Contains(r));
                foreach (var r in t.RowList) r.CellList.RemoveAll(c => !cells.Contains(c));
            }
            Tables.RemoveAll(t => t.RowList.Count == 0);
            // As in Word, a table that comes to follow another in the same cell joins it.
            var join = Tables.Where(a => TableSpan(a) != null).SelectMany(a => Tables.Where(b => b != a && b.ParentCell == a.ParentCell && TableSpan(b)?[0] == TableSpan(a)[1]).Select(b => new[] { a, b })).FirstOrDefault();
            if (join == null) return;
            foreach (var r in join[1].RowList) r.Table = join[0];
            join[0].RowList.AddRange(join[1].RowList);
            Tables.Remove(join[1]);
            Prune();
        }

        /// <summary>Text as Word shows it: a cell or row mark reads "\r\a".</summary>
        public string Read(int s, int e)
        {
            var sb = new StringBuilder();
            for (int i = Math.Max(0, s); i < Math.Min(e, Length); i++)
                if (Chars[i].CellEnd || Chars[i].RowEnd != null) sb.Append("\r\a"); else sb.Append(Text[i]);
            return sb.ToString();
        }
    }
}
