/*
 * Moves content between Word interop ranges and Open XML packages through temporary .docx files. A
 * range or whole document is exported as a fragment to a scan folder, then reopened with the Open
 * XML SDK or read as bytes; byte packages are written back to a file and imported into a range.
 * Other helpers work on packages on disk: they retarget external hyperlink relationships, strip
 * styles, apply a font set to a copy and rebuild a package from flat XML. The nested
 * ParagraphMapper pairs each Open XML paragraph with its index in the interop range's paragraph
 * list. It walks the XML tree once and settles IF fields by comparing each branch's text with
 * Word's. Temporary files stay in the two folders until the clean methods empty them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Text;
using TorlaRio.Core.Helpers;
using TorlaRio.Core.Store;
using TorlaRio.FSPro.Domain;
using TorlaRio.FSPro.Enums;
using TorlaRio.FSPro.Word.Domain;
using Ionic.Zip;
using Microsoft.Office.Interop.Word;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Paragraph = DocumentFormat.OpenXml.Wordprocessing.Paragraph;
using Table = DocumentFormat.OpenXml.Wordprocessing.Table;
using Document = Microsoft.Office.Interop.Word.Document;
using Range = Microsoft.Office.Interop.Word.Range;
using System.Xml;
using System.Xml.Linq;

namespace TorlaRio.FSPro.Word.Helpers
{
    /// <summary>
    /// Static helpers only. Every temporary name joins the source name with DateTime.Now.Ticks, so
    /// successive exports normally land in separate files.
    /// </summary>
    public class OpenXmlHelper
    {
        /// <summary>
        /// Resolved through StoreRegistry on every access. Exports and copies made for scanning go
        /// here, and CleanTemporaryXmlFolder empties it; file names are appended to this string by
        /// plain concatenation.
        /// </summary>
        public static string XmlDocFolder { get { return StoreRegistry.FolderOf(StoreLocation.Local, new[] { "TempScanFiles" }); } }

        /// <summary>
        /// Working folder for the font-set copies made by ApplyFontSet; CleanTempFolder empties it.
        /// </summary>
        public static string TempDocFolder { get { return StoreRegistry.FolderOf(StoreLocation.Local, new[] { "TempFiles" }); } }

        static void LogTiming(string s)
        {
            LogHelper.Timing(s);
        }

        /// <summary>
        /// Classifies a saved reusable unit by the style name of its first paragraph. It opens the
        /// package read-only, maps style ids to names, and tests the name for each known label.
        /// </summary>
        public static ReusableItemType? GuessReusableType(string reusableUnitPath)
        {
            try
            {
                using (var doc = WordprocessingDocument.Open(reusableUnitPath, false))
                {
                    // Descendants, not direct children, are searched, so the first paragraph may
                    // sit inside a table cell.
                    var paras = doc.MainDocumentPart.Document.Body.Descendants<Paragraph>().ToList();
                    if (paras.Count > 0)
                    {
                        var firstPara = paras[0];
                        var stylesDic = PureOpenXmlHelper.CreateStyleMap(doc.MainDocumentPart.StyleDefinitionsPart);

                        // A paragraph with no properties, no style reference or a blank style id
                        // falls through to the null result.
                        if (firstPara != null && firstPara.ParagraphProperties != null && firstPara.ParagraphProperties.ParagraphStyleId != null && firstPara.ParagraphProperties.ParagraphStyleId.Val.HasValue && !string.IsNullOrWhiteSpace(firstPara.ParagraphProperties.ParagraphStyleId.Val.Value))
                        {
                            var styleId = firstPara.ParagraphProperties.ParagraphStyleId.Val.Value;
                            // A style id missing from the map throws here; the catch below logs
                            // that and returns null.
                            var styleName = stylesDic[styleId];
                            // The checks run in a fixed order and the first substring hit wins, so
                            // a name containing both the block label and a chapter title is
                            // classed as Block.
                            if (styleName.Contains(StyleNames.BlockLabel.InvariantName))
                                return ReusableItemType.Block;
                            else if (styleName.Contains(StyleNames.PartTitle.InvariantName))
                                return ReusableItemType.Part;
                            else if (styleName.Contains(StyleNames.ChapterTitle.InvariantName))
                                return ReusableItemType.Chapter;
                            else if (styleName.Contains(StyleNames.SectionTitle.InvariantName))
                                return ReusableItemType.Section;
                            else if (styleName.Contains(StyleNames.MapTitle.InvariantName))
                                return ReusableItemType.Map;
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("GuessReusableType failed", ex, true);
            }
            // Reached when the body has no paragraphs, the first paragraph has no usable style, no
            // label matches, or opening or lookup failed.
            return null;
        }

        /// <summary>
        /// Produces an Open XML view of a range by writing it to a uniquely named .docx in the scan
        /// folder and opening that file.
        /// </summary>
        public static WordprocessingDocument CreateWordprocessingDocument(Range rng, bool useSavedDocument = false, bool editable = false)
        {
            var doc = rng.Document;
            // For example, a document named Report.docx at tick 123 gives Report.docx-123.docx.
            var newTempName = doc.Name + "-" + DateTime.Now.Ticks + ".docx";
            var tempPath = OpenXmlHelper.XmlDocFolder + newTempName;
            var updated = false;
            var toggleScreenUpdate = DocManager.RemoveImagesForScan(doc);

            try
            {
                //make export xml consistent with the docfile
                var _dummyRange = doc.Content; //must be a bug, but it seems to help rebuild the text pane?  if not, the exported xml may block code in the doc
                var scanFileExists = true;
                // Path of the document's saved file, used only to decide whether the fast copy
                // below applies.
                var docPhysicalPath = Path.Combine(doc.Path, doc.Name);
                // When the caller opts in, a saved file on disk is copied as a whole, which is
                // faster than exporting, but the copy then holds the whole document rather than just the range.
                if (useSavedDocument && File.Exists(docPhysicalPath) && doc.Saved)
                {
                    File.Copy(docPhysicalPath, tempPath);
                }
                else
                {
                    // An empty range has Start equal to End, for example 50..50; it is widened to
                    // 50..51 because ExportFragment needs at least one character.
                    if (rng.End - rng.Start == 0)
                        // if empty range is provided (i.e. cursor insertion point), select a character (as fragements require at least one character to be selected)
                        rng = doc.Range(rng.Start, rng.Start + 1);
                    // Only the range's content is written, as a standalone Word XML document.
                    rng.ExportFragment(tempPath, WdSaveFormat.wdFormatXMLDocument);
                }
                // The returned document keeps the temp file open, so the caller must dispose it;
                // editable chooses whether it can be written.
                return WordprocessingDocument.Open(tempPath, editable);
            }
            finally
            {
                if (updated)
                    Globals.Application.ScreenUpdating = true;
            }
        }

        /// <summary>
        /// Returns the path of a modified copy; the file at originalPath is not changed.
        /// </summary>
        public static string ApplyFontSet(string originalPath, string fontSetName, string fontSetNameAndSuffix = null)
        {
            // The current spelling language is captured before processing and put back afterwards.
            // When no language is reported, nothing is restored.
            var existingLangId = FSTools.getSpellingLanguage();

            var tempPath = Path.Combine(TempDocFolder, Path.GetFileNameWithoutExtension(originalPath) + "-" + DateTime.Now.Ticks + ".docx");
            File.Copy(originalPath, tempPath);
            // The copy keeps the source's attributes, so only the read-only flag is cleared to let
            // the processor modify the copy.
            File.SetAttributes(tempPath, File.GetAttributes(tempPath) & ~FileAttributes.ReadOnly);
            var p = new OpenXmlProcessor();
            p.ApplyFontSetToDocument(tempPath, fontSetName, fontSetNameAndSuffix);

            if (existingLangId != null)
            {
                FSTools.setSpellingLanguage(existingLangId.Value);
            }
            return tempPath;
        }

        /// <summary>
        /// Builds the per-tick export path in the scan folder from the document's name.
        /// </summary>
        static string GetFileName(Document doc)
        {
            var newTempName = doc.Name + "-" + DateTime.Now.Ticks + ".docx";
            var path = OpenXmlHelper.XmlDocFolder + newTempName;
            return path;
        }

        public static byte[] GetWordProcessingDocumentStreamSource(Document doc, string nameSuffix)
        {
            var path = GetFileName(doc);
            // Inserts the suffix before the extension, e.g. Report.docx-123.docx with suffix A
            // becomes Report.docx-123-A.docx.
            path = String.Format("{0}-{1}{2}", Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path)), nameSuffix, Path.GetExtension(path));
            // The whole content is exported and read back into memory; the file itself remains in
            // the scan folder.
            doc.Content.ExportFragment(path, WdSaveFormat.wdFormatXMLDocument);
            return File.ReadAllBytes(path);
        }

        public static byte[] GetWordProcessingDocumentStreamSource(Document doc)
        {
            var path = GetFileName(doc);
            doc.Content.ExportFragment(path, WdSaveFormat.wdFormatXMLDocument);
            return File.ReadAllBytes(path);
        }

        /// <summary>
        /// Unlike CreateWordprocessingDocument, an empty range is exported as given, without
        /// widening.
        /// </summary>
        public static byte[] GetWordProcessingDocumentStreamSource(Range range)
        {
            var path = GetFileName(range.Document);
            range.ExportFragment(path, WdSaveFormat.wdFormatXMLDocument);
            return File.ReadAllBytes(path);
        }

        /// <summary>
        /// Rewrites external hyperlink targets in the main document's relationship part inside the
        /// .docx zip, in place on disk.
        /// </summary>
        public static void FixHyperlinks(string fileName, Func<string, string> fixUri, ref Dictionary<string, string> fixedUris)
        {
            using (ZipFile zip = Ionic.Zip.ZipFile.Read(fileName))
            {
                // Extract the embedded package part into a memory stream.
                ZipEntry entry = zip["word/_rels/document.xml.rels"];
                MemoryStream partStream = new MemoryStream();
                entry.Extract(partStream);
                partStream.Position = 0;

                // Load the parts XML.
                XElement partXml = XElement.Load(new StreamReader(partStream));
                var changed = false;
                // A relationship qualifies only when TargetMode is External and its Target is not
                // a well-formed absolute URI; relative or malformed targets are passed to fixUri.
                foreach (var element in partXml.Descendants().Where(n => n.Attribute("TargetMode") != null && n.Attribute("TargetMode").Value == "External" && !Uri.IsWellFormedUriString(n.Attribute("Target").Value, UriKind.Absolute)))
                {
                    // On the first change the caller's dictionary is replaced by a new one. When
                    // nothing qualifies, the caller's reference is left unchanged.
                    if (!changed)
                        fixedUris = new Dictionary<string, string>();
                    // this will modify the element in place
                    string fixedUri = fixUri(element.Attribute("Target").Value);
                    element.Attribute("Target").Value = fixedUri;
                    // Maps relationship Id to the new target; a repeated Id would make Add throw.
                    fixedUris.Add(element.Attribute("Id").Value, element.Attribute("Target").Value);
                    changed = true;
                }

                // The archive is rewritten only when at least one target changed.
                if (changed)
                {
                    // Save the modified XML back to the zip archive.
                    zip.UpdateEntry(entry.FileName, partXml.ToString());
                    zip.Save();
                }
            }
        }


        /// <summary>
        /// replaces the whole content of the document with the given package
        /// </summary>
        /// <param name="doc"></param>
        public static void ReplaceDocumentContent(Document doc, byte[] documentStreamSource)
        {

            // The bytes are written to a fresh per-tick file because ImportFragment reads from a
            // file path.
            var path = GetFileName(doc);
            File.WriteAllBytes(path, documentStreamSource);
            // The content is deleted first, then the package is imported with MatchDestination
            // false, so it brings its own formatting instead of taking the destination's.
            doc.Content.Delete();
            doc.Content.ImportFragment(path, false);
        }

        /// <summary>
        /// Replaces just the given range with the package, with screen updating off during the
        /// delete and import.
        /// </summary>
        public static void ReplaceDocumentContent(Microsoft.Office.Interop.Word.Range range, byte[] documentStreamSource, ProcessInBetweenEmptyDoc inbetweenHandler = null)
        {
            Globals.Application.ScreenUpdating = false;
            var path = GetFileName(range.Document);
            File.WriteAllBytes(path, documentStreamSource);
            range.Delete();
            // The optional handler runs after the range is emptied and before the import, so it
            // sees the document without the old content.
            if (inbetweenHandler != null) inbetweenHandler();
            // MatchDestination true makes the imported content take on the formatting around the
            // range.
            range.ImportFragment(path, true);
            Globals.Application.ScreenUpdating = true;
            // A refresh follows re-enabling updates so the changes made while it was off are
            // redrawn.
            Globals.Application.ScreenRefresh();
        }

        /// <summary>
        /// Failures are logged rather than thrown, so a locked temp file does not stop the caller.
        /// </summary>
        public static void CleanTemporaryXmlFolder()
        {
            try
            {
                IOHelper.EmptyDirectory(OpenXmlHelper.XmlDocFolder);
            }
            catch (Exception ex)
            {
                LogHelper.Error("Cannot Clean Temporary XmlFolder", ex, true);
            }
        }

        /// <summary>
        /// Same pattern as CleanTemporaryXmlFolder, for the font-set working folder.
        /// </summary>
        public static void CleanTempFolder()
        {
            try
            {
                IOHelper.EmptyDirectory(OpenXmlHelper.TempDocFolder);
            }
            catch (Exception ex)
            {
                LogHelper.Error("Cannot Clean Temporary Doc Folder", ex, true);
            }
        }

        /// <summary>
        /// outside field code handling
        /// </summary>
        /// <param name="range"></param>
        /// <param name="root"></param>
        /// <returns></returns>
        public static IParagraphMapper CreateParagraphMapper(Range range, OpenXmlElement root)
        {
            // The whole scan runs inside the constructor, so its cost is paid once here and later
            // lookups are dictionary reads.
            return new ParagraphMapper(range, root);
        }

        public interface IParagraphMapper : IInteropMapper
        {
            Microsoft.Office.Interop.Word.Paragraph GetInteropParagraph(Paragraph para);
        }

        /// <summary>
        /// Callback for the range overload of ReplaceDocumentContent, invoked between deleting the
        /// range and importing the package.
        /// </summary>
        public delegate void ProcessInBetweenEmptyDoc();

        /// <summary>
        /// Removes every style whose id is in the set; ids not present are ignored.
        /// </summary>
        public static void RemoveStyles(StyleDefinitionsPart stylePart, HashSet<string> idsToRemove)
        {
            var matchingStyles = new List<DocumentFormat.OpenXml.Wordprocessing.Style>();
            foreach (var x in stylePart.Styles.Elements<DocumentFormat.OpenXml.Wordprocessing.Style>())
            {
                if (idsToRemove.Contains(x.StyleId.Value))
                    matchingStyles.Add(x);
            }
            // Matches are collected first and removed afterwards, because removing elements while
            // enumerating the Styles children would disturb the enumeration.
            foreach (var x in matchingStyles)
                x.Remove();
        }

        /// <summary>
        /// Rebuilds a .docx at docxPath from a flat-package XML document whose root children are
        /// part elements carrying name and content-type attributes. FileMode.Create overwrites an
        /// existing file.
        /// </summary>
        private static void FlatToOpc(XDocument doc, string docxPath)
        {
            var pkg = (XNamespace)"http://schemas.microsoft.com/office/2006/xmlPackage";
            var relationshipNamespace = (XNamespace)"http://schemas.openxmlformats.org/package/2006/relationships";
            using (Package package = Package.Open(docxPath, FileMode.Create))
            {
                // First pass creates every non-relationship part. Relationships need their source
                // parts to exist, so they are added in the second pass.
                foreach (var part in doc.Root.Elements().Where(p => (string)p.Attribute(pkg + "contentType") != "application/vnd.openxmlformats-package.relationships+xml"))
                {
                    var name = (string)part.Attribute(pkg + "name");
                    var contentType = (string)part.Attribute(pkg + "contentType");
                    // Content types ending in xml, such as application/xml or ...+xml, are stored
                    // as XML; all others are treated as base64 binary data.
                    if (contentType.EndsWith("xml"))
                    {
                        var uri = new Uri(name, UriKind.Relative);
                        var packagePart = package.CreatePart(uri, contentType, CompressionOption.SuperFast);
                        // Only the first child of xmlData, the part's root element, is written to
                        // the part stream.
                        using (var str = packagePart.GetStream(FileMode.Create))
                        using (var xw = XmlWriter.Create(str))
                            part.Element(pkg + "xmlData").Elements().First().WriteTo(xw);
                    }
                    else
                    {
                        var uri = new Uri(name, UriKind.Relative);
                        var packagePart = package.CreatePart(uri, contentType, CompressionOption.SuperFast);
                        using (var str = packagePart.GetStream(FileMode.Create))
                        using (var bw = new BinaryWriter(str))
                        {
                            var base64StringInChunks = (string)part.Element(pkg + "binaryData");
                            // The base64 text is wrapped in lines, so CR and LF are stripped
                            // before decoding.
                            var char64s = base64StringInChunks.Where(c => c != '\r' && c != '\n').ToArray();
                            var bytes = Convert.FromBase64CharArray(char64s, 0, char64s.Length);
                            bw.Write(bytes);
                        }
                    }
                }

                // Second pass: each relationships element is attached either to the package or to
                // the part it describes.
                foreach (var xef in doc.Root.Elements())
                {
                    var name = (string)xef.Attribute(pkg + "name");
                    var contentType = (string)xef.Attribute(pkg + "contentType");
                    if (contentType == "application/vnd.openxmlformats-package.relationships+xml")
                    {
                        // The package-level relationships file belongs to the package itself
                        // rather than to a part.
                        if (name == "/_rels/.rels")
                        {
                            foreach (var rel in xef.Descendants(relationshipNamespace + "Relationship"))
                            {
                                var id = (string)rel.Attribute("Id");
                                var type = (string)rel.Attribute("Type");
                                var target = (string)rel.Attribute("Target");
                                var targetMode = (string)rel.Attribute("TargetMode");
                                if (targetMode == "External")
                                {
                                    package.CreateRelationship(new Uri(target, UriKind.Absolute), TargetMode.External, type, id);
                                }
                                else
                                {
                                    package.CreateRelationship(new Uri(target, UriKind.Relative), TargetMode.Internal, type, id);
                                }
                            }
                        }
                        else
                        {
                            // For /word/_rels/document.xml.rels this gives directory /word,
                            // segment /document.xml.rels, file name /document.xml, and so the
                            // source part /word/document.xml.
                            var directoryName = name.Substring(0, name.IndexOf("/_rels"));
                            var filenameSegments = name.Substring(name.LastIndexOf('/'));
                            var fileName = filenameSegments.Substring(0, filenameSegments.IndexOf(".rels"));
                            var part = package.GetPart(new Uri(directoryName + fileName, UriKind.Relative));
                            foreach (var rel in xef.Descendants(relationshipNamespace + "Relationship"))
                            {
                                var id = (string)rel.Attribute("Id");
                                var type = (string)rel.Attribute("Type");
                                var target = (string)rel.Attribute("Target");
                                var targetMode = (string)rel.Attribute("TargetMode");
                                if (targetMode == "External")
                                {
                                    // Any exception from creating a relationship is discarded, so
                                    // only that relationship is dropped and the conversion
                                    // continues.
                                    try
                                    {
                                        part.CreateRelationship(new Uri(target, UriKind.Absolute), TargetMode.External, type, id);
                                    }
                                    catch
                                    {

                                    }

                                }
                                else
                                {
                                    try
                                    {
                                        part.CreateRelationship(new Uri(target, UriKind.Relative), TargetMode.Internal, type, id);
                                    }
                                    catch
                                    {

                                    }

                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Highest drawing DocProperties id in the main part; e.g. ids 3 and 7 give 7, and a body
        /// with no drawings gives 0 through the null fallback.
        /// </summary>
        public static uint GetMaxDocPropertyId(WordprocessingDocument doc)
        {
            return doc.MainDocumentPart.RootElement.Descendants<DocumentFormat.OpenXml.Drawing.Wordprocessing.DocProperties>().Max(x => (uint?)x.Id) ?? 0;
        }

        /// <summary>
        /// Pairs Open XML paragraphs under a root element with the interop paragraphs of a range.
        /// The indexes assume both sides list the same content in the same order.
        /// </summary>
        class ParagraphMapper : IParagraphMapper
        {
            /// <summary>
            /// Snapshot of the range's paragraphs, so later lookups index a plain list instead of
            /// the COM collection.
            /// </summary>
            List<Microsoft.Office.Interop.Word.Paragraph> interopParas;

            /// <summary>
            /// Open XML paragraph to position in interopParas, as computed by DocScanner.
            /// </summary>
            Dictionary<DocumentFormat.OpenXml.Wordprocessing.Paragraph, int> _paragraphIndexMap;

            /// <summary>
            /// Paragraphs from the IF-field branch that was not chosen; they have no entry in the
            /// index map.
            /// </summary>
            HashSet<Paragraph> _rejectedFieldParagraphSet;

            /// <summary>
            /// Every paragraph met inside an IF field, from either branch.
            /// </summary>
            HashSet<Paragraph> _fieldParagraphSet;

            public ParagraphMapper(Range range, OpenXmlElement root)
            {
                interopParas = new List<Microsoft.Office.Interop.Word.Paragraph>();
                // The COM collection is enumerated once, here, in document order.
                foreach (Microsoft.Office.Interop.Word.Paragraph p in range.Paragraphs)
                {
                    interopParas.Add(p);
                 }

                // The scanner does all the work in its constructor; only its three results are
                // kept.
                var sc = new DocScanner(root, interopParas);
                _paragraphIndexMap = sc.ParagraphIndexMap;
                _rejectedFieldParagraphSet = sc.RejectedFieldParagraphSet;
                _fieldParagraphSet = sc.FieldParagraphSet;
            }

            public bool IsRejectedFieldParagraph(Paragraph para)
            {
                return _rejectedFieldParagraphSet.Contains(para);
            }

            public bool IsFieldParagraph(Paragraph para)
            {
                return _fieldParagraphSet.Contains(para);
            }

            /// <summary>
            /// Looks up the paragraph's index and returns the matching interop paragraph.
            /// </summary>
            public Microsoft.Office.Interop.Word.Paragraph GetInteropParagraph(Paragraph para)
            {
                var index = 0;
                try
                {
                    // A paragraph with no mapping, such as one inside a drawing or from a rejected
                    // branch, raises KeyNotFoundException, which propagates to the caller.
                    index = _paragraphIndexMap[para];
                }
                catch (Exception ex)
                {
                    throw ex;
                }

                // Indexes past the end are clamped to the last interop paragraph; e.g. index 12
                // with 10 paragraphs returns the one at 9. An empty range gives -1, and the
                // indexer throws.
                index = Math.Min(index, interopParas.Count - 1);
                return interopParas[index];
            }

            void LogTiming(string s)
            {
                LogHelper.Timing(s);
            }

            /// <summary>
            /// to avoid computing the text of interop range frequently
            /// </summary>
            /// <param name="para"></param>
            /// <returns></returns>
            public string GetInteropText(Paragraph para)
            {
                // Removes the CR plus BEL pair that Word appends at the end of a table cell.
                return GetInteropParagraph(para).Range.Text.Replace("\r\u0007", String.Empty);
            }

            /// <summary>
            /// Maps the OpenXml paragraphs to the indexes of the interop paragraphs.
            /// Complex field codes are stored within FieldChar; IF fields are handled here:
            ///     both results of the IF field are collected, and the one matching the interop text is selected.
            /// Paragraphs inside pictures and drawings are skipped.
            /// </summary>
            class DocScanner
            {
                List<Microsoft.Office.Interop.Word.Paragraph> _interopParas;
                public Dictionary<Paragraph, int> ParagraphIndexMap { get; private set; }
                public HashSet<Paragraph> RejectedFieldParagraphSet { get; private set; }
                public HashSet<Paragraph> FieldParagraphSet { get; private set; }

                /// <summary>
                /// Null outside an IF field. Otherwise it points at _trueFieldResult or
                /// _falseFieldResult, whichever branch is being collected.
                /// </summary>
                FieldResult _currentFieldResult;

                /// <summary>
                /// Set once any element is visited at table level 0. Together with a level-1
                /// paragraph, it marks the start of a top-level table that follows other content.
                /// </summary>
                bool _outOfTableHit;

                /// <summary>
                /// True from a field's Begin until either its code is recognised as IF or its End
                /// is reached.
                /// </summary>
                bool _isFieldActive { get; set; }
                /// <summary>
                /// Next interop paragraph index to assign outside IF fields.
                /// </summary>
                int _currentIndex = 0;
                /// <summary>
                /// Two reused candidate collectors; they are cleared after each IF field is
                /// resolved.
                /// </summary>
                FieldResult _trueFieldResult = new FieldResult();
                FieldResult _falseFieldResult = new FieldResult();
                /// <summary>
                /// While set, mapped paragraphs are collected so a single alignment check can shift
                /// them all together.
                /// </summary>
                bool _desyncCheck = true;
                List<Paragraph> _desyncCheckList = new List<Paragraph>();
                public DocScanner(OpenXmlElement root, List<Microsoft.Office.Interop.Word.Paragraph> interopParas)
                {
                    _interopParas = interopParas;
                    ParagraphIndexMap = new Dictionary<Paragraph, int>();
                    RejectedFieldParagraphSet = new HashSet<Paragraph>();
                    FieldParagraphSet = new HashSet<Paragraph>();
                    // A depth-first walk from the root, starting at table level 0, fills all three
                    // result collections.
                    ParseElement(root, 0);
                }

                /// <summary>
                /// Visits one element, then its children, in document order. tableLevel counts
                /// enclosing tables and is passed down by value, so it only grows on the way down.
                /// </summary>
                private void ParseElement(OpenXmlElement element, int tableLevel)
                {

                    var skipElement = SkipElement(element);
                    // Paragraphs under pictures, drawings or VML shapes are not mapped. They are
                    // still descended into, so field characters inside them are still seen.
                    if (!skipElement && element is Paragraph)
                    {
                        var para = element as Paragraph;
                        // Inside an IF field the paragraph is numbered within the current branch,
                        // not against _currentIndex.
                        if (_currentFieldResult != null)
                        {
                            _currentFieldResult.AddParagraph(para, _currentIndex);
                            FieldParagraphSet.Add(para);
                        }
                        else
                        {
                            ParagraphIndexMap.Add(element as Paragraph, _currentIndex++);
                            if (_desyncCheck)
                            {
                                _desyncCheckList.Add(element as Paragraph);
                                // The first paragraph of a top-level table that follows other
                                // content triggers one alignment check. Further checks wait until
                                // the next IF field is resolved.
                                if (tableLevel == 1 && _outOfTableHit)
                                {
                                    DesynchCheck();
                                    _desyncCheck = false;
                                    _desyncCheckList.Clear();
                                }
                            }
                        }
                    }
                    else if (element is FieldChar)
                    {
                        var fieldChar = element as FieldChar;
                        if (fieldChar.FieldCharType != null)
                        {
                            switch (fieldChar.FieldCharType.Value)
                            {
                                // Only a Begin outside an IF field matters here; the code text
                                // that follows decides whether it is an IF.
                                case FieldCharValues.Begin:
                                    _isFieldActive = true;
                                    break;

                                // Inside an IF field, the separator switches collection from the
                                // first branch to the second; outside one it has no effect.
                                case FieldCharValues.Separate:
                                    if (_currentFieldResult != null) _currentFieldResult = _falseFieldResult;
                                    break;

                                // Ending an IF field resolves its branches; any other field just
                                // closes the active flag.
                                case FieldCharValues.End:
                                    if (_currentFieldResult != null)
                                        ProcessEndIfField();
                                    else
                                        _isFieldActive = false;

                                    break;
                            }
                        }
                    }
                    else if (_isFieldActive && element is FieldCode)//OK, we need to deal with this IF Field
                    {
                        var fieldCode = element as FieldCode;
                        // Only code text that, once trimmed, starts with IF followed by a space
                        // switches to branch collection; other field codes are ignored.
                        if (fieldCode.Text.Trim().StartsWith("IF "))
                        {
                            _isFieldActive = false;
                            _currentFieldResult = _trueFieldResult;
                        }
                    }
                    else if (element is Table)
                        tableLevel++;

                    // Any element at level 0, including the root itself, counts as content outside
                    // tables.
                    if (tableLevel == 0) _outOfTableHit = true;

                    foreach (var child in element.ChildElements)
                        ParseElement(child, tableLevel);

                    // After a row's contents, one more index is consumed, inside the current
                    // branch or globally. So each row takes one interop position beyond its
                    // paragraphs.
                    if (!skipElement && element is TableRow)
                        if (_currentFieldResult != null)
                            _currentFieldResult.CandidateIndex++;
                        else
                            _currentIndex++;
                }

                /// <summary>
                /// We need to determine which result of the if field is valid. 
                /// If none of them is valid, then we select the one with more paragraphs.
                /// </summary>
                private void ProcessEndIfField()
                {
                    // Chooses one branch. A branch matches when every paragraph's text matches
                    // Word's at its index. If both match, the first branch wins.
                    var sb = new StringBuilder();
                    //check in both fieldResult and find the matched result
                    var trueFieldResultMatch = ParagraphMatch(_trueFieldResult);
                    //try the other candidates
                    var falseFieldResultMatch = ParagraphMatch(_falseFieldResult);
                    // When neither matches, the branch with more paragraphs is taken, with ties
                    // going to the first; e.g. 2 against 3 paragraphs selects the second.
                    if (!falseFieldResultMatch && !trueFieldResultMatch)
                    {
                        //if both of these two fail, we select the result with more paragraphs
                        trueFieldResultMatch = _trueFieldResult.ParagraphIndexMap.Count >= _falseFieldResult.ParagraphIndexMap.Count;
                    }
                    ProcessIfFieldResult(trueFieldResultMatch);
                }
                /// <summary>
                /// An empty branch has nothing to fail on, so it counts as a match.
                /// </summary>
                bool ParagraphMatch(FieldResult fieldresult)
                {
                    foreach (var kv in fieldresult.ParagraphIndexMap)
                        if (TextMatch(kv.Key, kv.Value) == false) return false;
                    return true;
                }
                /// <summary>
                /// Get the index-th string from the interop range, then compare it with the current branch string, if the result is true, then we select this branch
                /// </summary>
                /// <param name="para"></param>
                /// <param name="index"></param>
                /// <returns></returns>
                bool TextMatch(Paragraph para, int index)
                {
                    // An index beyond the interop list never matches.
                    if (index < _interopParas.Count)
                    {
                        var innertext = para.InnerText.Trim();
                        var interoptext = _interopParas[index].Range.Text.Trim().Replace("\r\u0007", String.Empty).Trim();
                        // True when the trimmed texts are equal after removing cell-end marks,
                        // when the Open XML text is exactly a quote followed by a space, or when
                        // an empty paragraph faces a bare BEL in Word.
                        if (!(para.InnerText.Trim() != _interopParas[index].Range.Text.Trim().Replace("\r\a", String.Empty).Trim() && para.InnerText != "\" ") || (para.InnerText == "" && interoptext == "\a")) return true;
                        else return false;
                    }
                    else return false;
                }

                private void ProcessIfFieldResult(bool trueSelected)
                {
                    // The chosen branch's paragraphs join the main map. Paragraphs already mapped
                    // keep their existing index.
                    var fsr = trueSelected ? _trueFieldResult : _falseFieldResult;
                    var opposite = trueSelected ? _falseFieldResult : _trueFieldResult;
                    foreach (var kv in fsr.ParagraphIndexMap)
                    {
                        if (ParagraphIndexMap.ContainsKey(kv.Key))
                        {
                            var orindex = ParagraphIndexMap[kv.Key];
                        }
                        else
                            ParagraphIndexMap.Add(kv.Key, kv.Value);
                    }
                    // Advances by the chosen branch's count; e.g. _currentIndex 7 with a
                    // three-paragraph branch numbered 7 to 9 moves to 10.
                    _currentIndex += fsr.CandidateIndex;
                    foreach (var para in opposite.ParagraphIndexMap.Keys)
                        RejectedFieldParagraphSet.Add(para);
                    // Both collectors are reset and alignment checking is re-armed for the next
                    // top-level table.
                    _trueFieldResult.Clear();
                    _falseFieldResult.Clear();
                    _currentFieldResult = null;
                    _desyncCheck = true;
                    _outOfTableHit = false;
                    
                }

                /// <summary>
                /// Checks that the paragraph just mapped lines up with the first paragraph of a
                /// top-level table in Word. If not, it searches nearby and shifts every collected
                /// mapping by the offset found.
                /// </summary>
                private void DesynchCheck()
                {
                    var para = _desyncCheckList.Last();
                    if (ParagraphMatch(para, ParagraphIndexMap[para])) return;
                    int offset = 0;
                    // Offsets 1 to 5 are tried, +i before -i at each step. For example, a
                    // paragraph mapped to 10 that matches at 12 gives offset +2.
                    for (int i = 1; i < 6; i++)
                    {
                        if (ParagraphMatch(para, ParagraphIndexMap[para] + i))
                        {
                            offset = i;
                            break;
                        }
                        else if (ParagraphMatch(para, ParagraphIndexMap[para] - i))
                        {
                            offset = -i;
                            break;
                        }
                    }
                    // When no offset within 5 matches, the mappings stay as they are.
                    if (offset != 0)
                    {
                        foreach (var p in _desyncCheckList)
                            ParagraphIndexMap[p] += offset;
                        _currentIndex += offset;
                    }
                }

                /// <summary>
                /// we compare paragraph and table first, then other element
                /// </summary>
                /// <param name="para"></param>
                /// <param name="index"></param>
                /// <returns></returns>
                bool ParagraphMatch(Paragraph para, int index)
                {
                    return ParagraphMatch(index) && TextMatch(para, index);
                }

                /// <summary>
                /// True only when the interop paragraph at index is the first paragraph of a table
                /// that is not nested in another table.
                /// </summary>
                bool ParagraphMatch(int index)
                {
                    if (index < 0 || index >= _interopParas.Count) return false;
                    var iop = _interopParas[index];
                    //a paragraph within a table that forbid row to split will be located before the starting paragraph of this table
                    //so there is no way we can check it in openxml table paragraph.
                    //we'll stick with the original method instead
                    if (iop.Range.TableNestedLevel() != 1)
                        return false;
                    // Tables[1] is the innermost table around the paragraph, and Paragraphs[1] is
                    // that table's first paragraph.
                    var table = iop.Range.Tables[1];
                    var tpara = table.Range.Paragraphs[1];
                    var matchTableFirstPara = (iop.Range.Start == tpara.Range.Start);
                    return matchTableFirstPara;
                }

                /// <summary>
                /// True for elements that have a Picture, Drawing or VML Shape ancestor.
                /// </summary>
                bool SkipElement(OpenXmlElement el)
                {
                    return
                        (el.Ancestors<DocumentFormat.OpenXml.Wordprocessing.Picture>().Any() ||
                         el.Ancestors<DocumentFormat.OpenXml.Wordprocessing.Drawing>().Any()) ||
                        el.Ancestors<DocumentFormat.OpenXml.Vml.Shape>().Any();
                }

                /// <summary>
                /// Collects one branch of an IF field. CandidateIndex counts the interop positions
                /// the branch has used so far.
                /// </summary>
                class FieldResult
                {
                    public FieldResult()
                    {
                        ParagraphIndexMap = new Dictionary<Paragraph, int>();
                    }

                    public void Clear()
                    {
                        this.ParagraphIndexMap.Clear();
                        CandidateIndex = 0;
                    }

                    public void AddParagraph(Paragraph para, int baseIndex)
                    {
                        // Numbers paragraphs from the base, e.g. base 7 gives 7, 8, 9 for three
                        // paragraphs; row ends in between also bump CandidateIndex.
                        ParagraphIndexMap.Add(para, baseIndex + CandidateIndex++);
                    }

                    public Dictionary<Paragraph, int> ParagraphIndexMap { get; private set; }

                    public int CandidateIndex { get; set; }
                }
            }
        }
    }
}
