/*
 * Reads a Word document into an FSProDocument outline tree and keeps that tree in step with later
 * edits. Static helpers find or select the Word range behind an element, whose Tag holds a
 * Paragraph, and test where the selection sits relative to the first map. Instance methods narrow
 * the content to the span between headings, then Scan feeds it in heading-aligned chunks to a
 * DocXmlReader that builds the tree. Most entry points set the shared static
 * DocParentElement.AutoNewIfNull to true before scanning and back to false afterwards. Partial
 * rescans build a throwaway tree and then replace or insert matching elements in the active
 * outline, matched either by heading GUID or by paragraph start position.
 */
using TorlaRio.Core.Helpers;
using TorlaRio.FSPro.Domain;
using TorlaRio.FSPro.Enums;
using TorlaRio.FSPro.Store;
using static TorlaRio.FSPro.Store.UIData;
using TorlaRio.FSPro.Validations;
using IMCoreHelpers = TorlaRio.Core.Helpers;
using TorlaRio.FSPro.Word.Elements;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;
using Table = Microsoft.Office.Interop.Word.Table;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorlaRio.FSPro.Word.Domain
{
    public class DocReader
    {
        /// <summary>
        /// Character budget for one chunk in Scan, before the chunk end is pushed forward to the
        /// next top-level heading; a 25,000,000-character range is read in at most three chunks.
        /// </summary>
        private const Int32 _MaxScanCharacters = 10000000;

        /// <summary>
        /// Carriage return (13) and the end-of-cell marker (7) that Word appends to paragraph and
        /// cell text; SetContent strips them before storing element text.
        /// </summary>
        public static readonly char[] EndingChars = new char[] { Convert.ToChar(13), Convert.ToChar(7) };

        public static void NavigateTo(DocElement el)
        {
            Paragraph item = (Paragraph)el.Tag;
            if (item == null) return;
            Range r = item.Range;

            if (r.Text != null)
            {
                if (r.Text.Length > 2 && r.Text.EndsWith("\r\u0007"))
                {
                    r.End -= 1;
                }
                else if (r.Text.Length > 1 && r.Text.EndsWith("\r"))
                {
                    r.End -= 1;
                }
            }

            r.Select();
        }

        /// <summary>
        /// Same end trimming as NavigateTo, but the range is returned instead of selected; gives
        /// null when the element has no Tag.
        /// </summary>
        public static Range GetRange(DocElement el)
        {
            Paragraph item = (Paragraph)el.Tag;
            if (item == null) return null;
            Range r = item.Range;

            if (r.Text != null)
            {
                if (r.Text.Length > 2 && r.Text.EndsWith("\r\u0007"))
                {
                    r.End -= 1;
                }
                else if (r.Text.Length > 1 && r.Text.EndsWith("\r"))
                {
                    r.End -= 1;
                }
            }

            return r;
        }


        /// <summary>
        /// The first map is the first FSProDocument.Map under limited validation, otherwise the
        /// first DocMap of any kind. Returns false when there is no outline or no map.
        /// </summary>
        public static Boolean IsAfterFirstMap()
        {
            DocMap map = null;
            if (DocManager.Active.Outline != null)
            {
                map = Globals.LimitedValidation ? DocManager.Active.Outline.GetFirstChildOfAssignableType<FSProDocument.Map>() : DocManager.Active.Outline.GetFirstChildOfAssignableType<DocMap>();
            }
            if (map == null) return false;
            Paragraph item = (Paragraph)map.Tag;

            // The selection counts as after the map when it is at or past the map's paragraph. It
            // is not counted when both the selection and that paragraph sit at position 0 and the
            // paragraph spans no more than one character, which is an empty document start.
            return (Globals.Application.Selection.Start != item.Range.Start || item.Range.End > 1 || Globals.Application.Selection.Start != 0) && Globals.Application.Selection.Start >= item.Range.Start;
        }

        /// <summary>
        /// Without a resource folder, a new GUID string names the image folder, so each such export
        /// gets its own folder. Block content is included, which also fills the document
        /// statistics.
        /// </summary>
        public static FSProDocument ReadDocForExport(Document wordDoc, PublisherSettings info)
        {
            FSProDocument doc = new FSProDocument();
            doc.Images.InFolder = string.IsNullOrEmpty(info.ResourceFolder) ? Guid.NewGuid().ToString() : info.ResourceFolder;

            new DocReader().FillFSProDocument(wordDoc, doc, true);
            return doc;
        }

        /// <summary>
        /// Re-reads only the part of the document around the selection that is bounded by the
        /// scope's heading styles, and swaps the rebuilt element into the active outline. Returns
        /// false for Headings.None, for an element that is not found or sits directly under the
        /// document, or when the rescan yields nothing of the same type.
        /// </summary>
        public static bool UpdateScope(Headings scope)
        {
            if (scope == Headings.None) return false;

            FSProDocument outline = DocManager.Active.Outline;
            var limits = StyleNames.LimitsFor(scope);
            // FindNearest searches backward from the first selected paragraph for the opening
            // limit heading, and rngAfter searches forward from the last one for the next limit
            // heading. The scanned range then runs from the opening heading up to the start of
            // that next heading.
            Range rng = Globals.Application.Selection.Range.GetFirstParagraph().Range.FindNearest(true, true, true, null, limits);
            Range rngAfter = Globals.Application.Selection.Range.GetLastParagraph().Range.FindNearest(false, true, true, null, limits);
            // The GUID tagged on the opening heading paragraph is how the existing outline element
            // is found.
            var id = DocTagger.GetGuid(rng.GetFirstParagraph());
            rng.SetRange(rng.Start, rngAfter.Start);

            Tuple<DocParentElement, DocParentElement> foundElement = DocParentElement.FindByGuid(outline, id, outline);
            
            if (foundElement == null || foundElement.Item2 is FSProDocument)
                return false;

            // A fresh container of the same type as the found parent (Item2) receives the scan, so
            // its first child should be rebuilt with the same kind as the old element (Item1).
            var newElement = (DocParentElement)Activator.CreateInstance(foundElement.Item2.GetType());
            DocReader reader = new DocReader();
            DocParentElement.AutoNewIfNull = true;
            //will always be needed to populate next level and below in case we are in the middle or we will have a map already when needed
            reader.Scan(rng, outline, false, newElement);
            // Bookmarks made visible while scanning are removed again when hidden bookmarks are in
            // use.
            if (Globals.UseHiddenBookmarks)
                DocTagger.RemoveVisibleFSBookMarks();
            DocParentElement.AutoNewIfNull = false;
            if (!newElement.HasChildren)
                return false;

            var firstNewElement = (DocParentElement)newElement.Children.FirstOrDefault();
            // The old element is only replaced when the rebuilt one has exactly the same type.
            if (firstNewElement == null || firstNewElement.GetType() != foundElement.Item1.GetType())
                return false;

            return DocParentElement.Replace(foundElement.Item2, foundElement.Item1, firstNewElement);
        }

        /// <summary>
        /// For a heading range, refreshes the text of the outline element tagged with the same
        /// GUID. If no element carries that GUID, the whole outline is rebuilt through
        /// UpdateOutline instead.
        /// </summary>
        public static void UpdateIfHeading(Range rng)
        {
            if (!rng.IsHeading())
                return;

            var id = DocTagger.GetGuid(rng.GetFirstParagraph());
            FSProDocument outline = DocManager.Active.Outline;
            Tuple<DocParentElement, DocParentElement> foundElement = DocParentElement.FindByGuid(outline, id, outline);
            if (foundElement == null)
            {
                DocManager.Active.UpdateOutline(false, true);
                return;
            }

            new DocReader().SetContent(rng.GetFirstParagraph(), foundElement.Item1);
        }

        /// <summary>
        /// Builds the Context that style validation works on. Being inside a block also counts as
        /// being inside a map. Row and column are 0 outside tables. Inside a block, tables can be
        /// inserted at nesting levels 1 to 3 and deleted at level 2 and deeper, so at level 1
        /// insert is true and delete is false, and at level 4 the reverse.
        /// </summary>
        public static Context GetContext(Range rng, string styleName = null)
        {
            var ctx = new Context { StyleName = styleName ?? rng.GetStyleName(), TableLevel = rng.TableNestedLevel(), IsFirstRowHeader = true };
            ctx.InBlock = Block.IsInBlock(rng);
            ctx.InMap = ctx.InBlock || Map.IsInMap(rng, false, ctx.StyleName);
            ctx.TableRow = ctx.TableLevel.HasValue ? rng.GetRowIndex() : 0;
            ctx.TableColumn = ctx.TableLevel.HasValue ? rng.GetColumnIndex() : 0;
            ctx.CanInsertTable = ctx.InBlock && ctx.TableLevel.HasValue && ctx.TableLevel.Value < 4;
            ctx.CanDeleteTable = ctx.InBlock && ctx.TableLevel.HasValue && ctx.TableLevel.Value > 1;
            return ctx;
        }


        /// <summary>
        /// Hidden text is included so that hidden content is read into the outline as well.
        /// </summary>
        public void FillFSProDocument(Document doc, FSProDocument outline, bool includeBlockContent = false, Boolean useAllRange = false)
        {
            Range r = GetRelevantRange(doc.Content);
            r.TextRetrievalMode.IncludeHiddenText = true;

            FillFSProDocument(r, outline, includeBlockContent);
        }

        public void FillFSProDocument(Document doc, FSProDocument outline)
        {
            Range r = GetRelevantRange(doc.Content);
            r.TextRetrievalMode.IncludeHiddenText = true;

            FillFSProDocument(r, outline, false);
        }

        /// <summary>
        /// Narrows the range passed in to the span that holds outline content. The start moves
        /// forward to the first heading when the first paragraph is not one, and the end moves back
        /// to the last heading or block line. A document with no headings is returned unchanged.
        /// </summary>
        private Range GetRelevantRange(Range content)
        {
            Paragraph first = content.GetFirstParagraph();
            if (first != null && !first.Range.IsOneOfStyles(StyleNames.AllHeadings))
            {
                Range headingRng = first.Range.FindNearest(false, false, false, null, StyleNames.AllHeadings);
                if (headingRng == null)
                {
                    //no Headings ie. no toc or fspro styles
                    return content;
                }
                content.Start = headingRng.Start; //only got here if we are not at beginning and there are headings further down
            }

            Paragraph last = content.GetLastParagraph();
            if (last != null && !last.Range.IsOneOfStyles(StyleNames.AllHeadingsOrBlockLine))
            {
                Range headingRng = last.Range.FindNearest(true, false, false, null, StyleNames.AllHeadingsOrBlockLine);
                //there must be a heading or we wouldn't be here, and heading was before end of content
                content.End = headingRng.End;
            }

            return content;
        }

        /// <summary>
        /// The outline is cleared first, so each read replaces its entire contents. AutoNewIfNull
        /// stays on for the scan, and BlockLineContinued.Translate runs on the complete tree before
        /// the flag is turned off.
        /// </summary>
        private void FillFSProDocument(Range content, FSProDocument outline, bool includeBlockContent)
        {
            LogHelper.Timing("Begin Reading Document: " + outline.Name);
            DocParentElement.AutoNewIfNull = true;
            outline.Clear();
            Scan(content, outline, includeBlockContent);
            if (Globals.UseHiddenBookmarks)
                DocTagger.RemoveVisibleFSBookMarks();

            BlockLineContinued.Translate(outline);
            DocParentElement.AutoNewIfNull = false;
            LogHelper.Timing("End Reading Document: ");
        }


        /// <summary>
        /// Document statistics are read only when block content is requested.
        /// </summary>
        private void Scan(Range range, FSProDocument doc, bool includeBlockContent, DocParentElement where = null)
        {
            range.TextRetrievalMode.IncludeHiddenText = true;
            if (includeBlockContent)
                ScanForWordInfo(range, doc);

            DocXmlReader docXmlReader = new DocXmlReader(DocManager.Active.TargetManager, DocManager.Active.TargetFilter);
            // A duplicate is moved so that the caller's range keeps its bounds.
            var subrange = range.Duplicate;
            int moved = 0;
            // The range is read in chunks so that docXmlReader never receives more than roughly
            // one section-aligned slice at a time. All chunks feed the same doc, under where if given.
            do
            {
                // For a range of 0 to 25,000,000, the first chunk is cut at 10,000,000 and then
                // stretched to the next top-level heading.
                var end = Math.Min(range.End, subrange.Start + _MaxScanCharacters);
                subrange.End = end;

                //fix the subrange boundary: extend it up to the next top level heading
                var subEnd = subrange.Duplicate;
                subEnd.CollapseToEnd();
                if (!subEnd.IsOneOfStyles(StyleNames.TopLevelHeadings))
                {
                    // Walks forward one paragraph at a time, recording each new end, until a
                    // top-level heading starts or the range can no longer move.
                    while (subEnd.MoveStart(WdUnits.wdParagraph) > 0 && !subEnd.IsOneOfStyles(StyleNames.TopLevelHeadings))
                        end = subEnd.End;
                }
                subrange.End = end;

                docXmlReader.Scan(subrange, doc, includeBlockContent, where);
                // The next chunk begins one paragraph past this chunk's end. The loop stops once
                // that start passes the range end or the move fails at the end of the document.
                subrange.CollapseToEnd();
                moved = subrange.MoveStart(WdUnits.wdParagraph, 1); // ignoring Char end so wont get stuck on map titles being last char
            }
            while (subrange.Start < range.End && moved > 0);
        }

        /// <summary>
        /// Tables whose first cell has a block label style act as block frames, and only the tables
        /// nested directly inside those frames are collected; other tables are skipped.
        /// </summary>
        private List<Table> CollectFirstLevelTables(Range rng)
        {
            List<Table> collection = new List<Table>();
            foreach (Table item in rng.Tables)
            {
                var name = item.Cell(1, 1).Range.GetStyleName();
                Table frame = (name == StyleNames.BlockLabel || name == StyleNames.BlockLabelContinued) ? item : null;
                if (frame == null)
                    continue;
                foreach (Table table in frame.Tables)
                {
                    collection.Add(table);
                }
            }
            return collection;
        }

        /// <summary>
        /// When both the parent and the new element are lists, the new list becomes the sub-list of
        /// the parent's last item. Nothing is linked if the parent list has no items yet.
        /// </summary>
        private void CheckLinkListToParent(DocParentElement parent, DocElement el)
        {
            FSProDocument.List plist = parent as FSProDocument.List;
            FSProDocument.List list = el as FSProDocument.List;
            if (plist != null && list != null)
            {
                FSProDocument.ListItem item = plist.Items.LastOrDefault() as FSProDocument.ListItem;
                if (item != null)
                {
                    item.List = list;
                }
            }
        }

        /// <summary>
        /// Statistics describe the whole Word document, not just the scanned range; the byte count
        /// comes from the built-in "Number of bytes" property.
        /// </summary>
        private void ScanForWordInfo(Range range, FSProDocument doc)
        {
            Document wordDoc = range.Document;
            Microsoft.Office.Core.DocumentProperties props = (Microsoft.Office.Core.DocumentProperties)wordDoc.BuiltInDocumentProperties;

            doc.DocumentInfo = new FSProDocument.Info
            {
                AplicationName = wordDoc.Application.Name,
                NumberOfPages = wordDoc.ComputeStatistics(WdStatistic.wdStatisticPages),
                NumberOfCharacters = wordDoc.Characters.Count,
                NumberOfWords = wordDoc.Words.Count,
                NumberOfLines = wordDoc.ComputeStatistics(WdStatistic.wdStatisticLines),
                NumberOfParagraphs = wordDoc.Paragraphs.Count,
                NumberOfBytes = props["Number of bytes"].Value
            };
        }

        /// <summary>
        /// Probe block tagged with the paragraph in the first cell, so TagComparer can match it by
        /// start position against blocks already in an outline.
        /// </summary>
        public FSProDocument.Block GetBlock(Table table)
        {
            FSProDocument.Block block = new FSProDocument.Block();
            block.Tag = table.Range.Cells[1].Range.Paragraphs[1];
            return block;
        }

        /// <summary>
        /// Scans from the nearest preceding heading above map level or map title down to the table
        /// end into a throwaway document, then looks up the block at the table's position there.
        /// The result can be null.
        /// </summary>
        public FSProDocument.Block GetNewDocBlock(Table table)
        {
            var styles = StyleNames.AllHeadingsAboveMap.ToList();
            styles.Add(StyleNames.MapTitle);
            Range r = table.Range.FindNearest(true, false, false, null, styles.ToArray());
            r.End = table.Range.End;
            DocParentElement.AutoNewIfNull = true;
            FSProDocument doc = new FSProDocument();
            Scan(r, doc, false);
            DocParentElement.AutoNewIfNull = false;
            var tagComparer = new TagComparer();
            return doc.FindBlock(tagComparer, GetBlock(table)) as FSProDocument.Block;
        }

        public FSProDocument.Block GetDocBlock(Table table, FSProDocument doc)
        {
            // The outer table is resolved first, so a cell in a nested table still maps to its
            // enclosing block.
            return doc.FindBlock(new TagComparer(), GetBlock(FSTools.GetOuterTable(table))) as FSProDocument.Block;
        }

        public DocParentElement[] GetElementsForBlock(Table table, FSProDocument doc)
        {
            return doc.GetElements(new TagComparer(), GetBlock(FSTools.GetOuterTable(table)));
        }

        public void AddBlockToDocument(Table table, FSProDocument doc)
        {
            FSProDocument.Block block = GetNewDocBlock(table);
            if (block == null) return;
            doc.InsertElements(new TagComparer(), new DocParentElement[] { block });
        }

        /// <summary>
        /// Scans the range into a separate tree and inserts its root items into doc, positioned by
        /// paragraph start; an empty scan changes nothing.
        /// </summary>
        public void AddMapsToDocument(Range range, FSProDocument doc)
        {
            DocParentElement.AutoNewIfNull = true;
            FSProDocument newDoc = new FSProDocument();
            Scan(range, newDoc, false);
            DocParentElement.AutoNewIfNull = false;

            if (!newDoc.RootItems.Any()) return;
            doc.InsertElements(new TagComparer(), newDoc.RootItems);
        }

        /// <summary>
        /// Finds the existing block at the same position as a freshly scanned one and refreshes it
        /// in place; nothing happens when no block is there.
        /// </summary>
        public void RefreshBlockDocument(Table table, FSProDocument doc)
        {
            Table outerTable = FSTools.GetOuterTable(table);
            FSProDocument.Block newBlock = GetNewDocBlock(outerTable);
            FSProDocument.Block oldBlock = doc.FindBlock(new TagComparer(), newBlock) as FSProDocument.Block;
            if (oldBlock == null) return;
            oldBlock.RefreshBlock(newBlock);
        }

        private void SetContent(Paragraph item, DocElement el, string style = "")
        {
            // Text is passed through TrimAndRemoveEndingChars with the carriage return and cell
            // marker before being stored.
            el.SetContent(StringHelper.TrimAndRemoveEndingChars(item.Range.Text, EndingChars));
        }

        /// <summary>
        /// True for any underline, or when Word reports bold or italic as wdUndefined, which it
        /// does when the range mixes those formats.
        /// </summary>
        private bool IsTextWithMixedStyle(Range range)
        {
            return range.Underline != WdUnderline.wdUnderlineNone || range.Bold == (int)WdConstants.wdUndefined ||
                range.Italic == (int)WdConstants.wdUndefined;
        }



        /// <summary>
        /// Null unless the parent is a table element.
        /// </summary>
        private int? TableLevel(DocParentElement parent)
        {
            return (parent as FSProDocument.Table)?.Level;
        }

        /// <summary>
        /// Null unless the parent is a list element.
        /// </summary>
        private int? ListLevel(DocParentElement parent)
        {
            return (parent as FSProDocument.List)?.Level;
        }

        /// <summary>
        /// A context is built from the range only when none is supplied.
        /// </summary>
        private Boolean IsValidStyle(Range rng, Context ctx = null)
        {
            Context curr = ctx ?? GetContext(rng);
            return ValidationEngine.ValidateStyle(curr, false);
        }

        #region class

        /// <summary>
        /// Orders elements by the start of their tagged paragraph, and equal starts give 0. Returns
        /// -1 whenever either element lacks a Paragraph tag, so such elements never compare as
        /// equal.
        /// </summary>
        private class TagComparer : IComparer<DocElement>
        {
            public int Compare(DocElement x, DocElement y)
            {
                Paragraph a;
                if (x == null || x.Tag == null || (a = x.Tag as Paragraph) == null) return -1;
                if (y == null || y.Tag == null || !(y.Tag is Paragraph)) return -1;
                return a.Range.Start.CompareTo((y.Tag as Paragraph).Range.Start);
            }
        }

        #endregion
    }
}
