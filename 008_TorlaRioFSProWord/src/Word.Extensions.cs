/*
 * Extension helpers over the Word interop object model that the add-in's document logic calls to
 * read and change ranges, paragraphs, tables and selections. Most style checks go through
 * GetStyleName, which reads a range's local style name, falls back to its first character, sets
 * the shared IsGettingStyle flag and runs any pending selection change of WordHandler. Style names
 * are compared with StyleNames constants to spot headings, block lines and table styles, and
 * FindNearest walks paragraphs until one of them matches. Document elements are tied to Word by
 * the Paragraph kept in their Tag, and SetBoundRanges derives an element's start and end ranges
 * from that paragraph and from its last descendant. Other helpers read a range's Open XML package,
 * copy table rows, find the text shown in the focused window and select a heading through its
 * bookmark.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Automation;
using Microsoft.Office.Interop.Word;
using DocumentFormat.OpenXml.Packaging;
using TorlaRio.FSPro.Domain;
using TorlaRio.FSPro.Enums;
using TorlaRio.FSPro.Store;
using TorlaRio.FSPro.Word.Domain;
using TorlaRio.Core;
using TorlaRio.Core.Helpers;

namespace TorlaRio.FSPro.Word
{
    public static class WordExtensions
    {
        /// <summary>
        /// Set to true only while GetStyleName or GetInvariantStyleName reads a style, and reset in
        /// their finally blocks, so it is false again even when the style read throws.
        /// </summary>
        public static bool IsGettingStyle { get; private set; }

        #region Range
        /// <summary>
        /// Any exception from Delete is logged through LogHelper.Error with its last argument true
        /// and not rethrown, so the caller carries on with the range still in place.
        /// </summary>
        public static void TryDeleteRange(this Range range)
        {
            try
            {
                range.Delete();
            }
            catch (Exception ex)
            {
                LogHelper.Error("Cannot remove range", ex, true);
            }
        }

        /// <summary>
        /// Steps one paragraph at a time from rng, backward or forward, and stops at the first
        /// paragraph whose style is limitTo or one of styles. It returns that paragraph, or the
        /// paragraph before it when previousWhenForward is set on a forward search. If the walk
        /// runs off the document, the result is null, or, with returnNonNull, the last paragraph
        /// passed over (rng itself when none was). Example: searching forward from a block label
        /// with limitTo BlockLine returns the next BlockLine paragraph.
        /// </summary>
        public static Range FindNearest(this Range rng, bool backward, bool returnNonNull, bool previousWhenForward, StyleName limitTo, params StyleName[] styles)
        {
            var lastGood = rng;
            while (rng != null)
            {
                // Previous and Next with wdParagraph give null at the document's start or end,
                // which is what ends the walk without a match.
                rng = backward ? rng.Previous(WdUnits.wdParagraph, 1) : rng.Next(WdUnits.wdParagraph, 1);
                if (rng == null)
                {
                    return returnNonNull ? lastGood : null;
                }
                // A null limitTo means no limit; a limitTo match ends the walk just as a styles
                // match does, on the matching paragraph.
                if (limitTo != null && rng.GetStyleName() == limitTo)
                {
                    break;
                }
                if (rng.IsOneOfStyles(styles))
                {
                    break;
                }
                // lastGood trails the walk, holding the last paragraph that matched nothing, for
                // the returnNonNull fallback.
                lastGood = rng;
            }
            // Reached only after a match, so rng is not null here.
            return previousWhenForward && !backward ? rng.Previous(WdUnits.wdParagraph, 1) : rng;
        }

        public static void SetStyle(this Paragraph para, Style style)
        {
            para.set_Style(style);
        }

        public static void SetStyle(this Range rng, Style style)
        {
            rng.set_Style(style);
        }

        /// <summary>
        /// Sets the style by its name string rather than by a Style object.
        /// </summary>
        public static void SetStyle(this Range rng, StyleName style)
        {
            rng.set_Style(style.Name);
        }

        public static void SetStyle(this Selection sel, Style style)
        {
            sel.set_Style(style);
        }

        /// <summary>
        /// Adds a paragraph after the range and moves the range to the start of the paragraph
        /// that follows it.
        /// </summary>
        public static Range InsertParaAfterAndMove(this Range rng)
        {
            rng.InsertParagraphAfter();
            // InsertParagraphAfter extends rng over the new paragraph mark, so collapsing to its
            // end leaves an insertion point after that mark; the same Range object is returned.
            return rng.CollapseToEnd();
        }

        public static void InsertNewPage(this Selection sel)
        {
            sel.InsertBreak(WdBreakType.wdPageBreak);
        }

        /// <summary>
        /// The body of the range's package as plain XML: element and attribute names without the
        /// "w:" prefix and no namespace declarations, as WMLReader reads paragraphs and runs.
        /// </summary>
        public static string GetBodyXml(this Range rng)
        {
            // WordOpenXML gives the range as a Flat OPC string, which the Open XML SDK loads into
            // an in-memory package that is disposed at the end of the using block.
            using (var package = WordprocessingDocument.FromFlatOpcString(rng.WordOpenXML))
            {
                var body = package.MainDocumentPart.Document.Body.OuterXml;
                // Removes every namespace declaration, default or prefixed, together with its
                // leading space.
                body = System.Text.RegularExpressions.Regex.Replace(body, " xmlns(:\\w+)?=\"[^\"]*\"", string.Empty);
                // Then drops the w: prefix from opening tags, closing tags and attributes, so <w:p
                // w:rsidR="1"> becomes <p rsidR="1">; other prefixes stay as they are.
                return body.Replace("<w:", "<").Replace("</w:", "</").Replace(" w:", " ");
            }
        }

        /// <summary>
        /// The first image of the range's package, or null when it holds none.
        /// </summary>
        public static Image GetMediaImage(this Range rng)
        {
            using (var package = WordprocessingDocument.FromFlatOpcString(rng.WordOpenXML))
            {
                // Only the image parts of the main document part are looked at, and only the first
                // of them.
                var part = package.MainDocumentPart.ImageParts.FirstOrDefault();
                if (part == null) return null;
                // The Bitmap copy is made while the stream is still open, so the returned image
                // does not depend on the stream or package disposed when these blocks end.
                using (var stream = part.GetStream())
                    return new Bitmap(Image.FromStream(stream));
            }
        }

        public static string GetStyleName(this Paragraph para)
        {
            return para.Range.GetStyleName();
        }

        /// <summary>
        /// Gives 0 for a paragraph outside any list, that is, one whose ListFormat has no
        /// ListTemplate; otherwise Word's 1-based list level.
        /// </summary>
        public static int ListLevel(this Paragraph para)
        {
            var listFormat = para.Range.ListFormat;
            if (listFormat == null || listFormat.ListTemplate == null)
            {
                return 0;
            }
            else
            {
                return para.Range.ListFormat.ListLevelNumber;
            }
        }

        /// <summary>
        /// True only when the paragraph is in a list whose template is outline numbered; bulleted
        /// or single-level lists give false.
        /// </summary>
        public static bool WithNumberedStyle(this Paragraph para)
        {
            if (para.Range.ListFormat.ListTemplate == null)
            {
                return false;
            }
            if (!para.Range.ListFormat.ListTemplate.OutlineNumbered)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The Tag must hold the Paragraph stored by SetAssociatedPara, or the cast throws; the
        /// range is read anew from the paragraph on each call.
        /// </summary>
        public static Range GetAssociatedRange(this DocElement el)
        {
            return (Range)((Paragraph)el.Tag).Range;
        }

        public static void SetAssociatedPara(this DocElement el, Paragraph para)
        {
            el.Tag = para;
        }

        public static bool IsEOR(this Range rng)
        {
            // Works on a duplicate so the caller's range is not collapsed; the result tells
            // whether the position at rng's end is a table end-of-row mark.
            var rng2 = rng.Duplicate;
            rng2.CollapseToEnd();
            return rng2.IsEndOfRowMark;
        }

        /// <summary>
        /// Returns the name in the user's Word language (NameLocal). When the range gives no Style
        /// object, as with a span over several styles, the style of its first character is used;
        /// with neither, the result is null.
        /// </summary>
        public static string GetStyleName(this Range rng)
        {
            try
            {
                IsGettingStyle = true;
                Style s = rng.get_Style() as Style;
                if (s == null && rng.Characters.Count > 0)
                {
                    s = rng.Characters[1].get_Style() as Style;
                }

                // Any selection change WordHandler has held back is carried out here, while
                // IsGettingStyle is still true.
                if (WordHandler.IsPendingSelectionChange)
                {
                    WordHandler.DoSelectionChange();
                }

                return s == null ? null : s.NameLocal;
            }
            finally
            {
                IsGettingStyle = false;
            }
        }
        
        /// <summary>
        /// Reads the style the same way as GetStyleName, with the same first-character fallback,
        /// flag handling and pending selection change.
        /// </summary>
        public static string GetInvariantStyleName(this Range rng)
        {
            try
            {
                IsGettingStyle = true;
                Style s = rng.get_Style() as Style;
                if (s == null && rng.Characters.Count > 0)
                {
                    s = rng.Characters[1].get_Style() as Style;
                }

                if (WordHandler.IsPendingSelectionChange)
                {
                    WordHandler.DoSelectionChange();
                }

                return s == null ? null : s.NameLocal;
            }
            finally
            {
                IsGettingStyle = false;
            }
        }

        public static bool IsEmpty(this Range rng)
        {
            // A range of one character or none counts as empty; for a paragraph range that one
            // character is its mark, so a paragraph holding only its mark is empty.
            return rng.Characters.Count < 2;
        }

        public static bool HasText(this Range rng)
        {
            string text = rng.Text;
            // False only for these exact texts: a lone space, a paragraph mark, an end-of-cell
            // mark or that mark followed by a space; anything else, an empty string included,
            // counts as text.
            return text != " " && text != "\r" && text != "\r\a" && text != "\r\a ";
        }

        public static bool IsOfStyle(this Range rng, StyleName style)
        {
            return rng.GetStyleName() == style;
        }

        public static bool IsOneOfStyles(this Range rng, params StyleName[] styles)
        {
            // The name is read once and compared with each entry; an empty styles array gives
            // false.
            string name = rng.GetStyleName();
            return styles.Any(x => name == x);
        }

        public static bool IsHeading(this Range rng)
        {
            return rng.IsOneOfStyles(StyleNames.AllHeadings);
        }

        /// <summary>
        /// Null when the range's style is not one of AllHeadings.
        /// </summary>
        public static StyleName StyleIfHeading(this Range rng)
        {
            var name = rng.GetStyleName();
            return StyleNames.AllHeadings.FirstOrDefault(x => x.Name == name);
        }

        public static StyleName StyleIfHeading(string name)
        {
            return StyleNames.AllHeadings.FirstOrDefault(x => x.Name == name);
        }

        public static Headings HeadingFromStyle(this Range rng)
        {
            var name = rng.GetStyleName();
            // First throws when the range is not in a heading style, so call this only after
            // IsHeading or StyleIfHeading has matched.
            var r = StyleNames.AllHeadings.First(x => x.Name == name);
            return StyleNames.GetHeading(r);
        }

        /// <summary>
        /// Returns the first paragraph in the range that is a heading
        /// </summary>
        /// <param name="rng"></param>
        /// <returns></returns>
        public static Paragraph IsAnyParagraphAHeading(this Range rng)
        {
            // Paragraphs are checked in document order; null when none is in a heading style.
            return rng.Paragraphs.Cast<Paragraph>().FirstOrDefault(x => x.Range.IsHeading());
        }

        /// <summary>
        /// Word reports Bold and Italic as -1 when the whole range has the format and as another
        /// value when none or only part of it has, so a mixed range counts as neither. Underline
        /// counts when it is anything but none, the mixed value included. Example: bold underlined
        /// text gives "BU", plain text an empty string.
        /// </summary>
        public static string GetTextStyle(this Range rng)
        {
            bool italic = rng.Italic == -1;
            bool bold = rng.Bold == -1;
            bool underline = rng.Underline != WdUnderline.wdUnderlineNone;
            return (bold ? "B" : String.Empty) + (italic ? "I" : String.Empty) + (underline ? "U" : String.Empty);
        }

        public static List<string> GetStylesUsed(this Range rng)
        {
            // One entry per distinct style name, in the order each first appears; a paragraph with
            // no readable style adds null.
            return rng.Paragraphs.Cast<Paragraph>().Select(x => x.GetStyleName()).Distinct().ToList();
        }
        #endregion

        #region Paragraph
        public static Paragraph GetFirstParagraph(this Range rng)
        {
            // Word collections are 1-based, so index 1 is the first paragraph and Count the last.
            return rng.Paragraphs[1];
        }

        public static Paragraph GetLastParagraph(this Range rng)
        {
            return rng.Paragraphs[rng.Paragraphs.Count];
        }

        /// <summary>
        /// Takes the page of rng's active end and walks back from rng's first paragraph while each
        /// previous paragraph ends on that page or later. It stops at the document start or at the
        /// first paragraph ending on an earlier page. Example: rng on page 5 whose three previous
        /// paragraphs end on pages 5, 5 and 4 gives the second of those, counting back.
        /// </summary>
        public static Paragraph GetFirstParagraphOfPage(this Range rng)
        {
            var par = GetFirstParagraph(rng);
            int page = (int)rng.Information[WdInformation.wdActiveEndPageNumber];
            int pageP = page;
            while (true)
            {
                var prev = par.Range.Previous(WdUnits.wdParagraph, 1);
                if (prev == null)
                {
                    break;
                }

                pageP = (int)prev.Information[WdInformation.wdActiveEndPageNumber];
                if (pageP < page)
                {
                    break;
                }

                par = GetFirstParagraph(prev);
            }
            return par;
        }

        public static Paragraph GetParagraphOfText(this Range rng, string text)
        {
            // Contains is an ordinal, case-sensitive test; null when no paragraph holds the text.
            return rng.Paragraphs.Cast<Paragraph>().FirstOrDefault(x => x.Range.Text.Contains(text));
        }
        #endregion

        #region Cell
        public static bool SameAs(this Cell c1, Cell c2)
        {
            // Compares positions only, so cells at the same row and column of two different tables
            // also count as the same.
            return c1.ColumnIndex == c2.ColumnIndex && c1.RowIndex == c2.RowIndex;
        }
        #endregion

        #region List extensions
        public static Table First(this Microsoft.Office.Interop.Word.Tables list)
        {
            return list[1];
        }

        public static Row FirstRow(this Microsoft.Office.Interop.Word.Table tbl)
        {
            return tbl.Rows.First;
        }

        public static Cell First(this Microsoft.Office.Interop.Word.Cells list)
        {
            return list[1];
        }
        #endregion

        #region Table
        public static float GetWidth(this Microsoft.Office.Interop.Word.Table table)
        {
            var width = 0f;

            // Follows Cell.Next from cell (1,1), which runs across rows, and stops at the first
            // cell of row 2 or at the table's end. Example: first-row cells of 100, 150 and 200
            // points give 450.
            for (Cell cell = table.Cell(1, 1); cell != null && cell.RowIndex == 1; cell = cell.Next)
            {
                width += cell.Width;
            }
            return width;
        }

        public static Range RemoveEOR(this Range rng)
        {
            // The end-of-cell mark is a single character whose Text reads as \r\a; moving End back
            // by one drops it from the range in place.
            bool finished = rng.Characters.Last.Text == "\r\a";
            if (finished)
            {
                rng.End += -1;
            }
            // Recurses while the new last character is again such a mark, so trailing marks of
            // several cells are all trimmed before the range is returned.
            return rng.Characters.Last.Text == "\r\a" ? RemoveEOR(rng) : rng;
        }

        /// <summary>
        /// Moves rng's end back, in place, while its text ends in \r, \n or \a. Returns true once
        /// it no longer does, or false when a 101st step is needed.
        /// </summary>
        public static bool PureTextRange(this Range rng)
        {
            var id = 0;
            while (rng.Text.EndsWith("\r") || rng.Text.EndsWith("\n") || rng.Text.EndsWith("\a"))
            {
                rng.MoveEndCharacterBack();
                id++;
                if (id > 100)
                {
                    return false;
                }
            }
            return true;
        }

        public static Table Last(this Microsoft.Office.Interop.Word.Tables list)
        {
            return list[list.Count];
        }

        /// <summary>
        /// Follows Cell.Next from the first cell through every row, so the result is the range of
        /// the last cell of the last row.
        /// </summary>
        public static Range GetLastCell(this Microsoft.Office.Interop.Word.Table tbl)
        {
            var lastCell = tbl.Cell(1, 1);
            while (lastCell.Next != null)
            {
                lastCell = lastCell.Next;
            }
            return lastCell.Range;
        }

        public static Cell GetLastCellFromTable(this Microsoft.Office.Interop.Word.Table tbl)
        {
            var lastCell = tbl.Cell(1, 1);
            while (lastCell.Next != null)
            {
                lastCell = lastCell.Next;
            }
            return lastCell;
        }

        /// <summary>
        /// Takes the paragraph after the table's last cell; when that is an empty Normal paragraph
        /// it is passed over and the one after it returned.
        /// </summary>
        public static Range GetFirstParaAfterLastCell(this Microsoft.Office.Interop.Word.Table tbl)
        {
            var rngLast = GetLastCell(tbl);
            Range rngAfter = rngLast.Next(WdUnits.wdParagraph);
            if (rngAfter.IsOfStyle(StyleNames.Normal) && rngAfter.IsEmpty())
            {
                rngAfter = rngAfter.Next(WdUnits.wdParagraph);
            }
            return rngAfter;
        }

        /// <summary>
        /// While the table is nested, takes the first table of the paragraph after its last cell,
        /// and repeats until that table's nesting level is 1.
        /// </summary>
        public static Microsoft.Office.Interop.Word.Table GetTablesBlockTable(this Microsoft.Office.Interop.Word.Table tbl, Range pageRange)
        {
            while (tbl.NestingLevel > 1)
            {
                var rng = tbl.GetFirstParaAfterLastCell();
                tbl = rng.Tables.First();
            }
            return tbl;
        }

        public static bool HasNestedTables(this Microsoft.Office.Interop.Word.Table tbl)
        {
            return tbl.Tables.Count > 0;
        }

        public static int NestedTablesCount(this Microsoft.Office.Interop.Word.Table tbl)
        {
            return tbl.Tables.Count;
        }
        #endregion

        public static void SelectStart(this Range rng)
        {
            var rng2 = rng.Duplicate;
            // Setting both ends to rng.Start collapses the duplicate to rng's start, so only the
            // selection moves and rng keeps its extent.
            rng2.Start = rng2.End = rng.Start;
            rng2.Select();
        }

        public static void FSPaste(this Selection sel)
        {
            var duplicated = sel.Range.Duplicate;
            // MoveEnd returns how many characters the end actually moved, which is 0 at the end of
            // the document; only a move that happened is undone after the paste.
            var moveEnd = duplicated.MoveEnd(Count: 1);

            string wordXmlBefore = sel.Range.WordOpenXML;
            sel.Paste();
            string wordXmlAfter = sel.Range.WordOpenXML;

            if (moveEnd != 0)
            {
                duplicated.MoveEnd(Count: -1);
            }

            // The duplicate, whose bounds Word adjusts as the paste changes the text, is what the
            // active document's styles then fix.
            DocManager.Active.Styles.FixRange(duplicated);

        }

        public static bool HasCharacters(this Document doc)
        {
            // Stops at the first element yielded instead of reading Count, so the result is true
            // as soon as Characters yields anything.
            var c = doc.Characters;
            bool hasAny = false;
            // ReSharper disable once UnusedVariable
            foreach (var el in c)
            {
                hasAny = true;
                break;
            }
            return hasAny;
        }

        public static Table HasTable(this Cell c)
        {
            // Returns the cell's first nested table, or null when it holds none.
            return c.Tables.Count > 0 ? c.Tables.First() : null;
        }

        /// <summary>
        /// Appends a row to rows and copies row into it: cell count and widths, each cell's
        /// formatted text without its end-of-cell mark, its style and paragraph alignments, and a
        /// bullet or numbered list style on the last paragraph. The new row is returned.
        /// </summary>
        public static Row CopyInto(this Microsoft.Office.Interop.Word.Rows rows, Row row)
        {
            Row resultRow = rows.Add();

            // Only when the new row is short of cells does its first cell take the source's first
            // width, and the TableContentColor shading when the source cell starts in TableText
            // and a color is set.
            if (resultRow.Cells.Count < row.Cells.Count)
            {
                resultRow.Cells.First().Width = row.Cells.First().Width;

                if (row.Cells.First().Range.Paragraphs.First.Range.IsOfStyle(StyleNames.TableText) && DocManager.Active.Styles.TableContentColor != null)
                {
                    resultRow.Cells.First().Shading.BackgroundPatternColor = (WdColor)DocManager.Active.Styles.TableContentColor.Value.ToHexInt();
                }
            }
            // Cells are then added one by one, each taking the width and shading rule of the
            // source cell at the same index. Example: a new 2-cell row copying a 4-cell row gets
            // cells 3 and 4 added.
            while (resultRow.Cells.Count < row.Cells.Count)
            {
                resultRow.Cells.Add();
                resultRow.Cells[resultRow.Cells.Count].Width = row.Cells[resultRow.Cells.Count].Width;
                if (row.Cells[resultRow.Cells.Count].Range.Paragraphs.First.Range.IsOfStyle(StyleNames.TableText) && DocManager.Active.Styles.TableContentColor != null)
                {
                    resultRow.Cells[resultRow.Cells.Count].Shading.BackgroundPatternColor = (WdColor)DocManager.Active.Styles.TableContentColor.Value.ToHexInt();
                }
            }
            for (int i = 1; i <= resultRow.Cells.Count; i++)
            {
                // When the new row has more cells than the source, the extra cells are left as
                // they are.
                if (row.Cells.Count < i)
                {
                    continue;
                }
                var origRange = row.Cells[i].Range;
                var newRange = resultRow.Cells[i].Range;

                object unit = WdUnits.wdCharacter;
                object minus1 = -1;
                // Moves the source range's end back one character so its end-of-cell mark is not
                // copied.
                origRange.MoveEnd(ref unit, ref minus1);

                // The style is read before the text is copied and reapplied to the whole new cell
                // range afterwards, only when the source range reports one.
                var style = origRange.FormattedText.get_Style();
                newRange.FormattedText = origRange.FormattedText;
                if (style != null)
                {
                    newRange.set_Style(style);
                    try
                    {
                        // Alignments are copied by paragraph index; any exception ends the copying
                        // and is swallowed, leaving the remaining paragraphs unchanged.
                        for (int j = 1; j <= origRange.Paragraphs.Count; j++)
                        {
                            newRange.Paragraphs[j].Alignment = origRange.Paragraphs[j].Alignment;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                // When the source cell's last paragraph is in a style whose local name begins with
                // "Bullet Text" or "Numbered List" and the copy's last paragraph is not, the
                // copy's last paragraph takes the source's style.
                if ((origRange.GetLastParagraph().get_Style().NameLocal.StartsWith("Bullet Text") && !newRange.GetLastParagraph().get_Style().NameLocal.StartsWith("Bullet Text")) ||
                    (origRange.GetLastParagraph().get_Style().NameLocal.StartsWith("Numbered List") && !newRange.GetLastParagraph().get_Style().NameLocal.StartsWith("Numbered List")))
                {
                    Style lastStyle = origRange.GetLastParagraph().get_Style();
                    newRange.GetLastParagraph().set_Style(lastStyle);
                }
            }
            return resultRow;
        }

        public static int GetRowIndex(this Range rng)
        {
            // 1-based row of the range's start, read from Information and cast to int.
            return (int)rng.Information[WdInformation.wdStartOfRangeRowNumber];
        }

        public static int GetColumnIndex(this Range rng)
        {
            return (int)rng.Information[WdInformation.wdStartOfRangeColumnNumber];
        }

        public static int TableNestedLevel(this Range rng)
        {
            // 0 outside any table; otherwise the nesting level of the range's first table, 1 for a
            // top-level table and 2 for one inside another table's cell.
            Table tbl = rng.Tables.Count > 0 ? rng.Tables.First() : null;
            if (tbl == null)
            {
                return 0;
            }
            return tbl.NestingLevel;
        }

        public static bool IsInFirstCellOfTable(this Range rng)
        {
            if (!rng.IsInTable())
            {
                return false;
            }
            // Checked only after the range is known to be in a table.
            return rng.GetColumnIndex() == 1 && rng.GetRowIndex() == 1;
        }

        public static bool IsInTable(this Range rng)
        {
            return (bool)rng.Information[WdInformation.wdWithInTable];
        }

        public static bool IsInLevelTable(this Range rng)
        {
            // True only inside a table that sits in another table's cell.
            return rng.TableNestedLevel() > 1;
        }

        /// <summary>
        /// Collects the distinct Headings values of all paragraphs in order of first use, skipping
        /// paragraphs with no heading style and those in MapTitleContinued. It stops early once
        /// every enum value has been found. Example: heading paragraphs that map to A, B and A give
        /// [A, B].
        /// </summary>
        public static List<Headings> HeadingsInUse(this Document doc)
        {
            var headings = ListHelper.GetEnumValues<Headings>();
            var result = new List<Headings>();

            foreach (Paragraph paragraph in doc.Range().Paragraphs)
            {
                StyleName name = paragraph.Range.StyleIfHeading();
                if (name == null || name == StyleNames.MapTitleContinued)
                {
                    continue;
                }

                var heading = StyleNames.GetHeading(name);
                if (result.Contains(heading))
                {
                    continue;
                }

                result.Add(heading);
                if (result.Count == headings.Count)
                {
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Whether the name is taken by one of the fixed FS Pro styles, which every attached
        /// document carries, so no style of the user's may have it.
        /// </summary>
        public static bool IsStyleBuiltin(this Document doc, string name)
        {
            return StyleNames.IsBuiltin(name);
        }

        /// <summary>
        /// The name of the heading's style after the prefix: whole, aliases included, or only the
        /// part that style reference fields name; a heading with no style of its own gives its
        /// enum name.
        /// </summary>
        public static string ToString(this Headings heading, string prefix, bool whole)
        {
            string name;
            if (!DocState.StyleHeadingsMap.TryGetValue(heading, out name))
                return prefix + heading;
            return prefix + (whole ? name : DocState.GetCleanStyleName(name));
        }

        public static bool IsUndeleted(this Document doc)
        {
            // True while the document is still among the application's open Documents, matched by
            // reference equality.
            return Globals.Application.Documents.Cast<Document>().Any(x => x == doc);
        }

        public static bool IsHeaderRow(this Row row)
        {
            // Looks only at the first cell: the row is a header row when that cell's style has
            // TableHeaderText as its local name.
            var style = (Style)row.Cells[1].Range.get_Style();
            return style != null && style.NameLocal == StyleNames.TableHeaderText;
        }
        public static Range CollapseToEnd(this Range range)
        {
            // Collapses in place and returns the same object, so calls can be chained.
            range.Collapse(WdCollapseDirection.wdCollapseEnd);
            return range;
        }

        public static Range CollapseToStart(this Range range)
        {
            range.Collapse(WdCollapseDirection.wdCollapseStart);
            return range;
        }

        public static Selection CollapseToEnd(this Selection sel)
        {
            sel.Collapse(WdCollapseDirection.wdCollapseEnd);
            return sel;
        }

        public static Selection CollapseToStart(this Selection sel)
        {
            sel.Collapse(WdCollapseDirection.wdCollapseStart);
            return sel;
        }

        public static void MoveEndCharacterBack(this Range range)
        {
            // A count of -1 with wdCharacter moves the end one character back and keeps the start.
            range.MoveEnd(WdUnits.wdCharacter, -1);
        }

        public static Range MoveDown(this Range range)
        {
            // Moves the end forward by one paragraph unit and collapses there, leaving an empty
            // range at the new end.
            range.MoveEnd(WdUnits.wdParagraph);
            range.CollapseToEnd();
            return range;
        }

        public static bool IsBlockTable(this Microsoft.Office.Interop.Word.Table tbl)
        {
            // A table counts as a block when its cell (1,1) is in the BlockLabel style.
            var cell = tbl.Cell(1, 1);
            return cell.Range.GetStyleName() == StyleNames.BlockLabel;
        }

        public static bool IsMapTitle(this Range rng)
        {
            var style = (Style)rng.get_Style();
            return style.NameLocal == StyleNames.MapTitle;
        }

        public static ElementType GetElementType(this DocParentElement elm)
        {
            // Matches the runtime class's short name; any name not listed, Table included, maps to
            // ElementType.Table.
            var type = elm.GetType().Name;
            switch (type)
            {
                case "Part":
                    return ElementType.Part;
                case "Chapter":
                    return ElementType.Chapter;
                case "Section":
                    return ElementType.Section;
                case "Map":
                    return ElementType.Map;
                case "Block":
                    return ElementType.Block;
                default:
                    return ElementType.Table;
            }
        }

        /// <summary>
        /// Dispatches on the runtime class name; for any other class both ranges are set to null.
        /// </summary>
        public static void SetBoundRanges(this DocParentElement elm, out Range startRange, out Range endRange)
        {
            var type = elm.GetType().Name;
            switch (type)
            {
                case "Part":
                    SetBoundRangesForPart(elm, out startRange, out endRange);
                    break;
                case "Chapter":
                    SetBoundRangesForChapter(elm, out startRange, out endRange);
                    break;
                case "Section":
                    SetBoundRangesForSection(elm, out startRange, out endRange);
                    break;
                case "Map":
                    SetBoundRangesForMap(elm, out startRange, out endRange);
                    break;
                case "Block":
                    SetBoundRangesForBlock(elm, out startRange, out endRange);
                    break;
                default:
                    startRange = null; endRange = null;
                    break;
            }
        }

        /// <summary>
        /// Part, Chapter, Section and Map bounds are found the same way: the start is the element's
        /// own paragraph range and the end comes from SetRangeForLastChild.
        /// </summary>
        public static void SetBoundRangesForPart(this DocParentElement elm, out Range startRange, out Range endRange)
        {
            startRange = elm.GetAssociatedRange();
            SetRangeForLastChild(elm, out endRange);
        }

        public static void SetBoundRangesForChapter(this DocParentElement elm, out Range startRange, out Range endRange)
        {
            startRange = elm.GetAssociatedRange();
            SetRangeForLastChild(elm, out endRange);
        }

        public static void SetBoundRangesForSection(this DocParentElement elm, out Range startRange, out Range endRange)
        {
            startRange = elm.GetAssociatedRange();
            SetRangeForLastChild(elm, out endRange);
        }

        public static void SetBoundRangesForMap(this DocParentElement elm, out Range startRange, out Range endRange)
        {
            startRange = elm.GetAssociatedRange();
            SetRangeForLastChild(elm, out endRange);
        }

        public static void SetBoundRangesForBlock(this DocParentElement elm, out Range startRange, out Range endRange)
        {
            // A block's bounds are the nearest BlockLine paragraphs before and after its own
            // paragraph, passed as limitTo; either is null when no BlockLine lies in that
            // direction, since returnNonNull is false.
            var rng = elm.GetAssociatedRange();
            startRange = rng.FindNearest(true, false, false, StyleNames.BlockLine);
            endRange = rng.FindNearest(false, false, false, StyleNames.BlockLine);
        }

        public static void Hide(this Range range)
        {
            // Word's Font.Hidden takes 1 for hidden and 0 for shown.
            range.Font.Hidden = 1;
        }

        public static void UnHide(this Range range)
        {
            range.Font.Hidden = 0;
        }

        /// <summary>
        /// A parent ends where its deepest last descendant, as GetLastChild finds it, ends; that
        /// child's start bound is discarded. Example: a chapter whose last section ends in a block
        /// takes that block's following BlockLine.
        /// </summary>
        public static void SetRangeForLastChild(this DocParentElement elm, out Range endRange)
        {
            var child = elm.GetLastChild();
            Range s;
            child.SetBoundRanges(out s, out endRange);
        }

        /// <summary>
        /// Descends through the last child at each level and stops at a child with no children or
        /// whose class is named Block; an element with no children returns itself.
        /// </summary>
        public static DocParentElement GetLastChild(this DocParentElement elm)
        {
            if (!elm.HasChildren)
            {
                return elm;
            }
            var lastChild = elm;
            var children = elm.Children;
            while (true)
            {
                lastChild = (DocParentElement)children.Last();
                if (!lastChild.HasChildren)
                {
                    break;
                }
                var type = lastChild.GetType().Name;
                if (type == "Block")
                {
                    break;
                }
                children = lastChild.Children;
            }
            return lastChild;
        }

        public static void HideTheLastElement(this Range range)
        {
            // For a range in BlockLine style, a paragraph is added after it in the current Normal
            // style, and InsertParagraphAfter widens the range over it, so it is hidden too.
            if (range.IsOfStyle(StyleNames.BlockLine))
            {
                range.InsertParagraphAfter();
                range.Paragraphs.Last.SetStyle(FSProStyles.Current.Normal);
            }
            range.Hide();
        }


        public static void UnHideTheLastElement(this Range range)
        {
            // Reverses HideTheLastElement's extra paragraph for a BlockLine range before the whole
            // range is unhidden.
            if (range.IsOfStyle(StyleNames.BlockLine))
            {
                // When there is more than one paragraph, the last paragraph of the range is
                // deleted.
                if (range.Paragraphs.Count > 1)
                {
                    range.Paragraphs.Last.Range.Delete();
                }
            }
            range.UnHide();
        }


        public static InfoType GetInfoType(this DocParentElement elm)
        {
            // Casts by class name to the FSProDocument element that carries an InfoType; only Map,
            // Block and Table have one, and every other class gives Undefined.
            var type = elm.GetType().Name;
            switch (type)
            {
                case "Map":
                    var map1 = (FSProDocument.Map)elm;
                    return map1.InfoType;
                case "Block":
                    var block = (FSProDocument.Block)elm;
                    return block.InfoType;
                case "Table":
                    var table = (FSProDocument.Table)elm;
                    return table.InfoType;
                default:
                    return InfoType.Undefined;
            }
        }
        /// <summary>
        /// Finds the document text inside the focused UI Automation element's screen rectangle: the
        /// top-left point gives the start and the bottom-right point the end, and range is set to
        /// that span in place. It returns null for an empty rectangle, for no text found or when
        /// the end is not after the start.
        /// </summary>
        public static Range GetVisibleRange(this Range range)
        {
            System.Windows.Rect rec = AutomationElement.FocusedElement.Current.BoundingRectangle;
            if (rec.IsEmpty) return null;
            Range rangeTop = Globals.GetActiveDocument().ActiveWindow.RangeFromPoint((int)rec.Left, (int)rec.Top) as Range;
            int top = (int)rec.Top;
            // When RangeFromPoint finds nothing or position 0, the probe moves 50 pixels down
            // until it hits text or reaches the bottom. Example: a rectangle from y=100 to y=700
            // probes at 100, 150, 200 and so on.
            while (rangeTop == null || rangeTop.Start == 0)
            {
                top = top + 50;
                if (top >= (int)rec.Bottom) break;
                rangeTop = Globals.GetActiveDocument().ActiveWindow.RangeFromPoint((int)rec.Left, top) as Range;
            }
            if (rangeTop == null) return null;
            Range rangeBottom = Globals.GetActiveDocument().ActiveWindow.RangeFromPoint((int)rec.Right, (int)rec.Bottom) as Range;
            int bottom = (int)rec.Bottom;
            // The bottom probe moves up 50 pixels at a time and must also land after the top's
            // start, or the span would be empty or reversed.
            while (rangeBottom == null || rangeBottom.Start == 0 || rangeBottom.Start <= rangeTop.Start)
            {
                bottom = bottom - 50;
                if (bottom <= top) break;
                rangeBottom = Globals.GetActiveDocument().ActiveWindow.RangeFromPoint((int)rec.Right, bottom) as Range;
            }
            if (rangeBottom == null) return null;
            if (rangeBottom.Start <= rangeTop.Start) return null;
            range.SetRange(rangeTop.Start, rangeBottom.Start);
            return range;
        }

        public static bool IsHeaderOrFooter(this Range range, string text)
        {
            // Compares the text with the primary footer of each section the range spans; an exact
            // match in any one section gives true.
            foreach (Microsoft.Office.Interop.Word.Section section in range.Sections)
            {
                if (section.Footers[WdHeaderFooterIndex.wdHeaderFooterPrimary].Range.Text == text)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Highlights the heading element visible on the screen
        /// </summary>
        /// <param name="paragraphs"></param>
        /// <param name="range"></param>
        public static bool HighlightVisibleOutlineElement(this Microsoft.Office.Interop.Word.Paragraphs paragraphs, Range range)
        {
            // First tries the last paragraph of the range that has text; if that selects nothing,
            // it falls back to the first cell of the range's last table, when that cell is in a
            // heading style.
            Range rangeLastNotEmpty = GetLastNotEmptyRange(range.Paragraphs);
            if (HighlightVisibleOutlineElement(rangeLastNotEmpty))
                return true;
            int count = range.Tables.Count;
            if (count == 0) return false;
            Range tableRange = range.Tables[count].Range.Cells[1].Range;
            if (!tableRange.IsHeading()) return false;
            return HighlightVisibleOutlineElement(tableRange);
        }

        /// <summary>
        /// Highlights the heading element visible on the screen
        /// </summary>
        /// <param name="range"></param>
        private static bool HighlightVisibleOutlineElement(this Range range)
        {
            string txt = range != null ? range.Text : null;
            // Null or blank text gives false, as does a range with a known style that is not a
            // heading; a range whose style name reads as null goes on.
            if (string.IsNullOrEmpty(txt) || txt == "\r" || txt == "\r\a" || txt == "\r\a ") return false;
            if (!range.IsHeading() && range.GetInvariantStyleName() != null) return false;
            Bookmarks bookmarks = range.Bookmarks;
            // ShowHidden brings hidden bookmarks, whose names start with an underscore, into the
            // collection.
            bookmarks.ShowHidden = true;
            if (bookmarks.Count == 0) return false;
            foreach (Bookmark bookmark in bookmarks)
            {
                string name = bookmark.Name;
                // Only bookmarks with the _fs_ prefix count, and only one covering exactly the
                // range's text; the rest of the name is split on underscores, and its first part
                // is the id passed to SelectByBookmark.
                if (name.StartsWith("_fs_"))
                {
                    if (txt != bookmark.Range.Text) continue;
                    if (!txt.Contains(bookmark.Range.Text)) continue;
                    name = name.Replace("_fs_", "");
                    var formatParams = name.Split('_');
                    // Four-part names with one of these three fixed combinations in parts two to
                    // four are passed over, and the search moves on to the next bookmark.
                    if (formatParams.Length == 4 && ((formatParams[1] == "0" && formatParams[2] == "6" && formatParams[3] == "0") || (formatParams[1] == "2" && formatParams[2] == "4" && formatParams[3] == "0") || (formatParams[1] == "0" && formatParams[2] == "9" && formatParams[3] == "0"))) continue;
                    DocManager.Active.Pane.SelectByBookmark(formatParams[0]);
                    return true;
                }
            }
            return false;
        }

        private static Range GetLastNotEmptyRange(this Microsoft.Office.Interop.Word.Paragraphs paragraphs)
        {
            int paragraphsCount = paragraphs.Count;
            // Walks from the last paragraph back to the first; null when no paragraph passes
            // HasText.
            for (int i = paragraphsCount; i > 0; i--)
            {
                Range range = paragraphs[i].Range;
                if (range.HasText()) return range;
            }
            return null;
        }

        public static void SetCursorToWaiting()
        {
            Microsoft.Office.Interop.Word.Application application = Globals.ThisAddIn.Application;
            // Sets Word's mouse pointer to the wait cursor; SetCursorToDefault sets it back to the
            // normal one.
            application.System.Cursor = WdCursorType.wdCursorWait;
        }

        public static void SetCursorToDefault()
        {
            Microsoft.Office.Interop.Word.Application application = Globals.ThisAddIn.Application;
            application.System.Cursor = WdCursorType.wdCursorNormal;
        }
    }
}
