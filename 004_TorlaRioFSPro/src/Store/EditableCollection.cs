/*
 * Lets edits happen on a parallel collection of EditableObject wrappers, and applies them to the
 * original collection only on Commit. The constructor builds one wrapper for each original item,
 * holding the item and a clone made by the supplied cloner. It then logs each later add or remove
 * on the wrapper collection as a Change. Commit replays that log onto Original in order, clears
 * it, and commits every wrapper.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace TorlaRio.FSPro.Store
{
  public class EditableCollection<OrigT, CopyT> where CopyT : EditableObject<OrigT>, new()
  {
    private List<Change> Changes = new List<Change>();

    public ObservableCollection<CopyT> Copy { get; set; }

    public ObservableCollection<OrigT> Original { get; set; }

    public EditableCollection(ObservableCollection<OrigT> original , Func<OrigT , OrigT> cloner)
    {
      this.Original = original;
      this.Copy = new ObservableCollection<CopyT>();
      foreach (OrigT orig in original)
        this.Copy.Add(new CopyT()
        {
          Original = orig ,
          Copy = cloner(orig)
        });
      // The handler is subscribed after seeding, so the initial wrappers are not logged and Dirty
      // starts false.
      this.Copy.CollectionChanged += new NotifyCollectionChangedEventHandler(this.Copy_CollectionChanged);
    }

    public bool Dirty => this.Changes.Count > 0;

    private void Copy_CollectionChanged(
      object sender,
      NotifyCollectionChangedEventArgs e)
    {
      this.Changes.Add(new Change()
      {
        Action = e.Action ,
        NewItems = e.NewItems ,
        OldItems = e.OldItems
      });
    }

    public void Commit()
    {
      foreach (Change change in this.Changes)
      {
        switch (change.Action)
        {
          case NotifyCollectionChangedAction.Add:
            foreach (EditableObject<OrigT> newItem in change.NewItems)
              this.Original.Add(newItem.Original);
            break;
          case NotifyCollectionChangedAction.Remove:
            foreach (EditableObject<OrigT> oldItem in change.OldItems)
              this.Original.Remove(oldItem.Original);
            break;
        }
      }
      this.Changes.Clear();
      foreach (CopyT copyT in this.Copy)
        copyT.Commit();
    }
  }
}
