/*
 * Tests of content targets and tagging. Targets and the element lists that name them are saved
 * into a Word document's variables through Office interop and into the user store. After the user
 * copy is deleted, they are read back from the reopened document, a target is removed, and a
 * filter is applied and persisted. Other tests check that the target manager's popup setting
 * persists in a temporary local data folder, and the format of generated tagging ids and tags.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Office.Interop.Word;
using TorlaRio.FSPro.Domain;
using TorlaRio.FSPro.Enums;
using TorlaRio.FSPro.Store;
using TorlaRio.FSPro.TargetManager;
using TorlaRio.Tests.Core;
using Xunit;
using TargetManager = TorlaRio.FSPro.Domain.TargetManager;

namespace TorlaRio.Tests.FSPro
{
    /// <summary>
    /// Shares the 'Core' fixture; classes of the collection do not run in parallel.
    /// </summary>
    [Collection("Core")]
    public class TargetsTests
    {
        readonly CoreInstall _install;

        public TargetsTests(CoreInstall install)
        {
            _install = install;
            FSProInstall.Ensure(install);
        }

        [Fact]
        public void KeepsTargetsInTheDocumentVariablesAndTheUserStore()
        {
            var path = Path.Combine(_install.Root, "targets.docx");
            // Only Web gets a colour; after reopening, the colour is read back from the document.
            var web = new Target { Id = Guid.NewGuid(), Name = "Web", ColorRGB = "#FFFF0000" };
            var print = new Target { Id = Guid.NewGuid(), Name = "Print" };
            var doc = new Application().Documents.Add();
            var manager = new TargetManager(doc.Variables, true);
            // Loads before targets are added, so the lists start from what the new document holds.
            manager.Load();
            manager.Targets.Add(web);
            manager.Targets.Add(print);
            manager.AddTargetToList("elementA", web.Id);
            manager.AddTargetToList("elementA", print.Id);
            manager.AddTargetToList("elementB", print.Id);
            // A list may name a target that is gone.
            manager.AddTargetToList("elementC", Guid.NewGuid());
            // Writes to the document variables and also to LocalData/Targets.dat, as the next
            // asserts show.
            manager.Save();
            doc.SaveAs2(path);

            var local = Path.Combine(_install.LocalData(), "Targets.dat");
            Assert.Equal(new[] { "Web", "Print" }, TorlaRio.Core.Store.StoreHelper.ReadFrom<Targets>(local, null).Select(t => t.Name));
            // With the user copy gone, the reload below must rely on the document.
            File.Delete(local);

            // Without the user's copy, the targets come from the document.
            var reopened = new Application().Documents.Open(path);
            manager = new TargetManager(reopened.Variables, true);
            manager.Load();
            // The document keeps the targets used in lists, by name
            Assert.Equal(new[] { "Print", "Web" }, manager.Targets.Select(t => t.Name));
            Assert.All(manager.Targets, t => Assert.Equal(TargetLocation.Document, t.Location));
            Assert.Equal("#FFFF0000", manager.Targets[1].ColorRGB);
            // elementA keeps the order in which its targets were added.
            Assert.Equal(new[] { web.Id, print.Id }, manager.GetTargetsFromList("elementA"));

            // Removing a target takes it out of every list and drops the lists left empty.
            manager.Targets.Remove(manager.Targets[0]);
            // elementB named only Print, so removing Print emptied it.
            Assert.False(manager.TargetsListsDictionary.ContainsKey("elementB"));
            // Only Web is still used; the unknown id in elementC yields no target.
            Assert.Equal(new[] { "Web" }, manager.GetUsedTargets().Select(t => t.Name));

            var filter = new TargetFilter(reopened.Variables, true) { TargetManager = manager };
            // One filter item, since only Web is left.
            filter.FilterItems.Single().IsSelected = true;
            Assert.True(filter.IsApplyFilterButtonEnabled);
            filter.ApplyFilter(true);
            Assert.Equal("Web", filter.FilterText);
            // A fresh filter on the same variables reads back the selection stored by ApplyFilter.
            Assert.Equal(new[] { web.Id }, new TargetFilter(reopened.Variables, true).SelectedTargets);
        }

        [Fact]
        public void KeepsTheTargetManagerSettingsOfTheUser()
        {
            using (var env = new TempLocalAppData())
            {
                // Creates the settings folder; with nothing saved, the popup defaults to shown.
                env.Dir("TorlaRio", "FS Pro 6");
                var controller = new TargetManagerController();
                Assert.True(controller.GetTargetManagerSettings().ShowTargetManagerPopup);

                controller.SetTargetManagerSettings(new TargetManagerSettings { ShowTargetManagerPopup = false });
                Assert.False(controller.GetTargetManagerSettings().ShowTargetManagerPopup);
            }
        }

        [Fact]
        public void MakesTaggingIds()
        {
            var id = Tagger.GetUniqueId();
            // Ids start with a letter and contain none of the base64 characters '=', '+' and '/'.
            Assert.True(char.IsLetter(id[0]));
            Assert.DoesNotContain(id, c => c == '=' || c == '+' || c == '/');

            // With Undefined the tag is the prefix followed by the id alone: splitting '_fs_Ab3'
            // on '_' gives '', 'fs' and 'Ab3', so exactly one part is left after skipping two.
            Assert.Single(Tagger.GetNewMapTag("_fs_", InfoType.Undefined).Split('_').Skip(2));
            Assert.EndsWith("_1", Tagger.GetNewMapTag("_fs_", InfoType.Procedure));

            var provider = new TagProvider();
            // Each table type adds its own pair of numbers after the id, followed by '_0'.
            Assert.Matches("^_fs_[A-Za-z0-9]+_1_5_0$", provider.CreateNewTag(TableType.StepAction));
            Assert.EndsWith("_2_7_0", provider.CreateNewTag(TableType.WhenThen));
            // A provider built with another argument still ends with the table type's numbers.
            Assert.EndsWith("_5_3_0", new TagProvider("x").CreateNewTag(TableType.PartFunction));
            Assert.EndsWith("_0_9_0", provider.CreateNewTag(TableType.Blank));
        }
    }
}
