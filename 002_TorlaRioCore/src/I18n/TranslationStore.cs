using System.Collections.Generic;
using System.Xml.Serialization;
using TorlaRio.Core.Store;

namespace TorlaRio.Core.I18n
{
    /// <summary>
    /// One language's texts, stored as Translations.&lt;code&gt;.dat:
    /// &lt;Translations&gt;&lt;Item key="..."&gt;text&lt;/Item&gt;...&lt;/Translations&gt;, the same item form
    /// that LogHelper.LogMissingTranslations writes. FileName holds the language code once read.
    /// </summary>
    [XmlRoot("Translations")]
    public class TranslationStore : ILoadedFile
    {
        [XmlIgnore]
        public string FileName { get; set; }

        [XmlIgnore]
        public string FilePath { get; set; }

        [XmlElement("Item")]
        public List<TranslationItem> Translations { get; set; } = new List<TranslationItem>();

        public void Add(string key, string text)
        {
            Translations.Add(new TranslationItem { Key = key, Text = text });
        }

        public class TranslationItem
        {
            [XmlAttribute("key")]
            public string Key { get; set; }

            [XmlText]
            public string Text { get; set; }
        }
    }
}
