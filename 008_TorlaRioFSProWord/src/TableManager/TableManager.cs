using System;
using Microsoft.Office.Interop.Word;
using TorlaRio.Core.Helpers;
using TorlaRio.FSPro.Word.Domain;

namespace TorlaRio.FSPro.Word.TableManager
{
    /// <summary>
    /// Creates the content tables and splits and leaves tables for the continuation of blocks
    /// across pages.
    /// </summary>
    public static class TableManager
    {
        /// <summary>
        /// Puts the table at rng, or at the selection when rng is null: header cells get the
        /// table's captions, every cell its width, the table style's borders and colours, and the
        /// table its tag.
        /// </summary>
        public static Table TableCreate(FSTable fsTable, Range rng)
        {
            rng = rng ?? FSTools.GetCurrentSelectionsRange();
            var styles = DocManager.Active.Styles;
            var table = rng.Tables.Add(rng, fsTable.rows + (fsTable.NoHeaderRow ? 0 : 1), fsTable.cols);
            table.PreferredWidthType = WdPreferredWidthType.wdPreferredWidthPercent;
            table.AllowAutoFit = false;
            foreach (Row row in table.Rows)
            {
                bool header = !fsTable.NoHeaderRow && row.Index == 1;
                foreach (Cell cell in row.Cells)
                {
                    int c = cell.ColumnIndex - 1;
                    cell.PreferredWidthType = WdPreferredWidthType.wdPreferredWidthPercent;
                    cell.PreferredWidth = fsTable.coldist[c];
                    cell.Range.SetStyle(header ? styles.TableHeaderText : styles.TableText);
                    if (header)
                        cell.Range.Text = fsTable.headers[c];
                    // Header captions of the If/When tables are left aligned; the numbers of the
                    // step and stage columns are centred.
                    if (header && (fsTable is IfThen || fsTable is WhenThen))
                        cell.Range.Paragraphs.Alignment = WdParagraphAlignment.wdAlignParagraphLeft;
                    if (!header && c == 0 && (fsTable is StepActionTable || fsTable is StageDescription))
                        cell.Range.Paragraphs.Alignment = WdParagraphAlignment.wdAlignParagraphCenter;
                }
            }
            FSTools.SetTableBorderProperties(table, false);
            Elements.Table.SetTableColors(table);
            DocTagger.CheckAndSetType(table, fsTable.InfoType, fsTable.TableType);
            return table;
        }

        /// <summary>
        /// Moves range to the paragraph that follows the outermost table it is in.
        /// </summary>
        public static void MoveBelowTable(ref Range range)
        {
            var table = FSTools.GetOuterTable(range.Tables[1]);
            int end = table.Range.End;
            range = range.Document.Range(end, end);
        }

        /// <summary>
        /// Splits the innermost table at rng before rng's row and returns the lower part, which
        /// Word separates from the upper one by a paragraph; null when the table can't be split.
        /// </summary>
        public static Table SplitTableWithoutInsertParagraph(Range rng)
        {
            try
            {
                return rng.Tables[1].Split(rng.Cells[1].RowIndex);
            }
            catch (Exception ex)
            {
                LogHelper.Error("SplitTable failed", ex);
                return null;
            }
        }

        /// <summary>
        /// As SplitTableWithoutInsertParagraph, with one more paragraph between the two parts.
        /// </summary>
        public static Table SplitTable(Range rng)
        {
            var lower = SplitTableWithoutInsertParagraph(rng);
            if (lower != null)
                lower.Range.Previous(WdUnits.wdParagraph).InsertParagraphAfter();
            return lower;
        }
    }
}
