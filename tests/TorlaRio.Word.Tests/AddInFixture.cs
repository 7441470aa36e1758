using System;
using System.IO;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Tools.Word;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using Microsoft.Win32;
using TorlaRio.Core.Store;
using TorlaRio.FSPro.Word;
using TorlaRio.Update.Store;
using UpdateServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TorlaRio.Word.Tests
{
    /// <summary>
    /// The add-in, started once for all its tests as Word starts it: an install of its own in a
    /// temp folder (the shipped Data folder, found through the Manifest registry value; the user's
    /// folders under XDG_CONFIG_HOME there too), the stand-in Word with one document open, then
    /// ThisAddIn's Startup, which takes the document in, and the ribbon's onLoad. The user's update
    /// settings point at an update source on this machine, which offers nothing until a test sets it.
    /// </summary>
    public sealed class AddInFixture : IDisposable
    {
        private const string AddinKey = @"Software\Microsoft\Office\Word\Addins\TorlaRio.FSPro.Word";

        private readonly IStartup _addIn;

        public string Root { get; } = Path.Combine(Path.GetTempPath(), "trword-" + Guid.NewGuid().ToString("N"));
        public string Install => Path.Combine(Root, "install");
        public Application Word { get; } = new Application();
        public Document Document { get; }
        public Fspro2020Ribbon Ribbon { get; }
        public UpdateSource Updates { get; } = new UpdateSource();

        public AddInFixture()
        {
            var shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");
            foreach (var file in Directory.GetFiles(shipped, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(Install, "Data", file.Substring(shipped.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            foreach (var file in new[] { "FS Pro 2013 Help.chm", "FS Pro 2020 Tutorial.url", "FS Pro 2020 Console.url" })
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(Install, file));
            // A second language for the language switch: Dutch, one ribbon label and a templates folder of its own
            File.WriteAllText(Path.Combine(Install, "Data", "Languages", "Translations.nl.dat"), "<Translations><Item key=\"Toolbar.BtnMap__btn\">Kaart</Item></Translations>");
            Directory.CreateDirectory(Path.Combine(Install, "Data", "Wizard Docs", "NL"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
            using (var key = Registry.CurrentUser.CreateSubKey(AddinKey))
                key.SetValue("Manifest", Path.Combine(Install, "TorlaRio.FSPro.Word.vsto") + "|vstolocal");

            Document = Word.Documents.Add();
            _addIn = new ThisAddIn(new ApplicationFactory(Word), null);
            _addIn.Initialize();
            Ribbon = (Fspro2020Ribbon)_addIn.RequestService(typeof(IRibbonExtensibility).GUID);
            // Saved once the ribbon's making has set up the add-in's logging, before Startup
            StoreHelper.Save(new UpdateSettings { UpdateUrl = Updates.BaseUrl });
            _addIn.FinishInitialization();
            Ribbon.Ribbon_Load(new RibbonUI());
        }

        public void Dispose()
        {
            _addIn.OnShutdown();
            Updates.Dispose();
            Registry.CurrentUser.DeleteSubKeyTree(AddinKey, false);
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }

    [CollectionDefinition("Word")]
    public class WordCollection : ICollectionFixture<AddInFixture>
    {
    }
}
