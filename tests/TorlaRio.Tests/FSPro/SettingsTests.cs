using System;
using System.IO;
using System.Linq;
using TorlaRio.Core.Store;
using TorlaRio.FSPro;
using TorlaRio.FSPro.Converters;
using TorlaRio.FSPro.Domain;
using TorlaRio.FSPro.Store;
using TorlaRio.Tests.Core;
using Xunit;

namespace TorlaRio.Tests.FSPro
{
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
            old.Styles[0].Name = "h4 Map Title";
            ((FontSet.Style)old.Styles[2]).RightBorder.IsSet = true;
            var oldPath = StoreRegistry.GetPath<FontSet>("Old", StoreLocation.LocalData);
            StoreHelper.SaveTo(old, oldPath);

            var manager = new FontSetManager();

            var updated = StoreHelper.ReadFrom<FontSet>(oldPath, "Old");
            Assert.Equal(new[] { "Map Title", "Block Label", "Block Line", "Block Text", "Continued Block Line" }, updated.Styles.Take(5).Select(s => s.Name));
            Assert.False(((FontSet.Style)updated.Styles[2]).RightBorder.IsSet);

            var builtin = manager.FontSets.Single(s => s.Location == SettingsManager.Builtin);
            var created = manager.Create("Mine: new", builtin);
            manager.Save(created);
            var path = Path.Combine(_install.LocalData(), "FontSet.Mine_ new.dat");
            Assert.True(File.Exists(path));
            Assert.Contains(SettingsManager.GetStylesetNames(), n => n.Name == "Mine_ new" && n.Location == SettingsManager.Local);

            created.Styles[3].IsBuiltin = true;
            StyleToCss.Save(created);
            var css = File.ReadAllText(Path.Combine(_install.Local, "CSS", "Mine_ new.css"));
            Assert.Contains(".block { float: left; }", css);
            Assert.Contains(".blocktext p { font: 11pt 'Arial'; color: ", css);

            manager.Delete(created);
            Assert.False(File.Exists(path));
            File.Delete(oldPath);
        }
    }
}
