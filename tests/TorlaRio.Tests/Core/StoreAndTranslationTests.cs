using System.IO;
using System.Linq;
using TorlaRio.Core.I18n;
using TorlaRio.Core.License;
using TorlaRio.Core.Store;
using Xunit;

namespace TorlaRio.Tests.Core
{
    [Collection("Core")]
    public class StoreAndTranslationTests
    {
        readonly CoreInstall _install;

        public StoreAndTranslationTests(CoreInstall install)
        {
            _install = install;
        }

        [Fact]
        public void StoresAndReadsTypedSettingsFiles()
        {
            // The shipped default goes to the install's Data folder; ReadOrDefault copies it to the
            // user's Data folder on first use and reads it from there.
            StoreHelper.SaveToDefault(new LicenseConfig { Path = "shipped", OnlineActivationRequired = 30 });
            Assert.True(File.Exists(Path.Combine(_install.Data, "LicenseConfig.dat")));

            var config = StoreHelper.ReadOrDefault<LicenseConfig>();
            Assert.Equal("shipped", config.Path);
            // The install's files are only read: one that another program reads too still reads
            var shipped = Path.Combine(_install.Data, "LicenseConfig.dat");
            using (new FileStream(shipped, FileMode.Open, FileAccess.Read, FileShare.Read))
                Assert.Equal("shipped", StoreHelper.ReadFrom<LicenseConfig>(shipped, null).Path);
            Assert.True(File.Exists(Path.Combine(_install.Local, "Data", "LicenseConfig.dat")));

            config.Path = "mine";
            StoreHelper.Save(config);
            StoreHelper.Save(new LicenseConfig { Path = "other" }, "backup");

            Assert.Equal("mine", StoreHelper.Read<LicenseConfig>().Path);
            Assert.Equal("other", StoreHelper.Read<LicenseConfig>("backup").Path);
            Assert.Equal(new[] { null, "backup" }, StoreHelper.SpecialNames<LicenseConfig>());
            Assert.Null(StoreHelper.Read<LicenseConfig>("none"));

            StoreHelper.Delete<LicenseConfig>();
            StoreHelper.Delete<LicenseConfig>("backup");
            Assert.Empty(StoreHelper.SpecialNames<LicenseConfig>());
            // Without a shipped default there is nothing to copy.
            var error = Assert.Throws<FileNotFoundException>(() => StoreHelper.ReadOrDefault<TorlaRio.Core.LogTechIssueSettings>());
            Assert.Equal("File for Default for LogTechIssueSettings missing.", error.Message);
        }

        [Fact]
        public void TranslatesIntoTheChosenLanguage()
        {
            TranslationHelper.SetLanguage(Languages.Dutch);
            try
            {
                Assert.Equal("Direct", TranslationHelper.GetTranslation("Direct.Key", "default"));
                // "Old.Dialog" is an alias of "Dialogs.Main", so its sub-keys are found there.
                Assert.Equal("Titel", TranslationHelper.GetTranslation("Old.Dialog.Title", "default"));
                Assert.Equal("Alternatief", TranslationHelper.GetTranslation("No.Such.Key", "default", "Alt.Key"));
                Assert.Equal("default", TranslationHelper.GetTranslation("No.Such.Key", "default", "No.Alt"));
                // Registered constants take the new language's text.
                Assert.Equal("Nederlands", ((ITranslatable)Languages.Dutch).Text);

                var dutch = TranslationHelper.AvailableLanguagesAsInfo().Single();
                Assert.Equal(new[] { "Dutch", "Nederlands", "Nederlands" }, new[] { dutch.EnglishName, dutch.LocalName, dutch.TranslatedName });
            }
            finally
            {
                TranslationHelper.SetLanguage(Languages.EnglishUS);
            }
            Assert.Equal("default", TranslationHelper.GetTranslation("Direct.Key", "default"));
        }
    }
}
