using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace TorlaRio.Tests.Core
{
    /// <summary>
    /// One install of the add-in for all Core tests, made before any Core type is touched, since
    /// StoreRegistry caches the install root and TranslationHelper reads its files once: the
    /// Manifest registry value (Mono keeps it under ~/.mono/registry) points at a temp install
    /// root whose Data folder holds Aliases.dat and a Dutch Translations.nl.dat, and the user
    /// folders (ApplicationData, XDG_CONFIG_HOME under Mono) go to a temp folder too.
    /// </summary>
    public sealed class CoreInstall : IDisposable
    {
        const string AddinKey = @"Software\Microsoft\Office\Word\Addins\TorlaRio.FSPro.Word";

        public string Root { get; } = Path.Combine(Path.GetTempPath(), "trcore-" + Guid.NewGuid().ToString("N"));
        public string Install => Path.Combine(Root, "install");
        public string Data => Path.Combine(Install, "Data");
        /// <summary>The store's Local folder: ApplicationData\TorlaRio\FS Pro 6.</summary>
        public string Local => Path.Combine(Root, "config", "TorlaRio", "FS Pro 6");

        public CoreInstall()
        {
            Directory.CreateDirectory(Path.Combine(Data, "Languages"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
            using (var key = Registry.CurrentUser.CreateSubKey(AddinKey))
                key.SetValue("Manifest", Path.Combine(Install, "TorlaRio.FSPro.Word.vsto") + "|vstolocal");

            File.WriteAllText(Path.Combine(Data, "Aliases.dat"),
                "<ArrayOfAlias><Alias Key=\"Old.Dialog\" AliasKey=\"Dialogs.Main\" /></ArrayOfAlias>");
            File.WriteAllText(Path.Combine(Data, "Languages", "Translations.nl.dat"),
                "<Translations><Item key=\"Direct.Key\">Direct</Item><Item key=\"Dialogs.Main.Title\">Titel</Item>" +
                "<Item key=\"Alt.Key\">Alternatief</Item><Item key=\"Languages.Dutch\">Nederlands</Item></Translations>");
        }

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(AddinKey, false);
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }

    [CollectionDefinition("Core")]
    public class CoreCollection : ICollectionFixture<CoreInstall>
    {
    }
}
