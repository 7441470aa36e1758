// Stand-in for Word's object model (Microsoft.Office.Interop.Word): tables, rows, cells and columns, kept as marks in the story's text.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Word
{
    public class Table
    {
        internal readonly Story S;
        internal readonly List<Row> RowList = new List<Row>();
        internal Cell ParentCell;
        internal readonly RowsFormat RowFormat = new RowsFormat();
        internal Table(Story s) { S = s; }

        /// <summary>The characters of a new rows x cols table: a mark per cell and per row.</summary>
        internal static Table Build(Story s, int rows, int cols, ParaProps para, List<KeyValuePair<char, Ch>> items)
        {
            var t = new Table(s);
            for (int i = 0; i < rows; i++) t.AddRowChars(cols, para, items, t.RowList.Count);
            return t;
        }

        internal Row AddRowChars(int cols, ParaProps para, List<KeyValuePair<char, Ch>> items, int index)
        {
            var row = new Row(this);
            RowList.Insert(index, row);
            for (int j = 0; j < cols; j++)
            {
                var cell = new Cell(row);
                row.CellList.Add(cell);
                items.Add(new KeyValuePair<char, Ch>('\a', new Ch { Cell = cell, CellEnd = true, Para = para.Clone() }));
            }
            items.Add(new KeyValuePair<char, Ch>('\a', new Ch { RowEnd = row, Para = para.Clone(), Placed = true }));
            return row;
        }

        public Range Range { get { var sp = S.TableSpan(this); return new Range(S, sp[0], sp[1]); } }
        public Rows Rows => new Rows(this, null);
        public Columns Columns => new Columns(this);
        public Tables Tables => new Tables(() => S.Tables.Where(t => t.ParentCell?.Row.Table == this).OrderBy(t => S.TableSpan(t)[0]).ToList(), Range);
        public int NestingLevel => ParentCell == null ? 1 : ParentCell.Row.Table.NestingLevel + 1;
        /// <summary>
        /// Indexes outside the table throw ArgumentOutOfRangeException in this stub, where Word
        /// raises a COMException.
        /// </summary>
        public Cell Cell(int Row, int Column) => RowList[Row - 1].CellList[Column - 1];
        public void Delete() { var sp = S.TableSpan(this); if (sp != null) S.Delete(sp[0], sp[1]); }
        /// <summary>
        /// Only records the behavior and leaves every column width as it was in this stub, whereas
        /// Word resizes the columns to fit their contents or the window.
        /// </summary>
        public void AutoFitBehavior(WdAutoFitBehavior Behavior) => AutoFit = Behavior;
        internal WdAutoFitBehavior AutoFit;
        public float LeftPadding { get; set; } = 5.4f;
        public float RightPadding { get; set; } = 5.4f;
        public bool AllowAutoFit { get; set; }
        public WdPreferredWidthType PreferredWidthType { get; set; } = WdPreferredWidthType.wdPreferredWidthAuto;

        public Table Split(object BeforeRow)
        {
            var row = BeforeRow as Row ?? RowList[Opt.Int(BeforeRow, 1) - 1];
            int at = RowList.IndexOf(row);
            var t = new Table(S) { ParentCell = ParentCell };
            foreach (var r in RowList.Skip(at).ToList()) { RowList.Remove(r); t.RowList.Add(r); r.Table = t; }
            S.Tables.Add(t);
            int p = S.RowSpan(row)[0];
            var para = S.ParaAt(p).Clone();
            S.InsertChars(p, new List<KeyValuePair<char, Ch>> { new KeyValuePair<char, Ch>('\r', new Ch { Cell = ParentCell, Placed = true, Para = para }) }, null, null);
            return t;
        }
    }

    internal class RowsFormat
    {
        public float LeftIndent, HorizontalPosition, VerticalPosition;
        public int WrapAroundText;
        public WdRelativeHorizontalPosition RelativeHorizontalPosition;
        public WdRelativeVerticalPosition RelativeVerticalPosition;
    }

    public class Row
    {
        internal Table Table;
        internal readonly List<Cell> CellList = new List<Cell>();
        internal Row(Table t) { Table = t; }
        public Cells Cells => new Cells(() => CellList.ToList());
        public int Index => Table.RowList.IndexOf(this) + 1;
        public Range Range { get { var sp = Table.S.RowSpan(this); return new Range(Table.S, sp[0], sp[1]); } }
        public Row Next { get { int i = Index; return i < Table.RowList.Count ? Table.RowList[i] : null; } }
        public void Delete()
        {
            var sp = Table.S.RowSpan(this);
            if (Table.RowList.Count == 1) { Table.Delete(); return; }
            Table.RowList.Remove(this);
            var s = Table.S;
            for (int i = sp[1] - 1; i >= sp[0]; i--) s.Remove(i, 1);
        }
        public WdRowHeightRule HeightRule { get; set; }
        public Shading Shading { get; } = new Shading();
    }

    public class Rows : WordCollection<Row>
    {
        private readonly Table _t;
        internal Rows(Table t, Range within) : base(() => t == null ? new List<Row>() : within == null ? t.RowList.ToList()
            : t.RowList.Where(r => { var sp = t.S.RowSpan(r); return sp[0] < Math.Max(within._end, within._start + 1) && sp[1] > within._start; }).ToList()) { _t = t; }
        public Row this[int Index] => At(Index);
        public Row First => At(1);

        public Row Add(object BeforeRow = null)
        {
            var before = BeforeRow as Row;
            var model = before ?? _t.RowList.Last();
            var s = _t.S;
            int p = before != null ? s.RowSpan(before)[0] : s.RowSpan(model)[1];
            var items = new List<KeyValuePair<char, Ch>>();
            var row = _t.AddRowChars(model.CellList.Count, s.Chars[s.RowSpan(model)[1] - 1].Para, items, before != null ? _t.RowList.IndexOf(before) : _t.RowList.Count);
            foreach (var c in row.CellList.Zip(model.CellList, (n, m) => new { n, m }))
            {
                c.n.Width = c.m.Width;
                items.First(x => x.Value.Cell == c.n).Value.Para = s.Chars[s.CellMark(c.m)].Para.Clone();
            }
            items.Last().Value.Cell = _t.ParentCell;
            s.InsertChars(p, items, null, null);
            return row;
        }

        public void Delete() { foreach (var r in Items.ToList()) r.Delete(); }
        public float LeftIndent { get => _t.RowFormat.LeftIndent; set => _t.RowFormat.LeftIndent = value; }
        /// <summary>
        /// RulerStyle is ignored here and only the stored indent changes, while in Word it decides
        /// how the widths of the cells shift with the new indent.
        /// </summary>
        public void SetLeftIndent(float LeftIndent, WdRulerStyle RulerStyle) => this.LeftIndent = LeftIndent;
        public int WrapAroundText { get => _t.RowFormat.WrapAroundText; set => _t.RowFormat.WrapAroundText = value; }
        public float HorizontalPosition { get => _t.RowFormat.HorizontalPosition; set => _t.RowFormat.HorizontalPosition = value; }
        public float VerticalPosition { get => _t.RowFormat.VerticalPosition; set => _t.RowFormat.VerticalPosition = value; }
        public WdRelativeHorizontalPosition RelativeHorizontalPosition { get => _t.RowFormat.RelativeHorizontalPosition; set => _t.RowFormat.RelativeHorizontalPosition = value; }
        public WdRelativeVerticalPosition RelativeVerticalPosition { get => _t.RowFormat.RelativeVerticalPosition; set => _t.RowFormat.RelativeVerticalPosition = value; }
    }

    public class Cell
    {
        public Row Row { get; internal set; }
        internal Cell(Row r) { Row = r; }
        private Story S => Row.Table.S;
        public Range Range { get { var sp = S.CellSpan(this); return new Range(S, sp[0], sp[1]); } }
        public int RowIndex => Row.Index;
        public int ColumnIndex => Row.CellList.IndexOf(this) + 1;
        public Cell Next => NextCell;
        internal Cell NextCell
        {
            get
            {
                int i = Row.CellList.IndexOf(this);
                if (i + 1 < Row.CellList.Count) return Row.CellList[i + 1];
                var r = Row.Next;
                return r?.CellList.FirstOrDefault();
            }
        }
        internal Cell PrevCell
        {
            get
            {
                int i = Row.CellList.IndexOf(this);
                if (i > 0) return Row.CellList[i - 1];
                int ri = Row.Table.RowList.IndexOf(Row);
                return ri > 0 ? Row.Table.RowList[ri - 1].CellList.LastOrDefault() : null;
            }
        }
        /// <summary>
        /// Each cell starts 100 points wide in this stub whatever the width of the table or page,
        /// while Word sizes new cells from the width available.
        /// </summary>
        public float Width { get; set; } = 100f;
        public float PreferredWidth { get; set; }
        public WdPreferredWidthType PreferredWidthType { get; set; } = WdPreferredWidthType.wdPreferredWidthAuto;
        public Shading Shading { get; } = new Shading();
        public Borders Borders { get; set; } = new Borders();
        public Tables Tables => new Tables(() => S.Tables.Where(t => t.ParentCell == this).OrderBy(t => S.TableSpan(t)[0]).ToList(), Range);
        public void Select() => Range.Select();

        /// <summary>Merges the cells of this row from here to MergeTo into this one; their contents become paragraphs of it.</summary>
        public void Merge(Cell MergeTo)
        {
            // A MergeTo in another row leaves the table untouched in this stub, while Word merges
            // the whole rectangular block of cells across the rows.
            if (MergeTo == null || MergeTo == this || MergeTo.Row != Row) return;
            int from = Row.CellList.IndexOf(this), to = Row.CellList.IndexOf(MergeTo);
            if (to < from) { MergeTo.Merge(this); return; }
            float width = Width;
            foreach (var other in Row.CellList.Skip(from + 1).Take(to - from).ToList())
            {
                int m = S.CellMark(this);
                S.Text[m] = '\r';
                S.Chars[m] = new Ch { Cell = this, Para = S.Chars[m].Para, Font = S.Chars[m].Font };
                var sp = S.CellSpan(other);
                for (int i = sp[0]; i < sp[1]; i++) if (S.Chars[i].Cell == other) S.Chars[i].Cell = this;
                width += other.Width;
                Row.CellList.Remove(other);
            }
            Width = width;
        }

        /// <summary>
        /// ShiftCells is ignored in this stub: only this cell and its text go, and the rest of the
        /// row closes up, whereas in Word it can shift cells up or delete the whole row or column.
        /// </summary>
        public void Delete(object ShiftCells = null)
        {
            var sp = S.CellSpan(this);
            Row.CellList.Remove(this);
            for (int i = sp[1] - 1; i >= sp[0]; i--) S.Remove(i, 1);
        }
    }

    public class Cells : WordCollection<Cell>
    {
        internal Cells(Func<IList<Cell>> items) : base(items) { }
        public Cell this[int Index] => At(Index);
        public void Merge() { var l = Items; if (l.Count > 1) l[0].Merge(l[l.Count - 1]); }

        public Cell Add(object BeforeCell = null)
        {
            var before = BeforeCell as Cell;
            var row = before?.Row ?? Items.Last().Row;
            var s = row.Table.S;
            var cell = new Cell(row);
            int p = before != null ? s.CellSpan(before)[0] : s.RowSpan(row)[1] - 1;
            row.CellList.Insert(before != null ? row.CellList.IndexOf(before) : row.CellList.Count, cell);
            s.InsertChars(p, new List<KeyValuePair<char, Ch>> { new KeyValuePair<char, Ch>('\a', new Ch { Cell = cell, CellEnd = true, Para = s.ParaAt(p).Clone() }) }, null, null);
            return cell;
        }
    }

    public class Column
    {
        private readonly Table _t;
        private readonly int _i;
        internal Column(Table t, int i) { _t = t; _i = i; }
        public Cells Cells => new Cells(() => _t.RowList.Where(r => r.CellList.Count > _i).Select(r => r.CellList[_i]).ToList());
        public WdPreferredWidthType PreferredWidthType { set { foreach (Cell c in Cells) c.PreferredWidthType = value; } }
        public float Width { get => ((Cell)Cells.Items.FirstOrDefault())?.Width ?? 0; set { foreach (Cell c in Cells) c.Width = value; } }
    }

    public class Columns : WordCollection<Column>
    {
        internal Columns(Table t) : base(() => Enumerable.Range(0, t.RowList.Count == 0 ? 0 : t.RowList.Max(r => r.CellList.Count)).Select(i => new Column(t, i)).ToList()) { }
        public Column this[int Index] => At(Index);
    }

    public class Tables : WordCollection<Table>
    {
        private readonly Range _r;
        internal Tables(Func<IList<Table>> items, Range r) : base(items) { _r = r; }
        public Table this[int Index] => At(Index);
        public int NestingLevel => Count > 0 ? Items[0].NestingLevel : (_r?.Story.CellAt(_r._start)?.Row.Table.NestingLevel + 1 ?? 1);

        public Table Add(Range Range, int NumRows, int NumColumns, object DefaultTableBehavior = null, object AutoFitBehavior = null)
        {
            var s = Range.Story;
            s.Delete(Range._start, Range._end);
            int p = s.Clamp(Range._start);
            if (p != s.ParaStart(p)) { new Range(s, p, p).InsertBefore("\r"); p++; }
            var items = new List<KeyValuePair<char, Ch>>();
            var t = Table.Build(s, NumRows, NumColumns, s.ParaAt(p), items);
            s.InsertChars(p, items, Range, new[] { t });
            Range._start = Range._end = p;
            return t;
        }
    }
}
