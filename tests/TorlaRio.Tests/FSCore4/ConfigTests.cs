/*
 * Tests the FS Pro 4.2 Config and wizard readers against XML files written inside a
 * TempLocalAppData scope. Config finds FSConfigSettings.xml in the local data folder, loads it
 * into an XmlDocument, reads and writes items in it, and reads font sets and language short names.
 * FSWizard41 turns a wizard document list into a table of strings with one row per document.
 */
using System.IO;
using System.Xml;
using FSCore4;
using FSWizard;
using Xunit;

namespace TorlaRio.Tests.FSCore4Tests
{
    public class ConfigTests
    {
        [Fact]
        public void FindsLoadsAndSavesTheConfigInTheLocalDataFolder()
        {
            using (var env = new TempLocalAppData())
            {
                var folder = env.Dir("TorlaRio", "FS Pro 4.2");
                File.WriteAllText(Path.Combine(folder, "FSConfigSettings.xml"),
                    "<FSOPTIONS><TableLocalInfoFileName>tables.xml</TableLocalInfoFileName><TemplateLanguage>1043</TemplateLanguage></FSOPTIONS>");

                // With true, FindXMLConfigFile gives the folder; with false, it gives the full
                // path of the file.
                Assert.Equal(folder, Config.FindXMLConfigFile(true));
                Assert.Equal(Path.Combine(folder, "FSConfigSettings.xml"), Config.FindXMLConfigFile(false));

                var config = new Config();
                config.XMLConfigFile_Load(config.FSConfigSettingsFileName(), out XmlDocument doc);
                Assert.Equal("tables.xml", Config.GetTableFileName(doc));
                Assert.Equal("1043", config.getConfigItem(doc, "TemplateLanguage"));
                // A missing item gives the text "Missing;Error" rather than null.
                Assert.Equal("Missing;Error", config.getConfigItem(doc, "Missing"));
                // The local data folder exists, so it wins over the configured paths.
                Assert.Equal(folder, Config.GetTableFilePath(doc));

                // setConfigItem returns "0" after the write. Reloading by the bare file name shows
                // that the new value went to the same file in the local folder.
                Assert.Equal("0", config.setConfigItem(doc, "TemplateLanguage", "1031"));
                config.XMLConfigFile_Load("FSConfigSettings.xml", out XmlDocument reloaded);
                Assert.Equal("1031", reloaded.SelectSingleNode("//TemplateLanguage").InnerText);
            }
        }

        [Fact]
        public void AMissingConfigGivesAnEmptyDocumentAndAMessage()
        {
            using (var env = new TempLocalAppData())
            {
                // Without the file, FindXMLConfigFile(false) gives a message in place of a path.
                // Loading a missing file gives an empty XML root and raises no exception.
                Assert.Contains("FSConfigSettings.xml file not found", Config.FindXMLConfigFile(false));
                new Config().XMLConfigFile_Load("Other.xml", out XmlDocument doc);
                Assert.Equal("<XML></XML>", doc.OuterXml);
            }
        }

        [Fact]
        public void ReadsFontSetsAndTheLanguageShortName()
        {
            using (var env = new TempLocalAppData())
            {
                var folder = env.Dir("TorlaRio", "FS Pro 4.2");
                File.WriteAllText(Path.Combine(folder, "FSConfigSettings.xml"), "<FSOPTIONS/>");
                File.WriteAllText(Path.Combine(folder, "Languages.xml"),
                    "<LANGUAGES><LANGUAGE><Code value='1043'/><ShortName value='NL'/></LANGUAGE></LANGUAGES>");
                var doc = new XmlDocument();
                doc.LoadXml("<FSOPTIONS><fontsets><fontset filename='a.xml'>Arial</fontset><fontset filename='b.xml'>Body</fontset></fontsets></FSOPTIONS>");

                // The list is a two-dimensional array with one row per fontset in document order
                // and the filename attribute in column 1; getfontsetnamesfromlist gives the
                // fontsets' inner texts.
                var list = Config.GetFontSetsList(doc);
                Assert.Equal("b.xml", list[1, 1]);
                Assert.Equal(new[] { "Arial", "Body" }, Config.getfontsetnamesfromlist(list));
                // The short name is found by Code in Languages.xml, and a code that is not listed
                // falls back to "US".
                Assert.Equal("NL", new Config().TemplateLanguageShortName("1043"));
                Assert.Equal("US", new Config().TemplateLanguageShortName("9999"));
            }
        }

        [Fact]
        public void LoadsTheWizardDocumentListForOneLanguage()
        {
            using (var env = new TempLocalAppData())
            {
                var file = Path.Combine(env.Root, "WizardDocumentList.xml");
                File.WriteAllText(file,
                    "<WIZARDDOCUMENTS>" +
                    "<WIZARDDOCUMENT name='proc' Builtin='True'><LANGUAGE lang='US'><TITLE value='Procedure' custom='TRUE' fontset='Arial' displayorder='2'/>" +
                    "<DESCRIPTION text='A procedure'/><TEMPLATENAME file='proc.dotx'/></LANGUAGE><LANGUAGE lang='NL'><TITLE value='Procedure NL'/></LANGUAGE></WIZARDDOCUMENT>" +
                    "<WIZARDDOCUMENT name='memo'><LANGUAGE lang='US'><TITLE value='Memo'/></LANGUAGE></WIZARDDOCUMENT>" +
                    "</WIZARDDOCUMENTS>");

                // For each document only the LANGUAGE element whose lang is "US" is read, and
                // count comes back as the number of documents.
                var rows = FSWizard41.LoadWizardItemList("US", out int count, file);

                Assert.Equal(2, count);
                // Traced on "proc", the columns are: title, description, template file, custom
                // lowered from "TRUE" to "true", fontset, two "0" columns, displayorder, name and
                // Builtin.
                Assert.Equal(new[] { "Procedure", "A procedure", "proc.dotx", "true", "Arial", "0", "0", "2", "proc", "True" },
                    new[] { rows[0, 0], rows[0, 1], rows[0, 2], rows[0, 3], rows[0, 4], rows[0, 5], rows[0, 6], rows[0, 7], rows[0, 8], rows[0, 9] });
                Assert.Equal("Memo", rows[1, 0]);
                // A document with no Builtin attribute reads "False" in column 9.
                Assert.Equal("False", rows[1, 9]);
            }
        }
    }
}
