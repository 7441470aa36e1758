// Stand-in for Word's object model (Microsoft.Office.Interop.Word): the base of its collections (1-based, enumerable, computed when read).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
    public abstract class WordCollection<T> : IEnumerable where T : class
    {
        private readonly Func<IList<T>> _items;
        internal WordCollection(Func<IList<T>> items) { _items = items; }
        internal IList<T> Items => _items();
        public virtual int Count => Items.Count;
        public IEnumerator GetEnumerator() => Items.ToList().GetEnumerator();

        internal virtual T At(int index) => Check(index, Count) ? Items[index - 1] : null;

        internal static bool Check(int index, int count)
        {
            if (index < 1 || index > count) throw new COMException("The requested member of the collection does not exist.");
            return true;
        }
    }
}
