/*
 * Drives the Word add-in's document structure jobs by calling the same methods the ribbon handlers
 * call, then checks styles, tables, bookmarks and document properties. Each test gets an attached
 * document from Attached, which records it so Dispose closes it without saving; tests that open or
 * create documents themselves add them to the same list. The helpers find paragraphs by style
 * name, place the cursor in them and count styles, so most checks are counts of paragraphs of one
 * style or of tables. The tests share the Word collection and its AddInFixture, and the ones that
 * change global values put them back in finally blocks.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using DocumentFormat.OpenXml.Packaging;
using Microsoft.Office.Interop.Word;
using Table = Microsoft.Office.Interop.Word.Table;
using TorlaRio.FSPro;
using TorlaRio.FSPro.Domain;
using TorlaRio.FSPro.Enums;
using TorlaRio.FSPro.Enums.UserInput;
using TorlaRio.FSPro.Store;
using TorlaRio.FSPro.Word;
using TorlaRio.FSPro.Word.Domain;
using TorlaRio.FSPro.Word.Elements;
using TorlaRio.Core.Store;
using TorlaRio.Core.UI;
using Xunit;
using static TorlaRio.Word.Tests.WordJobsSetup;
using Control = Microsoft.Office.Core.RibbonControl;

namespace TorlaRio.Word.Tests
{
    /// <summary>
    /// The document structure jobs of the ribbon, each from where its
    /// handler's work begins behind the licence check, on a stand-in document.
    /// </summary>
    [Collection("Word")]
    public class StructureJobsTests : System.IDisposable
    {
        /// <summary>
        /// Fixture giving access to the Word application, the ribbon and a scratch Root folder.
        /// </summary>
        private readonly AddInFixture _addIn;
        /// <summary>
        /// Every document a test opens or creates, closed without saving when the test ends.
        /// </summary>
        private readonly List<Document> _docs = new List<Document>();

        public StructureJobsTests(AddInFixture addIn)
        {
            _addIn = addIn;
            // xUnit builds a new instance for each test, so the outline is hidden before every
            // test.
            HideOutline(addIn);
        }

        public void Dispose()
        {
            // Close(false) discards changes so no save prompt holds up the run.
            foreach (var doc in _docs)
                doc.Close(false);
        }

        /// <summary>
        /// Attaches a new document through NewAttached and registers it for closing; the returned
        /// state gives access to Doc, Settings, Styles and Outline.
        /// </summary>
        private DocState Attached()
        {
            var state = NewAttached(_addIn);
            _docs.Add(state.Doc);
            return state;
        }

        /// <summary>
        /// Style name of each paragraph, in document order.
        /// </summary>
        private static List<string> Styles(Document doc) => doc.Paragraphs.Cast<Paragraph>().Select(p => p.GetStyleName()).ToList();

        /// <summary>
        /// Puts the cursor at the start of the first paragraph with that style; First throws when
        /// none exists, which fails the test.
        /// </summary>
        private static void At(Document doc, StyleName style) =>
            doc.Paragraphs.Cast<Paragraph>().First(p => p.GetStyleName() == style).Range.CollapseToStart().Select();

        private static int Count(Document doc, StyleName style) => Styles(doc).Count(s => s == style);

        /// <summary>A map as BtnMap_Click makes it, with the cursor in its block.</summary>
        private static void MapWithBlock(Document doc)
        {
            // Creates the map at the cursor, then moves the cursor into the block text so the next
            // job acts on that block.
            Map.CreateNew(null, null, InfoType.Undefined);
            At(doc, StyleNames.BlockText);
        }

        [Fact]
        public void AttachInEitherModeStampsTheDocumentAndCopiesTheStyles()
        {
            // Expert mode shows the expert controls, but neither mode switch attaches the
            // document.
            Handler.OnModeSelectionChange(new Control("BtnEnableExpertMode"));
            Assert.True(Handler.GetVisible(new Control("x", "Expert")));
            Handler.OnModeSelectionChange(new Control("BtnEnableAssistedMode"));
            Assert.False(DocManager.Active.IsAttached);

            // AttachFSPro from its licence check on
            var doc = Attached().Doc;
            FSTools.setSpellingLanguage();

            Assert.True(DocManager.Active.IsAttached);
            // Attaching writes the version and the settings as document properties; the settings
            // record font="Default".
            Assert.Equal("FS Pro 6", Property(doc, DocState.VersionKey));
            Assert.Contains("font=\"Default\"", Property(doc, DocState.SettingsKey));
            // The styles are copied into the document, so Block Label can be found by name.
            Assert.NotNull(FSTools.GetStyleFromStyleName(StyleNames.BlockLabel.Name));
            Assert.True(Handler.GetVisible(new Control("x", "Assisted")));
            // The main ribbon label switches to the assisted mode text.
            Assert.Equal(Messages.RibbonLabelAssistedMode.Text, Handler.GetLabel(new Control("ribFSProMain")));
        }

        [Fact]
        public void RemoveTakesTheStampOff()
        {
            var state = Attached();

            // Removal clears both properties as well as the attached flag.
            Handler.BtnRemoveFSPro_Click(new Control("BtnRemoveFSPro"));

            Assert.False(state.IsAttached);
            Assert.Null(Property(state.Doc, DocState.VersionKey));
            Assert.Null(Property(state.Doc, DocState.SettingsKey));
        }

        [Fact]
        public void ALegacyDocumentIsConvertedWhenOpened()
        {
            // A docx on FSPro.dotm with legacy style names and a block table, so the document is
            // recognized as legacy when it opens.
            var path = Docx(Path.Combine(_addIn.Root, "legacy.docx"), "FSPro.dotm",
                P("heading4", "Overview"), P("BlockLine", ""), BlockTable("Intro", "Some text"), P("BlockLine", ""));
            var doc = _addIn.Word.Documents.Open(path);
            _docs.Add(doc);
            var state = DocManager.Active;
            Assert.True(state.IsLegacyVersion);

            // DocState.Initialize once the user answers Yes
            Attach(state);
            // Conversion runs after attaching and before the attachment is finalized.
            state.ConvertDocument();
            state.FinalizeAttachment();

            // Once converted, the status property reads Complete and the legacy flag is off.
            Assert.Equal("Complete", Property(doc, DocState.ConversionStatusKey));
            Assert.False(state.IsLegacyVersion);
            // The heading4 paragraph becomes one Map Title and the block's text lands in Block
            // Text.
            Assert.Equal(1, Count(doc, StyleNames.MapTitle));
            Assert.Contains(doc.Paragraphs.Cast<Paragraph>(), p => p.GetStyleName() == StyleNames.BlockText && p.Range.Text.StartsWith("Some text"));
        }

        [Fact]
        public void NewDocumentFromTheGalleryOpensTheTemplateWithTheStyleSetInANewWord()
        {
            // Word's part: a new Word started on a file, here a script that notes its arguments
            var script = Path.Combine(_addIn.Root, "word.sh");
            // The script writes each argument on its own line to a file named after itself with
            // .args appended, which the test reads afterwards.
            File.WriteAllText(script, "#!/bin/sh\nprintf '%s\\n' \"$@\" > \"$0.args\"\n");
            // Marks the script executable so it can be started as a program.
            Process.Start("chmod", "+x \"" + script + "\"").WaitForExit();
            // The gallery starts whatever ProgramPathName names; it is swapped for the script and
            // put back in finally.
            var program = Globals.ProgramPathName;
            Globals.ProgramPathName = script;
            try
            {
                _addIn.Ribbon.BtnNewDocument_Click(new Control("BtnNewDocument"));
                // The new process runs on its own, so the test polls up to 100 times at 50 ms,
                // about five seconds, for the args file.
                for (int i = 0; i < 100 && !File.Exists(script + ".args"); i++)
                    Thread.Sleep(50);
            }
            finally
            {
                Globals.ProgramPathName = program;
            }

            var args = File.ReadAllLines(script + ".args");
            // The program gets /n and /f first, then the generated document path.
            Assert.Equal(new[] { "/n", "/f" }, args.Take(2));
            // The third argument is the generated file, opened read-only with the Open XML SDK.
            using (var docx = WordprocessingDocument.Open(args[2], false))
            {
                // The built-in style set starts each map on a new page; the template alone does not.
                var mapTitle = docx.MainDocumentPart.StyleDefinitionsPart.Styles.Elements<DocumentFormat.OpenXml.Wordprocessing.Style>().Single(x => x.StyleId == "Heading4");
                Assert.NotNull(mapTitle.StyleParagraphProperties.PageBreakBefore);
            }
        }

        [Fact]
        public void NewDocumentFromACustomTemplate()
        {
            // A template holding one Block Text paragraph in the custom wizard folder, registered
            // under the name Report.
            var template = Docx(Path.Combine(WizardManager.CustomWizardDocsPath, "Report.dotx"), "Normal.dotm", P("BlockText", "Report body"));
            SettingsManager.SaveTemplates(new List<WizardDoc> { new WizardDoc { Name = "Report" } });
            // The custom template menu is read again after the template manager or an attach.
            _addIn.Ribbon.BtnAttachFsPro_Click(new Control("BtnAttachFsPro"));
            // Finds the menu item labelled Report; its id and tag tell the click handler which
            // template to use.
            var item = XDocument.Parse(_addIn.Ribbon.GetCustomTemplates(new Control("MnuCustomTemplates"))).Descendants().Single(x => (string)x.Attribute("label") == "Report");

            _addIn.Ribbon.CreateFromCustomTemplate_Click(new Control((string)item.Attribute("id"), (string)item.Attribute("tag")));

            var doc = _addIn.Word.ActiveDocument;
            _docs.Add(doc);
            // A new document is made from the template rather than the template itself being
            // opened.
            Assert.NotEqual(template, doc.FullName);
            Assert.StartsWith("Report body", doc.Content.Text);
        }

        [Fact]
        public void InsertMapMakesATitleABlockAndABlockLine()
        {
            var doc = Attached().Doc;

            // Nulls and Undefined insert a plain map at the cursor: one title, one labelled block
            // table and a block line.
            Map.CreateNew(null, null, InfoType.Undefined);

            Assert.Equal(1, Count(doc, StyleNames.MapTitle));
            Assert.Equal(1, Count(doc, StyleNames.BlockLabel));
            Assert.Equal(1, doc.Tables.Count);
            Assert.Contains(StyleNames.BlockLine.Name, Styles(doc));
        }

        [Fact]
        public void InsertMapOfAnInformationTypeTypesIt()
        {
            var doc = Attached().Doc;

            Map.CreateNew(null, null, InfoType.Fact);

            // One tag each, typed, as btnInfoTypeSelected leaves it
            Assert.Single(doc.Paragraphs[1].Range.Bookmarks.Cast<Bookmark>(), b => b.Name.StartsWith(DocTagger.BookmarkPrefix));
            // Both the map label and the block table carry the Fact type.
            Assert.Equal(InfoType.Fact, DocTagger.GetInfoType(Map.GetCurrentMapsLabel()));
            Assert.Equal(InfoType.Fact, DocTagger.GetInfoType(doc.Tables[1]));
        }

        [Fact]
        public void InsertOverviewMapMakesASectionWithAnIntroduction()
        {
            var doc = Attached().Doc;

            // At section level with map and block both requested, one call inserts a section
            // title, a map titled Overview and a block labelled Introduction.
            OverviewMap.InsertOverviewMap(new UIData.OverviewMapInfo
            {
                TitleOfMap = "Overview", TitleOfBlock = "Introduction", InsertMap = true, InsertBlock = true,
                AddTSPTable = true, TitleLevel = TitleLevel.Section,
            });

            Assert.Equal(1, Count(doc, StyleNames.SectionTitle));
            Assert.Equal(1, Count(doc, StyleNames.MapTitle));
            Assert.Contains("Overview", doc.Content.Text);
            Assert.Contains("Introduction", doc.Content.Text);
        }

        [Fact]
        public void InsertHeadingsPartChapterAndSection()
        {
            var doc = Attached().Doc;

            // Each call with only TitleLevel set adds one title of that level.
            foreach (var level in new[] { TitleLevel.Part, TitleLevel.Chapter, TitleLevel.Section })
                OverviewMap.InsertOverviewMap(new UIData.OverviewMapInfo { TitleLevel = level });

            Assert.Equal(1, Count(doc, StyleNames.PartTitle));
            Assert.Equal(1, Count(doc, StyleNames.ChapterTitle));
            Assert.Equal(1, Count(doc, StyleNames.SectionTitle));
        }

        [Fact]
        public void DeleteMapRemovesTheWholeMap()
        {
            var doc = Attached().Doc;
            MapWithBlock(doc);

            // The range from the map title through its content is deleted as a MapTitle heading,
            // and the block table goes with it.
            DocManager.DeleteAndUpdate(Map.GetMapRangeFromSelection(StyleNames.MapTitle), Headings.MapTitle);

            Assert.Equal(0, Count(doc, StyleNames.MapTitle));
            Assert.Equal(0, doc.Tables.Count);
        }

        [Fact]
        public void InsertBlockAddsABlockAfterTheCurrentOne()
        {
            var state = Attached();
            MapWithBlock(state.Doc);

            // CreateBlock
            var rng = FSTools.GetCurrentSelection().Range.Paragraphs[1].Range.CollapseToEnd();
            Block.CreateNew(false, rng);
            // The filter is applied again once the block is in place.
            state.TargetFilter.ApplyFilter(false);

            Assert.Equal(2, state.Doc.Tables.Count);
            Assert.Equal(2, Count(state.Doc, StyleNames.BlockLabel));
        }

        [Fact]
        public void InsertTypedBlockTypesTheNewBlock()
        {
            var doc = Attached().Doc;
            MapWithBlock(doc);

            // CreateBlockForInfoType, then btnInfoTypeSelectedImpl on the block at the cursor
            Block.CreateNew(false, FSTools.GetCurrentSelection().Range, InfoType.Procedure);
            DocTagger.CheckAndSetType(Block.GetParentBlock(FSTools.GetCurrentSelectionsRange().GetFirstParagraph().Range), InfoType.Procedure);

            Assert.Equal(2, doc.Tables.Count);
            Assert.Equal(new[] { InfoType.Undefined, InfoType.Procedure }, doc.Tables.Cast<Table>().Select(t => DocTagger.GetInfoType(t)).ToArray());
        }

        [Fact]
        public void InsertOversizedBlockAddsABlockWithAWideRow()
        {
            var doc = Attached().Doc;
            MapWithBlock(doc);

            // BtnOversizedBlock_Click: CreateBlock, then the wide row below the new block
            Block.CreateNew(false, FSTools.GetCurrentSelection().Range.Paragraphs[1].Range.CollapseToEnd());
            Block.CreateOversizedBlock(FSTools.GetCurrentSelection().Range.CollapseToEnd());

            Assert.Equal(2, doc.Tables.Count);
            var rows = doc.Tables[2].Rows;
            Assert.Equal(2, rows.Count);
            Assert.Equal(1, rows[2].Cells.Count);
        }

        [Fact]
        public void DeleteBlockRemovesItsTable()
        {
            var doc = Attached().Doc;
            MapWithBlock(doc);

            // Deleting the only block removes its table and label but keeps the map title.
            Block.Delete(Block.GetBlockRangeFromSelection());

            Assert.Equal(0, doc.Tables.Count);
            Assert.Equal(0, Count(doc, StyleNames.BlockLabel));
            Assert.Equal(1, Count(doc, StyleNames.MapTitle));
        }

        [Fact]
        public void AssignInformationTypeTagsTheBlock()
        {
            var doc = Attached().Doc;
            MapWithBlock(doc);

            // btnInfoTypeSelectedImpl in a block
            DocTagger.CheckAndSetType(Block.GetParentBlock(FSTools.GetCurrentSelectionsRange().GetFirstParagraph().Range), InfoType.Concept);

            Assert.Equal(InfoType.Concept, DocTagger.GetInfoType(doc.Tables[1]));

            // In a section, UpdateScope(Headings.BlockLabel) reads the map again in its place
            var state = Attached();
            OverviewMap.InsertOverviewMap(new UIData.OverviewMapInfo { TitleOfMap = "Overview", TitleOfBlock = "Intro", InsertMap = true, InsertBlock = true, TitleLevel = TitleLevel.Section });
            // Reads the outline so the section, map and block exist in state.Outline before the
            // block is tagged.
            state.UpdateOutline(false, true);
            At(state.Doc, StyleNames.BlockText);
            DocTagger.CheckAndSetType(Block.GetParentBlock(FSTools.GetCurrentSelectionsRange().GetFirstParagraph().Range), InfoType.Concept);

            // UpdateScope returns true, and the outline's only child, the section, now shows the
            // block's Concept type.
            Assert.True(DocReader.UpdateScope(Headings.BlockLabel));
            var section = Assert.IsType<FSProDocument.Section>(Assert.Single(state.Outline.Children));
            Assert.Equal(InfoType.Concept, section.Maps.Single().Blocks.Single().InfoType);
        }

        [Fact]
        public void PageBreakLandsBelowTheBlock()
        {
            var doc = Attached().Doc;
            MapWithBlock(doc);
            // Cursor on the block line below the table.
            At(doc, StyleNames.BlockLine);

            // The break lands in body text, none of it inside the block table.
            FSTools.InsertPageBreak();

            Assert.Equal(1, doc.Tables.Count);
            Assert.DoesNotContain("\f", doc.Tables[1].Range.Text);
            Assert.Contains("\f", doc.Content.Text);
        }

        [Fact]
        public void CopyElementPutsTheWholeMapOnTheClipboard()
        {
            var doc = Attached().Doc;
            MapWithBlock(doc);
            // With the cursor on the title the copy takes the whole map, so pasting at the end
            // doubles both titles and tables.
            At(doc, StyleNames.MapTitle);

            Handler.BtnFSCopy_Click(new Control("BtnFSCopy"));
            doc.Content.CollapseToEnd().Paste();

            Assert.Equal(2, Count(doc, StyleNames.MapTitle));
            Assert.Equal(2, doc.Tables.Count);
        }

        /// <summary>A map whose block holds the given number of lines, with the cursor on the second.</summary>
        private static void MapWithLines(Document doc, int lines)
        {
            MapWithBlock(doc);
            // The lines are joined with \r so each becomes its own paragraph in the block text.
            FSTools.GetCurrentSelectionsRange().InsertAfter(string.Join("\r", Enumerable.Range(1, lines).Select(i => "Line " + i)));
            doc.Paragraphs.Cast<Paragraph>().First(p => p.Range.Text.StartsWith("Line 2")).Range.CollapseToStart().Select();
        }

        [Fact]
        public void ContinueOnNextPageThenRemoveIt()
        {
            var state = Attached();
            MapWithLines(state.Doc, 3);

            // BtnContinues_Click
            DocContinuer.ContinueOnNextPage(FSTools.GetCurrentSelectionsRange(), null);
            // The marker below the block, whatever its text, is translated when the outline is read
            var marker = state.Doc.Paragraphs.Cast<Paragraph>().First(p => p.GetStyleName() == StyleNames.BlockLineContinued).Range;
            // Leaves out the paragraph mark so only the text is replaced.
            marker.MoveEnd(WdUnits.wdCharacter, -1);
            marker.Text = "Suite page suivante";
            // Reading the outline rewrites the marker to the English wording.
            state.UpdateOutline(false, true);

            Assert.Equal("Continued on next page\r", state.Doc.Paragraphs.Cast<Paragraph>().First(p => p.GetStyleName() == StyleNames.BlockLineContinued).Range.Text);

            // The continued title is the map title with ", Continued" added.
            Assert.Equal(new[] { "Map Title, Continued" }, state.Doc.Paragraphs.Cast<Paragraph>()
                .Where(p => p.GetStyleName() == StyleNames.MapTitleContinued).Select(p => p.Range.Text.TrimEnd('\r')));
            Assert.Equal(2, state.Doc.Tables.Count);
            // The label cell of the new block gets ", continued" in lower case; Word cell text
            // ends with \r\a.
            Assert.Equal("Block Label, continued\r\a", state.Doc.Tables[2].Cell(1, 1).Range.Text);
            Assert.StartsWith("Line 2", state.Doc.Tables[2].Cell(1, 2).Range.Text);

            // Into the block at its text, to its label, edit it, back to the text: the continued label follows.
            At(state.Doc, StyleNames.MapTitle);
            Select(state.Doc.Tables[1].Cell(1, 2));
            Select(state.Doc.Tables[1].Cell(1, 1));
            // Inserts before the end-of-cell mark so " A" joins the label text.
            state.Doc.Tables[1].Cell(1, 1).Range.Characters.Last.InsertBefore(" A");
            Select(state.Doc.Tables[1].Cell(1, 2));
            Assert.Equal("Block Label A, continued\r\a", state.Doc.Tables[2].Cell(1, 1).Range.Text);

            // BtnContinuesContinueRemoveContinue_Click, on the page before
            At(state.Doc, StyleNames.MapTitle);
            // Removing on the first page joins the pieces back into one table and drops the
            // continued title.
            DocContinuer.RemoveContinue();

            Assert.Equal(0, Count(state.Doc, StyleNames.MapTitleContinued));
            Assert.Equal(1, state.Doc.Tables.Count);
        }

        [Fact]
        public void ContinueAllPagesSplitsTheBlockWherePagesEnd()
        {
            var doc = Attached().Doc;
            // 80 lines make the block run past one page, and the asserts expect exactly one split.
            MapWithLines(doc, 80);

            DocContinuer.ContineAllPages();

            Assert.Equal(1, Count(doc, StyleNames.MapTitleContinued));
            Assert.Equal(2, doc.Tables.Count);
            Assert.Contains("Line 80", doc.Tables[2].Range.Text);
            Assert.DoesNotContain("Line 80", doc.Tables[1].Range.Text);
        }

        [Fact]
        public void RemoveAllContinuesJoinsTheBlocksAgain()
        {
            var doc = Attached().Doc;
            MapWithLines(doc, 3);
            DocContinuer.ContinueOnNextPage(FSTools.GetCurrentSelectionsRange(), null);

            // BtnContinuesContinueRemoveAllContinues_Click, once the user confirms
            DocContinuer.RemoveContinueAll(doc.Paragraphs.First.Range);

            Assert.Equal(0, Count(doc, StyleNames.MapTitleContinued));
            Assert.Equal(1, doc.Tables.Count);
            Assert.Contains("Line 3", doc.Tables[1].Range.Text);
        }

        [Fact]
        public void ApplyAStyleFromTheGallery()
        {
            var doc = Attached().Doc;
            MapWithBlock(doc);

            // cboFSProStyleList_TextChanged with a style of the list
            FSTools.GetCurrentSelectionsRange().SetStyle(StyleNames.All.First(s => s.Name == "Bullet Text 1"));

            Assert.Equal(1, Count(doc, StyleNames.BulletText1));
        }

        [Fact]
        public void BulletsThenNumbering()
        {
            var state = Attached();
            MapWithBlock(state.Doc);

            // SetBullet
            FSTools.GetCurrentSelection().set_Style(state.Styles.BulletStyles[StyleNames.BulletText1]);
            Assert.Equal(1, Count(state.Doc, StyleNames.BulletText1));
            FSTools.GetCurrentSelection().set_Style(state.Styles.BulletStyles[StyleNames.NumberedList1]);
            Assert.Equal(1, Count(state.Doc, StyleNames.NumberedList1));
            Assert.Equal(0, Count(state.Doc, StyleNames.BulletText1));
        }

        [Fact]
        public void DemoteAndPromoteStepTheBulletLevel()
        {
            var state = Attached();
            MapWithBlock(state.Doc);
            FSTools.GetCurrentSelection().set_Style(state.Styles.BulletStyles[StyleNames.BulletText1]);

            // PromoteDemote: each paragraph's style through the demote, then the promote map
            foreach (var map in new[] { StyleNames.DemoteBullets, StyleNames.PromoteBullets })
            {
                var p = FSTools.GetCurrentSelectionsRange().Paragraphs[1];
                // Each map pairs a style with its next level; the entry for the paragraph's
                // current style gives the target, so demote takes Bullet Text 1 to Bullet Text 2
                // and promote takes it back.
                var to = map.First(kvp => p.GetStyleName() == kvp.Key).Value;
                p.SetStyle(FSTools.GetStyleFromStyleName(to.Name));
                if (map == StyleNames.DemoteBullets)
                    Assert.Equal(1, Count(state.Doc, StyleNames.BulletText2));
            }

            Assert.Equal(1, Count(state.Doc, StyleNames.BulletText1));
        }

        [Fact]
        public void ApplyStyleSetRewritesTheStylesAndRecordsTheSet()
        {
            CompleteDutch(_addIn);
            var state = Attached();
            MapWithBlock(state.Doc);
            // A font set named Office with Verdana 11 for Block Text, saved to the local data
            // store so FontSetManager finds it by its exact name.
            var office = new FontSet { Name = "Office" };
            office.Styles.Add(new FontSet.Style { Name = "Block Text", Font = new FontSet.FontData { Name = "Verdana", Size = 11 } });
            StoreHelper.SaveTo(office, StoreRegistry.GetPath<FontSet>("Office", StoreLocation.LocalData));
            var fontSet = FontSetManager.GetByName(FontSetManager.GetFontSets(), "Office", SearchType.Strict);

            // ApplyFontSet
            state.Settings.FontSetName = fontSet.Name;
            state.SaveSettings(state.Settings);
            var proStyle = new FSProStyles();
            state.Styles = proStyle;
            state.Styles.SetFontset(fontSet, null);
            DocState.CopyStyles(fontSet.Name, null);
            proStyle.FixDocument(state.Doc, fontSet, state.GetBlockLabelWidth());
            proStyle.CorrectParagraphStyles();

            // The document's Block Text style now uses the set's font.
            Assert.Equal("Verdana", FSTools.GetStyleFromStyleName(StyleNames.BlockText.Name).Font.Name);
            Assert.Contains("Office", Property(state.Doc, DocState.SettingsKey));
        }

        /// <summary>
        /// Plain implementation of the TitleNumbering input, used to answer the numbering window.
        /// </summary>
        private sealed class Numbering : UIData.TitleNumbering
        {
            public List<Headings> Headings { get; set; }
            public FontSet.NumberType NumberType { get; set; }
            public bool AutoNumberFirstMap { get; set; }
            public int StartAtNumbering { get; set; }
        }

        [Fact]
        public void TitleNumberingNumbersTheChosenTitles()
        {
            var state = Attached();
            MapWithBlock(state.Doc);
            // ApplyTitleNumbering up to the window, which closes unanswered here (silent, it loads nothing)
            UIMgr.IsSilent = true;
            try { Call(Handler, "ApplyTitleNumbering"); }
            finally { UIMgr.IsSilent = false; }
            // Before the window, the headings in use are the map title and block label of the one
            // map.
            Assert.Equal(new List<Headings> { Headings.MapTitle, Headings.BlockLabel }, UIData.HeadingsInUse);
            // The answer numbers map titles only, with plain numbers starting at 1.
            Answer(new Numbering { Headings = new List<Headings> { Headings.MapTitle }, NumberType = FontSet.NumberType.Number, StartAtNumbering = 1 });

            // ApplyTitleNumbering after the window
            var input = Globals.UI.GetLastUserInput<UIData.TitleNumbering>();
            // The list style FSProStyle7 is reused when present and otherwise added as a list
            // style.
            var listStyle = FSTools.GetStyleFromStyleName("FSProStyle7") ?? state.Doc.Styles.Add("FSProStyle7", WdStyleType.wdStyleTypeList);
            // Numbers the outline's current titles with the options the window answer gave.
            new TitleNumberController(listStyle).ApplyNumbering(state.Outline, input.Headings, input.NumberType, input.StartAtNumbering, input.AutoNumberFirstMap);

            var title = state.Doc.Paragraphs.Cast<Paragraph>().First(p => p.GetStyleName() == StyleNames.MapTitle);
            // Word's list string for the first map title reads 1 once any trailing period is
            // removed.
            Assert.Equal("1", title.Range.ListFormat.ListString.TrimEnd('.'));
            // The state records which headings are now numbered.
            Assert.Equal(new List<Headings> { Headings.MapTitle }, state.TitleHeadersInUse);
        }
    }
}
