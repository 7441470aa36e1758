/*
 * Tests of the settings managers against the shared install. Style sets: an older saved set is
 * re-read in upgraded form, and a new set is created, saved, written as CSS and deleted.
 * Stylesheets are listed, a user file is imported, and each is located. Built-in and custom wizard
 * documents are found along with their files. Reusable units are placed, and settings are exported
 * to a zip and imported back one kind at a time. Each test writes into the install's folders and
 * removes most of what it adds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TorlaRio.Core.I18n;
using TorlaRio.Core.Store;
using TorlaRio.FSPro;
using TorlaRio.FSPro.Converters;
using TorlaRio.FSPro.Domain;
using TorlaRio.FSPro.Enums;
using TorlaRio.FSPro.Store;
using TorlaRio.Tests.Core;
using Xunit;

namespace TorlaRio.Tests.FSPro
{
    /// <summary>
    /// Shares the CoreInstall fixture of the 'Core' collection; classes in it do not run in
    /// parallel.
    /// </summary>
    [Collection("Core")]
    public class SettingsTests
    {
        readonly CoreInstall _install;

        public SettingsTests(CoreInstall install)
        {
            _install = install;
            FSProInstall.Ensure(install);
        }

        [Fact]
        public void ManagesStyleSetsAndWritesTheirCss()
        {
            // A user set from an older version: a custom style under the old heading name and a
            // bordered block line.
            var old = FSProInstall.StyleSet("Old", false, "Tahoma");
            // Gives the first style the old heading name; the upgraded set lists it as 'Map
            // Title'.
            old.Styles[0].Name = "h4 Map Title";
            ((FontSet.Style)old.Styles[2]).RightBorder.IsSet = true;
            // Header and Footer are appended at the end. In the upgraded set they come right after
            // Block Text and before Continued Block Line.
            old.Styles.Add(new FontSet.Style { Name = "Header" });
            old.Styles.Add(new FontSet.Style { Name = "Footer" });
            // A table style that the upgraded set assigns to the SidebarBackground group.
            old.TableStyles.Add(new FontSet.TableStyle { Name = "Block Table Style" });
            var oldPath = StoreRegistry.GetPath<FontSet>("Old", StoreLocation.LocalData);
            // Saved in the local data store under the name 'Old', which is the path re-read below.
            StoreHelper.SaveTo(old, oldPath);

            var manager = new FontSetManager();

            // Read after the manager exists; the asserts show the upgraded form of what was saved.
            var updated = StoreHelper.ReadFrom<FontSet>(oldPath, "Old");
            Assert.Equal(new[] { "Map Title", "Block Label", "Block Line", "Block Text", "Header", "Footer", "Continued Block Line" }, updated.Styles.Take(7).Select(s => s.Name));
            Assert.False(((FontSet.Style)updated.Styles[2]).RightBorder.IsSet);
            // The style set window lists each group with the styles it names
            Assert.Equal(FontSet.TypeGroup.Header, updated.Styles.Single(s => s.Name == "Header").Group);
            Assert.Equal(FontSet.TypeGroup.Footer, updated.Styles.Single(s => s.Name == "Footer").Group);
            Assert.Equal(FontSet.TypeGroup.SidebarBackground, updated.TableStyles.Single().Group);

            // Exactly one set must come from the built-in location; it is the source for the new
            // set.
            var builtin = manager.FontSets.Single(s => s.Location == SettingsManager.Builtin);
            // The colon is not kept: 'Mine: new' is saved as 'FontSet.Mine_ new.dat' and listed as
            // 'Mine_ new'.
            var created = manager.Create("Mine: new", builtin);
            manager.Save(created);
            var path = Path.Combine(_install.LocalData(), "FontSet.Mine_ new.dat");
            Assert.True(File.Exists(path));
            Assert.Contains(SettingsManager.GetStylesetNames(), n => n.Name == "Mine_ new" && n.Location == SettingsManager.Local);

            // Marks the fourth style as built-in before the CSS is written.
            created.Styles[3].IsBuiltin = true;
            StyleToCss.Save(created);
            // The CSS of a local set goes to Local/CSS under the set's stored name, while the
            // built-in set's CSS goes to Data/CSS/default.css.
            var css = File.ReadAllText(Path.Combine(_install.Local, "CSS", "Mine_ new.css"));
            Assert.Contains(".block { float: left; }", css);
            // The 11pt Arial rule comes from the built-in set the new set was created from.
            Assert.Contains(".blocktext p { font: 11pt 'Arial'; color: ", css);

            // Removes the saved file of the new set. The upgraded 'Old' file is deleted by hand
            // below.
            manager.Delete(created);
            Assert.False(File.Exists(path));
            File.Delete(oldPath);
        }
    
        [Fact]
        public void ListsImportsAndLocatesStylesheets()
        {
            Directory.CreateDirectory(Path.Combine(_install.Data, "Stylesheets"));
            // Saves the built-in list to the default store. Its file names give the names
            // 'default' and 'screen', without the extension.
            StoreHelper.SaveToDefault(new List<Stylesheet> { new Stylesheet("default.xsl"), new Stylesheet("screen.css") });
            // The upper-case extension is still recognised as CSS, and the name loses the
            // extension.
            var source = Path.Combine(_install.Root, "Print.CSS");
            File.WriteAllText(source, "p { }");

            var list = StylesheetManager.GetList();
            // One default per category: the XSL default is 'default' and the CSS default is
            // 'screen'.
            Assert.Equal("default", StylesheetManager.DefaultOf(Stylesheet.CategoryType.XSL).Name);
            Assert.Equal("screen", StylesheetManager.DefaultOf(Stylesheet.CategoryType.CSS).Name);
            // A built-in stylesheet is located in Data/Stylesheets.
            Assert.Equal(Path.Combine(_install.Data, "Stylesheets", "default.xsl"), StylesheetManager.GetPath(list[0]));

            // Copies the file, keeping its name, into LocalData/Css and returns an entry for it.
            var print = StylesheetManager.Create(source);
            Assert.Equal(Stylesheet.CategoryType.CSS, print.Category);
            Assert.Equal("p { }", File.ReadAllText(Path.Combine(_install.LocalData(), "Css", "Print.CSS")));
            list.Add(print);
            // Saves all three entries; the check below shows that only the local one lands in the
            // local data store.
            StylesheetManager.Save(list);

            var reread = StylesheetManager.GetList();
            Assert.Equal(new[] { "default", "screen", "Print" }, reread.Select(x => x.Name));
            Assert.Equal(SettingsManager.Local, reread[2].Location);
            Assert.Equal(Path.Combine(_install.LocalData(), "Css", "Print.CSS"), StylesheetManager.GetPath(reread[2]));
            // Only 'Print' is stored locally, while the built-in entries stay in the default
            // store.
            Assert.Single(StoreHelper.ReadFrom<List<Stylesheet>>(StoreLocation.LocalData, null));
            // The publisher offers each category once
            Assert.Equal(new[] { "CSS", "Mobile", "XSL" }, EnumTranslator.GetEnumTexts<Stylesheet.CategoryType>());
        }

        [Fact]
        public void FindsTheWizardDocumentsAndTheirFiles()
        {
            // The current translation and the set of documents shown depend on this language.
            TranslationHelper.SetLanguage(Languages.EnglishUS);
            // The test writes into this folder without creating it, so the install's setup must
            // provide it.
            var builtin = Path.Combine(_install.Data, "Wizard Docs", "US");
            File.WriteAllText(Path.Combine(builtin, "proc.docx"), "procedure");
            File.WriteAllText(Path.Combine(builtin, "proc.png"), "preview");
            // 'nl only' has only an NL translation, and it is missing from the current documents
            // under the US language.
            StoreHelper.SaveToDefault(new List<WizardDoc>
            {
                new WizardDoc { Name = "proc", FileName = "proc.doc", IsBuiltin = true, Translations = new List<WizardDoc.Translation>
                    { new WizardDoc.Translation { LanguageCode = "US", Name = "Procedure" } } },
                new WizardDoc { Name = "nl only", FileName = "nl.doc", IsBuiltin = true, Translations = new List<WizardDoc.Translation>
                    { new WizardDoc.Translation { LanguageCode = "NL", Name = "Alleen NL" } } },
            });
            var source = Path.Combine(_install.Root, "My memo.dotx");
            File.WriteAllText(source, "memo");
            // Builds a custom entry from the template file; the copy into the custom folder under
            // 'My memo' is a separate call.
            var custom = WizardManager.AddNewDoc(source);
            WizardManager.CopyFileToCustomWizardDocsPath(source, "My memo");
            try
            {
                SettingsManager.SaveTemplates(new List<WizardDoc> { custom });

                // Built-in documents come first, then custom ones.
                var docs = WizardManager.GetCurrentDocs();
                Assert.Equal(new[] { "proc", "My memo" }, docs.Select(d => d.Name));
                // "proc.doc" is looked for as "proc.docx" first
                Assert.Equal("procedure", File.ReadAllText(WizardManager.GetDocPathOf(docs[0])));
                Assert.Equal("preview", File.ReadAllText(WizardManager.GetPreviewPathOf(docs[0])));
                Assert.Equal("memo", File.ReadAllText(WizardManager.GetDocPathOf(docs[1])));
                // The custom document's translation takes its name from the file name, without the
                // extension.
                Assert.Equal("My memo", docs[1].CurrentTranslation.Name);
            }
            finally
            {
                // Only the store files are removed. The written docx and png files and the copied
                // memo stay.
                File.Delete(Path.Combine(_install.Data, "WizardDocs.dat"));
                File.Delete(Path.Combine(_install.LocalData(), "WizardDocs.dat"));
            }
        }
    
        /// <summary>The choices of the import/export window.</summary>
        private class ImportExportInput : UIData.Settings
        {
            public string FileName { get; set; }
            public List<SettingName> Names { get; set; }
            public bool ImportNotExport { get; set; }
        }

        [Fact]
        public void KeepsReusableUnitsAndExportsAndImportsUserSettings()
        {
            // Sections go to Local/Section/<name>.xml.
            var path = SettingsManager.GetReusablePath(ReusableItemType.Section, "Intro");
            Assert.Equal(Path.Combine(_install.Local, "Section", "Intro.xml"), path);
            // Until the file is written, the existing-path lookup returns null.
            Assert.Null(SettingsManager.GetPathIfFileExists(ReusableItemType.Section, "Intro"));
            File.WriteAllText(path, "<section/>");
            Assert.Equal(path, SettingsManager.GetPathIfFileExists(ReusableItemType.Section, "Intro"));
            // The reusable list is built from the files in that folder.
            var unit = SettingsManager.GetReusable(ReusableItemType.Section).Single();
            Assert.Equal("Intro", unit.Name);
            // Saves a user-defined table to LocalData/Tables.dat, which the export picks up as a
            // custom table.
            SettingsManager.SaveTables(new List<FSProTable> { new FSProTable { Name = "Mine", Type = FSProTable.TableType.UserDefined, NumberOfColumns = 3 } });

            var zip = Path.Combine(_install.Root, "settings.zip");
            // Exports both custom tables and reusable sections into one zip.
            SettingsManager.ImportExport(new ImportExportInput { FileName = zip, Names = new List<SettingName> { SettingName.CustomTables, SettingName.ReusableSections } });
            // Removes both kinds, so each import below is seen to restore only what it names.
            SettingsManager.DeleteReusable(new List<ReusableItem> { unit });
            File.Delete(Path.Combine(_install.LocalData(), "Tables.dat"));
            Assert.Empty(SettingsManager.GetReusable(ReusableItemType.Section));

            // Imports only the sections; the tables remain absent until the next call.
            SettingsManager.ImportExport(new ImportExportInput { FileName = zip, Names = new List<SettingName> { SettingName.ReusableSections }, ImportNotExport = true });
            Assert.Equal("<section/>", File.ReadAllText(path));
            Assert.DoesNotContain(SettingsManager.GetTables(), t => t.Name == "Mine");
            // Importing the tables restores 'Mine' as user-defined.
            SettingsManager.ImportExport(new ImportExportInput { FileName = zip, Names = new List<SettingName> { SettingName.CustomTables }, ImportNotExport = true });
            Assert.True(SettingsManager.GetTables().Single(t => t.Name == "Mine").IsUserDefined);
            File.Delete(path);
            File.Delete(Path.Combine(_install.LocalData(), "Tables.dat"));

            // Maps go to the folder the user chose for them in the application settings
            var settings = StoreHelper.ReadOrDefault<FSPro5Settings>();
            settings.ReusableMapCustomPath = Path.Combine(_install.Root, "Shared maps");
            StoreHelper.Save(settings);
            try
            {
                Assert.Equal(Path.Combine(_install.Root, "Shared maps", "Plan.xml"), SettingsManager.GetReusablePath(ReusableItemType.Map, "Plan"));
            }
            finally
            {
                // Deleting the stored settings removes the custom map folder again for later
                // tests.
                StoreHelper.Delete<FSPro5Settings>();
            }
        }
    }
}
