// Stand-in for Word's object model (Microsoft.Office.Interop.Word): a document held in memory, read from and saved to .docx.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Word
{
    public delegate void DocumentEvents2_CloseEventHandler();

    public interface DocumentEvents2_Event
    {
        event DocumentEvents2_CloseEventHandler Close;
    }

    /// <summary>Word's _Document; Document converts to it, where Close is the method rather than the event.</summary>
    public abstract class _Document
    {
        public void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument) => Close(SaveChanges, OriginalFormat, RouteDocument);
        public void Close(object SaveChanges = null, object OriginalFormat = null, object RouteDocument = null) => ((Document)this).CloseDocument(Opt.Int(SaveChanges, 0));
    }

    public class Document : _Document, DocumentEvents2_Event
    {
        internal readonly Application App;
        internal readonly List<Style> StyleList = new List<Style>();
        internal readonly Story Main;
        internal readonly Window Win;
        internal readonly Section Section;
        internal bool ShowHiddenBookmarks;
        internal bool Visible = true;
        internal readonly DocumentProperties BuiltIn = DocumentProperties.BuiltIns();
        internal readonly DocumentProperties Custom = new DocumentProperties();
        internal readonly List<string> CustomXml = new List<string>();
        internal string FilePath;
        private readonly string _name;
        private object _attached;
        private DocumentEvents2_CloseEventHandler _close;

        internal Document(Application app, string name)
        {
            App = app;
            _name = name;
            Styles.AddBuiltins(this);
            Main = new Story(this);
            Win = new Window(this);
            Section = new Section(this);
            Variables = new Variables();
            Saved = true;
        }

        event DocumentEvents2_CloseEventHandler DocumentEvents2_Event.Close { add => _close += value; remove => _close -= value; }

        internal void CloseDocument(int saveChanges)
        {
            // Only -1 (wdSaveChanges) saves, and only for a document with a path; an omitted
            // argument closes without saving, where Word by default asks the user and prompts for
            // a path for a new document.
            if (saveChanges == -1 && FilePath != null) OpenXmlIO.SaveDocument(this, FilePath);
            _close?.Invoke();
            App.Remove(this);
        }

        internal Style StyleOrNull(string name) => StyleList.FirstOrDefault(s => string.Equals(s.NameLocal, name, StringComparison.OrdinalIgnoreCase));
        internal void Changed() => Saved = false;
        internal void Select(Range r) { if (r.Story == Main) { Win.Selection.SetRange(r.Start, r.End); App.RaiseSelectionChange(Win.Selection); } }

        internal List<int> PageStarts() => PageStarts(out _);

        /// <summary>
        /// Where pages start, by a plain rule instead of a renderer: a line is 12 points high and holds one character per
        /// 6 points of the text width, each paragraph starts a line, a page holds as many lines as its text height allows,
        /// and page breaks and "page break before" paragraphs start a new page. lineCount is the number of lines so laid out.
        /// </summary>
        private List<int> PageStarts(out int lineCount)
        {
            var ps = PageSetup;
            int perPage = Math.Max(1, (int)((ps.PageHeight - ps.TopMargin - ps.BottomMargin) / 12f)), perLine = Math.Max(1, (int)((ps.PageWidth - ps.LeftMargin - ps.RightMargin) / 6f));
            var starts = new List<int> { 0 };
            int lines = 0, col = 0;
            lineCount = 0;
            for (int i = 0; i < Main.Length; i++)
            {
                bool paraStart = i == 0 || Main.IsMark(i - 1);
                bool brk = i > 0 && (Main.Text[i - 1] == '\f' || paraStart && Main.Chars[i - 1].Cell == null && Main.Chars[Main.MarkAtOrAfter(i)].Para.PageBreakBefore != 0);
                if (brk || col == 0 && lines >= perPage) { if (starts[starts.Count - 1] < i) starts.Add(i); lines = col = 0; }
                if (Main.IsMark(i) ? Main.Chars[i].RowEnd == null : ++col >= perLine) { lines++; lineCount++; col = 0; }
            }
            return starts;
        }

        internal int PageOf(Story s, int pos, List<int> starts = null) => s != Main ? 1 : (starts ?? PageStarts()).Count(x => x <= pos);

        internal Range GoToPage(Range from, object which, object count)
        {
            var starts = PageStarts();
            int page, w = Opt.Int(which, 1), n = Opt.Int(count, 1);
            if (w == (int)WdGoToDirection.wdGoToLast) page = starts.Count;
            else if (w == (int)WdGoToDirection.wdGoToNext) page = PageOf(Main, from.Start, starts) + n;
            else if (w == 3) page = PageOf(Main, from.Start, starts) - n;
            else page = n;
            page = Math.Max(1, Math.Min(page, starts.Count));
            return new Range(Main, starts[page - 1], starts[page - 1]);
        }

        internal string PropertyText(string name)
        {
            var p = Custom.Find(name) ?? BuiltIn.Find(name);
            return p == null ? "Error! Unknown document property name." : Convert.ToString(p.Value);
        }

        public Application Application => App;
        public string Name => FilePath != null ? System.IO.Path.GetFileName(FilePath) : _name;
        public string FullName => FilePath ?? _name;
        public string Path => FilePath != null ? System.IO.Path.GetDirectoryName(FilePath) : "";
        public bool Saved { get; set; }
        public bool ReadOnly { get; internal set; }
        public bool TrackRevisions { get; set; }
        /// <summary>
        /// Protection is not modeled, so this is always wdNoProtection, unlike Word.
        /// </summary>
        public WdProtectionType ProtectionType => WdProtectionType.wdNoProtection;

        public Range Content => new Range(Main, 0, Main.Length);
        public Range Range(ref object Start, ref object End) => Range(Start, End);
        public Range Range(object Start = null, object End = null) => new Range(Main, Opt.Int(Start, 0), Opt.Int(End, Main.Length));
        public Range GoTo(ref object What, ref object Which, ref object Count, ref object Name) => Content.GoTo(What, Which, Count, Name);
        public Paragraphs Paragraphs => Content.Paragraphs;
        public Characters Characters => Content.Characters;
        public Words Words => Content.Words;
        public Tables Tables => Content.TopLevelTables;
        public Bookmarks Bookmarks => new Bookmarks(Main, null);
        public Fields Fields => Content.Fields;
        public InlineShapes InlineShapes => Content.InlineShapes;
        /// <summary>
        /// A new empty collection each time: floating shapes and frames are not kept here, where
        /// Word returns the document's own.
        /// </summary>
        public Shapes Shapes => new Shapes();
        public Frames Frames => new Frames();
        public TablesOfContents TablesOfContents => new TablesOfContents(Main);
        public Styles Styles => new Styles(this);
        public Variables Variables { get; }
        /// <summary>
        /// Wraps the one Section every document has here; a Word document can hold several.
        /// </summary>
        public Sections Sections => new Sections(Section);
        public PageSetup PageSetup { get; } = new PageSetup();
        public Window ActiveWindow => Win;
        public Windows Windows => new Windows(() => new List<Window> { Win });
        internal IEnumerable<Story> Stories => new[] { Main }.Concat(new[] { Section.Headers, Section.Footers }.SelectMany(h => h.All.Values).Select(h => h.Story));
        public StoryRanges StoryRanges => new StoryRanges(() => Stories.Where(s => s == Main || s.Length > 1).Select(s => new Range(s, 0, s.Length)).ToList());
        public dynamic BuiltInDocumentProperties => BuiltIn;
        public dynamic CustomDocumentProperties => Custom;
        public CustomXMLParts CustomXMLParts => new CustomXMLParts(CustomXml);

        public dynamic get_AttachedTemplate() => _attached as Template ?? (_attached = App.NormalTemplate);
        public void set_AttachedTemplate(ref object Template) => _attached = Template as Template ?? new Template(Convert.ToString(Template));

        public int ComputeStatistics(WdStatistic Statistic, object IncludeFootnotesAndEndnotes = null)
        {
            var starts = PageStarts(out int lines);
            // Any statistic other than pages gives the line count of the rough layout, so word or
            // character counts differ from Word's, and footnotes are not considered.
            return Statistic == WdStatistic.wdStatisticPages ? starts.Count : lines;
        }

        public void CopyStylesFromTemplate(string Template) => OpenXmlIO.CopyStyles(this, Template);

        public void SaveAs2(object FileName = null, object FileFormat = null, object LockComments = null, object Password = null, object AddToRecentFiles = null)
        {
            FilePath = System.IO.Path.GetFullPath(Convert.ToString(FileName));
            // Only whether FileFormat is wdFormatXML is passed on; other formats, Password,
            // LockComments and AddToRecentFiles are ignored, where Word writes the format asked
            // for and applies the password.
            OpenXmlIO.SaveDocument(this, FilePath, Opt.Int(FileFormat, 16) == (int)WdSaveFormat.wdFormatXML);
            Saved = true;
        }

    }

    public class Template
    {
        internal Template(string fullName) { FullName = fullName; }
        public string FullName { get; }
        public bool Saved { get; set; } = true;
    }
}
