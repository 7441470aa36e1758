/*
 * Shows an FSProDocument as an outline tree, with validation error navigation, collapse-to-level
 * menus and a warning panel for publishing-target filtering. SetDocument hands the document to the
 * tree view handler, reads which outline levels exist and rebuilds the collapse menu items from
 * them. UpdateErrors pulls the handler's validation errors and selects the first one. The Error
 * setter keeps ErrorIndex, HasPrevious and HasNext in step and selects the matching tree element.
 * WarningPanelIndex combines target manager, filter and flag state, and every input to it raises a
 * change notification so bindings re-read it.
 */
using TorlaRio.Core.Store;
using TorlaRio.FSPro.Domain;
using TorlaRio.FSPro.Store;
using TorlaRio.FSPro.UI;
using TorlaRio.FSPro.UI.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Point = System.Windows.Point;
using Help = TorlaRio.Core.Helpers;
using ValidationError = TorlaRio.FSPro.Store.ValidationError;

namespace TorlaRio.FSPro.TargetManagerOutline
{
    /// <summary>
    /// Interaction logic for Outline.xaml
    /// </summary>
    public partial class Outline : UserControl, INPCExternal
    {
        #region Member variables

        private bool _showAllEnabled;
        private bool _showHiddenTextEnabled;
        private ITargetManager _targetManager;
        private ITargetFilter _targetsFilter;
        /// <summary>
        /// Backing field for Error, read and written only through that property.
        /// </summary>
        private ValidationError MyError;
        /// <summary>
        /// Decides whether the Error setter scrolls the selected node into view. It starts true,
        /// SetDocument turns it off when a document is replaced, and the Prev/Next buttons turn it
        /// back on.
        /// </summary>
        bool _makeErrorNodeVisible = true;
        #endregion

        #region Constructors

        public Outline()
        {
            // The control is its own DataContext, so XAML bindings resolve against the properties
            // declared here.
            InitializeComponent();
            // Created before any other member runs, because most methods cast this handler to
            // FsproDocumentTreeViewHandler.
            TreeViewHandler = new FsproDocumentTreeViewHandler();
            this.DataContext = this;
        }

        #endregion

        #region Events

        public event EventHandler RefreshClicked;

        #endregion

        #region Public properties

        /// <summary>
        /// Collapse options items
        /// </summary>
        public CollapseType[] CollapseItems
        {
            // Filled by InitializeCollapseItems after each SetDocument; menu items take a
            // CollapseType from here as their DataContext.
            get => (CollapseType[])GetValue(CollapseItemsProperty);
            set => SetValue(CollapseItemsProperty, value);
        }

        /// <summary>
        /// public dependency property
        /// </summary>
        public static readonly DependencyProperty CollapseItemsProperty = DependencyProperty.Register("CollapseItems", typeof(CollapseType[]), typeof(Outline));

        /// <summary>
        /// Returns the TargetManager instance
        /// </summary>
        public ITargetManager TargetManager
        {
            get => _targetManager;
            set
            {
                // No change notification is raised here, so WarningPanelIndex is only re-read when
                // another of its inputs notifies.
                _targetManager = value;
                treeView.TargetManager = _targetManager;
            }
        }

        /// <summary>
        /// Returns the targets filter
        /// </summary>
        public ITargetFilter TargetsFilter
        {
            get => _targetsFilter;
            set
            {
                // The same filter goes to both the filter control and the tree. The value must be
                // non-null and must implement INotifyPropertyChanged, or the subscription line
                // throws.
                _targetsFilter = value;
                filter.TargetFilter = _targetsFilter;
                treeView.TargetFilter = _targetsFilter;
                ((INotifyPropertyChanged)_targetsFilter).PropertyChanged += _targetsFilter_PropertyChanged;
            }
        }

        /// <summary>
        /// Turns filter changes into notifications for computed properties: Enabled feeds
        /// TargetsFilterVisibility and SelectedTargets feeds WarningPanelIndex.
        /// </summary>
        private void _targetsFilter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(TargetsFilter.Enabled))
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TargetsFilterVisibility)));
            }
            if (e.PropertyName == nameof(TargetsFilter.SelectedTargets))
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(WarningPanelIndex)));
            }
        }

        /// <summary>
        /// Returns the visibility of the targets filter
        /// </summary>
        public Visibility TargetsFilterVisibility
        {
            get
            {
                // Hidden rather than Collapsed, so the filter area keeps its layout space when it
                // is not shown.
                if (_targetsFilter == null)
                {
                    return Visibility.Hidden;
                }
                return _targetsFilter.Enabled ? Visibility.Visible : Visibility.Hidden;
            }
        }

        /// <summary>
        /// Provides the Documents as FSProDocument
        /// </summary>
        public FSProDocument Doc { get; private set; }

        /// <summary>
        /// Provides the Treeview handler
        /// </summary>
        public ITreeViewHandler TreeViewHandler { get; private set; }

        /// <summary>
        /// Use this to indicate that the document is being updated with post-sort processes
        /// </summary>
        public bool IsUpdating
        {
            get => false;
            set { }
        }

        /// <summary>
        /// The List of Current Errors in the Document
        /// </summary>
        public List<ValidationError> Errors { get; private set; }

        /// <summary>
        /// The index of the current error being viewed 
        /// </summary>
        public int ErrorIndex { get; private set; }

        /// <summary>
        /// Set only by the Error setter; BtnPrev_Click indexes one before the current error, so it
        /// needs this to be true.
        /// </summary>
        public bool HasPrevious { get; private set; }

        /// <summary>
        /// Set only by the Error setter; BtnNext_Click indexes one after the current error, so it
        /// needs this to be true.
        /// </summary>
        public bool HasNext { get; private set; }

        /// <summary>
        /// Flag to indicate that the outline needs to be updated
        /// </summary>
        public bool OutlineDirty { get; private set; }

        /// <summary>
        /// The current Error
        /// </summary>
        public ValidationError Error
        {
            get => MyError;

            set
            {
                MyError = value;

                // A null value yields 0 without reading Errors, so Errors may only be null while
                // no error is set. A value missing from Errors gives -1, which makes ErrorIndex 0
                // and HasPrevious false.
                int index = value != null ? Errors.IndexOf(value) : 0;

                // One-based for display. For example, with three errors and value equal to
                // Errors[1], index is 1, ErrorIndex is 2, HasPrevious is true and HasNext is true
                // because 1 < 2.
                this.Set(x => x.ErrorIndex, value != null ? index + 1 : 0);

                this.Set(x => x.HasPrevious, value != null && index > 0);

                // The null check short-circuits, so a null value never reads Errors.Count.
                this.Set(x => x.HasNext, value != null && (index < Errors.Count - 1));

                if (value != null)
                {
                    // GetElement may return null, and in that case no tree element is selected.
                    var element = (TreeViewHandler as FsproDocumentTreeViewHandler)?.GetElement(value);
                    IsUpdating = true;
                    if (element != null) element.IsSelected = true;
                    IsUpdating = false;

                    if (_makeErrorNodeVisible)
                    {
                        // ContainerFromItem returns null when the tree has no container for the
                        // element, and then no scrolling happens.
                        var tvi = treeView.tvwDoc.ItemContainerGenerator.ContainerFromItem(element) as TreeViewItem;
                        tvi?.BringIntoView();
                    }
                }
            }
        }

        #endregion


        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Event Forwarding

        /// <summary>
        /// Handler for the Insert/Update infotype event of the handler
        /// </summary>
        public event InfotypeChangeHandler InfoTypeChange
        {
            // Handlers are attached directly to the inner tree view and are not stored on this
            // control.
            add => treeView.InfoTypeChange += value;
            remove => treeView.InfoTypeChange -= value;
        }

        /// <summary>
        /// Handler for the DeleteElementClicked event of the handler
        /// </summary>
        public event DeleteElementEventHandler DeleteElementClicked
        {
            add => treeView.DeleteElementClicked += value;
            remove => treeView.DeleteElementClicked -= value;
        }

        #endregion

        #region Event Handling

        /// <summary>
        /// Raises PropertyChanged for any property name given by the caller.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region Collapse Methods
        #region Presence Flags

        /// <summary>
        /// One flag per outline level, indexed by level and replaced by GetLevelPresence in
        /// SetDocument. The first true entry is the top-most level present in the document.
        /// </summary>
        bool[] _levelPresence = new bool[6];

        public bool IsVisiblePart
        {
            get
            {
                // FindIndex gives -1 when no level is present, so an empty document offers only
                // ShowAll. Otherwise this option is shown when the top-most present level is at or
                // above the level LevelMap assigns to Part.
                int topLevel = Array.FindIndex(_levelPresence, l => l == true);

                if (topLevel == -1) return false;

                return topLevel <= FsproDocumentTreeElement.LevelMap[typeof(FSProDocument.Part)];
            }
        }
        public bool IsVisibleChapter
        {
            get
            {
                // Same rule as IsVisiblePart, applied to the Chapter level.
                int topLevel = Array.FindIndex(_levelPresence, l => l == true);

                if (topLevel == -1) return false;

                return topLevel <= FsproDocumentTreeElement.LevelMap[typeof(FSProDocument.Chapter)];
            }
        }
        public bool IsVisibleSection
        {
            get
            {
                // Same rule as IsVisiblePart, applied to the Section level.
                int topLevel = Array.FindIndex(_levelPresence, l => l == true);

                if (topLevel == -1) return false;

                return topLevel <= FsproDocumentTreeElement.LevelMap[typeof(FSProDocument.Section)];
            }
        }

        public bool IsVisibleMap
        {
            get
            {
                // Same rule as IsVisiblePart, applied to the Map level.
                int topLevel = Array.FindIndex(_levelPresence, l => l == true);

                if (topLevel == -1) return false;

                return topLevel <= FsproDocumentTreeElement.LevelMap[typeof(FSProDocument.Map)];
            }
        }

        public bool IsVisibleBlock
        {
            get
            {
                // Same rule as IsVisiblePart, applied to the Block level.
                int topLevel = Array.FindIndex(_levelPresence, l => l == true);

                if (topLevel == -1) return false;

                return topLevel <= FsproDocumentTreeElement.LevelMap[typeof(FSProDocument.Block)];
            }
        }
        #endregion

        /// <summary>
        /// Handler for Collapse Click Events
        /// </summary>
        private void mnuCollapse_Click(object sender, RoutedEventArgs e)
        {
            var menu = sender as MenuItem;

            if (menu == null) return;

            // The digit suffix after the "mnuCollapse" prefix picks the level. For example,
            // "mnuCollapse3" parses to 3 and collapses to level 6 - 3 = 3. A name shorter than the
            // prefix makes Substring throw.
            int preLength = "mnuCollapse".Length;

            int num = 10;

            // A name without a numeric suffix ends the handler and nothing collapses.
            if (!Int32.TryParse(menu.Name.Substring(preLength), out num)) return;

            (TreeViewHandler as FsproDocumentTreeViewHandler).CollapseToLevel(6 - num);
        }

        /// <summary>
        /// Handler for ShowAll
        /// </summary>
        private void mnuShowAll_Click(object sender, RoutedEventArgs e)
        {
            (TreeViewHandler as FsproDocumentTreeViewHandler).ShowAll();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Sets the document (FSProDocument) to be displayed in the Outline
        /// </summary>
        /// <param name="doc">The FSProDocument to be displayed</param>
        public void SetDocument(FSProDocument doc)
        {
            DependencyObject objChild = VisualTreeHelper.GetChild(treeView, 0);

            if (Doc != null)
            {
                // Once a document has been shown, loading another one stops error selection from
                // scrolling the tree until Prev or Next is pressed.
                _makeErrorNodeVisible = false;
            }

            Doc = doc;

            (TreeViewHandler as FsproDocumentTreeViewHandler).SetDocument(doc);

            // Must follow the handler's SetDocument so the presence flags describe the new
            // document. InitializeCollapseItems reads these flags, so it has to run after this
            // line.
            _levelPresence = (TreeViewHandler as FsproDocumentTreeViewHandler).GetLevelPresence();

            InitializeCollapseItems();

            // These notifications make bindings re-read the document, the handler and the collapse
            // visibilities after the swap.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Doc)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TreeViewHandler)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CollapseToChapterVisibility"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CollapseToSectionVisibility"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CollapseToPartVisibility"));
        }

        /// <summary>
        /// Selects the TreeViewItem by Bookmark
        /// </summary>
        /// <param name="bookmark">The bookmark of the TreeViewItem to be Selected</param>
        public void SelectByBookmark(string bookmark)
        {
            // Highlighting is delegated to the inner tree view's bookmark lookup.
            treeView.HighlightByBookmark(bookmark);
        }

        public void UnhighlightAllElements()
        {
            treeView.UnhighlightAllElements();
        }

        public void UpdateErrors()
        {
            // Returns leave the previous Errors and Error in place when there is no handler or the
            // handler returns no list.
            if (TreeViewHandler == null) return;

            List<ValidationError> errors = (TreeViewHandler as FsproDocumentTreeViewHandler).GetValidationErrors();

            if (errors == null) return;

            // Errors is assigned before Error because the Error setter calls Errors.IndexOf and
            // reads Errors.Count.
            this.Set(x => x.Errors, errors);
            // An empty list sets Error to null, which resets ErrorIndex to 0 and clears both
            // navigation flags.
            this.Set(x => x.Error, errors.Count > 0 ? errors[0] : null);
        }

        /// <summary>
        /// Sets the Flag that the Outline is Dirty
        /// </summary>
        /// <param name="dirty">Flag to indiate the Outline is Dirty</param>
        public void SetOutlineDirty(bool dirty)
        {
            // Raises the notification whether or not the value changed.
            OutlineDirty = dirty;

            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("OutlineDirty"));
            }
        }
        #endregion

        #region Outline Event Handlers

        private void treeView_ItemTargetsUpdated(object sender, Guid e)
        {
        }

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            // Refreshing is left to subscribers; this control only reports the click.
            RefreshClicked?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Warning panel visibility handling

        private void lnkClearFilter_Click(object sender, RoutedEventArgs e)
        {
            // TargetsFilter must already be set. If the reset changes SelectedTargets,
            // _targetsFilter_PropertyChanged refreshes WarningPanelIndex.
            TargetsFilter.ResetFilter();
        }

        private void BtnPrev_Click(object sender, RoutedEventArgs e)
        {
            // Lets explicit navigation scroll again even after SetDocument has turned scrolling
            // off.
            _makeErrorNodeVisible = true;
            // Assumes the current error has a predecessor; at the first error the index would be
            // -1 and the list indexer throws.
            this.Set(x => x.Error, Errors[Errors.IndexOf(Error) - 1]);
        }

        private void BtnNext_Click(object sender, RoutedEventArgs e)
        {
            _makeErrorNodeVisible = true;
            // Assumes the current error has a successor; at the last error the index equals Count
            // and the list indexer throws.
            this.Set(x => x.Error, Errors[Errors.IndexOf(Error) + 1]);
        }

        public bool ShowAllEnabled
        {
            get => _showAllEnabled;
            set
            {
                _showAllEnabled = value;
                // Every assignment notifies, and WarningPanelIndex is included because it depends
                // on this flag.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ShowAllEnabled)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(WarningPanelIndex)));
            }
        }

        public bool ShowHiddenTextEnabled
        {
            get => _showHiddenTextEnabled;
            set
            {
                _showHiddenTextEnabled = value;
                // Every assignment notifies, and WarningPanelIndex is included because it depends
                // on this flag.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ShowHiddenTextEnabled)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(WarningPanelIndex)));
            }
        }

        public int WarningPanelIndex
        {
            get
            {
                // The second test alone already covers a null manager, since null != true. A
                // disabled or missing manager always gives 0.
                if (TargetManager == null || TargetManager?.Enabled != true)
                {
                    return 0;
                }

                // A null TargetsFilter makes the lifted comparison on the next line false, so
                // filterApplied becomes false.
                bool hasTargets = TargetManager?.GetUsedTargets().Count > 0;
                bool filterApplied = TargetsFilter?.SelectedTargets.Count > 0;

                // Show-all is tested before hidden text. For example, with two selected targets,
                // three used targets and both flags set, the result is 2.
                if (_showAllEnabled && filterApplied && hasTargets)
                {
                    return 2;
                }
                if (_showHiddenTextEnabled && filterApplied && hasTargets)
                {
                    return 3;
                }

                // A filter with no used targets gives 4 whatever the flags are. A filter with used
                // targets and no flags gives 1, and no filter gives 0.
                if (filterApplied)
                {
                    if (hasTargets)
                    {
                        return 1;
                    }
                    else
                    {
                        return 4;
                    }
                }
                else
                {
                    return 0;
                }
            }
        }

        private void lnkDisableShowAll_Click(object sender, RoutedEventArgs e)
        {
            // This handler does not change _showAllEnabled itself; the warning only changes if a
            // subscriber assigns ShowAllEnabled.
            ShowAll?.Invoke(this, EventArgs.Empty);
           
        }

        public event EventHandler ShowAll;

        private void lnkDisableHiddenText_Click(object sender, RoutedEventArgs e)
        {
            // This handler does not change _showHiddenTextEnabled itself; the warning only changes
            // if a subscriber assigns ShowHiddenTextEnabled.
            HiddenText?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler HiddenText;
        #endregion

        #region Translation
        private void ctrl_Loaded(object sender, RoutedEventArgs e)
        {
            // Re-notifies in case the filter was assigned before the control loaded. Loaded can
            // fire more than once in WPF, so the translations are applied again each time.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TargetsFilterVisibility)));
            SetTranslation();
        }

        private void SetTranslation()
        {
            // Each text block gets the translation found under its key, and the English sentence
            // is passed with the key.
            txtBlockCaution.Text = Core.I18n.TranslationHelper.GetTranslation(
                "Controls.DocOutline.txtBlockCaution",
                "Caution, the document is currently filtered by publishing target.");

            txtBlockClearFilter.Text = Core.I18n.TranslationHelper.GetTranslation(
                "Controls.DocOutline.txtBlockClearFilter",
                "Clear filter");

            txtBlockShowAllEnabled.Text = Core.I18n.TranslationHelper.GetTranslation(
                "Controls.DocOutline.txtBlockShowAllEnabled",
                "The Target Manager can not work because 'Show all' is enabled.");

            txtBlockDisableShowAll.Text = Core.I18n.TranslationHelper.GetTranslation(
                "Controls.DocOutline.txtBlockDisableShowAll",
                "Click here to disable Show all");

            txtBlockEverythingLooksGood.Text = Core.I18n.TranslationHelper.GetTranslation(
                "Controls.DocOutline.txtBlockEverythingLooksGood",
                "Everything looks good. No errors found");
        }

        #endregion

        private void MenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            // The early returns also skip the btnCollapse reset at the end of this handler.
            if (!(sender is MenuItem menuItem))
                return;

            // The item's DataContext is one of the CollapseItems values; a value not handled by
            // the switch is ignored.
            if (!(menuItem.DataContext is CollapseType collapseType))
                return;

            switch (collapseType)
            {
                case CollapseType.ShowAll:
                    MnuShowAll();
                    break;
                case CollapseType.CollapseToBlock:
                case CollapseType.CollapseToMap:
                case CollapseType.CollapseToSection:
                case CollapseType.CollapseToChapter:
                case CollapseType.CollapseToPart:
                    MnuCollapse(sender, e, collapseType);
                    break;
            }

            // Resets btnCollapse's checked state after every handled click.
            btnCollapse.IsChecked = false;
        }

        private void MnuShowAll()
        {
            (TreeViewHandler as FsproDocumentTreeViewHandler)?.ShowAll();
        }

        /// <summary>
        /// Renames the clicked item to mnuCollapseN and parses N back, so the level is 6 - N: Block
        /// gives 5, Map 4, Section 3, Chapter 2 and Part 1. The new name stays on the item.
        /// </summary>
        private void MnuCollapse(object sender, RoutedEventArgs e, CollapseType collapseType)
        {
            if (!(sender is MenuItem menu))
                return;

            switch (collapseType)
            {
                case CollapseType.CollapseToBlock:
                    menu.Name = "mnuCollapse1";
                    break;
                case CollapseType.CollapseToMap:
                    menu.Name = "mnuCollapse2";
                    break;
                case CollapseType.CollapseToSection:
                    menu.Name = "mnuCollapse3";
                    break;
                case CollapseType.CollapseToChapter:
                    menu.Name = "mnuCollapse4";
                    break;
                case CollapseType.CollapseToPart:
                    menu.Name = "mnuCollapse5";
                    break;
                default:
                    // MenuItem_OnClick only passes the five collapse values, so this branch is
                    // reached only from other callers.
                    menu.Name = string.Empty;
                    break;
            }

            if (string.IsNullOrEmpty(menu.Name))
            {
                Help.LogHelper.Error($"Cannot collapse FsPro Element. CollapseType is {collapseType}");
                return;
            }

            var preLength = "mnuCollapse".Length;

            // The starting value is always overwritten by TryParse.
            var num = 10;

            if (!int.TryParse(menu.Name.Substring(preLength), out num)) return;

            (TreeViewHandler as FsproDocumentTreeViewHandler)?.CollapseToLevel(6 - num);
        }

        private void InitializeCollapseItems()
        {
            // ShowAll is always offered first, followed by the collapse options from Block up to
            // Part, each added only when the presence flags allow it.
            var list = new List<CollapseType> { CollapseType.ShowAll };

            if (IsVisibleBlock) list.Add(CollapseType.CollapseToBlock);
            if (IsVisibleMap) list.Add(CollapseType.CollapseToMap);
            if (IsVisibleSection) list.Add(CollapseType.CollapseToSection);
            if (IsVisibleChapter) list.Add(CollapseType.CollapseToChapter);
            if (IsVisiblePart) list.Add(CollapseType.CollapseToPart);

            // Assigning the dependency property updates whatever is bound to CollapseItems.
            CollapseItems = list.ToArray();
        }

        FsproDocumentTreeElement _lastDraggedOverObject = null;
        bool _dragging = false;

        
    }


}
