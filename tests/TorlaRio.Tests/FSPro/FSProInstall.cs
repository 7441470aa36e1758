using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.ExtendedProperties;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using TorlaRio.Core.Store;
using TorlaRio.FSPro.Enums;
using TorlaRio.FSPro.Store;
using TorlaRio.Tests.Core;

namespace TorlaRio.Tests.FSPro
{
    /// <summary>
    /// Adds to the shared Core install, once per process, what 004 reads from an install: the store
    /// registrations, the table captions in the Dutch translations, the built-in style set "Default", the application settings, the user's
    /// document settings, the CSS folder with positional.css and the wizard documents folder.
    /// </summary>
    internal static class FSProInstall
    {
        private static bool _done;

        public static string LocalData(this CoreInstall install) => Path.Combine(install.Local, "Data");

        public static void Ensure(CoreInstall install)
        {
            if (_done) return;
            _done = true;
            StoreInfo.RegisterFSProInfo();
            // The table captions that the convertor recognises table headers by
            var nl = Path.Combine(install.Data, "Languages", "Translations.nl.dat");
            var captions = new[] { "Topic", "SeePage", "Step", "Action", "Stage", "Description", "Part", "Function", "If", "Then", "When" };
            File.WriteAllText(nl, File.ReadAllText(nl).Replace("</Translations>",
                string.Concat(captions.Select(c => "<Item key=\"TableCaptions." + c + "\">" + c + "</Item>")) + "</Translations>"));
            Directory.CreateDirectory(Path.Combine(install.Data, "CSS"));
            File.WriteAllText(Path.Combine(install.Data, "CSS", "positional.css"), ".block { float: left; }\n");
            Directory.CreateDirectory(Path.Combine(install.Data, "Wizard Docs", "US"));
            StoreHelper.SaveToDefault(new FSPro5Settings { BlockLabelWidth = new MeasureSize(86.4f) });
            StoreHelper.SaveToDefault(StyleSet("Default", true, "Arial"));
            Directory.CreateDirectory(install.LocalData());
            File.WriteAllText(Path.Combine(install.LocalData(), "FSProDocumentSettings.dat"),
                new FSProDocumentSettings { ApplyTitleNumberingTo = new List<Headings>(), BlockLabelWidth = new MeasureSize(86.4f) }.ToXml());
        }

        public static FontSet StyleSet(string name, bool builtin, string font)
        {
            var set = new FontSet { Name = name, IsBuiltin = builtin };
            foreach (var style in new[] { "Map Title", "Block Label", "Block Line", "Block Text" })
                set.Styles.Add(new FontSet.Style
                {
                    Name = style,
                    Font = new FontSet.FontData { Name = font, Size = 11, Bold = style != "Block Text" },
                    Paragraph = new FontSet.ParaInfo
                    {
                        Spacing = new FontSet.Spacing { Before = new MeasureSize(6), After = new MeasureSize(3), LineSpacing = 1 },
                        Indent = new FontSet.Indent { Left = new MeasureSize(0), Right = new MeasureSize(0), HangingBy = new MeasureSize(0) },
                    },
                });
            return set;
        }
    }

    /// <summary>
    /// Builds small .docx files: the FS Pro styles as Word names them, and paragraphs and block
    /// tables in the body.
    /// </summary>
    internal static class Docx
    {
        public static Paragraph P(string styleId, string text) =>
            new Paragraph(new ParagraphProperties(new ParagraphStyleId { Val = styleId }), new Run(new Text(text)));

        /// <summary>A table of one row whose cells hold the given paragraphs.</summary>
        public static Table Row(params OpenXmlElement[][] cells) =>
            new Table(new TableRow(cells.Select(c => new TableCell(c)).ToArray()));

        /// <summary>A block: its label in the first cell and its text in the second.</summary>
        public static Table Block(string label, params OpenXmlElement[] content) =>
            Row(new OpenXmlElement[] { P("Heading5", label) }, content);

        public static string Create(string path, string template, params OpenXmlElement[] body)
        {
            using (var doc = WordprocessingDocument.Create(path, WordprocessingDocumentType.Document))
            {
                var main = doc.AddMainDocumentPart();
                main.Document = new Document(new Body(body));
                var styles = main.AddNewPart<StyleDefinitionsPart>();
                styles.Styles = new Styles(
                    Style("Normal", "Normal", null), Style("Heading4", "heading 4", "Map Title"),
                    Style("Heading5", "heading 5", "Block Label"), Style("BlockLine", "Block Line", null),
                    Style("BlockText", "Block Text", null), Style("Odd", "Odd Style", null));
                doc.AddExtendedFilePropertiesPart().Properties = new Properties(new DocumentFormat.OpenXml.ExtendedProperties.Template(template));
            }
            return path;
        }

        private static Style Style(string id, string name, string alias)
        {
            var style = new Style(new StyleName { Val = name }) { Type = StyleValues.Paragraph, StyleId = id };
            if (alias != null)
                style.Aliases = new Aliases { Val = alias };
            return style;
        }
    }
}
