/*
 * Declares the event delegates and interfaces shared by the document tree: callbacks for dropping,
 * clicking and deleting elements and for choosing or changing an info type, the node contract
 * ITreeElement, and ITreeViewHandler, which exposes the root nodes and moves one node relative to
 * another. Nodes link to their parent and siblings and keep their children in observable
 * collections, which a WPF tree can watch for changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace TorlaRio.FSPro.UI
{
    public delegate void ElementDropped(ITreeElement source, ITreeElement target);
    public delegate void ElementClicked(TorlaRio.FSPro.Store.DocElement el);
    public delegate void InfoTypeSelected(string infotype);
    public delegate void InfotypeChangeHandler(object sender, InfotypeChangeEventArgs eventArgs);

    /// <summary>
    /// Unlike the other delegates it returns a bool, which the raising code reads to decide the
    /// result of the delete.
    /// </summary>
    public delegate bool DeleteElementEventHandler(TorlaRio.FSPro.Store.DocElement el);

    public interface ITreeElement
    {
        Visibility AppendVisibility { get; set; }
        /// <summary>
        /// An ObservableCollection raises change notifications, so a bound tree view sees children
        /// being added or removed.
        /// </summary>
        System.Collections.ObjectModel.ObservableCollection<ITreeElement> Children { get; }
        Visibility InsertVisibility { get; set; }
        string Name { get; }
        string Message { get; }
        object Image { get; }
        bool IsExpanded { get; set; }
        bool IsSelected { get; set; }
        bool IsHighlighted { get; set; }
        System.Windows.Media.Brush ForegroundBrush { get; }
        Visibility InfoTypeMenuVisibility { get; }
        string Guid { get; }
        ITreeElement Previous { get; set; }
        ITreeElement Next { get; set; }
        ITreeElement Parent { get; set; }
    }

    public interface ITreeViewHandler
    {
        System.Collections.ObjectModel.ObservableCollection<ITreeElement> RootElements { get; }
        /// <summary>
        /// The before flag chooses whether elementToMove goes ahead of targetElement or after it.
        /// </summary>
        void MoveTo(ITreeElement elementToMove, ITreeElement targetElement, bool before);
    }
}
