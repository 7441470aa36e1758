/*
 * A WPF user control that shows an FSProDocument as a tree built by FsproDocumentTreeViewHandler.
 * The host calls SetDocument to fill the tree and then UpdateErrors, which loads the handler's
 * validation errors and selects the first one, whose row the user can step through with the
 * previous and next buttons. Context-menu, keyboard and double-click actions (info-type change,
 * navigate, copy, delete, refresh) are mostly passed to the host as events rather than applied
 * here. Dragging a row starts a WPF drag; the row DragOver handler tracks the hovered target in
 * _lastDraggedOverObject and _dragging, and tvwDoc_Drop reads and resets both.
 */
using TorlaRio.Core.Helpers;
using TorlaRio.Core.I18n;
using TorlaRio.Core.Store;
using TorlaRio.Core.UI;
using TorlaRio.FSPro.Enums;
using TorlaRio.FSPro.Store;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ValidationError = TorlaRio.FSPro.Store.ValidationError;

namespace TorlaRio.FSPro.UI
{
    /// <summary>
    /// Interaction logic for DragDropOutlinePane.xaml
    /// </summary>
    public partial class DragDropOutlinePane : UserControl, INPCExternal, INotifyPropertyChanged
    {
        /// <summary>
        /// Maps context-menu item names to info types; the constructor uses it to pick enum
        /// translations for menu headers, and InfoType_Clicked uses it to ignore any item whose
        /// name is missing.
        /// </summary>
        private static Dictionary<string, InfoType> _menuMap = new Dictionary<string, InfoType>()
        {
            { "mnuConcept", InfoType.Concept },
            { "mnuFact", InfoType.Fact },
            { "mnuPrinciple", InfoType.Principle },
            { "mnuProcedure", InfoType.Procedure },
            { "mnuProcess", InfoType.Process },
            { "mnuStructure", InfoType.Structure },
            { "mnuUndefined", InfoType.Undefined },
            { "mnuCategoryA", InfoType.CategoryA },
            { "mnuCategoryB", InfoType.CategoryB },
            { "mnuCategoryC", InfoType.CategoryC },
            { "mnuCategoryD", InfoType.CategoryD }
        };

        /// <summary>
        /// Raised with the dragged tree element and the row it was dropped on, only when they
        /// differ.
        /// </summary>
        public event ElementDropped ElementDropped;
        public event ElementClicked ElementNavigated;
        public event ElementClicked ElementCopied;
        public event EventHandler RefreshClicked;
        public event PropertyChangedEventHandler PropertyChanged;
        public event InfotypeChangeHandler InfoTypeChange;
        public event DeleteElementEventHandler DeleteElementClicked;
        public FSProDocument Doc { get; private set; }
        public ITreeViewHandler TreeViewHandler { get; private set; }
        /// <summary>
        /// Set from the selected DocElement: its error message if it has errors, else its type name
        /// and content.
        /// </summary>
        public string Message { get; private set; }
        /// <summary>
        /// Set from the selected tree element's own Message, whatever its concrete type.
        /// </summary>
        public string NewMessage { get; private set; }
        public int ErrorIndex { get; private set; }
        /// <summary>
        /// Changed only through SetOutlineDirty, which also raises the change notification.
        /// </summary>
        public bool OutlineDirty { get; private set; }

        private ValidationError MyError;

        /// <summary>
        /// ErrorIndex is one-based for display. With three errors and value Errors[1], the index is
        /// 1, so ErrorIndex becomes 2, HasPrevious is true and HasNext is true (1 &lt; 2). A null
        /// value gives ErrorIndex 0 and both flags false.
        /// </summary>
        public ValidationError Error
        {
            get { return MyError; }
            set
            {
                MyError = value;
                var oldErrorIndex = value == null ? 0 : Errors.IndexOf(value);
                this.Set(x => x.ErrorIndex, value == null ? 0 : oldErrorIndex + 1);
                this.Set(x => x.HasPrevious, value != null && oldErrorIndex > 0);
                this.Set(x => x.HasNext, value != null && oldErrorIndex < Errors.Count - 1);

                if (value != null)
                {
                    // Looks up the tree element for the error; the updating label is shown while
                    // selection changes.
                    var treeElement = (TreeViewHandler as FsproDocumentTreeViewHandler).GetElement(value);
                    IsUpdating = true;

                    if (treeElement != null)
                    {
                        treeElement.IsSelected = true;
                    }

                    IsUpdating = false;

                    // bring into view
                    if (_makeErrorNodeVisible)
                    {
                        // ContainerFromItem returns null when the generator has no container for
                        // the element, and then nothing is scrolled.
                        var tvItem = this.tvwDoc.ItemContainerGenerator.ContainerFromItem(treeElement) as TreeViewItem;
                        if (tvItem != null)
                            tvItem.BringIntoView();
                    }
                }
            }
        }

        public List<ValidationError> Errors { get; private set; }
        /// <summary>
        /// HasPrevious and HasNext are recomputed only by the Error setter.
        /// </summary>
        public bool HasPrevious { get; private set; }
        public bool HasNext { get; private set; }
        public bool IsUpdating
        {
            // Reads IsVisible, so the result is also false while the control itself is hidden.
            get { return this.lblUpdating.IsVisible; }
            set
            {
                this.lblUpdating.Visibility = VisConverter.VisibilityValue(value);
            }
        }


        /// <summary>
        /// The handler is created before InitializeComponent so the tree has a handler when the
        /// XAML is loaded.
        /// </summary>
        public DragDropOutlinePane()
        {
            this.TreeViewHandler = new FsproDocumentTreeViewHandler();
            this.InitializeComponent();

            //render translations
            foreach (var item in (this.tvwDoc.Resources["InfoTypeContext"] as ContextMenu).Items)
            {
                // Items that are not MenuItems, such as separators, are skipped. Info-type items
                // get the translated enum text; all other items are looked up under
                // "Controls.ContextMenu." plus their name, with the current header as the
                // fallback.
                MenuItem mnuItem = item as MenuItem;
                if (mnuItem != null)
                    if (_menuMap.ContainsKey(mnuItem.Name))
                        mnuItem.Header = EnumTranslator.GetEnumText<InfoType>(_menuMap[mnuItem.Name]);
                    else
                        mnuItem.Header = TranslationHelper.GetTranslation("Controls.ContextMenu." + mnuItem.Name, mnuItem.Header.ToString());
            }

            // The control is its own binding source, so XAML bindings read Message, Errors, Error
            // and the visibility properties from here.
            this.DataContext = this;
            UITranslator.TranslateUC(this);

            UITranslator.TranslateUCControl(this, this.RunErrors);

            SetEventhandlers();

            this.txtRefresh.Text = TranslationHelper.GetTranslation("Controls.DragDropOutlinePane.txtRefresh", this.txtRefresh.Text);
        }
        

        /// <summary>
        /// Pairs a display label with a numeric collapse level.
        /// </summary>
        private class CollapseLevel
        {
            public CollapseLevel(string displayText, int level)
            {
                this.DisplayText = displayText;
                this.Level = level;
            }
            public string DisplayText { get; set; }
            public int Level { get; set; }
        }

        List<CollapseLevel> _collapseLevels = new List<CollapseLevel>()
        {
            new CollapseLevel("Expand All", 10),
            new CollapseLevel("Collapse to Map", 4),
            new CollapseLevel("Collapse to Block",5)
        };

        private void SetEventhandlers()
        { }

        /// <summary>
        /// Saves the vertical scroll offset of the tree's inner ScrollViewer (found as the first
        /// child of the first child) before the handler rebuilds the tree, and restores it at the
        /// end so that reloading keeps the user's position.
        /// </summary>
        public void SetDocument(FSProDocument doc)
        {
            ScrollViewer sv = null;
            double vOffset = 0;

            System.Windows.DependencyObject treeViewBorder = VisualTreeHelper.GetChild(this.tvwDoc, 0);
            if (treeViewBorder != null)
            {
                sv = VisualTreeHelper.GetChild(treeViewBorder, 0) as ScrollViewer;
                if (sv != null)
                    vOffset = sv.VerticalOffset;
            }


            // Replacing an already loaded document stops the next error selection from scrolling;
            // only the Prev and Next buttons turn scrolling back on.
            if (this.Doc != null)  _makeErrorNodeVisible = false;
            this.Doc = doc;
            (this.TreeViewHandler as FsproDocumentTreeViewHandler).SetDocument(doc);

            // Recomputed for every document; the CollapseTo*Visibility getters read it.
            _levelPresence = (this.TreeViewHandler as FsproDocumentTreeViewHandler).GetLevelPresence();

			if (PropertyChanged != null)
			{
                PropertyChanged(this, new PropertyChangedEventArgs("Doc"));
                PropertyChanged(this, new PropertyChangedEventArgs("TreeViewHandler"));

                PropertyChanged(this, new PropertyChangedEventArgs("CollapseToChapterVisibility"));
                PropertyChanged(this, new PropertyChangedEventArgs("CollapseToSectionVisibility"));
                PropertyChanged(this, new PropertyChangedEventArgs("CollapseToPartVisibility"));
			}
            if (sv != null)
                sv.ScrollToVerticalOffset(vOffset);
        }

        /// <summary>
        /// A null list from the handler leaves the previous errors in place; an empty list sets
        /// Error to null, which resets ErrorIndex to 0.
        /// </summary>
        public void UpdateErrors()
        {
            if (this.TreeViewHandler == null)
                return;
            List<ValidationError> errors = (this.TreeViewHandler as FsproDocumentTreeViewHandler).GetValidationErrors();
            if (errors == null)
                return;
            this.Set(x => x.Errors, errors);
            this.Set(x => x.Error, errors.Count > 0 ? errors[0] : null);
        }

        public void SetOutlineDirty(bool dirty)
        {
            this.OutlineDirty = dirty;
			if (PropertyChanged != null)
			{
                PropertyChanged(this, new PropertyChangedEventArgs("OutlineDirty"));
            }
        }

        // uses the static extensions in NPc not available with composite Controls
        void INPCExternal.OnPropertyChanged(string propertyName)
        {
            // Raises PropertyChanged for the given name on behalf of callers that go through the
            // INPCExternal interface.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void tvwDoc_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Marked handled so the tree-level event does not travel further; double-click
            // navigation is done per item in treeViewItem_MouseDoubleClick.
            e.Handled = true;
        }

        private void tvwDoc_MouseUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        void tvwDoc_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter navigates to the currently selected element, the same as a double click.
            if (e.Key == Key.Return)
            {
                OnElementNavigated();
            }
        }

        private void tvwDoc_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<Object> e)
        {
            var treeElement = this.tvwDoc.SelectedItem as ITreeElement;
            if (treeElement != null)
            {
                // Any ITreeElement updates NewMessage; only document tree elements with a
                // DocElement also update Message.
                this.Set(x => x.NewMessage, treeElement.Message);
                e.Handled = true;
            }

            if (!(treeElement is FsproDocumentTreeElement)) return;

            var el = (treeElement as FsproDocumentTreeElement).DocElement;
            if (el == null) return;

            SetOutlinePaneMessage(el);
        }

        private void SetOutlinePaneMessage(DocElement el)
        {
            // A Block without errors and with content "Intro" gives "Block Intro".
            var message = el.HasErrors ? el.ErrorMessage : el.GetType().Name + " " + el.Content;
            SetMessage(message);
        }

        private void SetMessage(string msg)
        {
            this.Set(x => x.Message, msg);
        }

        /// <summary>
        /// Does nothing when no listener is attached; otherwise the message is refreshed after the
        /// host has handled the navigation.
        /// </summary>
        private void OnElementNavigated()
        {
            if (ElementNavigated != null)
            {
                var treeEl = this.tvwDoc.SelectedItem as FsproDocumentTreeElement;
                if (treeEl == null) return;

                DocElement el = treeEl.DocElement;
                if (el != null)
                {
                    ElementNavigated(el);
                    SetOutlinePaneMessage(el);
                }
            }
        }

        private void OnElementCopied(FsproDocumentTreeElement docElement)
        {
            if (ElementCopied != null)
            {
                // A null tree element or one without a DocElement raises nothing.
                if (docElement?.DocElement == null) return;
                ElementCopied(docElement.DocElement);
            }
        }

        /// <summary>
        /// Requires the current Error to be in Errors and not the first one, otherwise the computed
        /// index is -1.
        /// </summary>
        private void BtnPrev_Click(object sender, RoutedEventArgs e)
        {
            _makeErrorNodeVisible = true;
            this.Set(x => x.Error, this.Errors[this.Errors.IndexOf(this.Error) - 1]);
        }

        private void BtnNext_Click(object sender, RoutedEventArgs e)
        {
            // Requires the current Error to be in Errors and not the last one, otherwise the index
            // passes the end of the list.
            _makeErrorNodeVisible = true;
            this.Set(x => x.Error,this.Errors[this.Errors.IndexOf(this.Error)+1]);
        }

        private void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
			if (RefreshClicked != null)
			{
                RefreshClicked(this, System.EventArgs.Empty);
            }
        }

        private void InfoType_Clicked(object sender, RoutedEventArgs e)
        {
            // The menu item's name selects the info type, and its DataContext is the row the menu
            // was opened on.
            string name = ((sender as MenuItem) as HeaderedItemsControl).Name;
            if (!_menuMap.ContainsKey(name)) return;
            FsproDocumentTreeElement el = (sender as MenuItem).DataContext as FsproDocumentTreeElement;
            if (el == null || el.DocElement == null) return;
            el.IsSelected = true;
            // The new type is passed as the enum name, for example mnuFact gives "Fact"; the
            // element's image is refreshed after the listeners have run.
            OnInfotypeChange(new InfotypeChangeEventArgs(_menuMap[name].ToString(), el.DocElement));
            el.RefreshImage();
		}

        /// <summary>
        /// True on first load so the first error is scrolled into view; SetDocument clears it on a
        /// reload, and Prev and Next set it again.
        /// </summary>
        bool _makeErrorNodeVisible = true;

        protected void OnInfotypeChange(InfotypeChangeEventArgs eventArgs)
        {
			if (InfoTypeChange != null)
			{
                InfoTypeChange(this, eventArgs);
            }
        }

        DocElement _sourceElement;
        const double _MinimalDrag = 5.0;
        /// <summary>
        /// Set by tvwDoc_DragOver and cleared in tvwDoc_Drop's finally block; a drop without a
        /// prior DragOver raises nothing.
        /// </summary>
        bool _dragging = false;
        Point _dragStart;

        private void tvwDoc_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Right clicks are ignored so the context menu can open without starting a drag.
            if (e.ChangedButton == MouseButton.Right) return;
            Grid el = sender as Grid;
            if (el == null || !(el.DataContext is ITreeElement))
                return;
            _sourceElement = (el.DataContext as FsproDocumentTreeElement).DocElement;

            _dragStart = e.GetPosition(this.tvwDoc);

            // DoDragDrop blocks until the drag ends, and the tree element itself is the data that
            // the drop handlers read back by type.
            System.Windows.DragDrop.DoDragDrop(el, el.DataContext, DragDropEffects.Move);
        }

        private void tvwDoc_DragOver(object sender, DragEventArgs e)
        {

            TreeView item = sender as TreeView;
            ScrollViewer sv = (ScrollViewer)FindChild(item, typeof(ScrollViewer));
            Point point = e.GetPosition(item);
            // Within 10 pixels of the top or bottom edge, each DragOver event scrolls the tree by
            // 25 units in that direction.
            if (point.Y < 10)
            {
                sv.ScrollToVerticalOffset(sv.VerticalOffset - 25);
            }

            if (point.Y > item.RenderSize.Height - 10)
            {
                sv.ScrollToVerticalOffset(sv.VerticalOffset + 25);
            }
            _dragging = true;
        }

        /// <summary>
        /// Searches the visual tree below o depth first for a descendant whose runtime type equals
        /// childType exactly, so subclasses do not match; a null o gives null.
        /// </summary>
        public DependencyObject FindChild(DependencyObject o, Type childType)
        {
            DependencyObject foundChild = null;
            if (o != null)
            {
                int childrenCount = VisualTreeHelper.GetChildrenCount(o);
                for (int i = 0; i < childrenCount; i++)
                {
                    var child = VisualTreeHelper.GetChild(o, i);
                    if (child.GetType() != childType)
                    {
                        foundChild = FindChild(child, childType);
                    }
                    else
                    {
                        foundChild = child;
                        break;
                    }
                }
            }
            return foundChild;
        }

        /// <summary>
        /// Ranks element types by type name, higher numbers being wider containers; any other type
        /// gives -1.
        /// </summary>
        private int GetElementHierarchy(DocElement element)
        {
            switch (element.GetType().Name)
            {
                case "Block": return 1;
                case "Map": return 2;
                case "Section": return 3;
                case "Chapter": return 4;
                case "Part": return 5;
                case "Publication": return 6;
                default: return -1;
            }
        }

        private void tvwDoc_Drop(object sender, DragEventArgs e)
        {
            try
            {
                if (_dragging)
                {
                    var droppedElement = e.Data.GetData(typeof(FsproDocumentTreeElement)) as FsproDocumentTreeElement;

                    // A drop needs a hovered target row that is not the dragged element itself.
                    if (this.ElementDropped != null && droppedElement != null && droppedElement != _lastDraggedOverObject && _lastDraggedOverObject != null)
                    {
                        this.ElementDropped(droppedElement, _lastDraggedOverObject);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("Cannot drop item", ex, true);
            }
            finally
            {
                // IMPORTANT
                // Next piece of code is placed in a finally block to prevent
                // showing the drag adorner in cases where the drag wasn't started
                // from an element in the tree

                _dragging = false;

                // Hides the insert marker on the last hovered row and forgets it, so the next drag
                // starts with no target.
                if (_lastDraggedOverObject != null)
                {
                    _lastDraggedOverObject.AppendVisibility = Visibility.Hidden;
                    _lastDraggedOverObject = null;
                }
            }
        }

        /// <summary>
        /// Removes the node only from the handler's view-model tree; the DocElement itself is left
        /// to the host.
        /// </summary>
        private void Delete(FsproDocumentTreeElement el)
        {
            DeleteElementFromTree(el, TreeViewHandler.RootElements);
        }

        private void DeleteElementFromTree(FsproDocumentTreeElement el, System.Collections.ObjectModel.ObservableCollection<ITreeElement> coll)
        {
            // Matches by reference. If the element is found in this collection it is removed and
            // the search stops; otherwise every child collection is searched in turn.
            var rootEl = coll.Where(e => e == el).FirstOrDefault();
            if (rootEl != null)
            {
                coll.Remove(rootEl);
                return;
            }
            foreach (var o in coll)
            {
                DeleteElementFromTree(el, o.Children);
            }
        }

        private void mnuDelete_Click(object sender, RoutedEventArgs e)
        {
            if (DeleteElementClicked != null)
            {

                FsproDocumentTreeElement treeEl = (FsproDocumentTreeElement)(sender as MenuItem).DataContext;
                DocElement o = treeEl.DocElement;
                // The host's handler decides: only a true result removes the node from the tree
                // here.
                if (DeleteElementClicked(o))
                {
                    Delete(treeEl);
                }

            }
        }

        private void mnuNavigateTo_Click(object sender, RoutedEventArgs e)
        {
            var el = (sender as MenuItem).DataContext as FsproDocumentTreeElement;
            NavigateTo(el);
        }

        /// <summary>
        /// Selects the element first because OnElementNavigated reads the tree's selected item.
        /// </summary>
        private void NavigateTo(FsproDocumentTreeElement el)
        {
            if (el == null || el.DocElement == null) return;

            el.IsSelected = true;
            OnElementNavigated();
        }

        public Visibility CollapseToPartVisibility
        {
            get
            {
                // FindIndex gives the first present level, or -1 when none is present, and -1
                // always passes the comparison. With presence {false, false, true, ...} the index
                // is 2, so the option shows only for types whose LevelMap value is at least 2.
                int lowestLevel = Array.FindIndex(_levelPresence, l => l);
                return (lowestLevel <= FsproDocumentTreeElement.LevelMap[typeof(FSProDocument.Part)] ? Visibility.Visible : Visibility.Collapsed);
            }
        }
        public Visibility CollapseToChapterVisibility
        {
            get
            {
                int lowestLevel = Array.FindIndex(_levelPresence, l => l);
                return (lowestLevel <= FsproDocumentTreeElement.LevelMap[typeof(FSProDocument.Chapter)] ? Visibility.Visible : Visibility.Collapsed);
            }
        }
        public Visibility CollapseToSectionVisibility
        {
            get
            {
                int lowestLevel = Array.FindIndex(_levelPresence, l => l);
                return (lowestLevel <= FsproDocumentTreeElement.LevelMap[typeof(FSProDocument.Section)] ? Visibility.Visible : Visibility.Collapsed);
            }
        }
        public Visibility CollapseToMapVisibility
        {
            get
            {
                int lowestLevel = Array.FindIndex(_levelPresence, l => l);
                return (lowestLevel <= FsproDocumentTreeElement.LevelMap[typeof(FSProDocument.Map)] ? Visibility.Visible : Visibility.Collapsed);
            }
        }
        public Visibility CollapseToBlockVisibility
        {
            get
            {
                int lowestLevel = Array.FindIndex(_levelPresence, l => l);
                return (lowestLevel <= FsproDocumentTreeElement.LevelMap[typeof(FSProDocument.Block)] ? Visibility.Visible : Visibility.Collapsed);
            }
        }

        /// <summary>
        /// Six presence flags from the handler, one per level index, all false until a document is
        /// set.
        /// </summary>
        bool[] _levelPresence = new bool[6] { false, false, false, false, false, false };

        private void mnuCollapse_Click(object sender, RoutedEventArgs e)
        {
            var lvl = sender as MenuItem;
            if (lvl == null) return;

            // The level is the numeric suffix after "mnuCollapse"; for example "mnuCollapse2"
            // gives 2 and collapses to level 6 - 2 = 4. A name with no numeric suffix does
            // nothing.
            var level = "mnuCollapse".Length;
            int num = 10;
            if (!Int32.TryParse(lvl.Name.Substring(level), out num)) return;
            var h = ((FsproDocumentTreeViewHandler)TreeViewHandler);
            h.CollapseToLevel(6 - num);
        }

        private void treeViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var treeViewItem = sender as TreeViewItem;
            if (treeViewItem != null && treeViewItem.IsSelected) // Both of these checks are done to avoid a double navigation when clicking on an element once to select it and then again to navigate.
            {
                var el = treeViewItem.DataContext as FsproDocumentTreeElement;
                if (el != null)
                {
                    NavigateTo(el);
                }
            }
        }

        private void mnuCopy_Click(object sender, RoutedEventArgs e)
        {
            // Null DataContexts are filtered in OnElementCopied.
            var el = (sender as MenuItem).DataContext as FsproDocumentTreeElement;
            OnElementCopied(el);
        }

        private void mnuShowAll_Click(object sender, RoutedEventArgs e)
        {
            var h = ((FsproDocumentTreeViewHandler)TreeViewHandler);
            h.ShowAll();
        }

        /// <summary>
        /// The row under the cursor during a drag, written by Grid_DragOver and read and cleared by
        /// tvwDoc_Drop.
        /// </summary>
        FsproDocumentTreeElement _lastDraggedOverObject = null;

        private void Grid_DragOver(object sender, DragEventArgs e)
        {
            var senderGrid = sender as Grid;
            if (senderGrid == null) return;

            // Each row Grid carries its tree element in Tag.
            var el = (FsproDocumentTreeElement)senderGrid.Tag;

            // The previous row's marker is hidden before the new row becomes the target, so at
            // most one marker is shown.
            if (_lastDraggedOverObject != null)
            {
                _lastDraggedOverObject.AppendVisibility = Visibility.Hidden;
            }

            _lastDraggedOverObject = el;

            var data = e.Data.GetData(typeof(FsproDocumentTreeElement)) as FsproDocumentTreeElement;
            if (data == null || _lastDraggedOverObject == null) return;
            // The marker shows when the dragged rank is at most the target's: a Block (1) over a
            // Map (2) shows it, while a Chapter (4) over a Section (3) hides it.
            bool visible = (GetElementHierarchy(data.DocElement) <= GetElementHierarchy(_lastDraggedOverObject.DocElement));
            _lastDraggedOverObject.AppendVisibility = visible ? Visibility.Visible : Visibility.Hidden;
        } 

        /// <summary>
        /// For Vertical it compares Y with half the height, so with a height of 40, Y = 19 is in
        /// the first half and Y = 20 is not; any other orientation compares X with half the width.
        /// </summary>
        public static bool IsInFirstHalf(FrameworkElement container, Point mousePosition, Orientation orientation)
        {
            if (orientation == Orientation.Vertical)
                return mousePosition.Y < (container.ActualHeight / 2);

            return mousePosition.X < (container.ActualWidth / 2);
        }
    }
}
