// Stand-in for Word's object model (Microsoft.Office.Interop.Word): the document's one section, its page setup, headers and footers.
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Word
{
    public class Section
    {
        private readonly Document _doc;
        internal Section(Document doc)
        {
            _doc = doc;
            Headers = new HeadersFooters(doc);
            Footers = new HeadersFooters(doc);
        }
        public PageSetup PageSetup => _doc.PageSetup;
        public HeadersFooters Headers { get; }
        public HeadersFooters Footers { get; }
        public Range Range => _doc.Content;
    }

    public class Sections : WordCollection<Section>
    {
        /// <summary>
        /// Holds only the one section passed in, whereas a Word document has a section for each
        /// section break, so there is never a second section to reach here.
        /// </summary>
        internal Sections(Section only) : base(() => new List<Section> { only }) { }
        public Section this[int Index] => At(Index);
        public Section First => At(1);
    }

    public class HeadersFooters : WordCollection<HeaderFooter>
    {
        internal readonly Dictionary<WdHeaderFooterIndex, HeaderFooter> All;
        internal HeadersFooters(Document doc) : this(new[] { WdHeaderFooterIndex.wdHeaderFooterPrimary, WdHeaderFooterIndex.wdHeaderFooterFirstPage, WdHeaderFooterIndex.wdHeaderFooterEvenPages }
            .ToDictionary(i => i, i => new HeaderFooter(new Story(doc)))) { }
        private HeadersFooters(Dictionary<WdHeaderFooterIndex, HeaderFooter> all) : base(() => all.Values.ToList()) { All = all; }
        public HeaderFooter this[WdHeaderFooterIndex Index] => All[Index];
    }

    public class HeaderFooter
    {
        internal readonly Story Story;
        internal HeaderFooter(Story s) { Story = s; }
        public Range Range => new Range(Story, 0, Story.Length);
        public PageNumbers PageNumbers { get; } = new PageNumbers();
    }

    public class PageNumbers
    {
        public bool IncludeChapterNumber { get; set; }
        public bool RestartNumberingAtSection { get; set; }
        public WdPageNumberStyle NumberStyle { get; set; }
        public int StartingNumber { get; set; } = 1;
    }

    public class PageSetup
    {
        public float TopMargin { get; set; } = 72f;
        public float BottomMargin { get; set; } = 72f;
        public float LeftMargin { get; set; } = 72f;
        public float RightMargin { get; set; } = 72f;
        public float PageWidth { get; set; } = 595.3f;
        public float PageHeight { get; set; } = 841.9f;
        public int DifferentFirstPageHeaderFooter { get; set; }
        public int OddAndEvenPagesHeaderFooter { get; set; }
        public WdOrientation Orientation { get; set; }
        public WdPaperSize PaperSize { get; set; }
    }
}
