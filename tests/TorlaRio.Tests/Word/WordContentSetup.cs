using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Tools.Word;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using TorlaRio.Core.Helpers;
using TorlaRio.Core.Store;
using TorlaRio.FSPro.Domain;
using TorlaRio.FSPro.Store;
using TorlaRio.FSPro.Word;
using TorlaRio.FSPro.Word.Domain;
using TorlaRio.Tests.Core;
using TorlaRio.Tests.FSPro;

namespace TorlaRio.Tests.Word
{
    /// <summary>
    /// Starts the add-in once on the stand-in Word as examples/WordHost does (Startup, the ribbon,
    /// onLoad), on the shared Core install with 008's Data files added (a start made earlier in
    /// the run is reused), and hands out new documents attached as DocState.AttachToDoc2020 does
    /// after its licence check, which the refused licence never passes.
    /// </summary>
    internal static class WordContentSetup
    {
        public static Fspro2020Ribbon Ribbon { get; private set; }
        public static RibbonHandler Handler => (RibbonHandler)Globals.Ribbon;

        public static void Start(CoreInstall install)
        {
            if (Ribbon != null) return;
            FSProInstall.Ensure(install);
            var data = Path.Combine(Path.GetDirectoryName(new Uri(typeof(WordContentSetup).Assembly.CodeBase).LocalPath), "Data");
            // Not the translations: the Core tests count the install's languages
            foreach (var file in Directory.GetFiles(data, "*", SearchOption.AllDirectories).Where(f => !f.Contains("Languages")))
            {
                var target = Path.Combine(install.Data, file.Substring(data.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                if (!File.Exists(target)) File.Copy(file, target);
            }
            // The templates of the Dutch ribbon, which the language switch reads
            Directory.CreateDirectory(Path.Combine(install.Data, "Wizard Docs", "NL"));
            // As at Word's start, nothing has logged yet when the ribbon's static start turns debugging on, and
            // the store's FS Pro names, which the FSPro tests register, are left to onLoad (StoreInfo.RegisterFSProInfo)
            typeof(LogHelper).GetField("MyLogger", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            var aliases = (Dictionary<string, string>)typeof(StoreRegistry).GetField("Aliases", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            foreach (var key in aliases.Where(a => new[] { "Tables", "WizardDocs", "RecentlyUsedSymbolsInfo" }.Contains(a.Value)).Select(a => a.Key).ToList())
                aliases.Remove(key);
            var locations = (Dictionary<string, StoreLocation>)typeof(StoreRegistry).GetField("Locations", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            locations.Remove(StoreRegistry.GetName<FontSet>(null));
            locations.Remove(StoreRegistry.GetName<UIData.PublisherSettings>(null));
            if (Globals.ThisAddIn == null)
            {
                IStartup addIn = new ThisAddIn(new ApplicationFactory(new Application()), null);
                addIn.Initialize();
                Ribbon = (Fspro2020Ribbon)addIn.RequestService(typeof(IRibbonExtensibility).GUID);
                addIn.FinishInitialization();
            }
            else
                Ribbon = new Fspro2020Ribbon();
            Ribbon.Ribbon_Load(new RibbonUI());
            // The user's choice not to show the outline pane, a WinForms control that needs a display here
            Globals.Settings.HideOutlinPane = true;
        }

        /// <summary>A new document, attached, with the cursor at its start.</summary>
        public static Document NewAttached()
        {
            var doc = Globals.Application.Documents.Add();
            var state = DocManager.Active;
            typeof(DocState).GetField("_isAttached", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(state, true);
            state.Styles = new FSProStyles();
            Call(state, "AddVariableToDoc");
            var defaultFontSet = FontSetManager.GetDefault(FontSetManager.GetFontSets());
            state.Settings.FontSetName = Globals.Settings.DefaultFontSetName = defaultFontSet.Name ?? "Default";
            DocState.CopyStyles(state.Settings.FontSetName, defaultFontSet.NameAndSuffix);
            state.Styles.SetFontset(defaultFontSet);
            Call(state, "SaveSettings");
            state.FinalizeAttachment();
            return doc;
        }

        /// <summary>Calls a non-public instance method of the add-in.</summary>
        public static object Call(object target, string method, params object[] args) =>
            target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic)
                .Single(m => m.Name == method && m.GetParameters().Length == args.Length).Invoke(target, args);

        public sealed class Control : IRibbonControl
        {
            public Control(string id) { Id = id; }
            public string Id { get; }
            public string Tag => null;
        }

        private sealed class RibbonUI : IRibbonUI
        {
            public void Invalidate() { }
            public void InvalidateControl(string ControlID) { }
            public void ActivateTabMso(string ControlID) { }
        }
    }
}
