/*
 * Positions the Word selection for a new overview map, then inserts the map through Map.CreateNew.
 * If the current paragraph is the map title, the selection first runs to the document end. It then
 * walks down: at a heading it goes back to the starting paragraph, at a block line it adds a
 * paragraph after it, it skips tables, and it stops at anything else. After insertion, the page of
 * the selection is compared with that of the nearest heading above block level.
 */
using System;
using System.Linq;
using Microsoft.Office.Interop.Word;
using TorlaRio.FSPro.Store;
using Word = Microsoft.Office.Interop.Word;
using Range = Microsoft.Office.Interop.Word.Range;
using Style = Microsoft.Office.Interop.Word.Style;
using TorlaRio.FSPro.Enums.UserInput;
using static TorlaRio.FSPro.Store.UIData;
using TorlaRio.FSPro.Domain;

namespace TorlaRio.FSPro.Word.Elements
{
    public class OverviewMap
    {
        public static void InsertOverviewMap(NewOverviewMap ip)
        {
            var curr = FSTools.GetCurrentSelection();
            curr.Range.TextRetrievalMode.IncludeHiddenText = true;
            
            // The paragraph where the selection started; it is selected again when a heading is
            // met.
            Range rng = curr.Paragraphs[1].Range;
            rng.TextRetrievalMode.IncludeHiddenText = true;
            MoveToTheLastElement(ip, curr);

            curr.Collapse();

            var positioned = false;
            while (true)
            {
                if (curr.Range.IsHeading())
                {
                    rng.Select();
                    rng.CollapseToEnd();
                    positioned = true;
                    break;
                }
                
                if (curr.Range.IsOfStyle(StyleNames.BlockLine))
                {
                    curr.InsertParagraphAfter();
                    curr.MoveDown();
                    curr.Collapse();
                    positioned = true;
                    break;
                }
                
                if (!curr.Range.IsInTable())
                    break;

                // Steps down until the selection leaves the table or reaches the last paragraph.
                while (curr.Range.IsInTable() && !FSTools.LastParagraphSelected(curr.Range))
                {
                    curr.MoveDown();
                }
            }

            if (!positioned)
            {
                var firstParagraph = curr.Range.GetFirstParagraph().Range;
                // Unless this is an empty paragraph at the document start, the insertion point
                // moves to the next paragraph. A new paragraph is added there when it has more
                // than two characters.
                if (firstParagraph.Start != 0 || firstParagraph.Text.Trim().Length != 0)
                {
                    firstParagraph.MoveDown();
                    firstParagraph.Collapse();
                    firstParagraph.Select();
                    curr = FSTools.GetCurrentSelection();
                    curr.Collapse();
                    if (curr.Range.Characters.Count > 2)
                        curr.Range.InsertParagraphAfter();
                }
            }
            curr.Select();
            Globals.Application.ScreenRefresh();
            Map.CreateNew(new CreationInfo.Map(ip));
            Globals.Application.ScreenRefresh();

            Range range = curr.Range;
            // When a heading follows directly, the selection moves down one step.
            if (range.Next().IsHeading())
            {
                curr.MoveDown();
            }

            int startPage = (int)curr.Information[WdInformation.wdActiveEndPageNumber];
            Range nearestHeadingRange = curr.Range.FindNearest(false, true, true, null, StyleNames.AllHeadingsAboveBlock);
            int headingPage = (int)nearestHeadingRange.Information[WdInformation.wdActiveEndPageNumber];
          
            // The heading range is adjusted only when the heading is not the last paragraph and
            // lies on a different page from the selection end. It steps past an end-of-row marker
            // and is then collapsed to its end.
            if (!FSTools.LastParagraphSelected(nearestHeadingRange) && startPage != headingPage)
            {
                if ((bool)nearestHeadingRange.Information[WdInformation.wdAtEndOfRowMarker])     
                    nearestHeadingRange.MoveDown();
                nearestHeadingRange.CollapseToEnd();
            }
        }

        private static void MoveToTheLastElement(NewOverviewMap ip, Selection curr)
        {
            // The trailing paragraph mark is removed so the text can match the map title.
            string paragraphText = curr.Paragraphs[1].Range.Text.TrimEnd('\r');

            if (paragraphText == ip.TitleOfMap)
            {
                while (curr.MoveDown() != 0);
            }
        }

        /// <summary>
        /// Any level not listed falls back to the map title style.
        /// </summary>
        internal static Style GetHeadingLevelandText(TitleLevel TitleLevel)
        {
            switch (TitleLevel)
            {
                case TitleLevel.Publication:
                    return Word.Domain.DocManager.Active.Styles.PublicationTitle;
                case TitleLevel.Part:
                    return Word.Domain.DocManager.Active.Styles.PartTitle;
                case TitleLevel.Chapter:
                    return Word.Domain.DocManager.Active.Styles.ChapterTitle;
                case TitleLevel.Section:
                    return Word.Domain.DocManager.Active.Styles.SectionTitle;
                default:
                    return Word.Domain.DocManager.Active.Styles.MapTitle;
            }
        }
    }
}
