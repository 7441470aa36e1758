/*
 * Keeps the Word ribbon in step with the cursor, and places the add-in's ribbon tab in the user's
 * Word.officeUI file. Selection changes from Word, or from DoSelectionChange, pass guards in
 * SetSelectedContext and then go to a new ContextScanner. The scanner builds a Context from the
 * paragraph style, table position, block and map membership and info type, and passes it to the
 * ribbon and the validation engine. The static Last* fields keep the previous selection. This lets
 * a scan stop early when the cursor stays in the same paragraph or cell, and shows when a map
 * title or block label changed while the cursor was in it. TabPressed moves the cursor between
 * block tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Word;
using TorlaRio.FSPro.Validations;
using TorlaRio.Core.Helpers;
using TorlaRio.FSPro.Store;
using TorlaRio.FSPro.Domain;
using TorlaRio.FSPro.Enums;

namespace TorlaRio.FSPro.Word.Domain
{
    /// <summary>
    /// Every member is static, so the Last* fields hold a single previous selection that every
    /// caller in the process shares.
    /// </summary>
    public static class WordHandler
    {
        /// <summary>
        /// Context from the last full scan. The new context is compared with it to decide whether
        /// validations and button disabling run again, and its StyleName and ElementTitle are used
        /// to detect edited titles. It is cleared when a scan throws.
        /// </summary>
        static Context LastContext;
        /// <summary>
        /// First paragraph of the previous reference range. IsSameParagraph compares only its
        /// Range.Start with the new one.
        /// </summary>
        static Paragraph LastParagraph;
        static Cell LastCell;
        static Table LastTable;
        /// <summary>
        /// True only while ContextScanner.SetSelectedContext runs and cleared in its finally block.
        /// Events that arrive during a scan are dropped, not queued.
        /// </summary>
        static bool IsInSelectionChange;
        /// <summary>
        /// Set when a change arrives while WordExtensions.IsGettingStyle is true, so the change is
        /// skipped but recorded. The next scan clears it at the start, and DoSelectionChange can
        /// run that scan.
        /// </summary>
        public static bool IsPendingSelectionChange { get; private set; }

        public static string GetAssemblyPathByCodeBase()
        {
            var codeBase = System.Reflection.Assembly.GetExecutingAssembly().CodeBase;
            UriBuilder uri = new UriBuilder(codeBase);
            return System.IO.Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
        }

        /// <summary>
        /// Never throws. Any exception is returned through error, which stays null when the setup
        /// succeeds.
        /// </summary>
        public static void SetupFSProRibbonTab(out Exception error)
        {
            error = null;
            try
            {
                string officeUIFilePath = System.IO.Path.Combine(Environment.GetFolderPath(
                    Environment.SpecialFolder.LocalApplicationData), @"Microsoft\Office\Word.officeUI");

                // With no per-user file yet, the packaged template is copied as is. Nothing is
                // merged, so the file exists before the copy runs.
                if (!System.IO.File.Exists(officeUIFilePath))
                {
                    string sourceUIFilePath = System.IO.Path.Combine(GetAssemblyPathByCodeBase(), @"Data\Word.officeUI");
                    System.IO.File.Copy(sourceUIFilePath, officeUIFilePath);
                }
                else
                {
                    System.Xml.XmlDocument customUI = new System.Xml.XmlDocument();
                    customUI.Load(officeUIFilePath);
                    // Prefix of the root element, for example "mso" from "mso:customUI". If the
                    // name has no colon, the whole name is used. It qualifies the built-in TabHome
                    // id.
                    string customUIns = customUI.DocumentElement.Name.Split(':')[0];
                    string fspro = null;

                    // Looks for a namespace declaration whose value contains the add-in's
                    // namespace. Its local name is the prefix in use, for example xmlns:x1 gives
                    // x1.
                    foreach (System.Xml.XmlAttribute at in customUI.DocumentElement.Attributes)
                    {
                        if (at.Value.Contains("TorlaRio.FSPro.Word"))
                        {
                            fspro = at.LocalName;
                            break;
                        }
                    }
                    // If no declaration was found, xmlns:x1 is added so the new tab's idQ can
                    // refer to the add-in.
                    if (string.IsNullOrEmpty(fspro))
                    {
                        fspro = "x1";
                        var att = customUI.CreateAttribute(string.Format("xmlns:{0}", fspro));
                        att.Value = "TorlaRio.FSPro.Word";
                        customUI.DocumentElement.Attributes.Append(att);
                    }

                    // local-name() matches elements whatever their namespace prefix, and the tab
                    // is found by an idQ that contains ribFSProMain.
                    System.Xml.XmlNodeList nodes = customUI.SelectNodes("/*[local-name() = 'customUI']/*[local-name() = 'ribbon']/*[local-name() = 'tabs']/*[local-name() = 'tab' and contains(@idQ, 'ribFSProMain')]");

                    if (nodes.Count > 0)
                    {
                        // An existing tab loses any insertBeforeQ or insertAfterQ placement and is
                        // placed again before the Home tab.
                        System.Xml.XmlNode at = nodes[0];
                        System.Xml.XmlAttribute ibi = at.Attributes["insertBeforeQ"];
                        System.Xml.XmlAttribute iai = at.Attributes["insertAfterQ"];
                        at.Attributes.Remove(ibi);
                        at.Attributes.Remove(iai);
                        var att = customUI.CreateAttribute("insertBeforeQ");
                        att.InnerText = string.Format("{0}:{1}", customUIns, "TabHome");
                        at.Attributes.Append(att);
                        customUI.Save(officeUIFilePath);
                    }
                    else
                    {
                        // The file is saved only when the tab is found or the tabs element exists.
                        // With neither, the file stays unchanged.
                        nodes = customUI.SelectNodes("/*[local-name() = 'customUI']/*[local-name() = 'ribbon']/*[local-name() = 'tabs']");
                        if (nodes != null && nodes.Count > 0)
                        {
                            // The new tab takes the root's prefix and namespace, so Word reads it
                            // as a customUI tab.
                            var tab = customUI.CreateElement(customUIns, "tab", customUI.DocumentElement.NamespaceURI);
                            var idQ = customUI.CreateAttribute("idQ");
                            idQ.Value = string.Format("{0}:ribFSProMain", fspro);
                            tab.Attributes.Append(idQ);
                            var insertBefore = customUI.CreateAttribute("insertBeforeQ");
                            insertBefore.Value = string.Format("{0}:TabHome", customUIns);
                            tab.Attributes.Append(insertBefore);
                            nodes[0].AppendChild(tab);
                            customUI.Save(officeUIFilePath);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                error = ex;
            }
        }

        /// <summary>
        /// Runs the same path as Word's selection event, against the selection as it is now.
        /// </summary>
        public static void DoSelectionChange()
        {
            Application_WindowSelectionChange(Globals.Application.Selection);
        }

        /// <summary>
        /// Lets the ribbon follow the cursor: every selection change in Word is scanned.
        /// </summary>
        public static void Initialize(Application application)
        {
            application.WindowSelectionChange += Application_WindowSelectionChange;
        }

        private static void Application_WindowSelectionChange(Microsoft.Office.Interop.Word.Selection sel)
        {
            SetSelectedContext(sel);
        }

        /// <summary>
        /// Guards run in a set order. An inactive document or changes in progress drop the event
        /// silently, a running scan drops it, and a style lookup marks it pending. A selected shape
        /// is ignored. A null selection passes, because the scanner reads
        /// Globals.Application.Selection itself.
        /// </summary>
        public static void SetSelectedContext(Microsoft.Office.Interop.Word.Selection sel)
        {
            if (DocManager.IsInactive || Globals.ChangesInProgress)
            {
                return;
            }

            if (IsInSelectionChange)
            {
                return;
            }

            if (WordExtensions.IsGettingStyle)
            {
                IsPendingSelectionChange = true;
                return;
            }

            if (sel != null)
                if (sel.Type == WdSelectionType.wdSelectionShape)
                {
                    return;
                }

            // A new scanner is made for each event, so its fields such as _isSameTable start unset
            // every time.
            var cs = new ContextScanner();
            cs.SetSelectedContext(sel);
        }

        /// <summary>
        /// Acts only at table nesting level 1 or outside tables. Deeper nested tables return at
        /// once.
        /// </summary>
        public static void TabPressed()
        {
            Selection sel = FSTools.GetCurrentSelection();

            int? tableLevel = FSTools.TableLevel(sel.Range);
            if (tableLevel.HasValue && tableLevel.Value > 1)
            {
                return;
            }

            Cell blockCell;
            // Tab in the block label cell moves to the start of the next cell. Tab anywhere else
            // in a block table goes to the next block table, or creates a new block.
            if (Elements.Block.IsInBlockTable(sel.Range, out blockCell, false))
            {
                var firstCell = sel.Cells.First();
                if (blockCell.SameAs(firstCell))
                {
                    firstCell.Next.Range.SelectStart();
                }
                else
                {
                    // Steps forward from the paragraph after this table over BlockLine and Normal
                    // paragraphs. It stops at the first paragraph with another style, or at the
                    // last paragraph in the document.
                    Range onlyStyleBlockTable = sel.Tables.First().Range;
                    Paragraph last = onlyStyleBlockTable.Paragraphs.Last;
                    Paragraph p = last.Next();
                    while (p.Range.IsOneOfStyles(StyleNames.BlockLine, StyleNames.Normal))
                    {
                        Paragraph next = p.Next();
                        if (next == null)
                        {
                            break;
                        }
                        p = next;
                    }
                    // If the paragraph reached is in a block table, the cursor moves there.
                    // Otherwise a new block is created at that paragraph with InfoType.Below.
                    if (Elements.Block.IsInBlockTable(p.Range))
                    {
                        p.Range.SelectStart();
                    }
                    else
                    {
                        Elements.Block.CreateNew(false, p.Range, InfoType.Below);
                    }
                }
            }
        }

        /// <summary>
        /// Fields are filled in order. IsSameCell sets _currentTable, _currentCell and
        /// _isSameTable. CreateContext reads those values. DetermineMapInfo sets _isInBlockLabel
        /// and _mapParagraph, and DetermineInfoType reads them, so the call order in
        /// SetSelectedContext matters.
        /// </summary>
        class ContextScanner
        {
            /// <summary>
            /// Null when the style cannot be read. In that case everything after the style display
            /// is skipped.
            /// </summary>
            string _styleName;
            Microsoft.Office.Interop.Word.Range _originalSelection;
            /// <summary>
            /// Collapsed to the selection start, so Paragraphs[1], Cells[1] and Tables[1] all refer
            /// to where the selection begins.
            /// </summary>
            Microsoft.Office.Interop.Word.Range _referenceRange;
            Microsoft.Office.Interop.Word.Cell _currentCell;
            Microsoft.Office.Interop.Word.Table _currentTable;
            bool _isSameTable;
            Context _currentContext;
            Microsoft.Office.Interop.Word.Cell _currentBlockLabelCell;
            /// <summary>
            /// Set only when CreateContext reuses the previous context within the same table. It
            /// makes validation and button disabling run even if the copy compares equal to
            /// LastContext.
            /// </summary>
            bool _contextChanged;
            bool _isInBlockLabel;
            /// <summary>
            /// Paragraph tagged by the Map in the outline that contains the current paragraph. Null
            /// outside a map.
            /// </summary>
            Paragraph _mapParagraph;

            /// <summary>
            /// Finds the outline element by GUID. If its owner (Item1) is continuable, its
            /// continuation fields are refreshed. Nothing happens when nothing is found or the
            /// owner is not continuable.
            /// </summary>
            void UpdateContinuedTitles(string guid)
            {
                var tuple = DocParentElement.FindByGuid(DocManager.Active.Outline
                    , guid, DocManager.Active.Outline);

                if (tuple != null)
                {
                    var ownerOfTitle = tuple.Item1 as FSProDocument.IContinuableElement;
                    if (ownerOfTitle != null)
                    {
                        UpdateContinuedTitles(ownerOfTitle);
                    }
                }
            }

            void UpdateContinuedTitles(FSProDocument.IContinuableElement el)
            {
                foreach (var con in el.ContinuedElements)
                {
                    var r = con.GetAssociatedRange();
                    // Updates every field in each continuation's range, so they show the renamed
                    // title.
                    foreach (Microsoft.Office.Interop.Word.Field f in r.Fields)
                    {
                        f.Update();
                    }
                }
            }

            public void SetSelectedContext(Microsoft.Office.Interop.Word.Selection selection)
            {
                try
                {
                    // The argument is replaced by the live selection, so the value passed in
                    // matters only to the guards in WordHandler.SetSelectedContext.
                    selection = Globals.Application.Selection;
                    _originalSelection = selection.Range.Duplicate;
                    WordHandler.IsPendingSelectionChange = false;
                    WordHandler.IsInSelectionChange = true;
                    WordHandler.LogTiming("WSC Start");
                    _referenceRange = selection.Range.Duplicate;
                    _referenceRange.CollapseToStart();
                    WordHandler.LogTiming("Range copy available");
                    // Runs before the early returns, so block buttons are disabled even when the
                    // scan stops at the same paragraph.
                    Globals.Ribbon.DisableBlockButtons();
                    
                    // Staying in the same paragraph returns before any Last* field changes.
                    if (IsSameParagraph())
                        return;
                    
                    _styleName = selection.Range.GetStyleName();

                    if (_styleName != null)
                    {
                        Globals.Ribbon.UpdateStyleDisplay(_styleName);
                        WordHandler.LogTiming("WSC set style buttons");
                        Globals.Ribbon.SetStyleButtons(selection);

                        // Staying in the same cell updates only the style display and buttons. The
                        // previous context is kept.
                        if (IsSameCell())
                            return;

                        WordHandler.LogTiming("WSC start create new Context");
                        CreateContext();
                        DetermineMapInfo();
                        DetermineInfoType();

                        if (_styleName.Contains(StyleNames.BlockLabel.Name))
                        {
                            _currentContext.ElementTitle = Elements.Block.GetBlockLabel(_referenceRange);
                        }
                        WordHandler.LogTiming("WSC gotten context");
                        
                        // Validation and ribbon state are computed again only when the context
                        // differs or was forced by CreateContext.
                        if (_contextChanged ||
                            !_currentContext.SameAs(WordHandler.LastContext))
                        {
                            WordHandler.LogTiming("WSC start validations");
                            ValidationEngine.SetValid(_currentContext);
                            WordHandler.LogTiming("WSC start disabling buttons");
                            Globals.Ribbon.DisableByContext(_currentContext);
                            WordHandler.LogTiming("WSC changed by context");
                        }

                        // Detects a title edited before the cursor left it. Suppose a map title
                        // reading "Sales" is recorded as ElementTitle. The user types "Sales
                        // North" and moves to a Normal paragraph. The style differs, the old
                        // paragraph now gives "Sales North", and so the continued titles are
                        // refreshed.
                        if (WordHandler.LastContext != null &&
                            _styleName != WordHandler.LastContext.StyleName &&
                            WordHandler.LastParagraph != null) //changing between map, block label, or continue.
                        {
                            if (WordHandler.LastContext.StyleName == StyleNames.MapTitle)
                            {
                                string title = Elements.Map.GetMapTitle(WordHandler.LastParagraph.Range);
                                if (title != WordHandler.LastContext.ElementTitle &&
                                    _mapParagraph != null)
                                {
                                    string guid = DocTagger.GetGuid(WordHandler.LastParagraph);
                                    UpdateContinuedTitles(guid);
                                }
                            }
                            else if (WordHandler.LastContext.StyleName.Contains(StyleNames.BlockLabel.Name))
                            {
                                string title = Elements.Block.GetBlockLabel(WordHandler.LastParagraph.Range);
                                if (title != WordHandler.LastContext.ElementTitle)
                                {
                                    string guid = DocTagger.GetGuid(WordHandler.LastParagraph);
                                    UpdateContinuedTitles(guid);
                                }
                            }
                        }

                        // Kept for the next event. LastCell changes only inside a table. Outside a
                        // table LastTable becomes null, and IsSameCell checks the table before the
                        // cell.
                        WordHandler.LastContext = _currentContext;
                        WordHandler.LastParagraph = _referenceRange.Paragraphs[1];
                        if (_currentTable != null)
                            WordHandler.LastCell = _referenceRange.Cells[1];
                        WordHandler.LastTable = _currentTable;
                    }
                }
                catch (Exception ex)
                {
                    // Any failure clears all the previous-selection state, so the next event does
                    // a full scan.
                    WordHandler.LastCell = null;
                    WordHandler.LastContext = null;
                    WordHandler.LastTable = null;
                    WordHandler.LastParagraph = null;
                    LogHelper.Error("Exception during selection change", ex, true);
                }
                finally
                {
                    // Always clears the re-entrancy flag, even after an early return or an
                    // exception.
                    WordHandler.IsInSelectionChange = false;
                    if (_styleName != null)
                        WordHandler.LogTiming("WSC done");
                }
            }

            /// <summary>
            /// Compares the paragraph start positions. Moving from character 10 to 25 in a
            /// paragraph that starts at 0 gives 0 == 0, which counts as the same paragraph. If the
            /// stored paragraph can no longer be read, the catch clears it and returns false.
            /// </summary>
            bool IsSameParagraph()
            {
                try
                {
                    if (WordHandler.LastParagraph != null &&
                        WordHandler.LastParagraph.Range.Start
                        == _referenceRange.Paragraphs[1].Range.Start)
                    {
                        WordHandler.LogTiming("Paragraph same as last");
                        return true;
                    }
                }
                catch
                {
                    WordHandler.LastParagraph = null;
                    return false;
                }

                return false;
            }

            bool IsSameCell()
            {
                // Sets _currentTable, _currentCell and _isSameTable as side effects. CreateContext
                // uses them even when this method returns false.
                _currentTable = _referenceRange.Tables.Count > 0 ? _referenceRange.Tables[1] : null;
                
                try
                {
                    if (_currentTable != null &&
                        _referenceRange.Cells.Count > 0)
                    {
                        _currentCell = _referenceRange.Cells[1];
                        if (WordHandler.LastTable != null &&
                            WordHandler.LastTable.Range.Start == _referenceRange.Tables[1].Range.Start)
                        {
                            WordHandler.LogTiming("Table same as last");
                            // Same table but a different cell returns false, and CreateContext
                            // then copies the previous context.
                            _isSameTable = true;
                            if (WordHandler.LastCell != null &&
                                WordHandler.LastCell.Range.Start == _currentCell.Range.Start)
                            {
                                WordHandler.LogTiming("Cell same as last");
                                // Moves LastParagraph to the new paragraph in the same cell, so
                                // the next same-paragraph check compares against it.
                                WordHandler.LastParagraph = _referenceRange.Paragraphs[1];
                                return true;
                            }
                        }
                    }
                }
                catch (System.Runtime.InteropServices.COMException)
                {
                    // A COM failure makes the rest of the scan treat the selection as outside a
                    // table.
                    _currentTable = null;
                }

                return false;
            }

            void CreateContext()
            {
                // Within the same table, a copy of the previous Context is reused. Only the style,
                // row and column are refreshed, and LastContext keeps the style and title it had,
                // for the continued-title check in SetSelectedContext.
                if (_isSameTable && WordHandler.LastContext != null)
                {
                    _currentContext = WordHandler.LastContext.Copy();
                    _currentContext.StyleName = _styleName;
                    if (_currentContext.InBlock)
                    {
                        // The block label is taken to be the first cell of the first row of the
                        // outer table.
                        _currentBlockLabelCell = FSTools.GetOuterTable(_currentTable).Rows[1].Cells[1];
                    }
                    _currentContext.TableRow = _referenceRange.GetRowIndex();
                    _currentContext.TableColumn = _referenceRange.GetColumnIndex();
                    _contextChanged = true;
                }
                else
                {
                    // Defaults used outside tables: nesting level 0 and a header first row.
                    _currentContext = new Context
                    {
                        StyleName = _styleName,
                        TableLevel = 0,
                        IsFirstRowHeader = true
                    };

                    if (_currentTable != null)
                    {
                        WordHandler.LogTiming("WSC start getting block info");
                        _currentContext.InBlock = Elements.Block.NewIsInBlockTable(_currentTable, out _currentBlockLabelCell);
                        WordHandler.LogTiming("WSC finished getting block info");
                        _currentContext.TableLevel = _currentTable.NestingLevel;
                        _currentContext.TableRow = _currentCell.RowIndex;
                        _currentContext.TableColumn = _currentCell.ColumnIndex;
                        if (_currentContext.InBlock)
                        {
                            // Inside a block, a table can be inserted at nesting levels 1 to 3 and
                            // deleted only above level 1. At level 1, insert is allowed and delete
                            // is not.
                            _currentContext.CanInsertTable = (_currentContext.TableLevel < 4);
                            _currentContext.CanDeleteTable = (_currentContext.TableLevel > 1);
                        }
                    }
                }
            }

            void DetermineMapInfo()
            {
                // InMap starts from InBlock and becomes true if an enclosing Map is found in the
                // outline.
                _currentContext.InMap = _currentContext.InBlock;
                // The cursor is in the block label when its cell starts where the label cell
                // starts.
                _isInBlockLabel = _currentCell != null && _currentBlockLabelCell != null &&
                    _currentCell.Range.Start == _currentBlockLabelCell.Range.Start;
                FSProDocument fsProDoc = DocManager.Active.Outline;
                if (fsProDoc != null)
                {
                    // A temporary Block tagged with the current paragraph is used only as the
                    // search key for its parent Map.
                    var block = new FSProDocument.Block
                    {
                        Tag = _referenceRange.Paragraphs[1]
                    };
                    _mapParagraph = (fsProDoc.GetParentElement<FSProDocument.Map>(new TagComparer() , block)
                        ?.Tag) as Paragraph;
                    if (_mapParagraph != null) _currentContext.InMap = true;
                    if (_styleName == StyleNames.MapTitle.Name)
                    {
                        _currentContext.ElementTitle = Elements.Map.GetMapTitle(_referenceRange);
                    }
                }
            }

            /// <summary>
            /// Orders elements by the start position of their Paragraph tags. An element whose tag
            /// is missing or not a Paragraph sorts before the other element.
            /// </summary>
            class TagComparer : IComparer<DocElement>
            {
                public int Compare(DocElement x, DocElement y)
                {
                    Paragraph paragraphX;
                    if (x.Tag == null || !((paragraphX = x.Tag as Paragraph) != null))
                    {
                        return -1;
                    }
                    return paragraphX.Range.Start.CompareTo((y.Tag as Paragraph).Range.Start);
                }
            }

            void DetermineInfoType()
            {
                WordHandler.LogTiming("WSC start getting infoType");
                Paragraph paragraphForInfoType = null;
                // The info type comes from the label cell's first paragraph when the cursor is in
                // a block label, and from the map paragraph otherwise. When there is neither, the
                // type is Below.
                if (_isInBlockLabel)
                    paragraphForInfoType = _currentBlockLabelCell.Range.Paragraphs[1];
                else paragraphForInfoType = _mapParagraph;

                WordHandler.LogTiming("WSC start getting infoType from Paragraph");
                WordHandler.LogTiming("WSC getting Bookmarks");
                
                string id = null;
                if (paragraphForInfoType == null)
                    _currentContext.InfoType = InfoType.Below;
                else
                {
                    // ShowHidden makes hidden bookmarks visible in the collection, so tag
                    // bookmarks can be found. It is set back to false afterwards.
                    paragraphForInfoType.Range.Bookmarks.ShowHidden = true;
                    foreach (Bookmark bookmark in paragraphForInfoType.Range.Bookmarks)
                    {
                        // Takes the first bookmark that starts with the tagger prefix. The rest of
                        // its name is the id, so the prefix followed by abc gives abc. If no
                        // bookmark matches, id stays null when passed on.
                        if (bookmark.Name.StartsWith(DocTagger.BookmarkPrefix))
                        {
                            id = bookmark.Name.Substring(DocTagger.BookmarkPrefix.Length);
                            break;
                        }
                    }

                    _currentContext.InfoType = DocTagger.GetInfoType(id);
                    paragraphForInfoType.Range.Bookmarks.ShowHidden = false;
                }
                    

                WordHandler.LogTiming("WSC end getting infoType");
            }
        }

        /// <summary>
        /// Takes a label for a timing point. The body is empty, so calls to it do no work.
        /// </summary>
        static void LogTiming(string s)
        {
        }
    }
}
