/*
 * Shows SharePoint folders in a WPF TreeView and loads each node's children only when it is first
 * expanded. CreateFoldersTree stores a named root with one empty placeholder child in the model
 * and binds the view to the model's FlatTree. ExpandSharePointFolder replaces a node's placeholder
 * with the folders it fetches. If any call fails, it collapses the item instead.
 */
using SharePoint.Integration.Lib;
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace SharePoint.Integration.UI
{
  public static class TreeViewHelper
  {
    #region Methods

    /// <summary>
    /// Expands TreeViewItem
    /// </summary>
    public static void ExpandSharePointFolder(TreeViewItem ti)
    {
      var node = (SimpleTreeNode<SharePointFolder>)ti.DataContext;
      try
      {
        if (node != null
            && !node.Value.IsLoaded)
        {
          var credentials = AuthManager.GetCredentials();
          var sharePoint = new SharePointHelper(credentials.Site);

          List<SharePointFolder> folders = null;
          // A node with an Id loads its own children. An empty Id at depth 0 (the root) loads the
          // top-level lists. Any other node gets no children.
          if (node.Value.Id != Guid.Empty)
          {
            folders = sharePoint.GetFolders(credentials,
              node.Value.Id,
              node.Value.Type);
          }
          else if (node.Depth == 0)
          {
            folders = sharePoint.GetFolders(credentials,
              null,
              ObjectType.List);
          }

          // This removes the empty placeholder added when the node was created.
          node.Children.Clear();

          if (folders != null)
          {
            foreach (var folder in folders)
            {
              var newNode = node.Children.Add(folder);
              if (folder.ChildrenCount > 0)
              {
                // The empty placeholder makes the child expandable before its folders are fetched.
                newNode.Children.Add(new SharePointFolder());
              }
            }
          }
          // This is set only after success, so a failed load stays unloaded and is retried on the
          // next expand.
          node.Value.IsLoaded = true;
        }
      }
      catch (Exception)
      {
        ti.IsExpanded = false;
      }
    }
    /// <summary>
    /// Creates folders tree.
    /// </summary>
    public static void CreateFoldersTree(TreeView treeView, ISharePointFolderModel model)
    {
      var sharePointRoot = new SimpleTreeNode<SharePointFolder>();
      sharePointRoot.Value = new SharePointFolder();
      sharePointRoot.Value.Name = "SharePoint";
      // The placeholder lets the root be expanded, which triggers the first load.
      sharePointRoot.Children.Add(new SharePointFolder());
      model.FoldersTree = sharePointRoot;

      treeView.ItemsSource = model.FlatTree;
    }
    #endregion
  }
}
