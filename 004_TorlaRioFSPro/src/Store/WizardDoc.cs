/*
 * Describes a wizard document for XML serialization: attributes for font set, built-in flag,
 * display order and file name, plus a list of per-language translations. CurrentTranslation picks
 * the translation for the active language, caches it, and fills its NameAndSuffix; assigning any
 * value to it clears that cache so the next read picks again.
 */
using System.Collections.Generic;
using System.Linq;
using TorlaRio.Core.I18n;
using TorlaRio.Core.Store;

namespace TorlaRio.FSPro.Store
{
    public class WizardDoc : NamedItemBase
    {
        #region Properties

        [System.Xml.Serialization.XmlAttribute]
        public string FontSet { get; set; }

        [System.Xml.Serialization.XmlAttribute]
        public bool IsBuiltin { get; set; }

        [System.Xml.Serialization.XmlAttribute]
        public int DisplayOrder { get; set; }

        [System.Xml.Serialization.XmlAttribute]
        public string FileName { get; set; }

        public List<Translation> Translations { get; set; }

        /// <summary>
        /// Holds the cached result of CurrentTranslation; null means it has not been chosen yet.
        /// </summary>
        private Translation myTranslation;

        [System.Xml.Serialization.XmlIgnore]
        public Translation CurrentTranslation
        {
            get
            {
                if (myTranslation == null)
                {
                    // SingleOrDefault throws if two translations share the active legacy code.
                    myTranslation = Translations.SingleOrDefault(x => x.LanguageCode == TranslationHelper.Current.LegacyCode);
                    if (myTranslation == null)
                    {
                        // Falls back to the first listed translation; if Translations is empty,
                        // the result stays null and nothing is cached.
                        myTranslation = Translations.FirstOrDefault();
                    }
                    if (myTranslation != null)
                    {
                        // Set only when the cache is filled, so later NameSuffix changes show only
                        // after the cache is cleared.
                        myTranslation.NameAndSuffix = myTranslation.Name + NameSuffix;
                    }
                }

                return myTranslation;
            }
            // The assigned value is discarded.
            set { myTranslation = null; }
        }


        #endregion

        #region Methods

        public override string ToString()
        {
            return Name;
        }


        #endregion

        public class Translation
        {
            #region Properties

            [System.Xml.Serialization.XmlAttribute]
            public string LanguageCode { get; set; }

            /// <summary>
            /// Name is the UI-Name.
            /// </summary>
            [System.Xml.Serialization.XmlAttribute]
            public string Name { get; set; }

            /// <summary>
            /// NameAndSuffix is the Name with the NameSuffix appended. Is not stored to XML.
            /// </summary>
            [System.Xml.Serialization.XmlIgnore]
            public string NameAndSuffix { get; set; }

            [System.Xml.Serialization.XmlAttribute]
            public string Description { get; set; }

            #endregion
        }
    }
}
