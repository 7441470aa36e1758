using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Word;
using TorlaRio.FSPro;
using TorlaRio.FSPro.Domain;
using TorlaRio.FSPro.Enums.UserInput;
using TorlaRio.FSPro.Store;
using TorlaRio.FSPro.Word;
using TorlaRio.FSPro.Word.Domain;
using TorlaRio.FSPro.Word.Elements;
using TorlaRio.FSPro.Word.TableManager;
using Xunit;
using static TorlaRio.Word.Tests.WordJobsSetup;
using ContentTable = TorlaRio.FSPro.Word.Elements.Table;
using TableType = TorlaRio.FSPro.Enums.TableType;

namespace TorlaRio.Word.Tests
{
    /// <summary>
    /// The table jobs from the work that follows the ribbon handler's
    /// guard, on documents of FS Pro maps and blocks.
    /// </summary>
    [Collection("Word")]
    public class TableJobsTests : System.IDisposable
    {
        private readonly AddInFixture _addIn;
        private Document _doc;

        public TableJobsTests(AddInFixture addIn)
        {
            _addIn = addIn;
        }

        /// <summary>Closing the test's document makes the one left open active again.</summary>
        public void Dispose() => ((_Document)_doc)?.Close(WdSaveOptions.wdDoNotSaveChanges);

        private Document Open(params DocumentFormat.OpenXml.OpenXmlElement[] body) => _doc = WordJobsSetup.Open(_addIn, body);

        /// <summary>
        /// Each predefined table goes into the block's text cell with its captions and its tag; the
        /// step and stage tables get their rows numbered, as their buttons do.
        /// </summary>
        [Fact]
        public void InsertsEachPredefinedTableInTheBlock()
        {
            var doc = Open(MapBody("Alpha", "Intro"));
            var kinds = new (FSTable Kind, string Header, TableType Tag)[]
            {
                (new StepActionTable(), "Step|Action", TableType.StepAction), (new IfThen(), "If ...|Then ...", TableType.IfThen),
                (new WhenThen(), "When ...|Then ...", TableType.WhenThen), (new PartFunction(), "Part|Function", TableType.PartFunction),
                (new StageDescription(), "Stage|Description", TableType.StageDescription),
                (new PartDescription(), "Part|Description", TableType.PartDescription),
                (new TwoCol(), "|", TableType.Blank), (new ThreeCol(), "||", TableType.Blank),
                (new FourCol(), "|||", TableType.Blank), (new OversizeCol(), "|||", TableType.Oversized),
            };
            foreach (var k in kinds)
            {
                Select(doc.Tables[1].Cell(1, 2));
                var table = TableManager.TableCreate(k.Kind, null);
                if (k.Kind is StepActionTable || k.Kind is StageDescription)
                    ContentTable.ApplyRowNumbers(table.Range);

                Assert.Equal(2, table.NestingLevel);
                Assert.Equal(k.Header, RowTexts(table)[0]);
                Assert.Equal(k.Header.Trim('|') == "" ? 1 : 2, table.Rows.Count);
                Assert.Equal(k.Tag, DocTagger.GetTableType(table));
                if (table.Rows.Count == 2)
                {
                    Assert.Equal("Table Header Text", table.Cell(1, 1).Range.GetStyleName());
                    Assert.Equal("Table Text", table.Cell(2, 2).Range.GetStyleName());
                }
            }
            Assert.Equal(kinds.Length, doc.Tables[1].Tables.Count);
            Assert.Equal("1|", RowTexts(doc.Tables[1].Tables[1])[1]);
            Assert.Equal("1|", RowTexts(doc.Tables[1].Tables[5])[1]);
        }

        /// <summary>
        /// A user-defined table is taken from the stored table definitions by its name and put
        /// into the block with its captions, its number of rows and its column widths, the
        /// stretching columns sharing what the fixed one leaves.
        /// </summary>
        [Fact]
        public void InsertsAUserDefinedTable()
        {
            var doc = Open(MapBody("Alpha", "Intro"));
            var costs = new FSProTable { Name = "Costs", Type = FSProTable.TableType.UserDefined, NumberOfColumns = 3, NumberOfRows = 2 };
            costs.Columns = new System.Collections.ObjectModel.ObservableCollection<FSProTable.Column>(
                new[] { ("Item", 1m), ("Amount", 20m), ("Note", 1m) }.Select(c => new FSProTable.Column { Caption = c.Item1, Width = c.Item2 }));
            SettingsManager.SaveTables(new List<FSProTable> { costs });
            try
            {
                var stored = SettingsManager.GetTables().Single(t => t.Name == "Costs");
                Select(doc.Tables[1].Cell(1, 2));
                var table = TableManager.TableCreate(new CustomTable(stored), FSTools.GetCurrentSelectionsRange());

                Assert.Equal(new[] { "Item|Amount|Note", "||", "||" }, RowTexts(table));
                Assert.Equal(new[] { 40f, 20f, 40f }, table.Rows[2].Cells.Cast<Cell>().Select(c => c.PreferredWidth));
                Assert.Equal(TableType.Custom, DocTagger.GetTableType(table));
            }
            finally
            {
                SettingsManager.SaveTables(new List<FSProTable>());
            }
        }

        /// <summary>
        /// In a step/action table: a row is added below the cursor's, each cell styled as the one
        /// above it, a sub-header row of one merged cell is put in, the rows are numbered past the
        /// sub-header, a deleted row renumbers the rest, and the table is deleted.
        /// </summary>
        [Fact]
        public void EditsATable()
        {
            var doc = Open(MapBody("Alpha", "Intro"));
            Select(doc.Tables[1].Cell(1, 2));
            var table = TableManager.TableCreate(new StepActionTable(), null);

            Select(table.Cell(2, 2));
            Assert.True(ContentTable.CanAddRow());
            ContentTable.AddRow(false);
            Assert.Equal(3, table.Rows.Count);
            Assert.Equal(new[] { "Table Text", "Table Text" }, table.Rows[2].Cells.Cast<Cell>().Select(c => c.Range.GetStyleName()));
            Assert.Equal(new[] { "Table Text", "Table Text" }, table.Rows[3].Cells.Cast<Cell>().Select(c => c.Range.GetStyleName()));

            Select(table.Cell(2, 2));
            ContentTable.CreateTableSubHeaderRow();
            Assert.Equal(4, table.Rows.Count);
            Assert.Single(table.Rows[3].Cells.Cast<Cell>());
            Assert.Equal("Table SubHeader", table.Rows[3].Range.GetStyleName());

            ContentTable.ApplyRowNumbers(table.Range);
            Assert.Equal(new[] { "Step|Action", "1|", "", "2|" }, RowTexts(table));

            Select(table.Cell(2, 2));
            Assert.True(ContentTable.CanDeleteRow());
            ContentTable.DeleteRow(false);
            Assert.Equal(new[] { "Step|Action", "", "1|" }, RowTexts(table));

            Select(table.Cell(1, 1));
            Assert.True(ContentTable.CanDeleteTable());
            ContentTable.DeleteTable();
            Assert.Equal(0, doc.Tables[1].Tables.Count);
        }

        private class TspInput : UIData.UpdateTSPOptions
        {
            public TitleType TitleType { get; set; }
            public bool NotAgain { get; set; }
        }

        /// <summary>
        /// A Topic-See-Page table put into the first map's block lists, when updated with map
        /// titles chosen, the maps that follow with their pages; updating all of them picks up a
        /// map added since.
        /// </summary>
        [Fact]
        public void InsertsAndUpdatesTopicSeePageTables()
        {
            var doc = Open(MapBody("Alpha", "Intro").Concat(MapBody("Beta", "One")).Concat(MapBody("Gamma", "Two")).ToArray());
            Select(doc.Tables[1].Cell(1, 2));
            var tsp = TableManager.TableCreate(new TopicSeePage(), null);
            Assert.Equal("Topic|See Page", RowTexts(tsp)[0]);

            Select(tsp.Cell(2, 1));
            Assert.True(FSTools.IsCurrentSelectionInsideTSPTable());
            Assert.False(FSTools.IsTSPTableContinued());
            TSPTable.Update(new TspInput { TitleType = TitleType.MapTitle }.TitleType);
            Assert.Equal(new[] { "Topic|See Page", "Beta|1", "Gamma|1" }, RowTexts(tsp));

            var end = doc.Content;
            end.InsertParagraphAfter();
            end = doc.Paragraphs.Last.Range;
            end.Text = "Delta";
            end.set_Style(StyleNames.MapTitle.Name);
            _addIn.Ribbon.UpdateAllTSPTables();
            Assert.Equal(new[] { "Topic|See Page", "Beta|1", "Gamma|1", "Delta|2" }, RowTexts(doc.Tables[1].Tables[1]));

            // Titles above the table are listed in document order.
            Select(doc.Tables[3].Cell(1, 2));
            var below = TableManager.TableCreate(new TopicSeePage(), null);
            Select(below.Cell(2, 1));
            TSPTable.Update(TitleType.MapTitle);
            Assert.Equal(new[] { "Topic|See Page", "Alpha|1", "Beta|1", "Delta|2" }, RowTexts(below));
        }

        private class TocInput : UIData.InsertTOC
        {
            public int? PageNumber { get; set; }
            public bool AddPublicationTitle { get; set; }
            public bool IncludeBlockLabels { get; set; }
            public DocLocation Location { get; set; }
        }

        /// <summary>
        /// A table of contents on page 1 comes after a publication title, which takes the page
        /// break, and its own title; it lists the map titles with their pages and, as asked,
        /// reaches down to the block labels' level.
        /// </summary>
        [Fact]
        public void InsertsATableOfContents()
        {
            var doc = Open(MapBody("Alpha", "Intro").Concat(MapBody("Beta", "One")).ToArray());

            new TableOfContentsManager().CreateTocAtLocation(new TocInput { PageNumber = 1, AddPublicationTitle = true, IncludeBlockLabels = true });

            var paras = doc.Paragraphs.Cast<Paragraph>().Take(3).Select(p => p.Range.GetStyleName()).ToArray();
            Assert.Equal(new[] { "Publication Title", "TOC Title", "Memo Line" }, paras);
            Assert.Equal("TOC Title\r", doc.Paragraphs[2].Range.Text);
            Assert.Equal(new[] { -1, 0 }, doc.Paragraphs.Cast<Paragraph>().Take(2).Select(p => p.PageBreakBefore));
            Assert.Equal(1, doc.TablesOfContents.Count);
            var toc = doc.TablesOfContents[1];
            Assert.Equal(5, toc.LowerHeadingLevel);
            Assert.Matches("^Alpha\t\\d+\rBeta\t\\d+\r$", toc.Range.Text);
        }

        /// <summary>
        /// Tab in a block label goes to the block's text; in the text, to the next block's label,
        /// and after the map's last block to a new block; in a table inside a block, to the next
        /// cell. Word's own Tab is cancelled.
        /// </summary>
        [Fact]
        public void TabMovesThroughBlocksAndCells()
        {
            var doc = Open(MapBody("Alpha", "Intro", "Next"));
            var selection = doc.Application.Selection;
            bool cancel = false;

            Select(doc.Tables[1].Cell(1, 1));
            _addIn.Ribbon.TabPressed(null, ref cancel);
            Assert.True(cancel);
            Assert.Equal(doc.Tables[1].Cell(1, 2).Range.Start, selection.Start);
            _addIn.Ribbon.TabPressed(null, ref cancel);
            Assert.Equal(doc.Tables[2].Cell(1, 1).Range.Start, selection.Start);

            Select(doc.Tables[2].Cell(1, 2));
            _addIn.Ribbon.TabPressed(null, ref cancel);
            Assert.Equal(3, doc.Tables.Count);
            Assert.Equal("Heading 5,Block Label", doc.Tables[3].Cell(1, 1).Range.GetStyleName());

            var table = TableManager.TableCreate(new IfThen(), doc.Tables[1].Cell(1, 2).Range.Paragraphs.Last.Range);
            Select(table.Cell(1, 1));
            _addIn.Ribbon.TabPressed(null, ref cancel);
            Assert.Equal(table.Cell(1, 2).Range.Start, selection.Start);

            // An oversized block's wide row ends in a Block Text row mark; Tab from its text still leaves the table.
            Block.CreateOversizedBlock(doc.Tables[1].Range);
            Select(doc.Tables[1].Cell(1, 2));
            _addIn.Ribbon.TabPressed(null, ref cancel);
            Assert.Equal(doc.Tables[2].Cell(1, 1).Range.Start, selection.Start);
        }
    }
}
