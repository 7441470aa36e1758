/*
 * Upgrades a Word document built on older templates to the current style scheme, editing it
 * through Word interop. UpdateToCurrentVersion is the entry point: it turns off screen updating,
 * runs either the Open XML pass (NewConvertDocument) or the older mixed pass (ConvertDocument),
 * reattaches the Normal template, and writes any collected errors to a per-document log. The older
 * pass first takes an Open XML snapshot of the content and uses it to locate paragraphs and tables
 * quickly, mapping each hit back to its interop paragraph before changing anything. After that it
 * runs interop-only passes for continued table labels and for content lying between blocks and
 * block lines. A ConversionInfo instance carries the target styles, the final paragraph range and
 * the error list from step to step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Office.Interop.Word;
using TorlaRio.Core.Helpers;
using TorlaRio.Core.I18n;
using TorlaRio.Core.Store;
using TorlaRio.FSPro.Converters;
using TorlaRio.FSPro.Domain;
using TorlaRio.FSPro.Enums;
using TorlaRio.FSPro.Store;
using TorlaRio.FSPro.Validations;
using TorlaRio.FSPro.Word.Helpers;
using FSProDocument = TorlaRio.FSPro.Store.FSProDocument;
using TableType = TorlaRio.FSPro.Enums.TableType;

namespace TorlaRio.FSPro.Word.Domain
{
    public static partial class DocConverter
    {
        private const string TSPStart = "TSP";

        /// <summary>
        /// Old-to-new style pairs used by ConvertStyles; the field is static and is replaced by
        /// CreateStyleConversionMaps at the start of every ConvertStyles call.
        /// </summary>
        private static List<StyleConversionMap> StyleConversionMaps;
        private static readonly StyleName EmbeddedText = new StyleName("Embedded Text");
        /// <summary>
        /// Old style, matched by this exact name, that ConvertContinuedLineXml turns into continued
        /// lines and then deletes.
        /// </summary>
        private static readonly StyleName ContinuedLine = new StyleName("Continued On Next Pa");

        /// <summary>
        /// Lowercase fragments; Is42Doc treats a template name containing either one, after
        /// lowercasing, as an old document.
        /// </summary>
        private static readonly string[] OldTemplates = { "fspro", "infomap" };

        /// <summary>
        /// GetLogName appends the document name to this value by plain concatenation, without
        /// Path.Combine, so any separator has to be part of the value itself.
        /// </summary>
        private static readonly string ErrorLogs = StoreRegistry.FolderOf(StoreLocation.Local, "Log");

        /// <summary>
        /// Empty FSPro.dot and FSPro.dotm templates must exist in the normal template folder
        /// </summary>
        [Obsolete("Shouldnt be needed anymore since using BuiltInDocumentProperties[wdPropertyTemplate] not doc.AttachedTemplate")]
        public static void Ensure42DummyTemplatesExist ()
        {
            // The dummy templates are placed in the same folder as the Normal template.
            var normalTemplateFolderName = Path.GetDirectoryName(Globals.Application.NormalTemplate.FullName);
            var expectedFSProDotFilePath = Path.Combine (normalTemplateFolderName, "FSPro.dot");
            IOHelper.EnsureEmptyFileExists(expectedFSProDotFilePath);
            // Appending "m" to the .dot path gives the matching FSPro.dotm path.
            IOHelper.EnsureEmptyFileExists(expectedFSProDotFilePath + "m");
        }

        /// <summary>
        /// Reads the Template built-in property, which holds a template name rather than the
        /// attached template object, and returns true on the first OldTemplates fragment it
        /// contains. For example "InfoMap.dot" lowercases to "infomap.dot" and matches the second
        /// entry. Each comparison is logged whether it matches or not.
        /// </summary>
        public static bool Is42Doc (Microsoft.Office.Interop.Word.Document doc)
        {
            LogHelper.Info("Getting template");
            var templateName = (string)((Microsoft.Office.Core.DocumentProperties)doc.BuiltInDocumentProperties)[WdBuiltInProperty.wdPropertyTemplate].Value;
            LogHelper.Info("template name: " + templateName);

            foreach (var templateName_42 in OldTemplates)
            {
                if (templateName.ToLower().Contains(templateName_42))
                {
                    LogHelper.Info(templateName.ToLower() + " CONTAINS " + templateName_42);
                    return true;
                }
                LogHelper.Info(templateName.ToLower() + " DOES NOT CONTAIN " + templateName_42);
            }
            return false;
        }

        /// <summary>
        /// Opens the log that UpdateToCurrentVersion writes for the same document name, using the
        /// same GetLogName path.
        /// </summary>
        public static void OpenErrorLog (string docName)
        {
            IOHelper.LaunchFile(GetLogName(docName));
        }

        /// <summary>
        /// Returns true only when no conversion error was recorded. Screen updating stays off for
        /// the whole run and is switched back on, followed by a refresh, in the finally block even
        /// if an exception escapes.
        /// </summary>
        public static bool UpdateToCurrentVersion (Microsoft.Office.Interop.Word.Document doc)
        {
            Globals.Application.ScreenUpdating = false;
            try
            {
                // The document name is stored so the log path can still be built after the
                // conversion has run.
                var conv = new ConversionInfo { Styles = FSProStyles.Current };
                conv.DocumentName = doc.Name;
                using (LogHelper.UseErrorInfo()) {
                    try {
                        // The cast gives the conditional expression a common delegate type;
                        // without it the two method groups have no type to unify.
                        var convertAction = Globals.UseNewConversion ? (Action<Document, ConversionInfo>) NewConvertDocument : ConvertDocument;
                        // Steps run in array order, and the loop stops at the first step that
                        // records an error. The array holds a single step.
                        var methods = new[] { convertAction }; // Convert msword -> msword via openxml
                        foreach (var method in methods) {
                            LogHelper.Timing("Start " + method.Method.Name);
                            method(doc, conv);
                            if (conv.HasErrors) break;
                        }
                    } catch (Exception ex) {
                        // An exception is logged and recorded as a conversion error, so the caller
                        // gets false instead of an exception.
                        LogHelper.Error("Convert Doc: " + doc.Name, ex, true);
                        conv.AddError("Exception: {0}", LogHelper.LastError);
                    }

                    // Runs outside the inner try, so the template is reattached even when
                    // conversion failed.
                    RemoveTemplate(doc, conv);
                }
                if (conv.HasErrors) {
                    // The log is written only when there are errors; a successful run leaves no
                    // log behind.
                    var logName = GetLogName(conv.DocumentName);
                    IOHelper.Write(logName, conv.GetErrors());
                }

                return !conv.HasErrors;
            }
            finally
            {
                Globals.Application.ScreenUpdating = true;
                Globals.Application.ScreenRefresh();
            }
        }

        private static StyleName[] GetHeadingStyles()
        {
            // The six heading-level style names, in order from part title down to sub label.
            return new[] { StyleNames.PartTitle, StyleNames.ChapterTitle, StyleNames.SectionTitle, StyleNames.MapTitle, StyleNames.BlockLabel, StyleNames.SubLabel };
        }

        /// <summary>
        /// Older conversion pass. The snapshot is taken once, before any edit, and is only read.
        /// All edits go through interop, and every snapshot step builds its own mapper from
        /// snapshot paragraphs to interop paragraphs. The snapshot steps run in this order: style
        /// renames, table restyling, continued lines, and alignment restore. Interop-only steps
        /// follow once the snapshot has been disposed.
        /// </summary>
        private static void ConvertDocument (Microsoft.Office.Interop.Word.Document doc, ConversionInfo conv)
        {
            var start = DateTime.Now;
            // The final paragraph's range is saved for ConvertTableLabelContinued, which checks it
            // first and then starts its searches from it.
            conv.Last = doc.Content.GetLastParagraph().Range;
            using (var wordDoc = OpenXmlHelper.CreateWordprocessingDocument(doc.Content, false, false)) {

      var s = wordDoc.ToString();
                // All four snapshot steps read the same snapshot taken above; it is not refreshed
                // between them.
                ConvertStyles(doc, conv, wordDoc);
                ConvertOldTables(doc, conv, wordDoc);
                ConvertContinuedLineXml(doc, conv, wordDoc);
                RetainParagraphProperties(doc, conv, wordDoc);
            }
            // Runs after the using block has disposed the snapshot document.
            OpenXmlHelper.CleanTemporaryXmlFolder();
            // Open xml does not convert table label continued or blocks so continue using old method for this.
            ConvertTableLabelContinued(doc, conv);
            // Any blocks that are outside block lines will not be converted to have the block label on them so need to convert those now
            ConvertOutsideBlock(doc);
            // Whole seconds from the tick difference. For example 25,000,000 ticks divided by
            // 10,000,000 ticks per second logs 2, because integer division drops the fraction.
            LogHelper.Info(String.Format("Duration Old Conversion: {0}s", (DateTime.Now.Ticks - start.Ticks) / TimeSpan.TicksPerSecond));
        }


        [Obsolete("Not needed now that validation errors are not linked with the conversion process")]
        private static void AddAnyErrors (Microsoft.Office.Interop.Word.Document doc, ConversionInfo conv)
        {
            // Reads the live document into a model so the validation engine can scan it.
            var document = new FSProDocument();
            var reader = new DocReader();
            reader.FillFSProDocument(doc, document);

            ValidationEngine.ScanDocument(document);
            if (document.HasAnyErrors()) {
                var validationErrors = new List<ValidationError>();
                DocParentElement.AddAnyErrors(validationErrors, document);
                foreach (var err in validationErrors) {
                    // Each validation error is reported by the start character offset of the range
                    // it belongs to.
                    var range = err.BelongsTo.GetAssociatedRange();
                    conv.AddError("Char: {0} - {1}", range.Start, err.Message);
                }
            }
        }


        /// <summary>
        /// Attaches the Normal template unless it is already attached, comparing by full path. If
        /// attaching directly fails, it attaches a copy of Normal from the user templates folder.
        /// </summary>
        private static void RemoveTemplate (Microsoft.Office.Interop.Word.Document doc, ConversionInfo conv)
        {
            var template = (Template)doc.get_AttachedTemplate();
            if (template == null || template.FullName != doc.Application.NormalTemplate.FullName) {
                object newTemplate;
                try {
                    // First tries to attach the Normal template object in place.
                    newTemplate = doc.Application.NormalTemplate;
                    doc.set_AttachedTemplate(ref newTemplate);
                } catch {
                    // The normal template cannot be attached from its location, so copy it to the user folder and attach it from there
                    var oldUserTemplatesPath = doc.Application.Options[WdDefaultFilePath.wdUserTemplatesPath];
                    // Only the file name is kept, because the attach below resolves a bare name
                    // against the user templates path.
                    var normalTemplatesName = Path.GetFileName(doc.Application.NormalTemplate.FullName);
                    var userTemplatesPath = StoreRegistry.FolderOf(StoreLocation.NormalTemplate);
                    var userTemplatesPathWithName = Path.Combine(userTemplatesPath, normalTemplatesName);
                    // An existing copy is reused as it is and is not refreshed from the current
                    // Normal template.
                    if (!File.Exists(userTemplatesPathWithName))
                        File.Copy(doc.Application.NormalTemplate.FullName, userTemplatesPathWithName);
                    try {
                        // Temporarily points the user templates path at the copy's folder; the
                        // finally block restores the previous setting even if attaching throws.
                        doc.Application.Options[WdDefaultFilePath.wdUserTemplatesPath] = userTemplatesPath;
                        newTemplate = normalTemplatesName;
                        doc.set_AttachedTemplate(ref newTemplate);
                    } finally {
                        doc.Application.Options[WdDefaultFilePath.wdUserTemplatesPath] = oldUserTemplatesPath;
                    }
                }
            }
        }



        /// <summary>
        /// For each snapshot paragraph that has a style id, the id is mapped to a style name and
        /// compared with the old names in StyleConversionMaps. This snapshot comparison only
        /// filters candidates: the interop paragraph's own style is checked again before it is
        /// changed, and the first matching map wins. Old styles are collected once each and deleted
        /// only after every paragraph has been visited. Deleting them earlier would reset
        /// paragraphs still waiting to be matched to Normal.
        /// </summary>
        private static void ConvertStyles (Microsoft.Office.Interop.Word.Document doc, ConversionInfo conv, DocumentFormat.OpenXml.Packaging.WordprocessingDocument wordDoc)
        {
            CreateStyleConversionMaps(conv);

            var stylesToDelete = new List<StyleName>();

            var styleNameMap = PureOpenXmlHelper.CreateStyleMap(wordDoc.MainDocumentPart.StyleDefinitionsPart);
            var mapper = OpenXmlHelper.CreateParagraphMapper(doc.Content, wordDoc.MainDocumentPart.Document.Body);

            var paragraphElements = wordDoc.MainDocumentPart.Document.Body.Descendants<DocumentFormat.OpenXml.Wordprocessing.Paragraph>();
            foreach (var paragraph in paragraphElements) {
                if (paragraph.ParagraphProperties != null && paragraph.ParagraphProperties.ParagraphStyleId != null && paragraph.ParagraphProperties.ParagraphStyleId.Val.HasValue) {
                    // This lookup uses the dictionary indexer without ContainsKey, so a style id
                    // missing from the map throws.
                    var styleNameKey = styleNameMap[paragraph.ParagraphProperties.ParagraphStyleId.Val.Value];
                    foreach (var map in StyleConversionMaps) {
                        // The snapshot gives style names, so they are compared with the old
                        // style's invariant name.
                        if (styleNameKey == map.OldStyle.InvariantName) {
                            Microsoft.Office.Interop.Word.Paragraph paragraphInteropObject = mapper.GetInteropParagraph(paragraph);
                            if (paragraphInteropObject.GetStyleName() == map.OldStyle) {
                                paragraphInteropObject.SetStyle(map.NewStyle);
                                if (!stylesToDelete.Contains(map.OldStyle)) {
                                    stylesToDelete.Add(map.OldStyle);
                                }

                                break;
                            }
                        }
                    }
                }
            }


            foreach (var style in stylesToDelete) {
                DeleteStyle(doc, style);
            }
        }

        /// <summary>
        /// Deletes the document's style of that name, if there is one (null names none); its
        /// paragraphs go back to Normal.
        /// </summary>
        private static void DeleteStyle (Document doc, StyleName styleName)
        {
            if (styleName is null) return;
            // Linear scan of the document's styles; only the first match is deleted.
            foreach (Style style in doc.Styles) {
                if (style.NameLocal == styleName) {
                    style.Delete();
                    return;
                }
            }
        }

        private static void CreateStyleConversionMaps (ConversionInfo conv)
        {
            // A new list is created on each call, so entries never pile up across conversions, and
            // targets are taken from conv.Styles so they follow the current style set. The two
            // bullet entries both point to the BulletText1 style, which merges two old names into
            // one new style.
            StyleConversionMaps = new List<StyleConversionMap> ();

                // Embedded Text to Table Text
            StyleConversionMaps.Add(new StyleConversionMap {
                OldStyle = EmbeddedText,
                NewStyle = conv.Styles.TableText
            });

                // Block Text to Normal
            StyleConversionMaps.Add(new StyleConversionMap {
                OldStyle = new StyleName("Block_Text"),
                NewStyle = conv.Styles.BlockText
            });

                // Bullet Text 1 to Bullet 1
            StyleConversionMaps.Add(new StyleConversionMap {
                OldStyle = new StyleName("Bullet text 1"),
                NewStyle = conv.Styles.BulletStyles[StyleNames.BulletText1]
            });

                // Bulleted Table Text to Bullet 1
            StyleConversionMaps.Add(new StyleConversionMap {
                OldStyle = new StyleName("Bulleted table text"),
                NewStyle = conv.Styles.BulletStyles[StyleNames.BulletText1]
            });
        }

        /// <summary>
        /// For each table type from TableConversionHelper, collects the snapshot tables whose
        /// first-row labels match that type. Through interop it then gives the first row the header
        /// text style, reapplies the body text style, handles nested tables, and tags each table
        /// with its type. A table that matches more than one type is processed once per matching
        /// type.
        /// </summary>
        private static void ConvertOldTables (Microsoft.Office.Interop.Word.Document doc, ConversionInfo conv, DocumentFormat.OpenXml.Packaging.WordprocessingDocument wordDoc)
        {
            var body = wordDoc.MainDocumentPart.Document.Body;
            var tableElements = body.Descendants<DocumentFormat.OpenXml.Wordprocessing.Table>();
            var mapper = OpenXmlHelper.CreateParagraphMapper(doc.Content, body);

            var tableConversionData = TableConversionHelper.CreateTableConversionInfos();
            var tableConvInfos = new List<WordTableConversionInfo>();
            foreach (var convInfo in tableConversionData) {
                var tableConversionInfo = new WordTableConversionInfo {
                    Cell1TranslationKey = convInfo.Cell1TranslationKey,
                    Cell2TranslationKey = convInfo.Cell2TranslationKey,
                    TableType = convInfo.TableType
                };
                // Every type is tested against all tables in the snapshot body, nested ones
                // included.
                tableConversionInfo.FirstParagraphs = GetFirstParagraphInTables(tableElements, tableConversionInfo);
                tableConvInfos.Add(tableConversionInfo);
            }

            foreach (var info in tableConvInfos) {
                foreach (var firstParaInTable in info.FirstParagraphs) {
                    Microsoft.Office.Interop.Word.Paragraph paragraphInteropObject = mapper.GetInteropParagraph(firstParaInTable);
                    // Skipped when the mapped interop paragraph is not inside a table in the live
                    // document.
                    if (paragraphInteropObject.Range.Tables.Count == 0) continue;
                    var interopTable = paragraphInteropObject.Range.Tables.First();
                    if (interopTable.Rows.Count > 0) {
                        // Cell.Next continues into the next row, so the RowIndex test is what
                        // stops the walk at the end of the first row.
                        for (var firstCell = interopTable.Cell(1, 1);
                            firstCell != null && firstCell.RowIndex == 1;
                            firstCell = firstCell.Next) {
                                firstCell.Range.SetStyle(conv.Styles.TableHeaderText);
                        }


                        // Second Row or Bottom Rows have Table Text style
                        if (interopTable.Rows.Count > 1) {
                            // Starting at cell (2,1), Next runs through to the last cell, covering
                            // every row after the header.
                            for (var firstCell = interopTable.Cell(2, 1); firstCell != null; firstCell = firstCell.Next) {
                                foreach (Microsoft.Office.Interop.Word.Paragraph paragraph in firstCell.Range.Paragraphs) {
                                    // Only paragraphs whose style name already equals the
                                    // invariant Table Text name get the current TableText style
                                    // object; all other paragraphs keep their style.
                                    if (paragraph.Range.GetStyleName() == StyleNames.TableText.InvariantName) {
                                        paragraph.Range.set_Style(conv.Styles.TableText);
                                    }
                                }
                            }

                            if (interopTable.HasNestedTables()) {
                                ConvertNestedTables(interopTable.Tables, conv);
                            }
                        }

                        // Tags the table through DocTagger with the type matched for this
                        // conversion info.
                        DocTagger.CheckAndSetType(interopTable, InfoType.Tce, info.TableType);
                    }
                }
            }
        }

        /// <summary>
        /// Applies the same header and body restyling to nested tables whose DocTagger type is
        /// Undefined, leaving tagged nested tables untouched. Recursion into deeper tables only
        /// happens for tables with more than one row, and the type passed to CheckAndSetType is the
        /// one read at the start.
        /// </summary>
        private static void ConvertNestedTables(Tables nestedTables, ConversionInfo conv) {
            if (nestedTables.Count > 0) {
                foreach (Table nestedTable in nestedTables) {
                    var nestedTableType = DocTagger.GetTableType(nestedTable);
                    if (nestedTableType == TableType.Undefined) {
                        if (nestedTable.Rows.Count > 0) {
                            for (var firstCell = nestedTable.Cell(1, 1);
                                 firstCell != null && firstCell.RowIndex == 1;
                                 firstCell = firstCell.Next) {
                                firstCell.Range.SetStyle(conv.Styles.TableHeaderText);
                            }


                            // Second Row or Bottom Rows have Table Text style
                            if (nestedTable.Rows.Count > 1) {
                                for (var firstCell = nestedTable.Cell(2, 1); firstCell != null; firstCell = firstCell.Next) {
                                    foreach (Microsoft.Office.Interop.Word.Paragraph paragraph in firstCell.Range.Paragraphs) {
                                        if (paragraph.Range.GetStyleName() == StyleNames.TableText.InvariantName) {
                                            paragraph.Range.set_Style(conv.Styles.TableText);
                                        }
                                    }
                                }

                                if (nestedTable.HasNestedTables()) {
                                    ConvertNestedTables(nestedTable.Tables, conv);
                                }
                            }

                            DocTagger.CheckAndSetType(nestedTable, InfoType.Tce, nestedTableType);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Checks the first row of each table. The first cell must hold a text run that equals one
        /// of the translations of Cell1TranslationKey. If it does, the second cell must hold a run
        /// equal to one of the Cell2 translations, and only then is the table's first paragraph
        /// added. Matching is done per whole run, so a label split across several runs does not
        /// match. For cells A, B, C: if A fails, the loop stops when it reaches B; if A matches, B
        /// is tested and the loop stops either way, so C is never read.
        /// </summary>
        private static List<DocumentFormat.OpenXml.Wordprocessing.Paragraph> GetFirstParagraphInTables(IEnumerable<DocumentFormat.OpenXml.Wordprocessing.Table> tables, WordTableConversionInfo tableConversionInfo)
        {
            var firstParagraphs = new List<DocumentFormat.OpenXml.Wordprocessing.Paragraph>();
            var translations = TranslationHelper.GetAllTranslations(tableConversionInfo.Cell1TranslationKey, tableConversionInfo.Cell2TranslationKey);
            foreach (var tableElement in tables) {
                var cell2Found = false;
                var cell1Selected = true;
                var cellValues = tableElement.Elements<DocumentFormat.OpenXml.Wordprocessing.TableRow>().First().Elements<DocumentFormat.OpenXml.Wordprocessing.TableCell>();
                foreach (var cell in cellValues) {
                    var cellText = cell.Descendants<DocumentFormat.OpenXml.Wordprocessing.Text>();
                    // Reached on the second cell when the first cell did not match, which ends the
                    // scan of this table.
                    if (!cell1Selected && !cell2Found) break;
                    if (cell2Found) {
                        if (cellText.Any(t => translations[1].Contains(t.Text))) firstParagraphs.Add(tableElement.Descendants<DocumentFormat.OpenXml.Wordprocessing.Paragraph>().First());
                        break;
                    }
                    // Only the first cell can set cell2Found, because cell1Selected is cleared
                    // straight after.
                    cell2Found = cell1Selected && cellText.Any(t => translations[0].Contains(t.Text));
                    cell1Selected = false;
                }

            }
            return firstParagraphs;
        }


        /// <summary>
        /// Only direct children of the body are candidates, because GetParagraphElementsWithStyles
        /// uses Elements. Paragraphs inside tables are therefore not converted here. Each
        /// candidate's interop style is checked again before DocContinuer rewrites it, and the old
        /// style is deleted only when at least one paragraph was converted.
        /// </summary>
        private static void ConvertContinuedLineXml (Microsoft.Office.Interop.Word.Document doc, ConversionInfo conv, DocumentFormat.OpenXml.Packaging.WordprocessingDocument wordDoc)
        {
            var contFound = false;
            var styleNameMap = PureOpenXmlHelper.CreateStyleMap(wordDoc.MainDocumentPart.StyleDefinitionsPart);
            var mapper = OpenXmlHelper.CreateParagraphMapper(doc.Content, wordDoc.MainDocumentPart.Document.Body);
            var paragraphElements = GetParagraphElementsWithStyles(wordDoc.MainDocumentPart.Document.Body, styleNameMap, ContinuedLine);

            foreach (var paragraphElement in paragraphElements) {
                Microsoft.Office.Interop.Word.Paragraph paragraph = mapper.GetInteropParagraph(paragraphElement);
                if (paragraph.GetStyleName() == ContinuedLine) {
                    DocContinuer.MakeContinuedLine(paragraph.Range, conv.Styles);
                    contFound = true;
                }
            }

            if (contFound) {
                DeleteStyle(doc, ContinuedLine);
            }
        }

        /// <summary>
        /// Interop-only pass for old continued table label styles. The final paragraph is checked
        /// on its own before the search loop. Each paragraph found has every translated
        /// "(Continued)" removed from its text. If it sits in a table, it becomes a continued block
        /// label in a one-row table that gains an extra block text cell. Matched style names are
        /// deleted at the end.
        /// </summary>
        private static void ConvertTableLabelContinued (Microsoft.Office.Interop.Word.Document doc, ConversionInfo conv)
        {
            var stylesToDelete = new List<StyleName>();

            foreach (var styleName in StyleNames.AllTableLabelContinued) {
                if (conv.Last.IsOfStyle(styleName)) {
                    // The final paragraph is handled here separately, before the search loop
                    // starts from it.
                    conv.Last.SetStyle(conv.Styles.ContinuedBlockLabel);
                    if (!stylesToDelete.Contains(styleName)) {
                        stylesToDelete.Add(styleName);
                    }
                }
            }

            // Each pass calls FindNearest from the previous hit, and the loop ends when
            // FindNearest returns null.
            for (var found = conv.Last; (found = found.FindNearest(true, false, true, null, StyleNames.AllTableLabelContinued)) != null;) {
                // Remains null if the found range's style name equals none of the names in the
                // list.
                StyleName baseStyle = null;
                foreach (var labelconstStyle in StyleNames.AllTableLabelContinued) {
                    if (found.GetStyleName() == labelconstStyle) {
                        baseStyle = labelconstStyle;
                        break;
                    }
                }

                var continuedText = found.Text;
                // Removes every translation of Continued in parentheses; for example a translation
                // "Continued" removes "(Continued)", parentheses included, and leaves the bare
                // word alone.
                var continuedTextTranslationKeys = TranslationHelper.GetAllTranslations(((ITranslatable)Translations.Continued).Key).First();
                foreach (var translationKey in continuedTextTranslationKeys) {
                    continuedText = continuedText.Replace("(" + translationKey + ")","");
                }
                found.Text = continuedText;


                if (found.Tables.Count > 0) {
                    var table = found.Tables.First();
                    // The first paragraph of cell (1,1), without its end-of-cell mark, becomes the
                    // continued block label.
                    DocContinuer.SetContinuedBlockLabel(table.Cell(1, 1).Range.Paragraphs.First.Range.RemoveEOR(), conv.Styles, true);


                    if (table.Rows.Count > 1) {
                        // Splitting at row 2 leaves the label row as a table of its own and moves
                        // the later rows into a separate table.
                        table.Split(table.Rows[2]);
                    }

                    // Adds one cell to the end of the label row; that new last cell gets the
                    // BlockText style and is passed to SetBlockTableProperties.
                    table.FirstRow().Cells.Add(Type.Missing);
                    var firstRowCells = table.FirstRow().Cells;
                    var lastCell = firstRowCells[firstRowCells.Count].Range;
                    lastCell.SetStyle(conv.Styles.BlockText);
                    Elements.Block.SetBlockTableProperties(table, conv.Styles, lastCell);
                    table.AutoFitBehavior(WdAutoFitBehavior.wdAutoFitWindow);
                }
                // baseStyle can be null here; DeleteStyle returns early on null, so a null entry
                // in the list is harmless.
                if (!stylesToDelete.Contains(baseStyle)) {
                    stylesToDelete.Add(baseStyle);
                }
            }

            foreach (var style in stylesToDelete) {
                DeleteStyle(doc, style);
            }
        }

        private static void ConvertOutsideBlock(Document doc)
        {
            ConvertBetweenBlockAndBlockLine(doc);
            // The moves in ConvertBetweenBlockAndBlockLine go through the clipboard, so it is
            // cleared once they are done.
            ClearClipboard();
        }

        /// <summary>
        /// Outside block converter for blocks between a block line and block label, and the block after the last block label
        /// Any blocks that come before a block label and after a block line (after where this migration was last run) are handled here
        /// This will be found and converted and the block will be moved into the cell created above the block line
        /// Also the cell created above the block label will be formatted if needed
        /// </summary>
        private static void ConvertBetweenBlockAndBlockLine(Document doc)
        {
            // Find first block label
            var middle = doc.Content.GetFirstParagraph().Range.FindNearest(false, false, false, null, StyleNames.AllBlockLabels);
            //While blocks found
            if (middle == null) return;
            // Each pass pairs a block label (middle) with the next block line found from it. The
            // content between the end of the label's table and that line is then handled in one of
            // two ways. A lone note table has its text moved into the block's last cell. Any other
            // content goes into the block table: into a new merged row if it is oversized, or into
            // the last cell if not.
            while (true) {
                var blockLine2 = middle.FindNearest(false, false, false, null, StyleNames.BlockLine);
                // With no further block line, the remaining labels are left as they are.
                if (blockLine2 == null) break;
                //Check and convert all tables
                if (middle.Tables.Count > 0) {
                    var blockTable = middle.Tables.First();
                    var inbetween = blockTable.GetFirstParaAfterLastCell();
                    // The range ends at the paragraph just before the block line, so the block
                    // line itself is never moved.
                    inbetween.End = blockLine2.Previous(WdUnits.wdParagraph, Type.Missing).End;

                    // Content containing any heading paragraph, or empty content, is left in
                    // place.
                    var headingParagraphs = inbetween.IsAnyParagraphAHeading();
                    if (!string.IsNullOrEmpty(inbetween.Text) && headingParagraphs == null) {
                        //Only contains note table 
                        if (HasOnlyNoteTable(inbetween, blockTable)) {
                            // The note table's single-cell text goes into a fresh paragraph at the
                            // end of the block's last cell; then the note table and the whole
                            // in-between range are deleted.
                            if (inbetween.TopLevelTables.Count > 0) {
                                var destination = inbetween.TopLevelTables.First().Cell(1, 1).Range.RemoveEOR();
                                var insertRange = blockTable.GetLastCell().Paragraphs.Add(Type.Missing).Range.CollapseToStart();
                                insertRange.InsertParagraphAfter();
                                insertRange.CollapseToEnd();
                                // Only a non-empty cell is moved; an empty note table is still
                                // deleted.
                                if (destination.Start != destination.End && destination.Text != null)
                                    MoveInBetweenRange(destination, insertRange, true);
                                inbetween.TopLevelTables.First().Delete();
                                inbetween.Delete(Type.Missing, Type.Missing);
                            }
                        } else {
                            var isOversized = IsAnOversizedTable(blockTable, inbetween);
                            var insertRange = blockTable.GetLastCell();
                            // Oversized content gets a row of its own under the block table rather
                            // than being squeezed into the last cell.
                            if (isOversized) {
                                foreach (Table tableInsideInbetween in inbetween.TopLevelTables) {
                                    tableInsideInbetween.AutoFitBehavior(WdAutoFitBehavior.wdAutoFitWindow);
                                }

                                var oversizedCells = CreateOversizedCell(inbetween, insertRange);
                                insertRange = oversizedCells[oversizedCells.Count].Range;

                                // The block table has grown, so the in-between range is rebuilt
                                // from the new last cell up to the block line before it is moved.
                                inbetween = blockTable.GetFirstParaAfterLastCell();
                                inbetween.End = blockLine2.Previous(WdUnits.wdParagraph, Type.Missing).End;

                                if (inbetween.RemoveEOR().Text != null && inbetween.End != inbetween.Start) {
                                    MoveInBetweenRange(inbetween, insertRange, true);
                                }
                            } else {
                                // The label text is written to the log before the content is moved
                                // into the normal cell.
                                LogHelper.Error(string.Format("Converting BlockLabel : {0}", middle.Text));
                                ConvertNormalCellBlock(insertRange, inbetween);
                            }
                            // Any single-cell tables now inside the destination are unwrapped into
                            // plain content.
                            CopyNoteText(insertRange);
                        }
                    }
                }

                // Continues from the block line; the loop ends when no further block label is
                // found.
                middle = blockLine2.FindNearest(false, false, false, null, StyleNames.AllBlockLabels);
                if (middle == null)
                    break;
            }
        }

        /// <summary>
        /// Removes indent from each table and fits it to the window, then cuts the content into the
        /// end of the block's last cell. Content containing a form feed, which Word uses for page
        /// and section breaks, is left in place.
        /// </summary>
        private static void ConvertNormalCellBlock (Range insertRange, Range btwnBlockLineBlockLabel)
        {
            // remove indenting so table in normal cell has nice left aligned view
            foreach (Table tables in btwnBlockLineBlockLabel.TopLevelTables) {
                tables.Rows.SetLeftIndent(0, WdRulerStyle.wdAdjustNone);
                tables.AutoFitBehavior(WdAutoFitBehavior.wdAutoFitWindow);
            }

            if (btwnBlockLineBlockLabel.RemoveEOR().Text != null && btwnBlockLineBlockLabel.End != btwnBlockLineBlockLabel.Start && !btwnBlockLineBlockLabel.Text.Contains("\f")) {

                btwnBlockLineBlockLabel.Cut();
                // Stepping back one character puts the paste before the cell's end mark instead of
                // after it.
                insertRange.CollapseToEnd().MoveEndCharacterBack();
                insertRange.Paste();
            }
        }

        /// <summary>
        /// Adds a row to the table holding insertRange and returns its cells. When Rows.Add returns
        /// null, it instead merges the table's last row into its first cell and returns that cell.
        /// The cells are merged into one when the in-between content contains a table, and callers
        /// use the last returned cell as the destination.
        /// </summary>
        private static Cells CreateOversizedCell (Range inbetween, Range insertRange)
        {
            // Create new row at end of cell
            var tables = insertRange.Tables;
            var cellTable = tables.First();
            Row row = cellTable.Rows.Add(Type.Missing);
            Cells cells;

            // Oversized table does not have room add new row at end of table. Merge bottom row to make room
            if (row == null) {
                var mergeToCell = cellTable.Cell(1, 1);
                // Next moves across rows, so this stops at the first cell whose row index equals
                // the row count, which is the first cell of the last row.
                while (mergeToCell.RowIndex != cellTable.Rows.Count) {
                    mergeToCell = mergeToCell.Next;
                }

                while (mergeToCell.Next != null) {
                    mergeToCell.Merge(mergeToCell.Next);
                }

                cells = mergeToCell.Range.Cells;
            } else {
                cells = row.Cells;
            }

            // Merge and return new cell
            if (inbetween.TopLevelTables.Count > 0) {
                cells.Merge();
            }
            return cells;
        }

        /// <summary>
        /// Compares the block table's final cell width, found by walking Next from (1,1), with the
        /// first in-between table. If that table is not too wide, each inline image is checked
        /// instead. Content counts as oversized when it exceeds the cell width by more than 50
        /// points. For example, with a 300-point cell a 351-point table is oversized and a
        /// 350-point one is not. With no tables at all the result is false, even if images are
        /// wide.
        /// </summary>
        private static bool IsAnOversizedTable (Table blockTable, Range inbetween)
        {
            if (inbetween.TopLevelTables.Count == 0) return false;
            var isOverSized = false;
            // Find width of table cell and find width of in between table
            var blockTableLastCell = blockTable.Cell(1, 1);
            while (blockTableLastCell.Next != null) {
                blockTableLastCell = blockTableLastCell.Next;
            }
            var normalTableWidth = blockTableLastCell.Width;
            var inbetweenTableWidth = inbetween.TopLevelTables.First().GetWidth();


            // Compare table cell width and inbetween image width to see if it is too big to fit
            isOverSized = inbetweenTableWidth > normalTableWidth + 50;
            if (!isOverSized) {
                if (inbetween.InlineShapes.Count > 0) {
                    foreach (InlineShape inlineShape in inbetween.InlineShapes) {
                        isOverSized = inlineShape.Width > normalTableWidth + 50;
                        if (isOverSized) {
                            break;
                        }
                    }
                }
            }
            return isOverSized;
        }

        /// <summary>
        /// Each 1x1 table inside insertAt that has text is cut to the clipboard, deleted, and its
        /// text pasted where the table ended. Empty single-cell tables are kept.
        /// </summary>
        private static void CopyNoteText (Range insertAt)
        {
            foreach (Table table in insertAt.TopLevelTables) {
                if (table.Rows.Count == 1 && table.Columns.Count == 1) {
                    var insertRange = table.Range;
                    var destination = table.Cell(1, 1).Range.RemoveEOR();
                    if (destination.Text != null && destination.End != destination.Start) {
                        destination.Cut();
                        table.Delete();
                        insertRange.CollapseToEnd();
                        insertRange.Paste();
                    }
                }
            }
        }

        /// <summary>
        /// Adds or merges a destination row exactly as CreateOversizedCell does, then cuts the
        /// in-between content into the last of those cells. The range start is moved to just past
        /// the new cell so the range no longer overlaps the table that was just extended.
        /// </summary>
        private static Range CopyOversizedTable (Range inbetween, Range insertAt)
        {
            // Create new row at end of cell
            var tables = insertAt.Tables;
            var cellTable = tables.First();
            Row row = cellTable.Rows.Add(Type.Missing);
            Cells cells;
            // Oversized table does not have room add new row at end of table. Merge bottom row to make room
            if (row == null) {
                var mergeToCell = cellTable.Cell(1, 1);
                while (mergeToCell.RowIndex != cellTable.Rows.Count) {
                    mergeToCell = mergeToCell.Next;
                }

                while (mergeToCell.Next != null) {
                    mergeToCell.Merge(mergeToCell.Next);
                }

                cells = mergeToCell.Range.Cells;
            } else {
                cells = row.Cells;
            }

            // Merge and return new cell
            if (inbetween.TopLevelTables.Count > 0) {
                cells.Merge();
            }

            insertAt = cells[cells.Count].Range;
            // Copy/paste inbetween
            inbetween.Start = insertAt.End + 1;

            if (inbetween.RemoveEOR().Text != null && inbetween.End != inbetween.Start) {
                inbetween.Cut();
                insertAt.Paste();
            }

            return insertAt;
        }

        /// <summary>
        /// Uses Descendants, so paragraphs inside tables also get their alignment copied from the
        /// snapshot.
        /// </summary>
        private static void RetainParagraphProperties(Microsoft.Office.Interop.Word.Document doc, ConversionInfo conv, DocumentFormat.OpenXml.Packaging.WordprocessingDocument wordDoc)
        {
            var paragraphMapper = OpenXmlHelper.CreateParagraphMapper(doc.Content, wordDoc.MainDocumentPart.Document.Body);
            var paragraphElements = wordDoc.MainDocumentPart.Document.Body.Descendants<DocumentFormat.OpenXml.Wordprocessing.Paragraph>();
            foreach (var para in paragraphElements) {
                RetainParagraphAlignment(paragraphMapper, para);
            }
        }


        /// <summary>
        /// Left, Right and Center map to the matching Word alignments, and Both maps to justify.
        /// Any other value, such as distribute, falls back to left. Paragraphs with no explicit
        /// justification in the snapshot are left unchanged.
        /// </summary>
        private static void RetainParagraphAlignment(TorlaRio.FSPro.Word.Helpers.OpenXmlHelper.IParagraphMapper paragraphMapper, DocumentFormat.OpenXml.Wordprocessing.Paragraph para)
        {
            if (para.ParagraphProperties != null && para.ParagraphProperties.Justification != null &&
                para.ParagraphProperties.Justification.Val.HasValue) {
                // Paragraph alignment not retained during Open XMl conversion - need to manually convert it...
                switch (para.ParagraphProperties.Justification.Val.Value) {
                    case DocumentFormat.OpenXml.Wordprocessing.JustificationValues.Left:
                        paragraphMapper.GetInteropParagraph(para).Alignment = WdParagraphAlignment.wdAlignParagraphLeft;
                        break;
                    case DocumentFormat.OpenXml.Wordprocessing.JustificationValues.Right:
                        paragraphMapper.GetInteropParagraph(para).Alignment = WdParagraphAlignment.wdAlignParagraphRight;
                        break;
                    case DocumentFormat.OpenXml.Wordprocessing.JustificationValues.Center:
                        paragraphMapper.GetInteropParagraph(para).Alignment = WdParagraphAlignment.wdAlignParagraphCenter;
                        break;
                    case DocumentFormat.OpenXml.Wordprocessing.JustificationValues.Both:
                        paragraphMapper.GetInteropParagraph(para).Alignment = WdParagraphAlignment.wdAlignParagraphJustify;
                        break;
                    default:
                        paragraphMapper.GetInteropParagraph(para).Alignment = WdParagraphAlignment.wdAlignParagraphLeft;
                        break;
                }
            }
        }



        private static void ClearClipboard ()
        {
            FSTools.ClearClipboard();
        }

        /// <summary>
        /// The deleteSource flag is passed straight through to FSTools.CopyPaste.
        /// </summary>
        private static void MoveInBetweenRange (Range source, Range destination, bool deleteSource)
        {
            FSTools.CopyPaste(source, destination, deleteSource);
        }

        /// <summary>
        /// A note table is exactly one top-level table of 1 row by 1 column that is not oversized
        /// compared with the block table. TopLevelTables is indexed from 1 in interop.
        /// </summary>
        private static bool HasOnlyNoteTable (Range inbetween, Table blockTable)
        {
            //Not exactly one table -> not a note table
            if (inbetween.TopLevelTables.Count != 1) {
                return false;
            }

            //More than 1 row or more than 1 column or is an oversized table -> not a note table
            return inbetween.TopLevelTables[1].Rows.Count == 1 && inbetween.TopLevelTables[1].Columns.Count == 1 && !IsAnOversizedTable(blockTable, inbetween);
        }




        /// <summary>
        /// For example, a document named "Report.docx" gets the log ErrorLogs + "Report.docx.log".
        /// </summary>
        private static string GetLogName (string docName) { return ErrorLogs + docName + ".log"; }

        /// <summary>
        /// Looks only at direct children of current. Style ids missing from the map are skipped,
        /// and a paragraph matching several names is added only once.
        /// </summary>
        private static IList<DocumentFormat.OpenXml.Wordprocessing.Paragraph> GetParagraphElementsWithStyles(DocumentFormat.OpenXml.OpenXmlElement current, Dictionary<string, string> styleNameMap, params StyleName[] styleNames)
        {
            var paragraphs = current.Elements<DocumentFormat.OpenXml.Wordprocessing.Paragraph>().Where(w => w.ParagraphProperties != null && w.ParagraphProperties.ParagraphStyleId != null && w.ParagraphProperties.ParagraphStyleId.Val.HasValue);
            var paragraphsWithStylesSelected = new List<DocumentFormat.OpenXml.Wordprocessing.Paragraph>();
            foreach (var para in paragraphs) {
                var paraStyle = para.ParagraphProperties.ParagraphStyleId.Val.Value;
                foreach (var styleName in styleNames) {
                    if (styleNameMap.ContainsKey(paraStyle) && styleNameMap[paraStyle] == styleName) {
                        paragraphsWithStylesSelected.Add(para);
                        break;
                    }
                }
            }
            return paragraphsWithStylesSelected;
        }


        /// <summary>
        /// Styles are collected first and deleted afterwards, so the Styles collection is not
        /// changed while it is being enumerated. A style is deleted if its local name is a key of
        /// OpenXmlConvertor._StyleConversionMap or equals either continued table label name.
        /// </summary>
        private static void DeleteOldStyles (Microsoft.Office.Interop.Word.Document doc)
        {
            var stylesToDelete = new List<Microsoft.Office.Interop.Word.Style>();
            foreach (Microsoft.Office.Interop.Word.Style style in doc.Styles) {
                if (OpenXmlConvertor._StyleConversionMap.ContainsKey(style.NameLocal)
                    || style.NameLocal == TorlaRio.FSPro.Domain.StyleNames.ContinuedTableLabe.InvariantName
                    || style.NameLocal == TorlaRio.FSPro.Domain.StyleNames.ContinuedTableLabel)
                    stylesToDelete.Add(style);
            }
            foreach (var styleToDelete in stylesToDelete) {
                styleToDelete.Delete();
            }
        }

        /// <summary>
        /// Copies the document's package bytes into a memory stream, opens it for editing, and lets
        /// OpenXmlConvertor rewrite it using table-type maps, DocTagger bookmark tags and the
        /// translated Continued tokens. The stream's bytes then replace the live document's
        /// content, after which styles that were converted away are deleted.
        /// </summary>
        private static void NewConvertDocument(Microsoft.Office.Interop.Word.Document doc, ConversionInfo conv)
        {
            #region Convert to OpenXml
            var start = DateTime.Now;
            OpenXmlConvertor.ConversionResult convertResult;
            var docStreamSource = OpenXmlHelper.GetWordProcessingDocumentStreamSource(doc);

            using (MemoryStream memStream = new MemoryStream())
            {
                // Read Document stream into memory stream
                memStream.Write(docStreamSource, 0, docStreamSource.Length);

                // Open memStream as a Wordprocessing document
                using (DocumentFormat.OpenXml.Packaging.WordprocessingDocument document = DocumentFormat.OpenXml.Packaging.WordprocessingDocument.Open(memStream, true))
                {
                    var convertor = new OpenXmlConvertor();
                    convertor.TableTypeMapList = TableConversionHelper.GetTableTypeMapList();
                    convertor.TableTypeMap = TableConversionHelper.GetSimpleTableTypeMapList();
                    convertor.TagProvider = new TorlaRio.FSPro.Domain.TagProvider(DocTagger.BookmarkPrefix);
                    // The first translation set of Continued, which is the same token list
                    // ConvertTableLabelContinued strips.
                    convertor.ContinuedTokens = TranslationHelper.GetAllTranslations(((ITranslatable)Translations.Continued).Key).First();

					// Convert to OpenXml working elements
                    convertResult = convertor.Convert(document, false);
                }

                // Save converted memStream back to the Word document
                OpenXmlHelper.ReplaceDocumentContent(doc, memStream.ToArray());
            }
            #endregion

            OpenXmlHelper.CleanTemporaryXmlFolder();


            // Delete any styles which were converted
            DeleteOldStyles(doc);
            
            LogHelper.Info(String.Format("Duration New Conversion: {0}s", (DateTime.Now.Ticks - start.Ticks) / TimeSpan.TicksPerSecond));
        }

        #region StyleMigrationErrorLogger
        /// <summary>
        /// State shared by all conversion steps for one document.
        /// </summary>
        private class ConversionInfo
        {
            /// <summary>
            /// Final paragraph range, set by ConvertDocument before its other steps run.
            /// </summary>
            public Range Last { get; set; }

            public FSProStyles Styles { get; set; }

            public string DocumentName { get; set; }

            public bool HasErrors { get { return Errors.Count > 0; } }

            public void AddError(string format, params object[] args)
            {
                // Messages are formatted with string.Format when added, so literal braces in the
                // format would need doubling.
                Errors.Add(string.Format(format, args));
            }

            public string GetErrors()
            {
                // One message per line, in the order they were added.
                return string.Join(Environment.NewLine, Errors.ToArray());
            }

            private List<string> Errors = new List<string>();
        }
        #endregion

        #region Helper classes
        /// <summary>
        /// Pairs an old style, matched by name, with the Style object it is replaced by.
        /// </summary>
        private class StyleConversionMap
        {
            internal StyleName OldStyle { get; set; }

            internal Microsoft.Office.Interop.Word.Style NewStyle { get; set; }
        }

        /// <summary>
        /// Adds, for one table type, the snapshot first paragraphs of the tables whose labels
        /// matched that type.
        /// </summary>
        private class WordTableConversionInfo : TableConversionHelper.TableConversionInfo
        {
            public List<DocumentFormat.OpenXml.Wordprocessing.Paragraph> FirstParagraphs { get; set; }
        }

        #endregion
    }
}
