/*
 * Plain mutable data holder for a folder's identity, type, name, child count, loaded state and
 * server-relative URL, with no behavior.
 */
using System;

namespace SharePoint.Integration.Lib
{
  public class SharePointFolder
  {
    public Guid Id { get; set; }
    public ObjectType Type { get; set; }
    public string Name { get; set; }
    public int ChildrenCount { get; set; }
    public bool IsLoaded { get; set; }
    public string ServerRelativeUrl { get; set; }

    public SharePointFolder()
    {
    }
  }
}
