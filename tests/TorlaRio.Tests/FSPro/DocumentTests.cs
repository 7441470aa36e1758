/*
 * Exercises the FS Pro document code on .docx files that Docx.Create builds in a temporary folder
 * for each test. OpenXmlConvertor converts an older document and applies style sets, and
 * OpenXmlDocReader with ValidationEngine reads a body into an FSProDocument and collects its
 * validation errors. xUnit makes a new instance for each test, so the constructor gives each test
 * a fresh folder and Dispose deletes it. The shared install supplies the store registrations,
 * translations and built-in style set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using TorlaRio.Core.Store;
using TorlaRio.FSPro.Converters;
using TorlaRio.FSPro.Domain;
using TorlaRio.FSPro.Store;
using TorlaRio.FSPro.Validations;
using TorlaRio.Tests.Core;
using Xunit;
using static TorlaRio.Tests.FSPro.Docx;

namespace TorlaRio.Tests.FSPro
{
    [Collection("Core")]
    public class DocumentTests : IDisposable
    {
        /// <summary>
        /// A new GUID for each test instance keeps each test's files apart.
        /// </summary>
        readonly string _folder = Path.Combine(Path.GetTempPath(), "trdoc-" + Guid.NewGuid().ToString("N"));

        public DocumentTests(CoreInstall install)
        {
            FSProInstall.Ensure(install);
            Directory.CreateDirectory(_folder);
        }

        public void Dispose() => Directory.Delete(_folder, true);

        /// <summary>Set up as the add-in sets it up.</summary>
        private static OpenXmlConvertor Convertor() => new OpenXmlConvertor
        {
            TableTypeMapList = TableConversionHelper.GetTableTypeMapList(),
            TableTypeMap = TableConversionHelper.GetSimpleTableTypeMapList(),
            TagProvider = new TagProvider("_fs_"),
            ContinuedTokens = new List<string> { "continued" },
        };

        /// <summary>
        /// Maps each custom document property's name to its text. ToDictionary throws on a repeated
        /// name, and every property read here holds a VTLPWSTR string.
        /// </summary>
        private static Dictionary<string, string> Properties(WordprocessingDocument word) =>
            word.CustomFilePropertiesPart.Properties.Elements<DocumentFormat.OpenXml.CustomProperties.CustomDocumentProperty>()
                .ToDictionary(p => p.Name.Value, p => p.VTLPWSTR.Text);

        [Fact]
        public void ConvertsADocumentAndWritesItsProperties()
        {
            // The second map title has no Block Line after it, which gives the one validation
            // error below. The template name FSPro.dotm is what conversion replaces with Normal.
            var path = Create(Path.Combine(_folder, "old.docx"), "FSPro.dotm",
                P("Heading4", "Overview"), P("BlockLine", ""), Block("Intro", P("BlockText", "Some text")), P("BlockLine", ""),
                P("Heading4", "No line"), Block("Lonely", P("BlockText", "x")));
            using (var word = WordprocessingDocument.Open(path, true))
            {
                // Convert reports each validation error as a path ending in the map title followed
                // by its message, and gives their count in Error.
                var result = Convertor().Convert(word, true);

                Assert.Equal(new[] { "//No line->A Map Title must always be followed by a Block Line" }, result.ValidationErrors);
                Assert.Equal("1 Validation Errors", result.Error);
                var props = Properties(word);
                Assert.Equal("FS Pro 5.0", props["FSProVersion"]);
                Assert.Equal("Complete", props["FSProConversion"]);
                // FSProSettings holds the document settings as XML whose root element is ds.
                Assert.StartsWith("<ds ", props["FSProSettings"]);
                Assert.Equal("Normal", word.ExtendedFilePropertiesPart.Properties.Template.Text);
                Assert.Equal("Arial", word.MainDocumentPart.StyleDefinitionsPart.Styles.Elements<Style>()
                    .Single(x => x.StyleId == "BlockText").StyleRunProperties.RunFonts.Ascii.Value);
            }
            // Converting the same file a second time is refused with an error.
            using (var word = WordprocessingDocument.Open(path, true))
                Assert.Equal("Document is already in FS Pro 2013", Convertor().Convert(word, true).Error);
        }

        [Fact]
        public void AppliesAStyleSetToADocument()
        {
            // The "Office" set uses Verdana for every style and is saved in the user's local data,
            // where the convertor finds it by name.
            StoreHelper.SaveTo(FSProInstall.StyleSet("Office", false, "Verdana"), StoreRegistry.GetPath<FontSet>("Office", StoreLocation.LocalData));
            var path = Create(Path.Combine(_folder, "apply.docx"), "Normal.dotm", P("Heading4", "Overview"), P("BlockText", "x"));
            using (var word = WordprocessingDocument.Open(path, true))
            {
                // False: no paragraph needed changes, the styles are changed in place
                Assert.False(Convertor().ApplyFullStylesToDocument(word, "Office"));

                var styles = word.MainDocumentPart.StyleDefinitionsPart.Styles.Elements<Style>().ToList();
                Assert.Equal("Verdana", styles.Single(x => x.StyleId == "BlockText").StyleRunProperties.RunFonts.Ascii.Value);
                // The set's 11 points become 22 because Word stores font sizes in half-points.
                Assert.Equal("22", styles.Single(x => x.StyleId == "Heading4").StyleRunProperties.FontSize.Val.Value);
                var props = Properties(word);
                // Applying a set stamps version 6.2, where conversion wrote 5.0.
                Assert.Equal("FS Pro 6.2", props["FSProVersion"]);
                Assert.Contains("font=\"Office\"", props["FSProSettings"]);
            }
            // A set of the same name imported with settings is found by its name and suffix
            var imported = Path.Combine(StoreRegistry.LocationOf(StoreLocation.Local), "Settings", "shared");
            Directory.CreateDirectory(imported);
            // GetName gives the file name the store uses for a set, so the copy in Settings\shared
            // has the same file name as the local one.
            StoreHelper.SaveTo(FSProInstall.StyleSet("Office", false, "Courier New"), Path.Combine(imported, StoreRegistry.GetName<FontSet>("Office")));
            try
            {
                using (var word = WordprocessingDocument.Open(path, true))
                {
                    // The third argument names the set with its folder suffix, which picks the
                    // shared Courier New copy over the local Verdana one.
                    Convertor().ApplyFullStylesToDocument(word, "Office", "Office (shared)");
                    Assert.Equal("Courier New", word.MainDocumentPart.StyleDefinitionsPart.Styles.Elements<Style>()
                        .Single(x => x.StyleId == "BlockText").StyleRunProperties.RunFonts.Ascii.Value);
                }
                // A document on the default set keeps no name; opening it looks for the built-in set
                Assert.Equal(TorlaRio.FSPro.SettingsManager.Builtin, FontSetManager.GetByName(FontSetManager.GetFontSets(), null, SearchType.Strict).Location);
            }
            finally
            {
                Directory.Delete(imported, true);
            }
        }

        [Fact]
        public void ReadsABodyIntoTheModelAndCollectsItsErrors()
        {
            // The map title holds tracked changes, "view" inserted and "gone" deleted; it reads as "Overview"
            var title = P("Heading4", "Over");
            title.Append(new InsertedRun(new Run(new Text("view"))), new DeletedRun(new Run(new DeletedText("gone"))));
            var path = Create(Path.Combine(_folder, "scan.docx"), "fspro.dotm",
                title, P("BlockLine", ""),
                Block("Intro", P("BlockText", "Some text"), P("Odd", "Odd one")),
                P("BlockLine", ""), P("BlockText", "Outside a block"),
                P("Heading4", "Second map"), Block("Lonely", P("BlockText", "x")));
            var doc = new FSProDocument();
            using (var word = WordprocessingDocument.Open(path, false))
            {
                // AutoNewIfNull is static, so setting it here holds for every later use in the
                // process.
                DocParentElement.AutoNewIfNull = true;
                new OpenXmlDocReader().Scan(word.MainDocumentPart, doc);
            }
            // Validation runs on the model the scan built, and AddAnyErrors then gathers what it
            // recorded on the elements.
            ValidationEngine.ScanDocument(doc);

            Assert.Equal(new[] { "Overview", "Second map" }, doc.RootMaps.Select(m => m.Content));
            var block = doc.RootMaps[0].Blocks.Single();
            Assert.Equal("Intro", block.Content);
            var errors = new List<ValidationError>();
            DocParentElement.AddAnyErrors(errors, doc);
            // Errors come in scan order. The Odd paragraph in the block gives three, the Block
            // Text outside a block gives two, and the second map's missing Block Line gives one;
            // unknown styles are named by their Word name, Odd Style.
            Assert.Equal(new[]
            {
                "UnknownItem Odd Style: Style 'Odd Style' is not valid in in Block.",
                "UnknownItem Odd Style: Style 'UnknownItem Odd Style' is not known.",
                "UnknownItem Odd Style: Style 'UnknownItem Odd Style' is misplaced at UnknownItem Odd Style 'Odd one'.",
                "Item Block Text: Style 'Block Text' is not valid in outside Block.",
                "Item Block Text: Style 'Item Block Text' is misplaced at Item Block Text 'Outside a block'.",
                "Map: A Map Title must always be followed by a Block Line",
            }, errors.Select(e => e.BelongsTo.Name + ": " + e.Message));
            Assert.True(doc.HasAnyErrors());

            // Block Text is valid in a block table only in column 2, not column 1; it is also
            // invalid directly in a map, where TOC 2 is allowed.
            Assert.True(ValidationEngine.ValidateStyle(new Context { InBlock = true, TableLevel = 1, TableRow = 1, TableColumn = 2, StyleName = "Block Text" }));
            Assert.False(ValidationEngine.ValidateStyle(new Context { InBlock = true, TableLevel = 1, TableRow = 1, TableColumn = 1, StyleName = "Block Text" }));
            Assert.False(ValidationEngine.ValidateStyle(new Context { InMap = true, StyleName = "Block Text" }));
            Assert.True(ValidationEngine.ValidateStyle(new Context { InMap = true, StyleName = "TOC 2" }));

            // The root elements that title numbering reads follow a map replaced and a map removed
            DocParentElement.Replace(doc, doc.RootMaps[0], new FSProDocument.Map { Content = "New" });
            doc.RemoveElement(doc.RootMaps[1]);
            Assert.Equal(new[] { "New" }, doc.RootItems.Select(m => m.Content));
        }
    }
}
