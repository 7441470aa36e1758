using System.Collections.ObjectModel;

namespace SharePoint.Integration.UI
{
  /// <summary>
  /// A node of a tree of values. Its children are observable, so a bound tree view shows the
  /// folders that are added when a node is expanded.
  /// </summary>
  public class SimpleTreeNode<T>
  {
    public SimpleTreeNode()
    {
      Children = new SimpleTreeNodeList<T>(this);
    }

    public T Value { get; set; }

    /// <summary>
    /// Zero for a root; a child is one deeper than its parent.
    /// </summary>
    public int Depth { get; internal set; }

    public SimpleTreeNodeList<T> Children { get; }
  }

  /// <summary>
  /// The children of a node.
  /// </summary>
  public class SimpleTreeNodeList<T> : ObservableCollection<SimpleTreeNode<T>>
  {
    private readonly SimpleTreeNode<T> _parent;

    public SimpleTreeNodeList(SimpleTreeNode<T> parent)
    {
      _parent = parent;
    }

    /// <summary>
    /// Adds a child node holding value and returns it.
    /// </summary>
    public SimpleTreeNode<T> Add(T value)
    {
      var node = new SimpleTreeNode<T> { Value = value, Depth = _parent.Depth + 1 };
      Add(node);
      return node;
    }
  }
}
