/*
 * Adds and removes page-break continuations in the active Word document through Office interop. At
 * a break point it ends the block with a continued line and starts a continued title, made of a
 * STYLEREF field plus ", Continued", splitting block and nested Word tables so the content carries
 * on. ContineAllPages first clears old continuations, then walks the pages and hands each
 * multi-page run to SplitTables. SplitTables picks a break point near each page boundary and calls
 * ContinueOnNextPage, which splits tables and then runs ContinueBlock and ContinueMap.
 * RemoveContinue reverses this: it deletes the continued title and the paragraphs after it, merges
 * the split block rows back, and rejoins nested table halves by their tag GUID (AttachTables,
 * Merge). Every step works on the shared active document and the application selection, so calls
 * that move the selection must run in the order shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Word;
using TorlaRio.Core.I18n;
using TorlaRio.FSPro.Domain;
using TorlaRio.FSPro.Enums;
using TorlaRio.FSPro.Word.Elements;
using TorlaRio.FSPro.Validations;
using TorlaRio.Core;
using TorlaRio.FSPro.Word.TableManager;
using Table = Microsoft.Office.Interop.Word.Table;
using TableOfContents = Microsoft.Office.Interop.Word.TableOfContents;

namespace TorlaRio.FSPro.Word.Domain {
    /// <summary>
    /// Holds only static methods; all working state lives in the active document, its bookmarks and
    /// the application's current selection.
    /// </summary>
    public class DocContinuer {
        /// <summary>
        /// Passing false clears existing continuations without the confirmation dialog. The loop
        /// then visits pages by number, grouping pages into runs: a page that opens with a heading
        /// starts a run, and a run ends when the next page has no table, starts with a heading, or
        /// shows a table with a different tag id. Example: page 1 is a heading, wkiRow becomes 2;
        /// page 2's table matches page 3's, so the run continues; page 3 is followed by a heading,
        /// so SplitTables handles pages 1–3.
        /// </summary>
        public static void ContineAllPages() {
                RemoveContinueAll(false);

                // Get page count
                int pageCnt = getPageCount();
                // The starting page count is kept apart because pageCnt is read again below as
                // continuation lines add pages.
                int pageCount = pageCnt;
            // The first paragraph's range is the anchor for every GoTo page jump below.
            Range doc = Globals.Application.ActiveDocument.Paragraphs[1].Range;
             // selectedRange and doc are the same Range object, so these two assignments also
             // collapse doc to the document start; that position is selected again once the pass
             // ends.
             var selectedRange = doc;
                selectedRange.Start = doc.Start;
                selectedRange.End = doc.Start;

                // wkiRow counts pages in the current run; any value above 1 means at least one
                // page has joined since the last split.
                int wkiRow = 1;
                int tblRowCount = 1;
                Cell firstCellOfLastRow = null;
                bool isSplit = false;
                // Set on a heading page so that the next increment of wkiRow is absorbed once; the
                // heading page's own increment then stands for the page after it.
                bool orMapFlag = false;
                // Start of the current run; SplitTables takes its page as the first page of the
                // span to continue.
                Range prevrng = doc;
                for (int p = 1; p <= pageCnt; p++) {
                    // With wdGoToFirst and count p, GoTo returns a collapsed range at the start of
                    // page p.
                    var pageRange = doc.GoTo(WdGoToItem.wdGoToPage, WdGoToDirection.wdGoToFirst, p);
                    var paraRange = pageRange.Paragraphs[1].Range;
                    // Check for First Para Heading Styles
                    if (paraRange.IsOneOfStyles(StyleNames.AllHeadingsAboveBlock)) {
                        // A heading at the top of a page opens a new run, and prevrng records
                        // where it starts.
                        wkiRow++;
                        orMapFlag = true;
                        prevrng = pageRange;
                        Globals.Application.ScreenRefresh();
                        continue;
                    }
                    // Check for table not found
                    if (pageRange.Tables.Count == 0) {
                        continue;
                    }

                    var table = pageRange.Tables.First();

                    if (table == null)
                        continue;
                    // The tag comparison and the cell read below use the table that
                    // GetTablesBlockTable returns for this page, not necessarily the raw first
                    // table.
                    table = table.GetTablesBlockTable(pageRange);
                    firstCellOfLastRow = table.Rows[1].Cells[2];
                    tblRowCount = firstCellOfLastRow.Range.Paragraphs.Count;
                    // On the last page an open run has no following page to extend into, so it is
                    // flagged for splitting here.
                    if (p == pageCnt && wkiRow > 1) {
                        // When orMapFlag is set, this increment is skipped and the flag cleared;
                        // otherwise the page is counted.
                        wkiRow = orMapFlag ? wkiRow : (wkiRow + 1);
                        orMapFlag = false;
                        isSplit = true;
                    } else {
                        if (p + 1 <= pageCnt) {
                            var nextPageRange = doc.GoTo(WdGoToItem.wdGoToPage, WdGoToDirection.wdGoToFirst, p + 1);
                            var nextPageParaRange = nextPageRange.Paragraphs[1].Range;
                            Table nextTabl = null;
                            if (!nextPageParaRange.IsOneOfStyles(StyleNames.AllHeadingsAboveBlock)) {
                                if (nextPageRange.Tables.Count > 0)
                                    nextTabl = nextPageRange.Tables.First();
                            }
                            if (nextTabl != null) {
                                nextTabl = nextTabl.GetTablesBlockTable(nextPageRange);
                                // Equal non-null DocTagger ids on consecutive pages mean one table
                                // flows across the break, so the run grows and the loop moves to
                                // the next page without splitting; a missing or different id
                                // closes the run.
                                if (DocTagger.Id(nextTabl) != null && DocTagger.Id(table) != null && DocTagger.Id(nextTabl).Equals(DocTagger.Id(table))) {
                                    wkiRow = orMapFlag ? wkiRow : (wkiRow + 1);
                                    orMapFlag = false;
                                    Globals.Application.ScreenRefresh();
                                    continue;
                                } else {
                                    isSplit = true;
                                }
                            } else {
                                // The next page has no usable table, either because it starts with
                                // a heading or holds none, so the run ends on this page.
                                wkiRow = orMapFlag ? wkiRow : (wkiRow + 1);
                                orMapFlag = false;
                                isSplit = true;
                            }
                        }
                    }

                    // Only runs spanning more than one page are split; the counter then restarts
                    // for the next run.
                    if (wkiRow > 1 & isSplit) {
                        SplitTables(firstCellOfLastRow, tblRowCount, pageRange, paraRange, p, prevrng);
                        wkiRow = 1;
                    }
                    // The loop bound is read again, since inserting continuation lines can add
                    // pages while the loop runs; the pass stops once it has run about three times
                    // the starting page count.
                    pageCnt = getPageCount();
                    if (p > pageCount * 3) {
                        break;
                    }
                    Globals.Application.ScreenRefresh();
                }
            // Restores the selection to the collapsed start of the document after the many
            // selection moves made by SplitTables.
            selectedRange.Select();
        }

        /// <summary>
        /// Returns the 1-based page number of the page holding the range's active end, as reported
        /// by Word's Information property.
        /// </summary>
        private static int GetPageNumberOfRange(Range range) {
            return (int)range.get_Information(WdInformation.wdActiveEndPageNumber);
        }

        /// <summary>
        /// Inserts a continuation at each page boundary between the page of mapStartRange and the
        /// page of pageRange. diff is the number of pages in that span; for example, pages 4 to 6
        /// give diff 3 and nextPage 5. Each pass looks at the next boundary, and the loop ends when
        /// diff reaches 0 or a heading opens the next page. tcell and noOfParagraphs are accepted
        /// for the call.
        /// </summary>
        private static void SplitTables(Cell tcell, int noOfParagraphs, Range pageRange, Range para, int p, Range mapStartRange) {
            Range prvRange = null;
            var firstPage = GetPageNumberOfRange(mapStartRange);
            var lastPage = GetPageNumberOfRange(pageRange);
            var diff = lastPage - firstPage + 1;
            var nextPage = firstPage + 1;
            // A span of a single page (diff 1) has no boundary to continue across.
            if (diff > 1) {
                while (diff > 0) {
                    bool isEnd = false;
                    Range LastPage = mapStartRange.GoTo(WdGoToItem.wdGoToPage, WdGoToDirection.wdGoToLast, firstPage);
                    Paragraph lastParaOfPage = LastPage.GetLastParagraph();
                    Range NextPage = mapStartRange.GoTo(WdGoToItem.wdGoToPage, WdGoToDirection.wdGoToFirst, firstPage + 1);
                    Paragraph firstParaOfPage = NextPage.GetFirstParagraphOfPage();
                    // If the last paragraph of firstPage and the first paragraph of the next page
                    // have the same text, that paragraph is taken to run across the break, and
                    // isEnd moves the scan one paragraph forward.
                    if (lastParaOfPage.Range.Text == firstParaOfPage.Range.Text && firstPage < lastPage) {
                        isEnd = true;
                    }
                    // nextPage is post-incremented, so each pass of the while loop starts from a
                    // later page whatever firstPage holds.
                    var nextPageStart = mapStartRange.GoTo(WdGoToItem.wdGoToPage, WdGoToDirection.wdGoToFirst, nextPage++);
                    nextPageStart.Paragraphs[1].Range.Select();

                    var npara = nextPageStart.Paragraphs[1].Range;
                    if (isEnd) {
                        npara = npara.Next(WdUnits.wdParagraph);
                    }

                    // A page that already starts with a continued title needs nothing new; the
                    // boundary is counted as done.
                    if (npara.GetStyleName() == StyleNames.MapTitleContinued) {
                        diff--;
                        continue;
                    }
                    // A heading at the top of the next page ends the map, so no further boundaries
                    // in this span are continued.
                    if (npara.IsOneOfStyles(StyleNames.AllHeadingsAboveBlock)) {
                        break;
                    }

                    firstPage = GetPageNumberOfRange(nextPageStart);
                    prvRange = nextPageStart.Previous(WdUnits.wdParagraph);

                    lastPage = GetPageNumberOfRange(prvRange);
                    // Steps nextPageStart backwards until the paragraph before it lies on a
                    // different page than firstPage, so nextPageStart sits at the boundary itself.
                    while (firstPage == lastPage) {
                        prvRange = nextPageStart.Previous(WdUnits.wdParagraph);
                        nextPageStart = prvRange;
                        lastPage = GetPageNumberOfRange(prvRange);
                    }
                    prvRange = nextPageStart.Previous(WdUnits.wdParagraph);
                    Context context = DocReader.GetContext(prvRange);
                    // Tries up to three paragraphs back from the boundary. Inside a nested table
                    // it leaves the current table row and stops; a paragraph with inline shapes
                    // ends the search, stepping one further back after the first try; a paragraph
                    // with three or more sentences is narrowed to its last sentence so the break
                    // falls inside it. Setting i to 4 before break also ends the for loop.
                    for (int i = 1; i < 4; i++) {
                        if (context.TableLevel > 1 && context.TableLevel != null) {
                            var tableRow = context.TableRow;
                            while (tableRow == context.TableRow) {
                                prvRange = prvRange.Previous(WdUnits.wdParagraph);
                                context = DocReader.GetContext(prvRange);
                            }
                            i = 4; break;
                        }
                        if (prvRange.InlineShapes.Count > 0) {
                            prvRange = i == 1 ? prvRange : prvRange.Previous(WdUnits.wdParagraph);
                            break;
                        }
                        if (isEnd) {
                            prvRange = prvRange.Next(WdUnits.wdParagraph);
                        }
                        if (prvRange.Sentences.Count >= 3) {
                            // Sentences is 1-based, so indexing by Count yields the last sentence.
                            prvRange = prvRange.Sentences[prvRange.Sentences.Count];
                            break;
                        }
                        prvRange = prvRange.Previous(WdUnits.wdParagraph);
                        context = DocReader.GetContext(prvRange);
                    }
                    context = DocReader.GetContext(prvRange);
                    // ContinueOnNextPage refuses rows 1 and 2 of a table, so the break point is
                    // moved. In rows 1–2 of a level-2 table it steps back out of the table,
                    // stopping one paragraph before any inline shape. Otherwise it steps forward
                    // until it reaches row 3 or leaves the table.
                    if (context.TableLevel == 2 && context.TableRow < 3) {
                        while (context.TableLevel > 1 && context.TableRow < 3) {
                            prvRange = prvRange.Previous(WdUnits.wdParagraph);
                            if (prvRange.InlineShapes.Count > 0) {
                                prvRange = prvRange.Previous(WdUnits.wdParagraph);
                                break;
                            }
                            context = DocReader.GetContext(prvRange);
                        }
                    } else {
                        while (context.TableLevel > 1 && context.TableRow < 3) {
                            prvRange = prvRange.Next(WdUnits.wdParagraph);
                            context = DocReader.GetContext(prvRange);
                        }
                    }
                    // The break point has to satisfy Block.IsInBlock, so it is walked back until
                    // it does.
                    while (!Block.IsInBlock(prvRange)) {
                        prvRange = prvRange.Previous(WdUnits.wdParagraph);
                    }
                    // Collapsing to the start makes the continuation go before the chosen text
                    // rather than replace it.
                    prvRange.CollapseToStart();
                    Globals.Application.ScreenRefresh();
                    prvRange.Select();
                    // When the caller's page already begins with a continued title, para is
                    // instead walked back off page p, and the continuation is made at the
                    // paragraph reached.
                    if (pageRange.Paragraphs[1].Range.IsOfStyle(StyleNames.MapTitleContinued)) {

                        while ((int)para.get_Information(WdInformation.wdActiveEndPageNumber) == p) {
                            para.Move(WdUnits.wdParagraph, -1);
                        }

                        ContinueOnNextPage(para, FSProStyles.Current);
                        diff--;

                    } else {
                        ContinueOnNextPage(prvRange, FSProStyles.Current);
                        diff--;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the table of contents whose range starts exactly where rng starts, or null when
        /// there is none.
        /// </summary>
        private static TableOfContents GetTocField(Range rng) {
            return DocManager.ActiveDocument.TablesOfContents.Cast<TableOfContents>().FirstOrDefault(x => x.Range.Start == rng.Start);
        }

        /// <summary>
        /// Entry point for continuing at one position. When styles is null, the active document's
        /// styles are used. It first rejects memo lines, hyperlinks, TOC titles and TOC fields
        /// outside a block and map, showing a message. Next it splits the Word table under the
        /// range, then decides whether heading numbering is ignored, and finally continues the
        /// block and map.
        /// </summary>
        public static void ContinueOnNextPage(Range range, FSProStyles styles = null) {
            styles = styles ?? DocManager.Active.Styles;
            Context context = DocReader.GetContext(range);
            if (!context.InBlock && !context.InMap &&
                (context.StyleName == StyleNames.MemoLine || context.StyleName == StyleNames.Hyperlink || context.StyleName == StyleNames.TOCTitle ||
                 GetTocField(range) != null)) {
                FSProMessages.TOCNotContinued.Show();
                return;
            }

            // Tables nested below level 2 go through ContinueEmbeddedTables and level-2 tables
            // through ContinueTable. Rows 1–2 are refused; for example, a cursor in row 2 shows
            // ContinueTableFromThirdRow and nothing changes. On success, range points at the place
            // after the split.
            if (context.TableLevel > 2) {
                if (context.TableRow < 3) {
                    FSProMessages.ContinueTableFromThirdRow.Show();
                    return;
                }
                if (!ContinueEmbeddedTables(ref range)) return;
            } else if (context.TableLevel > 1) {
                if (context.TableRow < 3) {
                    FSProMessages.ContinueTableFromThirdRow.Show();
                    return;
                }
                if (!ContinueTable(ref range)) {
                    return;
                }
            }

            // Numbering is ignored unless chapter or section titles are in use. Then the nearest
            // preceding map, part, chapter or section heading decides. If none is found, numbering
            // is kept. A non-map heading ignores it. For a map title, the paragraph just before it
            // is tested, and numbering is ignored only if that paragraph is a heading above map
            // level.
            bool ignoreNumbering = true;
            if (DocManager.Active.TitleHeadersInUse.Contains(Headings.ChapterTitle) || DocManager.Active.TitleHeadersInUse.Contains(Headings.SectionTitle)) {
                List<StyleName> headings = new List<StyleName>();
                headings.Add(StyleNames.MapTitle);
                headings.Add(StyleNames.PartTitle);
                headings.Add(StyleNames.ChapterTitle);
                headings.Add(StyleNames.SectionTitle);
                Range prevRange = range.FindNearest(true, false, false, null, headings.ToArray());
                if (prevRange != null) {
                    if (prevRange.IsOfStyle(StyleNames.MapTitle)) {
                        prevRange.CollapseToStart();
                        prevRange.MoveEnd(WdUnits.wdParagraph, -1);
                        ignoreNumbering = prevRange.IsOneOfStyles(StyleNames.AllHeadingsAboveMap);
                    } else {
                        ignoreNumbering = true;
                    }
                } else {
                    ignoreNumbering = false;
                }
            }
            // Inside a block, the block is split first (ContinueBlock updates range by ref) and
            // the map is then continued with insideBlock true. On a map title, the continued line
            // goes at the nearest block line and ContinueMap is told it already exists.
            if (Block.IsInBlock(range)) {
                ContinueBlock(ref range, styles, ignoreNumbering);
                ContinueMap(range, styles, false, ignoreNumbering, true);
            } else {
                bool madeContinued = false;
                if (range.IsOneOfStyles(StyleNames.MapTitle, StyleNames.MapTitleContinued)) {
                    Range range1 = range.FindNearest(false, false, false, StyleNames.BlockLine);
                    MakeContinuedLine(range1, styles);
                    madeContinued = true;
                    range = range1;
                }
                ContinueMap(range, styles, madeContinued, ignoreNumbering, false);
            }

        }

        /// <summary>
        /// Splits a table nested deeper than level 2 one level at a time. Each split-off lower part
        /// is cut, a row is inserted below in the parent table, and the part is pasted as a nested
        /// table into the same column of that new row, at the row and column read from the current
        /// selection. At level 2 it splits once more and moves up to the first Normal-style
        /// paragraph. Returns false if rng is not in a table or any split returns null.
        /// </summary>
        private static bool ContinueEmbeddedTables(ref Range rng) {
            Selection selection = Globals.Application.Selection;
            if (!rng.IsInWordTable()) return false;
            Table tbl = rng.Tables[1];
            while (tbl.NestingLevel > 2) {
                var table = TableManager.TableManager.SplitTableWithoutInsertParagraph(rng);
                if (table == null) {
                    return false;
                }
                // Cut puts the split-off part on the clipboard, replacing what was there, so it
                // can be pasted back as a nested table below.
                table.Range.Cut();
                var rowIndex = selection.Cells[1].RowIndex;
                var colIndex = selection.Cells[1].ColumnIndex;
                rng = selection.Range;
                tbl = rng.Tables[1];
                if (tbl.NestingLevel >= 2) {
                    selection.InsertRowsBelow();
                }
                // Cell (rowIndex + 1, colIndex) is the row just inserted, in the same column the
                // selection was in.
                selection.Tables[1].Cell(rowIndex + 1, colIndex).Select();
                selection.TypeParagraph();
                selection.PasteAsNestedTable();
                tbl = rng.Tables[1];
                rng = selection.Range;
            }
            if (tbl.NestingLevel == 2) {
                Table table = TableManager.TableManager.SplitTableWithoutInsertParagraph(rng);
                if (table == null) {
                    return false;
                }
                table.Cell(1, 1).Select();
                //Go to top level document
                while (!selection.Range.IsOfStyle(StyleNames.Normal)) {
                    selection.MoveUp(WdUnits.wdParagraph);
                }
                rng = selection.Range;
            }
            return true;
        }

        /// <summary>
        /// Turns the range into a continued block line, moving it below any table first. With the
        /// "Default" font set, the line is right-aligned and italic (-1 is Word's true).
        /// </summary>
        public static void MakeContinuedLine(Range range, FSProStyles styles) {
            if (range.IsInWordTable()) {
                TableManager.TableManager.MoveBelowTable(ref range);
            }
            range.SetStyle(styles.ContinuedBlockLine);
            if (DocManager.Active.Settings.FontSetName == "Default") {
                range.GetFirstParagraph().Alignment = WdParagraphAlignment.wdAlignParagraphRight;
                range.Font.Italic = -1;
            }
            // An empty paragraph reads as "\r"; collapsing it gives empty text, so
            // InsertContinuedText fills in the "continued on next page" wording, which it writes
            // only into an empty range.
            if (range.Text == "\r") {
                range.End = range.Start;
            }
            InsertContinuedText(range);
        }

        /// <summary>
        /// Counts continued titles after the first paragraph. With none, it returns without showing
        /// a dialog. When invoked from the dialog, the count is shown and No cancels. After
        /// removal, the outline is updated only when UpdateScope returns false.
        /// </summary>
        public static void RemoveContinueAll(bool isDialogInvoked = true) {
            Range docRange = DocManager.ActiveDocument.Paragraphs.First.Range;
            var rng = docRange;
            var count = GetContinuedElementCount(rng);
            if (count > 0) {
                if (isDialogInvoked) {
                    if (DlgMessages.AbouttoRemoveContinue.Show(Translation.Literal(count.ToString())) == DialogMsg.DialogResult.No) {
                        return;
                    }
                }
            } else {
                return;
            }
            RemoveContinueAll(docRange);
            if (!DocReader.UpdateScope(Headings.BlockLabel)) {
                DocManager.Active.UpdateOutline(true, true);
            }
        }

        /// <summary>
        /// Walks the paragraphs forward until Next returns null, removing each continued title
        /// found. A paragraph inside a table makes rng jump to the table's end, so the table is
        /// passed over as a whole rather than paragraph by paragraph.
        /// </summary>
        public static void RemoveContinueAll(Range rng) {
            var style = rng.GetStyleName();
            while (rng != null) {
                //FIX FOR nested table delete
                style = rng.GetStyleName();
                if (rng.Tables.Count > 0) {
                    var ptbl = rng.Tables[1];
                    var ptblr = ptbl.Range;
                    rng.Start = ptblr.End;
                    rng.CollapseToStart();
                }
                if (style == StyleNames.MapTitleContinued) {
                    RemoveContinue(rng.Paragraphs.First);
                }
                rng = rng.Next(WdUnits.wdParagraph);
            }
        }

        /// <summary>
        /// Works from the selection: only when the first paragraph of the following page is a
        /// continued title is it removed and the scope or outline refreshed.
        /// </summary>
        public static void RemoveContinue() {
            Range rng = FSTools.GetCurrentSelectionsRange();
            var r = rng;
            var firstParaOfNextpage = GetFirstParagraphOfNextPage(r);
            if (firstParaOfNextpage == null || firstParaOfNextpage.GetStyleName() != StyleNames.MapTitleContinued) {
                return;
            }
            RemoveContinue(firstParaOfNextpage);
            if (!DocReader.UpdateScope(Headings.BlockLabel)) {
                DocManager.Active.UpdateOutline(true, true);
            }
        }

        /// <summary>
        /// The tag is read as underscore-separated parts, with the fourth part (index 3) an
        /// integer; 0 means the table has no pair. preText drops the last part. Example: tag
        /// "A_B_C_2" gives index 2 and preText "A_B_C", so a bookmark for "A_B_C_1" matches and its
        /// first table is returned. int.Parse throws on a non-integer part, and Split throws on
        /// fewer than four parts.
        /// </summary>
        public static Table CheckAndGetContinuedPair(Table tbl) {
            string origTag = DocTagger.CheckTag(tbl);
            if (string.IsNullOrEmpty(origTag)) {
                return null;
            }
            int index = int.Parse(origTag.Split('_')[3]);
            if (index == 0) {
                return null;
            }
            string preText = origTag.Substring(0, origTag.LastIndexOf('_'));

            // Hidden bookmarks are listed only while ShowHidden is true; the tag bookmarks are
            // found through this enumeration.
            Globals.GetActiveDocument().Bookmarks.ShowHidden = true;
            foreach (Microsoft.Office.Interop.Word.Bookmark bookmark in Globals.GetActiveDocument().Bookmarks) {
                if (!bookmark.Name.StartsWith(DocTagger.BookmarkPrefix)) {
                    continue;
                }
                var currTag = bookmark.Name.Substring(DocTagger.BookmarkPrefix.Length);
                if (currTag.Equals(origTag)) {
                    continue;
                }
                if (currTag.StartsWith(preText)) {
                    return bookmark.Range.Tables[1];
                }
            }
            Globals.GetActiveDocument().Bookmarks.ShowHidden = false;
            return null;
        }

        /// <summary>
        /// Same tag rules as CheckAndGetContinuedPair, but it gathers every table whose tag shares
        /// preText, including tbl's own. Returns null when nothing matches.
        /// </summary>
        public static Table[] CheckAndGetContinuedTables(Table tbl) {
            List<Table> tbls = new List<Table>();

            string origTag = DocTagger.CheckTag(tbl);
            if (string.IsNullOrEmpty(origTag)) {
                return null;
            }
            int index = int.Parse(origTag.Split('_')[3]);
            if (index == 0) {
                return null;
            }
            string preText = origTag.Substring(0, origTag.LastIndexOf('_'));

            Globals.GetActiveDocument().Bookmarks.ShowHidden = true;
            foreach (Microsoft.Office.Interop.Word.Bookmark bookmark in Globals.GetActiveDocument().Bookmarks) {
                if (!bookmark.Name.StartsWith(DocTagger.BookmarkPrefix)) {
                    continue;
                }
                var currTag = bookmark.Name.Substring(DocTagger.BookmarkPrefix.Length);
                if (currTag.StartsWith(preText)) {
                    tbls.Add(bookmark.Range.Tables[1]);
                }
            }
            Globals.GetActiveDocument().Bookmarks.ShowHidden = false;
            return tbls.Count == 0 ? null : tbls.ToArray();
        }

        /// <summary>
        /// When not already made (makeContinued false), an existing "continued on next page"
        /// paragraph in the range is cleared, and the simpler title path is taken. The range is
        /// then moved out of tables and past an end-of-row mark, a continued line is made, and a
        /// new paragraph styled as a continued map title is added below. Finally a block line
        /// follows, plus a new block when outside a block and, on the field path, when no next
        /// block exists.
        /// </summary>
        private static void ContinueMap(Range range, FSProStyles styles, bool makeContinued, bool ignoreNumbering, bool insideBlock) {
            bool removeFollowing = false;
            Paragraph cfpara = range.GetParagraphOfText(Translations.ContinuedOnNextPage.Text);
            if (!makeContinued && cfpara != null && cfpara.Range != null) {
                cfpara.Range.Text = null;
                removeFollowing = true;
            }

            if (Block.IsInBlock(range)) {
                while (range.IsInWordTable()) {
                    range.Range_MoveDown();
                }
            }
            if (range.IsEOR()) {
                range.Range_MoveDown();
            }

            MakeContinuedLine(range, styles);
            range = range.CollapseToEnd();
            range.InsertParaBelow();
            range = range.CollapseToEnd();
            range = range.CollapseToEnd();
            range.SetStyle(styles.MapTitleContinued);

            Range newRng = null;
            if (removeFollowing) {
                newRng = range;
                // The cleared-line path writes plain title text rather than a STYLEREF field.
                newRng.Text = "" + Translations.MapTitle;
                newRng.CollapseToEnd();
                string contd = Translations.Continued.Text;
                // Capitalises only the first letter; for example, "continued" becomes "Continued".
                contd = contd.Substring(0, 1).ToUpper() + contd.Substring(1);
                newRng.Text = ", " + contd;
                // The suffix is 4 points smaller than the title text and not bold.
                newRng.Font.Size -= 4;
                newRng.Font.Bold = 0;
                newRng.InsertParaBelow();
                newRng.CollapseToEnd();
                if (!range.IsInWordTable() && !range.IsInContentTable()) {
                    newRng.SetStyle(insideBlock ? DocManager.Active.Styles.ContinuedBlockLine : DocManager.Active.Styles.BlockLine);
                }
                newRng.InsertParaBelow();
                newRng.CollapseToEnd();
                if (!insideBlock) {
                    Block.CreateNew(false, newRng);
                }
            } else {
                Range prevTitleRng = range.FindNearest(true, false, true, null, StyleNames.MapTitle);
                // "X" is a non-empty marker, so a missing map title skips the fill step; an empty
                // title paragraph ("\r") gets the translated map title text.
                string peek = prevTitleRng == null ? "X" : prevTitleRng.Text;
                if (peek == "\r") {
                    prevTitleRng.Move(WdUnits.wdParagraph, -1);
                    prevTitleRng.Text = Translations.MapTitle.Text;
                }
                // The title is a STYLEREF field pointing to the map title style, followed by ",
                // Continued"; updating its fields makes the result show before the next paragraph
                // is added.
                CreateStyleRefField(range, styles, true, ignoreNumbering);
                newRng = AddContinuedToTitle(range, styles, true);
                newRng.Bold = 0;
                newRng.SetStyle(styles.MapTitleContinued);
                SetContinuedStyle(newRng);
                foreach (Field f in newRng.Paragraphs[1].Range.Fields) f.Update();
                newRng.InsertParaBelow();
                newRng = range.CollapseToEnd();
                newRng.SetStyle(insideBlock ? DocManager.Active.Styles.ContinuedBlockLine : DocManager.Active.Styles.BlockLine);
                if (!insideBlock) {
                    List<StyleName> headings = new List<StyleName>();
                    headings.Add(StyleNames.MapTitle);
                    headings.Add(StyleNames.SectionTitle);
                    headings.Add(StyleNames.ChapterTitle);
                    headings.Add(StyleNames.PartTitle);
                    if (Block.GetNextBlock(range, headings.ToArray()) == null)
                        Block.CreateNew(false, newRng.CollapseToEnd());
                }
            }
        }

        /// <summary>
        /// Unbolds the last case-insensitive occurrence of the Continued text in the range's first
        /// paragraph, working from the paragraph end. Example: "Title, Continued\r" has findpos 7,
        /// the word is 9 characters long and 1 character follows it, so the range is End-10 to
        /// End-1, exactly the word.
        /// </summary>
        public static void SetContinuedStyle(Range rngCont) {
            string strParaText = rngCont.Paragraphs[1].Range.Text;
            int findpos = strParaText.LastIndexOf(Translations.Continued.Text, StringComparison.InvariantCultureIgnoreCase);
            if (findpos > -1) {
                int istartContinuedPS = Translations.Continued.Text.Length;
                var length = strParaText.Substring(findpos + istartContinuedPS).Length;
                object s1 = rngCont.Paragraphs[1].Range.End - (istartContinuedPS + length);
                object e1 = rngCont.Paragraphs[1].Range.End - length;
                Range rngText = ((Document)DocManager.ActiveDocument).Range(ref s1, ref e1);
                rngText.Bold = 0;
            }
        }

        /// <summary>
        /// Appends ", Continued" at the end of the title paragraph. A title followed by a form-feed
        /// (page break) and a paragraph mark is reduced to title plus space first. The range is
        /// collapsed just before the paragraph mark. Word widens a range to cover text assigned to
        /// it, so the second assignment replaces the single space and the returned range covers the
        /// suffix. For maps, the word is capitalised and 4 points smaller.
        /// </summary>
        private static Range AddContinuedToTitle(Range range, FSProStyles styles, bool mapNotBlock) {
            range.MoveEnd(WdUnits.wdParagraph);
            if (range.Text.Contains(Translations.MapTitle.Text + " \u000C\r")) {
                range.Text = Translations.MapTitle.Text + " ";
            }
            Range newRng = range;
            newRng.MoveEnd(WdUnits.wdCharacter, -1);
            newRng = newRng.CollapseToEnd();
            newRng.Text = " ";
            string contd = Translations.Continued.Text;
            if (mapNotBlock) {
                newRng.Font.Size -= 4;
                contd = contd.Substring(0, 1).ToUpper() + contd.Substring(1);
            }
            newRng.Text = ", " + contd;
            newRng.Font.Bold = 0;
            return newRng;
        }

        /// <summary>
        /// Splits the block table at range into the table returned by Block.CreateContinuationBlock
        /// and moves the content from range onward into it. An empty title cell ("\r\a", a
        /// paragraph mark plus end-of-cell mark) is first filled with the translated block label.
        /// The position of the row start against row 2 chooses the mode: after it (isTableAltered),
        /// before it (isTableAlteredforOver), or single-row, where moveRange reaches the end of the
        /// cell. On return, range is the last paragraph of the original table's cell (1,2).
        /// </summary>
        private static void ContinueBlock(ref Range range, FSProStyles styles, bool ignoreNumbering) {
            if (!Block.IsInBlock(range)) {
                DlgMessages.CantContinueBlock.Show();
                return;
            }
            bool isForContent = FSTools.IsInContentTable();
          
                int rowIndex = range.Rows[1].Index;
                var title = range.Tables[1].Cell(1, 1).Range.Text;
                if (title == "\r\a")
                {
                    title = Translations.BlockLabel + "\r\a";
                range.Tables[1].Cell(1, 1).Range.Text = Translations.BlockLabel.Text;
                }
                range.Select();
                Table blockTable = range.Tables[1];
                int startOfRow = range.Paragraphs[1].Range.Start;
                Range rowStart = range.Paragraphs[1].Range.Duplicate;
                Range moveRange = range.Paragraphs[1].Range.Duplicate;
                rowStart.SetRange(startOfRow, startOfRow);
                moveRange.SetRange(startOfRow, startOfRow);
                Range cloned = FSTools.GetCurrentSelectionsRange(); //Save location first
                Table newSplitTable = Block.CreateContinuationBlock(range, title);
                bool isTableAltered = false;
                bool isTableAlteredforOver = false;
                if (rowStart.Tables.First().Rows.Count > 1 && rowStart.Start > rowStart.Tables.First().Rows[2].Range.Start)
                {
                    isTableAltered = true;

                } else if (rowStart.Tables.First().Rows.Count > 1 && rowStart.Start < rowStart.Tables.First().Rows[2].Range.Start)
                {
                    isTableAlteredforOver = true;
                }
                else
                {
                    moveRange = Elements.Table.SelectToEndOfCell(rowStart, moveRange, startOfRow);
                }
            
                range.CollapseToStart();
                if (range.Tables.Count > 0)
                {
                    var tble = range.Tables.First();
                    var cell = tble.Rows[1].Cells[2];
                    range = cell.Range;
                }
                range.CollapseToStart();
                range.Select();
                // Drops the end-of-cell mark from moveRange so only cell text is moved.
                moveRange.MoveEnd(WdUnits.wdCharacter, -1);
                Range newRange = newSplitTable.Cell(1, 1).Range.Paragraphs.First.Range;
                SetContinuedBlockLabel(newRange, FSProStyles.Current, ignoreNumbering);

                int cnt = blockTable.Rows.Count;
                int localcnt = 1;
                // Row count is read once, before rows are moved. In the row mode, each original
                // row's first cell, from startOfRow on the first pass, goes into a new oversized
                // row, whose number comes back in rowvalue; from the second pass on, the source
                // cell is deleted after moving. A start before row 2 first moves text up to the
                // end of column 2, then switches to the row mode.
                while (rowIndex <= cnt) {
                    if (isTableAltered) {
                        int rowvalue = 0;
                        if (localcnt == 1){
                            moveRange.Start = startOfRow;
                            moveRange.End = rowStart.Tables.First().Cell(rowIndex, 1).Range.End - 1;
                        } else {
                            moveRange.Start = rowStart.Tables.First().Cell(rowIndex, 1).Range.Start;
                            moveRange.End = rowStart.Tables.First().Cell(rowIndex, 1).Range.End - 1;
                        } 

                        Elements.Table.CreateOversizedCell(newSplitTable.Range, newSplitTable, out rowvalue);
                        Block.AddTextToBlock(newSplitTable.Cell(rowvalue, 1), moveRange, isForContent);
                        if (isTableAlteredforOver)
                        {
                            rowStart.Tables.First().Cell(rowIndex,1).Delete();
                        }
                        else
                        {
                            isTableAlteredforOver = true;
                        }
                    } else if (isTableAlteredforOver && localcnt == 1) {
                        moveRange.Start = startOfRow;
                        moveRange.End = rowStart.Tables.First().Cell(rowIndex, 2).Range.End - 1;
                        Block.AddTextToBlock(newSplitTable.Cell(1, 2), moveRange, isForContent);
                        isTableAltered = true;
                    } else {
                       
                        Block.AddTextToBlock(newSplitTable.Cell(1, 2), moveRange, isForContent);    
                        if (newSplitTable.Tables.Count > 0) {
                            // After a single-row move into cell (1,2), a paragraph mark directly
                            // before a nested table in the new block is deleted.
                            Range intbleRng = Globals.Application.ActiveDocument.Range(newSplitTable.Tables[1].Range.Start - 1, newSplitTable.Tables[1].Range.Start);
                            if (intbleRng.Text.EndsWith("\r")) {
                                intbleRng.Delete();
                            }
                        }
                    }
                    rowIndex++;
                    localcnt++;
                }
                // The original table takes the new table's padding so both parts line up.
                blockTable.LeftPadding = newSplitTable.LeftPadding;
                blockTable.RightPadding = newSplitTable.RightPadding;
                range = blockTable.Cell(1, 2).Range.Paragraphs.Last.Range;

                newSplitTable.Cell(1, 2).Range.Paragraphs.Last.Range.SetStyle(styles.BlockText);
           
        }

        /// <summary>
        /// Builds a continued block label: a STYLEREF field to the block label style, styled as a
        /// continued label, with fields updated before ", continued" is appended in lowercase at
        /// normal size.
        /// </summary>
        public static void SetContinuedBlockLabel(Range TitleRange, FSProStyles styles, bool ignoreNumbering) {
            CreateStyleRefField(TitleRange, styles, false, ignoreNumbering);
            TitleRange.SetStyle(styles.ContinuedBlockLabel);

            foreach (Field f in TitleRange.Paragraphs[1].Range.Fields) f.Update(); //font issue
             Range newRng = AddContinuedToTitle(TitleRange, styles, false);
        }

        /// <summary>
        /// Splits the table at rng and moves rng to the paragraph just before the table returned by
        /// the split. If that spot is an end-of-row mark, it moves one paragraph further up so the
        /// cursor is in a cell of the row above. Returns false if rng is not in a table or the
        /// split returns null.
        /// </summary>
        private static bool ContinueTable(ref Range rng) {
            if (!rng.IsInWordTable()) {
                return false;
            }
            Table origTbl = TableManager.TableManager.SplitTableWithoutInsertParagraph(rng);
            if (origTbl == null) {
                return false;
            }
            rng = origTbl.Range;
            rng.CollapseToStart();
            rng = rng.Next(WdUnits.wdParagraph, -1);
            rng.CollapseToStart();// For cursor position after collapse which is already in the table, to remove default styles of the table cell is shifted.
            if ((bool)rng.get_Information(WdInformation.wdAtEndOfRowMarker)) {
                rng.MoveStart(WdUnits.wdParagraph, -1);//For shift the cell to the above row.
                rng.CollapseToStart();
            }
            return true;
        }

      
        /// <summary>
        /// Repeats ContinueTable while the table at rng is nested deeper than level 2, stopping at
        /// the first failed split.
        /// </summary>
        private static void ContinueNestedTable(ref Range rng) {
            if (!rng.IsInWordTable()) {
                return;
            }
            Table tbl = rng.Tables[1];
            while (tbl.NestingLevel > 2) {
                if (!ContinueTable(ref rng)) return;
                tbl = rng.Tables[1];
            }
        }

        /// <summary>
        /// Adds a STYLEREF field whose code is rebuilt around its first double space: for code "
        /// STYLEREF  rest", the text becomes "STYLEREF  \"Name\" {0} rest". When numbering counts
        /// and the style is numbered, a first field gets the \r switch (paragraph number) and is
        /// followed by ". ", and a second plain field is added after it. The paragraph is then set
        /// bold.
        /// </summary>
        private static void CreateStyleRefField(Range range, FSProStyles styles, bool map, bool ignoreNumbering) {
            Fields fields = range.Fields;
            Field field = fields.Add(range, WdFieldType.wdFieldStyleRef);
            string origText = field.Code.Text;
            string newStyleName = GetStyleName(range, styles, map);

            string newText = origText.Substring(1, origText.IndexOf("  ")) + " \"" + newStyleName + "\" {0}" + origText.Substring(origText.IndexOf("  ") + 1);
            if (!ignoreNumbering && DocManager.Active.IsStyleNumbered(newStyleName)) {
                Range fldrange = range.Duplicate;
                fldrange.CollapseToStart();
                field.Code.Text = string.Format(newText, "\\r ");
                field.Update();
                fldrange.MoveEnd(WdUnits.wdCharacter, field.Result.Text.Length);
                fldrange.InsertAfter(". ");
                fldrange.CollapseToEnd();
                fields = fldrange.Fields;
                field = fields.Add(fldrange, WdFieldType.wdFieldStyleRef);
            }
            field.Code.Text = string.Format(newText, string.Empty);
            range.Paragraphs.First.Range.Font.Bold = 1;
        }

        /// <summary>
        /// For blocks, returns the block label style. For maps it defaults to the map title style;
        /// under LimitedValidation it walks back to the first map title or heading above map level
        /// and uses that paragraph's local style name. The result goes through GetCleanStyleName.
        /// </summary>
        private static string GetStyleName(Range range, FSProStyles styles, bool map) {
            string styleName = string.Empty;
            if (map) {
                string foundStyle = styles.MapTitle.NameLocal;
                if (Globals.LimitedValidation) {
                    Range rng = range;
                    while (rng != null) {
                        string stylename = rng.get_Style().NameLocal;
                        if (stylename == StyleNames.MapTitle)
                        {
                            foundStyle = stylename;
                            break;
                        } else if (rng.IsOneOfStyles(StyleNames.AllHeadingsAboveMap)) {
                            foundStyle = stylename;
                            break;
                        }
                        rng = rng.Previous(WdUnits.wdParagraph);
                    }
                }
                styleName = foundStyle;
            } else {

                styleName = styles.BlockLabel.NameLocal;

            }
            return DocState.GetCleanStyleName(styleName);
        }

        /// <summary>
        /// Counts continued title paragraphs after rng; rng's own paragraph is not counted because
        /// Next is called before the first check.
        /// </summary>
        private static int GetContinuedElementCount(Range rng) {
            int count = 0;
            var style = rng.GetStyleName();
            while ((rng = rng.Next(WdUnits.wdParagraph)) != null) {
                style = rng.GetStyleName();
                if (style == StyleNames.MapTitleContinued) {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Writes "continued on next page" only into an empty range, below any table, italic under
        /// the "Default" font set; a range holding text is left unchanged.
        /// </summary>
        private static void InsertContinuedText(Range range) {
            if (range.IsInWordTable()) {
                TableManager.TableManager.MoveBelowTable(ref range);
            }

            if (String.IsNullOrEmpty(range.Text)) {
                range.Text = Translations.ContinuedOnNextPage.Text;
                if (DocManager.Active.Settings.FontSetName == "Default") range.Font.Italic = 1;
            }
        }

        /// <summary>
        /// Undoes one continuation, starting from a continued title paragraph. It steps back from
        /// the nearest block paragraph to find the earlier block table's last cell and left indent,
        /// then deletes paragraphs from the following block paragraph until a stop style appears.
        /// When the next block starts with a continued label, the two table parts are merged back
        /// into one.
        /// </summary>
        public static void RemoveContinue(Paragraph para) {
            string styleName  = para.GetStyleName();
            if (styleName != StyleNames.MapTitleContinued) {
                return;
            }
            Range final = para.Range.FindNearest(true, true, true, StyleNames.BlockText, StyleNames.BlockLine, StyleNames.BlockLineContinued);

            Cell finalCell = null;
            bool continueLabelMode = true;
            float leftOffset = 0;//Fix for fixed size blocks ,due to merge crashing
            if (final != null) {
                Range currCell;

                // final and currCell are the same Range object, so each pass moves one paragraph
                // back. The loop ends only at a paragraph inside a table or one styled BlockLine,
                // and the latter turns continueLabelMode off.
                while (true) {
                    currCell = final;
                    currCell.Move(WdUnits.wdParagraph, -1);
                    if (final.Tables.Count > 0) {
                        Table table = final.Tables[1];
                        finalCell = table.GetLastCellFromTable();
                        leftOffset = table.Rows.LeftIndent; //Fix for fixed size blocks ,due to merge crashing
                        break;
                    }
                    if (currCell.GetStyleName() == StyleNames.BlockLine)
                    {
                        continueLabelMode = false;
                        break;
                    }
                }

            }
            var following = para.Range.FindNearest(true, true, true, StyleNames.BlockText, StyleNames.BlockLine, StyleNames.BlockLineContinued);

            bool isLabel = false;
            Range current = following;
            Cell cell;
            // The first later paragraph in a block table tells whether that block starts with a
            // continued label, and its table gets the saved left indent so both parts align before
            // merging.
            while ((current = current.Next(WdUnits.wdParagraph)) != null) {
                if (Block.IsInBlockTable(current, out cell, false)) {
                    isLabel = cell.Range.Paragraphs.First.Range.GetStyleName() == StyleNames.BlockLabelContinued;
                    var leftOffset1 = cell.Range.Tables[1].Rows.LeftIndent;
                    if (leftOffset1 != leftOffset) cell.Range.Tables[1].Rows.LeftIndent = leftOffset;
                    break;
                }
            }
            // Deletion stops at a continued label when merging into a continuation block;
            // otherwise it stops at a block line.
            HashSet<string> styles;
            if (!isLabel) {
                styles = new HashSet<string> { StyleNames.BlockLine.Name, StyleNames.BlockLineContinued.Name };
            } else {
                    styles = new HashSet<string> { StyleNames.BlockLabelContinued.Name };
            }
            int rowcountofblock = 0;
            if (finalCell != null) {
                rowcountofblock = finalCell.RowIndex;
            } 
            // Delete returns the number of units removed, so 0 means nothing more was deleted and
            // the loop stops.
            int result = following.Delete();
            while (following != null) {
                styleName = following.GetStyleName();

                if (styles.Contains(styleName)) {
                    // At the stop style, following moves one paragraph, back in label mode and
                    // forward otherwise; for a block-line stop, Delete is then called at the moved
                    // position.
                    following.Move(WdUnits.wdParagraph, continueLabelMode ? -1 : 1); //for allow continue CONTINUED label
                    if (styleName == StyleNames.BlockLine || styleName == StyleNames.BlockLineContinued) {
                        following.Delete();
                    }
                    break;
                }
                result = following.Delete();
                if (result == 0) {
                    break;
                }
            }

            var propLeftIndent = 0F;
            // rowcountofblock is the row of the earlier block's last cell. For row 1, row 2's
            // cells are emptied, restyled, given row 1's widths and merged up into row 1.
            // Otherwise a multi-cell row after it is deleted and the first cells of that row and
            // the next are merged. Widths are matched before each Merge, and nested table halves
            // are rejoined afterwards.
            if (isLabel) {
                var table = following.Tables[1];
                var lbl = table.Rows[1].Cells[1];
                var txt = table.Rows[1].Cells[2];
                if (rowcountofblock == 1)
                {
                    var lblbody = table.Rows[2].Cells[1];
                    var txtbody = table.Rows[2].Cells[2];
                    lblbody.Width = lbl.Width;
                    txtbody.Width = txt.Width;
                    lblbody.Range.Text = String.Empty;
                    if (DocManager.Active.Styles != null) lblbody.Range.SetStyle(DocManager.Active.Styles.BlockLabel);
                    AdjustWidth(lbl, lblbody);
                    lbl.Merge(lblbody);
                    AdjustWidth(txt, txtbody);
                    txt.Merge(txtbody);
                    following = table.Rows[1].Cells[2].Range;
                    AttachTables(following);
                }
                else
                {
                    if (table.Rows.Count > 2)
                    {
                        if (table.Rows[rowcountofblock + 1].Cells.Count > 1)
                        {
                            table.Rows[rowcountofblock + 1].Delete();
                        }
                    }
                    var first = table.Rows[rowcountofblock].Cells[1];
                    var second = table.Rows[rowcountofblock + 1].Cells[1];
                    AdjustWidth(first, second);
                    first.Merge(second);
                    following = table.Rows[rowcountofblock].Cells[1].Range;
                    AttachTables(following);
                }
                // A paragraph is added, then trailing paragraph marks are trimmed while Delete
                // still reports one character removed.
                following.InsertParagraphAfter();
                following.MoveEnd(WdUnits.wdCharacter, -1);
                result = 1;
                while (following.Characters.Last.Text == "\r" && result == 1) {
                    result = following.Characters.Last.Delete();
                }
                // A lone paragraph mark right after a table in the merged cell is deleted through
                // the selection; any COM error here is ignored.
                if ((following.Cells.Count > 0) && (following.Cells[1].Tables.Count > 0) && (following.Cells[1].Tables[1].Range != null))
                {
                    try
                    {
                        Range range1 = Globals.Application.ActiveDocument.Range(following.Cells[1].Tables[1].Range.End, following.Cells[1].Tables[1].Range.End + 1);
                        if (range1.Text == "\r")
                        {
                            range1.Select();
                            Globals.Application.Selection.Delete();
                        }
                    }
                    catch (Exception) { }
                }
                
                // Auto height lets the merged row grow to fit its joined content.
                table.Rows[rowcountofblock].HeightRule = WdRowHeightRule.wdRowHeightAuto;
            }
        }

        /// <summary>
        /// Gives the second cell the first cell's width when they differ.
        /// </summary>
        private static void AdjustWidth(Cell prevRowCell, Cell currRowCell) {
            if (!prevRowCell.Width.Equals(currRowCell.Width)) {
                currRowCell.Width = prevRowCell.Width;
            }
        }

        /// <summary>
        /// Groups the top-level tables in rng by DocTagger GUID. Every group of exactly two is
        /// treated as two halves of one table: the second is merged into the first and the first's
        /// index reset to 0. With no such pair, two tables are merged only if their GUIDs compare
        /// equal.
        /// </summary>
        private static void AttachTables(Range rng) {
            var tables = rng.TopLevelTables;

            var grps = from f in tables.OfType<Table>() group f by DocTagger.GetGuid(f) into x
                       where x.Count() == 2
                       select x;

            // grps is a deferred LINQ query; Count() runs it, and the foreach runs the same
            // grouping again.
            if (grps.Count() != 0) { //atleast one nesting found
                foreach (var table in from f in tables.OfType<Table>()
                                      group f by DocTagger.GetGuid(f) into x
                                      where x.Count() == 2
                                      select x) {

                    Table firstTbl = table.ElementAt(0);
                    Table sndTbl = table.ElementAt(1);

                    Merge(firstTbl, sndTbl, true);
                    DocTagger.UpdateTableIndex(firstTbl, 0);
                }
            } else {
                if (tables.Count == 2) {
                    var groupsByGuid = from f in tables.OfType<Table>() group f by DocTagger.GetGuid(f) into x select x;
                    Table firstTable = groupsByGuid.First().ElementAt(0);
                    Table lastTable = groupsByGuid.Last().ElementAt(0);
                    if (DocTagger.GetGuid(firstTable) == DocTagger.GetGuid(lastTable)) {
                        Merge(firstTable, lastTable, true);
                        DocTagger.UpdateTableIndex(firstTable, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Walks forward from rng and returns the first paragraph on a later page. It returns null
        /// when the document ends or Next stops advancing. Example: rng on page 3 skips the
        /// remaining page-3 paragraphs and returns the first one on page 4.
        /// </summary>
        public static Paragraph GetFirstParagraphOfNextPage(Range rng) {
            int pageNo = (int)rng.get_Information(WdInformation.wdActiveEndPageNumber);

            int pageNo2 = pageNo;
            Range next = rng;
            Range prev = next;
            while ((next = next.Next(WdUnits.wdParagraph)) != null) {
                pageNo2 = (int)next.get_Information(WdInformation.wdActiveEndPageNumber);
                if (pageNo2 > pageNo || prev.IsEqual(next)) {
                    break;
                }
                prev = next;
            }
            if (pageNo2 > pageNo) {
                return next.GetFirstParagraph();
            }
            return null;
        }

        /// <summary>
        /// Appends the rows of with to tbl, never copying row 1. In row 2, a nested table with a
        /// counterpart in tbl's last row is merged into that counterpart recursively, and row 2 is
        /// then deleted instead of copied. Copied sub-header rows have their cells merged, their
        /// first cell's style reapplied and their shading set. with is deleted when
        /// deleteOtherTable is true.
        /// </summary>
        private static Table Merge(Table tbl, Table with, bool deleteOtherTable = false) {
            bool wasDeleteNeeded = false;
            List<Row> copiedRowsLasts = new List<Row>();
            List<Row> rowsToDelete = new List<Row>();
            foreach (Row row in with.Rows) {
                if (row.Index == 1)
                {
                    continue;
                }
                if (row.Index == 2) {
                    foreach (Cell cell in row.Cells) {
                        Table tblnew = cell.HasTable();
                        if (tblnew != null) {
                            Table other = GetOtherPartOfTable(tbl, DocTagger.GetGuid(tblnew));
                            if (other != null) {
                                //recursions
                                Merge(other, tblnew, deleteOtherTable);

                                other.Range.Collapse();
                                Range lastCellRange = other.GetLastCell();
                                lastCellRange.Move(WdUnits.wdParagraph, 2);
                                lastCellRange.Delete();
                                wasDeleteNeeded = true;
                            }
                        }
                    }
                }
                // The flag is cleared after each use, so only a row whose nested tables were
                // merged is dropped.
                if (wasDeleteNeeded) {

                    rowsToDelete.Add(row);
                    wasDeleteNeeded = false;
                } else {
                    Row copiedRow = tbl.Rows.CopyInto(row);
                    var style = row.Cells[1].Range.GetStyleName();
                    if (style == StyleNames.TableSubHeader.Name) {
                        copiedRowsLasts.Add(copiedRow);
                    }
                }
            }
            // Rows are deleted after the loop, so with.Rows does not change while it is being
            // enumerated.
            foreach (Row deletedRow in rowsToDelete) {
                deletedRow.Delete();
            }
            foreach (Row copiedRow in copiedRowsLasts) {
                object firstCellStyle = copiedRow.Cells[1].Range.get_Style();
                copiedRow.Cells.Merge();
                copiedRow.Range.set_Style(ref firstCellStyle);
                // Uses the style's sub-header colour when one is set, otherwise Word's automatic
                // colour.
                WdColor subHeaderShading = (WdColor)(DocManager.Active.Styles.TableSubHeaderColor.HasValue ? DocManager.Active.Styles.TableSubHeaderColor.Value.ToHexInt() : (int)WdColor.wdColorAutomatic);
                Paragraph para = copiedRow.Range.Paragraphs[1];
                if (para.Range.IsOfStyle(StyleNames.TableSubHeader)) {
                    copiedRow.Cells[1].Shading.BackgroundPatternColor = subHeaderShading;
                }
            }
            if (deleteOtherTable) {
                with.Delete();
            }
            return tbl;
        }

        /// <summary>
        /// Searches only the last row of tbl. It returns the first nested table whose GUID equals
        /// guid, recursing into the first inner table when a nested table holds more than one;
        /// otherwise it returns null.
        /// </summary>
        private static Table GetOtherPartOfTable(Table tbl, string guid) {
            foreach (Row row in tbl.Rows) {
                if (row.Index == tbl.Rows.Count) {
                    foreach (Cell cell in row.Cells) {
                        Table tblnew = cell.HasTable();
                        if ((tblnew != null && DocTagger.GetGuid(tblnew) != null) && (DocTagger.GetGuid(tblnew).Equals(guid))) {
                            return tblnew;
                        } else if ((tblnew !=null) && (tblnew.Tables.Count > 1)) {
                            return GetOtherPartOfTable(tblnew.Tables[1], guid);
                        }

                    }
                    break;
                }
            }
            return null;
        }

        /// <summary>
        /// Adds a row, cuts the text from cellrng to the end of its cell into column 2 of the next
        /// row, then splits the table at that cell.
        /// </summary>
        private static void SplitCell(Range cellrng) {
            var textToMove = cellrng;
            var startpara = cellrng.Start;
            Elements.Table.AddRow(false);
            Elements.Table.SelectToEndOfCell(cellrng, textToMove, startpara);
            if (!textToMove.IsEmpty()) {
                textToMove.Cut();
                cellrng.Cells[1].Row.Next.Cells[2].Range.Paste();
            }
            Table nestedTable = TableManager.TableManager.SplitTable(cellrng.Cells[1].Row.Next.Cells[2].Range);
        }

        /// <summary>
        /// Counts pages without footnotes and endnotes; the value changes as continuations add
        /// lines, which is why ContineAllPages reads it again.
        /// </summary>
        public static int getPageCount()
        {
            var doc = DocManager.ActiveDocument;
            return doc.ComputeStatistics(WdStatistic.wdStatisticPages, false);
        }
    }
}
