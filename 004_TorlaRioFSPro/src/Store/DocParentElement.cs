using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Xml;
using System.Xml.Serialization;

namespace TorlaRio.FSPro.Store
{
    /// <summary>
    /// An outline element that holds other elements. Each subclass keeps its children in
    /// collection properties that go through GetItems and SetItems; Children lists them in the
    /// order the collections were created, followed by the misplaced elements.
    /// </summary>
    public abstract class DocParentElement : DocElement
    {
        private readonly List<KeyValuePair<string, IList>> _items = new List<KeyValuePair<string, IList>>();

        /// <summary>
        /// While false, a collection that was never set reads as null instead of being created.
        /// </summary>
        public static bool AutoNewIfNull { get; set; }

        /// <summary>
        /// The depth of the element: 0 for a publication down to 6 for an item.
        /// </summary>
        [XmlIgnore]
        public abstract int ElementLevel { get; }

        [XmlIgnore]
        public virtual bool CanHaveTargets => false;

        [XmlIgnore]
        public List<DocElement> MisplacedElements { get; } = new List<DocElement>();

        [XmlIgnore]
        public override IEnumerable<DocElement> Children =>
            _items.Where(x => x.Value != null).SelectMany(x => x.Value.Cast<DocElement>()).Concat(MisplacedElements);

        [XmlIgnore]
        public bool HasChildren => Children.Any();

        [XmlIgnore]
        public bool HasAssignableForTargetsChildren => Children.OfType<DocParentElement>().Any(x => x.CanHaveTargets);

        public virtual bool VisibleInOutline()
        {
            return true;
        }

        public virtual void WriteToXml(XmlWriter xmlWriter, Dictionary<string, string> referencedMapInfo)
        {
        }

        public virtual DocElement FindBlock(IComparer<DocElement> comparer, DocElement target)
        {
            foreach (var child in Children.OfType<DocParentElement>())
            {
                var found = child.FindBlock(comparer, target);
                if (found != null)
                    return found;
            }
            return null;
        }

        #region Collections

        // The lambda only names the collection property; one parameter type per kind of holder
        // (the heading chain, the item holders and the document root) is enough to bind it.
        protected ObservableCollection<T> GetItems<T>(Expression<Func<FSProDocument.Publication, ObservableCollection<T>>> property)
        {
            return GetItems<T>(NameOf(property));
        }

        protected ObservableCollection<T> GetItems<T>(Expression<Func<FSProDocument.IItemHolder, ObservableCollection<T>>> property)
        {
            return GetItems<T>(NameOf(property));
        }

        protected ObservableCollection<T> GetItems<T>(Expression<Func<FSProDocument, ObservableCollection<T>>> property)
        {
            return GetItems<T>(NameOf(property));
        }

        protected void SetItems<T>(Expression<Func<FSProDocument.Publication, ObservableCollection<T>>> property, ObservableCollection<T> value)
        {
            SetItems(NameOf(property), value);
        }

        protected void SetItems<T>(Expression<Func<FSProDocument.IItemHolder, ObservableCollection<T>>> property, ObservableCollection<T> value)
        {
            SetItems(NameOf(property), value);
        }

        protected void SetItems<T>(Expression<Func<FSProDocument, ObservableCollection<T>>> property, ObservableCollection<T> value)
        {
            SetItems(NameOf(property), value);
        }

        private static string NameOf(LambdaExpression property)
        {
            return ((MemberExpression)property.Body).Member.Name;
        }

        private ObservableCollection<T> GetItems<T>(string name)
        {
            var items = _items.FirstOrDefault(x => x.Key == name).Value;
            if (items == null && AutoNewIfNull)
                SetItems(name, items = new ObservableCollection<T>());
            return (ObservableCollection<T>)items;
        }

        private void SetItems(string name, IList value)
        {
            var index = _items.FindIndex(x => x.Key == name);
            if (index < 0)
                _items.Add(new KeyValuePair<string, IList>(name, value));
            else
                _items[index] = new KeyValuePair<string, IList>(name, value);
        }

        /// <summary>
        /// The collection of this element that takes elements of the given type: the one whose
        /// item type is nearest to it.
        /// </summary>
        private IList ItemsFor(Type type)
        {
            var property = GetType().GetProperties()
                .Where(p => p.PropertyType.IsGenericType
                    && p.PropertyType.GetGenericTypeDefinition() == typeof(ObservableCollection<>)
                    && p.PropertyType.GetGenericArguments()[0].IsAssignableFrom(type))
                .OrderByDescending(p => Depth(p.PropertyType.GetGenericArguments()[0]))
                .FirstOrDefault();
            return property == null ? null : (IList)property.GetValue(this);
        }

        private static int Depth(Type type)
        {
            var depth = 0;
            for (; type != null; type = type.BaseType)
                depth++;
            return depth;
        }

        private IList CollectionOf(DocElement element)
        {
            return _items.Select(x => x.Value).FirstOrDefault(x => x != null && x.Contains(element))
                ?? (MisplacedElements.Contains(element) ? MisplacedElements : null);
        }

        #endregion

        #region Tree operations

        /// <summary>
        /// Walks down to the target's position: each slot of ancestors (indexed by ElementLevel)
        /// ends up holding the last element at that level that does not come after the target.
        /// </summary>
        public void GetLastTree(IComparer<DocElement> comparer, DocElement target, DocParentElement[] ancestors)
        {
            foreach (var child in _items.Where(x => x.Value != null).SelectMany(x => x.Value.OfType<DocParentElement>()))
            {
                if (comparer.Compare(child, target) > 0)
                    continue;
                var level = child.ElementLevel;
                ancestors[level] = child;
                Array.Clear(ancestors, level + 1, ancestors.Length - level - 1);
                child.GetLastTree(comparer, target, ancestors);
            }
        }

        /// <summary>
        /// Puts the targets into this element after the given element of their level, in order.
        /// A target at the same place as that element replaces it.
        /// </summary>
        public void InsertElements(IEnumerable<DocParentElement> targets, DocParentElement after, IComparer<DocElement> comparer)
        {
            foreach (var target in targets)
            {
                var items = ItemsFor(target.GetType());
                if (items == null)
                {
                    MisplacedElements.Add(target);
                    continue;
                }
                var index = after == null ? -1 : items.IndexOf(after);
                var replace = index >= 0 && comparer.Compare(after, target) == 0;
                if (replace)
                    items[index] = target;
                else
                    items.Insert(index + 1, target);
                if (this is FSProDocument doc)
                    PlaceRoot(doc.RootItems, replace ? after : null, target, comparer);
                after = target;
            }
        }

        /// <summary>
        /// The document's flat list of its root elements follows its collections, in document order.
        /// </summary>
        private static void PlaceRoot(List<DocParentElement> roots, DocParentElement old, DocParentElement target, IComparer<DocElement> comparer)
        {
            var at = old != null ? roots.IndexOf(old) : roots.FindIndex(x => comparer.Compare(x, target) > 0);
            if (old != null && at >= 0)
                roots[at] = target;
            else
                roots.Insert(at < 0 ? roots.Count : at, target);
        }

        public void RemoveElement(DocElement element)
        {
            CollectionOf(element)?.Remove(element);
            (this as FSProDocument)?.RootItems.Remove(element as DocParentElement);
        }

        public T GetFirstChildOfAssignableType<T>() where T : DocElement
        {
            return ChildrenOfType<T>(this).FirstOrDefault();
        }

        /// <summary>
        /// Counts the elements below this one on top of the count given, and tells whether that
        /// goes past maxCount.
        /// </summary>
        protected bool HasMaxCount(int count, int maxCount)
        {
            return count + ChildrenOfType<DocParentElement>(this).Count > maxCount;
        }

        /// <summary>
        /// Every element of the given type below the element, in document order.
        /// </summary>
        public static List<T> ChildrenOfType<T>(DocParentElement element) where T : DocElement
        {
            var result = new List<T>();
            foreach (var child in element.Children)
            {
                if (child is T item)
                    result.Add(item);
                if (child is DocParentElement parent)
                    result.AddRange(ChildrenOfType<T>(parent));
            }
            return result;
        }

        /// <summary>
        /// Finds the element with the given id at or below the element; the result pairs it with
        /// its parent.
        /// </summary>
        public static Tuple<DocParentElement, DocParentElement> FindByGuid(DocParentElement element, string guid, DocParentElement parent)
        {
            if (element.Guid == guid)
                return Tuple.Create(element, parent);
            foreach (var child in element.Children.OfType<DocParentElement>())
            {
                var found = FindByGuid(child, guid, element);
                if (found != null)
                    return found;
            }
            return null;
        }

        public static bool Replace(DocParentElement parent, DocParentElement oldElement, DocParentElement newElement)
        {
            var items = parent.CollectionOf(oldElement);
            if (items == null)
                return false;
            items[items.IndexOf(oldElement)] = newElement;
            var root = (parent as FSProDocument)?.RootItems.IndexOf(oldElement) ?? -1;
            if (root >= 0)
                ((FSProDocument)parent).RootItems[root] = newElement;
            return true;
        }

        public static void AddAnyErrors(List<ValidationError> errors, DocElement element)
        {
            errors.AddRange(element.Errors);
            if (element is DocParentElement parent)
            {
                foreach (var child in parent.Children)
                    AddAnyErrors(errors, child);
            }
        }

        protected static bool HasAnyErrors(DocElement element)
        {
            return element.HasErrors || (element as DocParentElement)?.Children.Any(HasAnyErrors) == true;
        }

        protected static void Clear(DocParentElement element)
        {
            element._items.Clear();
            element.MisplacedElements.Clear();
            element.Errors.Clear();
        }

        #endregion
    }
}
