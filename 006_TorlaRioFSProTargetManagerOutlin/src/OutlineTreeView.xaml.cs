/*
 * Fills a WPF TreeView from a tree of ITreeElement nodes and leaves the real work to its owner
 * through events: navigation, information-type change, deletion and drops each raise one. The
 * constructor translates the context menu headers once and builds the information-type submenu
 * from the static list, putting each InfoType in the item's Tag. Drag state lives in two fields:
 * the pointer position recorded while the left button is up, and the last node dragged over, which
 * the drop handler uses as the target and then clears. Target tagging passes the node, the target
 * manager and the target filter to a popup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TorlaRio.Core.Helpers;
using TorlaRio.Core.I18n;
using TorlaRio.FSPro.Domain;
using TorlaRio.FSPro.Enums;
using TorlaRio.FSPro.UI;

namespace TorlaRio.FSPro.TargetManagerOutline
{
    /// <summary>
    /// The document tree of the Outline: shows each element with its icon, target badges and the
    /// hidden mark, navigates on double-click, moves elements by drag and drop, and from the
    /// context menu changes the information type, deletes, or tags the element with targets.
    /// </summary>
    public partial class OutlineTreeView : UserControl
    {
        /// <summary>
        /// The information types offered in the context menu, as in DragDropOutlinePane.
        /// </summary>
        private static readonly InfoType[] _infoTypes =
        {
            InfoType.Undefined, InfoType.Procedure, InfoType.Process, InfoType.Principle, InfoType.Concept, InfoType.Structure,
            InfoType.Fact, InfoType.CategoryA, InfoType.CategoryB, InfoType.CategoryC, InfoType.CategoryD
        };

        /// <summary>
        /// Position in tree coordinates, refreshed on every mouse move while the left button is up,
        /// so once the button is pressed it holds the point where the drag began.
        /// </summary>
        private Point _dragStart;
        /// <summary>
        /// The node whose append marker is shown; DragOver sets it and Drop uses it as the target
        /// and then clears it.
        /// </summary>
        private FsproDocumentTreeElement _lastDraggedOverObject;

        public event ElementDropped ElementDropped;
        public event ElementClicked ElementNavigated;
        public event InfotypeChangeHandler InfoTypeChange;
        public event DeleteElementEventHandler DeleteElementClicked;

        public ITargetManager TargetManager { get; set; }

        public ITargetFilter TargetFilter { get; set; }

        public OutlineTreeView()
        {
            InitializeComponent();
            // Each top-level item's Name builds its translation key, with the header from the
            // markup as the fallback text.
            var menu = (ContextMenu)Resources["ElementContext"];
            foreach (MenuItem item in menu.Items)
                item.Header = TranslationHelper.GetTranslation("Controls.ContextMenu." + item.Name, item.Header.ToString());
            // First throws if the menu has no item named mnuInfoType.
            var infoTypeMenu = menu.Items.OfType<MenuItem>().First(m => m.Name == "mnuInfoType");
            foreach (InfoType infoType in _infoTypes)
            {
                // InfoType_Clicked reads the Tag back and sends its ToString, which is the enum
                // member's name.
                var item = new MenuItem { Header = EnumTranslator.GetEnumText(infoType), Tag = infoType };
                item.Click += InfoType_Clicked;
                infoTypeMenu.Items.Add(item);
            }
        }

        /// <summary>
        /// Highlights the element whose id is the bookmark's, and no other.
        /// </summary>
        public void HighlightByBookmark(string bookmark)
        {
            // Every element is assigned, so a previous highlight is cleared in the same pass.
            foreach (ITreeElement el in AllElements())
                el.IsHighlighted = el.Guid == bookmark;
        }

        public void UnhighlightAllElements()
        {
            foreach (ITreeElement el in AllElements())
                el.IsHighlighted = false;
        }

        private IEnumerable<ITreeElement> AllElements()
        {
            // Depth-first walk with an explicit stack and no recursion; if ItemsSource is null or
            // not an IEnumerable<ITreeElement>, nothing is yielded.
            var pending = new Stack<ITreeElement>((tvwDoc.ItemsSource as IEnumerable<ITreeElement>) ?? Enumerable.Empty<ITreeElement>());
            while (pending.Count > 0)
            {
                ITreeElement el = pending.Pop();
                yield return el;
                foreach (ITreeElement child in el.Children)
                    pending.Push(child);
            }
        }

        private void NavigateTo(FsproDocumentTreeElement el)
        {
            if (el?.DocElement == null) return;
            // The node is selected before the event is raised.
            el.IsSelected = true;
            ElementNavigated?.Invoke(el.DocElement);
        }

        private void treeViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The event bubbles through every ancestor item; only the selected one navigates.
            var treeViewItem = (TreeViewItem)sender;
            if (treeViewItem.IsSelected)
            {
                NavigateTo(treeViewItem.DataContext as FsproDocumentTreeElement);
                e.Handled = true;
            }
        }

        private void mnuNavigateTo_Click(object sender, RoutedEventArgs e)
        {
            NavigateTo(((MenuItem)sender).DataContext as FsproDocumentTreeElement);
        }

        private void InfoType_Clicked(object sender, RoutedEventArgs e)
        {
            var item = (MenuItem)sender;
            var el = item.DataContext as FsproDocumentTreeElement;
            if (el?.DocElement == null) return;
            el.IsSelected = true;
            // The handler runs before RefreshImage, so the icon shows the type the handler has
            // just set.
            InfoTypeChange?.Invoke(this, new UI.InfotypeChangeEventArgs(item.Tag.ToString(), el.DocElement));
            el.RefreshImage();
        }

        private void mnuDelete_Click(object sender, RoutedEventArgs e)
        {
            var el = ((MenuItem)sender).DataContext as FsproDocumentTreeElement;
            // The node leaves the tree only when the handler answers that the element was deleted.
            if (el?.DocElement == null || DeleteElementClicked == null || !DeleteElementClicked(el.DocElement)) return;
            // Top-level nodes have no Parent and are removed from the ItemsSource list, which must
            // then be an IList<ITreeElement>.
            var siblings = el.Parent != null ? el.Parent.Children : (IList<ITreeElement>)tvwDoc.ItemsSource;
            siblings.Remove(el);
        }

        private void mnuTargets_Click(object sender, RoutedEventArgs e)
        {
            var el = ((MenuItem)sender).DataContext as FsproDocumentTreeElement;
            // Without a target manager the menu item does nothing.
            if (el == null || TargetManager == null) return;
            tagTargetsPopup.TargetManager = TargetManager;
            tagTargetsPopup.TargetFilter = TargetFilter;
            tagTargetsPopup.TreeElement = el;
            tagTargetsPopup.Open();
        }

        private void element_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // While the button is up, only the drag origin is updated.
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                _dragStart = e.GetPosition(tvwDoc);
                return;
            }
            // The drag starts once the pointer passes the system minimum on either axis; with
            // minimums of 4, a move of (3, 1) is ignored and a move of (5, 0) starts it.
            Vector moved = e.GetPosition(tvwDoc) - _dragStart;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;
            var panel = (FrameworkElement)sender;
            // The node itself is the drag payload; DoDragDrop does not return until the drag ends.
            if (panel.DataContext is FsproDocumentTreeElement)
                DragDrop.DoDragDrop(panel, panel.DataContext, DragDropEffects.Move);
        }

        private void element_DragOver(object sender, DragEventArgs e)
        {
            // The previous marker is hidden first, so only one marker shows at a time.
            if (_lastDraggedOverObject != null)
                _lastDraggedOverObject.AppendVisibility = Visibility.Hidden;
            // The node comes from the element's Tag, not from its DataContext.
            _lastDraggedOverObject = ((FrameworkElement)sender).Tag as FsproDocumentTreeElement;
            if (_lastDraggedOverObject != null && e.Data.GetDataPresent(typeof(FsproDocumentTreeElement)))
                _lastDraggedOverObject.AppendVisibility = Visibility.Visible;
        }

        private void tvwDoc_Drop(object sender, DragEventArgs e)
        {
            try
            {
                var dropped = e.Data.GetData(typeof(FsproDocumentTreeElement)) as FsproDocumentTreeElement;
                // A node dropped onto itself is ignored.
                if (dropped != null && _lastDraggedOverObject != null && dropped != _lastDraggedOverObject)
                    ElementDropped?.Invoke(dropped, _lastDraggedOverObject);
            }
            catch (Exception ex)
            {
                // An exception from a drop handler is logged here and does not propagate.
                LogHelper.Error("Cannot drop item", ex, true);
            }
            finally
            {
                // Runs even when the handler throws, so no marker is left visible and the next
                // drag starts with no target.
                if (_lastDraggedOverObject != null)
                    _lastDraggedOverObject.AppendVisibility = Visibility.Hidden;
                _lastDraggedOverObject = null;
            }
        }
    }
}
