/*
 * Static helpers that the Word add-in uses to read and change the active document through the Word
 * object model. They insert text, paragraphs, page breaks and block lines at the selection or at a
 * given range, and they test where a range sits, such as in a nested content table, a list or at a
 * document or page edge. They also map UI language names to Word spelling languages and style
 * table borders from the active font set. To move a block, map, section, chapter or part, the code
 * finds its range from tag bookmarks or outline tree elements, prepares an empty Normal paragraph
 * at the drop point, and calls MoveSource. MoveSource exports the source as an XML fragment,
 * imports it at the target and cuts the original. Shared state is the heading-number map, rebuilt
 * on each AttachTitleNumbers call, and the cached hidden helper document.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using Microsoft.Office.Interop.Word;
using TorlaRio.Core.I18n;
using TorlaRio.FSPro.Word.Domain;
using System.Reflection;
using TorlaRio.FSPro.Domain;
using System.Runtime.InteropServices;
using TorlaRio.FSPro.Word.TableManager;
using System.Windows.Threading;
using TorlaRio.FSPro.Word.Helpers;
using TorlaRio.FSPro.Store;

namespace TorlaRio.FSPro.Word
{
    public static class FSTools
    {
        /// <summary>
        /// Maps a heading paragraph's GUID to its Word list string. GetDocumentTitleNumbers
        /// replaces it with a new map, and AppendTitleNumber reads it, so it only holds data after
        /// AttachTitleNumbers has run.
        /// </summary>
        private static Dictionary<string, string> DocumentListNumberMapper;
        static object IsTempVisible = false;
        /// <summary>
        /// Passed by ref for the optional start and end of Document.Range, so the call returns a
        /// range over the whole main story.
        /// </summary>
        public static object objMissing = Type.Missing;

        /// <summary>
        /// Scans the built-in properties for the one named "Title" and returns its value, or null
        /// when no property has that name.
        /// </summary>
        public static string GetActiveDocumentTitle()
        {
            foreach (var builtInDocumentProperty in Globals.Application.ActiveDocument.BuiltInDocumentProperties)
            {
                var pp = (Microsoft.Office.Core.DocumentProperty)builtInDocumentProperty;
                if (pp.Name == "Title")
                    return pp.Value;
            }

            return null;
        }

        /// <summary>
        /// Turns overtype off while text goes in, so that it cannot overwrite the characters after
        /// the cursor, and restores the user's setting at the end. Only an insertion point or a
        /// normal selection receives text; other selection types get nothing.
        /// </summary>
        public static void SelectionInsertText(object insertText)
        {
            Selection cursel = GetCurrentSelection();

            bool useOverType = (Globals.Application.Options.Overtype);

            if (Globals.Application.Options.Overtype)
            {
                Globals.Application.Options.Overtype = false;
            }
            // At an insertion point the text is assigned and a paragraph mark is added after it.
            // The selection then collapses past both, ready for the next insert.
            if (cursel.Type == WdSelectionType.wdSelectionIP)
            {
                cursel.Text = insertText.ToString();
                cursel.InsertParagraphAfter();
                cursel.CollapseToEnd();
            }
            else if (cursel.Type == WdSelectionType.wdSelectionNormal)
            {
                // With "typing replaces selection" on, TypeText would overwrite the selected text,
                // so the selection collapses to its start first and the text is typed in front of
                // it.
                if (Globals.Application.Options.ReplaceSelection)
                {
                    cursel.CollapseToStart();
                }
                cursel.TypeText(insertText.ToString());
                cursel.TypeParagraph();
            }

            Globals.Application.Options.Overtype = useOverType;
        }

        /// <summary>
        /// Does the same as SelectionInsertText, but on a given range. Assigning Text replaces
        /// whatever the range spans. The range ends collapsed after the added paragraph mark, and
        /// the overtype setting is restored afterwards.
        /// </summary>
        public static void RangeInsertText(object insertText, Range rng)
        {
            bool useOverType = (Globals.Application.Options.Overtype);

            if (Globals.Application.Options.Overtype)
            {
                Globals.Application.Options.Overtype = false;
            }
            rng.Text = insertText.ToString();
            rng.InsertParagraphAfter();
            rng.CollapseToEnd();

            Globals.Application.Options.Overtype = useOverType;
        }

        /// <summary>
        /// Adds a paragraph mark after the range. Word extends the range to take in the new
        /// paragraph.
        /// </summary>
        public static void InsertParaBelow(this Range curselection)
        {
            curselection.InsertParagraphAfter();
        }

        public static void Insert_PageBreak()
        {
            Selection cursel = GetCurrentSelection();

            cursel.InsertNewPage();

        }

        /// <summary>
        /// Inserts a hard page break at the range. Unlike the overload above, it does not use the
        /// selection.
        /// </summary>
        public static void Insert_PageBreak(Range rng)
        {
            object breakType = WdBreakType.wdPageBreak;
            rng.InsertBreak(ref breakType);
        }

        /// <summary>
        /// Moves to the end of the range and, inside a table or at its end-of-row marker, below
        /// that table. Only then does it add or style a block line, so the line never ends up
        /// inside a cell.
        /// </summary>
        public static void BlockLine_Insert(Range rng)
        {
            rng.CollapseToEnd();

            if (rng.Information[WdInformation.wdWithInTable] || rng.Information[WdInformation.wdAtEndOfRowMarker])
            {
                // Passed by ref, so rng is replaced by a range below the table.
                TableManager.TableManager.MoveBelowTable(ref rng);
            }

            // With block lines hidden, the range has still been moved out of any table, but
            // nothing is inserted.
            if (Globals.ElementCreationSettings.Block.ShowBlockLines == false) { return; }

            // More than three characters means the paragraph has content, so a new paragraph is
            // added after it for the line. Otherwise the paragraph counts as empty and is restyled
            // in place.
            if (rng.Characters.Count > 3)
            {
                InsertParaBelow(rng);
                rng.MoveEnd();
                rng.CollapseToEnd();
            }
            else
            {
                //We need to set the style of this range to BlockLine since the range is an empty paragraph.
                rng.SetStyle(Domain.FSProStyles.Current.BlockLine);
            }
            // Extends the end by Word's default unit and collapses, so the range ends just after
            // the block line.
            rng.MoveEnd();
            rng.CollapseToEnd();
        }

        /// <summary>
        /// Works on the caller's own Range object, not a copy: the caller's range is collapsed, a
        /// paragraph is added, and the same object is returned at that new empty paragraph.
        /// </summary>
        public static Range AppendBlockLine(Range rng)
        {
            Range range = rng;
            range.CollapseToEnd();
            range.InsertParagraphAfter();
            range.CollapseToEnd();
            Style newStyle = range.Style;
            // The new paragraph inherits the previous paragraph's style. A continued block line
            // keeps its style, and anything else becomes a plain block line.
            if (newStyle.NameLocal != StyleNames.BlockLineContinued.Name)
            {
                range.SetStyle(Domain.FSProStyles.Current.BlockLine);
            }
            return range;
        }

        public static Microsoft.Office.Interop.Word.Application GetCurrentApplication()
        {
            return Globals.Application;
        }

        public static Selection GetCurrentSelection()
        {
            return Globals.Application.Selection;
        }

        public static Range GetCurrentSelectionsRange()
        {
            return GetCurrentSelection().Range;
        }

        /// <summary>
        /// Reads the language ID over the whole main story. It returns null when no document
        /// manager or active document exists.
        /// </summary>
        public static WdLanguageID? getSpellingLanguage()
        {
            if (DocManager.Active != null)
            {
                if (DocManager.ActiveDocument != null)
                {
                    object start = DocManager.ActiveDocument.Content.Start;
                    object end = DocManager.ActiveDocument.Content.End;
                    Range rng = DocManager.ActiveDocument.Range(ref start, ref end);
                    return rng.LanguageID;
                }
            }
            return null;
        }

        /// <summary>
        /// Applies the Word language that getLanguageID derives from the current UI translation to
        /// the whole main story. It does nothing without an active document manager and document.
        /// </summary>
        public static void setSpellingLanguage()
        {
            if (DocManager.Active != null)
            {
                if (DocManager.ActiveDocument != null)
                {
                    object start = DocManager.ActiveDocument.Content.Start;
                    object end = DocManager.ActiveDocument.Content.End;
                    Range rng = DocManager.ActiveDocument.Range(ref start, ref end);
                    rng.LanguageID = getLanguageID();
                }
            }
        }

        /// <summary>
        /// Sets the given language over the whole main story. Unlike the overload without
        /// parameters, it checks only that an active document exists.
        /// </summary>
        public static void setSpellingLanguage(WdLanguageID languageID)
        {
            if (DocManager.ActiveDocument != null)
            {
                object start = DocManager.ActiveDocument.Content.Start;
                object end = DocManager.ActiveDocument.Content.End;
                Range rng = DocManager.ActiveDocument.Range(ref start, ref end);
                rng.LanguageID = languageID;
            }
        }

        /// <summary>
        /// Maps the current translation's display name to a Word language. A name not listed, for
        /// example "Portuguese", falls back to US English.
        /// </summary>
        public static WdLanguageID getLanguageID()
        {
            switch (TorlaRio.Core.I18n.TranslationHelper.Current.Name)
            {
                case "English (US)":
                    return WdLanguageID.wdEnglishUS;
                case "English (UK)":
                    return WdLanguageID.wdEnglishUK;
                case "Dutch":
                    return WdLanguageID.wdDutch;
                case "French":
                    return WdLanguageID.wdFrench;
                case "French (Canada)":
                    return WdLanguageID.wdFrenchCanadian;
                case "German":
                    return WdLanguageID.wdGerman;
                case "Danish":
                    return WdLanguageID.wdDanish;
                case "Japanese":
                    return WdLanguageID.wdJapanese;
                case "Italian":
                    return WdLanguageID.wdItalian;
                case "Spanish":
                    return WdLanguageID.wdSpanish;
                case "Turkish":
                    return WdLanguageID.wdTurkish;
                default:
                    return WdLanguageID.wdEnglishUS;
            }
        }

        /// <summary>
        /// Does the reverse of getLanguageID, keyed by enum member name and ignoring case. For
        /// example "WDDUTCH" or "wddutch" gives "Dutch". Unmatched codes return an empty string,
        /// and a null code throws a NullReferenceException at ToLower.
        /// </summary>
        public static string getLanguageName(string languageCode)
        {
            if (WdLanguageID.wdEnglishUS.ToString().ToLower().Equals(languageCode.ToLower()))
            {
                return "English (US)";
            }
            else if (WdLanguageID.wdEnglishUK.ToString().ToLower().Equals(languageCode.ToLower()))
            {
                return "English (UK)";
            }
            else if (WdLanguageID.wdDutch.ToString().ToLower().Equals(languageCode.ToLower()))
            {
                return "Dutch";
            }
            else if (WdLanguageID.wdFrench.ToString().ToLower().Equals(languageCode.ToLower()))
            {
                return "French";
            }
            else if (WdLanguageID.wdFrenchCanadian.ToString().ToLower().Equals(languageCode.ToLower()))
            {
                return "French (Canada)";
            }
            else if (WdLanguageID.wdGerman.ToString().ToLower().Equals(languageCode.ToLower()))
            {
                return "German";
            }
            else if (WdLanguageID.wdDanish.ToString().ToLower().Equals(languageCode.ToLower()))
            {
                return "Danish";
            }
            else if (WdLanguageID.wdJapanese.ToString().ToLower().Equals(languageCode.ToLower()))
            {
                return "Japanese";
            }
            else if (WdLanguageID.wdItalian.ToString().ToLower().Equals(languageCode.ToLower()))
            {
                return "Italian";
            }
            else if (WdLanguageID.wdSpanish.ToString().ToLower().Equals(languageCode.ToLower()))
            {
                return "Spanish";
            }
            else if (WdLanguageID.wdTurkish.ToString().ToLower().Equals(languageCode.ToLower()))
            {
                return "Turkish";
            }
            else
            {
                return "";
            }
        }

        private static Document _tempDoc;

        /// <summary>
        /// The content of a hidden document in which content is built before it moves into the
        /// active one; the document is added on first use and kept while it stays open.
        /// </summary>
        public static Range GetRangeFromTempDoc()
        {
            // The document is added again when none is cached or when IsUndeleted reports that the
            // cached one is gone.
            if (_tempDoc == null || !_tempDoc.IsUndeleted())
            {
                // The add-in does not take the helper document for one of the user's.
                DocManager.ActivatingTempDoc = true;
                // The flag is cleared in finally, so it is not left set if Documents.Add throws.
                try
                {
                    _tempDoc = Globals.Application.Documents.Add(Visible: false);
                }
                finally
                {
                    DocManager.ActivatingTempDoc = false;
                }
            }
            return _tempDoc.Content;
        }

        /// <summary>
        /// Does a linear scan of the active document's styles and returns the first one whose
        /// localized name matches exactly, or null.
        /// </summary>
        public static Style GetStyleFromStyleName(string name)
        {
            return DocManager.ActiveDocument.Styles.Cast<Style>().FirstOrDefault(x => x.NameLocal == name);
        }

        /// <summary>
        /// Returns early when IsUndeleted is false. Otherwise the content is emptied and the
        /// document closes with Close(false), which discards changes without a save prompt.
        /// </summary>
        public static void CloseTempDoc(Document doc)
        {
            if (doc.IsUndeleted() == false) { return; }
            doc.Content.Text = string.Empty;
            doc.Close(false);
        }

        public static bool IsInBlockLabelCell(Range SelRange)
        {
            if (IsInWordTable(SelRange) == false) { return false; }

            if (Elements.Block.IsInBlockTable(SelRange) == false) { return false; }

            return false;
        }

        /// <summary>
        /// Looks only at the first paragraph of the range, so a block line further down the range
        /// is not detected.
        /// </summary>
        public static bool IsBlockLineinRange(Range rng)
        {
            return rng.Paragraphs[1].Range.IsOfStyle(StyleNames.BlockLine);
        }

        /// <summary>
        /// Counts a range as being in a content table only when its first table is nested, with a
        /// nesting level above 1. A table inside a cell of a top-level block table has level 2 and
        /// qualifies; the top-level table itself does not.
        /// </summary>
        public static bool IsInContentTable(this Range rng)
        {
            if (IsInWordTable(rng) == false) { return false; }
            Table table = rng.Tables[1];
            return table.NestingLevel > 1;
        }

        public static void RefreshTOC()
        {
            Document doc = Globals.Application.ActiveDocument;

            if (doc.TablesOfContents.Count > 0)
            {
                doc.TablesOfContents[1].Update();
            }
        }

        /// <summary>
        /// The test uses the range's last paragraph, so a range that starts in body text and ends
        /// in a table counts as in a table. The row check then reads rng.Tables[1].
        /// </summary>
        internal static bool IsInWordTable(this Range rng)
        {
            if (rng.Paragraphs[rng.Paragraphs.Count].Range.Tables.Count < 1) { return false; }
            if (rng.Tables[1].Rows.Count < 1) { return false; }
            return true;
        }

        /// <summary>
        /// Delegates to IsInContentTable, so a cursor in a top-level, non-nested table reports
        /// false here.
        /// </summary>
        internal static bool Get_IsInTable(Range rng)
        {
            return IsInContentTable( rng);
        }

        /// <summary>
        /// Climbs out of nested tables: each pass takes the paragraph just before the current table
        /// and uses the first table found there. It stops at nesting level 1, or yields null when
        /// that preceding paragraph lies outside any table.
        /// </summary>
        public static Table GetOuterTable(this Table table)
        {
            while (table != null && table.NestingLevel > 1)
            {
                Range container = table.Range.Previous(WdUnits.wdParagraph);

                if (container.Tables.Count > 0)
                    table = container.Tables[1];
                else
                    table = null;
            }

            return table;
        }

        public static bool IsInContentTable()
        {
            Selection cursel = GetCurrentSelection();
            return IsInContentTable(cursel.Range);
        }

        public static bool IsBlockLineInRange(Range rng)
        {

            while (rng.Paragraphs[1].GetStyleName() == StyleNames.BlockLine)
            {
                rng.MoveEnd();
                rng.CollapseToEnd();
            }

            return false;
        }

        public static bool IsEmptyCurrentRange(Range rng)
        {
            Range cselRange = rng;
            bool hasText = true;
            foreach (Paragraph para in cselRange.Paragraphs)
            {
                hasText = para.Range.Text.Length > 1 ? true : false;
                if (hasText == false)
                {
                    break;
                }
            }
            return hasText;
        }

        /// <summary>
        /// Returns null unless the range is in a nested content table. Otherwise it returns the
        /// nesting level Word reports for the range's tables.
        /// </summary>
        public static int? TableLevel(Range rng)
        {
            bool isInTable = FSTools.IsInContentTable(rng);
            if (isInTable == false) { return null; }

            return rng.Tables.NestingLevel;
        }

        /// <summary>
        /// Returns null when the range is in no Word list or has no style name. The FSPro bullet
        /// and numbered styles fix the level by name: BulletText2 gives 2 whatever Word's own level
        /// says. Any other list style falls back to Word's ListLevelNumber.
        /// </summary>
        public static int? ListLevel(Range rng)
        {
            if (rng.ListFormat.List == null) { return null; }
            string curstyle = rng.GetStyleName();
            if (curstyle == null) { return null; }
            if (curstyle == StyleNames.BulletText1 || curstyle == StyleNames.NumberedList1)
            {
                return 1;
            }
            else if (curstyle == StyleNames.BulletText2 || curstyle == StyleNames.NumberedList2)
            {
                return 2;
            }
            else if (curstyle == StyleNames.BulletText3 || curstyle == StyleNames.NumberedList3)
            {
                return 3;
            }
            else
            {
                return rng.ListFormat.ListLevelNumber;
            }
        }

        /// <summary>
        /// Decides by style name alone: only the three FSPro numbered-list styles count as ordered,
        /// even if Word numbers a paragraph of another style.
        /// </summary>
        public static bool ListIsOrdered(Range rng)
        {
            string curstyle = rng.GetStyleName();
            return (curstyle == StyleNames.NumberedList1 || curstyle == StyleNames.NumberedList2 || curstyle == StyleNames.NumberedList3);
        }

        /// <summary>
        /// Returns true as soon as any paragraph in the range has the style.
        /// </summary>
        internal static bool Range_IsStyle_InRange(Range rng, StyleName style)
        {
            foreach (Paragraph para in rng.Paragraphs)
            {
                if (para.GetStyleName() == style)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Walks a collapsed copy of the range one paragraph at a time, so the caller's range is
        /// untouched. Because the probe stays collapsed at a paragraph start, a paragraph that
        /// begins inside the range is checked even if it runs past range.End. Move returning 0 at
        /// the end of the document stops the walk.
        /// </summary>
        internal static bool StyleInRange(Range range, StyleName style)
        {
            Range rng = range.Duplicate;
            rng.CollapseToStart();
            while (rng.End <= range.End)
            {
                if (rng.GetStyleName() == style) return true;
                if (rng.Move(WdUnits.wdParagraph, 1) == 0) break;
            }
            return false;
        }

        /// <summary>
        /// At the end of the document a paragraph is added first, so MoveDown has a line to move
        /// to.
        /// </summary>
        internal static void Range_MoveSelectionDown(ref Selection cursel)
        {
            if (Range_AtEndOfDocument(cursel.Range))
            {
                cursel.InsertParagraphAfter();
            }
            cursel.MoveDown();
        }

        /// <summary>
        /// Collapses to the end and adds a paragraph when none follows. Then it moves the range one
        /// paragraph forward, so the move always lands somewhere.
        /// </summary>
        internal static void Range_MoveDown(this Range rng)
        {
            rng.CollapseToEnd();

            if (Range_AtEndOfDocument(rng))
            {
                InsertParaBelow(rng);
            }

            rng.Move(WdUnits.wdParagraph, 1);
        }

        /// <summary>
        /// Detects the end of the document by exception: with no next paragraph, Next returns null
        /// and the chained calls throw. Any exception here is taken as being at the end.
        /// </summary>
        private static bool Range_AtEndOfDocument(Range rng)
        {
            try
            {
                Range cselRange = rng.Next(WdUnits.wdParagraph).Paragraphs[1].Range;
                cselRange.Collapse(WdCollapseDirection.wdCollapseEnd);
                cselRange.MoveEnd(WdUnits.wdParagraph, 1);
            }
            catch
            {
                return true;
            }
            return false;
        }

        internal static bool AtFirstParagraphofDocument(Range rng)
        {
            Paragraph para = rng.GetFirstParagraph();
            return para.Previous() == null;
        }

        /// <summary>
        /// Compares the page on which this paragraph ends with the page on which the previous one
        /// ends. For example, a paragraph ending on page 4 after one ending on page 3 returns true,
        /// even if it began on page 3.
        /// </summary>
        internal static bool AtFirstParagraphofPage(Range rng)
        {
            Paragraph para = rng.GetFirstParagraph();
            if (para.Previous() == null) return true;

            int currPage = rng.GetFirstParagraph().Range.Information[WdInformation.wdActiveEndPageNumber];
            int precPage = rng.GetFirstParagraph().Previous().Range.Information[WdInformation.wdActiveEndPageNumber];

            return currPage != precPage;
        }

        internal static bool AtLastParagraph(Range rng)
        {
            return LastParagraphSelected(rng);
        }

        /// <summary>
        /// Allows for the closing paragraph mark. With Content.End at 500, any range ending at 498
        /// or later counts as reaching the last paragraph.
        /// </summary>
        internal static bool LastParagraphSelected(Range rng)
        {
            return rng.End >= rng.Document.Content.End - 2;
        }

        internal static void Error_MustbeinFSProTable()
        {
            DlgMessages.MustBeIn.Show(Translation.Literal("Table"));
        }

        /// <summary>
        /// Takes the tag ID of the selection's first table and keeps the part before the first
        /// underscore. It then counts the bookmarks named with the tag prefix plus that part; two
        /// or more mean the table is continued elsewhere. The selection must be in a table, or
        /// Tables[1] throws.
        /// </summary>
        public static bool IsTSPTableContinued()
        {
            Range rng = GetCurrentSelectionsRange();
            var targetBookmarkName = DocTagger.Id(rng.Tables[1]);
            var bits = targetBookmarkName.Split('_');

            // Hidden bookmarks are shown only while they are counted, so tag bookmarks are
            // included, and are hidden again afterwards.
            Globals.GetActiveDocument().Bookmarks.ShowHidden = true;

            var bookmark = Globals.GetActiveDocument().Bookmarks.Cast<Bookmark>().Where(x => x.Name.StartsWith(DocTagger.BookmarkPrefix + bits[0])).ToList().Count;
            Globals.GetActiveDocument().Bookmarks.ShowHidden = false;

            if (bookmark > 1)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only a nested table at level 2 can qualify, and only when its tag type is TopicSeePage.
        /// Top-level tables and deeper nesting return false.
        /// </summary>
        public static bool IsCurrentSelectionInsideTSPTable()
        {
            var rng = GetCurrentSelectionsRange();

            if (rng.Tables.Count > 0)
            {
                var table = rng.Tables[1];

                if (table.NestingLevel == 1)
                {
                    return false;
                }

                if (table.NestingLevel == 2)
                {
                    if (DocTagger.GetTableType(table) == Enums.TableType.TopicSeePage)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Steps the selection down line by line while it is inside a nested content table, then
        /// breaks the page there. A top-level table does not stop the break being placed inside it.
        /// </summary>
        public static void InsertPageBreak()
        {
            var rng = GetCurrentSelection();

            object unit = WdUnits.wdLine;
            object count = 1;
            object moveMode = WdMovementType.wdMove;
            while (Get_IsInTable(rng.Range))
            {
                rng.MoveDown(ref unit, ref count, ref moveMode);
            }

            object breakType = WdBreakType.wdPageBreak;
            rng.InsertBreak(ref breakType);
        }

        /// <summary>
        /// True only for an insertion point at position 0; a selection starting at 0 does not
        /// count.
        /// </summary>
        public static bool IsAtStartOfDocument()
        {
            var res = (Globals.Application.Selection.Type == WdSelectionType.wdSelectionIP &&
                    Globals.Application.Selection.Start == 0);

            return res;
        }

        /// <summary>
        /// True only for an insertion point just before the final paragraph mark. With Content.End
        /// at 120, the selection must end at 119.
        /// </summary>
        public static bool IsAtEndOfDocument()
        {
            var res = (Globals.Application.Selection.Type == WdSelectionType.wdSelectionIP &&
                    Globals.Application.Selection.End == DocManager.ActiveDocument.Content.End - 1);
            
            return res;
        }

        /// <summary>
        /// Adds the mapped list number in front of the element's Content and recurses through all
        /// descendants. For example "1.2" and "Intro" give "1.2Intro". The prefix is added to the
        /// current Content, so running it twice on the same tree adds it twice.
        /// </summary>
        private static void AppendTitleNumber(DocParentElement parent)
        {
            if (DocumentListNumberMapper.ContainsKey(parent.Guid))
            {
                parent.Content = DocumentListNumberMapper[parent.Guid] + parent.Content;
            }

            if (parent.HasChildren)
            {
                foreach (DocParentElement parentChild in parent.Children)
                {
                    AppendTitleNumber(parentChild);
                }
            }
        }

        /// <summary>
        /// Rebuilds the GUID-to-number map from the live document, then numbers each root item of
        /// the tree. The argument must be an FSProDocument, or the cast throws.
        /// </summary>
        public static void AttachTitleNumbers(DocParentElement doc)
        {
            GetDocumentTitleNumbers();

            if (DocumentListNumberMapper != null && DocumentListNumberMapper.Count > 0)
            {
                FSProDocument Doc = (FSProDocument)doc;
                if (Doc.RootItems != null)
                {
                    Doc.RootItems.ForEach((element) => AppendTitleNumber(element));
                }
            }
        }

        /// <summary>
        /// Walks every paragraph of the active document from the first. It records the list string
        /// of each non-empty heading paragraph that has outline or simple numbering.
        /// </summary>
        private static void GetDocumentTitleNumbers()
        {
            DocumentListNumberMapper = new Dictionary<string, string>();

            Document doc = Globals.GetActiveDocument();
            Range rng = doc.Range(ref objMissing, ref objMissing);

            Range cselRange = Globals.Application.ActiveDocument.Paragraphs[1].Range;

            do
            {
                // A length of 1 or less means the paragraph holds only its mark, so it is skipped.
                if (cselRange.Paragraphs[1].Range.End - cselRange.Paragraphs[1].Range.Start > 1)
                {
                    Paragraph paragraph = cselRange.Paragraphs[1];
                    var headingStyle = paragraph.Range.StyleIfHeading();

                    if (headingStyle == null)
                    {
                        // In a do-while loop, continue jumps to the Move condition, so skipped
                        // paragraphs still advance the walk.
                        continue;
                    }

                    if (cselRange.ListFormat.ListType == WdListType.wdListOutlineNumbering
                        || cselRange.ListFormat.ListType == WdListType.wdListSimpleNumbering)
                    {
                        // Add throws if two headings report the same GUID.
                        DocumentListNumberMapper.Add(paragraph.GetGuid(), paragraph.Range.ListFormat.ListString);
                    }
                }
            }
            while (cselRange.Move(WdUnits.wdParagraph, 1) > 0);
        }

        /// <summary>
        /// Failures to clear the clipboard are logged rather than thrown, so callers can call this
        /// in finally blocks.
        /// </summary>
        public static void ClearClipboard()
        {
            try
            {
                Clipboard.Clear();
            }
            catch (Exception ex)
            {
                Core.Helpers.LogHelper.Error("Cannot Clear Clipboard", ex, true);
            }
        }

        /// <summary>
        /// Copy closes the formating and the list of the parent element.
        /// To move the element we need to first copy and paste it and then delete the source element.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="destination">The destination.</param>
        /// <param name="deleteSource">if set to <c>true</c> [delete source].</param>
        public static void CopyPaste(Range source, Range destination, bool deleteSource)
        {
            // Pastes only when the clipboard holds a text format. The cut comes after the paste
            // because cutting replaces the clipboard content, and the finally clears whatever the
            // cut left there.
            try
            {
                source.Copy();

                IDataObject data = Clipboard.GetDataObject();
                if (data.GetData(DataFormats.Text) != null)
                {
                    destination.PasteSpecial();
                    if (deleteSource)
                        source.Cut();
                }
            }
            catch (Exception ex)
            {
                Core.Helpers.LogHelper.Error("Cannot Copy Paste", ex, true);
            }
            finally
            {
                ClearClipboard();
            }
        }

        public static bool MoveSource(Range source, Range destination)
        {
            bool success = false;
            try
            {
                //Word Keeps adding the bookmark with the original id while we copy and past and since pasting is async;
                //The status of the selected element might not be updated. So we need to move the element thru another method that does not 
                //involve word's clipboard; We need to use the word import and export fragment functions.
                var range = source.Duplicate;
                // Names the temporary file by the current tick count, so a tick value of 123456
                // gives "123456.xml" in the XML work folder.
                string tempFile = DateTime.Now.Ticks + ".xml";
                string doc_path = OpenXmlHelper.XmlDocFolder + tempFile;

                range.ExportFragment(doc_path, WdSaveFormat.wdFormatXML);

                // Table bookmarks in the source are re-tagged before the import so the imported copy
                // does not carry the same identifiers as the original, which is cut only once the
                // import has succeeded.
                ReTagTableBookmarks(source);

                // Cut runs only after the import has returned, so a failing import leaves the
                // source in place.
                destination.ImportFragment(doc_path);
                source.Cut();

                OpenXmlHelper.CleanTemporaryXmlFolder();

                success = true;
            }
            catch (Exception ex)
            {
                Core.Helpers.LogHelper.Error("Cannot Move Source", ex, true);
            }
            finally
            {
                ClearClipboard();
            }

            // Returns false when any step throws; the source is then left in place, or is still
            // in place beside the imported copy when only the cut failed.
            return success;
        }

        /// <summary>
        /// Hands the table retagging for blocks in the range to DocTagger.
        /// </summary>
        private static void ReTagTableBookmarks(Range source)
        {
           DocTagger.ReTagTablesInBlocks(source);
        }

        /// <summary>
        /// Flattens the outline into paragraphs in tree order: each top-level child's paragraph,
        /// then its descendants depth first. Every Tag must be a Paragraph, or the cast throws.
        /// </summary>
        public static List<Paragraph> GetHeadingsList()
        {
            var docOutline = DocManager.Active.Outline;
            var list = new List<Paragraph>();
            if (docOutline.HasChildren)
            {
                string name = null;
                foreach (var child in docOutline.Children)
                {
                    name = child.Name;
                    list.Add((Paragraph)child.Tag);
                    AddChildElements((child as DocParentElement), list);
                }
            }

            return list;
        }

        /// <summary>
        /// Adds each child's paragraph and recurses, except below blocks: a block's own paragraph
        /// is listed, but nothing under it.
        /// </summary>
        private static void AddChildElements(DocParentElement elem, List<Paragraph> list)
        {
            string name = null;
            if (elem.HasChildren)
            {
                foreach (var child in elem.Children)
                {
                    name = child.Name;
                    var range = child.GetAssociatedRange();
                    list.Add((Paragraph)child.Tag);
                    if (!(child is Store.FSProDocument.Block))
                    {
                        AddChildElements((child as DocParentElement), list);
                    }
                }
            }
        }

        /// <summary>
        /// Checks the current paragraph first, then moves forward one paragraph at a time. It stops
        /// on the first BlockLine paragraph, or at the last paragraph when Move returns 0.
        /// </summary>
        public static void MoveToNextBlockLine()
        {
            Selection cursel = GetCurrentSelection();
            do
            {
                if (cursel.Range.GetStyleName() == StyleNames.BlockLine.Name) break;
            }
            while ((cursel.Move(WdUnits.wdParagraph, 1) > 0));
        }

        /// <summary>
        /// Maps each untagged bookmark to the title of the latest map-title tag bookmark seen
        /// before it while enumerating. Bookmarks seen before any map title map to an empty string.
        /// For example, a map-title tag named with the prefix plus "abc", followed by a bookmark
        /// "ref1", gives ref1 -&gt; "abc".
        /// </summary>
        public static Dictionary<string, string> GetReferenceBookmarkMappedList()
        {
            Dictionary<string, string> bookmarkRT = new Dictionary<string, string>();
            Document doc = Globals.GetActiveDocument();
            Range rng = doc.Range(ref objMissing, ref objMissing);
            string title = "";
            if (Globals.UseHiddenBookmarks) rng.Bookmarks.ShowHidden = true;
            foreach (Bookmark mark in rng.Bookmarks)
            {
                if (mark.Range != null)
                {
                    dynamic style = mark.Range.Style;

                    if (style != null && style.NameLocal == StyleNames.MapTitle.InvariantName)
                    {
                        // Only prefixed bookmarks on a map-title paragraph change the current
                        // title; prefixed bookmarks are never added to the result.
                        if (mark.Name.StartsWith(DocTagger.BookmarkPrefix))
                            title = mark.Name.Substring(DocTagger.BookmarkPrefix.Length);

                    }
                    if (!mark.Name.StartsWith(DocTagger.BookmarkPrefix)) bookmarkRT.Add(mark.Name, title);
                }
            }


            if (Globals.UseHiddenBookmarks) rng.Bookmarks.ShowHidden = false;
            return bookmarkRT;
        }

        /// <summary>
        /// Moves a document element before or after a target, in the document. It refuses when the
        /// source ranks above the target, for example a chapter (4) onto a section (3). The outline
        /// is refreshed at the end.
        /// </summary>
        public static void MoveElement(DocElement source, DocElement target)
        {
            #region Validation
            if (source == null || target == null) return;
            if (GetElementHierarchy(source) > GetElementHierarchy(target)) return;
            #endregion

            Range sourceRange = null;
            Range targetRange = null;

            if (source is Store.FSProDocument.Block)
            {
                var sourceGuid = (source as Store.DocParentElement).Guid;
                var targetGuid = (target as Store.DocParentElement).Guid;

                // Dropping a block on itself is a no-op.
                if (sourceGuid == targetGuid) return;

                // Continuation content is removed from both blocks first, so the ranges found next
                // cover whole blocks.
                RemoveContinuedBlocks(source);
                RemoveContinuedBlocks(target);

                var bookmark = GetBookmark(sourceGuid);

                if (bookmark == null) return;

                sourceRange = bookmark.Range;

                bookmark = GetBookmark(targetGuid);

                if (bookmark == null) return;

                targetRange = bookmark.Range;

                // The selection must be on the source, because GetElementRange with IsBlock set
                // derives the block range from the current selection.
                sourceRange.Select();

                sourceRange = GetElementRange(sourceRange, true);
                if (sourceRange == null) return;
                // The source lies after the target, so the block moves up. The drop point is
                // prepared at the target's block line: two empty paragraphs go before it, and the
                // range is narrowed to a collapsed point styled Normal, where the fragment is
                // imported.
                if (sourceRange.Start > targetRange.Start)
                {
                    targetRange = targetRange.FindNearest(false, false, false, null, StyleNames.BlockLine);
                    targetRange.RemoveParaBetweenBlockLineAndBlockLabel();
                    targetRange.SelectStart();
                    int start = targetRange.End;
                    targetRange.InsertParagraphBefore();
                    targetRange.InsertParagraphBefore();
                    targetRange.Start = start;
                    targetRange.Select();
                    targetRange.Style = DocManager.Active.Styles.Normal;
                    targetRange.End = targetRange.Start;
                    targetRange.Select();

                    MoveSource(sourceRange, targetRange);

                    // After the import the target is found again by its GUID, and Normal
                    // paragraphs left between its block line and label are removed.
                    Bookmark newBookmark = GetBookmark(targetGuid);
                    if (newBookmark != null)
                    {
                        Range newrange = newBookmark.Range;
                        newrange.SelectStart();
                        targetRange = targetRange.FindNearest(false, false, false, null, StyleNames.BlockLine);
                        targetRange.RemoveParaBetweenBlockLineAndBlockLabel();
                    }
                }
                else
                {
                    targetRange = targetRange.FindNearest(false, false, false, null, StyleNames.BlockLine);

                    // When the block line is the last paragraph, the search is repeated with the
                    // second flag set, so the paragraphs inserted next fall before a block line
                    // that has text after it.
                    if (targetRange.Next(WdUnits.wdParagraph, 1) == null)
                    {
                        targetRange = targetRange.FindNearest(false, true, false, null, StyleNames.BlockLine);
                    }

                    targetRange.SelectStart();
                    int start = targetRange.End;
                    targetRange.InsertParagraphBefore();
                    targetRange.InsertParagraphBefore();
                    targetRange.Start = start;
                    targetRange.Select();
                    targetRange.Style = DocManager.Active.Styles.Normal;
                    targetRange.End = targetRange.Start;
                    targetRange.Select();

                    MoveSource(sourceRange, targetRange);

                    Bookmark newBookmark = GetBookmark(targetGuid);
                    if (newBookmark != null)
                    {
                        Range newrange = newBookmark.Range;
                        newrange.SelectStart();
                        targetRange = targetRange.FindNearest(false, false, false, null, StyleNames.BlockLine);
                        targetRange.RemoveParaBetweenBlockLineAndBlockLabel();
                    }
                }
            }
            else
            {
                // Non-block elements span from their title to the next title of their own level or
                // of any listed higher level, or to the end of the document.
                var style = GetStyleName(source);
                var parentStyleList = new List<StyleName>() { 
                    style, StyleNames.SectionTitle, StyleNames.ChapterTitle, StyleNames.PublicationTitle,StyleNames.PartTitle};

                if (parentStyleList.Count == 0) return;
                if (style == null) return;

                sourceRange = GetElementRange(source);
                if (sourceRange == null) return;

                var endRange = sourceRange.Duplicate.FindNearest(false, false, false, null, parentStyleList.ToArray());
                if (endRange != null) endRange.Select();
                sourceRange.End = (endRange == null) ? Globals.Application.ActiveDocument.Range(ref objMissing, ref objMissing).End : endRange.Start;
                sourceRange.Select();

                string guid = (target as Store.DocParentElement).Guid;
                targetRange = target.GetAssociatedRange();

                if (targetRange == null) return;
                int temp;
                // When moving up, the fragment goes in at the target's start. When moving down, it
                // goes in at the next title of the same level after the target, or at the end of
                // the document.
                if (sourceRange.Start > targetRange.Start)
                {
                    targetRange.End = targetRange.Start = temp = targetRange.Start;
                    MoveSource(sourceRange, targetRange);
                }
                else
                {
                    var r = targetRange.Duplicate.FindNearest(false, false, false, null, style);
                    temp = (r == null ? Globals.Application.ActiveDocument.Range(ref objMissing, ref objMissing).End : r.Start);
                    targetRange.End = temp;
                    targetRange.Start = temp;
                    // With no later title, a paragraph styled Normal is added at the end of the
                    // document, and the drop point is collapsed at the new end.
                    if (r == null)
                    {
                        targetRange.InsertParagraphAfter();
                        targetRange.End = temp = Globals.Application.ActiveDocument.Range(ref objMissing, ref objMissing).End;
                        targetRange.Start = temp;
                        targetRange.Style = DocManager.Active.Styles.Normal;
                    }
                    targetRange.Select();

                    MoveSource(sourceRange, targetRange);
                }
            }

            TorlaRio.FSPro.Word.Domain.DocManager.Active.UpdateOutline(true, true);
        }

        /// <summary>
        /// Ranks elements by runtime type name, from Block (1) to Publication (6). Any other type
        /// gets -1, so it never fails the "source ranks above target" check as a source.
        /// </summary>
        private static int GetElementHierarchy(DocElement element)
        {
            switch (element.GetType().Name)
            {
                case "Block":
                    return 1;
                case "Map":
                    return 2;
                case "Section":
                    return 3;
                case "Chapter":
                    return 4;
                case "Part":
                    return 5;
                case "Publication":
                    return 6;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Walks paragraphs forward from the range. It stops at a block label or at a collapsed
        /// range, deletes Normal paragraphs and steps past any other style. A missing next
        /// paragraph also ends the walk.
        /// </summary>
        private static void RemoveParaBetweenBlockLineAndBlockLabel(this Range rng)
        {
            string style = string.Empty;
            Range rng_original = rng;
            while (rng != null && rng.Start != rng.End)
            {
                style = rng.GetStyleName();
                if (style == StyleNames.BlockLabel.InvariantName) return;

                if (style == StyleNames.Normal.InvariantName)
                {
                    rng.Delete();
                }
                else
                {
                    rng = rng.Next(WdUnits.wdParagraph, 1);
                }
            }
        }

        /// <summary>
        /// Does nothing unless GetContinuedCount finds continued map titles before the next map
        /// title. Otherwise it walks forward and removes each continuation, stopping at the next
        /// map title.
        /// </summary>
        private static void RemoveContinuedBlocks(DocElement element)
        {
            Range range = element.GetAssociatedRange();
            int count = range.Duplicate.GetContinuedCount();
            if (count > 0)
            {
                string style = string.Empty;
                while (range != null)
                {
                    style = range.GetStyleName();
                    // A table in the way is skipped whole: the range jumps to just after the first
                    // table, so the style check does not see each cell's paragraphs.
                    if (range.Tables.Count > 0)
                    {
                        Range rng = range.Tables[1].Range;
                        range.Start = rng.End;
                        range.CollapseToStart();
                    }

                    if (style == StyleNames.MapTitleContinued) DocContinuer.RemoveContinue(range.Paragraphs.First);
                    if (style == StyleNames.MapTitle) return;
                    range = range.Next(WdUnits.wdParagraph);
                }
            }
        }

        /// <summary>
        /// Returns the first bookmark whose name contains the ID anywhere, not only as an exact
        /// match. Hidden bookmarks are shown during the search and hidden again on both return
        /// paths.
        /// </summary>
        public static Bookmark GetBookmark(String Id)
        {
            Document doc = DocManager.ActiveDocument;
            Bookmarks bookmarks;

            doc.Range(ref objMissing, ref objMissing).Bookmarks.ShowHidden = true;

            bookmarks = Globals.GetActiveDocument().Bookmarks;

            foreach (Bookmark mark in bookmarks)
            {
                if (mark.Name.Contains(Id))
                {
                    DocManager.ActiveDocument.Range(ref objMissing, ref objMissing).Bookmarks.ShowHidden = false;
                    return mark;
                }
            }

            DocManager.ActiveDocument.Range(ref objMissing, ref objMissing).Bookmarks.ShowHidden = false;
            return null;
        }

        /// <summary>
        /// Counts continued map-title paragraphs after the range, stopping at the next map title or
        /// at the end of the document. The walk starts at the following paragraph, so the range's
        /// own paragraph is not counted.
        /// </summary>
        private static int GetContinuedCount(this Range range)
        {
            int count = 0;
            string style = string.Empty;
            while ((range = range.Next(WdUnits.wdParagraph)) != null)
            {
                style = range.GetStyleName();
                if (style == StyleNames.MapTitleContinued) count++;
                if (style == StyleNames.MapTitle) break;
            }
            return count;
        }

        /// <summary>
        /// A block's range comes from the current selection, so the caller must select the block
        /// first. Other valid elements run from their associated range's start to the next
        /// own-level, section or chapter title, or to the end of the document. Unsupported types
        /// return null.
        /// </summary>
        public static Range GetElementRange(DocElement source)
        {
            if (IsElementValid(source))
            {
                if (source is Store.FSProDocument.Block)
                    return Elements.Block.GetBlockRangeFromSelection();
                else
                {
                    var style = GetStyleName(source);
                    var parentStyleList = new List<StyleName>() { 
                    style, StyleNames.SectionTitle, StyleNames.ChapterTitle};

                    if (parentStyleList.Count == 0) return null;

                    var range = source.GetAssociatedRange();
                    object start = range.Start;
                    range = range.FindNearest(false, false, true, null, parentStyleList.ToArray());
                    object end = (range == null) ? Globals.GetActiveDocument().Range(ref objMissing, ref objMissing).End : range.Start;
                    return Globals.GetActiveDocument().Range(ref start, ref end);
                }
            }
            return null;
        }

        /// <summary>
        /// For non-blocks, the search starts at the current selection, not at the given range; only
        /// the style is read from the range. The result runs to the next title of that same style,
        /// or to the end of the document. It returns null when the range's style is not a known
        /// FSPro style.
        /// </summary>
        public static Range GetElementRange(Range range, bool IsBlock)
        {
            if (IsBlock)
                return Elements.Block.GetBlockRangeFromSelection();
            else
            {
                var style = StyleNames.GetStyle(range.GetStyleName());

                if (style == null) return null;

                var sourceRange = GetCurrentSelectionsRange();
                object start = sourceRange.Start;
                sourceRange = sourceRange.FindNearest(false, false, true, null, style);
                object end = (sourceRange == null) ? Globals.GetActiveDocument().Range(ref objMissing, ref objMissing).End : sourceRange.Start;

                return Globals.GetActiveDocument().Range(ref start, ref end);
            }
        }

        /// <summary>
        /// Maps each element type to its title style. Blocks and any other type get null.
        /// </summary>
        private static StyleName GetStyleName(DocElement source)
        {
            return (source is Store.FSProDocument.Map) ? StyleNames.MapTitle :
                (source is Store.FSProDocument.Chapter) ? StyleNames.ChapterTitle :
                (source is Store.FSProDocument.Section) ? StyleNames.SectionTitle :
                (source is Store.FSProDocument.Part) ? StyleNames.PartTitle : null;
        }

        private static bool IsElementValid(DocElement source)
        {
            return source is Store.FSProDocument.Block ||
                source is Store.FSProDocument.Map ||
                source is Store.FSProDocument.Chapter ||
                source is Store.FSProDocument.Section ||
                source is Store.FSProDocument.Part;
        }

        /// <summary>
        /// Parses the name with Enum.Parse, which throws on an unknown name. Content tables win
        /// over blocks, and blocks over maps. The outline is refreshed for the heading level that
        /// changed; outside all three, nothing happens.
        /// </summary>
        public static void ChangeInfoType(string infotype)
        {
            var type = (Enums.InfoType)Enum.Parse(typeof(Enums.InfoType), infotype);
            var currPara = GetCurrentSelectionsRange().GetFirstParagraph();
            //Add or remove info type attributes in a Content table
            if (IsInContentTable(currPara.Range))
            {
                var currTable = Elements.Table.GetCurrentContentsTable();
                currTable.CheckAndSetType(type);
                DocManager.Active.UpdateOutline(Enums.Headings.BlockLabel, false);
            }
            //Add or remove info type attributes in a Block
            else if (Elements.Block.IsInBlock(currPara.Range))
            {
                var block = Elements.Block.GetParentBlock(currPara.Range);
                block.CheckAndSetType(type);
                DocManager.Active.UpdateOutline(Enums.Headings.BlockLabel, false);
            }
            //Add or remove info type attributes in a Map Label
            else if (Elements.Map.IsInMap(currPara.Range))
            {
                var mapRange = Elements.Map.GetCurrentMapsLabel();
                if (mapRange == null) return;
                mapRange.CheckAndSetType(type);
                DocManager.Active.UpdateOutline(Enums.Headings.MapTitle, false);
            }
            else
            {
                return;
            }
        }

        /// <summary>
        /// For a content table or a block, the type goes on the range's first table; for a map, it
        /// goes on the map label paragraph. Only then is that paragraph tagged for the element; in
        /// other places the method returns without tagging.
        /// </summary>
        public static void ChangeInfoType(string infotype, Range range, DocElement el)
        {
            var type = (Enums.InfoType)Enum.Parse(typeof(Enums.InfoType), infotype);
            var currPara = range.GetFirstParagraph();
            //Add or remove info type attributes in a Content table
            if (IsInContentTable(range) || Elements.Block.IsInBlock(range))
            {
                var currTable = range.Tables[1];
                currTable.CheckAndSetType(type);
            }
            //Add or remove info type attributes in a Map Label
            else if (Elements.Map.IsInMap(range))
            {
                currPara = Elements.Map.GetMapsLabel(range);
                if (currPara == null) return;
                currPara.CheckAndSetType(type);
            }
            else
            {
                return;
            }
            currPara.CheckOrSetTag(el);
        }

        /// <summary>
        /// Chooses the block or general table style from the active font set and leaves the table
        /// untouched when none is found. Cells on the table's edge get the outer border on those
        /// sides and the inner border elsewhere. In a 2x3 table, cell (1,1) has outer top and left,
        /// and cell (2,3) has outer bottom and right.
        /// </summary>
        public static void SetTableBorderProperties(Table tbl, bool IsBlock)
        {
            var tableStyle = (DocManager.Active.Styles.ActiveFontSet == null || DocManager.Active.Styles.ActiveFontSet.TableStyles == null)
                ? null : DocManager.Active.Styles.ActiveFontSet.TableStyles.Find(x => x.Name == (IsBlock ? StyleNames.BlockTableStyle : StyleNames.TableStyle));

            if (tableStyle == null) return;

            Rows rows = tbl.Rows;
            int rowCount = rows.Count;
            int rowIndex = 0;

            foreach (Row row in rows)
            {
                rowIndex++;
                int cellIndex = 0;
                Cells cells = row.Cells;
                // Counting cells per row lets a row with fewer cells still get its right-edge
                // border on its own last cell.
                int cellCount = cells.Count;
                foreach (Cell cell in cells)
                {
                    bool left = false;
                    bool top = false;
                    bool right = false;
                    bool bottom = false;
                    cellIndex++;
                    if (rowIndex == 1)
                    {
                        Border border = cell.Borders[WdBorderType.wdBorderTop];
                        SetBorderValues(border, true, tableStyle);
                        top = true;
                    }
                    if (cellIndex == 1)
                    {
                        Border border = cell.Borders[WdBorderType.wdBorderLeft];
                        SetBorderValues(border, true, tableStyle);
                        left = true;
                    }
                    if (rowIndex == rowCount)
                    {
                        Border border = cell.Borders[WdBorderType.wdBorderBottom];
                        SetBorderValues(border, true, tableStyle);
                        bottom = true;
                    }
                    if (cellIndex == cellCount)
                    {
                        Border border = cell.Borders[WdBorderType.wdBorderRight];
                        SetBorderValues(border, true, tableStyle);
                        right = true;
                    }

                    if (left == false)
                    {
                        Border border = cell.Borders[WdBorderType.wdBorderLeft];
                        SetBorderValues(border, false, tableStyle);
                    }
                    if (top == false)
                    {
                        Border border = cell.Borders[WdBorderType.wdBorderTop];
                        SetBorderValues(border, false, tableStyle);
                    }
                    if (right == false)
                    {
                        Border border = cell.Borders[WdBorderType.wdBorderRight];
                        SetBorderValues(border, false, tableStyle);
                    }
                    if (bottom == false)
                    {
                        Border border = cell.Borders[WdBorderType.wdBorderBottom];
                        SetBorderValues(border, false, tableStyle);
                    }
                }
            }
        }

        /// <summary>
        /// Picks the outer or inner definition. An unset definition, or a width the converter
        /// cannot map, removes the line rather than leaving Word's current border.
        /// </summary>
        private static void SetBorderValues(Border border, bool IsOuterBorder, Store.FontSet.TableStyle tableStyle)
        {
            var borderInfo = IsOuterBorder ? tableStyle.OuterBorder : tableStyle.InnerBorder;

            if (borderInfo != null && borderInfo.IsSet)
            {
                WdLineWidth? borderWidth = Domain.FSProStyles.Converters.GetLineWidth(borderInfo.Width);
                if (borderWidth != null)
                {
                    border.LineStyle = Domain.FSProStyles.Converters.GetBorderLineStyle(borderInfo.Style);
                    // The stored hex colour string is converted to an integer and cast straight to
                    // WdColor.
                    border.Color = (WdColor)Core.ColorExtensions.ToHexInt(borderInfo.Color);
                    border.LineWidth = borderWidth.Value;
                }
                else
                {
                    border.LineStyle = WdLineStyle.wdLineStyleNone;
                }
            }
            else
            {
                border.LineStyle = WdLineStyle.wdLineStyleNone;
            }
        }

        /// <summary>
        /// Moves a document element as the outline tree orders it. The source spans from its start
        /// to the start of the next element in tree order, or to the end of the document. A block
        /// goes in before the target block's line; a larger element goes in before the target's
        /// next element.
        /// </summary>
        internal static void MoveElement(TorlaRio.FSPro.UI.ITreeElement source, TorlaRio.FSPro.UI.ITreeElement target)
        {
            #region Validation
            if (source == null || target == null) return;

            var sourceTreeElement = (TorlaRio.FSPro.UI.FsproDocumentTreeElement)source;
            var targeTreeElement = (TorlaRio.FSPro.UI.FsproDocumentTreeElement)target;

            var sourceHierarchy = GetElementHierarchy(sourceTreeElement.DocElement);
            var targetHierarchy = GetElementHierarchy(targeTreeElement.DocElement);

            if (sourceHierarchy > targetHierarchy) return;

            // The source already follows the target, so there is nothing to do.
            if (target.Next == source)
            {
                //The Element is already where we are trying to move it to.
                return;
            }

            if (targetHierarchy == 2)
            {
                //Some content Tables have an invisible row or two ate the start that cause the range to include parts of the next section.
                //To avoid this, we need to move the target one step down.
                if (sourceHierarchy == 1)
                {
                    var firstChild = (target.Children.FirstOrDefault());

                    if (firstChild == sourceTreeElement)
                    {
                        //Return. The block is already where we want to move it to.
                        return;
                    }

                    //Instead of moving it to map level we move it directly in the map
                    targetHierarchy = 1;
                }
            }
            #endregion


            //Find the start of the source element
            int sourceStart;
            if (sourceHierarchy == 1)
            {
                //Remove any more content data from the block when moving.
                RemoveContinuedBlocks(sourceTreeElement.DocElement);
                // A block's start is taken from its full block range, not from its tagged
                // paragraph, so the whole block moves.
                sourceStart = Elements.Block.GetBlockRange(sourceTreeElement.DocElement.GetAssociatedRange()).Start;
            }
            else
            {
                sourceStart = sourceTreeElement.DocElement.GetAssociatedRange().Start;
            }

            //Find the end of the source element
            TorlaRio.FSPro.UI.ITreeElement next = sourceTreeElement.FindNextParent();
            int? previousStart = null;
            // FindNextParent gives the next sibling, or an ancestor's next sibling. For a block
            // that is the last child of map M1, followed by map M2, the source ends where M2
            // starts.
            if (next != null)
            {
                int previousHierarchy = GetElementHierarchy((next as TorlaRio.FSPro.UI.FsproDocumentTreeElement).DocElement);
                previousStart = (previousHierarchy == 1)
                    ? Elements.Block.GetBlockRange(((TorlaRio.FSPro.UI.FsproDocumentTreeElement)next).DocElement.GetAssociatedRange()).Start
                    : (((TorlaRio.FSPro.UI.FsproDocumentTreeElement)next).DocElement.GetAssociatedRange().Start);
            }
            else
            {
                previousStart = Globals.Application.ActiveDocument.Range(ref objMissing, ref objMissing).End;
            }


            Range sourceRange = Globals.Application.ActiveDocument.Range(sourceStart, previousStart);
            int? targetStart = null;

            if (targetHierarchy == 1)
            {
                // When the target is the source's previous sibling, the target steps back one more
                // element, or to its parent.
                if (target == source.Previous)
                {
                    targeTreeElement = (TorlaRio.FSPro.UI.FsproDocumentTreeElement)targeTreeElement.FindPreviousOrParent();
                }

                RemoveContinuedBlocks(targeTreeElement.DocElement);

                Range targetRange = targeTreeElement.DocElement.GetAssociatedRange();
                targetRange = targetRange.FindNearest(false, false, false, null, StyleNames.BlockLine);
                targetRange.SelectStart();
                // Two empty paragraphs are inserted before the target's block line, and the range
                // is narrowed to a collapsed point there, which becomes the drop point.
                var start = targetRange.End;
                targetRange.InsertParagraphBefore();
                targetRange.InsertParagraphBefore();
                targetRange.Start = start;
                targetRange.Select();

                //We need to set the style of this range to NormalContent so that, if it is a block label, it will end up being taged.
                targetRange.Style = DocManager.Active.Styles.Normal;
                targetRange.End = targetRange.Start;
                targetRange.Select();
                targetStart = targetRange.End;
            }
            else
            {
                TorlaRio.FSPro.UI.ITreeElement nextParent = null;
                if (target == source.Previous)
                {
                    target = (TorlaRio.FSPro.UI.FsproDocumentTreeElement)targeTreeElement.FindPreviousOrParent();
                }


                // When dropping onto its own parent, the source goes before the parent's first
                // child, unless it already is that first child.
                if (targeTreeElement == sourceTreeElement.Parent)
                {
                    nextParent = targeTreeElement.Children.FirstOrDefault();
                    if (nextParent == sourceTreeElement) return;
                }
                else
                {
                    nextParent = target.FindNextParent();
                }

                // A paragraph is inserted before the next element, and the drop point is one
                // character before that element's new start, clamped at 0. Without a next element,
                // the drop point is the old end of the document and a paragraph is added after it.
                if (nextParent != null)
                {
                    ((TorlaRio.FSPro.UI.FsproDocumentTreeElement)nextParent).DocElement.GetAssociatedRange().InsertParagraphBefore();
                    targetStart = ((TorlaRio.FSPro.UI.FsproDocumentTreeElement)nextParent).DocElement.GetAssociatedRange().Start - 1;

                    if (targetStart < 0) { targetStart = 0; }
                }
                else
                {
                    targetStart = Globals.Application.ActiveDocument.Range(ref objMissing, ref objMissing).End;
                    Globals.Application.ActiveDocument.Range(ref objMissing, ref objMissing).InsertParagraphAfter();
                }
            }

            // Start and end are equal, so the import goes in at a collapsed point.
            int sourceEnd = targetStart.Value;
            Range targetRange2 = Globals.Application.ActiveDocument.Range(targetStart, sourceEnd);
            targetRange2.Select();
            MoveSource(sourceRange, targetRange2);

            // Block moves leave empty Normal paragraphs at the drop point, so those between the
            // nearest block line and the next label are removed.
            if (targetHierarchy == 1)
            {
                targetRange2 = targetRange2.FindNearest(false, false, false, null, StyleNames.BlockLine);
                if (targetRange2 != null)
                {
                    targetRange2.RemoveParaBetweenBlockLineAndBlockLabel();
                }
            }
        }

        /// <summary>
        /// Returns the previous sibling, or else the parent. The result is null only for a first
        /// root element with no parent.
        /// </summary>
        public static TorlaRio.FSPro.UI.ITreeElement FindPreviousOrParent(this TorlaRio.FSPro.UI.ITreeElement element)
        {
            if (element.Previous != null)
            {
                return element.Previous;
            }
            else
            {
                return element.Parent;
            }
        }

        /// <summary>
        /// Returns the next sibling, or climbs to the nearest ancestor that has one. For example,
        /// the last block of the last map in a chapter yields the chapter's next sibling. At a root
        /// with nothing after it, the result is null.
        /// </summary>
        public static TorlaRio.FSPro.UI.ITreeElement FindNextParent(this TorlaRio.FSPro.UI.ITreeElement element)
        {
            if (element.Next != null)
            {
                return element.Next;
            }
            else
            {
                if (element.Parent != null)
                {
                    return FindNextParent(element.Parent);
                }
                else
                {
                    return null;
                }
            }
        }
    }
}
