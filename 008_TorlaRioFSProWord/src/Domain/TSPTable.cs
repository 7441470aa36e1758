/*
 * Rebuilds Topic-See-Page tables in the active Word document: tables whose rows list the titles of
 * one level found around the table, each row holding a hyperlink to the title and the page it
 * appears on. UpdateAll handles every tagged table nested in another table. It takes each table's
 * level from its existing first topic, or asks the user for it. Update handles the table holding
 * the selection, using a level the caller passes in. Both pass the titles that GetItemInfobyTitle
 * collects by walking paragraphs up and then down from the table into UpdateTSPTable, which
 * resizes the table and rewrites each row. Page labels come from a per-section map of where
 * numbering restarts and which number style the section uses.
 */
using TorlaRio.FSPro.Converters;
using TorlaRio.FSPro.Domain;
using TorlaRio.FSPro.Enums;
using TorlaRio.FSPro.Enums.UserInput;
using TorlaRio.FSPro.Store;
using static TorlaRio.FSPro.Store.UIData;
using TorlaRio.Core;
using TorlaRio.Core.Helpers;
using Microsoft.Office.Tools.Word;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace TorlaRio.FSPro.Word.Domain
{
    using Word = Microsoft.Office.Interop.Word;

    public partial class TSPTable {
        /// <summary>
        /// One row's data: the title level, the topic text (list number plus trimmed paragraph
        /// text), the page label in the section's number style, the numeric page within that
        /// numbering, and the title's range, which the row's bookmark is placed on.
        /// </summary>
        public class TitleInfo {
            public TitleType Title { get; set; }
            public string Text { get; set; }
            public string CustomPageNumber { get; set; }
            public int PageNumber { get; set; }
            public Word.Range Range { get; set; }
        }
        /// <summary>
        /// PageStart is the page number Word reports for the page that would display number 1 in
        /// this section; PageNumberStyle comes from the section's primary header.
        /// </summary>
        private class SectionInfo {
            public Word.Section Section { get; set; }
            public int PageStart { get; set; }
            public Word.WdPageNumberStyle PageNumberStyle { get; set; }
        }
        public static void UpdateAll(){
            List<Word.Table> tables = new List<Word.Table>();
            // Only tables nested inside other tables are collected, and only those tagged as
            // Topic-See-Page tables.
            foreach (Word.Table table in Globals.GetActiveDocument().Tables) {
                foreach (Word.Table subTable in table.Tables) {
                    TableType type = DocTagger.GetTableType(subTable);
                    if (type == TableType.TopicSeePage) {
                        tables.Add(subTable);
                    }
                }
            }

            foreach (Word.Table table in tables) {
                // The level is read from the table's current first topic; a new or emptied table
                // yields null.
                TitleType? type = GetTableTitleType(table);
                if (!type.HasValue) {
                    // The table's first paragraph is selected while the options popup is shown.
                    table.Range.Paragraphs.First.Range.Select();
                    // When the popup returns false the level stays null and falls back to MapTitle
                    // below.
                    if (Globals.UI.LaunchUI(PopupName.TSPOptions)) {
                        type = Globals.UI.GetLastUserInput<UpdateTSPOptions>().TitleType;
                    }
                }
                if (!type.HasValue) {
                    type = TitleType.MapTitle;
                }

                UpdateTSPTable(table, GetItemInfobyTitle(type.Value, table.Range));
            }

            // Leaves the cursor at the start of the first content row of the first table; this
            // step expects that table to have at least two rows.
            if (tables.Count >= 1) {
                tables[0].Rows[2].Range.Paragraphs[1].Range.Select();
                Globals.Application.Selection.CollapseToStart();
            }
        }
        public static void Update(TitleType type){
            bool isMarkupAll = false;
            // All-markup view is switched to simple markup for the rebuild and switched back at
            // the end.
            Word.WdRevisionsMarkup markup = Globals.Application.ActiveWindow.View.RevisionsFilter.Markup;
            if (markup == Word.WdRevisionsMarkup.wdRevisionsMarkupAll) {
                Globals.Application.ActiveWindow.View.RevisionsFilter.Markup = Word.WdRevisionsMarkup.wdRevisionsMarkupSimple;
                isMarkupAll = true;
            }
            
            Word.Range sel = FSTools.GetCurrentSelectionsRange();
            // Makes the selection's text include hidden text.
            sel.TextRetrievalMode.IncludeHiddenText = true;

            if (!CanProceedtoUpdate(sel)) {
                return;
            }

            // Tracking is turned off so that rewriting the rows is not recorded as revisions, then
            // restored to its prior value.
            bool originTrackRevision = Globals.Application.ActiveDocument.TrackRevisions;
            Globals.Application.ActiveDocument.TrackRevisions = false;
            // CanProceedtoUpdate has already checked that this first table of the selection is
            // tagged as a Topic-See-Page table.
            UpdateTSPTable(sel.Tables[1], GetItemInfobyTitle(type, sel));
            sel.Select();
            sel.CollapseToStart();
            Globals.Application.ActiveDocument.TrackRevisions = originTrackRevision;

            if (isMarkupAll) {
                Globals.Application.ActiveWindow.View.RevisionsFilter.Markup = markup;
            }
        }
        
        public static List<TitleInfo> GetItemInfobyTitle(TitleType type, Word.Range sel) {

            // Titles above the table are collected walking upward, so they arrive in reverse
            // document order and are put back in document order before the titles below are appended.
            List<TitleInfo> titles = GetInfoFromCurrentSel(true, sel, type);

            //remove the title of this tsp table itself
            if (titles.Count > 0) titles.RemoveAt(0);
            titles.Reverse();

            // Both walks stop at a title whose level value is lower than the requested one, so the
            // list is bounded by the enclosing higher-level titles.
            titles.AddRange(GetInfoFromCurrentSel(false, sel, type));

            return titles;
        }

        /// <summary>
        /// Row 1 is a header that is never written; row n holds list[n - 2]. For example, three
        /// titles give a four-row table, with row 2 holding the first title.
        /// </summary>
        public static void UpdateTSPTable(Word.Table tbl, List<TitleInfo> list) {

            //remove all the contents.
            if (list.Count == 0) {
                // Keeps the header and row 2 with both cells emptied, so the table keeps its shape
                // for a later update.
                DeleteAllRowsAndKeepOneRowEmpty(tbl);
                return;
            }

            // Called before the loop so every content row has a matching list entry.
            AdjustTableSize(tbl, list.Count);
            foreach (Word.Row row in tbl.Rows) {
                if (row.Index == 1) continue;

                TitleInfo item = list[row.Index - 2];

                UpdateTopic(row.Cells[1], item);
                UpdateSeePage(row.Cells[2], item);
            }
        }

        private static void DeleteAllRowsAndKeepOneRowEmpty(Word.Table tbl) {
            // Walks from the bottom so a deletion never shifts a row that is still to be visited.
            for (int i = tbl.Rows.Count; i >= 1; i--) {
                Word.Row row = tbl.Rows[i];
                if (row.Index == 1) continue;

                if (row.Index == 2) {
                    row.Cells[1].Range.Text = string.Empty;
                    row.Cells[2].Range.Text = string.Empty;
                } else {
                    row.Delete();
                }
            }
        }

        private static void AdjustTableSize(Word.Table tbl, int contentCount) {
            //add rows
            while (contentCount > tbl.Rows.Count - 1) {
                tbl.Rows.Add();
            }

            //delete rows
            while (contentCount < tbl.Rows.Count - 1) {
                // Surplus rows are always removed from the bottom of the table.
                Word.Row row = tbl.Rows[tbl.Rows.Count];
                row.Delete();
            }
        }

        private static void UpdateSeePage(Word.Cell cell, TitleInfo item) {
            // The cell is emptied first so the new label is the only text in the centred
            // paragraph.
            cell.Range.Text = string.Empty;
            cell.Range.Paragraphs[1].Alignment = Word.WdParagraphAlignment.wdAlignParagraphCenter;
            // Only a label that is exactly the empty string falls back to the numeric page.
            if (item.CustomPageNumber != string.Empty) {
                cell.Range.Text = item.CustomPageNumber.ToString();
            } else {
                cell.Range.Text = item.PageNumber.ToString();
            }
        }

        private static void UpdateTopic(Word.Cell cell, TitleInfo item) {

            Word.Range range = cell.Range;
            range.Text = string.Empty;
            range.Text = item.Text;
            Word.Hyperlink link;
            // linkRange is the title's own range, which is where the bookmark goes; mark receives
            // the new bookmark.
            object linkRange = item.Range, mark = null;
            // The timestamp digits are joined without padding, so different moments can give the
            // same name; the loop then appends _1, _2 and so on until the name is unused in the
            // document.
            string linkName = CreateBookMarkName() + "_" + item.Title.ToString();
            string baseName = linkName;
            int suffix = 1;
            while (range.Document.Bookmarks.Exists(linkName)) {
                linkName = baseName + "_" + suffix++;
            }

            range.Bookmarks.ShowHidden = true;

            mark = range.Bookmarks.Add(linkName, ref linkRange);

            range.Bookmarks.ShowHidden = false;
            // The display text is the cell's text with the ending characters listed in
            // DocReader.EndingChars trimmed off.
            object anchor = StringHelper.TrimAndRemoveEndingChars(range.Text, DocReader.EndingChars);

            // The link spans the whole cell, gives no address, screen tip or target, and passes
            // the new bookmark as its sub-address.
            link = range.Hyperlinks.Add(range, ref FSTools.objMissing, ref mark, ref FSTools.objMissing, ref anchor, ref FSTools.objMissing);
        }

        /// <summary>
        /// Builds "TSP" followed by year, month, day, hour, minute, second and millisecond as
        /// plain, unpadded numbers.
        /// </summary>
        private static string CreateBookMarkName() {
            string tspPrefix = "TSP";
            string timeInfo = DateTime.Now.Year.ToString();
            timeInfo += DateTime.Now.Month.ToString();
            timeInfo += DateTime.Now.Day.ToString();
            timeInfo += DateTime.Now.Hour.ToString();
            timeInfo += DateTime.Now.Minute.ToString();
            timeInfo += DateTime.Now.Second.ToString();
            timeInfo += DateTime.Now.Millisecond.ToString();
            return tspPrefix + timeInfo;
        }

        /// <summary>
        /// Walks paragraph by paragraph from sel, upward or downward, and collects visible,
        /// non-empty paragraphs whose style maps to the requested level. The walk stops at a higher
        /// title or at the document boundary.
        /// </summary>
        private static List<TitleInfo> GetInfoFromCurrentSel(bool moveUp, Word.Range sel, TitleType type) {
            List<TitleInfo> list = new List<TitleInfo>();
            Word.Range rng = sel;

            // Keyed by each section's start position, so a title's section is found through
            // rng.Sections[1].Range.Start.
            Dictionary<int, SectionInfo> sectionMap = new Dictionary<int, SectionInfo>();
            int? sectionPageNumberStart = null;

            foreach(Word.Section section in sel.Document.Sections) {
                Word.PageNumbers numbers = section.Headers[Word.WdHeaderFooterIndex.wdHeaderFooterPrimary].PageNumbers;
                SectionInfo info = new SectionInfo() {
                    Section = section,
                    PageNumberStyle = numbers.NumberStyle
                };
                // A restart sets PageStart to the section's first page minus StartingNumber plus
                // one; a section that continues numbering reuses the previous value. For example,
                // a restart at page 5 with starting number 3 gives 5 - 3 + 1 = 3.
                if (!sectionPageNumberStart.HasValue || numbers.RestartNumberingAtSection) {
                    sectionPageNumberStart = (dynamic)(numbers.RestartNumberingAtSection ? (dynamic)section.Range.CollapseToStart().Information[Word.WdInformation.wdActiveEndPageNumber] - numbers.StartingNumber + 1 : 1);
                }
                info.PageStart = sectionPageNumberStart.Value;
                sectionMap.Add(section.Range.Start, info);
            }

            while (rng != null) {
                string style = rng.GetStyleName();
                TitleType? myType = GetStyleTitle(style);
                if (myType == type) {
                    // Font.Hidden is 0 only when none of the range is hidden, so partly hidden
                    // titles are skipped too.
                    if (!rng.IsEmpty() && rng.Font.Hidden == 0) {
                        list.Add(NewAddNewTitleInfo(rng, type, sectionMap));
                    }
                }

                // Checked after the add, so a title of the requested level is listed and the walk
                // goes on; only a lower-valued level stops it.
                if (!CanContinueSearch(style, type)) break;

                // The walk skips over tables, including the Topic-See-Page table itself: it moves
                // to the table's start or end so the next step lands outside it.
                if (rng.Tables.Count > 0) {
                    //jump out of the table range
                    Word.Range tblRange = rng.Tables[1].Range;
                    rng.Start = moveUp ? tblRange.Start : tblRange.End;
                    rng.CollapseToStart();
                }
                // Previous and Next return null at the document's start or end, which ends the
                // loop.
                rng = moveUp ? rng.Previous(Word.WdUnits.wdParagraph, Type.Missing) : rng.Next(Word.WdUnits.wdParagraph, Type.Missing);
            }

            return list;
        }

        /// <summary>
        /// Non-title styles and levels with a value equal to or greater than the requested one let
        /// the walk continue.
        /// </summary>
        private static bool CanContinueSearch(string style, TitleType type) {
            TitleType? current = GetStyleTitle(style);

            if (current.HasValue && current < type) return false;

            return true;
        }

        private static TitleInfo NewAddNewTitleInfo(Word.Range rng, TitleType type, Dictionary<int, SectionInfo> sectionMap) {
            string text = rng.ListFormat != null ? rng.ListFormat.ListString + " " : string.Empty;

            int endPageIndex = rng.Information[Word.WdInformation.wdActiveEndPageNumber];

            // The map has an entry for every section of the document, so this lookup finds the
            // title's section.
            SectionInfo sectionInfo = sectionMap[rng.Sections[1].Range.Start];

            // Continuing the example above (PageStart 3), a title on page 7 gives 7 - 3 + 1 = 5,
            // the number shown on that page.
            int customPageNum = endPageIndex - sectionInfo.PageStart + 1;

            string customPageNumber = GetCustomNumber(sectionInfo.PageNumberStyle, customPageNum);

            return new TitleInfo() {
                Title = type,
                Text = text + Core.Helpers.StringHelper.TrimAndRemoveEndingChars(rng.Text, DocReader.EndingChars),
                CustomPageNumber = customPageNumber,
                PageNumber = customPageNum,
                Range = rng
            };
        }

        /// <summary>
        /// Letter and Roman styles are converted by NumberStyleConverter, with case adjusted by
        /// upper- or lower-casing its result; every other style gives plain digits.
        /// </summary>
        private static string GetCustomNumber(Word.WdPageNumberStyle style, int number) {
            switch (style) {
                case Word.WdPageNumberStyle.wdPageNumberStyleLowercaseLetter:
                return NumberStyleConverter.GetLetterNumber(number);

                case Word.WdPageNumberStyle.wdPageNumberStyleUppercaseLetter:
                return NumberStyleConverter.GetLetterNumber(number).ToUpper();

                case Word.WdPageNumberStyle.wdPageNumberStyleLowercaseRoman:
                return NumberStyleConverter.ToRomanNumeral(number).ToLower();

                case Word.WdPageNumberStyle.wdPageNumberStyleUppercaseRoman:
                return NumberStyleConverter.ToRomanNumeral(number);

                default:
                return number.ToString();
            }
        }

        /// <summary>
        /// Reads the page label from the PAGE field in the header of the section that holds the
        /// title's page, or from the footer if the header has none. To do so it moves the selection
        /// and changes page setup, then restores them.
        /// </summary>
        private static TitleInfo AddNewTitleInfo(Word.Range rng, TitleType type) {
            string text = rng.ListFormat != null ? rng.ListFormat.ListString + " " : string.Empty;
            string customPageNumber = string.Empty;
            
            Word.WdViewType originViewType = Globals.Application.ActiveWindow.ActivePane.View.Type;

            bool originTrackRevision = Globals.Application.ActiveDocument.TrackRevisions;

            //Just in order to get the page range which includes the chapterIndex when grabbing the custom page number
            int endPageIndex = rng.Information[Word.WdInformation.wdActiveEndPageNumber];
            // Counts pages as the selection steps forward one page at a time, stopping when the
            // count reaches the title's page.
            int pageIndex = 1;
            Word.Range curRange = Globals.Application.Selection.Range;
            Globals.Application.ActiveDocument.TrackRevisions = false;

            //settings of Different First Page Header/Footer in PageSetup may result in a wrong page number
            int differentFirstPageHF = Globals.GetActiveDocument().PageSetup.DifferentFirstPageHeaderFooter;
            //if differentFirstPageHF equals -1(true), set it to 0(false)
            if (differentFirstPageHF == -1) {
                Globals.GetActiveDocument().PageSetup.DifferentFirstPageHeaderFooter = 0;
            }
            // Odd and even headers are turned off the same way for the lookup and restored
            // afterwards.
            int oddAndEvenPagesHF = Globals.GetActiveDocument().PageSetup.OddAndEvenPagesHeaderFooter;
            if (oddAndEvenPagesHF == -1) {
                Globals.GetActiveDocument().PageSetup.OddAndEvenPagesHeaderFooter = 0;
            }

            rng.Fields.Update();

            // Stops early if GoToNext returns null.
            while (curRange != null && endPageIndex != pageIndex) {
                curRange = Globals.Application.Selection.GoToNext(Word.WdGoToItem.wdGoToPage);
                pageIndex++;
            }
            // Outside Normal view, the pane is moved into the current page's header.
            if (originViewType != Word.WdViewType.wdNormalView)
                Globals.Application.ActiveWindow.ActivePane.View.SeekView = Word.WdSeekView.wdSeekCurrentPageHeader;

            // The section is taken from the range the page walk reached, not from the title range.
            int sectionIndex = (dynamic)curRange.Information[Word.WdInformation.wdActiveEndSectionNumber];

            Word.Section sectionCur = Globals.Application.ActiveDocument.Sections[sectionIndex];
            Word.HeaderFooter hfHeader = sectionCur.Headers[Word.WdHeaderFooterIndex.wdHeaderFooterPrimary];
            Word.Fields fieldsHeader = hfHeader.Range.Fields;

            customPageNumber = GetCustomPageNumber(customPageNumber, fieldsHeader, hfHeader.PageNumbers.IncludeChapterNumber);

            rng.Select();

            // The footer is searched only when the header gave no label.
            if (string.IsNullOrEmpty(customPageNumber)) {
                if (originViewType != Word.WdViewType.wdNormalView) {
                    Globals.Application.ActiveWindow.ActivePane.View.SeekView = Word.WdSeekView.wdSeekCurrentPageFooter;
                }

                Globals.Application.ActiveDocument.TrackRevisions = false;

                Word.HeaderFooter hfFooter = sectionCur.Footers[Word.WdHeaderFooterIndex.wdHeaderFooterPrimary];
                Word.Fields fieldsFooter = hfFooter.Range.Fields;

                customPageNumber = GetCustomPageNumber(customPageNumber, fieldsFooter, hfFooter.PageNumbers.IncludeChapterNumber);
            }

            // Each page-setup option is set back to -1 only when it was -1 and turned off above.
            if (oddAndEvenPagesHF == -1) {
                Globals.GetActiveDocument().PageSetup.OddAndEvenPagesHeaderFooter = oddAndEvenPagesHF;
            }

            if (differentFirstPageHF == -1) {
                Globals.GetActiveDocument().PageSetup.DifferentFirstPageHeaderFooter = differentFirstPageHF;
            }

            // Fields are updated again once the original page setup is back.
            rng.Fields.Update();
            Globals.Application.ActiveWindow.ActivePane.View.Type = originViewType;

            Globals.Application.ActiveDocument.TrackRevisions = originTrackRevision;

            return new TitleInfo() {
                Title = type,
                Text = text + Core.Helpers.StringHelper.TrimAndRemoveEndingChars(rng.Text, DocReader.EndingChars),
                CustomPageNumber = customPageNumber,
                PageNumber = int.Parse(rng.Information[Word.WdInformation.wdActiveEndPageNumber].ToString()),
                Range = rng
            };
        }

        /// <summary>
        /// Returns the result text of the last PAGE field in fields; when there is none, the
        /// incoming pageIndex comes back unchanged.
        /// </summary>
        private static string GetCustomPageNumber(string pageIndex, Word.Fields fields, bool includeChapterNumber) {
            foreach (Word.Field field in fields) {
                if (field.Type == Word.WdFieldType.wdFieldPage) {

                    if (includeChapterNumber) {
                        // With chapter numbers on, leading characters are dropped: two if any dash
                        // or other punctuation appears in the text, else one. For example, "1-5"
                        // becomes "5".
                        char[] textChars = field.Result.Text.ToCharArray();
                        int sepCount = 1;

                        for (int i = 0; i < textChars.Length; i++) {
                            if (char.GetUnicodeCategory(textChars[i]) == System.Globalization.UnicodeCategory.DashPunctuation
                                || char.GetUnicodeCategory(textChars[i]) == System.Globalization.UnicodeCategory.OtherPunctuation) {
                                sepCount++;
                                break;
                            }
                        }

                        pageIndex = field.Result.Text.Substring(sepCount);

                    } else {
                        pageIndex = field.Result.Text;
                    }
                }
            }
            return pageIndex;
        }

        /// <summary>
        /// The level of the titles that the table lists: that of the title its first topic names
        /// (a topic is the title's list number, if any, and text); null when there is none.
        /// </summary>
        public static TitleType? GetTableTitleType(Word.Table table) {
            // Row 2 is the first content row; a header-only table has no topic.
            if (table.Rows.Count < 2) return null;
            string topic = Core.Helpers.StringHelper.TrimAndRemoveEndingChars(table.Cell(2, 1).Range.Text, DocReader.EndingChars);
            if (string.IsNullOrEmpty(topic)) return null;
            // Scans the whole document, and the first title paragraph in document order wins.
            // EndsWith is used because the topic carries the list number before the title text.
            // The length check is needed because every string ends with the empty string.
            foreach (Word.Paragraph para in table.Range.Document.Content.Paragraphs) {
                TitleType? type = GetStyleTitle(para.GetStyleName());
                string title = Core.Helpers.StringHelper.TrimAndRemoveEndingChars(para.Range.Text, DocReader.EndingChars);
                if (type.HasValue && title.Length > 0 && topic.EndsWith(title)) return type;
            }
            return null;
        }

        /// <summary>
        /// Only these four style names count as titles; any other style gives null and is treated
        /// as body text.
        /// </summary>
        private static TitleType? GetStyleTitle(string style) {
            if (style == StyleNames.PartTitle) return TitleType.PartTitle;

            if (style == StyleNames.ChapterTitle) return TitleType.ChapterTitle;

            if (style == StyleNames.SectionTitle) return TitleType.SectionTitle;

            if (style == StyleNames.MapTitle) return TitleType.MapTitle;

            return null;
        }

        /// <summary>
        /// The selection must be inside a content table, and the first table in the selection must
        /// be tagged as a Topic-See-Page table.
        /// </summary>
        private static bool CanProceedtoUpdate(Word.Range sel) {
            if (!FSTools.IsInContentTable(sel)) {
                return false;
            }
            return DocTagger.GetTableType(sel.Tables[1]) == TableType.TopicSeePage;
        }
    }
}
