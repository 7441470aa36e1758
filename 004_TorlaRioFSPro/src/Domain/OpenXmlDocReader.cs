/*
 * Builds an FSProDocument tree from the body of a Word package by reading each paragraph's style
 * name. Scan resets the per-run state and calls ProcessDocument, which walks the body's top-level
 * elements. It keeps a stack of open parents and uses the Levels ranking to nest publications,
 * parts, chapters, sections and maps. Elements that follow a map heading are collected until the
 * next top-level heading and handed to ProcessMap, which turns block-label tables into blocks and
 * descends into nested tables through ProcessBlock, ProcessContinuedBlock and ProcessTable. Styles
 * found in the wrong place are kept as misplaced elements with errors, and each recorded element
 * is paired with its source paragraph in _elementParagraphs.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using TorlaRio.FSPro.Store;
using TorlaRio.FSPro.Validations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Text = DocumentFormat.OpenXml.Wordprocessing.Text;
using TorlaRio.Core.I18n;
using Picture = DocumentFormat.OpenXml.Drawing.Pictures.Picture;

namespace TorlaRio.FSPro.Domain
{
    using Messages = TorlaRio.FSPro.Validations.Messages;

    public class OpenXmlDocReader
    {
        /// <summary>
        /// Invariant names of the styles that open a new structural level; ProcessDocument looks
        /// paragraph styles up in this set to decide when the current map ends and a new heading
        /// element starts.
        /// </summary>
        protected static HashSet<string> TopLevelHeadings = new HashSet<string>(StyleNames.TopLevelHeadings.Select(s => s.InvariantName));
        /// <summary>
        /// Links each Word table that has been turned into a document table to that table, so
        /// ProcessContinuedBlock can find the document table under which continuation content must
        /// be placed. Dictionary.Add throws if the same Word table is added twice.
        /// </summary>
        protected Dictionary<Table, FSProDocument.Table> tableMap;
        /// <summary>
        /// Pairs each recorded element with the paragraph it came from; structural elements are
        /// stored with CheckTag true and misplaced ones with CheckTag false.
        /// </summary>
        protected List<ElementParagraph> _elementParagraphs;
        /// <summary>
        /// Maps paragraph style ids to style names; Scan rebuilds it before any style lookup, so
        /// GetParagraphStyle must not run before Scan.
        /// </summary>
        protected Dictionary<string, string> _styleNameMap;
        /// <summary>
        /// Decides which paragraphs are rejected or field paragraphs; Scan always installs
        /// DummyInteropMapper, so on that path nothing is rejected and no field text is read.
        /// </summary>
        protected IInteropMapper _paragraphMapper;
        protected IBlockContentParser _blockParser;
        /// <summary>
        /// When true, any top-level heading opens a collected region the way a map does, and
        /// sections added by AddToParent get ConsiderAsMap set.
        /// </summary>
        protected bool LimitedValidation { get; set; }
        /// <summary>
        /// Groups block image entries by the embed id of the picture in each block's first cell;
        /// several blocks that share one id end up in the same list.
        /// </summary>
        protected Dictionary<string, List<IExtraInfoItem>> BlockImageMap { get; private set; }

        public OpenXmlDocReader()
        {
            // Created once per instance; Scan does not clear it, so entries from earlier scans
            // stay in it.
            this.BlockImageMap = new Dictionary<string, List<IExtraInfoItem>>();
        }

        public void Scan(MainDocumentPart documentPart, FSProDocument doc)
        {
            // The body is read as given; revisions are not accepted on this path.
            var docBody = documentPart.Document.Body;
            _elementParagraphs = new List<ElementParagraph>();
            tableMap = new Dictionary<Table, FSProDocument.Table>();
            var parents = new Stack<DocParentElement>();
            // Assigns a static delegate on StyleNames that returns an empty array, so this setting
            // is shared by everything that reads StyleNames, not only this reader.
            StyleNames.CurrentFontsetsCustomStyles = GetCurrentCustomStyles;

            // Built before any paragraph is read, because every GetParagraphStyle call indexes
            // this map.
            _styleNameMap = PureOpenXmlHelper.CreateStyleMap(documentPart.StyleDefinitionsPart);

            // The document itself is the bottom of the stack; the popping loop in ProcessDocument
            // stops at it, so the root is never removed.
            parents.Push(doc);

            // Set before ProcessDocument because both the paragraph and the table branches call
            // the mapper on every element.
            this._paragraphMapper = new DummyInteropMapper();

            // parseBlockContent is false here, so block images are not collected and the block
            // parser is not called during Scan.
            ProcessDocument(docBody, parents, false);
        }

        /// <summary>
        /// Supplied to StyleNames by Scan; it always reports no custom styles.
        /// </summary>
        private StyleName[] GetCurrentCustomStyles()
        {
            return new StyleName[0];
        }

        /// <summary>
        /// Checks the styles inside a table, then turns each table nested directly in its cells
        /// into a document table one level deeper and recurses. A sub-table equal to ignoreSubTable
        /// is skipped. ProcessContinuedBlock uses this to keep content that was already joined to
        /// the previous block out of the continued block.
        /// </summary>
        protected void ProcessTable(Table table, DocParentElement parent, int tableLevel, Table ignoreSubTable = null)
        {
            // Runs before the sub-tables are handled, so only paragraphs that sit directly in this
            // table's cells are validated at this level; deeper paragraphs are handled by the
            // recursive calls.
            AddBlockOrTableErrors(parent, table, tableLevel);

            List<Table> tables = GetSubTables(table);
            foreach (Table subTable in tables)
            {
                if (subTable == ignoreSubTable)
                    continue;

                FSProDocument.Table docTable = CreateTable(tableLevel);
                // The Block overload is tried first; each AddTo returns false for a null parent,
                // so the Table overload only runs when the parent is not a block.
                bool processed = AddTo(parent as FSProDocument.Block, docTable) || AddTo(parent as FSProDocument.Table, docTable);

                // Registered before the recursion so that a later continued block can find this
                // table as an ending content table.
                tableMap.Add(subTable, docTable);
                _elementParagraphs.Add(new ElementParagraph()
                {
                    Element = docTable,
                    Paragraph = GetFirstParagraphInTable(subTable),
                    CheckTag = true,
                });
                // Example: a block's label table is processed at level 1, a table inside it
                // becomes a document table at level 1 and is recursed at level 2, and a table
                // inside that one becomes level 2.
                ProcessTable(subTable, docTable, tableLevel + 1);
            }
        }
        /// <summary>
        /// Builds a validation context for each styled paragraph directly in the table's cells,
        /// with 1-based row and column numbers, and reports it through AddMisplacedStyleElement.
        /// </summary>
        protected void AddBlockOrTableErrors(DocParentElement parent, Table table, int tableLevel)
        {
            int rowNo = 0;
            int cellNo = 0;

            // Stays true only while every paragraph seen so far uses the table header style. The
            // first paragraph with any other style, including none, clears it for the rest of the
            // table, across all later rows.
            bool inHeader = true;
            foreach (TableRow row in table.Elements<TableRow>())
            {
                rowNo++;
                // Column numbers restart on each row, so the first cell of every row is column 1.
                cellNo = 0;
                foreach (TableCell cell in row.Elements<TableCell>())
                {
                    cellNo++;
                    foreach (Paragraph paragraph in cell.Elements<Paragraph>())
                    {
                        string styleName = GetParagraphStyle(paragraph);
                        if (styleName != StyleNames.TableHeaderText.InvariantName)
                            inHeader = false;

                        // Unstyled paragraphs still clear inHeader above, but they are not
                        // validated.
                        if (!string.IsNullOrEmpty(styleName))
                        {
                            var c = new Context()
                            {
                                InBlock = true,
                                StyleName = styleName,

                                TableLevel = tableLevel,
                                TableRow = rowNo,
                                TableColumn = cellNo,
                                InTableHeader = inHeader
                            };

                            // A fresh element is built only to carry the error; it is kept only if
                            // the style turns out to be misplaced.
                            AddMisplacedStyleElement(parent, CreateElement(paragraph, styleName), styleName, c, paragraph);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Takes only direct children: first row, its first cell, that cell's first paragraph.
        /// Returns null if the table has no rows, the first row has no cells, or that cell has no
        /// direct paragraph. A table placed ahead of the paragraph in that cell is passed over.
        /// </summary>
        protected Paragraph GetFirstParagraphInTable(Table table)
        {
            var row = table.Elements<TableRow>();
            if (row.Any())
            {
                var cell = row.First().Elements<TableCell>();
                if (cell.Any())
                {
                    var paragraph = cell.First().Elements<Paragraph>();
                    if (paragraph.Any())
                    {
                        return paragraph.First();
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Picks the element type from the style: the six structural styles map to their own types
        /// and every other style becomes an item. The element is named after its type, and items
        /// also get the style appended; for example an item with style X is named "Item X", or
        /// "UnknownItem X" for a style that is not built in.
        /// </summary>
        protected DocParentElement CreateElement(Paragraph para, string styleName)
        {
            DocParentElement el = null;

            if (styleName == StyleNames.PublicationTitle.InvariantName)
            {
                el = new FSProDocument.Publication();

            }
            else if (styleName == StyleNames.PartTitle.InvariantName)
            {
                el = new FSProDocument.Part();
            }
            else if (styleName == StyleNames.ChapterTitle.InvariantName)
            {
                el = new FSProDocument.Chapter();
            }
            else if (styleName == StyleNames.SectionTitle.InvariantName)
            {
                el = new FSProDocument.Section();
            }
            else if (styleName == StyleNames.MapTitle.InvariantName)
            {
                el = new FSProDocument.Map();
            }
            else if (styleName == StyleNames.BlockLabel.InvariantName)
            {
                el = new FSProDocument.Block();
            }
            else
            {
                el = CreateItem(styleName);
            }

            // This overwrites the Name that CreateItem gave the item.
            el.Name = el.GetType().Name + (el is FSProDocument.Item ? " " + styleName : string.Empty);

            string paraText = GetParagraphText(para);
            // Content is only set for paragraphs with text, so a heading with no text keeps empty
            // content, and ProcessDocument then skips it.
            if (!string.IsNullOrEmpty(paraText))
            {
                el.SetContent(paraText);
            }

            return el;
        }

        /// <summary>
        /// Level starts at 1 for a table directly inside a block and increases by one per nesting
        /// step in ProcessTable.
        /// </summary>
        protected FSProDocument.Table CreateTable(int tableLevel = 1)
        {
            var el = new FSProDocument.Table { Level = tableLevel };
            el.Name = el.GetType().Name;
            return el;
        }

        protected FSProDocument.Item CreateItem(string style)
        {

            // Built-in styles give a plain item, any other style gives an UnknownItem.
            FSProDocument.Item el = StyleNames.IsBuiltin(style) ? new FSProDocument.Item { Name = style } : new FSProDocument.UnknownItem { Name = style };
            return el;
        }

        protected string GetParagraphStyle(Paragraph para)
        {
            return GetParagraphStyle(para, _styleNameMap);
        }
        /// <summary>
        /// Returns the style name for the paragraph's style id, or an empty string when the
        /// paragraph is null or has no style id. A null paragraph is possible when
        /// GetFirstParagraphInTable finds no paragraph.
        /// </summary>
        protected static string GetParagraphStyle(Paragraph para, Dictionary<string, string> styleNameMap)
        {
            if (para != null 
                && para.ParagraphProperties != null
                && para.ParagraphProperties.ParagraphStyleId != null
                && para.ParagraphProperties.ParagraphStyleId.Val.HasValue)
            {
                // The id must be present in the map; a style id that the styles part does not
                // define makes the dictionary indexer throw.
                return styleNameMap[para.ParagraphProperties.ParagraphStyleId.Val.Value];
            }
            else
                return string.Empty;
        }

        /// <summary>
        /// Collects the paragraphs that sit directly in each cell, row by row and cell by cell;
        /// paragraphs inside nested tables are not included.
        /// </summary>
        protected List<Paragraph> GetParagraphsInTable(Table table)
        {
            List<Paragraph> paragraphs = new List<Paragraph>();

            var rows = table.Elements<TableRow>();
            foreach (var row in rows)
            {
                foreach (var cell in row.Elements<TableCell>())
                {
                    paragraphs.AddRange(cell.Elements<Paragraph>());
                }
            }

            return paragraphs;
        }

        /// <summary>
        /// Returns only tables that sit directly in this table's cells; deeper tables are found by
        /// the recursion in ProcessTable.
        /// </summary>
        protected List<Table> GetSubTables(Table blockTable)
        {
            List<Table> tables = new List<Table>();

            var rows = blockTable.Elements<TableRow>();
            foreach (var row in rows)
            {
                foreach (var cell in row.Elements<TableCell>())
                {
                    tables.AddRange(cell.Elements<Table>());
                }
            }

            return tables;
        }

        /// <summary>
        /// Decides whether a styled paragraph breaks placement rules for context c. If it does,
        /// attaches an error naming the style and the context, adds the element to the parent's
        /// misplaced list, and returns true. Blank paragraphs, table-of-figures, caption and
        /// block-line-continued styles, and styles starting with "toc" in any case are never
        /// reported.
        /// </summary>
        protected bool AddMisplacedStyleElement(DocParentElement parent, DocElement el, string styleName, Context c, Paragraph tagParagraph)
        {
            var txt = GetParagraphText(tagParagraph);
            if (string.IsNullOrEmpty(txt.Trim()))
            {
                return false;
            }
            else if (String.Equals(styleName, StyleNames.TableOfFigures.InvariantName, StringComparison.InvariantCultureIgnoreCase) ||
                String.Equals(styleName, StyleNames.Caption.InvariantName, StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }
            else if (String.Equals(styleName, StyleNames.BlockLineContinued.InvariantName, StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }
            else if (!ValidationEngine.ValidateStyle(c, true) && !styleName.ToLower().StartsWith("toc"))
            {
                el.AddError(Messages.ImproperlyPlacedStyle,
                    Translation.Literal(styleName), Translation.Literal(c.GetFriendlyName()));
                parent.MisplacedElements.Add(el);
                if (tagParagraph != null)
                {
                    _elementParagraphs.Add(new ElementParagraph()
                    {
                        Element = el,
                        Paragraph = tagParagraph,
                        CheckTag = false,
                    });
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Unlike AddMisplacedStyleElement, this reports the element without any style check, names
        /// both the element and the parent in the error, and always returns true.
        /// </summary>
        protected bool AddMisplacedElement(DocParentElement parent, DocElement el, Paragraph tagParagraph = null)
        {
            el.AddError(Messages.UnexpectedElement, Translation.Literal(el.Name), Translation.Literal(parent.Name));
            parent.MisplacedElements.Add(el);
            if (tagParagraph != null)
            {
                _elementParagraphs.Add(new ElementParagraph()
                {
                    Element = el,
                    Paragraph = tagParagraph,
                    CheckTag = false,
                });
            }
            return true;
        }

        /// <summary>
        /// Joins the text of the paragraph's runs, including runs inside inserted-revision
        /// wrappers. A tab, break or positional tab between two pieces of text becomes one space.
        /// Other children of the paragraph, such as hyperlinks or deleted runs, add nothing.
        /// </summary>
        protected static string GetParagraphText(Paragraph para)
        {
            var builder = new StringBuilder();
            var needsSpace = false;

            // needsSpace carries across runs, so a tab at the end of one run still separates it
            // from the text of the next run.
            foreach (var child in para.Elements())
            {
                if (child is Run)
                    needsSpace = AppendRun(builder, child as Run, needsSpace);
                else if (child is InsertedRun)
                    child.Elements<Run>().ToList().ForEach(x => needsSpace = AppendRun(builder, x, needsSpace));
            }

            var txt = builder.ToString();
            return txt;

        }

        /// <summary>
        /// Appends a run's text nodes in order and returns whether a separator is still pending.
        /// Example: "Total", a tab, "12" gives "Total 12". "A", a tab, " B" gives "A B" with no
        /// extra space, because the text already starts with one. A tab after the last text adds
        /// nothing.
        /// </summary>
        private static bool AppendRun(StringBuilder builder, Run child, bool needsSpace)
        {
            foreach (var runChild in child.ChildElements)
            {
                if (runChild is Text)
                {
                    var txt = (runChild as Text).Text;
                    if (!txt.StartsWith(" ") & needsSpace)
                        builder.Append(' ');

                    builder.Append(txt);
                    needsSpace = false;
                }
                else if (runChild is TabChar || runChild is Break || runChild is PositionalTab)
                    needsSpace = true;
            }

            return needsSpace;
        }

        /// <summary>
        /// Get the body element with revisions accepted into the document. If no revisions 
        /// are present the same body element is returned, else a copy of the body element with changes 
        /// accepted is returned.
        /// </summary>
        protected Body GetRevisedBody(OpenXmlElement body)
        {
            return RevisionProcessor.AcceptRevisionsForPart(body) as Body;
        }

        /// <summary>
        /// Walks the direct children of the body. Top-level heading paragraphs become nested
        /// elements on the parents stack. Children that follow a map, or any heading when
        /// LimitedValidation is on, are collected and handed to ProcessMap. Tables found while no
        /// map is open are reported as misplaced.
        /// </summary>
        protected void ProcessDocument(OpenXmlElement body, Stack<DocParentElement> parents, bool parseBlockContent)
        {
            var enumerator = body.Elements<OpenXmlElement>();
            DocParentElement parent;
            var elements = new List<OpenXmlElement>();
            // The collected region currently being gathered; null while between regions.
            DocParentElement map = null;
            // Remembers the last heading that started a collected region; it outlives map so that
            // later styled paragraphs can reopen that region.
            DocParentElement validationMap = null;

            foreach (var child in enumerator)
            {
                parent = parents.Peek();
                if (child is Paragraph)
                {
                    var para = child as Paragraph;
                    if (_paragraphMapper.IsRejectedFieldParagraph(para))
                    {
                        //The map or block label is deleted so all should be ignored
                        continue;
                    }
                    string styleName = GetParagraphStyle(para);
                    if (!string.IsNullOrEmpty(styleName))
                    {
                        // This is a substring test, so any style whose name contains the
                        // map-title-continued name counts; the paragraph is kept as a continuation
                        // tag on the current map.
                        if (map != null && styleName.Contains(StyleNames.MapTitleContinued.InvariantName))
                        {
                            var cs = (FSProDocument.IContinuableElement)map;

                            var contEl = new FSProDocument.ContinuedElement();
                            contEl.Tag = para;

                            cs.ContinuedElements.Add(contEl);
                        }

                        if (TopLevelHeadings.Contains(styleName))
                        {
                            // A map is not done until the next heading of this level or higher comes around
                            if (map != null)
                            {
                                // The children gathered so far belong to the previous region, so
                                // that region is finished before the new heading is handled, and a
                                // fresh list is started.
                                ProcessMap(body, map, elements, parseBlockContent);
                                elements = new List<OpenXmlElement>();
                                map = null;
                            }

                            var tryEl = CreateElement(para, styleName);

                            // A heading with no text is skipped entirely: it is neither pushed nor
                            // collected, although the previous map has already been closed above.
                            if (String.IsNullOrEmpty(tryEl.Content))
                                continue;

                            // Pop any elements that are the same level or higher
                            while (!(parent is FSProDocument) && Levels.IsHigherOrSame(parent, tryEl, null, null))
                            {
                                parents.Pop();
                                parent = parents.Peek();
                            }

                            _elementParagraphs.Add(new ElementParagraph()
                            {
                                Element = tryEl,
                                Paragraph = para,
                                CheckTag = true,
                            });

                            // The result is not used; AddToParent files the element into the
                            // matching collection, or into a misplaced list.
                            bool parseError = AddToParent(parent, tryEl);

                            parents.Push(tryEl);

                            map = tryEl as FSProDocument.Map;
                            // Without LimitedValidation only a map opens a region; with it, any
                            // top-level heading does, so its following children are validated by
                            // ProcessMap as well.
                            validationMap = LimitedValidation ? tryEl : tryEl as FSProDocument.Map;
                        }
                        else if (map == null && validationMap != null)
                        {
                            // After a region has been closed, the next styled non-heading
                            // paragraph reopens the remembered heading, so the children that
                            // follow are processed again as part of that element.
                            map = validationMap;
                        }
                        else if (map == null)
                        {
                            // Misplaced Paragraph, we ignore it
                        }
                    }
                }
                else if (map == null && child is Table)
                {
                    var tbl = child as Table;

                    // Tables outside an open region are judged by the style of their first
                    // paragraph: a block label or block-label continuation is reported as a
                    // misplaced block, and anything else as a misplaced table.
                    var p = GetFirstParagraphInTable(tbl);
                    if (this._paragraphMapper.IsRejectedFieldParagraph(p))
                    {
                        continue;
                    }
                    var styleName = GetParagraphStyle(p);

                    DocElement el;

                    if (styleName == StyleNames.BlockLabel.InvariantName
                        || styleName == StyleNames.BlockLabelContinued.InvariantName)
                    {
                        el = CreateElement(p, StyleNames.BlockLabel.InvariantName);
                    }
                    else
                    {
                        el = CreateTable(1);
                    }

                    // Misplaced block (there should be no tables outside of maps (except BlockLabels or it's continuation)
                    AddMisplacedElement(parent, el, GetFirstParagraphInTable(tbl));
                }


                // This runs after the branches above, so the heading paragraph that opens a region
                // is the first entry of its fresh list; tables inside a map are only collected
                // here, not handled above.
                if (validationMap != null)
                    elements.Add(child);
            }

            // The last region has no following heading to close it, so it is finished once the
            // body ends.
            if (map != null)
                ProcessMap(body, map, elements, parseBlockContent);
        }

        /// <summary>
        /// Checks the children collected for one map or region. Block-label tables become blocks,
        /// and continuation tables are joined to the last block. Other tables and styled paragraphs
        /// are validated as misplaced. Finally it adds at most one error: either no block line was
        /// found, or block lines were found but no block.
        /// </summary>
        protected void ProcessMap(OpenXmlElement body, DocParentElement map, List<OpenXmlElement> mapOpenXmlElements, bool parseBlockContent)
        {
            bool mapHasAtLeastOneBlock = false;
            bool foundBlockLineAfterMapTitle = false;

            // Continuation tables attach to this block; a continuation that arrives before any
            // block label is reported as a misplaced table.
            FSProDocument.Block block = null; //Last block
            // The content table that ends the previous block or continuation, passed by reference
            // so ProcessContinuedBlock can join the next continuation's content to it.
            Table mapTable = null; //last table
            int idxOfTheELement = 0;
            foreach (var child in mapOpenXmlElements)
            {
                if (child is Table)
                {
                    var tbl = child as Table;
                    var p = GetFirstParagraphInTable(tbl);
                    //checking for the presence of the first paragraph
                    //if it was deleted the block label or block content should be ignored
                    if (this._paragraphMapper.IsRejectedFieldParagraph(p))
                    {
                        continue;
                    }

                    var styleName = GetParagraphStyle(p);

                    if (styleName == StyleNames.BlockLabel.InvariantName)
                    {
                        block = (FSProDocument.Block)CreateElement(p, styleName);
                        // A block label with no plain text may be a field; in that case the mapper
                        // supplies the text.
                        if (block.Content == null)
                        {
                            if (this._paragraphMapper.IsFieldParagraph(p))
                            {
                                block.Content = this._paragraphMapper.GetInteropText(p);
                            }                            
                        }
                        mapHasAtLeastOneBlock = true;

                        // Processed before the block is added and recorded, so tableMap and
                        // mapTable are already set when the next continuation table arrives.
                        ProcessBlock(block, tbl, ref mapTable);

                        // map is typed as DocParentElement, so this picks the overload that
                        // dispatches on the map's runtime type; a Section region added under
                        // LimitedValidation files the block under Blocks.
                        AddTo(map, block);

                        _elementParagraphs.Add(new ElementParagraph()
                        {
                            Element = block,
                            Paragraph = p,
                            CheckTag = true,
                        });
                        if (parseBlockContent)
                        {
                            // this parsing content into blocks needed for locate and translations
                            AddBlockImages(block, tbl);
                            // The block parser is not set anywhere in this class, so this branch
                            // relies on a derived reader providing one when parseBlockContent is
                            // true.
                            _blockParser.ParseBlock(child, block);
                        }
                    }
                    else if (block != null && styleName == StyleNames.BlockLabelContinued.InvariantName)
                    {
                        // Create a continued table element
                        var contEl = new FSProDocument.ContinuedElement();
                        contEl.Tag = p;
                        block.ContinuedElements.Add(contEl);
                        ProcessContinuedBlock(block, tbl, ref mapTable);
                        if (parseBlockContent)
                            this._blockParser.ParseBlock(child, block);
                    }
                    else
                    {
                        // A table whose first paragraph has any other style, or no style, or a
                        // continuation with no block before it, becomes a misplaced level-1 table.
                        AddMisplacedElement(map, CreateTable(1), GetFirstParagraphInTable(tbl));
                    }
                }
                else if (child is Paragraph)
                {
                    var para = child as Paragraph;
                    if (_paragraphMapper.IsRejectedFieldParagraph(para))
                    {
                        continue;
                    }
                    var styleName = GetParagraphStyle(para);

                    // Continuation titles were already tagged on the map in ProcessDocument.
                    if (styleName == StyleNames.MapTitleContinued.InvariantName)
                    {
                        // Continued titles do not have to be processed
                    }
                    else if (!string.IsNullOrEmpty(styleName))
                    {
                        var c = new Context()
                        {
                            InBlock = false,
                            InMap = true,
                            StyleName = styleName
                        };

                        // Marks a block line as found for a block line, a map title outside a
                        // real map, or a table-of-contents title or memo line under a
                        // publication. A block-line-continued style also sets the mark.
                        if (((styleName == StyleNames.BlockLine.InvariantName) ||
                            (!(map is FSProDocument.Map) && styleName == StyleNames.MapTitle.InvariantName) ||
                            ((map is FSProDocument.Publication) && (styleName == StyleNames.TOCTitle.InvariantName ||
                                styleName == StyleNames.MemoLine.InvariantName))) ||
                            styleName == StyleNames.BlockLineContinued.InvariantName)
                        {
                            foundBlockLineAfterMapTitle = true;
                            // Under a publication a table-of-contents title or memo line also
                            // stands for a block.
                            if (styleName == StyleNames.TOCTitle.InvariantName ||
                                styleName == StyleNames.MemoLine.InvariantName)
                                mapHasAtLeastOneBlock = true;
                        }

                        // Every styled paragraph is still validated in map context, including the
                        // ones that set the flags above.
                        AddMisplacedStyleElement(map, CreateElement(para, styleName), styleName, c, para);
                    }
                }
                idxOfTheELement++;
            }
            // A block without any block line still reports only the missing block line, because
            // the block check runs only once a block line has been found.
            if (!foundBlockLineAfterMapTitle)
            {
                map.AddError(Messages.BlockLineAfterMapTitleNotPresent);
            }
            else
            {
                if (!mapHasAtLeastOneBlock)
                    map.AddError(Messages.MapShouldHaveAtLeastOneBlock);
            }
        }

        /// <summary>
        /// Processes the block's table at level 1, then records which nested table closes the
        /// block, so the next continuation can join its content to it.
        /// </summary>
        protected void ProcessBlock(FSProDocument.Block block, Table table, ref Table endingContentTable)
        {
            ProcessTable(table, block, 1);
            endingContentTable = GetEndingContentTable(table);
        }
        /// <summary>
        /// Takes the first picture in the table's first cell, in document order, and files a handle
        /// to the block under that picture's embed id; it stops quietly if there is no cell, no
        /// picture or no embed id.
        /// </summary>
        private void AddBlockImages(FSProDocument.Block block, Table table)
        {
            string innerXml = table.InnerXml;

            var cell = table.Descendants<TableCell>().FirstOrDefault();
            if (cell == null)
                return;
            var pic = cell.Descendants<Picture>().FirstOrDefault();
            if (pic == null)
                return;

            // The embed value is the relationship id of the image part, so blocks that reuse one
            // image share one list entry.
            if (pic.BlipFill != null
                && pic.BlipFill.Blip != null
                && pic.BlipFill.Blip.Embed != null)
            {
                string id = pic.BlipFill.Blip.Embed.Value;
                if (id == null) return;
                var image = new BlockExtraInfo(block);
                if (BlockImageMap.ContainsKey(id))
                    BlockImageMap[id].Add(image);
                else
                {
                    BlockImageMap.Add(id, new List<IExtraInfoItem>() { image });
                }
            }
        }

        /// <summary>
        /// In a continued block the enclosing table will contain the content.
        /// The block label table will be empty.
        /// </summary>
        protected void ProcessContinuedBlock(FSProDocument.Block block, Table table, ref Table endingContentTable)
        {
            // Stays null unless this continuation starts with a table that lines up with the
            // previous block's ending table.
            Table startingContentTable = null;

            // A table whose first row has two cells and whose second row has one cell is not
            // processed at all; only the ending table is updated below.
            if (!OversizedContinuedTable(table))
            {
                if (endingContentTable != null)
                {
                    var foundTable = GetStartingContentTable(table);

                    if (foundTable != null)
                    {
                        // Column counts are compared on the first rows only; a mismatch leaves the
                        // starting table to be processed as ordinary block content.
                        if (HaveSameNumberOfColumns(endingContentTable, foundTable))
                        {
                            startingContentTable = foundTable;
                        }
                    }
                }

                if (startingContentTable != null)
                {
                    FSProDocument.Table parent = null;
                    if (tableMap.TryGetValue(endingContentTable, out parent))
                    {
                        // The starting table's content is added under the previous ending table's
                        // document element at level 2, so it joins the table that was split across
                        // the two blocks.
                        ProcessTable(startingContentTable, parent, 2);
                    }
                }

                // The starting table is passed as ignoreSubTable so that, when it sits directly in
                // this table's cells, it is not also added to the continued block.
                ProcessTable(table, block, 1, startingContentTable);
            }


            Table foundEndingContentTable = GetEndingContentTable(table);
            // Example: if the continuation's only content table both starts and ends it, the
            // previous ending table stays current, so a further continuation also joins it. When
            // both are null the earlier value is kept as well.
            if (foundEndingContentTable != startingContentTable)
            {
                endingContentTable = foundEndingContentTable;
            }
        }


        /// <summary>
        /// Detects a table whose first row has exactly two cells and whose second row has exactly
        /// one. The table must have at least one row, because ElementAt(0) throws on an empty
        /// sequence.
        /// </summary>
        protected static bool OversizedContinuedTable(Table table)
        {
            var rows = table.Elements<TableRow>();
            var firstRow = rows.ElementAt(0);
            var firstRowCells = firstRow.Elements<TableCell>();
            if (firstRowCells.Count() == 2)
            {
                if (rows.Count() >= 2)
                    if (rows.ElementAt(1).Elements<TableCell>().Count() == 1) return true;
            }
            return false;
        }
        /// <summary>
        /// Looks at the last cell of the last row and scans its children from the end. It returns
        /// the last nested table only if no paragraph with text comes after it; blank paragraphs in
        /// between are passed over. The table must have a row and that row a cell, otherwise Last
        /// throws.
        /// </summary>
        protected Table GetEndingContentTable(Table blockTable)
        {
            // Get the last row
            var rows = blockTable.Elements<TableRow>();
            var tableCell = rows.Last().Elements<TableCell>().Last();

            // Ending content will be in the final cell of the last table
            var children = tableCell.Elements().Reverse();

            Table foundTable = null;
            FirstContentElementIsTable(children, ref foundTable);

            return foundTable;
        }
        /// <summary>
        /// Walks every cell in document order, including cells of nested tables, skips the very
        /// first cell, and returns the first table found at the start of a cell's content. Returns
        /// null if no cell qualifies.
        /// </summary>
        protected Table GetStartingContentTable(Table blockTable)
        {
            Table foundTable = null;
            bool firstCell = true;
            foreach (TableCell cell in blockTable.Descendants<TableCell>())
            {
                if (firstCell)
                    firstCell = false;
                else if (FirstContentElementIsTable(cell.Elements(), ref foundTable))
                    return foundTable;
            }

            return null;
        }
        /// <summary>
        /// Scans the elements in the order given. A table found first is returned through
        /// foundTable with true. A paragraph with visible text stops the scan with foundTable
        /// cleared and false. Blank paragraphs and other elements are passed over. If the elements
        /// run out, foundTable is left as it was.
        /// </summary>
        protected bool FirstContentElementIsTable(IEnumerable<OpenXmlElement> elements, ref Table foundTable)
        {
            foreach (var child in elements)
            {
                if (child is Table)
                {
                    foundTable = child as Table;
                    return true;
                }

                if (child is Paragraph)
                {
                    string text = GetParagraphText(child as Paragraph);
                    if (!String.IsNullOrWhiteSpace(text))
                    {
                        foundTable = null;
                        return false;
                    }
                }
            }

            return false;
        }
        /// <summary>
        /// Only the first row of each table is counted, so tables with merged or uneven later rows
        /// can still match; each table must have at least one row.
        /// </summary>
        protected bool HaveSameNumberOfColumns(Table table1, Table table2)
        {
            // Count the cells on the first row
            var rows1 = table1.Elements<TableRow>();
            var noCells1 = rows1.First().Elements<TableCell>().Count();

            var rows2 = table2.Elements<TableRow>();
            var noCells2 = rows2.First().Elements<TableCell>().Count();


            return noCells1 == noCells2;
        }

        /// <summary>
        /// Sets ConsiderAsMap on sections from LimitedValidation, then tries each parent type in
        /// turn. Every AddTo overload returns false for a null cast, so the first one that matches
        /// the parent's type files the item.
        /// </summary>
        protected bool AddToParent(DocParentElement parent, DocElement el)
        {
            if (typeof(FSProDocument.Section).IsAssignableFrom(el.GetType()))
                ((FSProDocument.Section)el).ConsiderAsMap = LimitedValidation;

            return AddTo(parent as FSProDocument, el)
                   || AddTo(parent as FSProDocument.Publication, el)
                   || AddTo(parent as FSProDocument.Part, el)
                   || AddTo(parent as FSProDocument.Chapter, el)
                   || AddTo(parent as FSProDocument.Section, el)
                   || AddTo(parent as FSProDocument.Map, el);
        }

        /// <summary>
        /// Files top-level elements into the root collection for their type and also into
        /// RootItems. Other elements go to the root's misplaced list and are not added to
        /// RootItems. The result is true whenever the root is not null.
        /// </summary>
        protected bool AddTo(FSProDocument parent, DocElement item)
        {
            if (parent == null)
                return false;

            bool ok = true;

            if (item is FSProDocument.Publication)
            {
                parent.RootPublications.Add((FSProDocument.Publication)item);
            }
            else if (item is FSProDocument.Part)
            {
                parent.RootParts.Add((FSProDocument.Part)item);
            }
            else if (item is FSProDocument.Chapter)
            {
                parent.RootChapters.Add((FSProDocument.Chapter)item);
            }
            else if (item is FSProDocument.Section)
            {
                parent.RootSections.Add((FSProDocument.Section)item);
            }
            else if (item is FSProDocument.Map)
            {
                parent.RootMaps.Add((FSProDocument.Map)item);
            }
            else
            {
                parent.MisplacedElements.Add(item);
                ok = false;
            }

            if (ok)
            {
                // The as-cast yields null for an item that is not a DocParentElement.
                parent.RootItems.Add(item as DocParentElement);
            }
            return true;
        }
        /// <summary>
        /// Dispatches on the parent's runtime type, checking Publication first and Map last; a
        /// block, table or any other parent is not handled here and returns false.
        /// </summary>
        protected bool AddTo(DocParentElement parent, DocElement item)
        {
            if (parent is FSProDocument.Publication)
                return AddTo(parent as FSProDocument.Publication, item);
            else if (parent is FSProDocument.Part)
                return AddTo(parent as FSProDocument.Part, item);
            else if (parent is FSProDocument.Chapter)
                return AddTo(parent as FSProDocument.Chapter, item);
            else if (parent is FSProDocument.Section)
                return AddTo(parent as FSProDocument.Section, item);
            else if (parent is FSProDocument.Map)
                return AddTo(parent as FSProDocument.Map, item);
            else
                return false;
        }
        /// <summary>
        /// A part is kept in the publication's Parts; for anything else the parent is cast to Part
        /// and that overload is used, so the Part, Chapter and Section rules apply in turn.
        /// </summary>
        protected bool AddTo(FSProDocument.Publication parent, DocElement item)
        {
            if (parent == null)
                return false;

            if (item is FSProDocument.Part)
            {
                parent.Parts.Add((FSProDocument.Part)item);
            }
            else
            {
                // Returns true even when the item ends up in a misplaced list further down the
                // chain.
                AddTo((FSProDocument.Part)parent, item);
            }

            return true;
        }
        /// <summary>
        /// Chapters are kept in Parts' Chapters; anything else goes on down the same chain as a
        /// chapter, then as a section.
        /// </summary>
        protected bool AddTo(FSProDocument.Part parent, DocElement item)
        {
            if (parent == null)
                return false;

            if (item is FSProDocument.Chapter)
            {
                parent.Chapters.Add((FSProDocument.Chapter)item);
            }
            else
            {
                AddTo((FSProDocument.Chapter)parent, item);
            }

            return true;
        }
        protected bool AddTo(FSProDocument.Chapter parent, DocElement item)
        {
            if (parent == null)
                return false;

            if (item is FSProDocument.Section)
            {
                parent.Sections.Add((FSProDocument.Section)item);
            }
            else
            {
                // The end of the chain: Section decides between maps, blocks and misplaced
                // elements.
                AddTo((FSProDocument.Section)parent, item);
            }

            return true;
        }
        /// <summary>
        /// Sections accept maps and blocks directly; every other element, including another
        /// section, is filed as misplaced.
        /// </summary>
        protected bool AddTo(FSProDocument.Section parent, DocElement item)
        {
            if (parent == null)
                return false;

            if (item is FSProDocument.Map)
            {
                parent.Maps.Add((FSProDocument.Map)item);
            }
            else if (item is FSProDocument.Block)
            {
                parent.Blocks.Add((FSProDocument.Block)item);
            }
            else
            {
                parent.MisplacedElements.Add(item);
            }

            return true;
        }
        /// <summary>
        /// A map keeps only blocks; anything else is misplaced. This still returns true, so callers
        /// cannot tell the two cases apart.
        /// </summary>
        protected bool AddTo(FSProDocument.Map parent, DocElement item)
        {
            if (parent == null)
                return false;

            if (item is FSProDocument.Block)
            {
                parent.Blocks.Add((FSProDocument.Block)item);
            }
            else
            {
                parent.MisplacedElements.Add(item);
            }
            return true;
        }
        /// <summary>
        /// Items of any kind, including UnknownItem, are accepted into a block; other elements are
        /// filed as misplaced.
        /// </summary>
        protected bool AddTo(FSProDocument.Block parent, DocElement item)
        {
            if (parent == null)
                return false;
            if (item is FSProDocument.Item)
            {
                parent.Items.Add((FSProDocument.Item)item);
            }
            else
            {
                parent.MisplacedElements.Add(item);
            }
            return true;
        }

        protected bool AddTo(FSProDocument.ContainerItem parent, DocElement item)
        {
            if (parent == null)
                return false;

            if (item is FSProDocument.Item)
            {
                parent.Items.Add((FSProDocument.Item)item);
            }
            else
            {
                parent.MisplacedElements.Add(item);
            }
            return true;
        }

        /// <summary>
        /// Only nested tables are accepted as items of a table.
        /// </summary>
        protected bool AddTo(FSProDocument.Table parent, DocElement item)
        {
            if (parent == null)
                return false;
            if (item is FSProDocument.Table)
            {
                parent.Items.Add((FSProDocument.Table)item);
            }
            else
            {
                parent.MisplacedElements.Add(item);
            }
            return true;
        }

        protected bool AddTo(FSProDocument.List parent, DocElement item)
        {
            if (parent == null)
                return false;

            if (item is FSProDocument.Item)
            {
                parent.Items.Add((FSProDocument.Item)item);
            }
            else
            {
                parent.MisplacedElements.Add(item);
            }
            return true;
        }

        /// <summary>
        /// Links a document element to the Word paragraph it was read from; CheckTag is true for
        /// elements built from headings, block labels and tables, and false for misplaced ones.
        /// </summary>
        protected class ElementParagraph
        {
            public Paragraph Paragraph { get; set; }
            public DocElement Element { get; set; }
            public bool CheckTag { get; set; }
        }
        /// <summary>
        /// Ranks element types so ProcessDocument knows which open parents a new element closes.
        /// For each type the dictionary holds the types that rank above it.
        /// </summary>
        protected class Levels
        {
            protected static readonly Dictionary<System.Type, List<System.Type>> List;

            static Levels()
            {
                List = new Dictionary<Type, List<Type>>();
                // The document and publications share this same empty list, so nothing ranks above
                // either of them.
                var items = new List<Type> { };

                List.Add(typeof(FSProDocument.Publication), items);
                List.Add(typeof(FSProDocument), items);

                // Each step copies the previous list and adds the type just above, so each type's
                // list holds every type above it.
                items = new List<Type>(items) { typeof(FSProDocument.Publication) };
                List.Add(typeof(FSProDocument.Part), items);

                items = new List<Type>(items) { typeof(FSProDocument.Part) };
                List.Add(typeof(FSProDocument.Chapter), items);

                items = new List<Type>(items) { typeof(FSProDocument.Chapter) };
                List.Add(typeof(FSProDocument.Section), items);

                items = new List<Type>(items) { typeof(FSProDocument.Section) };
                List.Add(typeof(FSProDocument.Map), items);

                items = new List<Type>(items) { typeof(FSProDocument.Map) };
                List.Add(typeof(FSProDocument.Block), items);

                items = new List<Type>(items) { typeof(FSProDocument.Block) };
                // Tables, items, lists, list items, container items and media items share one list
                // and so rank equally below blocks.
                List.Add(typeof(FSProDocument.Table), items);
                List.Add(typeof(FSProDocument.Item), items);
                List.Add(typeof(FSProDocument.List), items);
                List.Add(typeof(FSProDocument.ListItem), items);
                List.Add(typeof(FSProDocument.ContainerItem), items);
                List.Add(typeof(FSProDocument.MediaItem), items);
            }

            /// <summary>
            /// Returns true when the item ranks at or above the parent, meaning the parent must be
            /// closed first. Tables and lists are compared by nesting level instead of by type. For
            /// other parents, the parent's type must be a key in the ranking, otherwise the
            /// dictionary indexer throws.
            /// </summary>
            public static bool IsHigherOrSame(DocElement parent, DocElement item, int? currentTableLevel, int? currentListLevel)
            {
                var tbl = parent as FSProDocument.Table;
                if (tbl != null)
                {
                    return CheckTable(item, currentTableLevel, tbl);
                }
                var list = parent as FSProDocument.List;
                if (list != null)
                {
                    return CheckList(item, currentListLevel, list);
                }
                var ptype = parent.GetType();
                var ctype = item.GetType();

                // Example: for a chapter parent the list holds publication and part, so a new part
                // or publication closes the chapter, while a section or map nests under it.
                return (ptype == ctype) || List[ptype].Contains(ctype);
            }

            /// <summary>
            /// A table item closes the parent table only when its level is smaller. Without a
            /// current table level, only an item that is not an Item closes it. Otherwise the
            /// current level must be lower than the parent's level.
            /// </summary>
            protected static bool CheckTable(DocElement item, int? currentTableLevel, FSProDocument.Table tbl)
            {
                var table = item as FSProDocument.Table;
                if (table != null)
                {
                    return table.Level < tbl.Level;
                }
                if (currentTableLevel == null)
                    return !(item is FSProDocument.Item);

                return currentTableLevel.Value < tbl.Level;
            }
            /// <summary>
            /// Lists and list items close the parent list only when their level is smaller. Without
            /// a level, anything else closes it. With a level, it closes when that level is greater
            /// than the list's level.
            /// </summary>
            protected static bool CheckList(DocElement item, int? parentListLevel, FSProDocument.List list)
            {
                var list1 = item as FSProDocument.List;
                if (list1 != null)
                {
                    return list1.Level < list.Level;
                }
                var listitem = item as FSProDocument.ListItem;
                if (listitem != null)
                {
                    return listitem.Level < list.Level;
                }
                if (parentListLevel == null)
                    return true;

                return parentListLevel.Value > list.Level;
            }
        }

        /// <summary>
        /// Stands in for the interop mapper during Scan: no paragraph is rejected or treated as a
        /// field, and no field text is returned.
        /// </summary>
        private class DummyInteropMapper : IInteropMapper
        {
            public string GetInteropText(Paragraph para)
            {
                return string.Empty;
            }

            public bool IsRejectedFieldParagraph(Paragraph para)
            {
                return false;
            }
            public bool IsFieldParagraph(Paragraph para)
            {
                return false;
            }
        }

        /// <summary>
        /// Reads and writes the block's Image through the IExtraInfoItem interface, so a value set
        /// on an entry in BlockImageMap lands directly on the block.
        /// </summary>
        private class BlockExtraInfo : IExtraInfoItem
        {

            FSProDocument.Block _block;
            public BlockExtraInfo(FSProDocument.Block block) { this._block = block; }
            public string ExtraInfo
            {
                get
                {
                    return this._block.Image;
                }
                set
                {
                    this._block.Image = value;
                }
            }
        }
        /// <summary>
        /// Parses a block's table into the block's contents; ProcessMap calls it for block-label
        /// and continuation tables only when parseBlockContent is true.
        /// </summary>
        protected interface IBlockContentParser
        {
            void ParseBlock(OpenXmlElement blockXmlElement, FSProDocument.Block blockElement);
        }
    }
}
