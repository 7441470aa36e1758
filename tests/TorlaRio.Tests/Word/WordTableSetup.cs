using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DocumentFormat.OpenXml;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Tools.Word;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using TorlaRio.Core.Helpers;
using TorlaRio.Core.Store;
using TorlaRio.FSPro.Store;
using TorlaRio.FSPro.Word;
using TorlaRio.FSPro.Word.Domain;
using TorlaRio.Tests.Core;
using TorlaRio.Tests.FSPro;
using static TorlaRio.Tests.FSPro.Docx;

namespace TorlaRio.Tests.Word
{
    /// <summary>
    /// Starts the add-in once per process on the stand-in Word as Word does (ThisAddIn's
    /// Initialize, the ribbon, Startup, the ribbon's onLoad), over the shared install with the
    /// add-in's Styles.docx, and opens documents in it attached as AttachToDoc2020 leaves a new
    /// document past its licence check, which stays refused.
    /// </summary>
    internal static class WordTableSetup
    {
        private static Application _word;

        /// <summary>The ribbon object that Word holds.</summary>
        public static Fspro2020Ribbon Ribbon { get; private set; }

        private static void Start(CoreInstall install)
        {
            FSProInstall.Ensure(install);
            if (_word != null) return;
            foreach (var file in new[] { "Styles.docx", "Shortcuts.dotm", "UpdateVersion.dat", "ElementCreationSettings.dat" })
                if (!File.Exists(Path.Combine(install.Data, file)))
                    File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", file), Path.Combine(install.Data, file));
            // The user hides the outline pane, a WinForms control, which needs a display.
            var settings = StoreHelper.ReadOrDefault<FSPro5Settings>();
            settings.HideOutlinPane = true;
            StoreHelper.Save(settings);
            var word = new Application();
            IStartup addIn = new ThisAddIn(new ApplicationFactory(word), null);
            addIn.Initialize();
            // The ribbon turns debug logging on before anything has logged, as in Word, and sends
            // the console to its log; the runner keeps the console.
            var console = Console.Out;
            typeof(LogHelper).GetField("MyLogger", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Ribbon = (Fspro2020Ribbon)addIn.RequestService(typeof(IRibbonExtensibility).GUID);
            Console.SetOut(console);
            addIn.FinishInitialization();
            // onLoad registers FS Pro's store names, which the shared install has registered already.
            var aliases = (Dictionary<string, string>)StoreField("Aliases");
            foreach (var key in aliases.Where(a => new[] { "Tables", "WizardDocs", "RecentlyUsedSymbolsInfo" }.Contains(a.Value)).Select(a => a.Key).ToList())
                aliases.Remove(key);
            var locations = (Dictionary<string, StoreLocation>)StoreField("Locations");
            locations.Remove(StoreRegistry.GetName<FontSet>(null));
            locations.Remove(StoreRegistry.GetName<UIData.PublisherSettings>(null));
            Ribbon.Ribbon_Load(new NoRibbonUI());
            _word = word;
        }

        private static object StoreField(string name) => typeof(StoreRegistry).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        /// <summary>
        /// Opens a document with the given body, attached: the styles of Data\Styles.docx, the FS
        /// Pro styles taken in, the outline read.
        /// </summary>
        public static Document Open(CoreInstall install, params OpenXmlElement[] body)
        {
            Start(install);
            var path = Create(Path.Combine(install.Root, Guid.NewGuid().ToString("N") + ".docx"), "Normal.dotm", body);
            var doc = _word.Documents.Open(path);
            var state = DocManager.Active;
            typeof(DocState).GetProperty(nameof(DocState.IsAttached)).SetValue(state, true);
            state.Styles = new FSProStyles();
            DocState.CopyStyles(null);
            state.Styles.SetupStyles();
            state.FinalizeAttachment();
            return doc;
        }

        /// <summary>A map: its title, a block line, and per label a block with an empty text cell and its block line.</summary>
        public static OpenXmlElement[] Map(string title, params string[] labels) =>
            new OpenXmlElement[] { P("Heading4", title), P("BlockLine", "") }
                .Concat(labels.SelectMany(l => new OpenXmlElement[] { Block(l, P("BlockText", "")), P("BlockLine", "") })).ToArray();

        /// <summary>Puts the cursor at the start of a cell's last paragraph.</summary>
        public static void Select(Cell cell)
        {
            var r = cell.Range.Paragraphs.Last.Range;
            r.Collapse(WdCollapseDirection.wdCollapseStart);
            r.Select();
        }

        /// <summary>The texts of a table's rows, cells joined by '|'.</summary>
        public static string[] RowTexts(Table table) =>
            table.Rows.Cast<Row>().Select(r => string.Join("|", r.Cells.Cast<Cell>().Select(c => c.Range.Text.TrimEnd('\r', '\a')))).ToArray();

        private sealed class NoRibbonUI : IRibbonUI
        {
            public void Invalidate() { }
            public void InvalidateControl(string ControlID) { }
            public void ActivateTabMso(string ControlID) { }
        }
    }
}
