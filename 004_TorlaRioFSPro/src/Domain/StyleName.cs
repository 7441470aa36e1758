/*
 * Holds a style's display name, a fixed invariant name, an optional alias and a custom flag; the
 * display name can later be replaced by a localized one.
 */
using System;
using System.Globalization;

namespace TorlaRio.FSPro.Domain
{
    public class StyleName
    {
        public StyleName(string name)
        {
            this.InvariantName = this.Name = name;
        }

        /// <summary>
        /// Name and alias are joined with the current culture's list separator, e.g. "Heading" and
        /// "H1" give "Heading,H1" where that separator is a comma.
        /// </summary>
        public StyleName(string name, string alias) : this(string.Format("{0}{1}{2}", name, CultureInfo.CurrentCulture.TextInfo.ListSeparator, alias))
        {
            this.AliasName = alias;
        }

        public StyleName(string name, Boolean isCustom) :this(name)
        {
            IsCustom = isCustom;
        }

        public string Name { get; private set; }
        public string InvariantName { get; private set; }
        public string AliasName { get; private set; }
        public Boolean IsCustom { get; private set; }    

        /// <summary>
        /// Matches against Name only, so after SetLocalName the localized name is what compares
        /// equal.
        /// </summary>
        public static bool operator ==(string styleName, StyleName style)
        {
            return style.Name == styleName;
        }

        public static bool operator !=(string styleName, StyleName style)
        {
            return style.Name != styleName;
        }

        /// <summary>
        /// InvariantName keeps the constructor value.
        /// </summary>
        public void SetLocalName(string name)
        {
            this.Name = name;
        }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
