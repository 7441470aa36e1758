using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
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
        readonly string _folder = Path.Combine(Path.GetTempPath(), "trdoc-" + Guid.NewGuid().ToString("N"));

        public DocumentTests(CoreInstall install)
        {
            FSProInstall.Ensure(install);
            Directory.CreateDirectory(_folder);
        }

        public void Dispose() => Directory.Delete(_folder, true);

        [Fact]
        public void ReadsABodyIntoTheModelAndCollectsItsErrors()
        {
            var path = Create(Path.Combine(_folder, "scan.docx"), "fspro.dotm",
                P("Heading4", "Overview"), P("BlockLine", ""),
                Block("Intro", P("BlockText", "Some text"), P("Odd", "Odd one")),
                P("BlockLine", ""), P("BlockText", "Outside a block"),
                P("Heading4", "Second map"), Block("Lonely", P("BlockText", "x")));
            var doc = new FSProDocument();
            using (var word = WordprocessingDocument.Open(path, false))
            {
                DocParentElement.AutoNewIfNull = true;
                new OpenXmlDocReader().Scan(word.MainDocumentPart, doc);
            }
            ValidationEngine.ScanDocument(doc);

            Assert.Equal(new[] { "Overview", "Second map" }, doc.RootMaps.Select(m => m.Content));
            var block = doc.RootMaps[0].Blocks.Single();
            Assert.Equal("Intro", block.Content);
            var errors = new List<ValidationError>();
            DocParentElement.AddAnyErrors(errors, doc);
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

            Assert.True(ValidationEngine.ValidateStyle(new Context { InBlock = true, TableLevel = 1, TableRow = 1, TableColumn = 2, StyleName = "Block Text" }));
            Assert.False(ValidationEngine.ValidateStyle(new Context { InBlock = true, TableLevel = 1, TableRow = 1, TableColumn = 1, StyleName = "Block Text" }));
            Assert.False(ValidationEngine.ValidateStyle(new Context { InMap = true, StyleName = "Block Text" }));
            Assert.True(ValidationEngine.ValidateStyle(new Context { InMap = true, StyleName = "TOC 2" }));
        }
    }
}
