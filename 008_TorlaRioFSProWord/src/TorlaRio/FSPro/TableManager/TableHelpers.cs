using System.Collections.Generic;
using Microsoft.Office.Interop.Word;
using TorlaRio.Core.Helpers;
using TorlaRio.FSPro.Domain;
using TorlaRio.FSPro.Word;
using TorlaRio.FSPro.Word.Domain;

namespace TorlaRio.FSPro.TableManager
{
    public enum RowType
    {
        Odd,
        Even
    }

    /// <summary>
    /// The shading of one kind of row.
    /// </summary>
    public class RowFormat
    {
        public WdColor Shading { get; set; } = WdColor.wdColorAutomatic;
    }

    public class TableBorder
    {
        /// <summary>
        /// Line width in eighths of a point, as WdLineWidth counts it.
        /// </summary>
        public int ThicknessInt { get; set; } = (int)WdLineWidth.wdLineWidth050pt;
    }

    /// <summary>
    /// A table of four columns over an oversized row that spans them.
    /// </summary>
    public class FourColWithOversize
    {
        public const int Columns = 4;

        public string Name { get; set; }
        public TableBorder Border { get; } = new TableBorder();
        public RowFormat HeaderOptions { get; } = new RowFormat();
        public Dictionary<RowType, RowFormat> RowOptions { get; } = new Dictionary<RowType, RowFormat>
        {
            { RowType.Odd, new RowFormat() },
            { RowType.Even, new RowFormat() }
        };
    }

    public static class TableHelpers
    {
        /// <summary>
        /// Names the table, takes its colours from the active document's table colours and its
        /// border from the font set's table style, and puts it at the selection: a header row, a
        /// row of the four columns and the oversized row.
        /// </summary>
        public static Table CreateNewFSTable(FourColWithOversize fsTable, string name)
        {
            fsTable.Name = name;
            var styles = DocManager.Active.Styles;
            fsTable.HeaderOptions.Shading = FSProStyles.ToWdColor(styles.TableHeaderColor);
            fsTable.RowOptions[RowType.Odd].Shading = fsTable.RowOptions[RowType.Even].Shading = FSProStyles.ToWdColor(styles.TableContentColor);
            var tableStyle = styles.ActiveFontSet?.TableStyles?.Find(x => x.Name == StyleNames.TableStyle);
            if (tableStyle != null && tableStyle.OuterBorder != null && tableStyle.OuterBorder.IsSet)
                fsTable.Border.ThicknessInt = (int)(tableStyle.OuterBorder.Width * 8);

            var rng = FSTools.GetCurrentSelectionsRange();
            var table = rng.Tables.Add(rng, 3, FourColWithOversize.Columns);
            table.Rows[3].Cells.Merge();
            return table;
        }

        /// <summary>
        /// Styles and shades the header row (with its bottom border) and the odd and even body
        /// rows; a row kind whose options or style are null is left as it is.
        /// </summary>
        public static void SetupFSTable(Table table, bool hasHeader, int headerBorderWidth,
            RowFormat header, StyleName headerStyle, RowFormat odd, StyleName oddStyle, RowFormat even, StyleName evenStyle)
        {
            int bodyIndex = 0;
            foreach (Row row in table.Rows)
            {
                if (hasHeader && row.Index == 1)
                {
                    Setup(row, header, headerStyle);
                    foreach (Cell cell in row.Cells)
                        cell.Borders[WdBorderType.wdBorderBottom].LineWidth = (WdLineWidth)headerBorderWidth;
                    continue;
                }
                bodyIndex++;
                if (bodyIndex % 2 == 1)
                    Setup(row, odd, oddStyle);
                else
                    Setup(row, even, evenStyle);
            }
        }

        private static void Setup(Row row, RowFormat format, StyleName style)
        {
            if (format == null || style == null)
                return;
            row.Range.set_Style(style.Name);
            row.Shading.BackgroundPatternColor = format.Shading;
        }
    }
}
