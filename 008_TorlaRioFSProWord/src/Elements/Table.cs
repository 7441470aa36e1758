/*
 * Static helpers that edit the Word table at the current selection: deleting tables and rows,
 * adding rows and sub-header rows, appending merged full-width rows, and shading cells by
 * paragraph style. Most methods read Globals.Application.Selection, so their result depends on
 * where the cursor sits, and CreateTableSubHeaderRow builds on AddRow's placement of the
 * selection. Row numbering is checked and written across every continued part of a table, sharing
 * one counter, and skips the first row of each part and single-cell rows. Captions supplies
 * translated column headings with English default texts.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Word;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using TorlaRio.Core;
using TorlaRio.Core.Helpers;
using TorlaRio.Core.I18n;

using Forms = System.Windows.Forms;

using TorlaRio.FSPro.Word.Domain;

using TorlaRio.FSPro.Domain;
using TorlaRio.FSPro.Store;
using TorlaRio.FSPro.Enums;

using StyleNames = TorlaRio.FSPro.Domain.StyleNames;

namespace TorlaRio.FSPro.Word.Elements
{
  public class Table
  {
    public class TableStorage
    {
      public int RowIndex { get; set; }
      public int ColumnIndex { get; set; }
    }

    /// <summary>
    /// True only when FSTools judges the selection's range to be inside a content table.
    /// </summary>
    public static bool CanDeleteTable()
    {
      return FSTools.IsInContentTable(Globals.Application.Selection.Range);
    }

    /// <summary>
    /// The table type and the outer table are both read before Delete, because the deleted table
    /// object cannot be queried afterwards.
    /// </summary>
    public static void DeleteTable()
    {
      Microsoft.Office.Interop.Word.Table table = FSTools.GetCurrentSelection().Tables[1];
      Microsoft.Office.Interop.Word.Table outerTable = FSTools.GetOuterTable(table);

      var tableType = DocTagger.GetTableType(table);
      table.Delete();

      if (tableType == TableType.CaseTopic)
      {
        // is this the last digital case table?
        if (outerTable.NestingLevel == 1 && outerTable.Rows.Count > 1)
        {
          // check if digital case topic header is empty
          Cell c = outerTable.Rows[2].Cells.First();
          // Cell text carries trailing marker characters, so they are stripped before testing for
          // emptiness; an empty header cell then gives length 0 and its row is removed.
          string digitalCaseTopicHeaderText = c.Range.Text.TrimAndRemoveEndingChars(DocReader.EndingChars);

          if (digitalCaseTopicHeaderText.Length == 0)
          {
            c.Row.Delete();
          }
        }
      }

      // The block document is refreshed from the surviving outer table against the active outline.
      new DocReader().RefreshBlockDocument(outerTable, DocManager.Active.Outline);

      Globals.Application.ScreenRefresh();
    }

    /// <summary>
    /// Uses the same condition as CanDeleteTable.
    /// </summary>
    public static bool CanDeleteRow()
    {
      if (!Table.CanDeleteTable())
      {
        return false;
      }

      return true;
    }

    public static bool CanAddRow()
    {
      return FSTools.IsInContentTable(Globals.Application.Selection.Range);
    }

    public static void DeleteRow(bool renumberRows = false)
    {
      if (Globals.Application.Selection[WdInformation.wdWithInTable])
      {
        // Numbering is tested before the delete, while the selection is still in the row; null
        // (not a content table) and false both skip renumbering.
        var isNumbered = Table.IsNumbered(Globals.Application.Selection.Range);

        Globals.Application.Selection.Rows.Delete();
        // Moving up one line places the selection in the row above the deleted one, so
        // ApplyRowNumbers finds the same table.
        Globals.Application.Selection.MoveUp(WdUnits.wdLine, 1, WdMovementType.wdMove);

        Range rng = Globals.Application.Selection.Range;
        rng.Collapse();
        
        if (isNumbered == true)
          Table.ApplyRowNumbers(Globals.Application.Selection.Range);
      }
    }
    public static void AddRow(bool renumberRows = false)
    {
      Selection selection = Globals.Application.Selection;
      Microsoft.Office.Interop.Word.Table tbl = selection.Tables[1];
      TableType tableType = DocTagger.GetTableType(tbl);
      string tsTag = DocTagger.CheckTag(tbl);

      Bookmark bookmark = null;
      Range rng = null;
      // The first paragraph of cell (1,1) is scanned for a bookmark so it can be restored after
      // the row insert.
      Paragraph firstParagraph = tbl.Rows[1].Cells[1].Range.Paragraphs[1];
      // ShowHidden lets hidden bookmarks appear in the collection; it is reset once the bookmark
      // has been re-added.
      firstParagraph.Range.Bookmarks.ShowHidden = true;
      for (int i = 1; i <= firstParagraph.Range.Bookmarks.Count; i++)
      {
        Bookmark bm = firstParagraph.Range.Bookmarks[i];
        // Only a bookmark starting exactly at the paragraph start counts, and the first such match
        // wins.
        if (bm.Range.Start == firstParagraph.Range.Start)
        {
          bookmark = bm;
          // Duplicate keeps an independent copy of the position, which survives the bookmark's
          // deletion.
          rng = bm.Range.Duplicate;
          break;
        }
      }

      if (selection[WdInformation.wdWithInTable])
      {
        // In a sub-header row the selection is collapsed and moved down a line before inserting
        // above, so the new row sits directly beneath the sub-header rather than after the row
        // below it.
        if (selection.Range.Style.NameLocal == StyleNames.TableSubHeader.InvariantName)
        {
          selection.CollapseToStart(); // dafür sorgen, dass die Selection am Start ist
          selection.MoveDown();

          selection.InsertRowsAbove(1);
        }
        else
        {
          selection.InsertRowsBelow(1);
        }

        // After InsertRows the selection lies in the new row, so only that row is restyled.
        selection.Range.SetStyle(FSProStyles.Current.TableText);

        // if this is a dfinition or comparison table: format first column as title        
        if (tableType == TableType.Definition || tableType == TableType.Comparison)
        {
          // Definition and comparison tables get a centred first cell and, if present, a
          // left-aligned second cell.
          selection.Cells[1].Range.Paragraphs.Alignment = WdParagraphAlignment.wdAlignParagraphCenter;

          if (selection.Cells.Count > 1)
            selection.Cells[2].Range.Paragraphs.Alignment = WdParagraphAlignment.wdAlignParagraphLeft;
        }

        Range range = selection.Range;
        range.Collapse();     
      }

      // CaseTopic is the default when the table has no tag or is itself a CaseTopic table.
      var tableInfoType = InfoType.CaseTopic;

      if (!string.IsNullOrEmpty(tsTag))
      {
        // For a tag "A_B" the second part "B" is parsed as an InfoType name; a tag without '_'
        // makes ElementAt(1) throw, and a name that is not a member makes Enum.Parse throw.
        var split = tsTag.Split(new char[] { '_' });
        if (DocTagger.GetTableType(tbl) != TableType.CaseTopic)
        {
          tableInfoType = (InfoType) Enum.Parse(typeof(InfoType), split.ElementAt(1));
        }
      }

      // if there was a label, move it to the new row
      if (bookmark != null)
      {
        // The name is read first because the bookmark object is gone after Delete.
        string bookmarkName = bookmark.Name;
        bookmark.Delete();

        rng.Bookmarks.Add(bookmarkName);
      }
      firstParagraph.Range.Bookmarks.ShowHidden = false;

      // Tags are re-applied only when the table had a tag before the insert.
      if (!string.IsNullOrEmpty(tsTag))
        DocTagger.CheckAndSetType(tbl, tableInfoType, tableType);

      if (renumberRows && tbl != null)
      {
        Table.ApplyRowNumbers(tbl.Range);
      }
    }

    /// <summary>
    /// Gets the current contents table.
    /// </summary>
    public static Microsoft.Office.Interop.Word.Table GetCurrentContentsTable()
    {
      return Globals.Application.Selection.Range.Tables[1];
    }

    /// <summary>
    /// Returns null outside a content table; otherwise true only when every counted row starts with
    /// a number continuing the sequence. Example: first cells 1, 2, 3 give 3 of 3 rows, so true; 1,
    /// 3, 4 give only the first row, because 3 and 4 are not one above the counter 1, so false. Any
    /// start value is accepted, and zero counted rows give 0 == 0, true.
    /// </summary>
    public static bool? IsNumbered(Range rng)
    {
      if (!FSTools.IsInContentTable(rng))
      {
        return null;
      }

      Microsoft.Office.Interop.Word.Table tbl = rng.Tables[1];

      int? counter = null;

      // get continued tables
      Microsoft.Office.Interop.Word.Table[] continuedTables = DocContinuer.CheckAndGetContinuedTables(tbl);
      // Without continuation parts the table alone is checked.
      continuedTables = continuedTables == null ? new Microsoft.Office.Interop.Word.Table[] { tbl } : continuedTables;
      int numberedRows = 0;
      int rowsCount = 0;

      Array.ForEach(continuedTables, t =>
      {

        foreach (Row row in t.Rows)
        {
          if (row.Index == 1 || row.Cells.Count == 1)
          {
            continue;
          }

          rowsCount++;

          // test if this row was already numbered

          var cell1 = row.Cells[1];
          // Without the Multiline option, ^ anchors to the cell text's start, so at most one match
          // is returned.
          var match = Regex.Matches(cell1.Range.Text, @"^(?<num>\d+)");

          foreach (Match ma in match)
          {
            var numberString = ma.Groups["num"].Value;
            if (!string.IsNullOrEmpty(numberString))
            {
              int number;
              if (int.TryParse(numberString, out number))
              {

                if (counter == null)
                {
                  counter = number;
                  numberedRows++;
                }
                else
                {
                  // all rows are not counting the way
                  if (number - counter == 1)
                  {
                    numberedRows++;
                    counter++;
                  }
                }
              }
            }
          }
        }
      });

      return numberedRows == rowsCount;
    }

    /// <summary>
    /// Writes 1, 2, 3 … into the first cell of each counted row, continuing the count across
    /// continued table parts in order, and shows NumberingError outside a content table.
    /// </summary>
    public static void ApplyRowNumbers(Range rng)
    {
      if (!FSTools.IsInContentTable(rng))
      {
        DlgMessages.NumberingError.Show();
        return;
      }

      Microsoft.Office.Interop.Word.Table tbl = rng.Tables[1];

      int counter = 1;

      // get continued tables
      Microsoft.Office.Interop.Word.Table[] continuedTables = DocContinuer.CheckAndGetContinuedTables(tbl);
      continuedTables = continuedTables == null ? new Microsoft.Office.Interop.Word.Table[] { tbl } : continuedTables;

      Array.ForEach(continuedTables, t =>
      {
        foreach (Row row in t.Rows)
        {
          if (row.Index == 1 || row.Cells.Count == 1)
          {
            continue;
          }

          Range cell1 = row.Cells[1].Range;
          cell1.Paragraphs.First.Alignment = WdParagraphAlignment.wdAlignParagraphCenter;
          // The whole cell is cleared first so old content, including a previous number, is gone
          // before the post-incremented counter is written.
          cell1.Text = string.Empty;
          cell1.Paragraphs.First.Range.Text = counter++.ToString();
        }
      });
    }

    /// <summary>
    /// The incoming rng value is ignored; the method appends a row, merges it into one cell and
    /// returns a range collapsed to the end of the merged row after a paragraph is inserted.
    /// </summary>
    public static Range CreateOversizedCell(Range rng, Microsoft.Office.Interop.Word.Table tbl)
    {
      Row lastRow = tbl.Rows[tbl.Rows.Count];


      // insert a new row at the end of the table and merge the cells
      Row newRow = tbl.Rows.Add();
      Cell oldCell = newRow.Cells[newRow.Cells.Count];
      // The shading of the new row's last cell is read before Merge and reapplied to the merged
      // cell.
      WdColor oldColor = oldCell.Shading.BackgroundPatternColor;
      newRow.Cells.Merge();

      // set color
      newRow.Cells[1].Shading.BackgroundPatternColor = oldColor;

      rng = newRow.Range;
      rng.SetStyle(DocManager.Active.Styles.BlockText);
      rng.InsertParagraph();
      
      rng.CollapseToEnd();
      
      return rng;
    }

    /// <summary>
    /// Same as the other overload but copies no shading; rowIndex receives the new row's 1-based
    /// index.
    /// </summary>
    public static Range CreateOversizedCell(Range rng, Microsoft.Office.Interop.Word.Table tbl, out int rowIndex)
    {
      rowIndex = 0;

      Row lastRow = tbl.Rows[tbl.Rows.Count];


      // insert a new row at the end of the table and merge the cells
      Row newRow = tbl.Rows.Add();
      rowIndex = newRow.Index;
      newRow.Cells.Merge();
      rng = newRow.Range;
      rng.SetStyle(DocManager.Active.Styles.BlockText);      
      rng.InsertParagraph();

      rng.CollapseToEnd();

      return rng;
    }

    /// <summary>
    /// Extends copyrange by one paragraph for each paragraph of cell (1,2) of the first table that
    /// starts at or after rngStart. Example: with four paragraphs and rngStart at the second one's
    /// start, the end moves three times.
    /// </summary>
    internal static Range SelectToEndOfCell(Range cellrng, Range copyrange, int rngStart)
    {
      foreach (Paragraph item in cellrng.Tables.First().Cell(1, 2).Range.Paragraphs)
      {
        if (item.Range.Start >= rngStart)
        { 
          copyrange.MoveEnd(WdUnits.wdParagraph, 1);
        }
      }

      return copyrange;
    }

    public static void CreateTableSubHeaderRow()
    {
      if (!Table.CanAddRow())
      {
        FSTools.Error_MustbeinFSProTable();
        return;
      }

      bool selectionIsAlreadyInSubHeader = false;

      Range currentCellRng = FSTools.GetCurrentSelectionsRange();
      Microsoft.Office.Interop.Word.Table table = currentCellRng.Tables[1];

      // When the cursor is in the last row, a trailing row is added first and the selection moves
      // back up, so the sub-header is inserted before that row and never ends the table.
      if (currentCellRng.Rows.First.Index == table.Rows.Count)
      {
        Table.AddRow(false);

        Globals.Application.Selection.CollapseToStart();
        Globals.Application.Selection.MoveUp();
      }

      // In a sub-header already, AddRow inserts a plain row beneath it and no merge follows.
      if (Globals.Application.Selection.Range.Style.NameLocal == StyleNames.TableSubHeader.InvariantName)
        selectionIsAlreadyInSubHeader = true;

      Table.AddRow(false);

      if (!selectionIsAlreadyInSubHeader)
      {
        Selection selection = Globals.Application.Selection.CollapseToStart();
        // After AddRow the selection lies in the new row, whose cells are merged into one
        // sub-header cell.
        Row row = selection.Rows[selection.Rows.Count];
        row.Cells.Merge();
        row.Range.Style = DocManager.Active.Styles.TableSubHeader;
        Color? color = DocManager.Active.Styles.TableSubHeaderColor;
        // Without a configured sub-header colour the row is shaded white.
        row.Shading.BackgroundPatternColor = (WdColor)(color.HasValue ? color.Value.ToHexInt() : (int)WdColor.wdColorWhite);
      }
    }

    /// <summary>
    /// Cells are visited in document order; header-style cells get the header colour only until the
    /// first cell that is not header style, after which all cells get the sub-header or content
    /// colour. Unset colours become wdColorAutomatic, and only each cell's first paragraph is
    /// tested.
    /// </summary>
    public static void SetTableColors(Microsoft.Office.Interop.Word.Table table)
    {
      bool bodyText = false;

      WdColor headerColor = (WdColor)(DocManager.Active.Styles.TableHeaderColor.HasValue ? DocManager.Active.Styles.TableHeaderColor.Value.ToHexInt() : (int)WdColor.wdColorAutomatic);
      WdColor subHeaderColor = (WdColor)(DocManager.Active.Styles.TableSubHeaderColor.HasValue ? DocManager.Active.Styles.TableSubHeaderColor.Value.ToHexInt() : (int)WdColor.wdColorAutomatic);
      WdColor contentColor = (WdColor)(DocManager.Active.Styles.TableContentColor.HasValue ? DocManager.Active.Styles.TableContentColor.Value.ToHexInt() : (int)WdColor.wdColorAutomatic);

      foreach (Cell c in table.Range.Cells)
      {
        Paragraph paragraph = c.Range.Paragraphs[1];

        if (paragraph.Range.IsOfStyle(StyleNames.TableHeaderText) && bodyText == false)
          c.Shading.BackgroundPatternColor = headerColor;
        else
        {
          bodyText = true;

          if (paragraph.Range.IsOfStyle(StyleNames.TableSubHeader))
          {
            c.Shading.BackgroundPatternColor = subHeaderColor;
          }
          else
          {
            c.Shading.BackgroundPatternColor = contentColor;
          }
        }
      }
    }

    public static class Captions
    {
      /// <summary>
      /// The translation key is FSProTable.ColumnKeyPrefix plus the name, and text is passed as the
      /// default; each property access looks the translation up again.
      /// </summary>
      private static string Get(string name, string text)
      {
        return TranslationHelper.GetTranslation(FSProTable.ColumnKeyPrefix + name, text);
      }

      public static string Step
      {
        get { return Get("Step", "Step"); }
      }
      public static string Action
      {
        get { return Get("Action", "Action"); }
      }
      public static string Stage
      {
        get { return Get("Stage", "Stage"); }
      }
      public static string Description
      {
        get { return Get("Description", "Description"); }
      }

      // List (CaseOverview)
      public static string If
      {
        get { return Get("If", "If ..."); }
      }
      public static string Then
      {
        get { return Get("Then", "Then ..."); }
      }

      // CaseTopic
      public static string When
      {
        get { return Get("When", "When ..."); }
      }

      // Hint (CaseOverView)
      public static string Part
      {
        get { return Get("Part", "Part"); }
      }
      public static string Function
      {
        get { return Get("Function", "Function"); }
      }

      // Comparison
      public static string Topic
      {
        get { return Get("Topic", "Topic"); }
      }

      public static string SeePage
      {
        get { return Get("SeePage", "See Page"); }
      }
    }
  }

}
