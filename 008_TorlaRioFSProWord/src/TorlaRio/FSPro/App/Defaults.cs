/*
 * Manages the default configuration files kept in the store. MissingDefaults and MissingFiles
 * check, type by type, whether StoreHelper already holds a default. They return the names of the
 * absent ones, using an alias where given and the type name otherwise. CreateDefaults writes a
 * fresh default for each settings type. The document settings are written as XML straight to the
 * program-files data path, and the update version is written only when none exists yet.
 * RemoveFromAppData deletes stored copies through StoreHelper.Delete.
 */
using System.Collections.Generic;
using System.IO;
using System;
using TorlaRio.Core;
using TorlaRio.Core.Store;
using TorlaRio.Core.License;
using TorlaRio.Core.I18n;
using TorlaRio.FSPro.Store;
using static TorlaRio.FSPro.Store.UIData;
using TorlaRio.FSPro.Converters;
using TorlaRio.FSPro.Enums;
using TorlaRio.Update.Store;
using Unit = TorlaRio.FSPro.Enums.MeasureUnit;

namespace TorlaRio.FSPro.App
{
    public static class Defaults
    {
        /// <summary>
        /// An empty result means every listed default already exists.
        /// </summary>
        public static List<string> MissingDefaults()
        {
            List<string> missing = new List<string>();

            missing.AddIfMissing<FSPro5Settings>();
            missing.AddIfMissing<FSPro5Settings>();
            missing.AddIfMissing<FSProDocumentSettings>();
            missing.AddIfMissing<FontSet>();
            missing.AddIfMissing<List<FSProTable>>("Tables");
            missing.AddIfMissing<ElementCreationSettings>();
            missing.AddIfMissing<List<FontSet.Symbol>>("Symbols");
            missing.AddIfMissing<LicenseConfig>();
            missing.AddIfMissing<UpdateVersion>();
            missing.AddIfMissing<List<Stylesheet>>("StyleSheetList");
            missing.AddIfMissing<PublisherSettings>();

            return missing;
        }

        /// <summary>
        /// Extends MissingDefaults with the aliases list, which CreateDefaults does not write.
        /// </summary>
        public static List<string> MissingFiles()
        {
            List<string> missing = MissingDefaults();

            missing.AddIfMissing<List<Alias>>("Aliases");

            return missing;
        }

        /// <summary>
        /// Overwrites each listed default unconditionally, except UpdateVersion.
        /// </summary>
        public static void CreateDefaults()
        {
            FSPro5Settings sett = new FSPro5Settings();
            sett.Language = Languages.EnglishUS.Code;
            sett.DefaultFontSetName = null;
            sett.DefaultRowsInTables = 3;

            /* Save the settings to the default location, using the standard serialization code.
             * We do it this way instead of using the StoreHelper.CreateDefaults because settings
             * needs to be preserved - whereas the others - the create defaults method removes the cache
             file and forces a reload of the defaults. */
            StoreHelper.SaveToDefault(sett);


            // Block label width defaults to 1.2 inches, with the override off.
            FSProDocumentSettings docSett = new FSProDocumentSettings()
            {
                ApplyTitleNumberingTo = new List<Headings>(),
                FontSetName = null,
                OverrideBlockLabelWidth = false,
                BlockLabelWidth = new MeasureSize
                {
                    Unit = Unit.Inches, // default

                    UnitValue = 1.2f,
                },                
            };
            

            /* To-Xml + To-File */
            string docS = docSett.ToXml();

            // Written by path as XML text, not through StoreHelper.SaveToDefault like the other
            // types.
            File.WriteAllText(StoreRegistry.GetPath<FSProDocumentSettings>(null, StoreLocation.ProgFilesData), docS);

            FSProDocumentSettings test = FSProDocumentSettings.FromXml(docS);

            Settings42.CheckImport();

            ElementCreationSettings e = new ElementCreationSettings()
            {
                Map = new ElementCreationSettings.MapSettings()
                {
                    StartsOnNewPage = true,
                    NumberOfBlocks = 1,
                },

                Block = new ElementCreationSettings.BlockSettings()
                {
                    NumberOfColumns = 2,
                    ShowBlockLines = true,
                    BlockLabelInColumn2 = false,
                    BlockLabelPlaceholderText = Translations.BlockLabel.Text,
                },
            };

            StoreHelper.SaveToDefault(e);

            List<FontSet.Symbol> symbols = new List<FontSet.Symbol>()
            {
                new FontSet.Symbol("Symbol", 213),
                new FontSet.Symbol("Wingdings 2", 152),
                new FontSet.Symbol("Wingdings 2", 153),
                new FontSet.Symbol("Wingdings 2", 161),
                new FontSet.Symbol("Wingdings", 118),
                new FontSet.Symbol("Wingdings", 216),
                new FontSet.Symbol("Wingdings", 252),

            };
            StoreHelper.SaveToDefault(symbols);

            LicenseConfig conf = LicenseConfig.Default;
            StoreHelper.SaveToDefault(conf);

            // Only writes an update version if none is stored, so an existing version value
            // survives a reset of the defaults.
            if (!StoreHelper.DefaultExists<UpdateVersion>())
            {
                StoreHelper.SaveToDefault(new UpdateVersion()
                {
                    Version = 1,
                    Date = new DateTime(2012, 11, 1)
                });
            }

            // Only the mobile stylesheet gets a category set explicitly.
            List<Stylesheet> list = new List<Stylesheet>()
            {
                new Stylesheet("default.xsl"),
                new Stylesheet("screen.css"),
                new Stylesheet("mobile.css")
                    {
                        Category =  Stylesheet.CategoryType.Mobile
                    },
            };
            StoreHelper.SaveToDefault(list);

            var publisherSettings = new PublisherSettings();
            StoreHelper.SaveToDefault(publisherSettings);
        }

        /// <summary>
        /// Removes the stored settings, tables, font set, wizard documents, symbols, license,
        /// update version and stylesheet list.
        /// </summary>
        public static void RemoveFromAppData()
        {
            StoreHelper.Delete<FSPro5Settings>();
            StoreHelper.Delete<FSProDocumentSettings>();
            StoreHelper.Delete<List<FSProTable>>();
            StoreHelper.Delete<ElementCreationSettings>();

            StoreHelper.Delete<FontSet>();

            StoreHelper.Delete<List<FSProTable>>();
            StoreHelper.Delete<List<WizardDoc>>();
            StoreHelper.Delete<List<FontSet.Symbol>>();

            StoreHelper.Delete<LicenseConfig>();
            StoreHelper.Delete<UpdateVersion>();
            StoreHelper.Delete<List<Stylesheet>>();
        }

        /// <summary>
        /// Adds the alias if one is given, otherwise the type's Name. Aliases matter for generic
        /// types: List&lt;FSProTable&gt; would report "List`1", so "Tables" is passed instead.
        /// </summary>
        public static void AddIfMissing<T>(this List<string> list, string alias = null)
        {
            if (StoreHelper.DefaultExists<T>())
            {
                return;
            }

            list.Add(alias ?? typeof(T).Name);
        }
    }
}
