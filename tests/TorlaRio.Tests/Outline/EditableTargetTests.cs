/*
 * Checks that edits made through an EditableCollection of target rows stay off the manager's own
 * Target objects until Commit, and that Commit followed by Save writes the edited, added and
 * removed rows to Targets.dat under the install's local data folder. The test loads a
 * TargetManager over a new document's variables and replaces its targets with two. It builds row
 * copies with a clone function, then edits, adds and removes rows. It commits, saves, and reads
 * the stored file back.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Office.Interop.Word;
using TorlaRio.Core.Store;
using TorlaRio.FSPro.Store;
using TorlaRio.FSPro.TargetManagerOutline;
using TorlaRio.Tests.Core;
using TorlaRio.Tests.FSPro;
using Xunit;
using TargetManager = TorlaRio.FSPro.Domain.TargetManager;

namespace TorlaRio.Tests.Outline
{
    [Collection("Core")]
    public class EditableTargetTests
    {
        readonly CoreInstall _install;

        public EditableTargetTests(CoreInstall install)
        {
            _install = install;
            // xUnit builds a new instance of this class for each test, so this runs before every
            // test.
            FSProInstall.Ensure(install);
        }

        [Fact]
        public void SavingTheTargetManagerCommitsTheEditedAddedAndDeletedTargets()
        {
            var manager = new TargetManager(new Application().Documents.Add().Variables, true);
            manager.Load();
            // Clearing after Load makes the test start from exactly the two targets added below,
            // whatever Load found.
            manager.Targets.Clear();
            var web = new Target { Id = Guid.NewGuid(), Name = "Web", ColorRGB = "#FFFF0000" };
            manager.Targets.Add(web);
            manager.Targets.Add(new Target { Id = Guid.NewGuid(), Name = "Print" });

            // The rows as the target manager window makes them (its clone copies the colour
            // in the window itself, so this one copies the colour's text as it does).
            var rows = new EditableCollection<Target, EditableTarget>(manager.Targets, t => new Target { Id = t.Id, Name = t.Name, ColorRGB = t.ColorRGB });
            // Rows follow the order of manager.Targets, so index 0 is the row for web.
            var webRow = rows.Copy[0];
            webRow.Current.Name = "Website";
            webRow.Current.ColorRGB = "#FF0000FF";
            rows.Copy.Add(new EditableTarget { Current = new Target { Id = Guid.NewGuid(), Name = "Mobile" } });
            // After the Add the rows are Web, Print, Mobile; removing index 1 drops Print, leaving
            // the Website and Mobile expected in the stored file.
            rows.Copy.RemoveAt(1);
            Assert.True(webRow.Dirty);
            // The row edited a clone, so the original target still has its old name before Commit.
            Assert.Equal("Web", web.Name);

            // Save in the window
            rows.Commit();
            manager.Save();

            Assert.False(webRow.Dirty);
            Assert.Equal("#FF0000FF", web.ColorRGB);
            var local = Path.Combine(_install.LocalData(), "Targets.dat");
            Assert.Equal(new[] { "Website", "Mobile" }, StoreHelper.ReadFrom<Targets>(local, null).Select(t => t.Name));
            // Removed so the stored targets do not carry over into later tests.
            File.Delete(local);
        }
    }
}
