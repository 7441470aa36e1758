// Stand-in for Word's object model (Microsoft.Office.Interop.Word): the selection of a document's window.
using System;

namespace Microsoft.Office.Interop.Word
{
    public class Selection
    {
        private readonly Document _doc;
        private readonly Range _r;
        internal Selection(Document d) { _doc = d; _r = new Range(d.Main, 0, 0); }

        internal void SetRange(int start, int end) => _r.SetRange(start, end);
        public Document Document => _doc;
        public Range Range => _r.Duplicate;
        public int Start { get => _r.Start; set => _r.Start = value; }
        public int End { get => _r.End; set => _r.End = value; }
        public string Text { get => _r.Text; set => _r.Text = value; }
        public WdSelectionType Type => _r._start == _r._end ? WdSelectionType.wdSelectionIP : WdSelectionType.wdSelectionNormal;
        public Paragraphs Paragraphs => _r.Paragraphs;
        public Tables Tables => _r.Tables;
        public Rows Rows => _r.Rows;
        public Cells Cells => _r.Cells;
        public RangeInformation Information => _r.Information;
        public dynamic this[WdInformation Type] => _r.Information[Type];
        public dynamic get_Style() => _r.get_Style();
        public void set_Style(Style Style) => _r.ApplyStyle(Style);

        public void Select() => _doc.Select(_r);
        public void Collapse(object Direction = null) => _r.Collapse(Direction);
        public int Move(object Unit = null, object Count = null) => _r.Move(Unit, Count);
        public int Delete(object Unit = null, object Count = null) => _r.Delete(Unit, Count);
        public void InsertParagraphAfter() => _r.InsertParagraphAfter();
        public void InsertBreak(ref object Type) => _r.InsertBreak(Type);
        public void InsertBreak(object Type = null) => _r.InsertBreak(Type);
        public void TypeText(string Text) { _r.Text = Text; _r.Collapse(WdCollapseDirection.wdCollapseEnd); }
        public void TypeParagraph() => TypeText("\r");
        public void Paste() { _r.Paste(); _r.Collapse(WdCollapseDirection.wdCollapseEnd); }
        /// <summary>
        /// Does the same as Paste, unlike Word, which pastes copied table cells as a table nested
        /// in the current cell.
        /// </summary>
        public void PasteAsNestedTable() => Paste();
        /// <summary>
        /// What is ignored and this always moves to the next page, whereas Word goes to the next
        /// item of the kind What names.
        /// </summary>
        public Range GoToNext(WdGoToItem What) => _doc.GoToPage(_r, WdGoToDirection.wdGoToNext, 1);

        private int Step(object Unit, object Count, object Extend, int sign, WdUnits def)
        {
            var u = Opt.Unit(Unit, def);
            // Lines are treated as paragraphs, so one step here can cover several of the lines
            // Word would move through.
            if (u == WdUnits.wdLine) u = WdUnits.wdParagraph;
            int n = sign * Opt.Int(Count, 1);
            if (Opt.Int(Extend, 0) == (int)WdMovementType.wdExtend) return sign > 0 ? _r.MoveEnd(u, n) : _r.MoveStart(u, n);
            return _r.Move(u, n);
        }

        public int MoveDown(ref object Unit, ref object Count, ref object Extend) => MoveDown(Unit, Count, Extend);
        public int MoveDown(object Unit = null, object Count = null, object Extend = null) => Step(Unit, Count, Extend, 1, WdUnits.wdLine);
        public int MoveUp(object Unit = null, object Count = null, object Extend = null) => -Step(Unit, Count, Extend, -1, WdUnits.wdLine);
        public int MoveRight(ref object Unit, ref object Count, ref object Extend) => MoveRight(Unit, Count, Extend);
        public int MoveRight(object Unit = null, object Count = null, object Extend = null) => Step(Unit, Count, Extend, 1, WdUnits.wdCharacter);

        public void InsertRowsBelow(object NumRows = null) => InsertRows(NumRows, 1);
        public void InsertRowsAbove(object NumRows = null) => InsertRows(NumRows, 0);

        private void InsertRows(object n, int after)
        {
            var cell = _r.Story.CellAt(_r.Start);
            if (cell == null) throw new System.Runtime.InteropServices.COMException("This command is not available.");
            var t = cell.Row.Table;
            Row last = null;
            for (int i = 0; i < Opt.Int(n, 1); i++)
            {
                var before = after == 1 ? (last ?? cell.Row).Next : cell.Row;
                last = t.Rows.Add(before);
            }
            if (after == 1 && last != null) SetRange(last.Range.Start, last.Range.Start);
        }
    }
}
