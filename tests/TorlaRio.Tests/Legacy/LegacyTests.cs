/*
 * Checks the readers of a 4.x install's XML files: FSConfig for settings and font sets,
 * FSIMIStyles for a style set, FSTablesInfo for remote and local table definitions, and
 * FSLanguage_41 for phrases. Each test writes a fresh install with WriteInstall inside its own
 * TempLocalAppData scope, which is disposed at the end, so every test starts from the same files.
 * Changes are checked by constructing a new reader afterwards, which reads the files again instead
 * of trusting state held in memory.
 */
using System.IO;
using System.Linq;
using System.Xml;
using TorlaRio.FSPro.Legacy;
using Xunit;

namespace TorlaRio.Tests.Legacy
{
    public class LegacyTests
    {
        /// <summary>
        /// Writes a 4.x install into the temp local data folder: the settings with two font sets, the
        /// language list, a US phrase file, one style set file and a remote and a local table file.
        /// </summary>
        private static string WriteInstall(TempLocalAppData env)
        {
            // Every file lives in this one folder, and each path setting in the config points back
            // at it.
            var folder = env.Dir("TorlaRio", "FS Pro 4.2");
            // Only the local table path ends in a separator, so the readers are checked joining a
            // folder with and without a trailing one.
            var sep = Path.DirectorySeparatorChar;
            // Two font sets: Standard is the default and current for documents, Arial is current
            // for the font manager; each set's filename attribute names its style file.
            File.WriteAllText(Path.Combine(folder, "FSConfigSettings.xml"),
                "<FSOPTIONS>" +
                "<TemplateLanguage>1033</TemplateLanguage>" +
                "<TranslationFilePath>" + folder + "</TranslationFilePath>" +
                "<StyleLocalInfoFilePath>" + folder + "</StyleLocalInfoFilePath>" +
                "<TableRemoteInfoFilePath>" + folder + "</TableRemoteInfoFilePath><TableRemoteInfoFileName>remote.xml</TableRemoteInfoFileName>" +
                "<TableLocalInfoFilePath>" + folder + sep + "</TableLocalInfoFilePath><TableLocalInfoFileName>local.xml</TableLocalInfoFileName>" +
                "<fontsets>" +
                "<fontset name='Standard' default='true' doccurrent='true' fmcurrent='false' filename='IMIStyles.xml'>Standard</fontset>" +
                "<fontset name='Arial' default='false' doccurrent='false' fmcurrent='true' filename='arial.xml'>Arial</fontset>" +
                "</fontsets></FSOPTIONS>");
            // Maps the TemplateLanguage code 1033 to the short name US and to US.xml as its phrase
            // file.
            File.WriteAllText(Path.Combine(folder, "Languages.xml"),
                "<LANGUAGES><LANGUAGE><Code value='1033'/><ShortName value='US'/><TranslationFileName value='US.xml'/></LANGUAGE></LANGUAGES>");
            // tbl_desc supplies the translated table description; lstuserdefined_itemlocal holds
            // the text "local", matching the suffix expected on a clashing local table.
            File.WriteAllText(Path.Combine(folder, "US.xml"),
                "<TRANSLATIONS><LANGUAGE Lang='US'><PHRASE Value='tbl_desc'>Two columns</PHRASE>" +
                "<PHRASE Value='lstuserdefined_itemlocal'>local</PHRASE></LANGUAGE></TRANSLATIONS>");
            // One style, Block Label, with font, colour, spacing, indent and a top border, read
            // back into a row of StylesInfo.
            File.WriteAllText(Path.Combine(folder, "IMIStyles.xml"),
                "<IMIStyles><IMIStyle name='Block Label' basestyle='Normal' nextparastyle='Body'>" +
                "<font name='Arial' size='10' bold='true' italic='false' underlinestyle='none' colorRed='1' colorGreen='2' colorBlue='3'/>" +
                "<paragraphformat halign='left'><spacing before='6' after='3' linespacingrule='single'/><indent left='0.5' right='0'/></paragraphformat>" +
                "<bullets/><borders><border position='top' style='single' width='1'/></borders></IMIStyle></IMIStyles>");
            // Custom table template where {0} is the function name and {1} the display text, so
            // the remote and local copies share the name "shared" but carry different labels.
            const string table = "<customtable functionname='{0}' displaynameliteraltext='{1}' type='custom' balancedtable='false' placement='insideblock' " +
                "descriptionliteraltext='d' showtableborders='true' defaultcustomtable='false'><customcolumns numbcols='2'/><customrows numbrows='3' rowheight='9'/></customtable>";
            // The standard table names both a translation item and a literal description; the
            // later check for "Two columns" shows the translated one wins.
            File.WriteAllText(Path.Combine(folder, "remote.xml"),
                "<Tables><standardtables><table functionname='twocol' displaynametranslationitem='tbl_name' displaynameliteraltext='Two' type='standard' " +
                "balancedtable='true' placement='insideblock' descriptiontranslationitem='tbl_desc' descriptionliteraltext='literal' showtableborders='true'>" +
                "<columns numbcols='2' optional3rd='false'/><rows numbrows='4' rowheight='12'/></table></standardtables>" +
                "<customtables>" + string.Format(table, "shared", "Shared") + "</customtables></Tables>");
            // The local copy reuses the remote function name to trigger the duplicate-name suffix.
            File.WriteAllText(Path.Combine(folder, "local.xml"),
                "<Tables><customtables>" + string.Format(table, "shared", "Mine") + "</customtables></Tables>");
            return folder;
        }

        [Fact]
        public void ReadsTheConfigAndItsFontSets()
        {
            using (var env = new TempLocalAppData())
            {
                WriteInstall(env);
                var config = new FSConfig();

                // The list comes back sorted by name, not in file order, where Standard comes
                // first.
                Assert.Equal(new[] { "Arial", "Standard" }, config.FontSetList);
                // With false and "default" the default set's file is returned; with true the font
                // manager's current set (Arial) is returned.
                Assert.Equal("IMIStyles.xml", config.get_StyleLocalInfoFileName(false, "default"));
                Assert.Equal("arial.xml", config.get_StyleLocalInfoFileName(true));
                Assert.Equal("IMIStyles.xml", config.StyleLocalInfoFileName_DocCurrent);
                // The short name is looked up in Languages.xml by code.
                Assert.Equal("US", config.get_TemplateLanguageShortName("1033"));
            }
        }

        [Fact]
        public void AddsUpdatesAndDeletesAFontSet()
        {
            using (var env = new TempLocalAppData())
            {
                var folder = WriteInstall(env);
                // Set through the ref argument to report whether the new set was saved.
                bool success = false;

                // A new set copies the default set's style file under the new file name and
                // becomes the font manager's current set.
                new FSConfig().FontSetSaveNew("Calibri", "calibri.xml", ref success);
                Assert.True(success);
                Assert.Equal(File.ReadAllText(Path.Combine(folder, "IMIStyles.xml")), File.ReadAllText(Path.Combine(folder, "calibri.xml")));
                var config = new FSConfig();
                Assert.Equal(new[] { "Arial", "Calibri", "Standard" }, config.FontSetList);
                Assert.Equal("calibri.xml", config.StyleLocalInfoFileName_FMCurrent);

                // Switching the current set is written to the file, so a fresh FSConfig sees
                // IMIStyles.xml again.
                config.FontSetUpdateFMCurr("Standard");
                Assert.Equal("IMIStyles.xml", new FSConfig().StyleLocalInfoFileName_FMCurrent);

                // The name is matched without regard to case: CALIBRI removes Calibri.
                new FSConfig().FontSentDelete("CALIBRI");
                Assert.Equal(new[] { "Arial", "Standard" }, new FSConfig().FontSetList);

                // A name with an apostrophe is found too.
                new FSConfig().FontSetSaveNew("Children's", "children.xml", ref success);
                new FSConfig().FontSetUpdateFMCurr("Children's");
                Assert.Equal("children.xml", new FSConfig().StyleLocalInfoFileName_FMCurrent);
            }
        }

        [Fact]
        public void ReadsAStyleSet()
        {
            using (var env = new TempLocalAppData())
            {
                WriteInstall(env);
                var styles = new FSIMIStyles();
                // Loads the rows that the asserts below read.
                styles.GetAllStylesList();

                Assert.Equal(2, styles.StylesCount);
                // Each row is a style and each column a fixed field: column 0 holds the name, 3
                // the font name, 13 the value 3 from colorBlue and 22 the left indent 0.5 as a
                // float.
                Assert.Equal("Block Label", styles.StylesInfo[0, 0]);
                Assert.Equal("Arial", styles.StylesInfo[0, 3]);
                Assert.Equal(0.5f, (float)styles.StylesInfo[0, 22]);
                Assert.Equal("", styles.StylesInfo[0, 24]);
                Assert.Equal("3", styles.StylesInfo[0, 13]);
                Assert.Equal("single", styles.StylesInfo[0, 14]);
            }
        }

        [Fact]
        public void ReadsRemoteAndLocalTableDefinitions()
        {
            using (var env = new TempLocalAppData())
            {
                WriteInstall(env);
                var tables = new FSTablesInfo();
                tables.GetAllTablesList();

                // The remote count covers both lists: one standard and one custom table.
                Assert.Equal(2, tables.RemoteTablesCount);
                Assert.Equal("twocol", tables.RemoteTablesInfo[0, 0]);
                // Column 7 holds the description translated from tbl_desc, not the literal text.
                Assert.Equal("Two columns", tables.RemoteTablesInfo[0, 7]);
                // Column 11 holds the row count as text, 4 here.
                Assert.Equal("4", tables.RemoteTablesInfo[0, 11]);
                Assert.Equal("Shared", tables.RemoteTablesInfo[1, 2]);
                // Only one table counts as a new local one: the copy that clashes with a remote
                // name.
                Assert.Equal(1, tables.NewLocalTablesCount);
                // A local table named like a remote one is told apart by a translated suffix.
                Assert.Equal("Mine - local", tables.LocalTablesInfo[0, 2]);

                // A header for a column that has none yet is added at that column.
                tables[2, "shared", true] = "Outcome";
                // A new FSTablesInfo reads the file again, showing that the indexer setter saved
                // the header.
                Assert.Equal("Outcome", new FSTablesInfo()[2, "shared", true]);
            }
        }

        [Fact]
        public void TranslatesALegacyPhrase()
        {
            using (var env = new TempLocalAppData())
            {
                WriteInstall(env);
                var language = new FSLanguage_41();

                // The code is the short name Languages.xml gives for the config's template
                // language.
                Assert.Equal("US", language.LanguageCode());
                // Phrase keys match regardless of case: TBL_DESC finds tbl_desc.
                Assert.Equal("Two columns", language.Languagetext("TBL_DESC"));
                // An unknown key yields an empty string, not null.
                Assert.Equal("", language.Languagetext("unknown"));
                // A language that the language file doesn't list has no phrases either.
                Assert.Equal("", language.Languagetext("TBL_DESC", "FR"));
            }
        }
    }
}
