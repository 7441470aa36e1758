using System;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using Microsoft.Office.Interop.Word;
using TorlaRio.FSPro.Domain;
using TorlaRio.FSPro.Store;
using TorlaRio.FSPro.Word.Domain;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace TorlaRio.Word.Tests
{
    /// <summary>
    /// Documents of FS Pro maps and blocks, opened in the started add-in and attached as
    /// AttachToDoc2020 leaves a new document past its licence check, which stays refused.
    /// </summary>
    internal static class WordTableSetup
    {
        /// <summary>
        /// Opens a document with the given body, attached: the shipped document settings, the
        /// default style set applied to the styles of Data\Styles.docx, the outline read. The user
        /// hides the outline pane first, a WinForms control, which needs a display.
        /// </summary>
        public static Document Open(AddInFixture addIn, params OpenXmlElement[] body)
        {
            if (addIn.Ribbon.GetShowOutlineUponStart(null) == "Hide Outline upon Open")
                addIn.Ribbon.BtnToggleHideOutline_Click(null);
            var path = Path.Combine(addIn.Root, Guid.NewGuid().ToString("N") + ".docx");
            using (var docx = WordprocessingDocument.Create(path, WordprocessingDocumentType.Document))
            {
                var main = docx.AddMainDocumentPart();
                main.Document = new W.Document(new W.Body(body));
                main.AddNewPart<StyleDefinitionsPart>().Styles = new W.Styles(new[] { "heading 4", "heading 5", "Block Line", "Block Text" }
                    .Select(n => new W.Style(new W.StyleName { Val = n }) { Type = W.StyleValues.Paragraph, StyleId = n.Replace(" ", "") }));
            }
            var doc = addIn.Word.Documents.Open(path);
            var state = DocManager.Active;
            typeof(DocState).GetProperty(nameof(DocState.IsAttached)).SetValue(state, true);
            state.Styles = new FSProStyles();
            var settings = FSProDocumentSettings.FromXml(File.ReadAllText(Path.Combine(addIn.Install, "Data", "FSProDocumentSettings.dat")));
            var styleSet = FontSetManager.GetDefault(FontSetManager.GetFontSets());
            settings.FontSetName = styleSet.Name ?? "Default";
            DocState.CopyStyles(settings.FontSetName, styleSet.NameAndSuffix);
            state.Styles.SetFontset(styleSet);
            state.SaveSettings(settings);
            state.FinalizeAttachment();
            return doc;
        }

        /// <summary>A map: its title, a block line, and per label a block with an empty text cell and its block line.</summary>
        public static OpenXmlElement[] Map(string title, params string[] labels) =>
            new OpenXmlElement[] { P("heading4", title), P("BlockLine", "") }
                .Concat(labels.SelectMany(l => new OpenXmlElement[]
                {
                    new W.Table(new W.TableRow(new W.TableCell(P("heading5", l)), new W.TableCell(P("BlockText", "")))), P("BlockLine", "")
                })).ToArray();

        private static W.Paragraph P(string styleId, string text) =>
            new W.Paragraph(new W.ParagraphProperties(new W.ParagraphStyleId { Val = styleId }), new W.Run(new W.Text(text)));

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
    }
}
