using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Tools.Word;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using TorlaRio.Core.Helpers;
using TorlaRio.FSPro.Domain;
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
            foreach (var file in Directory.GetFiles(data, "*", SearchOption.AllDirectories).Where(f => !f.Contains("Languages")))
            {
                var target = Path.Combine(install.Data, file.Substring(data.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                if (!File.Exists(target)) File.Copy(file, target);
            }
            // As at Word's start, nothing has logged yet when the ribbon's static start turns debugging on
            typeof(LogHelper).GetField("MyLogger", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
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
