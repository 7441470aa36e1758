/*
 * Holds document-level settings (font set, block label width, numbering options) and stores them
 * as a compact XML element named ds with short attribute names. FromDefault makes sure a settings
 * file exists, reads it and hands the text to FromXml. FromXml rewrites the bare ds and blw tags
 * into the xsi-prefixed namespace that the XmlRoot attribute expects, then deserializes. ToXml
 * reverses this by stripping declarations, namespace attributes and the xsi: prefix, so its output
 * is the bare form that FromXml accepts. The heading list is persisted only through the
 * ApplyTitleNumberings string attribute.
 */
using TorlaRio.Core.Helpers;
using TorlaRio.Core.Store;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace TorlaRio.FSPro.Store
{
    [Serializable]
    [XmlRoot(ElementName = "ds", Namespace = "http://www.w3.org/2001/XMLSchema-instance")]
    public class FSProDocumentSettings
    {
        /// <summary>
        /// Starts at Number, so a ds element without an ntype attribute deserializes to that value.
        /// </summary>
        FontSet.NumberType _numberType = FontSet.NumberType.Number;

        [XmlAttribute(AttributeName = "font")]
        public string FontSetName { get; set; }
        [XmlAttribute(AttributeName = "isblw")]
        public bool OverrideBlockLabelWidth { get; set; }

        [XmlAttribute(AttributeName = "tsp")]
        public bool TSPNotAgain { get; set; }

        [XmlElement("blw")]
        public MeasureSize BlockLabelWidth { get; set; }

        [XmlAttribute(AttributeName = "ntype")]
        public FontSet.NumberType NumberType
        {
            get
            {
                return _numberType;
            }
            set
            {
                _numberType = value;
            }
        }

        [XmlAttribute(AttributeName = "anfm")]
        public bool AutoNumberFirstMap { get; set; }

        [XmlAttribute(AttributeName = "san")]
        public int StartAtNumbering { get; set; }

        [XmlIgnore]
        public List<Enums.Headings> ApplyTitleNumberingTo { get; set; }

        /// <summary>
        /// Serialized form of ApplyTitleNumberingTo: the enum values as integers, joined with
        /// commas. For example, headings with values 1 and 3 give "1,3" and read back as a list of
        /// those two headings.
        /// </summary>
        [XmlAttribute(AttributeName = "atn")]
        public string ApplyTitleNumberings
        {
            get
            {
                // A null or empty list gives an empty string, which the setter turns back into an
                // empty list.
                if (ApplyTitleNumberingTo == null || ApplyTitleNumberingTo.Count() <= 0)
                    return string.Empty;

                return string.Join(",", ApplyTitleNumberingTo.Select(f => ((int)f).ToString()).ToArray());
            }
            set
            {
                // Null or empty input yields an empty list, never null. Each part must parse as an
                // int or int.Parse throws.
                if (!string.IsNullOrEmpty(value))
                {
                    ApplyTitleNumberingTo = value.Split(',')
                                                .Select(f => (Enums.Headings)int.Parse(f)).ToList();
                }
                else
                    ApplyTitleNumberingTo = new List<Enums.Headings>();
            }
        }

        public static FSProDocumentSettings FromDefault()
        {
            // A new user has no copy yet; the shipped default is copied, as StoreHelper.ReadOrDefault does.
            string docSettingsPath = StoreHelper.CopyDefaultIfMissing<FSProDocumentSettings>();

            IOHelper.CheckFileExists(docSettingsPath, "Document Settings");
            // Reads the whole file as text so the tag rewriting in FromXml can run on it before
            // deserialization.
            string xml = File.ReadAllText(docSettingsPath);
            return FromXml(xml);
        }

        public static FSProDocumentSettings FromXml(string xml)
        {
            // Order matters: the namespace declaration must go into the opening tag before the
            // general "<ds" replacement, because afterwards "<ds " no longer matches. Example: <ds
            // font="A"><blw/></ds> becomes <xsi:ds xmlns:xsi="..." font="A"><xsi:blw/></xsi:ds>.
            xml = xml.Replace("<ds ", "<ds xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" ");
            xml = xml.Replace("</ds", "</xsi:ds");
            xml = xml.Replace("<ds", "<xsi:ds");
            xml = xml.Replace("<blw", "<xsi:blw");
            return StoreHelper.FromXml<FSProDocumentSettings>(xml);
        }

        public string ToXml()
        {
            // The result of StoreHelper.ToXml is post-processed, so that everything FromXml
            // re-adds is stripped and the two methods round-trip.
            string xml = StoreHelper.ToXml(this);

            xml = xml.Replace("xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" ", string.Empty);
            xml = xml.Replace(" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"", string.Empty);
            // Both declaration forms are removed, the one with the utf-16 encoding attribute and
            // the plain one.
            xml = xml.Replace("<?xml version=\"1.0\" encoding=\"utf-16\"?>", string.Empty);
            xml = xml.Replace("<?xml version=\"1.0\"?>", string.Empty);
            // Turns xsi:ds and xsi:blw back into ds and blw. This runs after the xmlns:xsi
            // attribute was already removed on the line above.
            xml = xml.Replace("xsi:", string.Empty);
            return xml.Trim();
        }
    }
}
