/*
 * Builds the document outline tree: SetDocument wraps each top-level child of an FSProDocument in
 * an FsproDocumentTreeElement and links those roots. The other members pass each request on to the
 * roots, to gather level flags, find the element for a validation error, or collapse and expand.
 * Collapse state is kept in one Guid-keyed memory shared by every element the handler creates, so
 * it survives rebuilds. InfoTypeConverter turns a tree element into the translated infotype text
 * used as its outline tooltip.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using TorlaRio.FSPro.Store;
using TorlaRio.FSPro.Enums;
using TorlaRio.Core.Store;
using TorlaRio.Core.I18n;
using ValidationError = TorlaRio.FSPro.Store.ValidationError;

#endregion

namespace TorlaRio.FSPro.UI
{
    /// <summary>
    /// One-way binding converter from an outline element to its infotype text; ConvertBack is never
    /// supported.
    /// </summary>
    internal class InfoTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var docItem = (value as FsproDocumentTreeElement).DocElement;

            // Elements with no DocElement fall back to the wrapper's own ToString text.
            return (docItem != null) ? GetOutlineToolTip(docItem) : value.ToString();
        }

        private static object GetOutlineToolTip(DocElement item)
        {
            InfoType infotype;
            // The prefix test ignores case, but the enum parse below does not, so the text after
            // the underscore must match an InfoType name exactly.
            if (item.IconKey.ToLower().StartsWith("infotype"))
            {
                // Takes the segment after the first underscore, so "InfoType_Foo_Bar" yields
                // "Foo"; anything after a second underscore is ignored.
                var type_string = item.IconKey.Split('_').ToArray()[1];
                infotype = (InfoType) Enum.Parse(typeof (InfoType), type_string);
            }
            else
            {
                infotype = InfoType.Undefined;
            }

            // Icon keys without the infotype prefix show the text for InfoType.Undefined.
            return EnumTranslator.GetEnumText(infotype);
        }


        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class FsproDocumentTreeViewHandler : ITreeViewHandler
    {
        #region ICollapsedMemory Members

        /// <summary>
        /// Remembers collapsed elements by Guid rather than by tree element, so state carries over
        /// when SetDocument builds new wrappers for the same elements.
        /// </summary>
        private class CollapsedMemory : FsproDocumentTreeElement.ICollapsedMemory
        {
			public void SetCollapsed(DocElement element, bool collapsed)
            {
                if (collapsed)
                {
                    if (!_collapsed.Contains(element.Guid)) { _collapsed.Add(element.Guid); }
                }
                else
                {
                    if (_collapsed.Contains(element.Guid)) { _collapsed.Remove(element.Guid); }
                }
            }

			public bool GetCollapsed(DocElement element)
            {
                return _collapsed.Contains(element.Guid);
            }

            private HashSet<string> _collapsed = new HashSet<string>();
        }

        #endregion ICollapsedMemory Members

        #region ITreeViewHandler Members

        public FsproDocumentTreeViewHandler()
        {
        }

        public void SetDocument(FSProDocument doc)
        {
            FSPro5Settings settings = StoreHelper.Read<FSPro5Settings>();
            // With the outline pane hidden, the tree is not rebuilt and _doc keeps its earlier
            // value; the root list is only made non-null so bindings and loops have something to
            // read.
            if (settings.HideOutlinPane)
            {
                if (this._rootElements == null)
                    this._rootElements = new ObservableCollection<ITreeElement>();
                return;
            }
            this._doc = doc;
            // Roots get a null parent and all share _collapsedMemory.
            this._rootElements = new ObservableCollection<ITreeElement>(from p in doc.Children select new FsproDocumentTreeElement(null, p, _collapsedMemory));

            // Linking runs after the whole root list exists, because it works across the
            // collection rather than per element.
            FsproDocumentTreeElement.LinkElements(this._rootElements);
        }

        public bool[] GetLevelPresence()
        {
            // One shared six-slot array; a flag set by any root stays set for the rest of the
            // scan.
            bool[] hasLevel = new bool[6];
            foreach (FsproDocumentTreeElement child in this._rootElements)
                child.SetLevelPresence(hasLevel);
            return hasLevel;
        }

        public ITreeElement GetElement(ValidationError error)
        {
            // Searches roots in order and returns the first match, or null if no root holds the
            // error.
            foreach (FsproDocumentTreeElement child in this._rootElements)
            {
                ITreeElement found = child.GetElement(error);
                if (found != null)
                    return found;
            }
            return null;
        }

        public List<ValidationError> GetValidationErrors()
        {
            // Returns null, not an empty list, when no document has been set, so callers can tell
            // "no document" apart from "no errors".
            if (this._doc == null)
                return null;
            List<ValidationError> validationErrors = new List<ValidationError>();
            DocParentElement.AddAnyErrors(validationErrors, _doc);
            return validationErrors;
        }

        public ObservableCollection<ITreeElement> RootElements
        {
            get { return this._rootElements; }
        }

        public void MoveTo(ITreeElement elementToMove, ITreeElement targetElement, bool before)
        {
            throw new NotImplementedException();
        }

        public void CollapseToLevel(int level)
        {
            foreach (FsproDocumentTreeElement child in this.RootElements)
                child.CollapseToLevel(level);
        }

        public void ShowAll()
        {
            foreach (FsproDocumentTreeElement child in this.RootElements)
                child.ShowAll();
        }

        private FSProDocument _doc;
        private ObservableCollection<ITreeElement> _rootElements;
        /// <summary>
        /// Created once per handler and reused by every SetDocument call.
        /// </summary>
        private FsproDocumentTreeElement.ICollapsedMemory _collapsedMemory = new CollapsedMemory();

        #endregion ITreeViewHandler Members
    }
}
