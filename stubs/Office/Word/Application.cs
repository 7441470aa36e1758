// Stand-in for Word's object model (Microsoft.Office.Interop.Word): the application, its documents, windows, options and events.
using System;
using System.Collections.Generic;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Word
{
    public delegate void ApplicationEvents4_DocumentOpenEventHandler(Document Doc);
    public delegate void ApplicationEvents4_NewDocumentEventHandler(Document Doc);
    public delegate void ApplicationEvents4_WindowActivateEventHandler(Document Doc, Window Wn);
    public delegate void ApplicationEvents4_WindowDeactivateEventHandler(Document Doc, Window Wn);
    public delegate void ApplicationEvents4_WindowSelectionChangeEventHandler(Selection Sel);

    /// <summary>Word itself. A host makes one with new Application() and then Documents.Add() or Documents.Open(path).</summary>
    public class Application
    {
        internal readonly List<Document> Docs = new List<Document>();
        private Document _active;
        private int _count;
        private string _clipboard;

        public Application()
        {
            Documents = new Documents(this);
            // Normal.dotm is only named in the temp folder here, not read from Word's templates
            // folder.
            NormalTemplate = new Template(Path.Combine(Path.GetTempPath(), "Normal.dotm"));
        }

        public event ApplicationEvents4_DocumentOpenEventHandler DocumentOpen;
        public event ApplicationEvents4_NewDocumentEventHandler NewDocument;
        public event ApplicationEvents4_WindowActivateEventHandler WindowActivate;
        public event ApplicationEvents4_WindowDeactivateEventHandler WindowDeactivate;
        public event ApplicationEvents4_WindowSelectionChangeEventHandler WindowSelectionChange;

        public string Name => "Microsoft Word";
        public MsoLanguageID Language => MsoLanguageID.msoLanguageIDEnglishUS;
        public Documents Documents { get; }
        public Document ActiveDocument => _active ?? throw new COMException("This command is not available because no document is open.");
        public Window ActiveWindow => ActiveDocument.ActiveWindow;
        public Selection Selection => ActiveWindow.Selection;
        public Windows Windows => new Windows(() => Docs.Where(d => d.Visible).Select(d => d.Win).ToList());
        public Options Options { get; } = new Options();
        public Template NormalTemplate { get; }
        public WordSystem System { get; } = new WordSystem();
        public bool ScreenUpdating { get; set; } = true;
        public void ScreenRefresh() { }
        public AddIns AddIns { get; } = new AddIns();
        public UndoRecord UndoRecord { get; } = new UndoRecord();
        public KeyBindings KeyBindings { get; } = new KeyBindings();
        public FontNames FontNames { get; } = new FontNames();

        public int BuildKeyCode<T1, T2, T3>(WdKey Arg1, ref T1 Arg2, ref T2 Arg3, ref T3 Arg4)
            => new object[] { Arg1, Arg2, Arg3, Arg4 }.Where(a => a is WdKey || a is int).Sum(a => Convert.ToInt32(a));

        internal Document Create(bool visible) => new Document(this, "Document" + ++_count) { Visible = visible };

        internal void Added(Document d, bool opened)
        {
            Docs.Add(d);
            if (opened) DocumentOpen?.Invoke(d); else NewDocument?.Invoke(d);
            if (d.Visible) Activate(d);
        }

        internal void Activate(Document d)
        {
            if (_active == d) return;
            var old = _active;
            _active = d;
            if (old != null) WindowDeactivate?.Invoke(old, old.Win);
            WindowActivate?.Invoke(d, d.Win);
        }

        internal void Remove(Document d)
        {
            Docs.Remove(d);
            if (_active != d) return;
            _active = null;
            var next = Docs.LastOrDefault(x => x.Visible);
            if (next != null) Activate(next);
        }

        internal void RaiseSelectionChange(Selection s) => WindowSelectionChange?.Invoke(s);

        /// <summary>Puts a copy on the system clipboard, as text and as flat OPC; where there is none (no display), Word keeps it itself.</summary>
        internal void Copy(string text, string xml)
        {
            _clipboard = xml;
            try { var d = new DataObject(DataFormats.Text, text); d.SetData(FlatOpc, xml); Clipboard.SetDataObject(d, true); }
            catch (Exception) { }
        }

        internal string Pasted()
        {
            try { return Clipboard.GetDataObject()?.GetData(FlatOpc) as string; }
            catch (Exception) { return _clipboard; }
        }

        private const string FlatOpc = "Flat OPC";
    }

    public class Documents : WordCollection<Document>
    {
        private readonly Application _app;
        internal Documents(Application app) : base(() => app.Docs.ToList()) { _app = app; }

        public Document Add(object Template = null, object NewTemplate = null, object DocumentType = null, object Visible = null)
        {
            // NewTemplate and DocumentType are ignored, so Add always makes a plain document even
            // where Word would make a template or another kind.
            var d = _app.Create(Opt.Bool(Visible, true));
            if (Opt.Given(Template) && Convert.ToString(Template) != "") OpenXmlIO.Load(d, Convert.ToString(Template));
            d.Saved = true;
            _app.Added(d, false);
            return d;
        }

        public Document Open(object FileName, object ConfirmConversions = null, object ReadOnly = null, object AddToRecentFiles = null, object Visible = null)
        {
            string path = Path.GetFullPath(Convert.ToString(FileName));
            var open = _app.Docs.FirstOrDefault(x => x.FilePath == path);
            if (open != null) { if (open.Visible) _app.Activate(open); return open; }
            var d = _app.Create(Opt.Bool(Visible, true));
            OpenXmlIO.Load(d, path);
            d.FilePath = path;
            d.ReadOnly = Opt.Bool(ReadOnly, false);
            d.Saved = true;
            _app.Added(d, true);
            return d;
        }
    }

    public class Window
    {
        internal Window(Document d) { Document = d; Selection = new Selection(d); }
        public Document Document { get; }
        public Selection Selection { get; }
        public View View { get; } = new View();
        public Pane ActivePane => new Pane(View);
        public string Caption => Document.Name;
        /// <summary>
        /// Always gives the start of the document, whatever the point, where Word returns what lies
        /// at those screen coordinates.
        /// </summary>
        public object RangeFromPoint(int x, int y) => Document.Range(0, 0);
    }

    public class Windows : WordCollection<Window> { internal Windows(Func<IList<Window>> items) : base(items) { } }

    public class Pane
    {
        internal Pane(View v) { View = v; }
        public View View { get; }
    }

    public class View
    {
        public bool ShowHiddenText { get; set; }
        public bool ShowAll { get; set; }
        public bool TableGridlines { get; set; } = true;
        public WdViewType Type { get; set; } = WdViewType.wdPrintView;
        public WdSeekView SeekView { get; set; }
        public RevisionsFilter RevisionsFilter { get; } = new RevisionsFilter();
    }

    public class RevisionsFilter { public WdRevisionsMarkup Markup { get; set; } = WdRevisionsMarkup.wdRevisionsMarkupAll; }

    public class Options
    {
        private readonly Dictionary<WdDefaultFilePath, object> _paths = new Dictionary<WdDefaultFilePath, object>();
        public bool Overtype { get; set; }
        public bool ReplaceSelection { get; set; } = true;
        public WdMeasurementUnits MeasurementUnit { get; set; } = WdMeasurementUnits.wdCentimeters;
        /// <summary>
        /// A path never set reads as the temp folder, not the folder Word has configured.
        /// </summary>
        public dynamic this[WdDefaultFilePath Path] { get => _paths.TryGetValue(Path, out var v) ? v : global::System.IO.Path.GetTempPath(); set => _paths[Path] = value; }
    }

    /// <summary>Word's System object (Application.System); named apart so that it does not hide the System namespace.</summary>
    public class WordSystem { public WdCursorType Cursor { get; set; } = WdCursorType.wdCursorNormal; }

    public class AddIn
    {
        private readonly AddIns _owner;
        internal AddIn(AddIns owner, string name) { _owner = owner; Name = name; }
        public string Name { get; }
        public bool Installed { get; set; }
        public void Delete() => _owner.List.Remove(this);
    }

    public class AddIns : WordCollection<AddIn>
    {
        internal readonly List<AddIn> List;
        private AddIns(List<AddIn> list) : base(() => list.ToList()) { List = list; }
        internal AddIns() : this(new List<AddIn>()) { }
        public AddIn Add(string FileName, object Install = null)
        {
            // The file is neither checked nor loaded and only its name is kept, where Word loads
            // the template or add-in and fails on a missing file.
            var a = new AddIn(this, Path.GetFileName(FileName)) { Installed = Opt.Bool(Install, true) };
            List.Add(a);
            return a;
        }
    }

    public class KeyBinding
    {
        private readonly KeyBindings _owner;
        internal KeyBinding(KeyBindings owner, string command, int keyCode) { _owner = owner; Command = command; KeyCode = keyCode; }
        internal string Command { get; }
        internal int KeyCode { get; }
        public void Clear() => _owner.List.Remove(this);
    }

    public class KeyBindings : WordCollection<KeyBinding>
    {
        internal readonly List<KeyBinding> List;
        private KeyBindings(List<KeyBinding> list) : base(() => list.ToList()) { List = list; }
        internal KeyBindings() : this(new List<KeyBinding>()) { }
        public KeyBinding Add(WdKeyCategory KeyCategory, string Command, int KeyCode, ref object KeyCode2, ref object CommandParameter)
        {
            // KeyCategory, KeyCode2 and CommandParameter are ignored, so a two-key sequence or a
            // command argument is lost, and a second binding of the same key is added beside the
            // first instead of replacing it as in Word.
            var k = new KeyBinding(this, Command, KeyCode);
            List.Add(k);
            return k;
        }
    }

    public class UndoRecord
    {
        /// <summary>
        /// Both calls do nothing here, where Word joins the edits made between them into one undo
        /// step.
        /// </summary>
        public void StartCustomRecord(string Name = "") { }
        public void EndCustomRecord() { }
    }

    public class FontNames : WordCollection<string>
    {
        internal FontNames() : base(() => { using (var fonts = new InstalledFontCollection()) return fonts.Families.Select(f => f.Name).Distinct().ToList(); }) { }
    }
}
