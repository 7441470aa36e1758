/*
 * Defines the fixed set of Language instances as static fields. Each is made through Create, which
 * prefixes its name with KeyPrefix to form its translation key and adds it to List. Static
 * initializers run in textual order, so List and Array must stay declared above the language
 * fields, or Create would find List null. All copies List into an array on first use and reuses
 * it. The lookups by code or name use Single, so they throw when no language, or more than one,
 * matches.
 */
using System.Collections.Generic;
using System.Linq;

namespace TorlaRio.Core.I18n
{
    public static class Languages
    {
        internal const string KeyPrefix = "Languages.";

        private static List<Language> List = new List<Language>();

        private static Language[] Array = null;

        public static Language[] All
        {
            get { return Array ?? (Array = List.ToArray()); }
        }
        //Set in Application load
        public static Language Default { get; set; }

        public static Language GetLanguage(string code)
        {
            return All.Single(x => x.Code == code);
        }

        public static Language GetLanguageFromName(string name)
        {
            return All.Single(x => x.Name == name);
        }

        private static Language Create(string name, string text, string code, string legacyCode, string baseName)
        {
            // Example: Create("Dutch", ...) gives the key "Languages.Dutch".
            Language language = new Language(KeyPrefix + name, text, code, legacyCode, baseName);
            List.Add(language);

            return language;
        }

        public static readonly Language EnglishUS = Create("EnglishUS", "English (US)", "en-US", "US", null);
        public static readonly Language EnglishUK = Create("EnglishUK", "English (UK)", "en-UK", "UK", null);
        public static readonly Language Dutch = Create("Dutch", "Dutch", "nl", "NL", null);
        public static readonly Language French = Create("French", "French", "fr", "F", null);
        public static readonly Language FrenchCA = Create("FrenchCA", "French (Canada)", "fr-ca", "CAN", "French");
        public static readonly Language German = Create("German", "German", "de", "D", null);
        public static readonly Language Danish = Create("Danish", "Danish", "da", "DA", null);
        public static readonly Language Japanese = Create("Japanese", "Japanese", "ja", "J", null);
        public static readonly Language Italian = Create("Italian", "Italian", "it", "IT", null);
        public static readonly Language Spanish = Create("Spanish", "Spanish", "es", "SPA", null);
        public static readonly Language Turkish = Create("Turkish", "Turkish", "tu", "TU", null);
        public static readonly Language Polish = Create("Polish", "Polish", "pl", "PL", null);
        public static readonly Language Russian = Create("Russian", "Russian", "ru", "RU", null);
        public static readonly Language Arabic = Create("Arabic", "Arabic", "ar", "AR", null);
        public static readonly Language Chinese = Create("Chinese", "Chinese", "cn", "CN", null);
    }
}
