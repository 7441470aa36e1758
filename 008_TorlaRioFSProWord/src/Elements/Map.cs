/*
 * Creates map structures in a Word document through the Office interop API and finds the ranges
 * and titles around them. CreateNew, CreateNewSet and CreateNewFromPath all lead into
 * CreateViaOxml. It picks an insertion point with GetInsertRange and sets aside any tag bookmark
 * there. It then either inserts generated Open XML for a fresh map or imports one fragment per
 * reusable file path, and registers the result with the active outline through DocReader. The
 * remaining methods walk paragraphs backward or forward by style to decide whether a range is
 * inside a map, find its nearest title, or work out the full span of a map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CSharp;
using MessageBox = System.Windows.MessageBox;
using Bookmark = Microsoft.Office.Interop.Word.Bookmark;
using Paragraph = Microsoft.Office.Interop.Word.Paragraph;
using Range = Microsoft.Office.Interop.Word.Range;
using Style = Microsoft.Office.Interop.Word.Style;
using WdInformation = Microsoft.Office.Interop.Word.WdInformation;
using WdUnits = Microsoft.Office.Interop.Word.WdUnits;
using Word = Microsoft.Office.Interop.Word;

namespace TorlaRio.FSPro.Word.Elements
{
    using FSPro.Domain;
    using FSPro.Enums;
    using FSPro.Store;
    using FSPro.Word.Domain;
    using FSPro.Word.Helpers;
    using UserInput = FSPro.Enums.UserInput;

    public class Map
    {
        #region Private fields
        
        /// <summary>
        /// Title styles ordered from highest to lowest; a style's index here is its level, so
        /// PublicationTitle is 0 and MapTitle is 4.
        /// </summary>
        private static readonly StyleName[] _levels;
        /// <summary>
        /// Only Chapter, Part and Section have entries, so looking up any other TitleLevel here
        /// throws KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<UserInput.TitleLevel, StyleName> _titleLevelMap;
        /// <summary>
        /// Reverse of _levels, from style to index; ChapterTitle maps to 2. A style that is not in
        /// _levels has no entry here.
        /// </summary>
        private static readonly Dictionary<StyleName, int> _levelMap;

        #endregion

        #region Public static methods

        /// <summary>
        /// Builds the level tables once, before first use. _levelMap is filled from _levels so the
        /// two always agree, and Add would throw if a style were listed twice.
        /// </summary>
        static Map()
        {
            _levels = new[] { StyleNames.PublicationTitle, StyleNames.PartTitle, StyleNames.ChapterTitle, StyleNames.SectionTitle, StyleNames.MapTitle  };
            _titleLevelMap = new Dictionary<UserInput.TitleLevel, StyleName>()
                             {
                                 {UserInput.TitleLevel.Chapter, StyleNames.ChapterTitle},
                                 {UserInput.TitleLevel.Part, StyleNames.PartTitle },
                                 {UserInput.TitleLevel.Section, StyleNames.SectionTitle }
                             };
            _levelMap = new Dictionary<StyleName, int>();
            for(int i = 0;i< _levels.Length; i++)
                _levelMap.Add(_levels[i], i);
        }

        /// <summary>
        /// Wraps a single reusable item in a one-element set; a null item stays null, which later
        /// means a fresh map is generated instead of imported.
        /// </summary>
        internal static void CreateNew(CreationInfo.Map info = null, ReusableItem copyFrom = null, Enums.InfoType infoType = 0)
        {
            CreateNewSet(info, copyFrom == null ? null : new[] { copyFrom }, infoType);
        }

        /// <summary>
        /// Turns each reusable item into its file path. A null set stays null through the ?.
        /// operator.
        /// </summary>
        internal static void CreateNewSet(CreationInfo.Map info = null, IEnumerable<ReusableItem> copyFrom = null, Enums.InfoType infoType = 0)
        {
            CreateNewFromPath(info, copyFrom?.Select(x => SettingsManager.GetReusablePath(x)), infoType);
        }

        /// <summary>
        /// When Globals.Staging is set and the active outline's HasMaxCount(5) check is true, only
        /// a message is shown and nothing is created.
        /// </summary>
        internal static void CreateNewFromPath(CreationInfo.Map info = null, IEnumerable<string> copyFromPathName = null, Enums.InfoType infoType = 0)
        {
            if (Globals.Staging && DocManager.Active.Outline.HasMaxCount(5))
            {
                DlgMessages.OperationNotAllowedInStaging.Show();
            }
            else
            {
                if (info == null)
                    info = CreationInfo.MapDefault();
                CreateViaOxml(info, copyFromPathName, infoType);
            }
        }

        /// <summary>
        /// Finds where a new map goes, starting from the collapsed selection and moving forward
        /// until a paragraph in one of the stop styles is reached.
        /// </summary>
        private static Range GetInsertRange(CreationInfo.Map info, bool reusableItem)
        {
            Range rng = FSTools.GetCurrentSelectionsRange();
            rng.CollapseToStart();
            // Content that is only a paragraph mark means an empty document, so the selection is
            // used as is.
            if (rng.Document.Content.Text == "\r")
                return rng;

            StyleName[] stopStyles = StyleNames.TopLevelHeadings;
            // When importing with an overview, any title at or above the chosen level also stops
            // the search; with Chapter the stop styles are PublicationTitle, PartTitle and
            // ChapterTitle.
            if (info.IncludeOverview & reusableItem)
                stopStyles = GetStylesAbove(_titleLevelMap[info.TitleLevel]);

            // When already on a stop heading, an overview title goes in front of that heading and
            // other content goes after it.
            if (rng.IsOneOfStyles(stopStyles))
                return info.CreateOverviewMapTitle ? rng.Paragraphs[1].Range.CollapseToStart() : rng.Paragraphs[1].Range.CollapseToEnd();

            bool reachedEnd = false;
            // MoveStart returns 0 once there is no further paragraph, which ends the walk at the
            // document end.
            while (true)
            {
                if (rng.MoveStart(WdUnits.wdParagraph) == 0)
                {
                    reachedEnd = true;
                    break;
                }
                if (rng.IsOneOfStyles(stopStyles))
                    break;
            }
            // If no stop heading was found, a paragraph is appended and the range collapsed past
            // it, so the map goes at the end of the document.
            if (reachedEnd)
            {
                rng.InsertParagraphAfter();
                rng.CollapseToEnd();
            }
            return rng;
        }

        /// <summary>
        /// Inserts the map content and then finishes its title paragraph: restores the tag
        /// bookmark, sets the info type, and applies the page-break or style setting before
        /// selecting it.
        /// </summary>
        private static void CreateViaOxml(CreationInfo.Map info, IEnumerable<string> copyFrom, Enums.InfoType infoType)
        {
            Range insertRange = GetInsertRange(info, copyFrom != null);
            insertRange.TextRetrievalMode.IncludeHiddenText = true;

            string tagName = null;
            Paragraph tagParagraph = null;
            var tagBookmarks = new List<Bookmark>();
            // Hidden bookmarks are only listed in Bookmarks while ShowHidden is true, so this lets
            // hidden tag bookmarks be found.
            if (Globals.UseHiddenBookmarks)
                insertRange.Bookmarks.ShowHidden = true;
            // If several tag bookmarks match, the last one's name and paragraph are kept for
            // restoring. Deleting happens in a second loop so the collection is not changed while
            // it is being enumerated.
            foreach (Bookmark bookmark in insertRange.Bookmarks)
            {
                if (bookmark.Name.StartsWith(DocTagger.BookmarkPrefix))
                {
                    tagName = bookmark.Name;
                    tagParagraph = bookmark.Range.Paragraphs[1];
                    tagBookmarks.Add(bookmark);
                }
            }
            foreach (Bookmark bookmark in tagBookmarks)
                bookmark.Delete();

            if (copyFrom == null)
            {
                // After the empty paragraph is added, moved is 0 when no character follows the
                // insertion point, that is, at the document end.
                insertRange.InsertParagraphBefore();
                Range after = insertRange.Duplicate;
                after.CollapseToEnd();
                int moved = after.MoveStart(WdUnits.wdCharacter, 1);

                // The block table width is scaled by 20 before conversion, so a width of 450
                // becomes 9000.
                string xml = new OpenXmlMapController(insertRange.WordOpenXML, DocManager.Active.Styles.ActiveFontSet, info, Convert.ToUInt32(Block.GetBlockTableWidth(insertRange) * 20f), true).GetAppendedOpenXml();
                insertRange.InsertXML(xml);

                Range mapRange = insertRange.Duplicate;
                // The range to register ends where the following content starts, or at the
                // document end when nothing followed.
                mapRange.End = moved == 0 ? insertRange.Document.Content.End : after.End;
                new DocReader().AddMapsToDocument(mapRange, DocManager.Active.Outline);
            }
            else
            {
                // targetRange spans the insertion point plus one character, and importRange marks
                // where the next fragment goes.
                Range targetRange = insertRange.Duplicate;
                Range importRange = insertRange.Duplicate;
                targetRange.MoveEnd(WdUnits.wdCharacter, 1);

                // Font set fallback order: the active font set, then the settings default, then
                // "Default".
                string fontSetName = DocManager.Active.Styles?.ActiveFontSet?.Name ?? Globals.Settings.DefaultFontSetName ?? "Default";
                bool appendedAtEnd = false;
                int index = 0;
                string[] paths = copyFrom.ToArray();
                foreach (string path in paths)
                {
                    string fragment = OpenXmlHelper.ApplyFontSet(path, fontSetName, null);
                    importRange.ImportFragment(fragment, true);
                    // Once the target range has shrunk to nothing, or an earlier fragment already
                    // went to the end, each later fragment is placed at the document end. A new
                    // paragraph is added between fragments, but not after the last one.
                    if (appendedAtEnd || targetRange.Start == targetRange.End)
                    {
                        importRange = importRange.Document.Content;
                        if (index == paths.Length - 1)
                        {
                            importRange.MoveEnd(WdUnits.wdCharacter, 1);
                            importRange.CollapseToEnd();
                        }
                        else
                        {
                            importRange.InsertParagraphAfter();
                            importRange.CollapseToEnd();
                            importRange.MoveEnd(WdUnits.wdParagraph, 1);
                        }
                        appendedAtEnd = true;
                    }
                    else
                    {
                        // Otherwise the next fragment goes one character before the end of
                        // targetRange, in front of the content that followed the insertion point.
                        importRange = targetRange.Duplicate;
                        importRange.CollapseToEnd();
                        importRange.MoveEnd(WdUnits.wdCharacter, -1);
                    }
                    index++;
                }
                // When fragments went to the document end, the range to register is stretched so
                // that every imported map is included.
                if (appendedAtEnd)
                    targetRange.End = importRange.Document.Content.End;
                new DocReader().AddMapsToDocument(targetRange, DocManager.Active.Outline);
            }

            OpenXmlHelper.CleanTempFolder();
            // The paragraph at insertRange after the insert is the one later typed, styled and
            // selected.
            Range titleRange = insertRange.Paragraphs[1].Range;
            // Puts the tag bookmark back on the paragraph it was found in, so the insert does not
            // lose it.
            if (tagName != null)
                insertRange.Document.Bookmarks.Add(tagName, tagParagraph.Range);

            // An infoType of 0, the default, leaves both the title paragraph and the table
            // untyped.
            if (infoType != 0)
            {
                titleRange.Paragraphs[1].CheckAndSetType(infoType);

                Range tableRange = titleRange.Duplicate;
                tableRange.CollapseToEnd();
                // The first table is expected two paragraphs after the title. The block tag is
                // only set when that position is directly inside a top-level table.
                tableRange.MoveStart(WdUnits.wdParagraph, 2);
                if (tableRange.TableNestedLevel() == 1)
                    tableRange.Tables[1].CheckAndSetType(infoType, TableType.Block);
            }

            // Drops the paragraph mark, so the selection covers only the title text.
            titleRange.MoveEnd(WdUnits.wdCharacter, -1);
            titleRange.Select();
            // Without an overview title the page break before the title is turned off. With one,
            // the level's style is applied, and an unmapped level leaves the style as it is.
            if (!info.CreateOverviewMapTitle)
            {
                titleRange.Paragraphs[1].PageBreakBefore = 0;
            }
            else
            {
                Style style = GetStyle(info.TitleLevel, info.IncludeMap);
                if (style != null)
                    titleRange.SetStyle(style);
            }
        }

        /// <summary>
        /// For the Map level, PublicationTitle is chosen when a map is included and MapTitle
        /// otherwise; levels with no case return null.
        /// </summary>
        private static Style GetStyle(UserInput.TitleLevel titleLevel, bool isIncludeMap)
        {
            switch (titleLevel)
            {
                case UserInput.TitleLevel.Chapter:
                    return FSProStyles.Current.ChapterTitle;
                case UserInput.TitleLevel.Part:
                    return FSProStyles.Current.PartTitle;
                case UserInput.TitleLevel.Map:
                    return isIncludeMap ? FSProStyles.Current.PublicationTitle : FSProStyles.Current.MapTitle;
                case UserInput.TitleLevel.Section:
                    return FSProStyles.Current.SectionTitle;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Null gives false. Under limited validation, a style other than MapTitle must also pass
        /// IsEOR.
        /// </summary>
        private static bool IsMapTitleInNewMap(Range rng)
        {
            if (rng == null)
                return false;
            string styleName = rng.GetStyleName();
            return Globals.LimitedValidation
                ? styleName != StyleNames.MapTitle && rng.IsEOR()
                : styleName != StyleNames.MapTitle;
        }
        
        /// <summary>
        /// When the first paragraph is a BlockLine followed by a block label, and the text just
        /// before it is not in a map title style, the insert range is moved back one character into
        /// the previous paragraph. The paragraph then holding the insert range is returned.
        /// </summary>
        private static Range MoveToFormerBlockWhenInbetween(Range insertRange)
        {
            Range rng = insertRange.GetFirstParagraph().Range;
            if (rng.GetStyleName() == StyleNames.BlockLine)
            {
                // Collapsing to the end places rng at the start of the next paragraph, so the
                // label check applies to that paragraph.
                rng.CollapseToEnd();
                if (rng.IsOneOfStyles(new[] { StyleNames.BlockLabel, StyleNames.BlockLabelContinued }))
                {
                    rng = insertRange.GetFirstParagraph().Range;
                    rng.CollapseToStart();
                    rng.Move(WdUnits.wdCharacter, -1);
                    if (!rng.IsOneOfStyles(new[] { StyleNames.MapTitle, StyleNames.MapTitleContinued }))
                    {
                        insertRange.CollapseToStart();
                        insertRange.Move(WdUnits.wdCharacter, -1);
                    }
                }
                rng.CollapseToStart();
                rng.Move(WdUnits.wdParagraph, -1);
            }
            return insertRange.Paragraphs[1].Range;
        }

        /// <summary>
        /// Walks backward one paragraph at a time. Finding a map title means true. Without limited
        /// validation, a higher heading means false, and so does any custom style that is not an
        /// end-of-row marker. Reaching the document start also means false.
        /// </summary>
        internal static bool IsInMap(Range rng, bool InOverviewMap = false, string style = null)
        {
            style = style ?? rng.GetStyleName();
            if (style == StyleNames.MapTitle)
                return true;

            bool inMap = false;
            while (rng != null)
            {
                style = rng.GetStyleName();
                bool atEndOfRow = false;
                if (style == StyleNames.Normal)
                {
                    // Collapsing changes the range object itself, including the caller's range on
                    // the first pass.
                    rng.Collapse();
                    atEndOfRow = (bool)rng.Information[WdInformation.wdAtEndOfRowMarker];
                }
                if (rng.IsOneOfStyles(new[] { StyleNames.MapTitle, StyleNames.MapTitleContinued })
                    || Globals.LimitedValidation && rng.IsOneOfStyles(StyleNames.AllHeadingsAboveMap))
                {
                    inMap = true;
                    break;
                }
                if (!Globals.LimitedValidation && rng.IsOneOfStyles(StyleNames.AllHeadingsAboveMap)
                    || !atEndOfRow && !StyleNames.IsBuiltin(style))
                {
                    inMap = false;
                    break;
                }
                rng = rng.Previous(WdUnits.wdParagraph);
            }
            return inMap;
        }

        /// <summary>
        /// Returns the style of the nearest paragraph at or before rng that is a heading above map
        /// level or a map title, or null at the document start.
        /// </summary>
        internal static StyleName GetClosestMapStyle(Range rng)
        {
            IEnumerable<StyleName> mapStyles = StyleNames.AllHeadingsAboveMap.Concat(new[] { StyleNames.MapTitle });
            while (rng != null)
            {
                string style = rng.GetStyleName();
                StyleName match = mapStyles.FirstOrDefault(x => style == x);
                if (!ReferenceEquals(match, null))
                    return match;
                rng = rng.Previous(WdUnits.wdParagraph);
            }
            return null;
        }

        internal static void AddNewHeadingConditions() { }

        internal static Range GetMapRangeFromSelection(StyleName styleName)
        {
            return GetMapRange(FSTools.GetCurrentSelectionsRange(), styleName);
        }

        /// <summary>
        /// Finds the heading of the given style, then scans forward past whole tables until a
        /// heading of that level or higher, a custom non-Normal style, or the document end. The
        /// range runs from the heading to the end of the last table passed, or to the heading alone
        /// when there is none.
        /// </summary>
        internal static Range GetMapRange(Range rng, StyleName styleName)
        {
            if (ReferenceEquals(styleName, StyleNames.MapTitle) && !IsInMap(rng, false, null))
                return null;

            StyleName[] stylesAbove = GetStylesAbove(styleName);
            // stylesAbove for MapTitle includes every level, so the nearest title is found and is
            // accepted only when it is a map title.
            if (ReferenceEquals(styleName, StyleNames.MapTitle) && Globals.LimitedValidation)
            {
                rng = rng.GetStyleName() == StyleNames.MapTitle || rng.IsOneOfStyles(StyleNames.AllHeadingsAboveMap)
                    ? FSTools.GetCurrentSelection().Paragraphs.First.Range
                    : rng.FindNearest(true, false, true, null, stylesAbove);
                if (rng.GetStyleName() != StyleNames.MapTitle)
                    return null;
            }
            else
            {
                rng = rng.GetStyleName() == styleName
                    ? FSTools.GetCurrentSelection().Paragraphs.First.Range
                    : rng.FindNearest(true, false, true, null, new[] { styleName });
            }
            if (rng == null)
                return null;

            int start = rng.Start;
            bool searching = true;
            Range endRange = rng;
            bool hasBlockLine = false;
            int tableCount = 0;
            while (searching)
            {
                int previousStart = rng.Start;
                rng.Move(WdUnits.wdParagraph);
                if (rng.IsInTable())
                {
                    endRange = rng.Tables[1].Range;
                    // The whole table is skipped in one step, and it becomes the current end of
                    // the map.
                    rng.Start = rng.End = endRange.End;
                    tableCount++;
                }
                else
                {
                    string currentStyle = rng.GetStyleName();
                    if (currentStyle == StyleNames.BlockLine)
                        hasBlockLine = true;
                    StyleName heading = WordExtensions.StyleIfHeading(currentStyle);
                    // A Move that no longer advances the start means the document end was reached.
                    if (!ReferenceEquals(heading, null) && stylesAbove.Contains(heading)
                        || currentStyle != StyleNames.Normal && !StyleNames.IsBuiltin(currentStyle)
                        || previousStart == rng.Start)
                        searching = false;
                }
            }
            if (hasBlockLine)
            {
                // When block lines were seen and tables were passed, the end is moved to the
                // BlockLine paragraph that FindNearest returns from the last table.
                if (tableCount > 0)
                {
                    Range lastBlockLine = endRange.FindNearest(false, false, false, null, new[] { StyleNames.BlockLine });
                    if (lastBlockLine != null)
                        endRange = lastBlockLine.Paragraphs[1].Range;
                }
            }
            return Globals.GetActiveDocument().Range(start, endRange.End);
        }

        /// <summary>
        /// For ChapterTitle, the level is 2, giving PublicationTitle, PublicationTitle, PartTitle
        /// and ChapterTitle. The repeated entry does not matter for Contains, and a style not in
        /// _levels throws.
        /// </summary>
        private static StyleName[] GetStylesAbove(StyleName styleName)
        {
            var styles = new List<StyleName> { StyleNames.PublicationTitle };
            for (int i = 0; i <= _levelMap[styleName]; i++)
                styles.Add(_levels[i]);
            return styles.ToArray();
        }

        public static Paragraph GetCurrentMapsLabel()
        {
            return GetMapsLabel(FSTools.GetCurrentSelectionsRange());
        }

        /// <summary>
        /// Collapses the given range, then uses it if it is a map title or otherwise the nearest
        /// map title FindNearest returns; null when there is none.
        /// </summary>
        public static Paragraph GetMapsLabel(Range rng)
        {
            rng.Collapse();
            Range labelRange = rng.IsOfStyle(StyleNames.MapTitle) ? rng : rng.FindNearest(true, false, true, StyleNames.MapTitle, new[] { StyleNames.MapTitle });
            if (labelRange == null)
                return null;
            return labelRange.GetFirstParagraph();
        }

        /// <summary>
        /// Returns the title paragraph's text including its trailing paragraph mark, or an empty
        /// string when no map title is found.
        /// </summary>
        public static string GetMapTitle(Range rng)
        {
            Range titleRange = rng.IsOfStyle(StyleNames.MapTitle) ? rng : rng.FindNearest(true, false, true, StyleNames.MapTitle, new[] { StyleNames.MapTitle });
            if (titleRange == null)
                return string.Empty;
            return titleRange.GetFirstParagraph().Range.Text;
        }

        /// <summary>
        /// Same lookup as GetMapTitle, for section titles.
        /// </summary>
        public static string GetSectionTitle(Range rng)
        {
            Range titleRange = rng.IsOfStyle(StyleNames.SectionTitle) ? rng : rng.FindNearest(true, false, true, StyleNames.SectionTitle, new[] { StyleNames.SectionTitle });
            if (titleRange == null)
                return string.Empty;
            return titleRange.GetFirstParagraph().Range.Text;
        }

        /// <summary>
        /// Same lookup as GetMapTitle, for chapter titles.
        /// </summary>
        public static string GetChapterTitle(Range rng)
        {
            Range titleRange = rng.IsOfStyle(StyleNames.ChapterTitle) ? rng : rng.FindNearest(true, false, true, StyleNames.ChapterTitle, new[] { StyleNames.ChapterTitle });
            if (titleRange == null)
                return string.Empty;
            return titleRange.GetFirstParagraph().Range.Text;
        }

        /// <summary>
        /// Same lookup as GetMapTitle, for part titles.
        /// </summary>
        public static string GetPartTitle(Range rng)
        {
            Range titleRange = rng.IsOfStyle(StyleNames.PartTitle) ? rng : rng.FindNearest(true, false, true, StyleNames.PartTitle, new[] { StyleNames.PartTitle });
            if (titleRange == null)
                return string.Empty;
            return titleRange.GetFirstParagraph().Range.Text;
        }

        #endregion
    }
}
