/*
 * Numbers the heading, map-title and block-label paragraphs of the active Word document as
 * multi-level outline lists. UpdateNumbering is the entry point: it refreshes the outline, strips
 * existing numbers, loads the heading paragraphs into the shared HeadingList, and then chooses a
 * path from the requested headings. The collection builders walk HeadingList in document order and
 * return queues of paragraphs. SetSelectedStyleNumbering turns each queue into list levels by
 * comparing each heading with the one before it. The static HeadingList, template and
 * NumberFormatMap are shared across calls, and ListStyle must be set before any numbering is
 * applied.
 */
using TorlaRio.FSPro.Domain;
using Microsoft.Office.Interop.Word;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using FSPro = TorlaRio.FSPro.Domain;
using Enums = TorlaRio.FSPro.Enums;
using Store = TorlaRio.FSPro.Store;
using FCore = TorlaRio.Core;
using Core = TorlaRio.FSPro;

namespace TorlaRio.FSPro.Word.Domain
{
    public static class DocNumAssigner
    {
        static StyleName[] Styles = new StyleName[] { StyleNames.PartTitle, StyleNames.ChapterTitle, StyleNames.SectionTitle,
            StyleNames.MapTitle, StyleNames.BlockLabel };
        /// <summary>
        /// Cache of Word number-format strings keyed by list level index. ApplyStylesToLevel fills
        /// it on first use, and entries are never removed.
        /// </summary>
        static Dictionary<int, string> NumberFormatMap = new Dictionary<int, string>();
        /// <summary>
        /// Heading paragraphs of the active document, replaced on every UpdateNumbering. All three
        /// collection builders read it, so it must be loaded before they run.
        /// </summary>
        static List<Paragraph> HeadingList = new List<Paragraph>();
        /// <summary>
        /// List template captured from the first paragraph numbered in a run, so that later
        /// paragraphs join the same list. SetSelectedStyleNumbering resets it to null when it
        /// finishes, so the next run starts again from ListStyle.
        /// </summary>
        static ListTemplate template = null;

        /// <summary>
        /// Its ListTemplate seeds every run in SetLevel, and ApplyNumbering links it to a
        /// paragraph's template, so it must be assigned before either is used.
        /// </summary>
        public static Style ListStyle { get; set; }


        public static void UpdateNumbering(List<Enums.Headings> data)
        {
            // The steps run in a fixed order: refresh the outline, remove the old numbers, reload
            // the heading list, and only then build the new numbering from the fresh list.
            DocManager.Active.UpdateOutline(true, true);
            ClearNumbering();
            if (HeadingList.Count > 0) HeadingList.Clear();
            HeadingList = FSTools.GetHeadingsList();
            ProcessNumbering(data);
        }



        private static void ProcessNumbering(List<Enums.Headings> data)
        {
            // Sorting by enum value makes data[0] the lowest-valued heading, which is treated as
            // level 1, and it lets the pair check below compare positions.
            data = data.OrderBy(e => e).ToList();
            var chkBLbl = data.Count == 1 ? data.Contains(Enums.Headings.BlockLabel) : false;
            var chkMapTitle = data.Count == 1 ? data.Contains(Enums.Headings.MapTitle) : false;
            // True only for exactly MapTitle plus BlockLabel, in either order as passed in. Any
            // other pair falls through to the general path.
            var chkMbTitle = data.Count == 2 ? (data[0] == Enums.Headings.MapTitle && data[1] == Enums.Headings.BlockLabel) : false;

            if (chkBLbl)
            {
                ProcessBlockLabelNumbering(data);
            }
            else if (chkMapTitle)
            {
                ProcessMapTitleNumbering(data);
            }
            else if (chkMbTitle)
            {
                // Map titles are numbered first, then block labels. Here data[0] is MapTitle, so
                // block labels are never first-level. The first label is compared with (1,
                // MapTitle), and because BlockLabel sorts after MapTitle it gets level 2; later
                // labels keep level 2 because the heading repeats.
                ProcessMapTitleNumbering(data);
                ProcessBlockLabelNumbering(data);
            }
            else
            {
                // Every other selection, including an empty one, is numbered as one run over the
                // whole document.
                var selectedStylesColl = SelectedStylesCollection(data);
                SetSelectedStyleNumbering(data, selectedStylesColl);
            }
        }

        private static void ProcessBlockLabelNumbering(List<Enums.Headings> data)
        {
            var blockLabelColl = BlockLabelCollection();
            if (blockLabelColl.Count == 0) return;

            // Groups are keyed by an ascending counter in document order, so the reversed list
            // numbers the last group first and key 0, if present, last.
            var blockLabelCollReversed = InvertCollectionOrder(blockLabelColl);
            ProcessCollection(data, blockLabelCollReversed);
        }

        private static void ProcessMapTitleNumbering(List<Enums.Headings> data)
        {
            var mapColl = MapCollection();
            if (mapColl.Count == 0) return;

            var mapCollReversed = InvertCollectionOrder(mapColl);
            ProcessCollection(data, mapCollReversed);
        }

        private static void ProcessCollection(List<Enums.Headings> data,
            List<KeyValuePair<int, Queue<Paragraph>>> collection)
        {
            // Each group is a separate run, so each one applies ListStyle's template afresh
            // through SetLevel.
            foreach (var pair in collection)
            {
                SetSelectedStyleNumbering(data, pair.Value);
            }
        }

        /// <summary>
        /// Level and heading of the last paragraph placed. A Level of 0, as held by a default
        /// instance, is treated by DecideLevel as "nothing placed yet".
        /// </summary>
        internal struct VisitedElement
        {
            public VisitedElement(int level, Enums.Headings heading) : this()
            {
                Level = level;
                Heading = heading;
            }

            public int Level { get; set; }
            public Enums.Headings Heading { get; set; }
        }

        private static void SetSelectedStyleNumbering(List<Enums.Headings> data, Queue<Paragraph> paras)
        {
            //Check length of collection
            if (paras.Count() == 0) return;

            // All paragraphs of the top heading are set to level 1 before the walk, so the number
            // they hold is fixed first.
            var firstLevelStyle = paras.Where(f => f.Range.HeadingFromStyle() == data[0]).ToList();
            SetLevel(firstLevelStyle, 1);

            var para = paras.Dequeue();
            // The tracker starts at level 1 with the top heading, so a deeper first paragraph is
            // placed at level 2.
            var prevElement = new VisitedElement(1, data[0]);

            // Pending paragraphs are bucketed by level and applied only at a level-1 boundary or
            // at the end. Within one flush they are therefore applied level by level, not in
            // document order.
            var processedMap = new Dictionary<int, List<Paragraph>>();

            do
            {
                var current = para.Range.HeadingFromStyle();
                var level = 1;

                // A paragraph reporting list level 1 closes the current block. Its pending deeper
                // paragraphs are applied, and the tracker restarts at level 1 with this
                // paragraph's heading.
                if (para.ListLevel() == 1)
                {
                    SetLevel(processedMap);
                    prevElement = new VisitedElement(level, current);
                    para = paras.Count() > 0 ? paras.Dequeue() : null;
                    continue;
                }

                level = DecideLevel(data, prevElement, current);
                Add(processedMap, para, level);

                prevElement = new VisitedElement(level, current);
                para = paras.Count() > 0 ? paras.Dequeue() : null;
            }
            while (para != null);

            // Applies whatever is still pending, then drops the template so the next run starts a
            // new list from ListStyle.
            SetLevel(processedMap);
            template = null;
        }

        private static List<KeyValuePair<int, Queue<Paragraph>>> InvertCollectionOrder(Dictionary<int, Queue<Paragraph>> collection)
        {
            // Returns the pairs in descending key order, for example keys 0, 1, 2 become 2, 1, 0.
            return collection.OrderByDescending(e => e.Key).ToList();
        }

        /// <summary>
        /// The level comes from the enum distance between headings. A deeper heading always adds
        /// exactly one level, however large the gap. A shallower one climbs back by the enum
        /// difference and is clamped at 1. For example, previous level 3 and a heading two values
        /// lower gives 3 - 2 = 1; four values lower gives -1, which is clamped to 1.
        /// </summary>
        private static int DecideLevel(List<Enums.Headings> data, VisitedElement prevElement, Enums.Headings current)
        {
            //First case: level = 1
            if (prevElement.Level == 0)
            {
                //Set current style level to 1
                return 1;
            }
            else if (prevElement.Heading == current)
            {
                // Repeating the same heading keeps it at the same depth as its predecessor.
                return prevElement.Level;
            }
            //Second case: current > prevlevel
            else if (current > prevElement.Heading)
            {
                //Set it +1 to prevlevel
                return prevElement.Level + 1;
            }
            //Third case: current <= prevlevel
            else
            {
                //*Unstack to the current level (subtract from prevlevel,
                //   desired level, and move all lower levels down)
                var level = prevElement.Level - ((int)prevElement.Heading - (int)current);
                return level <= 0 ? 1 : level;
            }
        }

        /// <summary>
        /// Applies every bucket and then empties the map, so the same dictionary can collect the
        /// next block.
        /// </summary>
        private static void SetLevel(Dictionary<int, List<Paragraph>> map)
        {
            foreach (var item in map)
            {
                SetLevel(item.Value, item.Key);
            }

            map.Clear();
        }

        private static void Add(Dictionary<int, List<Paragraph>> map, Paragraph para, int level)
        {
            // Creates the bucket on first use of a level, so a missing key never throws.
            if (!map.ContainsKey(level))
            {
                map.Add(level, new List<Paragraph>());
            }

            map[level].Add(para);
        }

        /// <summary>
        /// Groups block labels under the map title that precedes them, using an incrementing key
        /// per grouped map title. Labels met before any group exists have no matching key and are
        /// dropped. Each grouped map title is also restyled from the default font set.
        /// </summary>
        private static Dictionary<int, Queue<Paragraph>> BlockLabelCollection()
        {
            var mapTitleExists = false;
            var blockLabelExists = false;
            var afterMapTitle = false;
            var afterPubTitle = false;
            var numerize = false;
            var key = 0;

            var map = new Dictionary<int, Queue<Paragraph>>();
            var size = HeadingList.Count;
            for (int i = 0; i < size; i++)
            {
                var styleName = HeadingList[i].Range.StyleIfHeading();
                if (styleName == null) continue;
                var style = styleName.InvariantName;

                var para = HeadingList[i];
                // Full validation: after a publication, part, chapter or section title, the first
                // map title switches numerize on and is left out of the groups. While numerize is
                // on, block labels are skipped.
                if (Globals.LimitedValidation == false)
                {
                    if (style == StyleNames.PublicationTitle.InvariantName)
                    {
                        afterPubTitle = true;
                        continue;
                    }

                    if (IsHeadingAboveMap(style, true)) afterPubTitle = true;
                    if (afterPubTitle && style == StyleNames.MapTitle.InvariantName)
                    {
                        numerize = true;
                        afterPubTitle = false;
                        continue;
                    }

                    // A later map title switches numerize off, so it opens a group and the labels
                    // that follow it are collected.
                    if (!afterPubTitle && style == StyleNames.MapTitle.InvariantName) numerize = false;
                    if (numerize && style == StyleNames.BlockLabel.InvariantName) continue;
                }
                else
                {
                    // Limited validation: every heading above a map, publication title included,
                    // resets the flags and is itself skipped.
                    if (IsHeadingAboveMap(style, false))
                    {
                        afterMapTitle = true;
                        numerize = false;
                        mapTitleExists = false;
                        blockLabelExists = false;
                        continue;
                    }

                    if (afterMapTitle)
                    {
                        // Right after such a heading, the first map title or block label,
                        // whichever comes first, is skipped. The map titles that follow can then
                        // open groups.
                        if (!mapTitleExists && !blockLabelExists)
                        {
                            if (!blockLabelExists && style == StyleNames.MapTitle.InvariantName)
                            {
                                mapTitleExists = true;
                                continue;
                            }
                            else if (style == StyleNames.BlockLabel.InvariantName)
                            {
                                blockLabelExists = true;
                                continue;
                            }
                        }
                    }

                    // From the first counted map title on, numerize stays on until the next
                    // heading above a map, and everything before it is skipped.
                    if (style == StyleNames.MapTitle.InvariantName) numerize = true;

                    if (!numerize) continue;
                }

                if (style == StyleNames.MapTitle.InvariantName)
                {
                    key++;
                    map.Add(key, new Queue<Paragraph>());
                    UpdateMapTitleParagraph(para);
                }
                else if (style == StyleNames.BlockLabel.InvariantName)
                {
                    // Key 0 never has a queue here, so labels that come before the first grouped
                    // map title are ignored.
                    if (map.ContainsKey(key))
                    {
                        map[key].Enqueue(para);
                    }
                }

            }

            return map;
        }

        // start: from a map_title / end: on map_title
        private static Dictionary<int, Queue<Paragraph>> MapCollection()
        {
            // Groups map titles by the heading above them. Each group key is opened at the first
            // paragraph that gets past the filters after such a heading. Map titles met before any
            // heading go into a key-0 bucket. Every enqueued map title is restyled from the
            // default font set.
            var groupCreated = false;
            var mapTitleExists = false;
            var afterPubTitle = false;
            var numerize = false;
            var key = 0;

            var map = new Dictionary<int, Queue<Paragraph>>();
            var size = HeadingList.Count;

            for (int i = 0; i < size; i++)
            {
                var styleName = HeadingList[i].Range.StyleIfHeading();
                if (styleName == null) continue;
                var style = styleName.InvariantName;

                var para = HeadingList[i];

                if (Globals.LimitedValidation == false)
                {
                    // Full validation: the heading itself opens a group, and the first map title
                    // after it is skipped with numerize switched on.
                    if (IsHeadingAboveMap(style, false))
                    {
                        afterPubTitle = true;
                        mapTitleExists = true;
                    }

                    if (mapTitleExists && style == StyleNames.MapTitle.InvariantName)
                    {
                        numerize = true;
                        mapTitleExists = false;
                        continue;
                    }

                    // Map titles after the first one switch numerize off and fall through, so they
                    // are enqueued into the open group.
                    if (!mapTitleExists && style == StyleNames.MapTitle.InvariantName) numerize = false;
                    if (numerize && style == StyleNames.BlockLabel.InvariantName) continue;
                }
                else
                {
                    // Limited validation: the heading itself is skipped because mapTitleExists is
                    // false, so afterPubTitle stays set for the paragraphs that follow.
                    if (IsHeadingAboveMap(style, false))
                    {
                        afterPubTitle = true;
                        mapTitleExists = false;
                    }

                    if (afterPubTitle)
                    {
                        // The first map title or block label after the heading is skipped. The
                        // next paragraph that reaches the bottom then opens the group.
                        if (!mapTitleExists)
                        {
                            if (style == StyleNames.MapTitle.InvariantName || style == StyleNames.BlockLabel.InvariantName)
                            {
                                mapTitleExists = true;
                                continue;
                            }
                        }
                    }
                    else
                    {
                        // Before any heading, a map title makes the following paragraphs eligible,
                        // and they go to the key-0 bucket.
                        if (style == StyleNames.MapTitle.InvariantName) mapTitleExists = true;
                    }

                    if (!mapTitleExists) continue;
                }

                // Opens one group per heading. The flag is cleared so that later paragraphs join
                // this group instead of opening another.
                if (afterPubTitle)
                {
                    groupCreated = true;
                    key++;
                    map.Add(key, new Queue<Paragraph>());
                    afterPubTitle = false;
                }
                if (style == StyleNames.MapTitle.InvariantName)
                {
                    if (groupCreated)
                    {
                        if (map.ContainsKey(key))
                        {
                            map[key].Enqueue(para);
                        }
                    }
                    else
                    {
                        // Without any group, key is still 0, so this check is the same as testing
                        // key 0.
                        if (!map.ContainsKey(key))
                        {
                            map.Add(0, new Queue<Paragraph>());
                        }

                        map[0].Enqueue(para);
                    }

                    UpdateMapTitleParagraph(para);
                }
            }

            return map;
        }

        // start: from a title / end: on map_title
        private static Queue<Paragraph> SelectedStylesCollection(List<Enums.Headings> data)
        {
            // Builds one queue of the paragraphs to number when several heading kinds are
            // selected. Only headings listed in data are kept, in document order. Map titles that
            // reach the style step are restyled from the default font set.
            var afterMapTitle = false;
            var mapTitleExists = false;
            var blockLabelExists = false;
            var headingStartFromMapTitle = new Queue<Paragraph>();
            var numerize = false;
            var afterPubTitle = false;
            var headingExceeded = false;
            var headingAboveMap = false;

            var size = HeadingList.Count;
            for (int i = 0; i < size; i++)
            {
                var para = HeadingList[i];
                var styleName = HeadingList[i].Range.StyleIfHeading();
                if (para.Range.End - para.Range.Start <= 1 && styleName == null) continue;
                if (styleName == null) continue;

                var style = styleName.InvariantName;

                // Full validation: a part, chapter or section title resets numerize, and the first
                // map title after it is skipped. Block labels are dropped while numerize is on or
                // while still directly after such a heading.
                if (Globals.LimitedValidation == false)
                {
                    if (style == StyleNames.PublicationTitle.InvariantName)
                    {
                        afterPubTitle = true;
                        continue;
                    }

                    if (IsHeadingAboveMap(style, true))
                    {
                        afterPubTitle = true;
                        numerize = false;
                    }
                    if (afterPubTitle && style == StyleNames.MapTitle.InvariantName)
                    {
                        numerize = true;
                        afterPubTitle = false;
                        continue;
                    }

                    if (!afterPubTitle && style == StyleNames.MapTitle.InvariantName) numerize = false;

                    if ((numerize && style == StyleNames.BlockLabel.InvariantName) || (afterPubTitle && style == StyleNames.BlockLabel.InvariantName))
                    {
                        continue;
                    }

                    if (style == StyleNames.MapTitle.InvariantName)
                    {
                        UpdateMapTitleParagraph(para);
                    }

                    // Map title continued paragraphs are never numbered, even when MapTitle is
                    // selected.
                    if (styleName == null || styleName == StyleNames.MapTitleContinued) continue;
                    if (!data.Contains(StyleNames.GetHeading(styleName))) continue;
                }
                else
                {
                    // Limited validation: a part, chapter or section title resets the flags and is
                    // kept if selected. Paragraphs before the first such heading or map title are
                    // skipped.
                    if (style == StyleNames.PublicationTitle.InvariantName) continue;

                    if (IsHeadingAboveMap(style, true))
                    {
                        afterMapTitle = true;
                        mapTitleExists = false;
                        blockLabelExists = false;
                        headingExceeded = false;
                        headingAboveMap = true;
                    }

                    // Right after a heading, the first map title or block label is skipped.
                    // Further block labels are skipped too, until a map title clears the block.
                    if (afterMapTitle)
                    {
                        if (!mapTitleExists && !blockLabelExists)
                        {
                            if (style == StyleNames.MapTitle.InvariantName)
                            {
                                mapTitleExists = true;
                                continue;
                            }
                            else if (style == StyleNames.BlockLabel.InvariantName)
                            {
                                blockLabelExists = true;
                                continue;
                            }
                        }

                        if (mapTitleExists || blockLabelExists)
                        {
                            if (style == StyleNames.BlockLabel.InvariantName) continue;

                            if (style == StyleNames.MapTitle.InvariantName)
                            {
                                headingAboveMap = true;
                                afterMapTitle = false;
                                mapTitleExists = false;
                                blockLabelExists = false;
                            }
                        }
                    }

                    // A map title enables block labels from this point on and marks the text as
                    // being under a heading.
                    if (style == StyleNames.MapTitle.InvariantName)
                    {
                        headingExceeded = true;
                        headingAboveMap = true;
                    }

                    // Block labels that come before any kept map title are never numbered.
                    if (!headingExceeded && styleName == StyleNames.BlockLabel) continue;

                    if (!data.Contains(StyleNames.GetHeading(styleName))) continue;

                    if (!headingAboveMap) continue;
                }

                headingStartFromMapTitle.Enqueue(para);
            }

            return headingStartFromMapTitle;
        }

        /// <summary>
        /// Restyles a paragraph from the font set named in the settings. If no font set of that
        /// name is listed, the paragraph is left as it is.
        /// </summary>
        static void UpdateMapTitleParagraph(Paragraph para)
        {
            var list = FontSetManager.GetFontSets();
            var fontSetDefault = FontSetManager.GetByName(list, Globals.Settings.DefaultFontSetName);
            if (fontSetDefault != null)
            {
                Store.FontSet fontSet = FontSetManager.ReadFontSet(SettingsManager.LocationOf<Store.FontSet>(fontSetDefault, fontSetDefault.Name), fontSetDefault.Name);
                var doc = DocManager.ActiveDocument;
                UpdateParagraph(para, fontSet.Styles, doc, fontSetDefault.Name);
            }
        }

        /// <summary>
        /// Delegates to a new FSProStyles instance, so each call works without state from earlier
        /// calls.
        /// </summary>
        public static void UpdateParagraph(Paragraph para, List<Store.FontSet.StyleBase> styleList, Document doc, string fontSetName)
        {
            var f = new FSProStyles();
            f.UpdateParagraph(para, styleList, doc, fontSetName);
        }

        private static void SetLevel(List<Paragraph> paras, int level)
        {
            foreach (var para in paras)
            {
                SetLevel(para, level);
            }
        }

        private static void SetLevel(Paragraph para, int level)
        {
            var prevStyle = para.GetStyleName();
            var prevHeading = para.Range.HeadingFromStyle();
            // The indent is read before the template is applied, because applying it can move the
            // paragraph.
            var prevLeftIndent = para.LeftIndent;

            // The first paragraph of a run takes ListStyle's template, and the template Word
            // actually attaches is captured. Later paragraphs reuse it with ContinuePreviousList
            // set, so they share one list.
            if (template == null)
            {
                para.Range.ListFormat.ApplyListTemplate(ListStyle.ListTemplate, true);
                template = para.Range.ListFormat.ListTemplate;
            }
            else
            {
                para.Range.ListFormat.ApplyListTemplate(template, true);
            }

            para.Range.SetListLevel((short)level);
            var listLevel = template.ListLevels[level];

            // The hanging indent comes from the level's text position, but block labels use a
            // fixed 0.25. For example, a left indent of 36 with a text position of 18 becomes 54
            // with the first line at -18, so the number starts at 36 and the text lines up at 54.
            var listTextPosition = para.Range.GetStyleName() == StyleNames.BlockLabel ? 0.25f : listLevel.TextPosition;
            para.Format.FirstLineIndent = -listTextPosition;
            para.LeftIndent = prevLeftIndent + listTextPosition;
        }

        private static void ApplyStylesToLevel(ListLevel level, float textPosition, float numberPosition)
        {
            if (NumberFormatMap.ContainsKey(level.Index) == false)
            {
                // Builds the level's format once, for example level index 3 gives "%1.%2.%3. ".
                // The numbers of all parent levels are included, and the trailing space separates
                // the number from the text.
                NumberFormatMap.Add(level.Index, string.Concat(string.Concat(Enumerable.Range(1, level.Index).Select(i => $"%{i}.").ToArray()), " "));
            }

            level.NumberFormat = NumberFormatMap[level.Index];
            level.NumberStyle = WdListNumberStyle.wdListNumberStyleArabic;
            level.Alignment = WdListLevelAlignment.wdListLevelAlignLeft;
            level.TrailingCharacter = WdTrailingCharacter.wdTrailingNone;
            level.TextPosition = textPosition; //a key number to calculate the paragraph position
            // An offset of 0 puts the number where the text starts. Block labels pass 0.25, which
            // moves the number back by that amount.
            level.NumberPosition = level.TextPosition - numberPosition;
        }

        public static void ClearNumbering()
        {
            var doc = Globals.GetActiveDocument();
            var range = doc.Range();
            // Numbers are removed from every paragraph of the active document, not only from those
            // in HeadingList.
            ClearExistingNumbering(range.Paragraphs.OfType<Paragraph>().ToList());
        }

        private static void ClearExistingNumbering(List<Paragraph> paraList)
        {
            foreach (var para in paraList)
            {
                string style = para.GetStyleName();
                // Part, chapter, section, map and block styles, including their continued
                // variants, always lose their numbers. A publication title loses them only when
                // WithNumberedStyle reports it as numbered.
                if (style == StyleNames.BlockLabel.ToString() || style == StyleNames.BlockLabelContinued.ToString() ||
                    style == StyleNames.MapTitle.ToString() || style == StyleNames.MapTitleContinued.ToString() ||
                    style == StyleNames.ChapterTitle.ToString() || style == StyleNames.SectionTitle.ToString() ||
                    style == StyleNames.PartTitle.ToString() || (style == StyleNames.PublicationTitle.ToString() && para.WithNumberedStyle()))
                    para.Range.ListFormat.RemoveNumbers();
            }
        }

        private static bool IsHeadingAboveMap(string styleName, bool ExcludePublicationTitle)
        {
            // The flag decides whether a publication title counts as a heading above a map. The
            // three structural titles always count.
            if (ExcludePublicationTitle)
                return styleName == StyleNames.PartTitle.InvariantName ||
                styleName == StyleNames.ChapterTitle.InvariantName ||
                styleName == StyleNames.SectionTitle.InvariantName;
            else
                return styleName == StyleNames.PublicationTitle.InvariantName ||
                styleName == StyleNames.PartTitle.InvariantName ||
                styleName == StyleNames.ChapterTitle.InvariantName ||
                styleName == StyleNames.SectionTitle.InvariantName;
        }

        public static void ApplyNumbering(Paragraph para, int level, int index)
        {
            // Word's default outline numbering is applied first, then the level is set. The
            // template is then reapplied with ContinuePreviousList false, so the list starts
            // again.
            para.Range.ListFormat.ApplyOutlineNumberDefault();
            para.Range.SetListLevel((short)level);
            para.Range.ListFormat.ApplyListTemplate(para.Range.ListFormat.ListTemplate, false, Type.Missing, Type.Missing);
            // The first level starts at the given index. ListStyle is then linked to this template
            // so the style carries the same numbering.
            para.Range.ListFormat.ListTemplate.ListLevels[1].StartAt = index;
            ListStyle.LinkToListTemplate(para.Range.ListFormat.ListTemplate);

            var l = para.Range.ListFormat.ListTemplate.ListLevels[1];
            var listNumPosition = para.Range.GetStyleName() == StyleNames.BlockLabel ? 0.25f : 0f;

            // Every level of the template takes the first level's text position. Only block labels
            // move the number back, by 0.25.
            foreach (ListLevel il in para.Range.ListFormat.ListTemplate.ListLevels)
            {
                ApplyStylesToLevel(il, l.TextPosition, listNumPosition);
            }
        }
    }
}
