/*
 * Describes a stylesheet entry, either CSS (with its Mobile variant) or XSL, flagged as builtin or
 * user-added. The constructor that takes a name derives everything from the file name. For
 * example, "print.css" yields Name "print", Category CSS and IsBuiltin true. Allowed and
 * IsCategoryEditable keep an XSL sheet fixed, while CSS and Mobile sheets may switch between each
 * other.
 */
using TorlaRio.Core.Store;
using System;
using System.IO;
using System.Xml.Serialization;

namespace TorlaRio.FSPro.Store
{
    [Serializable]
    public class Stylesheet : NamedItemBase
    {
        /// <summary>
        /// Shared arrays returned by Allowed; every caller gets the same instance.
        /// </summary>
        private static readonly CategoryType[] XslList;
        private static readonly CategoryType[] CssList;
        static Stylesheet()
        {
            XslList = new[] { CategoryType.XSL };
            CssList = new[] { CategoryType.CSS, CategoryType.Mobile };
        }

        public enum CategoryType
        {
            CSS,
            Mobile, 
            XSL
        }

        public Stylesheet(string name)
        {
            IsBuiltin = true;
            // Only the exact extension ".css" gives CSS, and any other extension gives XSL. The
            // comparison is case-sensitive, so "STYLE.CSS" is classed as XSL.
            Category = (Path.GetExtension(name) == ".css" ? CategoryType.CSS : CategoryType.XSL);
            Name = Path.GetFileNameWithoutExtension(name);
            FileName = name;
        }

        /// <summary>
        /// Leaves IsBuiltin false and Category at CSS, the enum's first value; XmlSerializer needs
        /// this parameterless constructor.
        /// </summary>
        public Stylesheet()
        {
        }

        CategoryType _category;
        [XmlAttribute]
        public CategoryType Category
        {
            get
            {
                return _category;
            }
            set
            {
                // The change notification is raised only for an actual change, so assigning the
                // current value is silent.
                if (_category == value)
                    return;

                _category = value;
                this.OnPropertyChanged("Category");
            }
        }

        [XmlAttribute]
        public bool IsBuiltin { get; set; }

        [XmlAttribute]
        public string FileName { get; set; }

        [XmlIgnore]
        public CategoryType[] Allowed
        {
            get
            {
                return Category == CategoryType.XSL ? XslList : CssList;
            }
        }

        [XmlIgnore]
        public bool IsCategoryEditable
        {
            get
            {
                return Category != CategoryType.XSL;
            }
        }

        [XmlIgnore]
        public bool CanModify
        {
            get
            {
                //cannot modify or delete hard coded ones
                return !IsBuiltin;
            }
        }
    }
}
