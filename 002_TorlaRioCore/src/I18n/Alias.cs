/*
 * XML-serialized pair mapping a translation key to its alias key.
 */
using System.Xml.Serialization;

namespace TorlaRio.Core.I18n
{
    public class Alias
    {
        [XmlAttribute("Key")]
        public string Key { get; set; }

        [XmlAttribute("AliasKey")]
        public string AliasKey { get; set; }

    }
}
