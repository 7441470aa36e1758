/*
 * Tests importing the settings of an older 4.2 install. A helper writes a 4.2 install into a
 * temporary local data folder: its config, language and translation files, one style set, a table
 * file and the wizard document list. The first test runs the import and reads the converted style
 * set, CSS, table and wizard documents back from the program data store, then restores the store
 * files it replaced. The second test zips a 4.2 export, checks that it is recognised, and reads a
 * style set and tables from files extracted out of it.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FSWizard;
using Ionic.Zip;
using TorlaRio.Core.Store;
using TorlaRio.FSPro.Converters;
using TorlaRio.FSPro.Store;
using TorlaRio.Tests.Core;
using Xunit;

namespace TorlaRio.Tests.FSPro
{
    /// <summary>
    /// xUnit supplies the shared CoreInstall fixture of this collection and does not run classes of
    /// one collection in parallel, which matters because these tests write to the same store
    /// folders.
    /// </summary>
    [Collection("Core")]
    public class Import42Tests
    {
        readonly CoreInstall _install;

        public Import42Tests(CoreInstall install)
        {
            _install = install;
            // xUnit builds a new instance for each test, so this runs before every test against
            // the same shared install.
            FSProInstall.Ensure(install);
        }

        /// <summary>
        /// Builds one IMIStyle element: bold 10pt in the given font, colour components 1, 2 and 3,
        /// and a left indent of 0.5. Name and font go into single-quoted attributes as they are, so
        /// they must not contain a quote or '&lt;'.
        /// </summary>
        private static string Style(string name, string font) =>
            "<IMIStyle name='" + name + "' basestyle='Normal' nextparastyle='Body'>" +
            "<font name='" + font + "' size='10' bold='true' italic='false' underlinestyle='none' colorRed='1' colorGreen='2' colorBlue='3'/>" +
            "<paragraphformat halign='left'><spacing before='6' after='3' linespacingrule='single'/><indent left='0.5' right='0'/></paragraphformat>" +
            "<bullets/><borders/></IMIStyle>";

        /// <summary>
        /// Two wizard documents in a fixed order: 'proc' is marked Builtin and has the title
        /// Procedure, while 'memo' has no Builtin attribute. The import test expects exactly this
        /// order and proc's single translation.
        /// </summary>
        private const string Wizards = "<WIZARDDOCUMENTS>" +
            "<WIZARDDOCUMENT name='proc' Builtin='True'><LANGUAGE lang='US'><TITLE value='Procedure' fontset='Arial' displayorder='2'/>" +
            "<DESCRIPTION text='A procedure'/><TEMPLATENAME file='proc.dotx'/></LANGUAGE></WIZARDDOCUMENT>" +
            "<WIZARDDOCUMENT name='memo'><LANGUAGE lang='US'><TITLE value='Memo'/><DESCRIPTION text='A memo'/><TEMPLATENAME file='memo.dotx'/></LANGUAGE></WIZARDDOCUMENT>" +
            "</WIZARDDOCUMENTS>";

        /// <summary>
        /// A 4.2 install in the temp local data folder: its settings, one style set, a table file
        /// and the wizard document list.
        /// </summary>
        private static string Write42Install(TempLocalAppData env)
        {
            // The files below are written straight into this folder, so Dir yields an existing
            // folder under the temporary root.
            var folder = env.Dir("TorlaRio", "FS Pro 4.2");
            // All paths point at the same folder, and the remote and local table settings both
            // name remote.xml, so one table file serves both. The local path ends with a separator
            // and the remote one does not. The single fontset 'Standard' names IMIStyles.xml,
            // which is written below, and TemplateLanguage 1033 matches the code in Languages.xml.
            File.WriteAllText(Path.Combine(folder, "FSConfigSettings.xml"),
                "<FSOPTIONS><TemplateLanguage>1033</TemplateLanguage><TranslationFilePath>" + folder + "</TranslationFilePath>" +
                "<StyleLocalInfoFilePath>" + folder + "</StyleLocalInfoFilePath><TableRemoteInfoFilePath>" + folder + "</TableRemoteInfoFilePath>" +
                "<TableRemoteInfoFileName>remote.xml</TableRemoteInfoFileName><TableLocalInfoFilePath>" + folder + Path.DirectorySeparatorChar +
                "</TableLocalInfoFilePath><TableLocalInfoFileName>remote.xml</TableLocalInfoFileName>" +
                "<fontsets><fontset name='Standard' default='true' doccurrent='true' fmcurrent='false' filename='IMIStyles.xml'>Standard</fontset></fontsets></FSOPTIONS>");
            // Maps code 1033 to the short name US and to US.xml, the translation file written
            // next.
            File.WriteAllText(Path.Combine(folder, "Languages.xml"),
                "<LANGUAGES><LANGUAGE><Code value='1033'/><ShortName value='US'/><TranslationFileName value='US.xml'/></LANGUAGE></LANGUAGES>");
            // An empty translation list for US.
            File.WriteAllText(Path.Combine(folder, "US.xml"), "<TRANSLATIONS><LANGUAGE Lang='US'></LANGUAGE></TRANSLATIONS>");
            // Both styles use Arial; the import test checks Block Line's indent and the CSS rule
            // made from Block Label.
            File.WriteAllText(Path.Combine(folder, "IMIStyles.xml"), "<IMIStyles>" + Style("Block Label", "Arial") + Style("Block Line", "Arial") + "</IMIStyles>");
            // A single standard stepaction table with 4 rows. The import test expects exactly one
            // table, of type StepAction, with NumberOfRows 4.
            File.WriteAllText(Path.Combine(folder, "remote.xml"),
                "<Tables><standardtables><table functionname='stepaction' displaynametranslationitem='n' displaynameliteraltext='Step' type='standard' " +
                "balancedtable='true' placement='insideblock' descriptiontranslationitem='d' descriptionliteraltext='Steps' showtableborders='true'>" +
                "<columns numbcols='2' optional3rd='false'/><rows numbrows='4' rowheight='12'/></table></standardtables><customtables/></Tables>");
            // The wizard list read by the import; its entries and order come from Wizards.
            File.WriteAllText(Path.Combine(folder, "WizardDocumentList.xml"), Wizards);
            // The wizard list reader keeps the local data folder it saw first in the process
            FSWizard41.LocalAppDataPath = env.Root;
            // Neither test uses the returned folder.
            return folder;
        }

        [Fact]
        public void ImportsTheSettingsOfA42Install()
        {
            // Snapshots the shipped store files that the import overwrites, keyed by full path. A
            // null value marks a file that did not exist, so the finally block deletes it instead
            // of writing it back.
            var shipped = new[] { "FontSet.dat", "Tables.dat", "WizardDocs.dat" }
                .ToDictionary(f => Path.Combine(_install.Data, f), f => File.Exists(Path.Combine(_install.Data, f)) ? File.ReadAllBytes(Path.Combine(_install.Data, f)) : null);
            try
            {
                // Disposing the temporary folder right after the import is harmless, because the
                // asserts below read only the program data store.
                using (var env = new TempLocalAppData())
                {
                    Write42Install(env);
                    // Reads the 4.2 install from the temporary local data and writes its result
                    // into the program data store, where the asserts look.
                    Settings42.CheckImport();
                }

                var set = StoreHelper.ReadFrom<FontSet>(StoreLocation.ProgFilesData, null);
                // The imported 'Standard' set ends up as the built-in set named Default.
                Assert.Equal("Default", set.Name);
                Assert.True(set.IsBuiltin);
                var blockLine = (FontSet.Style)set.Styles.Single(s => s.Name == "Block Line");
                // The left indent the import makes of the 0.5 given in the style XML.
                Assert.Equal(86f, blockLine.Paragraph.Indent.Left.Value);
                // The CSS goes to Data/CSS/default.css: 'Block Label' becomes the selector
                // '.blocklabel h6', and bold 10pt Arial comes from its attributes. The colour
                // value is not checked.
                Assert.Contains(".blocklabel h6 { font: bold 10pt 'Arial'; color: ", File.ReadAllText(Path.Combine(_install.Data, "CSS", "default.css")));
                var table = StoreHelper.ReadFrom<List<FSProTable>>(StoreLocation.ProgFilesData, null).Single();
                Assert.Equal(FSProTable.TableType.StepAction, table.Type);
                Assert.Equal(4, table.NumberOfRows);
                var wizards = StoreHelper.ReadFrom<List<WizardDoc>>(StoreLocation.ProgFilesData, null);
                // The wizard documents keep the order of the 4.2 list.
                Assert.Equal(new[] { "proc", "memo" }, wizards.Select(w => w.Name));
                Assert.Equal("Procedure", wizards[0].Translations.Single().Name);
            }
            finally
            {
                // Runs even when an assert fails, so the next tests see the shipped files again.
                foreach (var file in shipped)
                {
                    if (file.Value == null) File.Delete(file.Key);
                    else File.WriteAllBytes(file.Key, file.Value);
                }
            }
        }

        /// <summary>
        /// SettingsImporter42.Import itself does not run under Mono: it checks each archive entry
        /// against the working folder followed by '\\', and Mono (MONO_IOMAP=all) returns full
        /// paths with '/'. This covers what it rests on: telling a 4.2 export file and reading a
        /// style set from a file of it while a 4.2 install is present.
        /// </summary>
        [Fact]
        public void ReadsTheStyleSetOfA42ExportFile()
        {
            using (var env = new TempLocalAppData())
            {
                Write42Install(env);
                // The zip is built and read inside the temporary root.
                var zipPath = Path.Combine(env.Root, "export.zip");
                using (var zip = new ZipFile())
                {
                    // Entries sit under 'Export/'. ZippedByLegacy is true for this zip and false
                    // for the empty one built below.
                    zip.AddEntry("Export/FSProSettingsExportManifest.xml", "<Manifest><settings/></Manifest>");
                    zip.AddEntry("Export/verdana.xml", "<IMIStyles>" + Style("Block Text", "Verdana") + "</IMIStyles>");
                    zip.AddEntry("Export/tables.xml", "<Tables><standardtables/><customtables><customtable functionname='mine' displaynameliteraltext='Mine' " +
                        "type='custom' balancedtable='false' placement='insideblock' descriptionliteraltext='' showtableborders='true' defaultcustomtable='false'>" +
                        "<customcolumns numbcols='2'/><customrows numbrows='3' rowheight='12'/></customtable></customtables></Tables>");
                    // Saved and then read back, so detection runs on a zip as read from disk.
                    zip.Save(zipPath);
                }
                using (var zip = ZipFile.Read(zipPath))
                {
                    Assert.True(SettingsImporter42.ZippedByLegacy(zip));
                    // Extract keeps the entry path, so the files land in env.Root/Export, which is
                    // where they are read below.
                    zip["Export/verdana.xml"].Extract(env.Root);
                    zip["Export/tables.xml"].Extract(env.Root);
                }
                // An empty ZipFile that is never saved.
                using (var zip = new ZipFile())
                    Assert.False(SettingsImporter42.ZippedByLegacy(zip));

                // Reads while the 4.2 install written above is present; the file holds one style,
                // in Verdana.
                var set = Settings42.ImportStyle(Path.Combine(env.Root, "Export", "verdana.xml"));
                Assert.Equal("Verdana", ((FontSet.Style)set.Styles.Single()).Font.Name);
                // The tables are those of the export file, not of the install
                var table = Settings42.ImportTables(Path.Combine(env.Root, "Export", "tables.xml")).Single();
                // Comparing the name and row count as one array reports both values when either
                // one differs.
                Assert.Equal(new object[] { "mine", 3 }, new object[] { table.Name, table.NumberOfRows });
            }
        }
    }
}
