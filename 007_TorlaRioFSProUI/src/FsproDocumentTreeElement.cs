using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using TorlaRio.Core.Store;
using TorlaRio.FSPro.Store;

namespace TorlaRio.FSPro.UI
{
    /// <summary>
    /// Node of the outline tree for one element of an FSProDocument. The children are built from
    /// the element's children that show in the outline; the collapsed state is kept in the shared
    /// memory so that it survives a rebuild of the tree.
    /// </summary>
    public class FsproDocumentTreeElement : NPCBase, ITreeElement
    {
        public interface ICollapsedMemory
        {
            void SetCollapsed(DocElement element, bool collapsed);
            bool GetCollapsed(DocElement element);
        }

        /// <summary>
        /// The outline level of each heading type, the same as its ElementLevel: 0 for a
        /// publication down to 5 for a block.
        /// </summary>
        public static readonly Dictionary<Type, int> LevelMap = new Dictionary<Type, int>
        {
            { typeof(FSProDocument.Publication), 0 },
            { typeof(FSProDocument.Part), 1 },
            { typeof(FSProDocument.Chapter), 2 },
            { typeof(FSProDocument.Section), 3 },
            { typeof(FSProDocument.Map), 4 },
            { typeof(FSProDocument.Block), 5 },
        };

        private readonly ICollapsedMemory _memory;
        private Visibility _appendVisibility = Visibility.Hidden;
        private Visibility _insertVisibility = Visibility.Hidden;
        private bool _isSelected;
        private bool _isHighlighted;

        public FsproDocumentTreeElement(ITreeElement parent, DocElement el, ICollapsedMemory mem)
        {
            Parent = parent;
            DocElement = el;
            _memory = mem;
            Children = new ObservableCollection<ITreeElement>(
                from c in el.Children
                where !(c is DocParentElement p) || p.VisibleInOutline()
                select new FsproDocumentTreeElement(this, c, mem));
        }

        /// <summary>
        /// Links each element of the collection, and of every collection below it, to its
        /// siblings before and after it.
        /// </summary>
        public static void LinkElements(ObservableCollection<ITreeElement> elements)
        {
            for (int i = 0; i < elements.Count; i++)
            {
                elements[i].Previous = i > 0 ? elements[i - 1] : null;
                elements[i].Next = i < elements.Count - 1 ? elements[i + 1] : null;
                LinkElements(elements[i].Children);
            }
        }

        public DocElement DocElement { get; }

        public ObservableCollection<ITreeElement> Children { get; }

        public ITreeElement Previous { get; set; }
        public ITreeElement Next { get; set; }
        public ITreeElement Parent { get; set; }

        public string Name => DocElement.Content;
        public string Guid => DocElement.Guid;
        public string Message => DocElement.HasErrors ? DocElement.ErrorMessage : DocElement.GetType().Name + " " + DocElement.Content;
        public object Image => IconConverter.GetIcon(DocElement.IconKey);
        public Brush ForegroundBrush => DocElement.HasErrors ? Brushes.Red : Brushes.Black;
        public Visibility InfoTypeMenuVisibility => DocElement is IInfoTypeEl ? Visibility.Visible : Visibility.Collapsed;

        public bool CanHaveTargets => (DocElement as DocParentElement)?.CanHaveTargets ?? false;
        public bool HasAssignableForTargetsChildren => (DocElement as DocParentElement)?.HasAssignableForTargetsChildren ?? false;
        public bool HasLowLevelChildren => Children.OfType<FsproDocumentTreeElement>().Any(c => !c.CanHaveTargets);

        public Visibility AppendVisibility
        {
            get { return _appendVisibility; }
            set { _appendVisibility = value; this.OnPropertyChanged(nameof(AppendVisibility)); }
        }

        public Visibility InsertVisibility
        {
            get { return _insertVisibility; }
            set { _insertVisibility = value; this.OnPropertyChanged(nameof(InsertVisibility)); }
        }

        public bool IsExpanded
        {
            get { return !_memory.GetCollapsed(DocElement); }
            set { _memory.SetCollapsed(DocElement, !value); this.OnPropertyChanged(nameof(IsExpanded)); }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; this.OnPropertyChanged(nameof(IsSelected)); }
        }

        public bool IsHighlighted
        {
            get { return _isHighlighted; }
            set { _isHighlighted = value; this.OnPropertyChanged(nameof(IsHighlighted)); }
        }

        public void RefreshImage()
        {
            this.OnPropertyChanged(nameof(Image));
        }

        /// <summary>
        /// Sets hasLevel[n] for every outline level n found in this element or below it.
        /// </summary>
        public void SetLevelPresence(bool[] hasLevel)
        {
            if (LevelMap.TryGetValue(DocElement.GetType(), out int level))
                hasLevel[level] = true;
            foreach (FsproDocumentTreeElement child in Children)
                child.SetLevelPresence(hasLevel);
        }

        public ITreeElement GetElement(ValidationError error)
        {
            if (error.BelongsTo == DocElement)
                return this;
            foreach (FsproDocumentTreeElement child in Children)
            {
                ITreeElement found = child.GetElement(error);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// The level is a rank from 1 for a block up to 5 for a part (6 - outline level): elements
        /// ranked above it are expanded, those at it or below are collapsed.
        /// </summary>
        public void CollapseToLevel(int level)
        {
            if (LevelMap.TryGetValue(DocElement.GetType(), out int outlineLevel))
                IsExpanded = 6 - outlineLevel > level;
            foreach (FsproDocumentTreeElement child in Children)
                child.CollapseToLevel(level);
        }

        public void ShowAll()
        {
            IsExpanded = true;
            foreach (FsproDocumentTreeElement child in Children)
                child.ShowAll();
        }
    }
}
