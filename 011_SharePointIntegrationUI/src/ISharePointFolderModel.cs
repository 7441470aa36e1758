/*
 * Holds the root of a SharePoint folder tree and a list of its nodes for binding.
 */
using SharePoint.Integration.Lib;
using System.Collections.Generic;

namespace SharePoint.Integration.UI
{
  public interface ISharePointFolderModel
  {
    List<SimpleTreeNode<SharePointFolder>> FlatTree { get; }
    SimpleTreeNode<SharePointFolder> FoldersTree { get; set; }
  }
}
