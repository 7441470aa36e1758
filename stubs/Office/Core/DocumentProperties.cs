// Stand-in for Office core (Microsoft.Office.Core): document properties, custom XML parts and IAccessible.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;

namespace Microsoft.Office.Core
{
    public enum MsoDocProperties { msoPropertyTypeNumber = 1, msoPropertyTypeBoolean = 2, msoPropertyTypeDate = 3, msoPropertyTypeString = 4, msoPropertyTypeFloat = 5 }

    public class DocumentProperty
    {
        private readonly DocumentProperties _owner;
        internal readonly int BuiltinId;
        internal DocumentProperty(DocumentProperties owner, string name, MsoDocProperties type, object value, int builtinId = 0)
        {
            _owner = owner; Name = name; Type = type; Value = value; BuiltinId = builtinId;
        }
        public string Name { get; }
        public dynamic Value { get; set; }
        public MsoDocProperties Type { get; set; }
        public void Delete() { if (BuiltinId != 0) throw new COMException("A built-in property cannot be deleted."); _owner.List.Remove(this); }
    }

    /// <summary>The built-in or the custom properties of a document; indexed by name or by WdBuiltInProperty number.</summary>
    public class DocumentProperties : IEnumerable
    {
        internal readonly List<DocumentProperty> List = new List<DocumentProperty>();

        internal static DocumentProperties BuiltIns()
        {
            var p = new DocumentProperties();
            var names = new[] { "Title", "Subject", "Author", "Keywords", "Comments", "Template", "Last Author", "Revision Number", "Application Name" };
            // Only these fourteen of Word's built-in properties exist here, each starting empty or
            // zero; others Word has, such as Creation Date, throw here instead of being returned.
            for (int i = 0; i < names.Length; i++) p.List.Add(new DocumentProperty(p, names[i], MsoDocProperties.msoPropertyTypeString, "", i + 1));
            p.List.Add(new DocumentProperty(p, "Category", MsoDocProperties.msoPropertyTypeString, "", 18));
            p.List.Add(new DocumentProperty(p, "Manager", MsoDocProperties.msoPropertyTypeString, "", 20));
            p.List.Add(new DocumentProperty(p, "Company", MsoDocProperties.msoPropertyTypeString, "", 21));
            p.List.Add(new DocumentProperty(p, "Number of bytes", MsoDocProperties.msoPropertyTypeNumber, 0, 22));
            p.List.Add(new DocumentProperty(p, "Hyperlink base", MsoDocProperties.msoPropertyTypeString, "", 29));
            return p;
        }

        internal DocumentProperty Find(string name) => List.FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));

        public int Count => List.Count;
        public IEnumerator GetEnumerator() => List.ToList().GetEnumerator();

        public DocumentProperty this[object Index]
        {
            get
            {
                // A number is matched against the built-in id, not a position, so custom
                // properties, whose id is 0, cannot be reached by number as they can in Office.
                var p = Index is string s ? Find(s) : Index is Enum || Index is int ? List.FirstOrDefault(x => x.BuiltinId == Convert.ToInt32(Index)) : null;
                return p ?? throw new ArgumentException("Value does not fall within the expected range.");
            }
        }

        public DocumentProperty Add(string Name, bool LinkToContent, object Type = null, object Value = null, object LinkSource = null)
        {
            if (Find(Name) != null) throw new COMException("A property with this name already exists.");
            // LinkToContent and LinkSource are ignored, so no property is linked to document
            // content as Office allows.
            var p = new DocumentProperty(this, Name, Type == null ? MsoDocProperties.msoPropertyTypeString : (MsoDocProperties)Convert.ToInt32(Type), Value);
            List.Add(p);
            return p;
        }
    }

    public class CustomXMLNode
    {
        internal CustomXMLNode(string text) { Text = text; }
        public string Text { get; }
    }

    public class CustomXMLPart
    {
        private readonly XmlDocument _xml = new XmlDocument();
        internal CustomXMLPart(string xml) { _xml.LoadXml(xml); }
        public CustomXMLNode SelectSingleNode(string XPath) { var n = _xml.SelectSingleNode(XPath); return n == null ? null : new CustomXMLNode(n.InnerText); }
    }

    public class CustomXMLParts : IEnumerable
    {
        private readonly List<string> _parts;
        internal CustomXMLParts(List<string> parts) { _parts = parts; }
        public IEnumerator GetEnumerator() => _parts.Select(x => new CustomXMLPart(x)).ToList().GetEnumerator();
    }

    [Guid("618736E0-3C3D-11CF-810C-00AA00389B71")]
    public interface IAccessible
    {
        int accChildCount { get; }
        string get_accName(object varChild);
        object get_accRole(object varChild);
        object get_accState(object varChild);
    }
}
