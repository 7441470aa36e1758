/*
 * Shows a document's outline in an Office custom task pane docked on the left of that document's
 * window, and turns the outline's user actions into edits of the Word document. MakeControl builds
 * a WPF Outline control inside an ElementHost, wraps it in a WinForms UserControl, and subscribes
 * to the outline's events. Create adds that control to the shared static Panes collection. Most
 * public members forward to the outline and do nothing until it exists, so CheckCreated or
 * UpdateTitle must run first, and Panes must be assigned before then. Delete requests are routed
 * by element type to helpers that work out the Word range to remove from title styles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Core;
using Microsoft.Office.Tools;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using TorlaRio.FSPro.TargetManagerOutline;
using TorlaRio.FSPro.Store;
using TorlaRio.FSPro.UI;
using TorlaRio.FSPro.Validations;
using TorlaRio.FSPro.Domain;

using IE = TorlaRio.FSPro.Word.Elements;
using TorlaRio.FSPro.Enums;
using TorlaRio.Core.Helpers;


namespace TorlaRio.FSPro.Word.Domain
{
    /// <summary>
    /// The Outline on the left that is displayed in Classic Mode and can be opened in 
    /// Assisted Mode.
    /// </summary>
    public class OutlinePane
    {
        /// <summary>
        /// The document this pane belongs to. Its Doc.Name picks the window in GetWindow, its
        /// Outline is re-fed in UpdateTitle, and it is compared with DocManager.Active when the
        /// pane is hidden.
        /// </summary>
        readonly DocState State;

        /// <summary>
        /// The WPF outline built by MakeControl. It is null until the first Create, and every
        /// forwarding member checks for that.
        /// </summary>
        Outline OutlineNew;

        #region The Pane
        /// <summary>
        /// Assigned only in Create; members that read it directly need CheckCreated to have run
        /// first.
        /// </summary>
        CustomTaskPane Pane;

        /// <summary>
        /// Reads false while no outline exists, and writes are dropped until one is created;
        /// ShowHiddenTextEnabled and IsUpdating follow the same rule.
        /// </summary>
        public bool ShowAllEnabled
        {
            get
            {
                return OutlineNew != null && OutlineNew.ShowAllEnabled;
            }
            set
            {
                if (OutlineNew == null)
                {
                    return;
                }
                OutlineNew.ShowAllEnabled = value;
            }
        }

        public bool ShowHiddenTextEnabled
        {
            get
            {
                return OutlineNew != null && OutlineNew.ShowHiddenTextEnabled;
            }
            set
            {
                if (OutlineNew == null)
                {
                    return;
                }
                OutlineNew.ShowHiddenTextEnabled = value;
            }
        }

        /// <summary>
        /// Shared by all instances; Create adds to it and Close removes from it, so it must be set
        /// before any pane is created.
        /// </summary>
        public static CustomTaskPaneCollection Panes { get; set; }

        public UserControl Host { get; private set; }

        public OutlinePane(DocState state)
        {
            this.State = state;
        }

        /// <summary>
        /// True only while the Visible setter runs, so Pane_VisibleChanged can tell a change made
        /// in code from the user closing the pane.
        /// </summary>
        bool changingVisible = false;

        public bool Visible
        {
            get { return Pane.Visible; }
            set
            {
                // SetPaneVisible catches its own exceptions, so the flag is always reset after the
                // call.
                changingVisible = true;
                SetPaneVisible(value);
                changingVisible = false;
            }
        }

        public bool IsUpdating
        {
            get
            {
                return OutlineNew != null && OutlineNew.IsUpdating;
            }
            set
            {
                if (OutlineNew == null)
                {
                    return;
                }
                OutlineNew.IsUpdating = value;
                // Repaints the WinForms host after the outline's updating state changes.
                Host.Update();
            }
        }

        /// <summary>
        /// Host and OutlineNew are both assigned in the same MakeControl call, so a non-null Host
        /// also means the outline exists.
        /// </summary>
        public bool IsInitialized { get { return Host != null; } }


        /// <summary>
        /// Creates the pane lazily, so repeated calls build it only once.
        /// </summary>
        public void CheckCreated()
        {
            if (IsInitialized)
            {
                return;
            }
            Create();
        }


        /// <summary>
        /// Removes the pane from the shared collection but leaves the fields set. It returns early
        /// if the outline was never built.
        /// </summary>
        public void Close()
        {
            if (OutlineNew == null)
            {
                return;
            }

            if (Pane != null)
            {
                Panes.Remove(Pane);
            }
        }

        void Create()
        {
            // Any existing pane is removed before a replacement is added, so a document never gets
            // two outline panes from this instance.
            Close();
            string title = Translations.Outline.Text;
            Host = MakeControl();
            // GetWindow uses LINQ First, which throws InvalidOperationException if no open window
            // shows a document with State.Doc's name.
            Pane = Panes.Add(Host, title, GetWindow());
            Pane.DockPosition = MsoCTPDockPosition.msoCTPDockPositionLeft;
            Pane.Visible = true;
            Pane.Width = 345;

            Pane.VisibleChanged += new EventHandler(Pane_VisibleChanged);
        }

        /// <summary>
        /// Rebuilds the pane so its title is read again from the current translation. Visibility
        /// and dock position are captured before Close, because Create always shows the pane docked
        /// left.
        /// </summary>
        public void UpdateTitle()
        {
            if (OutlineNew == null)
            {
                return;
            }

            bool wasVisible = Visible;
            MsoCTPDockPosition oldDockPosition = Pane.DockPosition;

            Close();
            Create();

            // Goes through the Visible setter, so hiding the rebuilt pane here does not tell the
            // ribbon the outline was closed.
            Visible = wasVisible;
            Pane.DockPosition = oldDockPosition;

            // The new outline control starts without content, so the document and its errors are
            // loaded into it again.
            SetDocument(State.Outline);
            UpdateErrors();
        }

        public void SetDocument(FSProDocument doc)
        {
            if (OutlineNew != null)
                OutlineNew.SetDocument(doc);
        }

        public void SelectByBookmark(string bookmark)
        {
            if (OutlineNew != null)
                OutlineNew.SelectByBookmark(bookmark);
        }


        public void UnhighlightAllElements()
        {
            if (OutlineNew != null)
                this.OutlineNew.UnhighlightAllElements();
        }

        public void UpdateErrors()
        {
            if (OutlineNew != null)
                this.OutlineNew.UpdateErrors();
        }

        public void SetOutlineDirty(bool dirty)
        {
            if (OutlineNew != null)
                OutlineNew.SetOutlineDirty(dirty);
        }

        #endregion

        #region Events

        /// <summary>
        /// Refreshes the active document's UI on every visibility change. The ribbon is told the
        /// outline is closed only when the pane became hidden outside the Visible setter and this
        /// pane's document is the active one; for example, when the user clicks the pane's close
        /// button, but not when code sets Visible to false.
        /// </summary>
        void Pane_VisibleChanged(object sender, EventArgs e)
        {
            if (DocManager.Active != null)
            {
                DocManager.Active.UpdateUI();

                if (!changingVisible && !Pane.Visible && State == DocManager.Active)
                {
                    Globals.Ribbon.SetOutlineClosed();
                }
            }
        }


        /// <summary>
        /// Skips the assignment when the value is unchanged. A failure is reported through
        /// Globals.HandleError instead of being rethrown.
        /// </summary>
        void SetPaneVisible(bool value)
        {
            try
            {
                if (Pane.Visible == value)
                {
                    return;
                }

                Pane.Visible = value;
            }
            catch (Exception ex)
            {
                Globals.HandleError("Set Outline Visible", ex);
            }
        }

        /// <summary>
        /// Needs DocManager.Active to be non-null, since the outline takes its target manager and
        /// filter from it. The tree is looked up by the name "treeView" inside the outline control.
        /// </summary>
        UserControl MakeControl()
        {
            var host = new ElementHost();


            OutlineNew = new Outline();
            OutlineNew.TargetManager = DocManager.Active.TargetManager;
            OutlineNew.TargetsFilter = DocManager.Active.TargetFilter;
            OutlineNew.ShowAll += OutlineNew_ShowAll;
            OutlineNew.HiddenText += OutlineNew_HiddenText;

            var tree = (OutlineTreeView)OutlineNew.FindName("treeView");
            tree.ElementDropped += Outline_ElementDropped;
            tree.ElementNavigated += Outline_ElementNavigated;

            OutlineNew.RefreshClicked += Outline_RefreshClicked;
            OutlineNew.Loaded += Outline_Loaded;
            OutlineNew.DeleteElementClicked += Outline_DeleteElement;
            OutlineNew.InfoTypeChange += Outline_InfoTypeChange;

            host.Child = OutlineNew;
            host.Dock = DockStyle.Fill;

            // A WinForms UserControl with 5-pixel padding wraps the ElementHost, which fills it.
            var userCtl = new UserControl();
            userCtl.BackColor = System.Drawing.SystemColors.Control;
            userCtl.Controls.Add(host);
            userCtl.Dock = DockStyle.Fill;
            userCtl.Padding = new Padding(5);

            userCtl.Load += new EventHandler(UserCtl_Load);

            return userCtl;
        }

        /// <summary>
        /// Turns off Word's Show All in the active document's window.
        /// </summary>
        void OutlineNew_ShowAll(object sender, EventArgs e)
        {
            Globals.GetActiveDocument().ActiveWindow.View.ShowAll = false;
        }

        /// <summary>
        /// Turns off hidden-text display in the active window, then has DocState recheck text
        /// visibility.
        /// </summary>
        void OutlineNew_HiddenText(object sender, EventArgs e)
        {
            Globals.GetActiveDocument().ActiveWindow.View.ShowHiddenText = false;
            DocState.CheckTextVisibility();
        }



        void Outline_ElementDropped(ITreeElement source, ITreeElement target)
        {
            // Runs the move as a guarded "Move" action. If hidden text is not shown, it is
            // switched on around FSTools.MoveElement and switched off again afterwards, so the
            // user's setting ends as it began.
            ExecutionGuard.Instance.ExecuteGuardedAction("Move", delegate
            {
                var startShowHiddenText = Globals.GetActiveDocument().ActiveWindow.View.ShowHiddenText;

                if (!startShowHiddenText)
                {
                    Globals.GetActiveDocument().ActiveWindow.View.ShowHiddenText = true;
                }

                FSTools.MoveElement(source, target);

                if (!startShowHiddenText)
                {
                    Globals.GetActiveDocument().ActiveWindow.View.ShowHiddenText = false;
                }
            }, null, true, false, true);

        }


        void UserCtl_Load(object sender, EventArgs e)
        {
            Core.UI.WindowFocuser.DoEvents();
        }

        /// <summary>
        /// Switches the loaded WPF control to software-only rendering, then processes pending
        /// window messages.
        /// </summary>
        void Outline_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            var userControl = (System.Windows.Controls.UserControl)sender;
            Core.UI.WindowFocuser.SetSoftwareOnlyRendering(userControl);
            Core.UI.WindowFocuser.DoEvents();
        }

        void Outline_InfoTypeChange(object sender, UI.InfotypeChangeEventArgs eventArgs)
        {
            // If the element has no Word range, nothing changes.
            var range = DocReader.GetRange(eventArgs.Element);
            if (range == null)
            {
                return;
            }

            FSTools.ChangeInfoType(eventArgs.Infotype, range, eventArgs.Element);
        }

        void Outline_InfoTypeSelected(string infotype)
        {
            FSTools.ChangeInfoType(infotype);
        }

        Window GetWindow()
        {
            return Globals.Application.Windows.Cast<Window>().First(x => x.Document.Name == State.Doc.Name);
        }

        void Outline_ElementNavigated(DocElement el)
        {
            DocReader.NavigateTo(el);
        }

        void Outline_ElementCopied(DocElement el)
        {
            var paragraph = el.Tag as Paragraph;
            if (paragraph == null)
            {
                return;
            }
            IE.ClipboardHelper.CopyElementToClipboard(paragraph.Range);
        }

        void Outline_RefreshClicked(object sender, EventArgs e)
        {
            // Asks the active document to rebuild its outline.
            DocManager.Active.UpdateOutline(true, true);
        }  

        /// <summary>
        /// Tables inside the element's range are deleted first, and then the range itself. ToList
        /// copies the tables before any is deleted, so the loop does not walk a collection that is
        /// changing.
        /// </summary>
        void DeleteTable(FSProDocument.Table table)
        {
            var range = table.GetAssociatedRange();
            if (range == null)
            {
                return;
            }

            if (range.Tables != null)
                foreach (Table childTable in range.Tables.Cast<Table>().ToList())
                    childTable.Delete();

            range.TryDeleteRange();
        }

        void DeleteBlock(FSProDocument.Block block)
        {
            var range = block.GetAssociatedRange();
            // Block content can be wider than the Block Range and we just
            // want to delete the Block Range, so we remove the white column here
            // and delete the range outside of it here.
            range = TorlaRio.FSPro.Word.Elements.Block.GetBlockRange(range);
            TorlaRio.FSPro.Word.Elements.Block.Delete(range);
        }

        void DeleteMap(FSProDocument.Map map)
        {
            // GetMapRange widens the element range using the MapTitle style. If the paragraph
            // after the map holds only a form-feed character and its paragraph mark, the range is
            // extended by one paragraph so it is deleted with the map. Any exception from that
            // check is ignored, and the map is deleted anyway.
            var mapRng = map.GetAssociatedRange();
            mapRng = IE.Map.GetMapRange(mapRng, StyleNames.MapTitle);
            try
            {
                var newRange = mapRng.Next(WdUnits.wdParagraph);
                if (newRange.Text == "\f\r")
                {
                    mapRng.MoveEnd(WdUnits.wdParagraph);
                }
            }
            catch
            {
            }
            DocManager.DeleteAndUpdate(mapRng, Headings.MapTitle);
        }

        /// <summary>
        /// Deletes all content from the start of the source to the target.
        /// If the target's style is a part, chapter, or section type,
        /// then we delete everything up to before the target style
        /// else we delete everything up to and including the target style.
        /// </summary>
        void DeleteRange(Range elementRange, Range endRange)
        {
            if (endRange != null)
            {
                // Deletes nothing unless the end offset is past 0 and past the element's start.
                var endOffset = endRange.End;
                if (endOffset > 0)
                {
                    var startOffset = elementRange.Start;
                    if (endOffset - startOffset > 0)
                    {
                        // A collapsed range at the end offset is used to test the text and style
                        // found exactly there. For example, with the start at 100 and the end at
                        // 250: if a section title begins at 250, the range 100–249 is deleted and
                        // the title is kept; otherwise the range 100–250 is deleted.
                        var range = elementRange.Document.Range(endOffset, endOffset);

                        Range rangeToDelete;

                        if (!string.IsNullOrWhiteSpace(range.Text)
                            && range.IsOneOfStyles(StyleNames.ChapterTitle,
                            StyleNames.MapTitle,
                            StyleNames.MapTitleContinued,
                            StyleNames.PartTitle,
                            StyleNames.PublicationTitle,
                            StyleNames.SectionTitle))
                        {
                            // Don't delete style if it is a title
                            rangeToDelete = elementRange.Document.Range(startOffset, endRange.End - 1);
                        }
                        else
                        {
                            rangeToDelete = elementRange.Document.Range(elementRange.Start, endRange.End);
                        }

                        rangeToDelete.TryDeleteRange();
                    }
                }
            }
            else
            {
                // With no end range, the deletion starts at the element's start offset.
                var range = elementRange.Document.Range(elementRange.Start);
                range.TryDeleteRange();
            }
        }

        /// <summary>
        /// A section runs until the nearest publication, part, chapter or section title that
        /// FindNearest returns, and DeleteRange then removes it up to that point.
        /// </summary>
        void DeleteSection(FSProDocument.Section section)
        {
            var sectionRng = section.GetAssociatedRange();
            sectionRng = IE.Map.GetMapRange(sectionRng, StyleNames.SectionTitle);

            var endRange = sectionRng.FindNearest(false, false, true, null,
                StyleNames.PublicationTitle,
                StyleNames.PartTitle,
                StyleNames.ChapterTitle,
                StyleNames.SectionTitle);

            DeleteRange(sectionRng, endRange);
        }


        /// <summary>
        /// Section titles are not a stopping point, so the sections inside a chapter are deleted
        /// with it.
        /// </summary>
        void DeleteChapter(FSProDocument.Chapter chapter)
        {
            var chapterRng = chapter.GetAssociatedRange();
            chapterRng = IE.Map.GetMapRange(chapterRng, StyleNames.ChapterTitle);

            var endRange = chapterRng.FindNearest(false, false, true,
                StyleNames.PartTitle,
                StyleNames.ChapterTitle,
                StyleNames.PublicationTitle);


            DeleteRange(chapterRng, endRange);
        }

        /// <summary>
        /// Stops only at the next publication title, so all parts, chapters and sections inside go
        /// with the publication. The title range itself is then deleted too, including when no
        /// later publication title is found.
        /// </summary>
        void DeletePublication(FSProDocument.Publication publication)
        {
            var pubRng = publication.GetAssociatedRange();
            pubRng = IE.Map.GetMapRange(pubRng, StyleNames.PublicationTitle);
            if (pubRng != null)
            {
                var endRange = pubRng.FindNearest(false, false, true, StyleNames.PublicationTitle);
                if (endRange != null)
                {
                    DeleteRange(pubRng, endRange);
                }
                pubRng.TryDeleteRange();
            }
        }

        /// <summary>
        /// Stops at the next part or publication title, so the chapters and sections inside the
        /// part are deleted with it, followed by the part's title range.
        /// </summary>
        void DeletePart(FSProDocument.Part part)
        {
            var partRng = part.GetAssociatedRange();
            partRng = IE.Map.GetMapRange(partRng, StyleNames.PartTitle);
            if (partRng != null)
            {
                var endRange = partRng.FindNearest(false, false, true, StyleNames.PartTitle, StyleNames.PublicationTitle);
                if (endRange != null)
                {
                    DeleteRange(partRng, endRange);
                }
                partRng.TryDeleteRange();
            }
        }

        /// <summary>
        /// Selects the element's range first, then dispatches on the element's runtime type. It
        /// returns true when a handler ran. It returns false for other element types, and also when
        /// an exception occurs, which is logged and reported to the user in a dialog.
        /// </summary>
        bool Outline_DeleteElement(DocElement el)
        {
            try
            {
                Range range = el.GetAssociatedRange();
                range.Select();

                if (el is FSProDocument.Table)
                {
                    FSProDocument.Table table = (FSProDocument.Table)el;
                    DeleteTable(table);
                } else if (el is FSProDocument.Block)
                {
                    FSProDocument.Block block = (FSProDocument.Block)el;
                    DeleteBlock(block);
                }
                else if (el is FSProDocument.Map)
                {
                    FSProDocument.Map map = (FSProDocument.Map)el;
                    DeleteMap(map);
                }
                else if (el is FSProDocument.Publication)
                {
                    FSProDocument.Publication publication = (FSProDocument.Publication)el;
                    DeletePublication(publication);
                }
                else if (el is FSProDocument.Part)
                {
                    FSProDocument.Part part = (TorlaRio.FSPro.Store.FSProDocument.Part)el;
                    DeletePart(part);
                }
                else if (el is FSProDocument.Chapter)
                {
                    FSProDocument.Chapter chapter = (TorlaRio.FSPro.Store.FSProDocument.Chapter)el;
                    DeleteChapter(chapter);
                }
                else if (el is FSProDocument.Section)
                {
                    FSProDocument.Section section = (TorlaRio.FSPro.Store.FSProDocument.Section)el;
                    DeleteSection(section);
                }
                else
                {
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Error("Failed to delete element", ex, true);
                DlgMessages.DeleteElementError.Show();
            }
            return false;
        }
        #endregion
    }
}
