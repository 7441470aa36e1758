/*
 * Converts and restyles word-processing documents through the Open XML SDK. Convert walks the body
 * depth-first and hands each element type to a processor that updates one shared ProcessingState.
 * The processors measure table widths, mark tables whose first cell holds a block label as block
 * tables, queue the content that follows them, rename styles and type tables by their first two
 * cells. The queued content is then moved into those tables, table paragraphs are restyled and
 * typed tables get bookmarks. The ApplyStyles methods clean header and block line formatting, size
 * block label tables and colour cells, reading maps InitializeStyleMaps builds first.
 */
namespace TorlaRio.FSPro.Converters
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using DocumentFormat.OpenXml;
    using DocumentFormat.OpenXml.Packaging;
    using DocumentFormat.OpenXml.Wordprocessing;
    using TorlaRio.Core;
    using TorlaRio.Core.Store;
    using TorlaRio.FSPro.Domain;
    using TorlaRio.FSPro.Enums;
    using TorlaRio.FSPro.Store;
    using Color = System.Drawing.Color;
    using Extents = DocumentFormat.OpenXml.Drawing.Extents;
    using StyleName = TorlaRio.FSPro.Domain.StyleName;

    public class OpenXmlConvertor
    {
        /// <summary>
        /// Number of block label paragraphs allowed in batch mode. Once ProcessingState.ItemCount
        /// passes this value, ProcessingElement removes everything it has not yet visited.
        /// </summary>
        private const int MaxBlockCount = 10;

        /// <summary>
        /// Style names whose ids make up HeaderStyleIdSet. Paragraphs in these styles lose direct
        /// justification, indentation and spacing, and the second and later ones in a row get
        /// page-break-before turned off.
        /// </summary>
        static HashSet<string> _headerAliases = new HashSet<string>
            {
                "Block Label",
                "h2 Chapter Title",
                "Continued Block Label",
                "h4 Map Title",
                "h1 Part Title",
                "Publication Title",
                "h3 Section Title",
                "Map Title. Continued"
            };

        /// <summary>
        /// Pairs each style with the built-in style name that FixStyles aliases it to. Styles
        /// listed here are skipped when FixStyles creates custom styles for the rest of
        /// StyleNames.All.
        /// </summary>
        private static Dictionary<StyleName, string> _builtInTokenMap = new Dictionary<StyleName, string>
            {
                { StyleNames.PartTitle, "heading 1" },
                { StyleNames.ChapterTitle, "heading 2" },
                { StyleNames.SectionTitle, "heading 3" },
                { StyleNames.MapTitle, "heading 4" },
                { StyleNames.BlockLabel, "heading 5" },
                { StyleNames.SubLabel, "heading 6" },
                { StyleNames.Footer, "footer" },
                { StyleNames.Header, "header" },
                { StyleNames.Caption, "caption" },
                { StyleNames.TableOfFigures, "table of figures" },
                { StyleNames.BlockText, "Block Text" },
                { StyleNames.TOC1, "toc 1" },
                { StyleNames.TOC2, "toc 2" },
                { StyleNames.TOC3, "toc 3" },
                { StyleNames.TOC4, "toc 4" },
                { StyleNames.TOC5, "toc 5" }
            };

        /// <summary>
        /// Source style names and the style each is renamed to during Convert. InitializeStyleMaps
        /// uses an entry only when the customer style map has no entry for the same source name and
        /// the source style exists in the document.
        /// </summary>
        public static Dictionary<string, string> _StyleConversionMap = new Dictionary<string, string>
            {
                { "Embedded Text", StyleNames.TableText.InvariantName },
                { "Block_Text", StyleNames.BlockText.InvariantName },
                { "Bullet text 1", StyleNames.BulletText1.InvariantName },
                { "Bulleted table text", StyleNames.BulletText1.InvariantName },
                { "Continued On Next Pa", StyleNames.BlockLine.InvariantName }
            };

        /// <summary>
        /// The tokens as assigned. _continuedTokensSet holds their lowercased forms for
        /// IsContinuedText lookups.
        /// </summary>
        private List<string> _continuedTokens;
        private HashSet<string> _continuedTokensSet;

        public Dictionary<string, HashSet<TableType>>[] TableTypeMapList { get; set; }

        private bool _batchMode = false;

        /// <summary>
        /// Built by the ContinuedTokens setter. It maps a bracketed token to a comma-prefixed one,
        /// both lowercased and trimmed.
        /// </summary>
        public Dictionary<string, string> _continuedChangeMap = new Dictionary<string, string>();

        public Dictionary<string, TableType> TableTypeMap { get; set; }

        /// <summary>
        /// Processors keyed by exact runtime type. ProcessingElement looks up element.GetType(), so
        /// a subclass of one of these types gets no processor. The instances are shared statics and
        /// keep their data in ProcessingState, not in fields.
        /// </summary>
        private static Dictionary<Type, IProcessor> _processorMap = new Dictionary<Type, IProcessor>
            {
                { typeof(Table), new TableProcessor() },
                { typeof(TableWidth), new TableWidthProcessor() },
                { typeof(TableRow), new TableRowProcessor() },
                { typeof(TableCell), new TableCellProcessor() },
                { typeof(TableCellWidth), new TableCellWidthProcessor() },
                { typeof(Paragraph), new ParagraphProcessor() },
                { typeof(Extents), new ExtentsProcessor() },
                { typeof(TableGrid), new TableGridProcessor() },
                { typeof(GridColumn), new GridColumnProcessor() },
                { typeof(BookmarkStart), new BookmarkStartProcessor() },
                { typeof(FieldChar), new FieldCharProcessor() },
                { typeof(Break), new BreakProcessor() }
            };

        /// <summary>
        /// Local names of paragraph property children that are kept on block line paragraphs.
        /// ApplyStylesToDocument removes every other child.
        /// </summary>
        private static HashSet<string> _retainedBlockLineElements = new HashSet<string>() { "rPr", "r", "pStyle", "sectPr" };

        public OpenXmlConvertor()
        {
        }

        /// <summary>
        /// Batch mode makes ProcessingElement stop after MaxBlockCount block labels and remove the
        /// rest of the document as it walks.
        /// </summary>
        public OpenXmlConvertor(bool batchMode)
        {
            _batchMode = batchMode;
        }

        /// <summary>
        /// Setting the tokens rebuilds _continuedChangeMap and _continuedTokensSet. This must
        /// happen before any styling pass on a document with a continued map title style, because
        /// IsContinuedText reads the set. The value must not be null, since the setter enumerates
        /// it.
        /// </summary>
        public List<string> ContinuedTokens
        {
            get
            {
                return _continuedTokens;
            }

            set
            {
                _continuedTokens = value;
                _continuedChangeMap.Clear();
                _continuedTokensSet = new HashSet<string>();
                foreach (var token in _continuedTokens)
                {
                    // The change map uses trimmed tokens, while the set below is lowercased
                    // without trimming. Example: " Continued " gives the key "(continued)" with
                    // the value ", continued", and " continued " goes into the set.
                    var tkn = token.ToLower().Trim();
                    string tokenWithBrackets = "(" + tkn + ")";
                    // Tokens that are equal after trimming keep the first entry instead of
                    // throwing on a duplicate key.
                    if (!_continuedChangeMap.ContainsKey(tokenWithBrackets))
                        _continuedChangeMap.Add(tokenWithBrackets, ", " + tkn);
                    _continuedTokensSet.Add(token.ToLower());
                }
            }
        }

        /// <summary>
        /// Names the bookmarks that TagTables inserts. It must be set before Convert whenever any
        /// table gets typed during the walk.
        /// </summary>
        public ITagProvider TagProvider { get; set; }

        /// <summary>
        /// Same as the full Convert with an empty customer style map, so only the built-in
        /// _StyleConversionMap renames styles.
        /// </summary>
        public ConversionResult Convert(WordprocessingDocument doc, bool applyFontSet = false)
        {
            return Convert(doc, new Dictionary<string, string>(), applyFontSet);
        }

        /// <summary>
        /// Reads the named font set and builds the style maps from the document's current styles.
        /// The styling pass runs only when a named item was given, while table bookmarks are
        /// repaired either way. Returns true when anything changed.
        /// </summary>
        public bool ApplyStylesToDocument(WordprocessingDocument doc, NamedItemBase namedItem)
        {
            var state = new ProcessingState
            {
                TableTypeMapList = this.TableTypeMapList,
                ApplyFontSet = true
            };

            FontSet fontSet = null;
            bool found = namedItem != null;
            if (namedItem != null)
            {
                fontSet = FontSetManager.ReadFontSet(SettingsManager.LocationOf<FontSet>(namedItem, namedItem.Name), namedItem.Name);
            }

            // The maps are built before the styling pass because that pass reads HeaderStyleIdSet,
            // BlockLineIdSet, RevertedMap and StyleIndex from state.
            InitializeStyleMaps(doc.MainDocumentPart.StyleDefinitionsPart, state, new Dictionary<string, string>());
            var applied = false;
            if (found)
            {
                applied = ApplyStylesToDocument(doc, state, fontSet);
            }

            // FixTableBookmarks is placed first in the expression so that it runs whether or not
            // the styling pass changed anything.
            return FixTableBookmarks(doc) || applied;
        }

        /// <summary>
        /// Finds a font set by name, rewrites the document's styles from it, runs the same styling
        /// pass as ApplyStylesToDocument and then stamps document properties. Style fixing must
        /// come before InitializeStyleMaps so that the maps include the styles the fix creates.
        /// </summary>
        public bool ApplyFullStylesToDocument(WordprocessingDocument doc, string fontSetName, string fontSetNameAndSuffix = null)
        {
            var fontSets = FontSetManager.GetFontSets();
            // A suffixed name is matched with an EndsWith search. Otherwise the plain name is
            // searched with LongestStartsWith.
            var fsSearchType = string.IsNullOrEmpty(fontSetNameAndSuffix) ? SearchType.LongestStartsWith : SearchType.EndsWith;
            var namedItem = FontSetManager.GetByName(fontSets, fontSetNameAndSuffix ?? fontSetName, fsSearchType);
            var state = new ProcessingState
            {
                TableTypeMapList = this.TableTypeMapList,
                ApplyFontSet = true
            };

            FontSet fontSet = null;
            if (namedItem != null)
            {
                fontSet = FontSetManager.ReadFontSet(SettingsManager.LocationOf<FontSet>(namedItem, namedItem.Name), namedItem.Name);

                // A numbering part is added when missing because FixStyles passes it to the style
                // controller.
                if (doc.MainDocumentPart.NumberingDefinitionsPart == null)
                    doc.MainDocumentPart.AddNewPart<NumberingDefinitionsPart>();

                FixStyles(doc.MainDocumentPart.StyleDefinitionsPart, doc.MainDocumentPart.NumberingDefinitionsPart, fontSet, false);
            }

            InitializeStyleMaps(doc.MainDocumentPart.StyleDefinitionsPart, state, new Dictionary<string, string>());
            // This runs even when no font set was found. With a null font set, the block label
            // widths and table styles are skipped.
            var applied = ApplyStylesToDocument(doc, state, fontSet);
            var props = new OpenXmlPropertiesController(doc);
            props.SetPropertyValue("FSProVersion", "FS Pro 6.2");
            props.SetPropertyValue("FSProConversion", "Complete");

            // The settings property records the requested font set name, not the name of the set
            // that was found, and it is left alone when the name is null.
            if (fontSetName != null)
                props.SetPropertyValue(
                    "FSProSettings",
                    string.Format("<ds font=\"{0}\" isblw=\"false\" tsp=\"false\" atn=\"\"> <blw Value=\"86.4\" Unit=\"Inches\" /> </ds>", fontSetName));

            return FixTableBookmarks(doc) || applied;
        }

        /// <summary>
        /// Cleans formatting in one pass over the body's top-level paragraphs, then sizes block
        /// label tables and applies table styles. Each helper returns whether it changed the
        /// document, and applied collects those results. Paragraphs inside tables are not visited
        /// by the loop.
        /// </summary>
        private bool ApplyStylesToDocument(WordprocessingDocument doc, ProcessingState state, FontSet fontSet)
        {
            var applied = false;

            // Ids of the header styles, built from _headerAliases by InitializeStyleMaps.
            var headerIds = state.Parameters.HeaderStyleIdSet;
            string continuedMapHeaderId = null;
            bool addFormatting = false;
            string continuedMapFontSize = null;
            bool appliedFont = true;

            // When the document has a continued map title style, continued runs are given that
            // style's size minus 8 half-points. Example: 28 gives 20, that is 14pt to 10pt. If the
            // style has no size, the runs keep their size.
            if (state.Parameters.RevertedMap.TryGetValue(StyleNames.MapTitleContinued.InvariantName, out continuedMapHeaderId))
            {
                var continuedStyle = state.Parameters.StyleIndex[continuedMapHeaderId];
                // Continued text is unbolded only when the continued map title style itself is
                // bold, meaning a Bold element with no value or a true value.
                addFormatting = continuedStyle.StyleRunProperties != null && (continuedStyle.StyleRunProperties.Bold != null && ((continuedStyle.StyleRunProperties.Bold).Val == null || (bool)(continuedStyle.StyleRunProperties.Bold).Val));
                if (continuedStyle.StyleRunProperties != null && continuedStyle.StyleRunProperties.FontSize != null && continuedStyle.StyleRunProperties.FontSize.Val != null)
                    continuedMapFontSize = (int.Parse(continuedStyle.StyleRunProperties.FontSize.Val) - 8).ToString();
                else
                    appliedFont = false;
            }

            var bodyElements = doc.MainDocumentPart.Document.Body.Elements<Paragraph>();

            // True while the previous paragraph was a header. The second and later headers in a
            // row get page-break-before set off.
            bool addBreakBefore = false;
            foreach (var para in bodyElements)
            {
                string styleId = para.ParagraphProperties != null && para.ParagraphProperties.ParagraphStyleId != null && para.ParagraphProperties.ParagraphStyleId.Val.HasValue ? (para.ParagraphProperties.ParagraphStyleId.Val).ToString() : null;

                // This runs before the style checks, so a break in front of a header's or
                // continued map title's first text is removed even when nothing else about the
                // paragraph changes.
                applied = RemoveFirstPageBreak(para, headerIds, continuedMapHeaderId, styleId) || applied;

                if (styleId != null)
                {
                    var origPPr = para.ParagraphProperties;
                    if (headerIds.Contains(styleId))
                    {
                        if (addBreakBefore) applied = RemovePageBreakBefore(para) || applied;
                        addBreakBefore = true;

                        //remove all styling on headers
                        if (origPPr != null)
                        {
                            // Nulling these removes the direct values, so the header style's own
                            // justification, indentation and spacing apply.
                            if (origPPr.Justification != null)
                            {
                                origPPr.Justification = null;
                                applied = true;
                            }

                            if (origPPr.Indentation != null)
                            {
                                origPPr.Indentation = null;
                                applied = true;
                            }

                            if (origPPr.SpacingBetweenLines != null)
                            {
                                origPPr.SpacingBetweenLines = null;
                                applied = true;
                            }
                        }
                    }
                    else
                    {
                        // Any non-header paragraph ends a run of headers, so the next header keeps
                        // its break.
                        addBreakBefore = false;

                        // origPPr is not null here, because a style id can only come from existing
                        // paragraph properties.
                        if (state.Parameters.BlockLineIdSet.Contains(styleId))
                        {

                            // remove any non retained children on block line paragraphs

                            List<OpenXmlElement> results = origPPr.ChildElements.Where(x => !_retainedBlockLineElements.Contains(x.LocalName)).ToList();
                            // The matches were copied into a list first, because removing children
                            // while enumerating ChildElements would disturb the enumeration.
                            foreach (var item in results)
                            {
                                item.Remove();
                            }

                            // remove any children of the run properties on block line paragraphs

                            if (origPPr.ParagraphMarkRunProperties != null)
                            {
                                // Only language settings survive on the paragraph mark; bold, size
                                // and any other mark formatting are dropped.
                                results = origPPr.ParagraphMarkRunProperties.ChildElements.Where(x => x.LocalName != "lang").ToList();
                                foreach (var item in results)
                                {
                                    item.Remove();
                                }
                            }

                            if (origPPr.ParagraphBorders != null) 
                            {
                                origPPr.ParagraphBorders = null;
                                applied = true;
                            }
                        }
                    }

                    //bold and font-size
                    if (continuedMapHeaderId == styleId)
                    {
                        // Only paragraphs in the continued map title style are checked. Each
                        // direct run is tested as a whole against the continued tokens.
                        var posibleContinuedRuns = para.Elements<Run>();
                        foreach (Run run in posibleContinuedRuns)
                        {
                            if (IsContinuedText(run.InnerText))
                            {
                                var runProp = run.RunProperties;
                                // Any run that is not already explicitly non-bold gets Bold false,
                                // so the bold title style is overridden for the continued wording
                                // only.
                                if (addFormatting && (runProp == null || runProp.Bold == null || runProp.Bold.Val == null || ((bool)runProp.Bold.Val) == true))
                                {
                                    if (runProp == null) run.RunProperties = new RunProperties();
                                    run.RunProperties.Bold = new Bold { Val = false };

                                    applied = true;
                                }

                                // The size is rewritten to the continued size unless it already
                                // matches. Example: a style size of "28" gives "20" here.
                                if (appliedFont && (runProp == null || runProp.FontSize == null || runProp.FontSize.Val != continuedMapFontSize))
                                {
                                    if (runProp == null) run.RunProperties = new RunProperties();
                                    run.RunProperties.FontSize = new FontSize { Val = continuedMapFontSize };

                                    applied = true;
                                }
                            }
                            else
                            {
                                // Other runs in the title lose run-level bold, so they take the
                                // bold of the style.
                                if (run.RunProperties != null && run.RunProperties.Bold != null)
                                {
                                    run.RunProperties.Bold = null;
                                    applied = true;
                                }
                            }
                        }
                    }
                }
            }

            // The block label style in the font set supplies the label column width. Multiplying
            // by 20 gives the twips value used for the first column, so 90 becomes 1800.
            var blockLabel = fontSet?.Styles.SingleOrDefault(s => s.Name == StyleNames.BlockLabel.AliasName);
            if (blockLabel != null)
            {
                applied = SetBlockLabelWidth(doc, System.Convert.ToUInt64(((FontSet.Style)blockLabel).Paragraph.Width.Value) * 20, state) || applied;
            }

            // Table styles
            var ignoreTableStyles = SystemSettings.Instance.GetSetting("IgnoreTableStyles");
            // Table styling runs unless the IgnoreTableStyles setting holds something other than
            // "false" in any case. A missing setting counts as false.
            if (ignoreTableStyles == null || string.Equals("false", ignoreTableStyles, StringComparison.InvariantCultureIgnoreCase))
                applied = ApplyTableStyles(doc, state, fontSet) || applied;

            return applied;
        }

        /// <summary>
        /// Repairs bookmarks named with the "_fs_" prefix at the start of tables. Only tables
        /// nested inside top-level tables are examined, because Descendants does not include the
        /// element itself. For each table with such bookmarks in its first cell's first paragraph,
        /// one start is kept and a matching end is placed right after the first row.
        /// </summary>
        public bool FixTableBookmarks(WordprocessingDocument doc)
        {
            var applied = false;
            var bodyElements = doc.MainDocumentPart.Document.Body.Elements<Table>();

            foreach (var currentTable in bodyElements)
            {
                var tables = currentTable.Descendants<Table>();

                foreach (var table in tables)
                {
                    var firstRow = table.Elements<TableRow>().FirstOrDefault();
                    if (firstRow == null) continue;

                    var firstCell = firstRow.Elements<TableCell>().FirstOrDefault();
                    var para = firstCell != null ? firstCell.Elements<Paragraph>().FirstOrDefault() : null;
                    if (para == null) continue;

                    // Only bookmark starts that sit directly in that paragraph and carry the
                    // prefix count.
                    var startElements = para.Elements<BookmarkStart>().Where(x => x.Name.Value.StartsWith("_fs_"));
                    if (!startElements.Any()) continue;

                    // With one start its id is kept. With several, a name like "_fs_a_b_12" splits
                    // on underscores into five parts, giving the number 12; the highest such
                    // number wins, and the start whose name ends with it supplies the id.
                    var preferredId = startElements.First().Id.Value;
                    if (startElements.Count() > 1)
                    {
                        var max = startElements.Select(x => x.Name.Value.Split('_')).Where(x => x.Length > 4).Max(x => int.Parse(x.Last()));
                        preferredId = startElements.First(x => x.Name.Value.EndsWith(max.ToString())).Id.Value;
                    }

                    // determine if id in use above table
                    var tableSiblings = firstRow.ElementsAfter();
                    // Only the unbroken run of BookmarkEnd siblings right after the first row is
                    // checked. The first sibling of any other kind stops the search.
                    bool idUsed = false;
                    foreach (var tableSibling in tableSiblings)
                    {
                        var end = tableSibling as BookmarkEnd;
                        if (end == null) break;

                        if (end.Id.Value == preferredId)
                        {
                            idUsed = true;
                            break;
                        }
                    }

                    // if start & end exists and first id is in use then move along
                    if (idUsed && startElements.Count() == 1) continue;

                    // Reaching this point means there are several starts, or the preferred end is
                    // not right after the first row. The surplus starts are removed first.
                    if (startElements.Count() > 1)
                    {
                        // remove extra start elements
                        var startRemovalElements = startElements.Where(x => x.Id.Value != preferredId);
                        foreach (var start in startRemovalElements) start.Remove();
                    }

                    // find and remove all associted end element
                    var idsToRemove = new HashSet<string>(startElements.Select(x => x.Id.Value));
                    // startElements is a deferred query, so idsToRemove is built after the
                    // removals above and holds only the ids of the starts still in the paragraph.
                    // Matching ends directly under the table are removed, then one end is inserted
                    // after the first row.
                    var endElements = table.Elements<BookmarkEnd>().Where(x => idsToRemove.Contains((x).Id.Value));
                    foreach (var end in endElements) end.Remove();

                    // add in new end element for preferred id
                    table.InsertAfter(new BookmarkEnd { Id = preferredId }, firstRow);

                    applied = true;
                }
            }
            return applied;
        }

        /// <summary>
        /// Walks the body's top-level children in order and collects tables until section
        /// properties are reached. Those tables are then sized against that section's text width.
        /// Tables after the last section break are handled by the body-level section properties,
        /// which appear as a direct child.
        /// </summary>
        private bool SetBlockLabelWidth(WordprocessingDocument doc, ulong labelWidth, ProcessingState state)
        {
            bool applied = false;
            var tables = new List<Table>();
            foreach (var element in doc.MainDocumentPart.Document.Body.ChildElements)
            {
                var table = element as Table;
                if (table != null)
                {
                    tables.Add(table);
                    continue;
                }

                var para = element as Paragraph;
                if (para != null)
                {
                    // Section properties are looked for directly in the paragraph first, then
                    // inside its paragraph properties, where a section break is stored.
                    var section = para.Elements<SectionProperties>().FirstOrDefault()
                                  ?? para.Elements<ParagraphProperties>().FirstOrDefault()?.Elements<SectionProperties>().FirstOrDefault();
                    applied = SetBlockLabelWidth(section, tables, labelWidth, state);
                    applied = SetBlockLabelWidth(para.Elements<SectionProperties>().FirstOrDefault(), tables, labelWidth, state);
                    continue;
                }

                // The body's closing section properties cover any tables still collected.
                var section2 = element as SectionProperties;
                if (section2 != null) applied = SetBlockLabelWidth(section2, tables, labelWidth, state);
            }
            return applied;
        }

        /// <summary>
        /// Sizes the collected tables against the page width minus the left and right margins, then
        /// clears the list so each table is sized once. Example: a width of 12240 with margins of
        /// 1440 and 1440 gives 9360.
        /// </summary>
        private bool SetBlockLabelWidth(SectionProperties section, List<Table> tables, ulong labelWidth, ProcessingState state)
        {
            bool applied = false;
            if (section == null) return false;

            var pageSize = section.Elements<PageSize>().FirstOrDefault();
            var pageWidth = pageSize?.Width?.Value;
            // Without a page width the tables stay in the list and are sized by the next section
            // that has one.
            if (!pageWidth.HasValue) return false;

            var pageMargins = section.Elements<PageMargin>().FirstOrDefault();
            // A missing margin counts as zero.
            pageWidth = pageWidth - (pageMargins?.Left?.Value ?? 0);
            pageWidth = pageWidth - (pageMargins?.Right?.Value ?? 0);

            foreach (var table in tables) applied = SetBlockLabelWidth(table, labelWidth, pageWidth.Value, state) || applied;
            tables.Clear();

            return applied;
        }

        /// <summary>
        /// Works only on tables whose first row has exactly two cells and whose first cell starts
        /// with a block label paragraph. It sets the table to full width, sets the columns to the
        /// label width and the rest of the text width, and fixes the layout. Example: text width
        /// 9360 and label 1800 give columns of 1800 and 7560.
        /// </summary>
        private bool SetBlockLabelWidth(Table table, ulong labelWidth, uint pageWidth, ProcessingState state)
        {
            bool applied = false;
            var tableGrid = table.GetFirstChild<TableGrid>();
            if (tableGrid == null) return false;

            var columns = new List<GridColumn>();
            foreach (var element in tableGrid.ChildElements) if (element is GridColumn) columns.Add(element as GridColumn); // directly cast to GridColumn fails

            var firstRow = table.GetFirstChild<TableRow>();
            var cells = new List<TableCell>();
            foreach (var element in firstRow.ChildElements) if (element is TableCell) cells.Add(element as TableCell);
            // A table whose first row has one cell, or three or more cells, is left alone.
            if (cells.Count != 2) return false;

            var fistCellPara = cells[0].Elements<Paragraph>().FirstOrDefault();
            if (fistCellPara == null) return false;

            var styleId = fistCellPara.ParagraphProperties != null && fistCellPara.ParagraphProperties.ParagraphStyleId != null && fistCellPara.ParagraphProperties.ParagraphStyleId.Val.HasValue ? (fistCellPara.ParagraphProperties.ParagraphStyleId.Val).ToString() : null;
            if (styleId == null) return false;

            // if not a block label (beginning with block labels) then return false
            // assume that first cell starting with block label is sufficient to determine block table (as opposed to continued element)
            if (!state.Parameters.BlockLabelIdSet.Contains(styleId)) return false;

            var firstCellProp = cells[0].TableCellProperties?.TableCellWidth;
            var secondCellProp = cells[1].TableCellProperties?.TableCellWidth;
            var tableProperties = table.Elements<TableProperties>().FirstOrDefault() ?? new TableProperties();

            // ensure full page width on block label tables
            var percent = 5000.ToString();
            // Percent widths are in fiftieths of a percent, so 5000 means 100% of the available
            // width.
            if (tableProperties.TableWidth == null || tableProperties.TableWidth.Type != TableWidthUnitValues.Pct || !percent.Equals(tableProperties.TableWidth.Width.ToString()))
            {
                tableProperties.TableWidth = new TableWidth {Type = TableWidthUnitValues.Pct, Width = percent};
                applied = true;
            }

            // Reading columns[1] requires at least two grid columns.
            var className = ulong.Parse(columns[0].Width.Value); // first column in the grid should be the block label
            var contentWidth = ulong.Parse(columns[1].Width.Value);
            var otherWidth = pageWidth - labelWidth;
            if (className != labelWidth || otherWidth != contentWidth)
            {
                columns[0].Width.Value = labelWidth.ToString();
                columns[1].Width.Value = otherWidth.ToString();
                applied = true;
            }

            // Both cell widths must be in dxa and equal the column widths; if either is off, both
            // cells are rewritten. The cells must already carry width elements, because they are
            // read here.
            var firstCellWidth = ulong.Parse(cells[0].TableCellProperties.TableCellWidth.Width.Value);
            var secondCellWidth = ulong.Parse(cells[1].TableCellProperties.TableCellWidth.Width.Value);
            if (firstCellProp.Type.Value != TableWidthUnitValues.Dxa || secondCellProp.Type.Value != TableWidthUnitValues.Dxa || firstCellWidth != labelWidth || secondCellWidth != otherWidth)
            {
                firstCellProp.Width = labelWidth.ToString();
                secondCellProp.Width = otherWidth.ToString();
                firstCellProp.Type = TableWidthUnitValues.Dxa;
                secondCellProp.Type = TableWidthUnitValues.Dxa;
                applied = true;
            }

            // A fixed layout keeps the column widths from being resized to fit the content.
            var tableLayoutProp = tableProperties.TableLayout ?? new TableLayout();
            if (tableLayoutProp.Type == null || tableLayoutProp.Type != TableLayoutValues.Fixed)
            {
                tableLayoutProp.Type = TableLayoutValues.Fixed;
                applied = true;
            }
            tableProperties.TableLayout = tableLayoutProp;

            return applied;
        }

        /// <summary>
        /// Picks the plain and block table styles out of the font set by name and passes them to
        /// StyleProcessor. A style missing from the set stays null; its tables then get no border
        /// changes, and their fills are white, which SetColor treats as no fill.
        /// </summary>
        private bool ApplyTableStyles(WordprocessingDocument doc, ProcessingState state, FontSet fontSet)
        {
            bool applied = false;
            if (fontSet != null)
            {
                var tableStyles = new TableStyles();
                foreach (var style in fontSet.TableStyles)
                    if (style.Name == StyleNames.TableStyle)
                        tableStyles.TableStyle = style;
                    else if (style.Name == StyleNames.BlockTableStyle)
                        tableStyles.BlockTableStyle = style;

                var processor = new StyleProcessor(state.Parameters, tableStyles);
                applied = processor.Process(doc) || applied;
            }

            return applied;
        }

        /// <summary>
        /// Makes sure the paragraph carries an explicit page-break-before set to false, which
        /// overrides a break-before from its style. Returns false when the paragraph already has
        /// it.
        /// </summary>
        private bool RemovePageBreakBefore(Paragraph para)
        {
            var condition = para.ParagraphProperties != null && para.ParagraphProperties.PageBreakBefore != null && para.ParagraphProperties.PageBreakBefore.Val != null &&
                            !para.ParagraphProperties.PageBreakBefore.Val.Value;
            if (condition) return false;

            if (para.ParagraphProperties == null) para.ParagraphProperties = new ParagraphProperties();
            para.ParagraphProperties.PageBreakBefore = new PageBreakBefore { Val = false };

            return true;
        }

        /// <summary>
        /// A leading break is removed only from paragraphs styled as a header or as the continued
        /// map title.
        /// </summary>
        private bool RemoveFirstPageBreak(Paragraph para, HashSet<string> headerIds, string continuedMapHeaderId, string styleId)
        {
            if (styleId == null) return false;
            // condition to check headers with breaks
            if ((continuedMapHeaderId == null || !continuedMapHeaderId.Equals(styleId)) && !headerIds.Contains(styleId)) return false;

            var breakElement = GetBreakToRemove(para);
            if (breakElement != null)
            {
                breakElement.Remove();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the last break found in runs before the paragraph's first text. It returns null
        /// if text comes first or if there is no text at all. The break type is not checked, so
        /// line breaks count as well as page breaks. Example: runs holding break, break, text give
        /// the second break.
        /// </summary>
        private OpenXmlElement GetBreakToRemove(Paragraph para)
        {
            OpenXmlElement result = null;
            foreach (var element in para.ChildElements)
            {
                if (element is Run)
                {
                    foreach (var child in element.ChildElements)
                        if (child is Break) result = child;
                        else if (child is Text) return result;
                }
            }

            return null;
        }

        /// <summary>
        /// Requires ContinuedTokens to have been set. Matching is case-insensitive on the whole run
        /// text, with an optional leading ", " stripped: ", Continued" is looked up as "continued".
        /// </summary>
        private bool IsContinuedText(string text)
        {
            text = text.ToLower();
            if (text.StartsWith(", ")) return _continuedTokensSet.Contains(text.Substring(2));

            return _continuedTokensSet.Contains(text);
        }

        /// <summary>
        /// Converts a document in these steps. It may check the document and restyle it from the
        /// default font set, walks the body once with the element processors and moves content that
        /// follows block tables into them. It then restyles table paragraphs, tags typed tables,
        /// records validation errors and finally runs the styling pass. TableTypeMap must be set
        /// first, because the paragraph processor looks table headers up in it.
        /// </summary>
        public ConversionResult Convert(WordprocessingDocument doc, Dictionary<string, string> customerStyleMap, bool applyFontSet = false)
        {
            var propsController = new OpenXmlPropertiesController(doc);
            if (applyFontSet)
            {
                // A document that already carries the version value this method writes further
                // down is rejected, so font set conversion runs only once per document.
                string version = propsController.GetPropertyValue("FSProVersion");
                // If Document is New - don't convert.
                if (version == "FS Pro 5.0")
                    return new ConversionResult { Error = "Document is already in FS Pro 2013" };
                // Only documents made from one of two template names are accepted for font set
                // conversion. The name is compared in lowercase, without its path or extension.
                string templateName = propsController.GetTemplateName();
                templateName = templateName.ToLower();
                templateName = Path.GetFileNameWithoutExtension(templateName);
                if (templateName != "fspro" && templateName != "infomap")
                    return new ConversionResult { Error = "Not an FsPro document" };
            }
            var body = doc.MainDocumentPart.Document.Body;
            var state = new ProcessingState
            {
                TableTypeMapList = this.TableTypeMapList,
                ApplyFontSet = applyFontSet
            };
            state.Parameters.TableTypeMap = TableTypeMap;

            // Always create a numbering part. This lets us create numbering definitions later
            //  if the source document didn't have one and it defines a step in the styles chain
            if (doc.MainDocumentPart.NumberingDefinitionsPart == null)
                doc.MainDocumentPart.AddNewPart<NumberingDefinitionsPart>();

            FontSet fontSet = null;
            // The default font set is always read. It is applied to the styles only with
            // applyFontSet, but it is always passed to the final styling pass.
            var fontSetList = FontSetManager.GetFontSets();
            var initialFont = FontSetManager.GetDefault(fontSetList);
            fontSet = FontSetManager.ReadFontSet(SettingsManager.LocationOf<FontSet>(initialFont, initialFont.Name), initialFont.Name);
            string initialFontStr = initialFont.Name;

            if (applyFontSet)
            {
                // Styles, including the numbered list styles, are fixed before InitializeStyleMaps
                // so that the maps see them.
                FixStyles(doc.MainDocumentPart.StyleDefinitionsPart, doc.MainDocumentPart.NumberingDefinitionsPart, fontSet, true);
                propsController.SetPropertyValue("FSProSettings", FSProDocumentSettings.FromDefault().ToXml());
            }

            // Order matters from here. The maps feed the walk, the walk fills the moves, header
            // paragraphs and typed tables, and the next three calls use those lists.
            InitializeStyleMaps(doc.MainDocumentPart.StyleDefinitionsPart, state, customerStyleMap);
            ProcessingElement(body, state);
            MoveInBetweenElements(state.InBetweenMoves, state);
            SetTableStyles(state);
            TagTables(state);

            if (applyFontSet)
            {
                // Writing the version marks the document, so a later Convert with applyFontSet
                // refuses it.
                propsController.SetPropertyValue("FSProVersion", "FS Pro 5.0");
                propsController.SetPropertyValue("FSProConversion", "Complete");
                if (initialFontStr != null)
                    propsController.SetPropertyValue(
                        "FSProSettings",
                        string.Format("<ds font=\"{0}\" isblw=\"false\" tsp=\"false\" atn=\"\"> <blw Value=\"86.4\" Unit=\"Inches\" /> </ds>", initialFontStr));

                propsController.SetTemplateName("Normal");
            }

            var result = state.ConversionResult;
            // Validation scans the converted document. Any errors set Error, for example 3 errors
            // give "3 Validation Errors", unless an error was already recorded.
            result.ValidationErrors = GetValidationErrors(doc);
            if (result.Error == null && result.ValidationErrors.Length != 0)
            {
                result.Error = string.Format("{0} Validation Errors", result.ValidationErrors.Length);
            }

            // The styling pass runs after validation, so its changes are not reflected in
            // ValidationErrors. Its return value is not used.
            ApplyStylesToDocument(doc, state, fontSet);
            return state.ConversionResult;
        }

        /// <summary>
        /// Reads the document into the domain model and flattens each element's errors into
        /// "path-&gt;message" strings.
        /// </summary>
        private string[] GetValidationErrors(WordprocessingDocument wordDoc)
        {
            var doc = new FSProDocument();
            // This is a static flag, and it is left set after the scan.
            DocParentElement.AutoNewIfNull = true;
            new OpenXmlDocReader().Scan(wordDoc.MainDocumentPart, doc);

            var result = new List<string>();
            AppendErrors(doc, string.Empty, result);

            return result.ToArray();
        }

        /// <summary>
        /// Works depth-first, appending each element's content to the path. Example: a root with
        /// content "Doc" and a child "Intro" give "/Doc/Intro-&gt;message" for the child's errors.
        /// </summary>
        private void AppendErrors(DocElement element, string currentPath, List<string> errorList)
        {
            currentPath +='/' + element.Content;
            foreach(var error in element.Errors)
                errorList.Add(currentPath + "->" + error.Message);

            var parentElement = element as DocParentElement;
            if (parentElement == null) return;

            foreach(var child in parentElement.Children)
                AppendErrors(child, currentPath, errorList);
        }

        /// <summary>
        /// Aliases the built-in styles, creates every other known style that is missing, optionally
        /// adds numbering-linked styles and then applies the font set. fontSet must not be null,
        /// because its name is read.
        /// </summary>
        private void FixStyles(StyleDefinitionsPart stylePart, NumberingDefinitionsPart numberingPart, FontSet fontSet, bool addNumberedStyles)
        {
            var styleController = new OpenXmlStyleController(stylePart, numberingPart);
            foreach (var mapping in _builtInTokenMap)
            {
                styleController.SetAliasForBuiltIn(mapping.Key, mapping.Value);
            }

            foreach (var style in StyleNames.All)
                if (!_builtInTokenMap.ContainsKey(style))
                    styleController.GetOrCreateCustomStyle(style.InvariantName);

            if (addNumberedStyles)
            {
                styleController.AddNumberStyle(new TitleNumberingStyleProvider());
                styleController.AddNumberStyle(new NumberedListStyleProvider());
                styleController.AddNumberStyle(new BulletListStyleProvider());
            }

            // Any font set not named Default in any case has its continued settings replaced and
            // is saved through FontSetManager before it is applied.
            if (string.Compare(fontSet.Name, "Default", true) != 0)
            {
                fontSet.ReplaceContinued();
                new FontSetManager().Save(fontSet);
            }
            var fontSetController = new OpenXmlFontSetController(styleController);

            fontSetController.ApplyFontSet(fontSet);
        }

        /// <summary>
        /// Builds the lookups that later steps rely on: id to name, name to id, source-to-target
        /// style renames, and id sets for block labels, continued labels, headers and block lines.
        /// GetOrCreate adds new styles to these maps, so they stay current after this call.
        /// </summary>
        private void InitializeStyleMaps(StyleDefinitionsPart stylePart, ProcessingState state, Dictionary<string, string> customerStyleMap)
        {
            var styleMap = PureOpenXmlHelper.CreateStyleMap(stylePart);

            state.Parameters.StyleDefinitionsPart = stylePart;
            state.Parameters.StyleMap = styleMap;

            var revertedMap = new Dictionary<string, string>();

            // Reverses the id-to-name map. Two styles with the same name would make Add throw.
            foreach (var mapping in styleMap) revertedMap.Add(mapping.Value, mapping.Key);
            state.Parameters.RevertedMap = revertedMap;

            var styleMapByID = new Dictionary<string, string>();

            // Customer entries map source style names to target names. A source name that is
            // absent from the document is ignored, while a missing target style is created.
            foreach (var item in customerStyleMap)
            {
                if (revertedMap.ContainsKey(item.Key))
                    styleMapByID.Add(revertedMap[item.Key], GetOrCreate(item.Value, state.Parameters));
            }

            // The built-in renames fill in only where the customer map does not already name the
            // same source.
            foreach (var item in _StyleConversionMap)
            {
                if (!customerStyleMap.ContainsKey(item.Key) && revertedMap.ContainsKey(item.Key))
                    styleMapByID.Add(revertedMap[item.Key], GetOrCreate(item.Value, state.Parameters));
            }

            state.Parameters.StyleToConvertIdMap = styleMapByID;

            state.Parameters.ContinuedTableIdSet = GetIdSet(StyleNames.AllTableLabelContinued, revertedMap);
            // Block label ids start from the continued table label ids, so those count as block
            // labels too.
            state.Parameters.BlockLabelIdSet = GetIdSet(StyleNames.AllBlockLabels, revertedMap, state.Parameters.ContinuedTableIdSet);
            state.Parameters.ContinuedLabelIdSet = GetIdSet(new[] { StyleNames.BlockLabelContinued, StyleNames.MapTitleContinued }, revertedMap);
            // Header ids are looked up in the style part by alias rather than taken from the name
            // maps.
            state.Parameters.HeaderStyleIdSet = PureOpenXmlHelper.CreateIdSet(stylePart, _headerAliases);
            state.Parameters.BlockLineIdSet = GetIdSet(new[] { StyleNames.BlockLine, StyleNames.BlockLineContinued }, revertedMap);

            if (revertedMap.ContainsKey("Block Line"))
                state.Parameters.BlockLineStyleId = revertedMap["Block Line"];

            var mapStyleName = StyleNames.MapTitle.InvariantName;
            if (revertedMap.ContainsKey(mapStyleName))
                state.Parameters.MapStyleId = revertedMap[mapStyleName];
            // Indexes every style by id. ApplyStylesToDocument looks up the continued map title
            // style here.
            state.Parameters.StyleIndex = stylePart.Styles.Elements<Style>().ToDictionary(x => x.StyleId.Value);
        }

        private HashSet<string> GetIdSet(StyleName[] styleNames, Dictionary<string, string> revertedMap)
        {
            return GetIdSet(styleNames, revertedMap, new HashSet<string>());
        }

        /// <summary>
        /// Copies startSet and adds the id of each style name present in the document. Names that
        /// are not in revertedMap are skipped.
        /// </summary>
        private HashSet<string> GetIdSet(StyleName[] styleNames, Dictionary<string, string> revertedMap, HashSet<string> startSet)
        {
            var idSet = new HashSet<string>(startSet);
            foreach (var item in styleNames)
            {
                if (revertedMap.ContainsKey(item.InvariantName))
                    idSet.Add(revertedMap[item.InvariantName]);
            }

            return idSet;
        }

        /// <summary>
        /// Creates a linked pair of custom styles: a paragraph style based on Normal and a
        /// character style with " Char" added to its name. Both are registered in StyleMap and
        /// RevertedMap. Ids are the names without spaces, with the smallest free number appended
        /// when taken: if "BlockText" exists, "BlockText0" is tried, then "BlockText1".
        /// </summary>
        private string CreateStyle(string styleName, ProcessingParameters parameters)
        {
            var styleMap = parameters.StyleMap;
            var stylePart = parameters.StyleDefinitionsPart;

            var baseId = styleName.Replace(" ", "");
            if (styleMap.ContainsKey(baseId))
            {
                var i = 0;
                while (styleMap.ContainsKey(baseId + i)) ++i;
                baseId += i;
            }

            var charStyleName = styleName + " Char";
            var charBaseId = charStyleName.Replace(" ", "");
            if (styleMap.ContainsKey(charBaseId))
            {
                var i = 0;
                while (styleMap.ContainsKey(charBaseId + i)) ++i;
                charBaseId += i;
            }

            var fsproStyle = new Style(
                new DocumentFormat.OpenXml.Wordprocessing.StyleName { Val = styleName },
                new BasedOn { Val = "Normal" },
                new LinkedStyle { Val = charBaseId }) { StyleId = baseId, CustomStyle = true, Type = StyleValues.Paragraph };

            stylePart.Styles.AppendChild(fsproStyle);

            stylePart.Styles.AppendChild(new Style(
                new DocumentFormat.OpenXml.Wordprocessing.StyleName { Val = charStyleName },
                new BasedOn { Val = "DefaultParagraphFont" },
                new LinkedStyle { Val = baseId }) { StyleId = charBaseId, CustomStyle = true, Type = StyleValues.Character });

            styleMap.Add(baseId, styleName);
            styleMap.Add(charBaseId, charStyleName);
            parameters.RevertedMap.Add(styleName, baseId);
            parameters.RevertedMap.Add(charStyleName, charBaseId);

            return baseId;
        }

        /// <summary>
        /// Depth-first walk. An element's processor, if any, starts before its children and ends
        /// after them, so start handlers see the parent's state and end handlers see what the
        /// children recorded. In batch mode, once ItemCount passes MaxBlockCount, the child that
        /// pushed it over and every later sibling are removed at each level. For the 11th block
        /// label, that removes the top-level table holding it and everything after it.
        /// </summary>
        private void ProcessingElement(OpenXmlElement element, ProcessingState state)
        {
            if (_batchMode && state.ItemCount > MaxBlockCount)
                element.RemoveAllChildren();

            IProcessor processor = null;

            _processorMap.TryGetValue(element.GetType(), out processor);
            // While a field code is open, only processors that opt out of IgnoreWhenFieldIsActive
            // run. The children are still walked.
            bool actionable = processor != null && (!state.FieldCodeActive || !processor.IgnoreWhenFieldIsActive);

            if (actionable)
                processor.StartProcessing(element, state);

            var elementsToRemove = new List<OpenXmlElement>();

            foreach (var child in element.ChildElements)
            {
                //Cant remove when iterating.  Build list for removal after.
                //Another option would be to do .ToList() which would copy the list
                //fine for small lists but cpu intensive for long ones.
                if (_batchMode && state.ItemCount > MaxBlockCount)
                {
                    elementsToRemove.Add(child);
                }
                else
                {
                    ProcessingElement(child, state);
                    if (_batchMode && state.ItemCount > MaxBlockCount)
                        elementsToRemove.Add(child);
                }
            }
            if (_batchMode)
            {
                foreach (var child in elementsToRemove)
                    child.Remove();
            }
            if (actionable)
                processor.EndProcessing(element, state);
        }

        /// <summary>
        /// Moves queued content that follows a block table into that table. Each move goes either
        /// into the table's last cell or, when it is too wide for the content column, into a new
        /// row that spans both columns.
        /// </summary>
        private void MoveInBetweenElements(IList<InBetweenTableMove> moves, ProcessingState state)
        {
            var parameters = state.Parameters;

            // The continued label style is created up front because MakeBlockTable may need it for
            // any move.
            var continuedStyleId = GetOrCreate(StyleNames.BlockLabelContinued.InvariantName, parameters);

            foreach (var item in moves)
            {
                // A move that holds any header-styled paragraph is left where it is.
                if (HasHeaders(item, state.Parameters.HeaderStyleIdSet)) continue;
                // A single-cell target is first split into a label column and a content column.
                if (item.TargetTableState.SingleCell)
                {
                    MakeBlockTable(item.TargetTableState, state, continuedStyleId);
                }
                // Content counts as too wide when it exceeds the content cell by more than 50
                // twips. Example: with a cell of 7560 and a widest element of 7700, 7700 > 7610,
                // so the content goes into a new row.
                var toWide = item.MaxElementWidth > item.TargetTableState.BlockCellWidthInTwips + 50;
                var newElements = new List<OpenXmlElement>();
                if (toWide)
                {
                    // The cell properties go first because they must lead a cell's children. The
                    // span of 2 makes the new row cover both columns.
                    newElements.Add(new TableCellProperties { GridSpan = new GridSpan { Val = 2 } });
                }

                foreach (var child in item.ElementsToMove)
                {
                    var childElem = child.Element;
                    childElem.Remove();
                    if (childElem is Table)
                    {
                        var tableChild = childElem as Table;
                        var childTableProps = (tableChild).GetFirstChild<TableProperties>();

                        if (toWide)
                        {
                            // In a spanning row, a nested table is set to 100% only when it is
                            // wider than the whole block table.
                            if (child.MaxWidth > item.TargetTableState.MaxWidthInTwips)
                            {
                                childTableProps.TableWidth = new TableWidth { Width = "5000", Type = TableWidthUnitValues.Pct };
                            }
                            newElements.Add(childElem);
                        }
                        else
                        {
                            // Inside the content cell, any table indentation is dropped, and a
                            // table wider than the cell is set to 100% of it.
                            if (childTableProps.TableIndentation != null) childTableProps.TableIndentation.Remove();

                            if (child.MaxWidth > item.TargetTableState.BlockCellWidthInTwips)
                            {
                                childTableProps.TableWidth = new TableWidth { Width = "5000", Type = TableWidthUnitValues.Pct };
                            }

                            AppendTableOrNoteContent(newElements, tableChild, parameters);
                        }
                    }
                    else
                        newElements.Add(childElem);
                }

                // The trailing empty paragraph ends the moved content, since a cell's content must
                // end in a paragraph; this matters when the last moved element is a table.
                newElements.Add(new Paragraph());

                if (toWide)
                    item.TargetTableState.Table.AppendChild(new TableRow(new TableCell(newElements.ToArray())));
                else
                    item.TargetTableState.LastCell.Append(newElements.ToArray());
            }
        }

        /// <summary>
        /// True when any moved paragraph's style id is in styleIds. Tables in the move are not
        /// searched.
        /// </summary>
        private bool HasHeaders(InBetweenTableMove move, HashSet<string> styleIds)
        {
            foreach (var item in move.ElementsToMove)
                if (item.Element is Paragraph)
                {
                    var para = item.Element as Paragraph;
                    if (para.ParagraphProperties != null && para.ParagraphProperties.ParagraphStyleId != null && styleIds.Contains((string)para.ParagraphProperties.ParagraphStyleId.Val)) return true;
                }
            return false;
        }

        /// <summary>
        /// Turns a one-cell table into a two-column block table. The existing cell becomes the
        /// label column styled as a continued block label, and a new empty cell takes the rest of
        /// the width. The table must already have a grid column, a row, and a cell with a paragraph
        /// and a width. Example: a grid of 9360 and a label of 1800 give columns of 1800 and 7560.
        /// </summary>
        private void MakeBlockTable(TableState tableState, ProcessingState state, string continuedLabelId)
        {
            var parameters = state.Parameters;
            var table = tableState.Table;
            var tableGrid = table.GetFirstChild<TableGrid>();
            var gridColumn = tableGrid.GetFirstChild<GridColumn>();
            var tableRow = table.GetFirstChild<TableRow>();
            var tableCell1 = tableRow.GetFirstChild<TableCell>();
            var tableParagraph = tableCell1.GetFirstChild<Paragraph>();
            state.ContinuedParagraphList.Add(tableParagraph);
            ApplyStyle(new List<Paragraph> { tableParagraph }, continuedLabelId);

            var tableCellProps = tableCell1.GetFirstChild<TableCellProperties>();
            var tableCellWidth = tableCellProps.GetFirstChild<TableCellWidth>();

            var existingClassNameWidth = ulong.Parse(gridColumn.Width.Value);
            var contentWidth = existingClassNameWidth - parameters.BlockLabelCellWidthInTwips;
            gridColumn.Width.Value = parameters.BlockLabelCellWidthInTwips.ToString();
            tableGrid.AppendChild(new GridColumn() { Width = contentWidth.ToString() });
            tableCellWidth.Type = TableWidthUnitValues.Dxa;
            tableCellWidth.Width = parameters.BlockLabelCellWidthInTwips.ToString();

            // LastCell is replaced so that moved content lands in the new content cell.
            tableState.LastCell = new TableCell(
                    new TableCellProperties(
                        new TableCellWidth { Width = contentWidth.ToString(), Type = TableWidthUnitValues.Dxa }),
                    new Paragraph());

            tableRow.AppendChild(tableState.LastCell);
            // Later width checks in MoveInBetweenElements compare against this new content width.
            tableState.BlockCellWidthInTwips = contentWidth;
        }

        /// <summary>
        /// A table with a single cell is unwrapped. The paragraphs directly in that cell are moved
        /// into list and restyled as block text, and nothing else from the cell is carried over. A
        /// table with a second cell anywhere is added whole, and a table with no cells adds
        /// nothing.
        /// </summary>
        private void AppendTableOrNoteContent(List<OpenXmlElement> list, Table table, ProcessingParameters parameters)
        {
            var paraList = new List<Paragraph>();
            var firstRow = true;
            foreach (var row in table.ChildElements)
                if (row is TableRow)
                    foreach (var cell in row.ChildElements)
                        if (cell is TableCell)
                        {
                            // Meeting a second cell means the table is kept intact.
                            if (firstRow) firstRow = false; else
                            {
                                list.Add(table);
                                return;
                            }

                            foreach (var elem in cell.ChildElements)
                                if (elem is Paragraph) paraList.Add(elem as Paragraph);
                        }

            foreach (var para in paraList)
            {
                para.Remove();
                list.Add(para);
            }

            ApplyStyle(paraList, GetOrCreate(StyleNames.BlockText.InvariantName, parameters));
        }

        /// <summary>
        /// Restyles paragraphs collected during the walk: typed-table header paragraphs get the
        /// table header text style, and TableCellParagraphs get the table text style. Both styles
        /// are created if missing.
        /// </summary>
        private void SetTableStyles(ProcessingState state)
        {
            var styleName = GetOrCreate(StyleNames.TableHeaderText.InvariantName, state.Parameters);
            ApplyStyle(state.TableHeaderParagraphs, styleName);

            styleName = GetOrCreate(StyleNames.TableText.InvariantName, state.Parameters);
            ApplyStyle(state.TableCellParagraphs, styleName);
        }

        /// <summary>
        /// Returns the id of the named style, creating the style with CreateStyle if the document
        /// has none.
        /// </summary>
        private string GetOrCreate(string styleName, ProcessingParameters parameters)
        {
            if (parameters.RevertedMap.ContainsKey(styleName))
                return parameters.RevertedMap[styleName];

            return CreateStyle(styleName, parameters);
        }

        /// <summary>
        /// Replaces each paragraph's properties with just the style id plus any existing
        /// justification. It also removes the run properties of its direct runs, so all other
        /// direct formatting gives way to the style.
        /// </summary>
        private void ApplyStyle(List<Paragraph> paragraphList, string styleId)
        {
            foreach (var paragraph in paragraphList)
            {
                var oldProps = paragraph.ParagraphProperties;
                var newPropElements = new List<OpenXmlElement>();
                newPropElements.Add(new ParagraphStyleId { Val = styleId });
                if (oldProps != null)
                {
                    oldProps.Remove();
                    var justification = oldProps.Justification;
                    if (justification != null)
                    {
                        justification.Remove();
                        newPropElements.Add(justification);
                    }
                }
                // The new properties are inserted at index 0 because paragraph properties must be
                // the first child.
                paragraph.InsertAt(new ParagraphProperties(newPropElements.ToArray()), 0);

                // Only runs that are direct children are stripped; runs inside hyperlinks or other
                // wrappers keep their properties.
                foreach (var child in paragraph.ChildElements)
                {
                    var run = child as Run;
                    if (run != null && run.RunProperties != null)
                        run.RunProperties.Remove();
                }
            }
        }

        private void RemoveContinuedBold(List<Paragraph> paragraphList, string continuedFontSize)
        {
            foreach (var paragraph in paragraphList)
            {
                Run prevRun = null;
                foreach (var run in paragraph.Elements<Run>())
                {
                    string tokenFound = null;
                    foreach(var token in ContinuedTokens)
                        if (run.InnerText.EndsWith(token, StringComparison.InvariantCultureIgnoreCase))
                        {
                            tokenFound = token;
                            break;
                        }

                    if (tokenFound == null)
                    {
                        foreach (var changeToken in _continuedChangeMap)
                        {
                            if (run.InnerText.EndsWith(changeToken.Key, StringComparison.InvariantCultureIgnoreCase))
                            {
                                if (prevRun != null && prevRun.InnerText == " ") prevRun.Remove();

                                var text = run.GetFirstChild<Text>();
                                text.Text = changeToken.Value;

                                tokenFound = text.Text;
                                break;
                            }
                        }
                    }

                        // If text is continued and not nested....
                    if (run.InnerText.Equals(tokenFound, StringComparison.InvariantCultureIgnoreCase))
                    {
                        var bold = new Bold { Val = new OnOffValue(false) };
                        var size = new FontSize { Val = continuedFontSize };
                        if (run.RunProperties==null)
                            run.RunProperties= new RunProperties(new OpenXmlElement[] { bold, size });
                        else
                        {
                            run.RunProperties.Bold = bold;
                            run.RunProperties.FontSize = size;
                        }
                    }
                    prevRun = run;
                }
            }
        }

        /// <summary>
        /// Gives each typed table a bookmark around its tag paragraph, numbering the ids after the
        /// highest numeric bookmark id seen during the walk. Example: if 41 is the highest, the
        /// first table gets 42 and the next gets 43.
        /// </summary>
        private void TagTables(ProcessingState state)
        {
            var bookmarkId = state.MaxBookMarkId + 1;
            foreach (var tableState in state.TypedTableList)
            {
                tableState.TagParagraph.InsertAt(new BookmarkStart { Id = bookmarkId.ToString(), Name = TagProvider.CreateNewTag(tableState.TableType) }, 0);
                tableState.TagParagraph.AppendChild(new BookmarkEnd { Id = bookmarkId.ToString() });
                bookmarkId++;
            }
        }

        /// <summary>
        /// Colours and borders table cells from the font set's plain and block table styles. Most
        /// colours are worked out once in the constructor. Process then treats top-level tables as
        /// block tables and their nested tables as plain ones.
        /// </summary>
        private class StyleProcessor
        {
            private const string auto = "auto";

            public string _blockLabelColor;
            public string _blockContentColor;
            public string _tableHeaderColor;
            public string _tableSubHeaderColor;
            public string _tableContentColor;
            public string _blockTableContentColor;
            private bool _firstCol;
            private bool _lastCol;
            private bool _firstRow;
            private bool _lastRow;
            private FontSet.TableStyle _tableStyle;
            private FontSet.TableStyle _blockTableStyle;
            private ProcessingParameters _processingParameters;
            /// <summary>
            /// The hex string for white, "FFFFFF". SetColor treats it as no fill.
            /// </summary>
            private readonly string whiteHex = string.Format("{0:X2}{1:X2}{2:X2}", Color.White.R, Color.White.G, Color.White.B);

            public StyleProcessor(ProcessingParameters processingParameters, TableStyles tableStyles)
            {
                _processingParameters = processingParameters;
                SetTableStyleProperties(tableStyles);
            }

            /// <summary>
            /// Content colour, computed on first use and cached for each table kind. An auto colour
            /// maps to the transparent colour string, and an unset one maps to white.
            /// </summary>
            private string GetTableContentColor(bool isBlock)
            {
                if (!isBlock)
                {
                    if (_tableContentColor != null)
                    {
                        return _tableContentColor;
                    }

                    if (_tableStyle?.ContentBackgroundColor != null)
                    {
                        _tableContentColor = !_tableStyle.ContentBackgroundColor.IsAuto
                            ? OpenXmlConversionHelper.GetColorString(_tableStyle.ContentBackgroundColor.Color)
                            : OpenXmlConversionHelper.GetColorString(Color.Transparent);
                    }
                    else
                    {
                        _tableContentColor = OpenXmlConversionHelper.GetColorString(Color.White);
                    }

                    return _tableContentColor;
                }
                else
                {
                    if (_blockTableContentColor != null)
                    {
                        return _blockTableContentColor;
                    }

                    if (_blockTableStyle?.ContentBackgroundColor != null)
                    {
                        _blockTableContentColor = !_blockTableStyle.ContentBackgroundColor.IsAuto
                            ? OpenXmlConversionHelper.GetColorString(_blockTableStyle.ContentBackgroundColor.Color)
                            : OpenXmlConversionHelper.GetColorString(Color.Transparent);
                    }
                    else
                    {
                        _blockTableContentColor = OpenXmlConversionHelper.GetColorString(Color.White);
                    }

                    return _blockTableContentColor;
                }
            }

            /// <summary>
            /// Sets the block label, block content, table header and sub-header colours. An auto
            /// colour becomes the transparent colour string, an unset style or colour becomes
            /// white, and anything else keeps the configured colour.
            /// </summary>
            private void SetTableStyleProperties(TableStyles tableStyles)
            {
                _blockTableStyle = tableStyles.BlockTableStyle;
                _tableStyle = tableStyles.TableStyle;

                if (_blockTableStyle?.HeaderBackgroundColor != null)
                {
                    _blockLabelColor = !_blockTableStyle.HeaderBackgroundColor.IsAuto
                        ? OpenXmlConversionHelper.GetColorString(_blockTableStyle.HeaderBackgroundColor.Color)
                        : OpenXmlConversionHelper.GetColorString(Color.Transparent);
                }
                else
                {
                    _blockLabelColor = OpenXmlConversionHelper.GetColorString(Color.White);
                }

                if (_blockTableStyle?.ContentBackgroundColor != null)
                {
                    _blockContentColor = !_blockTableStyle.ContentBackgroundColor.IsAuto
                        ? OpenXmlConversionHelper.GetColorString(_blockTableStyle.ContentBackgroundColor.Color)
                        : OpenXmlConversionHelper.GetColorString(Color.Transparent);
                }
                else
                {
                    _blockContentColor = OpenXmlConversionHelper.GetColorString(Color.White);
                }

                if (_tableStyle?.HeaderBackgroundColor != null)
                {
                    _tableHeaderColor = !_tableStyle.HeaderBackgroundColor.IsAuto
                        ? OpenXmlConversionHelper.GetColorString(_tableStyle.HeaderBackgroundColor.Color)
                        : OpenXmlConversionHelper.GetColorString(Color.Transparent);
                }
                else
                {
                    _tableHeaderColor = OpenXmlConversionHelper.GetColorString(Color.White);
                }

                if (_tableStyle?.SubHeaderBackgroundColor != null)
                {
                    _tableSubHeaderColor = !_tableStyle.SubHeaderBackgroundColor.IsAuto
                        ? OpenXmlConversionHelper.GetColorString(_tableStyle.SubHeaderBackgroundColor.Color)
                        : OpenXmlConversionHelper.GetColorString(Color.Transparent);
                }
                else
                {
                    _tableSubHeaderColor = OpenXmlConversionHelper.GetColorString(Color.White);
                }
            }

            /// <summary>
            /// Processes each top-level body table and returns true if any cell changed.
            /// </summary>
            public bool Process(WordprocessingDocument doc)
            {
                var applied = false;

                var bodyElements = doc.MainDocumentPart.Document.Body.Elements<Table>();
                foreach (var block in bodyElements)
                    applied = ProcessBlockTables(block) || applied;

                return applied;
            }

            private bool ProcessBlockTables(Table block)
            {
                bool applied = false;
                applied = ProcessTable(block, true) || applied;

                // Descendants excludes the block table itself and includes tables at every nesting
                // depth; each of them is treated as a plain table.
                var tables = block.Descendants<Table>();
                foreach (var table in tables)
                    applied = ProcessTable(table, false) || applied;

                return applied;
            }

            //  For the sake of readability and keeping it simple, the current implementation should keep
            //  track of column and row index while recursing through the tables childElements.
            private bool ProcessTable(Table table, bool isBlock)
            {
                // Each cell gets its background from its first paragraph's style, then its four
                // borders: sides on the table edge take the outer border and the rest take the
                // inner one. Example: in a 2x2 table the top-left cell gets outer top and left,
                // and inner right and bottom. Cells are counted per row, so a short row's last
                // cell still gets an outer right border.
                var applied = false;

                var tableRows = table.Elements<TableRow>();
                var lastRowIndex = tableRows.Count();
                var rowIndex = 0;
                bool firstBlock = true;
                foreach (TableRow tableRow in tableRows)
                {
                    rowIndex++;
                    int colIndex = 0;
                    var tableCells = tableRow.Elements<TableCell>();
                    var lastColIndex = tableCells.Count();
                    foreach (var cell in tableCells)
                    {
                        bool top, left, right, bottom = right = top = left = false;
                        colIndex++;
                        applied = ApplyCellBackgroundColor(applied, cell, isBlock) || applied;
                        EnsureCellBordersExists(cell);

                        var tableCellProp = cell.GetFirstChild<TableCellProperties>();
                        var tableCellBorders = tableCellProp.GetFirstChild<TableCellBorders>();

                        if (rowIndex == 1)
                        {
                            applied = ApplyCellBorderValues(tableCellBorders.TopBorder, isBlock, firstBlock) || applied;
                            top = true;
                        }
                        if (colIndex == 1)
                        {
                            applied = ApplyCellBorderValues(tableCellBorders.LeftBorder, isBlock, firstBlock) || applied;
                            left = true;
                        }

                        // Bottom determination & application
                        if (rowIndex == lastRowIndex)
                        {
                            applied = ApplyCellBorderValues(tableCellBorders.BottomBorder, isBlock, firstBlock) || applied;
                            bottom = true;
                        }

                        // Right determination & application
                        if (colIndex == lastColIndex)
                        {
                            applied = ApplyCellBorderValues(tableCellBorders.RightBorder, isBlock, firstBlock) || applied;
                            right = true;
                        }

                        // dont update border if already updated
                        if (!left) applied = ApplyCellBorderValues(tableCellBorders.LeftBorder, isBlock, !firstBlock) || applied;
                        if (!top) applied = ApplyCellBorderValues(tableCellBorders.TopBorder, isBlock, !firstBlock) || applied;
                        if (!right) applied = ApplyCellBorderValues(tableCellBorders.RightBorder, isBlock, !firstBlock) || applied;
                        if (!bottom) applied = ApplyCellBorderValues(tableCellBorders.BottomBorder, isBlock, !firstBlock) || applied;
                    }
                }
                return applied;
            }

            /// <summary>
            /// Chooses the fill from the first paragraph's style, in this order: block label or
            /// continued block label, block text, table header text, table sub-header, and
            /// otherwise the content colour for the table kind. A cell without a paragraph is left
            /// alone.
            /// </summary>
            private bool ApplyCellBackgroundColor(bool changed, TableCell cell, bool isBlock)
            {
                var firstParagraph = cell.Elements<Paragraph>().FirstOrDefault();

                if (firstParagraph == null) return false;

                if (IsOfStyle(firstParagraph, StyleNames.BlockLabel) || IsOfStyle(firstParagraph, StyleNames.BlockLabelContinued))
                {
                    changed = SetColor(cell, _blockLabelColor) || changed;
                }
                else if (IsOfStyle(firstParagraph, StyleNames.BlockText))
                {
                    changed = SetColor(cell, _blockContentColor) || changed;
                }
                else if (IsOfStyle(firstParagraph, StyleNames.TableHeaderText))
                {
                    changed = SetColor(cell, _tableHeaderColor) || changed;
                }
                else if (IsOfStyle(firstParagraph, StyleNames.TableSubHeader))
                {
                    changed = SetColor(cell, _tableSubHeaderColor) || changed;
                }
                else
                {
                    changed = SetColor(cell, GetTableContentColor(isBlock)) || changed;
                }

                return changed;
            }

            /// <summary>
            /// Returns false when nothing would change: either the fill already matches (ignoring
            /// case) with no theme fill attributes, or no fill is wanted and the cell has no
            /// shading.
            /// </summary>
            private bool SetColor(TableCell currentCell, string color)
            {
                if (color == whiteHex) color = auto;

                if (currentCell.TableCellProperties != null && currentCell.TableCellProperties.Shading != null && currentCell.TableCellProperties.Shading.Fill != null &&
                    currentCell.TableCellProperties.Shading.Fill.Value != null && currentCell.TableCellProperties.Shading.Fill.Value.Equals(color, StringComparison.InvariantCultureIgnoreCase) &&
                    currentCell.TableCellProperties.Shading.ThemeFill == null && currentCell.TableCellProperties.Shading.ThemeFillShade == null)
                    return false;

                if (color == auto && (currentCell.TableCellProperties == null || currentCell.TableCellProperties.Shading == null))
                    return false;

                if (currentCell.TableCellProperties == null)
                    currentCell.TableCellProperties = new TableCellProperties();

                if (currentCell.TableCellProperties.Shading == null)
                    currentCell.TableCellProperties.Shading = new Shading();

                currentCell.TableCellProperties.Shading.Fill = new StringValue(color);
                // The theme fill attributes are cleared so they cannot take precedence over the
                // explicit fill.
                currentCell.TableCellProperties.Shading.ThemeFill = null;
                currentCell.TableCellProperties.Shading.ThemeFillShade = null;

                return true;
            }

            /// <summary>
            /// Guarantees that the cell has properties and cell borders with all four sides. If any
            /// side is missing, all four are reset to none, auto colour and size 0, and the border
            /// pass then overwrites them.
            /// </summary>
            private TableCellBorders EnsureCellBordersExists(TableCell cell)
            {
                var tableCellProp = cell.GetFirstChild<TableCellProperties>();
                TableCellBorders tableCellBorders;

                if (tableCellProp == null)
                {
                    cell.AppendChild(new TableCellProperties());

                    tableCellProp = cell.GetFirstChild<TableCellProperties>();
                    tableCellProp.AppendChild(new TableCellBorders());

                    tableCellBorders = tableCellProp.GetFirstChild<TableCellBorders>(); // get newly added border element

                    CreateTableCellBorders(tableCellBorders);
                }
                else
                {
                    tableCellBorders = tableCellProp.GetFirstChild<TableCellBorders>();
                    if (tableCellBorders == null)
                    {
                        tableCellProp.AppendChild(new TableCellBorders());

                        tableCellBorders = tableCellProp.GetFirstChild<TableCellBorders>(); // get newly added border element

                        CreateTableCellBorders(tableCellBorders);
                    }
                    else
                    {
                        if (tableCellBorders.LeftBorder == null || tableCellBorders.TopBorder == null || tableCellBorders.RightBorder == null || tableCellBorders.BottomBorder == null)
                            CreateTableCellBorders(tableCellBorders);
                    }
                }

                return tableCellBorders;
            }

            private void CreateTableCellBorders(TableCellBorders cellBorder)
            {
                cellBorder.LeftBorder = new LeftBorder()
                {
                    Color = auto,
                    Size = 0,
                    Val = new EnumValue<BorderValues>(BorderValues.None).Value,
                };
                cellBorder.TopBorder = new TopBorder()
                {
                    Color = auto,
                    Size = 0,
                    Val = new EnumValue<BorderValues>(BorderValues.None).Value,
                };
                cellBorder.RightBorder = new RightBorder()
                {
                    Color = auto,
                    Size = 0,
                    Val = new EnumValue<BorderValues>(BorderValues.None).Value,
                };
                cellBorder.BottomBorder = new BottomBorder()
                {
                    Color = auto,
                    Size = 0,
                    Val = new EnumValue<BorderValues>(BorderValues.None).Value,
                };
            }

            /// <summary>
            /// Uses the block style for block tables and the plain style otherwise. With no style,
            /// the border is left untouched.
            /// </summary>
            private bool ApplyCellBorderValues(BorderType border, bool IsBlock, bool IsOuterBorder)
            {
                var applied = false;
                var borderSource = IsBlock ? _blockTableStyle : _tableStyle;

                if (borderSource == null) return applied;

                return SetBorderProperties(border, IsOuterBorder ? borderSource.OuterBorder : borderSource.InnerBorder) || applied;
            }

            /// <summary>
            /// An unset border becomes none, with the line width for 0 and the auto colour. The
            /// border is rewritten only when its style, colour or size differs.
            /// </summary>
            private bool SetBorderProperties(BorderType borderType, FontSet.BorderInfo borderInfo)
            {
                var borderValue = borderInfo != null && borderInfo.IsSet ?
                    OpenXmlConversionHelper.GetBorderValue(borderInfo.Style) :
                    new EnumValue<BorderValues>(BorderValues.None).Value;

                var borderWidth = borderInfo != null && borderInfo.IsSet ?
                    OpenXmlConversionHelper.GetLineWidth(borderInfo.Width) :
                    OpenXmlConversionHelper.GetLineWidth(0);

                var borderColor = borderInfo != null && borderInfo.IsSet ?
                    OpenXmlConversionHelper.GetColorString(borderInfo.Color) :
                    auto;

                if (borderType.Val.Value != borderValue || borderType.Color.Value != borderColor || borderType.Size.Value != borderWidth)
                {
                    borderType.Val = borderValue;
                    borderType.Color = borderColor;
                    borderType.Size = borderWidth;
                    return true;
                }
                else return false;
            }

            /// <summary>
            /// Returns false when the style name is absent from the document. When the paragraph
            /// has no parsed style element, the id is read from its raw XML.
            /// </summary>
            private bool IsOfStyle(Paragraph paragraph, StyleName styleName)
            {
                if (!_processingParameters.RevertedMap.ContainsKey(styleName.InvariantName))
                    return false;

                var styleId = paragraph.ParagraphProperties != null && paragraph.ParagraphProperties.ParagraphStyleId != null ? paragraph.ParagraphProperties.ParagraphStyleId.Val.Value : GetStyleIdFromXml(paragraph);

                return styleId == _processingParameters.RevertedMap[styleName.InvariantName];
            }

            /// <summary>
            /// Streams the paragraph's XML and returns the val attribute of the first pStyle inside
            /// pPr, or an empty string if there is none.
            /// </summary>
            private string GetStyleIdFromXml(Paragraph paragraph)
            {
                var openXmlReader = DocumentFormat.OpenXml.OpenXmlReader.Create(paragraph);

                bool information = false;

                while (openXmlReader.Read())

                {
                    // information is true only between the start and end of pPr, so a pStyle
                    // anywhere else is ignored.
                    if (openXmlReader.LocalName == "pPr")
                        information = openXmlReader.IsStartElement;

                    else if (openXmlReader.LocalName == "pStyle" & information)

                        if (openXmlReader.IsStartElement)
                            return openXmlReader.Attributes.Single(x => x.LocalName.Equals("val", StringComparison.InvariantCultureIgnoreCase)).Value;
                }

                return string.Empty;
            }

            private bool ProcessElement(OpenXmlElement element, Stack<TableState> tableStateStack)
            {
                var applied = false;
                bool isTable = false;

                if (element is Table)
                {
                    tableStateStack.Push(new TableState());
                    isTable = true;
                }
                else if (element is TableRow)
                {
                    var currentState = tableStateStack.Peek();
                    currentState.ColumnIndex = -1;
                    currentState.RowIndex++;
                }
                else if (element is TableCell)
                {
                    var cell = element as TableCell;
                    var currentState = tableStateStack.Peek();
                    currentState.ColumnIndex++;
                    if (currentState.ContentReached)
                        applied = SetColor(element as TableCell, currentState.IsBlockTable ? _blockContentColor : _tableContentColor) || applied;
                    else if (cell.TableCellProperties != null && cell.TableCellProperties.VerticalMerge != null && (cell.TableCellProperties.VerticalMerge.Val == null || cell.TableCellProperties.VerticalMerge.Val != MergedCellValues.Restart))
                        applied = SetColor(cell, currentState.ColumnColor[currentState.ColumnIndex]) || applied;
                    else
                        currentState.CurrentCell = cell;
                }
                else if (element is Paragraph)
                {
                    var paragraph = element as Paragraph;
                    var styleId = (string)(paragraph.ParagraphProperties != null && paragraph.ParagraphProperties.ParagraphStyleId != null ? paragraph.ParagraphProperties.ParagraphStyleId.Val : null);
                    if (tableStateStack.Count > 0)
                    {
                        var currentState = tableStateStack.Peek();
                        if (currentState.CurrentCell != null)
                        {
                            string color = null;
                            if (tableStateStack.Count == 1)
                            {
                                currentState.IsBlockTable = IsOfStyle(paragraph, StyleNames.BlockLabel) || IsOfStyle(paragraph, StyleNames.BlockLabelContinued);
                                color = currentState.IsBlockTable ? _blockLabelColor : _tableContentColor;
                                currentState.ContentReached = true;
                            }
                            else if (IsOfStyle(paragraph, StyleNames.TableHeaderText)) color = _tableHeaderColor;
                            else if (IsOfStyle(paragraph, StyleNames.TableSubHeader)) color = _tableSubHeaderColor;
                            else
                            {
                                color = _tableContentColor;
                                currentState.ContentReached = true;
                            }

                            applied = SetColor(currentState.CurrentCell, color) || applied;
                            if (currentState.ColumnColor.Count > currentState.ColumnIndex)
                                currentState.ColumnColor[currentState.ColumnIndex] = color;
                            else
                                currentState.ColumnColor.Add(color);

                            currentState.CurrentCell = null;
                        }
                    }
                }

                foreach (var element2 in element.ChildElements)
                {
                    applied = ProcessElement(element2, tableStateStack) || applied;
                }

                if (isTable) tableStateStack.Pop();
                return applied;
            }

            private class TableState
            {
                public TableState()
                {
                    RowIndex = -1;
                    ColumnColor = new List<string>();
                }

                public bool IsBlockTable { get; set; }

                public bool ContentReached { get; set; }

                public int ColumnIndex { get; set; }

                public int RowIndex { get; set; }

                public TableCell CurrentCell { get; set; }

                public List<string> ColumnColor { get; private set; }
            }
        }

        /// <summary>
        /// The two font set table styles handed to StyleProcessor; either may be null.
        /// </summary>
        private class TableStyles
        {
            public FontSet.TableStyle TableStyle { get; set; }

            public FontSet.TableStyle BlockTableStyle { get; set; }
        }

        /// <summary>
        /// Hooks that ProcessingElement calls before and after an element's children.
        /// </summary>
        private interface IProcessor
        {
            void StartProcessing(OpenXmlElement element, ProcessingState state);

            void EndProcessing(OpenXmlElement element, ProcessingState state);

            bool IgnoreWhenFieldIsActive { get; }
        }

        /// <summary>
        /// Casts the element to its concrete type; the _processorMap keys make the cast match. By
        /// default a processor is skipped inside field codes.
        /// </summary>
        private abstract class Processor<T> : IProcessor where T : OpenXmlElement
        {
            public void StartProcessing(OpenXmlElement element, ProcessingState state)
            {
                StartProcessing((T)element, state);
            }

            public void EndProcessing(OpenXmlElement element, ProcessingState state)
            {
                EndProcessing((T)element, state);
            }

            public virtual void StartProcessing(T element, ProcessingState state)
            {
            }

            public virtual void EndProcessing(T element, ProcessingState state)
            {
            }

            public virtual bool IgnoreWhenFieldIsActive { get { return true; } }
        }

        /// <summary>
        /// A nested table saves the outer table's state on a stack, so the outer table is resumed
        /// when the inner one ends.
        /// </summary>
        private class TableProcessor : Processor<Table>
        {
            public override void StartProcessing(Table element, ProcessingState state)
            {
                base.StartProcessing(element, state);
                if (state.CurrentTableState != null) state.TableStateStack.Push(state.CurrentTableState);
                state.CurrentTableState = new TableState { Table = element };
                state.RowIndex = 0;
                state.CandidateTableTypeSet = null;
                state.FirstHeaderParagraph = null;
            }

            public override void EndProcessing(Table element, ProcessingState state)
            {
                base.EndProcessing(element, state);
                // A table that ended with one row holding one cell is marked single-cell, which
                // makes it a candidate for MakeBlockTable.
                if (state.RowIndex == 1 && state.ColumnIndex == 1) state.CurrentTableState.SingleCell = true;

                // A top-level table that follows the current block table, other than that table
                // itself, is queued to move into it together with its measured width.
                if (state.TableStateStack.Count == 0 && state.LastBlockTableState!=null && state.LastBlockTableState!=state.CurrentTableState)
                    state.AddInBetweenElement(new ElementToMove(element, state.CurrentTableState.MaxWidthInTwips));

                if (state.TableStateStack.Count > 0) state.CurrentTableState = state.TableStateStack.Pop(); else state.CurrentTableState = null;
            }
        }

        /// <summary>
        /// Only dxa table widths raise the table's measured width; percent and auto widths are
        /// ignored.
        /// </summary>
        private class TableWidthProcessor : Processor<TableWidth>
        {
            public override void StartProcessing(TableWidth element, ProcessingState state)
            {
            }

            public override void EndProcessing(TableWidth element, ProcessingState state)
            {
                var width = 0ul;
                if (element.Type != null && element.Type.Value == TableWidthUnitValues.Dxa && element.Width != null && ulong.TryParse(element.Width.Value, out width))
                    state.CurrentTableState.MaxWidthInTwips = Math.Max(state.CurrentTableState.MaxWidthInTwips, width);
                state.CurrentTableState.CurrentWidthInTwips = 0;
            }
        }

        /// <summary>
        /// Cell widths in a row are summed into CurrentWidthInTwips, and the widest row is kept in
        /// MaxWidthInTwips. RowIndex counts finished rows.
        /// </summary>
        private class TableRowProcessor : Processor<TableRow>
        {
            public override void StartProcessing(TableRow element, ProcessingState state)
            {
                state.CurrentTableState.CurrentWidthInTwips = 0;
                state.ColumnIndex = 0;
            }

            public override void EndProcessing(TableRow element, ProcessingState state)
            {
                state.CurrentTableState.MaxWidthInTwips = Math.Max(state.CurrentTableState.MaxWidthInTwips, state.CurrentTableState.CurrentWidthInTwips);
                state.CurrentTableState.CurrentWidthInTwips = 0;
                state.RowIndex++;
            }
        }

        private class TableCellProcessor : Processor<TableCell>
        {
            public override void StartProcessing(TableCell element, ProcessingState state)
            {
                base.StartProcessing(element, state);
                // The last cell seen becomes the table's LastCell, where MoveInBetweenElements
                // appends content.
                state.CurrentTableState.LastCell = element;
            }

            public override void EndProcessing(TableCell element, ProcessingState state)
            {
                base.EndProcessing(element, state);
                // ColumnIndex rises after the cell, so width handlers inside a cell see its
                // zero-based index.
                state.ColumnIndex++;
            }
        }

        /// <summary>
        /// Adds a dxa cell width to the row sum and records the first and second cells' widths as
        /// the label and content widths. Example: cells of 1800 and 7560 give a row sum of 9360.
        /// </summary>
        private class TableCellWidthProcessor : Processor<TableCellWidth>
        {
            public override void StartProcessing(TableCellWidth element, ProcessingState state)
            {
            }

            public override void EndProcessing(TableCellWidth element, ProcessingState state)
            {
                var width = 0ul;
                if (element.Type != null && element.Type.Value == TableWidthUnitValues.Dxa && element.Width != null && ulong.TryParse(element.Width.Value, out width))
                {
                    state.CurrentTableState.CurrentWidthInTwips += width;
                    if (state.ColumnIndex == 0) state.CurrentFirstCellWidthInTwips = width;
                    else if (state.ColumnIndex == 1) state.CurrentTableState.BlockCellWidthInTwips = width;
                }
            }
        }

        /// <summary>
        /// Grid columns are summed like a row, so the grid also counts toward the table's widest
        /// measured width.
        /// </summary>
        private class TableGridProcessor : Processor<TableGrid>
        {
            public override void StartProcessing(TableGrid element, ProcessingState state)
            {
                state.CurrentTableState.CurrentWidthInTwips = 0;
                state.ColumnIndex = 0;
            }

            public override void EndProcessing(TableGrid element, ProcessingState state)
            {
                state.CurrentTableState.MaxWidthInTwips = Math.Max(state.CurrentTableState.MaxWidthInTwips, state.CurrentTableState.CurrentWidthInTwips);
                state.CurrentTableState.CurrentWidthInTwips = 0;
            }
        }

        /// <summary>
        /// Grid columns have no cell to advance ColumnIndex, so they advance it themselves. Their
        /// widths are read without a unit check.
        /// </summary>
        private class GridColumnProcessor : Processor<GridColumn>
        {
            public override void StartProcessing(GridColumn element, ProcessingState state)
            {
                var width = 0ul;
                if (element.Width != null && ulong.TryParse(element.Width.Value, out width))
                {
                    state.CurrentTableState.CurrentWidthInTwips += width;
                    if (state.ColumnIndex == 0) state.CurrentFirstCellWidthInTwips = width;
                    else if (state.ColumnIndex == 1) state.CurrentTableState.BlockCellWidthInTwips = width;
                }
                state.ColumnIndex++;
            }
        }

        /// <summary>
        /// This runs after the paragraph's children, so any break or bookmark inside it has already
        /// been seen.
        /// </summary>
        private class ParagraphProcessor : Processor<Paragraph>
        {
            public override void EndProcessing(Paragraph element, ProcessingState state)
            {
                base.EndProcessing(element, state);
                var styleId = element.ParagraphProperties != null && element.ParagraphProperties.ParagraphStyleId != null && element.ParagraphProperties.ParagraphStyleId.Val.HasValue ?
                         element.ParagraphProperties.ParagraphStyleId.Val.ToString() : null;

                // A paragraph in a style marked for renaming is switched to the target id, and the
                // old id is added to StylesToRemove.
                if (styleId != null && state.Parameters.StyleToConvertIdMap.ContainsKey(styleId))
                {
                    state.ConversionResult.StylesToRemove.Add(styleId);
                    styleId = state.Parameters.StyleToConvertIdMap[styleId];
                    element.ParagraphProperties.ParagraphStyleId.Val = styleId;
                }

                // Every block label paragraph counts toward the batch mode limit, wherever it
                // sits.
                if (state.Parameters.BlockLabelIdSet.Contains(styleId))
                {
                    state.ItemCount++;
                }

                // A block label directly in a top-level table makes that table the current block
                // table. Any move still open is dropped, so content between two block tables stays
                // where it is. Only content that is followed by a block line or by the document
                // end gets moved.
                if (state.TableStateStack.Count == 0 && state.CurrentTableState != null && state.Parameters.BlockLabelIdSet.Contains(styleId))
                {
                    if (state.CurrentInBetweenMove != null)
                    {
                        state.RevertInBetweenElements();
                    }

                    state.CurrentTableState.IsBlockTable = true;
                    // The first block table's first-cell width becomes the label width used by
                    // every MakeBlockTable split.
                    if (state.Parameters.BlockLabelCellWidthInTwips == 0) state.Parameters.BlockLabelCellWidthInTwips = state.CurrentFirstCellWidthInTwips;
                    state.LastBlockTableState = state.CurrentTableState;
                } else if (styleId == state.Parameters.BlockLineStyleId && state.CurrentTableState == null)
                {
                    // A block line outside tables closes the block. The queued move is kept, and
                    // nothing more is queued until the next block table.
                    state.CloseBlock();
                } else if (state.CurrentTableState == null && state.LastBlockTableState != null)
                {
                    // Any other paragraph outside tables that follows a block table is queued,
                    // with a width of 0.
                    state.AddInBetweenElement(new ElementToMove(element, 0));
                }

                if (state.Parameters.ContinuedLabelIdSet.Contains(styleId))
                    state.ContinuedParagraphList.Add(element);

                ProcessTableTypeAspects(element, state);

                // The most recently recorded break is judged by the style of this paragraph, which
                // is normally the paragraph that holds it.
                state.LastPageBreakState.NextParagraphStyle = styleId;
                ProcessLastPageBreak(state);
            }

            /// <summary>
            /// Removes the pending break when the judged style is a title style, matched by
            /// invariant name or by one of several fixed ids. The pending break is cleared either
            /// way.
            /// </summary>
            private void ProcessLastPageBreak(ProcessingState state)
            {
                if (state.LastPageBreakState != null && state.LastPageBreakState.CurrentPageBreak != null)
                {
                    var styleId = state.LastPageBreakState.NextParagraphStyle;
                    if (styleId != null && (styleId == StyleNames.PublicationTitle.InvariantName || styleId == StyleNames.PartTitle.InvariantName || styleId == StyleNames.ChapterTitle.InvariantName
                        || styleId == StyleNames.SectionTitle.InvariantName || styleId == StyleNames.MapTitle.InvariantName || styleId == "PublicationTitle" || styleId == "Heading1" ||
                        styleId == "Heading2" || styleId == "Heading3" || styleId == "Heading4"))
                    {
                        state.LastPageBreakState.CurrentPageBreak.Remove();
                    }
                    state.LastPageBreakState.CurrentPageBreak = null;
                }
            }

            /// <summary>
            /// Looks up a table's type from the text of its first two cells, lowercased and joined
            /// by a tab: "Step" and "Action" give "step\taction". Any row can match, because each
            /// first cell resets FirstHeaderParagraph. A match records the table for tagging and
            /// both paragraphs as header paragraphs.
            /// </summary>
            private void ProcessTableTypeAspects(Paragraph element, ProcessingState state)
            {
                if (state.CurrentTableState == null) return;

                // This won't be even close to being right if there are header rows but we'll deal with that after it fails.
                if (state.ColumnIndex == 0)
                    state.FirstHeaderParagraph = element;
                else if (state.ColumnIndex == 1 && state.FirstHeaderParagraph != null)
                {
                    var firstHeader = state.FirstHeaderParagraph.InnerText.ToLower() + '\t' + element.InnerText.ToLower();
                    if (state.Parameters.TableTypeMap.ContainsKey(firstHeader))
                    {
                        state.CurrentTableState.TableType = state.Parameters.TableTypeMap[firstHeader];
                        state.CurrentTableState.TagParagraph = state.FirstHeaderParagraph;
                        state.TypedTableList.Add(state.CurrentTableState);

                        state.TableHeaderParagraphs.Add(state.FirstHeaderParagraph);
                        state.TableHeaderParagraphs.Add(element);
                    }
                }
            }
        }

        /// <summary>
        /// Drawing extents are in EMUs, and dividing by 635 gives twips (914400 per inch over 1440
        /// per inch). Example: 5943600 EMUs give 9360 twips, which widens the open move.
        /// </summary>
        private class ExtentsProcessor : Processor<Extents>
        {
            public override void StartProcessing(Extents element, ProcessingState state)
            {
                base.StartProcessing(element, state);
                if (state.CurrentInBetweenMove != null && element.Cx != null)
                {
                    state.CurrentInBetweenMove.AddElementWidth(System.Convert.ToUInt64((long)(element.Cx) / 635));
                }
            }
        }

        /// <summary>
        /// Tracks the highest numeric bookmark id so that TagTables can number new bookmarks above
        /// it. Non-numeric ids are ignored.
        /// </summary>
        private class BookmarkStartProcessor : Processor<BookmarkStart>
        {
            public override void StartProcessing(BookmarkStart element, ProcessingState state)
            {
                base.StartProcessing(element, state);
                var id = 0;
                if (element.Id == null || element.Id.Value == null) return;
                if (Int32.TryParse(element.Id.Value, out id))
                {
                    state.MaxBookMarkId = Math.Max(state.MaxBookMarkId, id);
                }
            }
        }

        /// <summary>
        /// Begin and end field characters switch FieldCodeActive on and off. This processor runs
        /// inside fields, so it can see the end character.
        /// </summary>
        private class FieldCharProcessor : Processor<FieldChar>
        {
            public override void StartProcessing(FieldChar element, ProcessingState state)
            {
                base.StartProcessing(element, state);
                if (element.FieldCharType != null)
                    if (element.FieldCharType.Value == FieldCharValues.Begin)
                        state.FieldCodeActive = true;
                    else if (element.FieldCharType.Value == FieldCharValues.End)
                        state.FieldCodeActive = false;
            }

            public override bool IgnoreWhenFieldIsActive { get { return false; } }
        }

        /// <summary>
        /// Records every break, of any type, as the pending break for the next paragraph end to
        /// judge.
        /// </summary>
        private class BreakProcessor : Processor<Break>
        {
            public override void StartProcessing(Break element, ProcessingState state)
            {
                base.StartProcessing(element, state);
                state.LastPageBreakState.CurrentPageBreak = element;
            }
        }

        private class PageBreakState
        {
            public Break CurrentPageBreak { get; set; }
            public string NextParagraphStyle { get; set; }
        }

        /// <summary>
        /// Mutable state shared by every processor during one Convert walk and by the later steps
        /// that use its lists.
        /// </summary>
        private class ProcessingState
        {
            public ProcessingState()
            {
                TableStateStack = new Stack<TableState>();
                InBetweenMoves = new List<InBetweenTableMove>();
                Parameters = new ProcessingParameters();
                ConversionResult = new ConversionResult();
                TableHeaderParagraphs = new List<Paragraph>();
                TableCellParagraphs = new List<Paragraph>();
                TypedTableList = new List<TableState>();
                ContinuedParagraphList = new List<Paragraph>();
                LastPageBreakState = new PageBreakState();
            }

            public ProcessingParameters Parameters { get; private set; }

            public Dictionary<string, string> StyleConversionMap { get; set; }

            public ConversionResult ConversionResult { get; private set; }

            public TableState CurrentTableState { get; set; }

            public int ColumnIndex { get; set; }

            public int RowIndex { get; set; }

            public ulong CurrentFirstCellWidthInTwips { get; set; }

            public Stack<TableState> TableStateStack { get; private set; }

            public TableState LastBlockTableState { get; set; }

            public Dictionary<string, HashSet<TableType>>[] TableTypeMapList { get; set; }

            public HashSet<TableType> CandidateTableTypeSet { get; set; }

            public Paragraph FirstHeaderParagraph { get; set; }

            public List<Paragraph> TableHeaderParagraphs { get; private set; }

            public List<Paragraph> TableCellParagraphs { get; private set; }

            public List<TableState> TypedTableList { get; private set; }

            public List<InBetweenTableMove> InBetweenMoves { get; private set; }

            public InBetweenTableMove CurrentInBetweenMove { get; private set; }

            public PageBreakState LastPageBreakState { get; set; }

            /// <summary>
            /// Opens a new move targeting the current block table when none is open. The move's
            /// width is the largest element width added to it.
            /// </summary>
            public void AddInBetweenElement(ElementToMove element)
            {
                if (CurrentInBetweenMove == null)
                    InBetweenMoves.Add(CurrentInBetweenMove = new InBetweenTableMove { TargetTableState = LastBlockTableState });

                CurrentInBetweenMove.ElementsToMove.Add(element);
                CurrentInBetweenMove.AddElementWidth(element.MaxWidth);
            }

            /// <summary>
            /// The open move is always the last list entry, so removing the last entry discards it.
            /// </summary>
            public void RevertInBetweenElements()
            {
                if (CurrentInBetweenMove != null)
                {
                    InBetweenMoves.RemoveAt(InBetweenMoves.Count - 1);
                    CurrentInBetweenMove = null;
                }
            }

            public bool FieldCodeActive { get; set; }

            /// <summary>
            /// Ends the current block. The open move stays queued, but later content has no target
            /// until a new block table appears.
            /// </summary>
            public void CloseBlock()
            {
                CurrentInBetweenMove = null;
                LastBlockTableState = null;
            }

            public int MaxBookMarkId { get; set; }

            public List<Paragraph> ContinuedParagraphList { get; private set; }

            public bool ApplyFontSet { get; set; }
            /// <summary>
            /// Count of block label paragraphs seen, compared with MaxBlockCount in batch mode.
            /// </summary>
            public int ItemCount { get; set; }
        }

        /// <summary>
        /// A queued element and its width in twips; queued paragraphs carry 0.
        /// </summary>
        private class ElementToMove
        {
            public ElementToMove(OpenXmlElement element, ulong maxWidth)
            {
                Element = element;
                MaxWidth = maxWidth;
            }

            public OpenXmlElement Element { get; private set; }

            public ulong MaxWidth { get; private set; }
        }

        /// <summary>
        /// Style maps and id sets built by InitializeStyleMaps, plus the label width taken from the
        /// first block table.
        /// </summary>
        private class ProcessingParameters
        {
            public ProcessingParameters()
            {
                HeaderStyleIdSet = new HashSet<string>();
            }

            public Dictionary<string, Style> StyleIndex { get; set; }

            public Dictionary<string, string> StyleMap { get; set; }

            public Dictionary<string, string> RevertedMap { get; set; }

            public Dictionary<string, string> StyleToConvertIdMap { get; set; }

            public StyleDefinitionsPart StyleDefinitionsPart { get; set; }

            public HashSet<string> ContinuedTableIdSet { get; set; }

            public HashSet<string> BlockLabelIdSet { get; set; }

            public HashSet<string> ContinuedLabelIdSet { get; set; }

            public HashSet<string> BlockLineIdSet { get; set; }

            /// <summary>
            /// Label column width in twips; it stays 0 until the first block table is found.
            /// </summary>
            public ulong BlockLabelCellWidthInTwips { get; set; }

            public Dictionary<string, TableType> TableTypeMap { get; set; }

            public string BlockLineStyleId { get; set; }

            public string MapStyleId { get; set; }

            public HashSet<string> HeaderStyleIdSet { get; set; }
        }

        /// <summary>
        /// Measurements and links gathered for one table during the walk.
        /// </summary>
        private class TableState
        {
            public Table Table { get; set; }

            public bool IsBlockTable { get; set; }

            public TableType TableType { get; set; }

            public ulong MaxWidthInTwips { get; set; }

            public ulong CurrentWidthInTwips { get; set; }

            /// <summary>
            /// Width of the second (content) column, which moved content is compared against.
            /// </summary>
            public ulong BlockCellWidthInTwips { get; set; }

            public TableCell LastCell { get; set; }

            public Paragraph TagParagraph { get; set; }

            /// <summary>
            /// Set for a one-row, one-cell table, which MakeBlockTable splits before content is
            /// moved into it.
            /// </summary>
            public bool SingleCell { get; set; }
        }

        /// <summary>
        /// Content queued to move into one block table.
        /// </summary>
        private class InBetweenTableMove
        {
            public ulong MaxElementWidth;

            public InBetweenTableMove()
            {
                ElementsToMove = new List<ElementToMove>();
            }

            public TableState TargetTableState { get; set; }

            public List<ElementToMove> ElementsToMove { get; private set; }

            public void AddElementWidth(ulong twips)
            {
                MaxElementWidth = Math.Max(MaxElementWidth, twips);
            }
        }

        /// <summary>
        /// StylesToRemove lists the style ids replaced during the walk. Error holds a refusal
        /// message or a validation error count.
        /// </summary>
        public class ConversionResult
        {
            public ConversionResult()
            {
                StylesToRemove = new HashSet<string>();
            }

            public HashSet<string> StylesToRemove { get; private set; }
            public string Error { get; set; }
            public string[] ValidationErrors { get; set; }
        }

        /// <summary>
        /// Supplies the bookmark name for a typed table.
        /// </summary>
        public interface ITagProvider
        {
            string CreateNewTag(TableType tableType);
        }

        #region StyleProviders

        /// <summary>
        /// Numbering with nine decimal levels, where each level shows the numbers of all its parent
        /// levels.
        /// </summary>
        class TitleNumberingStyleProvider : OpenXmlStyleController.INumberingProvider
        {
            public string StyleName { get { return "FSProStyle7"; } }

            public int LevelCount { get { return 9; } }

            public NumberFormatValues GetNumberFormat(int level)
            {
                return NumberFormatValues.Decimal;
            }

            public string GetLinkedStyleName(int level)
            {
                return null;
            }

            /// <summary>
            /// Example: level 2 gives "%1.%2.%3.".
            /// </summary>
            public string GetLevelText(int level)
            {
                var text = new StringBuilder();
                for (var i = 0; i <= level; i++)
                    text.Append('%').Append(i + 1).Append('.');

                return text.ToString();
            }

            /// <summary>
            /// Levels 0 to 2 share 1224. Level 3 gives 360 + 1296 + 504 = 2160, and each further
            /// level adds 936.
            /// </summary>
            public int GetLeft(int level)
            {
                return 360 + (Math.Max(2, level) * 432) + (Math.Max(0, level - 2) * 504);
            }

            /// <summary>
            /// The hanging indent equals the left indent, so the first line starts at zero indent.
            /// </summary>
            public int? GetHanging(int level)
            {
                return GetLeft(level);
            }

            public int? GetFirstLine(int level)
            {
                return null;
            }

            public int? GetTabStop(int level)
            {
                return null;
            }

            public string GetFontFamily(int level)
            {
                return null;
            }

            public int? GetFontSize(int level)
            {
                return null;
            }
        }

        /// <summary>
        /// Nine decimal levels. Level 0 is linked to the block line style, shows no number and has
        /// no hanging indent; levels 1 to 3 link to numbered list styles.
        /// </summary>
        class NumberedListStyleProvider : OpenXmlStyleController.INumberingProvider
        {
            private static string[] _levelTextList = new[] { "", "%2.", "%3)", "%4.", "(%5)", "(%6)", "%7.", "%8.", "%9." };
            private static int[] _leftValues = new[] { 1720, 346, 692, 960, 1800, 2160, 2520, 2880, 3240 };
            private static int[] _hangingValues = new[] { 0, 346, 346, 173, 360, 360, 360, 360, 360 };

            public string StyleName { get { return "Numbered List List"; } }

            public int LevelCount { get { return 9; } }

            public NumberFormatValues GetNumberFormat(int level)
            {
                return NumberFormatValues.Decimal;
            }

            public string GetLinkedStyleName(int level)
            {
                return level == 0 ? StyleNames.BlockLine.InvariantName : level < 4 ? string.Format("Numbered List {0}", level) : null;
            }

            public string GetLevelText(int level)
            {
                // Each level shows only its own counter, and level 0 shows nothing: level 1 gives
                // "%2." and level 4 gives "(%5)".
                return _levelTextList[level];
            }

            public int GetLeft(int level)
            {
                return _leftValues[level];
            }

            public int? GetHanging(int level)
            {
                return level == 0 ? (int?)null : _hangingValues[level];
            }

            public int? GetFirstLine(int level)
            {
                return level == 0 ? 0 : (int?)null;
            }

            public int? GetTabStop(int level)
            {
                return level == 0 ? (int?)null : _leftValues[level];
            }

            public string GetFontFamily(int level)
            {
                return null;
            }

            public int? GetFontSize(int level)
            {
                return null;
            }
        }

        /// <summary>
        /// Bullet levels drawn in symbol fonts. The first three levels link to bullet text styles,
        /// have tab stops at their left indent and use a size of 24.
        /// </summary>
        class BulletListStyleProvider : OpenXmlStyleController.INumberingProvider
        {
            private static string[] _levelTextList = new[] { "·", "-", "§", "\uF0A8", "\uF0A8", "\uF0A8", "\uF0A8", "\uF0A8", "\uF0A8", "\uF0A8" };
            private static string[] _levelFontFamily = new[] { "Symbol", "Symbol", "Wingdings", "Symbol", "Symbol", "Wingdings", "Wingdings", "Symbol", "Symbol", };
            private static int[] _leftValues = new[] { 173, 346, 519, 1440, 1800, 2160, 2520, 2880, 3240 };
            private static int[] _hangingValues = new[] { 173, 173, 173, 360, 360, 360, 360, 360, 360 };

            public string StyleName { get { return "Bullet Text List"; } }

            public int LevelCount { get { return 9; } }

            public NumberFormatValues GetNumberFormat(int level)
            {
                return NumberFormatValues.Bullet;
            }

            public string GetLinkedStyleName(int level)
            {
                return level < 3 ? string.Format("Bullet Text {0}", level + 1) : null;
            }

            public string GetLevelText(int level)
            {
                return _levelTextList[level];
            }

            public int GetLeft(int level)
            {
                return _leftValues[level];
            }

            public int? GetHanging(int level)
            {
                return _hangingValues[level];
            }

            public int? GetFirstLine(int level)
            {
                return null;
            }

            public int? GetTabStop(int level)
            {
                return level >= 3 ? (int?)null : _leftValues[level];
            }

            public string GetFontFamily(int level)
            {
                return _levelFontFamily[level];
            }

            public int? GetFontSize(int level)
            {
                return level >= 3 ? (int?)null : 24;
            }
        }

        #endregion
    }
}
