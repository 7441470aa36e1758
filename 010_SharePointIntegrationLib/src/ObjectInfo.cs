/*
 * Plain data holder pairing an object's Guid with its ObjectType.
 */
using System;

namespace SharePoint.Integration.Lib
{
  public class ObjectInfo
  {
    public Guid ObjectId { get; set; }

    public ObjectType ObjectType { get; set; }

    public ObjectInfo()
    {
    }
  }
}
