/*
 * Records one collection change: its action plus the removed and added items.
 */
using System.Collections;
using System.Collections.Specialized;

namespace TorlaRio.FSPro.Store
{
  public class Change
  {
    public NotifyCollectionChangedAction Action { get; set; }

    public IList OldItems { get; set; }

    public IList NewItems { get; set; }
  }
}
