using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Collections.Specialized;

namespace TorlaRio.Core
{
    /// <summary>
    /// Implements a fully observable collection by subscribing to the CollectionChanged event,
    /// and additonally listens for changes from each item that implements
    /// the INotifyPropertyChanged interface.
    /// </summary>
    /// <typeparam name="T">The type of elements in the collection.</typeparam>
    [Serializable]
    public sealed class TrulyObservableCollection<T> : ObservableCollection<T> where T : INotifyPropertyChanged
    {
        /// <summary>
        /// Initializes a new instance of the TrulyObservableCollection class.
        /// </summary>
        public TrulyObservableCollection()
        {
            // Subscribes to its own event, so every add path, including the copying constructor,
            // hooks item notifications.
            CollectionChanged += FullObservableCollectionCollectionChanged;
        }

        /// <summary>
        /// Initializes a new instance of the TrulyObservableCollection class that contains elements copied 
        /// from the specified collection.
        /// </summary>
        /// <param name="pItems">collection: The collection from which the elements are copied.</param>
        public TrulyObservableCollection(IEnumerable<T> pItems)
            : this()
        {
            foreach (var item in pItems)
            {
                this.Add(item);
            }
        }

        void FullObservableCollectionCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A Reset from Clear carries no OldItems, so ClearItems detaches cleared items itself.
            if (e.NewItems != null)
            {
                foreach (T item in e.NewItems)
                    (item).PropertyChanged += ItemPropertyChanged;
            }
            if (e.OldItems != null)
            {
                foreach (T item in e.OldItems)
                    (item).PropertyChanged -= ItemPropertyChanged;
            }
        }

        protected override void ClearItems()
        {
            foreach (T item in this)
                (item).PropertyChanged -= ItemPropertyChanged;
            base.ClearItems();
        }

        /// <summary>
        /// Raised when an item in the collection is changed
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        void ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // IndexOf returns the first match, so with duplicate references the event names the
            // first position.
            var args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, sender, sender, IndexOf((T)sender));
            OnCollectionChanged(args);
        }
    }
}
