/*
 * Reads a Word range into the store's document tree by turning it into an OpenXML package, walking
 * its body, and then binding the resulting elements back to live Word paragraphs, tags, target
 * markers and saved image files. Scan drives the sequence. The inherited ProcessDocument fills
 * _elementParagraphs, and AddTagging, the bookmark mapping and the target visuals then read that
 * list. For block content, the nested BlockContentParser walks each block's OpenXML subtree depth
 * first. It hands every element to a parser matched by type, whose start and end hooks push and
 * pop items on a shared ParserState, building a small content tree that is later written as XML.
 * One ParserParameters instance is shared by the reader and all block parses; SaveImages and
 * ResolveBookmarkReferences complete the hyperlinks, bookmark names, image items and reference
 * items it gathers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Xml;

using Microsoft.Office.Interop.Word;

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Drawing;
using DocumentFormat.OpenXml.Drawing.Pictures;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml.Vml;
using DocumentFormat.OpenXml.Vml.Office;

using Body = DocumentFormat.OpenXml.Wordprocessing.Body;
using Hyperlink = DocumentFormat.OpenXml.Wordprocessing.Hyperlink;
using ImageData = DocumentFormat.OpenXml.Vml.ImageData;
using Paragraph = DocumentFormat.OpenXml.Wordprocessing.Paragraph;
using ParagraphProperties = DocumentFormat.OpenXml.Wordprocessing.ParagraphProperties;
using Run = DocumentFormat.OpenXml.Wordprocessing.Run;
using RunProperties = DocumentFormat.OpenXml.Wordprocessing.RunProperties;
using Table = DocumentFormat.OpenXml.Wordprocessing.Table;
using TableCell = DocumentFormat.OpenXml.Wordprocessing.TableCell;
using TableCellProperties = DocumentFormat.OpenXml.Wordprocessing.TableCellProperties;
using TableProperties = DocumentFormat.OpenXml.Wordprocessing.TableProperties;
using TableRow = DocumentFormat.OpenXml.Wordprocessing.TableRow;
using TableRowProperties = DocumentFormat.OpenXml.Wordprocessing.TableRowProperties;

using Path = System.IO.Path;
using Color = System.Drawing.Color;
using Rectangle = System.Drawing.Rectangle;

using FSProDocument = TorlaRio.FSPro.Store.FSProDocument;
using ISerializableElement = TorlaRio.FSPro.Store.ISerializableElement;
using DocElement = TorlaRio.FSPro.Store.DocElement;
using DocParentElement = TorlaRio.FSPro.Store.DocParentElement;
using Block = TorlaRio.FSPro.Store.FSProDocument.Block;
using ContinuedElement = TorlaRio.FSPro.Store.FSProDocument.ContinuedElement;
using IExtraInfoItem = TorlaRio.FSPro.Store.IExtraInfoItem;
using ISizedItem = TorlaRio.FSPro.Store.ISizedItem;
using Map = TorlaRio.FSPro.Store.FSProDocument.Map;
using Table_Res = TorlaRio.FSPro.Store.FSProDocument.Table;

using DocReaderTarget = TorlaRio.FSPro.Domain.ITargetManager;

using TableType = TorlaRio.FSPro.Enums.TableType;
using StyleNames = TorlaRio.FSPro.Domain.StyleNames;

using TorlaRio.FSPro;
using TorlaRio.FSPro.Word.Helpers;
using TorlaRio.FSPro.Word;
using TorlaRio.FSPro.Domain;
using TorlaRio.FSPro.Store;
using TorlaRio.Core.Helpers;
using TorlaRio.Core;
using TorlaRio.Core.Store;
using TorlaRio.Core.UI;


namespace TorlaRio.FSPro.Word.Domain
{
    /// <summary>
    /// Holds the target manager and filter given at construction and one ParserParameters instance
    /// kept for the life of the reader, so the dictionaries it carries are not emptied between
    /// calls to Scan. Each scan resets the element paragraph list and the table map, and also the
    /// block parser when block content is parsed.
    /// </summary>
    public class DocXmlReader : OpenXmlDocReader
    {
        #region public static methods
        /// <summary>
        /// Static and public, so one list serves every reader. It is replaced by an empty list each
        /// time a BlockContentParser is constructed, and then gains each distinct custom table name
        /// that BookmarkStartParser finds.
        /// </summary>
        public static List<string> _customTableList;

        /// <summary>
        /// Marks a text value that stands for a single symbol character. SymbolParser emits this
        /// prefix followed by the symbol, and BlockContentItem.WriteToXml writes only the last
        /// character of such a value, as a character entity, instead of the whole string.
        /// </summary>
        private const string _SymbolPrefix = "µ§&,$*==|";
        /// <summary>
        /// Debug dumps of the OpenXML tree are written here only when the folder already exists;
        /// nothing in this class creates it.
        /// </summary>
        private const string _DumpPath = "c:\\temp\\im-dump-4645";
        /// <summary>
        /// Names each dump file by the current time to the millisecond. The writers open in append
        /// mode, so dumps made within the same millisecond end up in one file.
        /// </summary>
        private const string _DateTimeFormat = "yyyyMMdd-HHmmssfff";
        /// <summary>
        /// English Metric Units per inch. A pixel size is EMU times resolution divided by this
        /// value, so 1828800 EMU at 96 dpi gives 192 pixels.
        /// </summary>
        private const long _EmuPerInch = 914400L;
        private const string XmlPath = "c:\\temp\\XML";

        private static List<string> _supportedMetafileFormats;
        private static Dictionary<string, ImageFormat> _imageFormatMap;
        private static HashSet<string> _unsupportedImageFormat;

        private DocReaderTarget _targetManager;
        private TorlaRio.FSPro.Domain.ITargetFilter _targetFilter;
        private ParserParameters _parserParameters = new ParserParameters();
        private string DateTimeFormat = DateTime.Now.ToString("yyyyMMdd-HHmmssfff");

        /// <summary>
        /// Fills the image lookup tables once per process. _unsupportedImageFormat holds lower-case
        /// extensions that set HasUnsupportedImages, and _imageFormatMap maps lower-case extensions
        /// to the GDI+ format used when saving. The two overlap: a .gif or .tif part is saved in
        /// its own format and still marks the document as having unsupported images.
        /// </summary>
        static DocXmlReader()
        {
            _supportedMetafileFormats = new List<string>() { "image/x-emf" };
            _unsupportedImageFormat = new HashSet<string>() { ".bmp", ".emz", ".eps", ".fpix", ".fpx", ".gif", ".pdf", ".pict", ".pct", ".pntg", ".psd", ".qtif", ".sgi", ".tga", ".tpic", ".tiff", ".tif", ".wmf", ".wmz" };
            _imageFormatMap = new Dictionary<string, ImageFormat>();
            _imageFormatMap.Add(".png", ImageFormat.Png);
            _imageFormatMap.Add(".gif", ImageFormat.Gif);
            _imageFormatMap.Add(".jpg", ImageFormat.Jpeg);
            _imageFormatMap.Add(".jpeg", ImageFormat.Jpeg);
            _imageFormatMap.Add(".tif", ImageFormat.Tiff);
            _imageFormatMap.Add(".tiff", ImageFormat.Tiff);
        }

        /// <summary>
        /// Resolved on every access from the store registry's local TempImages folder. Scan creates
        /// a fresh subfolder under it for each scan.
        /// </summary>
        public static string TempImageFolder { get { return StoreRegistry.FolderOf(StoreLocation.Local, "TempImages"); } }
        /// <summary>
        /// Empties the folder and everything under it. Any exception is logged through
        /// LogHelper.Error and swallowed, so callers carry on even when clearing fails.
        /// </summary>
        public static void CleanTempImageFolder()
        {
            try
            {
                IOHelper.EmptyRecursiveDirectory(TempImageFolder);
            }
            catch (Exception ex)
            {
                LogHelper.Error("Cannot Clean Temp Folder", ex, true);
            }

        }
        #endregion

        #region public methods
        /// <summary>
        /// LimitedValidation is copied from Globals once here, so later changes to the global value
        /// do not reach this reader. The TargetsChanged subscription lets removals and resets of
        /// targets rebuild the outline's target visuals.
        /// </summary>
        public DocXmlReader(DocReaderTarget targetManager, TorlaRio.FSPro.Domain.ITargetFilter targetFilter)
        {
            LimitedValidation = Globals.LimitedValidation;
            _targetManager = targetManager;
            _targetFilter = targetFilter;
            _targetManager.TargetsChanged += _targetManager_TargetsChanged;
        }

        /// <summary>
        /// Only Remove and Reset trigger a rebuild; added, replaced or moved targets leave the
        /// visuals as they are. The rebuild runs on the active document's outline, not on the
        /// document last passed to Scan.
        /// </summary>
        private void _targetManager_TargetsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Reset)
                AddTargetsVisuals(DocManager.Active.Outline);
        }

        private static void LogTiming(string s)
        {
            LogHelper.Timing(s);
        }

        /// <summary>
        /// Reads the range through OpenXML and builds the element tree under doc. The order
        /// matters. Content is processed first, which fills _elementParagraphs. Tagging then binds
        /// paragraphs and tags. When block content is parsed, bookmark mapping and reference
        /// resolution come next, and images last. Image saving needs the ExternalItems and
        /// BlockImageMap collections that parsing fills. Given where, the elements of the range go
        /// under it instead of under doc.
        /// </summary>
        public void Scan(Range rng, FSProDocument doc, bool parseBlockContent, DocParentElement where = null)
        {
            LogTiming("DocXmlReader Start Scanning");
            // Both collections are rebuilt for every scan. ProcessDocument fills
            // _elementParagraphs, and every later step of this method reads that list.
            _elementParagraphs = new List<ElementParagraph>();
            tableMap = new Dictionary<DocumentFormat.OpenXml.Wordprocessing.Table, TorlaRio.FSPro.Store.FSProDocument.Table>();

            // The package stays open for the whole using block because SaveImages and
            // CheckUnsupportedImages read its image parts. The temporary XML folder is cleaned
            // only after the package has been disposed.
            using (WordprocessingDocument doc_x = OpenXmlHelper.CreateWordprocessingDocument(rng, parseBlockContent, false))
            {
                LogTiming("DocXmlReader Retrieved OpenXML Document");
                Body body = GetRevisedBody(doc_x.MainDocumentPart.Document.Body);

               // The same style map is stored on the reader and on the shared parser parameters,
               // so the base class and the block parsers resolve style names against one table.
               _parserParameters.StyleNameMap = _styleNameMap = PureOpenXmlHelper.CreateStyleMap(doc_x.MainDocumentPart.StyleDefinitionsPart);

                // Every body element before the first paragraph with a top-level heading style is
                // collected here and removed in a second loop, because removing elements while
                // enumerating body.Elements() would break the enumeration. A body of [normal
                // paragraph, table, heading paragraph, ...] loses its first two elements. A body
                // with no such heading loses all of them.
                List<OpenXmlElement> skipped = new List<OpenXmlElement>();

                foreach (OpenXmlElement element in body.Elements())
                {
                    Paragraph p = element as Paragraph;
                    if (p != null && TopLevelHeadings.Contains(GetParagraphStyle(p)))
                        break;

                    skipped.Add(element);
                }

                foreach (OpenXmlElement element in skipped)
                    element.Remove();

                if (parseBlockContent)
                {
                    // Maps each relationship id to its target, so HyperlinkParser and
                    // HyperlinkOnClickParser can turn r:id attributes into addresses. If
                    // Uri.ToString throws, the URI's original string is stored instead.
                    foreach (HyperlinkRelationship relationship in doc_x.MainDocumentPart.HyperlinkRelationships)
                    {
                        try
                        {
                            _parserParameters.Hyperlinks.Add(relationship.Id, relationship.Uri.ToString());
                        }
                        catch (Exception ex)
                        {
                            _parserParameters.Hyperlinks.Add(relationship.Id, relationship.Uri.OriginalString);
                        }
                    }
                    // Constructing the parser also resets the static custom table list.
                    _blockParser = new BlockContentParser(_parserParameters);
                    // First dump: the body as it stands before any processing.
                    if (Directory.Exists(_DumpPath))
                    {
                        TextWriter dump = new StreamWriter(string.Format("{0}\\fsprodoc-{1}.xml", _DumpPath, DateTime.Now.ToString(_DateTimeFormat)), true);
                        DumpElement(dump, body, 0);
                        dump.Close();
                        dump.Dispose();
                    }
                }

                // The top of the stack is the parent that new elements attach to. That is the
                // document alone, or where, pushed above it, when a target parent is given.
                Stack<DocParentElement> parents = new Stack<DocParentElement>();
                parents.Push(doc);
                if (where != null)
                    parents.Push(where);
                // The mapper links the OpenXML paragraphs of this body to the interop paragraphs
                // of rng. AddTagging depends on it to find the Word paragraph of each element.
                _paragraphMapper = OpenXmlHelper.CreateParagraphMapper(rng, body);

                // ProcessDocument runs first because AddTagging and the bookmark mapping below
                // both walk the _elementParagraphs list that it fills.
                ProcessDocument(body, parents, parseBlockContent);
                AddTagging(rng, body);
                // Target visuals are computed only while the target manager is enabled; otherwise
                // no visuals are touched here.
                if (_targetManager.Enabled)
                {
                    AddTargetsVisuals(doc);
                }
                if (parseBlockContent)
                {
                    // Second dump, after processing. It writes the body again, then writes each
                    // paragraph that was bound to an element into a further file, or into the same
                    // one when the time stamp has not moved on.
                    if (Directory.Exists(_DumpPath))
                    {
                        TextWriter dump = new StreamWriter(string.Format("{0}\\fsprodoc-{1}.xml", _DumpPath, DateTime.Now.ToString(_DateTimeFormat)), true);
                        DumpElement(dump, body, 0);
                        dump.Close();
                        dump.Dispose();
                        dump = new StreamWriter(string.Format("{0}\\fsprodoc-{1}.xml", _DumpPath, DateTime.Now.ToString(_DateTimeFormat)), true);
                        foreach (ElementParagraph item in _elementParagraphs)
                            DumpElement(dump, item.Paragraph, 0);
                        dump.WriteLine();
                        dump.WriteLine();
                        dump.Close();
                        dump.Dispose();
                    }

                    // Each parent element with a Guid claims the bookmarks that start directly in
                    // its paragraph. This must finish before ResolveBookmarkReferences, which
                    // gives every collected REF or anchor reference whose name is in BookmarkMap
                    // the mapped value. Names that BookmarkStartParser already added during
                    // parsing keep that earlier mapping, because MapBookmarks skips existing keys.
                    foreach (ElementParagraph item in _elementParagraphs)
                        if (item.Element is DocParentElement)
                        {
                            string guid = (item.Element as DocParentElement).Guid;
                            if (!string.IsNullOrWhiteSpace(guid))
                                MapBookmarks(guid, item.Paragraph);
                        }

                    (_blockParser as BlockContentParser).ResolveBookmarkReferences();
                    string tempFolder;
                    // A new GUID-named subfolder per scan keeps the image files of different scans
                    // apart. doc.Images records it as the temporary folder.
                    doc.Images.TemporaryFolder = tempFolder = System.IO.Path.Combine(TempImageFolder,  Guid.NewGuid().ToString());
                    string tempImageFolder = tempFolder;
                    Directory.CreateDirectory(tempImageFolder); 
                    List<string> leafNames = new List<string>();
                    // Images are saved last because SaveImages looks up, for each image part, the
                    // items that ExternalItems and BlockImageMap collected during parsing, and
                    // writes the resulting file paths into them.
                    SaveImages(tempImageFolder, doc.Images.InFolder, doc_x, leafNames);
                    doc.Images.LeafNames = leafNames;
                    // The check covers every image part in the package, whether or not any parsed
                    // item refers to it.
                    doc.Images.HasUnsupportedImages = CheckUnsupportedImages(doc_x);
                }
            }
            OpenXmlHelper.CleanTemporaryXmlFolder();

            LogTiming("DocXmlReader End Scanning");
        }
        /// <summary>
        /// Works in two passes. AddTargetsVisualsRecursive first clears all visuals, sets the leaf
        /// visuals and collects the expandable parents in pre-order. The parents are then processed
        /// in reverse of that order, so each parent's child parents are finished before the parent
        /// itself summarises them.
        /// </summary>
        private void AddTargetsVisuals(FSProDocument doc)
        {
            var collectedParents = new List<DocParentElement>();
            AddTargetsVisualsRecursive(doc, collectedParents);
            for (int i = collectedParents.Count - 1; i >= 0; i--)
            {
                var par = collectedParents[i];
                // Counts, for each target id seen on any child, how many of the children's markers
                // for that id are opaque.
                var targetIdCount = new Dictionary<Guid, int>();
                foreach (var child in par.Children) 
                {
                    foreach (VisualTarget vt in child.VisualTargets)
                    {
                        if (!targetIdCount.ContainsKey(vt.Target.Id))
                        {
                            targetIdCount.Add(vt.Target.Id, 0);
                        }
                        if (!vt.Transparent)
                        {
                            targetIdCount[vt.Target.Id]++;
                        }
                    }
                }
                ((ObservableCollection<VisualTarget>)par.VisualTargets.SourceCollection).Clear();

                // A parent shows a target as opaque only when the opaque count equals its number
                // of children; otherwise the marker is transparent. With three children, target A
                // opaque on all three gives an opaque A. A opaque on two, or present but
                // transparent on one, gives a transparent A. Ids no longer found among the
                // manager's targets are dropped.
                foreach (var targetId in targetIdCount.Keys.ToList())
                {
                    var visualTarget = new VisualTarget();
                    visualTarget.Target = _targetManager.Targets.Where(t => (t.Id == targetId)).FirstOrDefault();
                    if (visualTarget.Target != null)
                    {
                        if (targetIdCount[targetId] == par.Children.Count())
                        {
                            visualTarget.Transparent = false;
                        }
                        else
                        {
                            visualTarget.Transparent = true;
                        }
                        par.VisualTargets.AddNewItem(visualTarget);
                        par.VisualTargets.CommitNew();
                    }
                }
                // The parent's icon is hidden as soon as any child's icon is hidden, and visible
                // only when every child's icon is visible.
                par.HiddenIconVisibility = par.Children.Where(c => c.HiddenIconVisibility == Visibility.Hidden).Any() ? Visibility.Hidden : Visibility.Visible;
            }
        }

        #endregion

        #region private methods
        /// <summary>
        /// Walks the tree in pre-order. An element counts as a leaf when it is not a parent, or
        /// when it is a parent without children assignable for targets, and only leaves get visuals
        /// from their own assigned target list. Every parent that does have such children is added
        /// to parents before its children are visited, and its visuals stay cleared for
        /// AddTargetsVisuals to fill.
        /// </summary>
        private void AddTargetsVisualsRecursive(DocElement element, List<DocParentElement> parents)
        {
            var par = element as DocParentElement;
            var leaf = (par == null);
            ((ObservableCollection<VisualTarget>)element.VisualTargets.SourceCollection).Clear();
            if (par != null && !par.HasAssignableForTargetsChildren)
            {
                leaf = true;
            }
            var selectedTargetIds = _targetFilter.SelectedTargets;
            if (leaf)
            {
                // The icon starts visible and becomes hidden when the element has no target list,
                // when the list is empty, when no target is selected in the filter, or when one of
                // the element's targets is selected. With targets {A, B}, selection {C} leaves it
                // visible, while selection {B} and an empty selection both hide it. Ids missing
                // from the manager add no marker and change nothing here.
                var hasNonTransparentTargets = true;
                if (element.AssignedTargetsListId != null)
                {
                    var targetIds = _targetManager.GetTargetsFromList(element.AssignedTargetsListId);
                    if (targetIds.Count == 0)
                    {
                        hasNonTransparentTargets = false;
                    }
                    foreach (Guid targetId in targetIds)
                    {
                        var visTarget = new VisualTarget();
                        visTarget.Target = _targetManager.Targets.Where(t => t.Id == targetId).FirstOrDefault();
                        if (visTarget.Target != null)
                        {
                            visTarget.Transparent = false;
                            element.VisualTargets.AddNewItem(visTarget);
                            element.VisualTargets.CommitNew();
                            if (selectedTargetIds.Count == 0)
                            {
                                hasNonTransparentTargets = false;
                            }
                            else if (element.VisualTargets.SourceCollection.OfType<VisualTarget>()
                                .Where(t => selectedTargetIds.Contains(t.Target.Id))
                                .Any())
                            {
                                hasNonTransparentTargets = false;
                            }
                        }
                    }
                }
                else
                {
                    hasNonTransparentTargets = false;
                }
                element.HiddenIconVisibility = hasNonTransparentTargets ? Visibility.Visible : Visibility.Hidden;
                // A parent treated as a leaf passes its visibility on to each of its children,
                // which the walk does not visit on their own.
                if (par != null && par.HasChildren && !par.HasAssignableForTargetsChildren)
                {
                    foreach (var child in par.Children)
                    {
                        child.HiddenIconVisibility = element.HiddenIconVisibility;
                    }
                }
            }
            // Only parents with assignable children are recorded and descended into.
            if (par != null && par.HasAssignableForTargetsChildren)
            {
                parents.Add(par);
                foreach (var child in par.Children)
                {
                    AddTargetsVisualsRecursive(child, parents);
                }
            }
        }

        /// <summary>
        /// Writes one line per descendant: indent, type name, inner XML. The alignment width is
        /// spaces minus 100, which is negative, so the name is left-aligned and padded. At level 1
        /// the format is {0}{1,-96}{2}, and at level 0 it is {0}{1,-100}{2}. Beyond level 25 the
        /// width turns positive and names become right-aligned.
        /// </summary>
        private static void DumpElement(TextWriter tw, OpenXmlElement element, int level)
        {
            int spaces = level * 4;
            string indent = new string(' ', spaces);
            string format = string.Format("{{0}}{{1,{0}}}{{2}}", spaces - 100);
            foreach (OpenXmlElement child in element.Elements())
            {
                tw.WriteLine(string.Format(format, indent, child.GetType().Name, child.InnerXml));
                DumpElement(tw, child, level + 1);
            }
        }

        /// <summary>
        /// Only direct children of the paragraph are examined, so bookmarks nested inside runs or
        /// hyperlinks are not seen here. Blank names are skipped, and the first mapping of a name
        /// is kept.
        /// </summary>
        private void MapBookmarks(string guid, OpenXmlElement element)
        {
            foreach (OpenXmlElement e in element)
            {
                if (e is BookmarkStart)
                {
                    BookmarkStart bs = e as BookmarkStart;
                    if (!string.IsNullOrWhiteSpace((string)(bs.Name)) && !_parserParameters.BookmarkMap.ContainsKey(bs.Name))
                        _parserParameters.BookmarkMap.Add(bs.Name.Value, guid);
                }
            }

        }

        /// <summary>
        /// The extension is taken from the last segment of the part URI and lowered before the
        /// lookup. The first match returns true, and a package without image parts gives false.
        /// </summary>
        private bool CheckUnsupportedImages(WordprocessingDocument doc)
        {
            
            foreach (ImagePart imagePart in doc.MainDocumentPart.ImageParts)
            {
                string imageUrl = imagePart.Uri.ToString();
                string[] urlparts = imageUrl.Split('/');
                string relativeImageFileName = urlparts[urlparts.Length - 1];
                string extension = Path.GetExtension(relativeImageFileName);
                if (_unsupportedImageFormat.Contains(extension.ToLower()))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Copies the metafile part to a file named after the part, renders it to a PNG next to it
        /// at the given width and height with colour depth 3, and returns the PNG path. The finally
        /// block deletes the copied metafile whether or not rendering succeeded, while the PNG
        /// stays for the caller.
        /// </summary>
        private string SaveEmbeddedMetafile(WordprocessingDocument wd, ImagePart imagePart, string tempImageFolder, int width, int height)
        {
            string embeddedImageId = wd.MainDocumentPart.GetIdOfPart(imagePart);
            List<string> fileNames = new List<string>();
            try
            {
                string[] urlparts = imagePart.Uri.ToString().Split('/');
                string imgFileName = urlparts[urlparts.Length - 1];
                string metafilePath = Path.Combine(tempImageFolder, imgFileName);
                fileNames.Add(metafilePath);
                using (var fileMetaStream = new FileStream(metafilePath, FileMode.Create))
                {
                    System.IO.Stream stream = imagePart.GetStream();
                    stream.Position = 0;
                    stream.CopyTo(fileMetaStream);
                }
                string pngFileName = Path.ChangeExtension(metafilePath, "png");
                int colorDepth = 3;
                ImgHelper.RenderEnhancedMetaFile(metafilePath, pngFileName, ImageFormat.Png, colorDepth, width, height);
                return pngFileName;
            }
            finally
            {
                foreach (string fileName in fileNames)
                {
                    try
                    {
                        if (File.Exists(fileName))
                        {
                            File.Delete(fileName);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error("Trying to delete emf file", ex, true);
                    }
                }
            }
        }

        /// <summary>
        /// For each image part, collects every item that refers to it by relationship id: parsed
        /// images from ExternalItems and blocks from BlockImageMap. Parts that no item refers to
        /// are not written. Metafiles go through SaveEmbeddedMetafile; other parts are decoded once
        /// and saved per item, at native size or scaled to the item's extent.
        /// </summary>
        private void SaveImages(string tempFolder, string relativePath, WordprocessingDocument doc, List<string> leafNames)
        {
            foreach (ImagePart ip in doc.MainDocumentPart.ImageParts)
            {
                string fileName = ip.Uri.ToString();
                string id = doc.MainDocumentPart.GetIdOfPart(ip);

                List<IExtraInfoItem> lii = new List<IExtraInfoItem>();
                if (_parserParameters.ExternalItems.ContainsKey(id))
                    lii.AddRange(_parserParameters.ExternalItems[id]);
                if (BlockImageMap.ContainsKey(id))
                    lii.AddRange(BlockImageMap[id]);

                if (lii.Count > 0)
                {
                    // Metafile parts use only the first referring item, and only if it carries
                    // both a width and a height; otherwise the part is skipped and no item gets a
                    // source. In this branch the PNG's full path, not just its leaf name, goes
                    // into leafNames.
                    if (ip.ContentType.ToLower().Contains("x-emf"))
                    {
                        IExtraInfoItem item = lii.First();
                        ISizedItem sized = (item as ISizedItem);
                        if (sized == null || !sized.Width.HasValue || !sized.Height.HasValue)
                            continue;
                        string outputFile = SaveEmbeddedMetafile(doc, ip, tempFolder, (int)sized.Width.Value, (int)sized.Height.Value);
                        string imagefileName = string.Format("{0}/{1}", relativePath, Path.GetFileName(outputFile));
                        item.ExtraInfo = imagefileName;
                        leafNames.Add(outputFile);

                    }
                    else
                    {
                        // The part is decoded into one bitmap that every referring item below
                        // draws from.
                        Stream stream = ip.GetStream();
                        Bitmap image = new Bitmap(stream);

                        string[] urlparts = fileName.Split('/');
                        string imgFileName = urlparts[urlparts.Length - 1];
                        string exactImage = null;
                        List<ScaledImage> scaledImages = new List<ScaledImage>();
                        bool savedImage = true;

                        // Extensions outside _imageFormatMap are saved as PNG. The lookup is
                        // case-sensitive, so an upper-case extension such as .JPG is also written
                        // as PNG under a .png name.
                        string extension = Path.GetExtension(imgFileName);
                        if (!_imageFormatMap.ContainsKey(extension))
                            extension = ".png";
                        string baseName = Path.GetFileNameWithoutExtension(imgFileName);
                        int sequence = 1;
                        // Each item gets a candidate name of the form base_sequence.ext. Unsized
                        // items share one copy at native size: the first saves it and later ones
                        // reuse its source. Sized items share one copy per distinct width and
                        // height. The sequence advances for every handled item, so reused names
                        // leave gaps: items [unsized, unsized, sized] from image.jpg give
                        // image_1.jpg and image_3.jpg, with the second item pointing at
                        // image_1.jpg.
                        foreach (IExtraInfoItem ext in lii)
                        {
                            imgFileName = string.Format("{0}_{1}{2}", baseName, sequence, extension);
                            string outputFileName = Path.Combine(tempFolder, imgFileName);
                            string imageSrc = string.Format("{0}/{1}", relativePath, imgFileName);
                            ISizedItem sized = ext as ISizedItem;
                            if (sized == null || sized.Width == null || sized.Height == null)
                            {
                                if (exactImage != null)
                                    imageSrc = exactImage;
                                else
                                {
                                    image.Save(outputFileName, _imageFormatMap[extension]);
                                    exactImage = imageSrc;
                                    leafNames.Add(imgFileName);
                                }
                            }
                            else
                            {
                                ScaledImage existingImage = null;
                                foreach (ScaledImage candid in scaledImages)
                                    if (candid.Width == sized.Width.Value && candid.Height == sized.Height.Value)
                                    {
                                        existingImage = candid;
                                        break;
                                    }

                                if (existingImage != null)
                                    imageSrc = existingImage.NameInDocument;
                                else
                                {
                                    // Width and height are EMU extents, turned into pixels at the
                                    // source image's own resolution, so 1828800 by 914400 EMU at
                                    // 96 dpi gives 192 by 96. When either comes out as zero, the
                                    // item is skipped before its source is set and before the
                                    // sequence advances.
                                    int w = Convert.ToInt32((sized.Width.Value * image.HorizontalResolution) / _EmuPerInch);
                                    int h = Convert.ToInt32((sized.Height.Value * image.VerticalResolution) / _EmuPerInch);
                                    if (w == 0 || h == 0)
                                        continue;

                                    // The whole source is drawn into the new size, so the aspect
                                    // ratio follows the requested extent rather than the original.
                                    Bitmap newImage = new Bitmap(w, h);
                                    Graphics g = Graphics.FromImage(newImage);
                                    g.DrawImage(image, new Rectangle(0, 0, w, h));

                                    newImage.Save(outputFileName, _imageFormatMap[extension]);
                                    scaledImages.Add(new ScaledImage(imageSrc, sized.Width.Value, sized.Height.Value));


                                    leafNames.Add(imgFileName);
                                }
                            }
                            // The item now points at a file given relative to relativePath.
                            ext.ExtraInfo = imageSrc;

                            // Clearing the size afterwards removes the width and height attributes
                            // from image items, so the written content carries only the source of
                            // a file that already has the right size.
                            if (sized != null)
                            {
                                sized.Width = null;
                                sized.Height = null;
                            }
                            sequence++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Saves one file that serves every ExternalItems entry for id, then rewrites each item's
        /// size in pixels of that file. The largest requested width and height among the sized
        /// items are taken, with the native EMU size standing in for a missing value. id must be a
        /// key of ExternalItems.
        /// </summary>
        private void SaveOneScaledImage(string tempFolder, string relativePath, List<string> leafNames, string id, Bitmap image, string leafName)
        {
            long width = 0;
            long height = 0;
            long nativeWidth = Convert.ToInt64(image.Width * _EmuPerInch / image.HorizontalResolution);
            long nativeHeight = Convert.ToInt64(image.Height * _EmuPerInch / image.VerticalResolution);
            foreach (IExtraInfoItem ext in _parserParameters.ExternalItems[id])
                if (ext is ISizedItem)
                {
                    ISizedItem sized = ext as ISizedItem;
                    if (!sized.Width.HasValue)
                        width = Math.Max(width, nativeWidth);
                    else
                        width = Math.Max(width, sized.Width.Value);

                    if (!sized.Height.HasValue)
                        height = Math.Max(height, nativeHeight);
                    else
                        height = Math.Max(height, sized.Height.Value);
                }

            // scaleDown is true when both requested extents are smaller than
            // native. Only then is the image redrawn at the reduced size. Otherwise it is saved as
            // it is.
            bool scaleDown = (width < nativeWidth && height < nativeHeight);
            string outputFileName = Path.Combine(tempFolder, leafName);
            leafNames.Add(leafName);
            string relativeFileName = string.Format("{0}/{1}", relativePath, leafName);
            int finalWidth = 0;
            int finalHeight = 0;
            if (scaleDown)
            {
                // The larger of the two ratios is used for both axes, which keeps the aspect ratio
                // and keeps each side at or above its request. Native 100 by 80 pixels at 96 dpi
                // is 952500 by 762000 EMU, and requests of 476250 by 190500 give ratios 0.5 and
                // 0.25, so the file is 50 by 40. The black fill lies beneath the drawn image.
                float scale = Math.Max(((float)width / nativeWidth), ((float)height / nativeHeight));
                SolidBrush _brush = new SolidBrush(Color.Black);
                finalWidth = Convert.ToInt32(image.Width * scale);
                finalHeight = Convert.ToInt32(image.Height * scale);
                Bitmap newImage = new Bitmap(finalWidth, finalHeight);
                Graphics g = Graphics.FromImage(newImage);

                g.FillRectangle(_brush, new RectangleF(0, 0, finalWidth, finalHeight));
                g.DrawImage(image, new Rectangle(0, 0, finalWidth, finalHeight));
                newImage.Save(outputFileName);
            }
            else
            {
                width = nativeWidth;
                height = nativeHeight;
                finalWidth = image.Width;
                finalHeight = image.Height;
                image.Save(outputFileName);
            }

            // Each item's size is mapped from EMU to pixels of the saved file: a value equal to
            // the maximum gets the final size, and others scale in proportion. In the example
            // above, a width of 476250 becomes 50 and one of 238125 becomes 25. Without scaling,
            // width and height were reset to native, so the values are scaled against the native
            // size.
            foreach (IExtraInfoItem ext in _parserParameters.ExternalItems[id])
            {
                ext.ExtraInfo = relativeFileName;
                ISizedItem sized = ext as ISizedItem;
                if (sized != null)
                {
                    if (sized.Width.HasValue)
                        sized.Width = sized.Width == width ? finalWidth : Convert.ToInt32((sized.Width.Value * finalWidth) / width);
                    if (sized.Height.HasValue)
                        sized.Height = sized.Height == height ? finalHeight : Convert.ToInt32((sized.Height.Value * finalHeight) / height);
                }
            }

        }

        /// <summary>
        /// Saves the bitmap unchanged and gives every block mapped to id the relative path. id must
        /// be a key of BlockImageMap.
        /// </summary>
        private void SaveImageForBlock(string tempFolder, string relativePath, List<string> leafNames, string id, Bitmap image, string leafName)
        {
            string outputFileName = Path.Combine(tempFolder, leafName);
            leafNames.Add(leafName);
            string relativeFileName = string.Format("{0}/{1}", relativePath, leafName);

            image.Save(outputFileName);

            foreach (Block block in BlockImageMap[id])
            {
                block.Image = relativeFileName;
            }
        }

        /// <summary>
        /// Binds each element paragraph to its interop paragraph and checks or assigns its tag from
        /// the tag bookmarks. Hidden bookmarks are shown during the pass so that they are
        /// enumerated, then hidden again. The matching walks bookmarks and paragraphs together and
        /// never moves the bookmark index back, so it relies on both being in document order.
        /// </summary>
        private void AddTagging(Range rng, Body root)
        {
            LogTiming("DocXmlReader Start Tagging");
            rng.Bookmarks.ShowHidden = true;
            List<Bookmark> bookmarks = new List<Bookmark>();
            foreach (Bookmark bookmark in rng.Bookmarks)
            {
                if (bookmark.Name.StartsWith(DocTagger.BookmarkPrefix))
                    bookmarks.Add(bookmark);
            }
            LogTiming("DocXmlReader End Getting Bookmarks");

            int bookmarkIndex = 0;
            int count = 0;

            // Each AddStepTime call adds the ticks since the last mark to steps[step] and moves on
            // to the next slot. An iteration that is not skipped makes eight calls, filling slots
            // 1 to 8. Slots 15 and 16 keep the longest and shortest duration of the tag check, the
            // same span that slot 8 accumulates.
            var timing = default(TimingState);
            timing.steps = new long[20];
            timing.step = 1;
            timing.ticks = DateTime.Now.Ticks;
            foreach (ElementParagraph step in _elementParagraphs)
            {
                timing.step = 1;
                timing.ticks = DateTime.Now.Ticks;

                // Paragraphs that the mapper rejects as field paragraphs get no interop binding
                // and no tag.
                if (_paragraphMapper.IsRejectedFieldParagraph(step.Paragraph))
                    continue;

                AddStepTime(ref timing);
                Microsoft.Office.Interop.Word.Paragraph paragraph = (_paragraphMapper as OpenXmlHelper.IParagraphMapper).GetInteropParagraph(step.Paragraph);
                AddStepTime(ref timing);
                step.Element.SetAssociatedPara(paragraph);
                AddStepTime(ref timing);

                // Maps and Blocks can span several paragraphs. Each continuation element carries
                // its OpenXML paragraph in Tag and is bound to its own interop paragraph.
                if (step.Element is Map)
                {
                    Map map = (Map)step.Element;
                    foreach (ContinuedElement elem in map.ContinuedElements)
                    {
                        elem.SetAssociatedPara((_paragraphMapper as OpenXmlHelper.IParagraphMapper).GetInteropParagraph((Paragraph)elem.Tag));
                    }
                }
                else if (step.Element is Block)
                {
                    Block block = (Block)step.Element;
                    foreach (ContinuedElement elem in block.ContinuedElements)
                    {
                        elem.SetAssociatedPara((_paragraphMapper as OpenXmlHelper.IParagraphMapper).GetInteropParagraph((Paragraph)elem.Tag));
                    }
                }
                AddStepTime(ref timing);

                Range paraRange = paragraph.Range;
                // For a table element whose paragraph range holds a table, the tag search uses the
                // range of that table's first paragraph instead.
                if (step.Element is Table_Res && paragraph.Range.Tables.Count > 0)
                    paraRange = paragraph.Range.Tables.First().Range.Paragraphs[1].Range; // I am assuming there will always be a paragraph before a table

                AddStepTime(ref timing);
                int rangeStart = paraRange.Start;
                bool found = false;
                // Advances to the first remaining bookmark that starts at or after this
                // paragraph's range. A COMException with the error code tested below, raised while
                // reading Start, skips that bookmark; any other COM error propagates.
                while (bookmarkIndex < bookmarks.Count && !found)
                {
                    try
                    {
                        if (bookmarks[bookmarkIndex].Start >= rangeStart)
                            found = true;
                        else
                            bookmarkIndex++;
                    }
                    catch (System.Runtime.InteropServices.COMException exc)
                    {
                        if (exc.ErrorCode == -2146822463)
                        {
                            bookmarkIndex++;
                        }
                        else
                        {
                            throw exc;
                        }
                    }
                }
                AddStepTime(ref timing);

                string tag = null;
                // The candidate becomes the tag only if it also ends within the range; otherwise
                // tag stays null. The tag is the bookmark name with DocTagger.BookmarkPrefix
                // removed. The index is not advanced after a match, so the same bookmark is tested
                // again for the next paragraph.
                if (bookmarkIndex < bookmarks.Count &&
                    bookmarks[bookmarkIndex].End <= paraRange.End)
                    tag = bookmarks[bookmarkIndex].Name.Substring(DocTagger.BookmarkPrefix.Length);
                AddStepTime(ref timing);
                // CheckOrSetTag is called only when the step asks for it, and it receives null
                // when no bookmark matched.
                if (step.CheckTag)
                {
                    DocTagger.CheckOrSetTag(paragraph, step.Element, tag);
                }
                timing.steps[15] = Math.Max(timing.steps[15], DateTime.Now.Ticks - timing.ticks);
                timing.steps[16] = timing.steps[16] == 0 ? DateTime.Now.Ticks - timing.ticks : Math.Min(timing.steps[16], DateTime.Now.Ticks - timing.ticks);
                AddStepTime(ref timing);
                count++;
                long iterationTicks = DateTime.Now.Ticks - timing.ticks;
            }

            rng.Bookmarks.ShowHidden = false;
            LogTiming("DocXmlReader End Tagging");
        }
        /// <summary>
        /// timing is passed by ref because TimingState is a struct, and a copy would lose the step
        /// and tick updates.
        /// </summary>
        private static void AddStepTime(ref TimingState timing)
        {
            long stepEndTicks = DateTime.Now.Ticks;
            long[] steps = timing.steps;
            var oldStep = timing.step++;
            steps[oldStep] += stepEndTicks - timing.ticks;
            timing.ticks = stepEndTicks;
        }
        #endregion

        #region nested types
        /// <summary>
        /// Builds the content tree of one block at a time. Parsing state lives in a
        /// BlockParserParameters, which wraps the reader's shared ParserParameters and a
        /// ParserState that ParseBlock replaces for every block. The parser instances themselves
        /// hold nothing between elements.
        /// </summary>
        private class BlockContentParser : OpenXmlDocReader.IBlockContentParser
        {
            /// <summary>
            /// Element names, attribute names and values of the content XML that
            /// BlockContentItem.WriteToXml writes.
            /// </summary>
            private const string _ContentElementName = "content";
            private const string _ImageElementName = "image";
            private const string _SourceAttributeName = "source";
            private const string _WidthAttributeName = "width";
            private const string _HeightAttributeName = "height";
            private const string _HyperlinkElementName = "hyperlink";
            private const string _ReferenceElementName = "reference";
            private const string _AddressAttributeName = "address";
            private const string _ReferencedMapAttributeName = "referencedmap";
            private const string _TableElementName = "table";
            private const string _TypeAttributeName = "type";
            private const string _HeaderRowElementName = "headerrow";
            private const string _SubHeaderRowElementName = "subheaderrow";
            private const string _RowElementName = "row";
            private const string _CellElementName = "cell";
            private const string _ColspanAttributeName = "colspan";
            private const string _RowspanAttributeName = "rowspan";
            private const string _OversizedAttributeName = "oversized";
            private const string _CustomTableAttributeName = "customtable";
            private const string _ParagraphElementName = "paragraph";
            private const string _StyleAttributeName = "style";
            private const string _BookmarkAttributeName = "bookmark";
            private const string _TextElementName = "text";
            private const string _FormatElementName = "format";
            private const string _FormatTypeAttributeName = "formattype";
            private const string _ClearAttributeName = "clear";
            private const string _CssStyleAttributeName = "cssStyle";
            private const string _ListElementName = "list";
            private const string _ListItemElementName = "listitem";
            private const string _NumberedAttributeName = "numbered";
            private const string _TrueValue = "true";
            private const string _FalseValue = "false";
            private const string _IfThenTableTypeValue = "if-then";
            private const string _PartDescriptionTableTypeValue = "part-description";
            private const string _StageDescriptionTableTypeValue = "stage-description";
            private const string _StepActionTableTypeValue = "step-action";
            private const string _PartFunctionTableTypeValue = "part-function";
            private const string _WhenThenTableTypeValue = "when-then";
            private const string _TopicSeepageTableTypeValue = "topic-seepage";
            private const string _CustomTableTypeValue = "custom-table";
            private const string _NormalFormatTypeValue = "normal";
            private const string _BoldFormatTypeValue = "bold";
            private const string _ItalicFormatTypeValue = "italic";
            private const string _UnderlineFormatTypeValue = "underline";
            private const string _StrikeFormatTypeValue = "strike";
            private const string _SubScriptFormatTypeValue = "subscript";
            private const string _SuperScriptFormatTypeValue = "superscript";
            private const string _ReferenceFieldCode = "REF";
            private const string _HyperlinkFieldCode = "HYPERLINK";
            /// <summary>
            /// Marks table bookmarks. It is the first underscore part of the name normally, and the
            /// second when hidden bookmarks are in use.
            /// </summary>
            private const string _BookmarkPrefix = "fs";

            /// <summary>
            /// Shared by every reader. ParseElement takes the first entry whose ParsingType equals
            /// the element's exact runtime type, so subclasses of these OpenXML types are not
            /// matched, and a later entry for the same type would never be reached.
            /// </summary>
            private static List<IParser> _parsers = new List<IParser>()
            {
                new TableParser(),
                new TableRowParser(),
                new TableCellParser(),
                new TablePropertiesParser(),
                new ParagraphParser(),
                new RunParser(),
                new BoldParser(),
                new ItalicParser(),
                new UnderlineParser(),
                new StrikeParser(),
                new VerticalTextAlignmentParser(),
                new TextParser(),
                new GraphicParser(),
                new PictureParser(),
                new ExtentsParser(),
                new HyperlinkParser(),
                new FieldCodeParser(),
                new FieldCharParser(),
                new BookmarkStartParser(),
                new DrawingParser(),
                new HyperlinkOnClickParser(),
                new EmbeddedObjectParser(),
                new SymbolParser()
            };

            private BlockParserParameters _blockParserParameters;

            public BlockContentParser(ParserParameters parserParameters)
            {
                _blockParserParameters = new BlockParserParameters(parserParameters);
                DocXmlReader._customTableList = new List<string>();
            }

            /// <summary>
            /// The block's existing content becomes the root when it is a BlockContentItem;
            /// otherwise a new RootContentItem named content is used, and the block is pointed at
            /// whichever root is current. Only the children of blockXmlElement are parsed, not the
            /// element itself.
            /// </summary>
            public void ParseBlock(OpenXmlElement blockXmlElement, Block blockElement)
            {
                if (Directory.Exists(_DumpPath))
                {
                    TextWriter dump = new StreamWriter(string.Format("{0}\\fsprodoc-{1}.xml", _DumpPath, DateTime.Now.ToString(_DateTimeFormat)), true);
                    DocXmlReader.DumpElement(dump, blockXmlElement, 0);
                    dump.Close();
                    dump.Dispose();
                }
                _blockParserParameters.ParserState = new ParserState(blockElement.BlockContent as BlockContentItem);
                blockElement.BlockContent = _blockParserParameters.ParserState.CurrentItem;
                foreach (OpenXmlElement child in blockXmlElement.ChildElements)
                    ParseElement(child);
            }

            /// <summary>
            /// Gives each collected reference item the value BookmarkMap holds for its bookmark
            /// name, which lands in the item's address attribute. References whose name is absent
            /// get no address, since PushReference sets none.
            /// </summary>
            public void ResolveBookmarkReferences()
            {
                ParserParameters parserParameters = _blockParserParameters.ParserParameters;
                Dictionary<string, string> bookmarkMap = parserParameters.BookmarkMap;
                foreach (KeyValuePair<string, List<IExtraInfoItem>> reference in parserParameters.ReferenceItems)
                {
                    if (bookmarkMap.ContainsKey(reference.Key))
                    {
                        foreach (IExtraInfoItem item in reference.Value)
                            item.ExtraInfo = bookmarkMap[reference.Key];
                    }
                }
            }

            /// <summary>
            /// Works depth first: the start hook runs before the element's children and the end
            /// hook after them. A parser can therefore open an item in StartParsing, let the
            /// descendants fill it, and close it in EndParsing. Children are visited even when no
            /// parser matches the element.
            /// </summary>
            private void ParseElement(OpenXmlElement element)
            {
                IParser parser = null;
                foreach (IParser candidate in _parsers)
                {
                    if (candidate.ParsingType == element.GetType())
                    {
                        parser = candidate;
                        break;
                    }
                }
                if (parser != null)
                    parser.StartParsing(element, _blockParserParameters);
                foreach (OpenXmlElement child in element.ChildElements)
                    ParseElement(child);
                if (parser != null)
                    parser.EndParsing(element, _blockParserParameters);
            }

            /// <summary>
            /// A node of the content tree. It is an element when ElementName is set, and otherwise
            /// a plain text value held in Value.
            /// </summary>
            private class BlockContentItem : ISerializableElement
            {
                public string ElementName { get; protected set; }
                public string Value { get; protected set; }
                protected Dictionary<string, string> Attributes { get; set; }
                public List<BlockContentItem> Children { get; protected set; }

                protected BlockContentItem()
                {
                    Children = new List<BlockContentItem>();
                    Attributes = new Dictionary<string, string>();
                }

                public BlockContentItem CreateNewChildElement(string elementName)
                {
                    BlockContentItem item = new BlockContentItem();
                    item.ElementName = elementName;
                    Children.Add(item);
                    return item;
                }

                public void AddChildElement(BlockContentItem item)
                {
                    Children.Add(item);
                }

                public BlockContentItem CreateNewChildValue(string value)
                {
                    BlockContentItem item = new BlockContentItem();
                    item.Value = value;
                    Children.Add(item);
                    return item;
                }

                /// <summary>
                /// The first value given for a name wins, and later calls with the same name are
                /// ignored. Returns this so that calls can be chained.
                /// </summary>
                public BlockContentItem AppendAttribute(string attName, string attValue)
                {
                    if (!Attributes.ContainsKey(attName))
                        Attributes.Add(attName, attValue);
                    return this;
                }

                /// <summary>
                /// Text nodes are written as strings, except symbol values, where only the last
                /// character is written as a character entity; the SymbolParser's ✔ comes out as
                /// &amp;#x2714;. A reference element also gets a referencedmap attribute when
                /// referencedMapInfo maps its address to a value. Other elements write only their
                /// own attributes.
                /// </summary>
                public void WriteToXml(XmlWriter xmlWriter, Dictionary<string, string> referencedMapInfo)
                {
                    if (string.IsNullOrWhiteSpace(ElementName))
                    {
                        if (Value.StartsWith(_SymbolPrefix))
                            xmlWriter.WriteCharEntity(Value.Last());
                        else
                            xmlWriter.WriteString(Value);
                    }
                    else
                    {
                        xmlWriter.WriteStartElement(ElementName);
                        if (ElementName == _ReferenceElementName && referencedMapInfo != null && referencedMapInfo.Count > 0)
                        {
                            foreach (KeyValuePair<string, string> attribute in Attributes)
                            {
                                xmlWriter.WriteAttributeString(attribute.Key, attribute.Value);
                            }
                            if (Attributes != null && Attributes.Count > 0)
                            {
                                string referencedMap = string.Empty;
                                if (referencedMapInfo.TryGetValue(Attributes[_AddressAttributeName], out referencedMap))
                                {
                                    xmlWriter.WriteAttributeString(_ReferencedMapAttributeName, referencedMap);
                                }
                            }
                        }
                        else
                        {
                            foreach (KeyValuePair<string, string> attribute in Attributes)
                                xmlWriter.WriteAttributeString(attribute.Key, attribute.Value);
                        }
                        foreach (BlockContentItem child in Children)
                            child.WriteToXml(xmlWriter, referencedMapInfo);
                        xmlWriter.WriteEndElement();
                    }
                }

                /// <summary>
                /// The base hook does nothing; RootContentItem overrides it to glue tables.
                /// </summary>
                public virtual void PreProcessElements()
                {
                }
            }

            private class RootContentItem : BlockContentItem
            {
                public RootContentItem()
                {
                    ElementName = _ContentElementName;
                }

                public override void PreProcessElements()
                {
                    GlueTables();
                }

                /// <summary>
                /// Merges runs of top-level tables that share a table id, the first underscore part
                /// of their ExtraInfo, into the first table of the run. Only skippable paragraphs
                /// may stand between them, and those are removed along with the merged table.
                /// Children [table a_1, empty paragraph, table a_2, text paragraph] become [table
                /// a_1 holding both tables' rows, text paragraph]. A table without ExtraInfo, or
                /// any item that is not skippable, ends the run. Removal waits until the loop ends
                /// because Children is being enumerated.
                /// </summary>
                private void GlueTables()
                {
                    string currentTableId = null;
                    TableContentItem mainTable = null;
                    List<BlockContentItem> toRemove = new List<BlockContentItem>();
                    List<BlockContentItem> skippedItems = new List<BlockContentItem>();
                    foreach (BlockContentItem item in Children)
                    {
                        TableContentItem table = item as TableContentItem;
                        if (table != null && table.ExtraInfo != null)
                        {
                            string[] parts = table.ExtraInfo.Split('_');
                            if (currentTableId == parts[0])
                            {
                                GlueTables(mainTable, table);
                                toRemove.Add(table);
                                foreach (BlockContentItem skipped in skippedItems)
                                    toRemove.Add(skipped);
                                skippedItems.Clear();
                            }
                            else
                            {
                                currentTableId = parts[0];
                                mainTable = table;
                                skippedItems.Clear();
                            }
                        }
                        else
                        {
                            if (IsSkippable(item))
                                skippedItems.Add(item);
                            else
                            {
                                currentTableId = null;
                                mainTable = null;
                                skippedItems.Clear();
                            }
                        }
                    }
                    foreach (BlockContentItem item in toRemove)
                        Children.Remove(item);
                }

                /// <summary>
                /// Appends the continuation's row and subheaderrow children to mainTable, or all of
                /// its children when it has none of those. If the former last row and the first
                /// appended row have the same number of cells, the cells are compared pair by pair.
                /// At the first pair whose nested tables glue, the appended first row is removed,
                /// because its content now lives in the former last row. mainTable must already
                /// have a child, and bci at least one.
                /// </summary>
                private void GlueTables(TableContentItem mainTable, TableContentItem bci)
                {
                    BlockContentItem lastRow = mainTable.Children[mainTable.Children.Count - 1];
                    BlockContentItem firstRow = null;
                    foreach (BlockContentItem child in bci.Children)
                    {
                        if (child.ElementName == _RowElementName || child.ElementName == _SubHeaderRowElementName)
                        {
                            mainTable.Children.Add(child);
                            if (firstRow == null)
                                firstRow = child;
                        }
                    }
                    if (firstRow == null)
                    {
                        foreach (BlockContentItem child in bci.Children)
                        {
                            mainTable.Children.Add(child);
                            if (firstRow == null)
                                firstRow = child;
                        }
                    }
                    if (lastRow.Children.Count != firstRow.Children.Count)
                        return;
                    for (int i = 0; i < lastRow.Children.Count; i++)
                    {
                        BlockContentItem endCell = lastRow.Children[i];
                        BlockContentItem startNextCell = firstRow.Children[i];
                        if (GlueTablesInCell(endCell, startNextCell))
                        {
                            mainTable.Children.Remove(firstRow);
                            return;
                        }
                    }
                }

                /// <summary>
                /// Glues only when the end cell ends with a table followed by nothing but skippable
                /// paragraphs, and the next cell begins, after skippable paragraphs, with a table
                /// that has the same table id. The two nested tables are then glued recursively,
                /// the trailing skippable items leave the end cell, and whatever followed the start
                /// table moves into it. Any other shape returns false and changes nothing.
                /// </summary>
                private bool GlueTablesInCell(BlockContentItem endCell, BlockContentItem startNextCell)
                {
                    List<BlockContentItem> trailingItems = new List<BlockContentItem>();
                    List<BlockContentItem> followingItems = new List<BlockContentItem>();
                    TableContentItem endTable = null;
                    for (int i = endCell.Children.Count - 1; i >= 0; i--)
                    {
                        BlockContentItem child = endCell.Children[i];
                        if (IsSkippable(child))
                            trailingItems.Add(child);
                        else
                        {
                            if (child is TableContentItem)
                            {
                                endTable = child as TableContentItem;
                                break;
                            }
                            return false;
                        }
                    }
                    TableContentItem startTable = null;
                    foreach (BlockContentItem child in startNextCell.Children)
                    {
                        if (startTable != null)
                            followingItems.Add(child);
                        else if (child is TableContentItem)
                            startTable = child as TableContentItem;
                        else if (!IsSkippable(child))
                            return false;
                    }
                    bool glued = false;
                    if (endTable != null && startTable != null)
                    {
                        string endInfo = endTable.ExtraInfo;
                        if (endInfo == null)
                            return false;
                        string startInfo = startTable.ExtraInfo;
                        if (startInfo == null)
                            return false;
                        string[] endParts = endInfo.Split('_');
                        string[] startParts = startInfo.Split('_');
                        if (endParts[0] == startParts[0])
                        {
                            GlueTables(endTable, startTable);
                            glued = true;
                        }
                        else
                            return false;
                    }
                    if (glued)
                    {
                        foreach (BlockContentItem item in trailingItems)
                            endCell.Children.Remove(item);
                        foreach (BlockContentItem item in followingItems)
                            endCell.Children.Add(item);
                    }
                    return glued;
                }

                /// <summary>
                /// An item is skippable when it is an empty paragraph, or a paragraph whose only
                /// child is a text element holding nothing but whitespace, either as its single
                /// value child or as its own Value. A paragraph whose text is a single space is
                /// skippable; an item that is not a paragraph never is.
                /// </summary>
                private bool IsSkippable(BlockContentItem item)
                {
                    if (item.ElementName == _ParagraphElementName)
                    {
                        if (item.Children.Count == 0)
                            return true;
                        if (item.Children.Count == 1)
                        {
                            BlockContentItem child = item.Children[0];
                            if (child.ElementName == _TextElementName
                                && ((child.Children.Count == 1 && string.IsNullOrWhiteSpace(child.Children[0].Value))
                                    || (child.Children.Count == 0 && string.IsNullOrWhiteSpace(child.Value))))
                                return true;
                        }
                    }
                    return false;
                }
            }

            /// <summary>
            /// Keeps ExtraInfo in the attribute named by the subclass, so it is written out with
            /// the element. The base constructor reads the element name through an abstract
            /// property, and since both overrides return constants, this works before the subclass
            /// constructors run. The setter replaces an existing value, unlike AppendAttribute.
            /// </summary>
            private abstract class ExtraInfoContentItem : BlockContentItem, IExtraInfoItem
            {
                protected abstract string ExtraInfoAttributeName { get; }
                protected abstract string ExtraInfoElementName { get; }

                public ExtraInfoContentItem()
                {
                    ElementName = ExtraInfoElementName;
                }

                public string ExtraInfo
                {
                    get
                    {
                        if (Attributes.ContainsKey(ExtraInfoAttributeName))
                            return Attributes[ExtraInfoAttributeName];
                        else
                            return null;
                    }
                    set
                    {
                        if (Attributes.ContainsKey(ExtraInfoAttributeName))
                            Attributes[ExtraInfoAttributeName] = value;
                        else
                            Attributes.Add(ExtraInfoAttributeName, value);
                    }
                }
            }

            /// <summary>
            /// An image element whose source attribute first holds the relationship id and, after
            /// SaveImages, a relative file path. Width and Height are mirrored into width and
            /// height attributes.
            /// </summary>
            private class ImageContentItem : ExtraInfoContentItem, IExtraInfoItem, ISizedItem
            {
                private long? _width;
                private long? _height;

                protected override string ExtraInfoElementName { get { return _ImageElementName; } }
                protected override string ExtraInfoAttributeName { get { return _SourceAttributeName; } }

                public long? Width
                {
                    get { return _width; }
                    set
                    {
                        _width = value;
                        AddOrSet(_WidthAttributeName, value);
                    }
                }

                public long? Height
                {
                    get { return _height; }
                    set
                    {
                        _height = value;
                        AddOrSet(_HeightAttributeName, value);
                    }
                }

                /// <summary>
                /// A null value removes an existing attribute. When the attribute is absent, it is
                /// added even for null, holding the empty string that a null long? gives from
                /// ToString.
                /// </summary>
                private void AddOrSet(string attName, long? value)
                {
                    if (Attributes.ContainsKey(attName))
                    {
                        if (!value.HasValue)
                            Attributes.Remove(attName);
                        else
                            Attributes[attName] = value.ToString();
                    }
                    else
                        Attributes.Add(attName, value.ToString());
                }
            }

            /// <summary>
            /// A reference element whose address attribute is filled by ResolveBookmarkReferences.
            /// </summary>
            private class ReferenceContentItem : ExtraInfoContentItem, IExtraInfoItem
            {
                protected override string ExtraInfoElementName { get { return _ReferenceElementName; } }
                protected override string ExtraInfoAttributeName { get { return _AddressAttributeName; } }
            }

            /// <summary>
            /// ExtraInfo is a plain property here, not an attribute, so the table id it holds is
            /// never written out; it serves only the table gluing.
            /// </summary>
            private class TableContentItem : BlockContentItem, IExtraInfoItem
            {
                public TableContentItem()
                {
                    ElementName = _TableElementName;
                }

                public string ExtraInfo { get; set; }
            }

            /// <summary>
            /// Mutable state of one block parse. The current item together with a stack of saved
            /// items models the open elements, and every push must be matched by one pop.
            /// Formatting flags are tri-state: null means the current run did not set that
            /// property, so no format element is written for it.
            /// </summary>
            private class ParserState
            {
                private BlockContentItem _currentItem;
                private TableState _currentTableState;
                private Stack<BlockContentItem> _currentItemStack = new Stack<BlockContentItem>();
                private Stack<TableState> _tableStateStack = new Stack<TableState>();

                public bool? Bold { get; set; }
                public bool? Italic { get; set; }
                public bool? Underline { get; set; }
                public bool? Strike { get; set; }
                public bool? SuperScript { get; set; }
                public bool? SubScript { get; set; }
                public int FormattingCount { get; set; }
                public bool TextActive { get; set; }
                public string Bookmark { get; set; }
                public bool HyperlinkOnDrawing { get; set; }
                public bool NumberedList { get; set; }
                public int CurrentLevel { get; set; }
                public BlockContentItem CurrentItem { get { return _currentItem; } }
                public ISizedItem CurrentSizedItem { get; set; }
                /// <summary>
                /// Holds one bool per hyperlink or field code start, telling the matching close
                /// whether an item was opened.
                /// </summary>
                public Stack<object> ParserStack { get; private set; }
                public TableState CurrentTableState { get { return _currentTableState; } }

                public ParserState(BlockContentItem blockContentItem)
                {
                    _currentItem = blockContentItem ?? new RootContentItem();
                    // The outermost state is a block-table state. Rows and cells reached while it
                    // is current add no row or cell items, and the content of the first cell of
                    // the first row is skipped.
                    _currentTableState = new TableState(true);
                    ParserStack = new Stack<object>();
                }

                /// <summary>
                /// Called at each run start so that one run's formatting does not carry into the
                /// next.
                /// </summary>
                public void CleanFormatState()
                {
                    SuperScript = null;
                    SubScript = null;
                    Strike = null;
                    Underline = null;
                    Italic = null;
                    Bold = null;
                    FormattingCount = 0;
                }

                /// <summary>
                /// Each open list level left one list element on the stack, so popping CurrentLevel
                /// times returns to the item that held the outermost list.
                /// </summary>
                public void CloseCurrentList()
                {
                    for (int i = 0; i < CurrentLevel; i++)
                        PopBlockContentItem();
                    CurrentLevel = 0;
                }

                /// <summary>
                /// Adds a new child under the current item and makes it current, saving the old
                /// one; a matching PopBlockContentItem restores it.
                /// </summary>
                public BlockContentItem CreateBlockContentItem(string elementName)
                {
                    _currentItemStack.Push(_currentItem);
                    _currentItem = _currentItem.CreateNewChildElement(elementName);
                    return _currentItem;
                }

                /// <summary>
                /// For items already attached elsewhere: makes item current without adding it as a
                /// child.
                /// </summary>
                public void SetBlockContentItem(BlockContentItem item)
                {
                    _currentItemStack.Push(_currentItem);
                    _currentItem = item;
                }

                public void PopBlockContentItem()
                {
                    _currentItem = _currentItemStack.Pop();
                }

                /// <summary>
                /// Tables nested inside the block get an ordinary state that does create row and
                /// cell items.
                /// </summary>
                public TableState CreateTableState()
                {
                    _tableStateStack.Push(_currentTableState);
                    _currentTableState = new TableState(false);
                    return _currentTableState;
                }

                public void PopTableState()
                {
                    _currentTableState = _tableStateStack.Pop();
                }
            }

            /// <summary>
            /// Bridges the untyped IParser calls to typed hooks. While the current table state
            /// reports SkipCell, the hooks of parsers with SkipableContent true are suppressed, so
            /// skipped cells produce no text, images or links. The table, row and cell parsers opt
            /// out so that grid bookkeeping continues inside skipped cells. The cast matches
            /// because ParseElement dispatches on the exact type.
            /// </summary>
            private class Parser<T> : IParser where T : class
            {
                protected virtual bool SkipableContent { get { return true; } }

                public Type ParsingType { get { return typeof(T); } }

                public virtual Type Type { get { return GetType(); } }

                public void StartParsing(OpenXmlElement element, BlockParserParameters blockParserParameters)
                {
                    if (!SkipableContent || !blockParserParameters.ParserState.CurrentTableState.SkipCell)
                        StartParsing(element as T, blockParserParameters);
                }

                protected virtual void StartParsing(T element, BlockParserParameters blockParserParameters)
                {
                }

                public void EndParsing(OpenXmlElement element, BlockParserParameters blockParserParameters)
                {
                    if (!SkipableContent || !blockParserParameters.ParserState.CurrentTableState.SkipCell)
                        EndParsing(element as T, blockParserParameters);
                }

                protected virtual void EndParsing(T element, BlockParserParameters blockParserParameters)
                {
                }
            }

            private class TableParser : Parser<Table>
            {
                protected override bool SkipableContent { get { return false; } }

                /// <summary>
                /// Any open list is closed first so that the table is not nested in a list item.
                /// The table item becomes current, and it is marked oversized when it sits inside
                /// the block table beyond its first row. A fresh state for this table then records
                /// the item, so that bookmarks inside can set its id and type.
                /// </summary>
                protected override void StartParsing(Table element, BlockParserParameters blockParserParameters)
                {
                    if (blockParserParameters.ParserState.CurrentLevel > 0)
                    {
                        blockParserParameters.ParserState.CloseCurrentList();
                    }
                    TableState tableState = blockParserParameters.ParserState.CurrentTableState;
                    TableContentItem tableItem = new TableContentItem();
                    blockParserParameters.ParserState.CurrentItem.AddChildElement(tableItem);
                    blockParserParameters.ParserState.SetBlockContentItem(tableItem);
                    if (tableState.IsBlockTable && tableState.RowIndex > 0)
                    {
                        tableItem.AppendAttribute(_OversizedAttributeName, _TrueValue);
                    }
                    blockParserParameters.ParserState.CreateTableState();
                    blockParserParameters.ParserState.CurrentTableState.TableItem = tableItem;
                }

                protected override void EndParsing(Table element, BlockParserParameters blockParserParameters)
                {
                    // Cells still spanning rows when the table ends write their rowspan now. Then
                    // the table state and the table item are popped.
                    foreach (RowSpanInfo rowSpanInfo in blockParserParameters.ParserState.CurrentTableState.RowSpanInfoList)
                        if (rowSpanInfo != null)
                            rowSpanInfo.TransferRowSpan();
                    blockParserParameters.ParserState.PopTableState();
                    blockParserParameters.ParserState.PopBlockContentItem();
                }
            }

            private class TableRowParser : Parser<TableRow>
            {
                protected override bool SkipableContent { get { return false; } }

                /// <summary>
                /// A row starts a new pass over the grid. The row item itself is created later, by
                /// the first paragraph in the row, because its element name depends on that
                /// paragraph's style.
                /// </summary>
                protected override void StartParsing(TableRow element, BlockParserParameters blockParserParameters)
                {
                    base.StartParsing(element, blockParserParameters);
                    blockParserParameters.ParserState.CurrentTableState.NewRow();
                }

                protected override void EndParsing(TableRow element, BlockParserParameters blockParserParameters)
                {
                    // The row item is popped only if a paragraph created one.
                    if (blockParserParameters.ParserState.CurrentTableState.RowItem != null)
                    {
                        blockParserParameters.ParserState.PopBlockContentItem();
                        blockParserParameters.ParserState.CurrentTableState.RowItem = null;
                    }
                    base.EndParsing(element, blockParserParameters);
                }
            }

            private class TableCellParser : Parser<TableCell>
            {
                protected override bool SkipableContent { get { return false; } }

                /// <summary>
                /// Tracks vertical merges per grid column in RowSpanInfoList, indexed by GridStart;
                /// the first row reserves one slot per spanned column. A vMerge without a value, or
                /// with continue, makes this cell part of the one above: no new cell is opened and
                /// the span in that column grows. A cell without vMerge closes any span open in its
                /// column. A restart closes the previous span and opens a new one that the next
                /// cell item binds to. So column 0 with restart, continue, continue, then a plain
                /// cell gives the first cell rowspan 3.
                /// </summary>
                protected override void StartParsing(TableCell element, BlockParserParameters blockParserParameters)
                {
                    base.StartParsing(element, blockParserParameters);
                    bool newCell = true;
                    int colSpan = 1;
                    TableCellProperties properties = element.TableCellProperties;
                    TableState tableState = blockParserParameters.ParserState.CurrentTableState;
                    if (properties != null && properties.GridSpan != null && properties.GridSpan.Val != null)
                        colSpan = element.TableCellProperties.GridSpan.Val.Value;
                    if (tableState.RowIndex == 0)
                    {
                        for (int i = 0; i < colSpan; i++)
                            tableState.RowSpanInfoList.Add(null);
                    }
                    VerticalMerge verticalMerge = properties == null ? null : properties.VerticalMerge;
                    RowSpanInfo rowSpanInfo;
                    if (tableState.GridStart >= 0 && tableState.GridStart < tableState.RowSpanInfoList.Count)
                        rowSpanInfo = tableState.RowSpanInfoList[tableState.GridStart];
                    else
                    {
                        rowSpanInfo = null;
                        // A column one past the first row's width gets a new empty slot; columns
                        // further out get none.
                        if (tableState.GridStart == tableState.RowSpanInfoList.Count)
                            tableState.RowSpanInfoList.Add(null);
                    }
                    if (verticalMerge != null)
                    {
                        if (verticalMerge.Val == null || verticalMerge.Val.Value == MergedCellValues.Continue)
                        {
                            newCell = false;
                            if (rowSpanInfo != null)
                                rowSpanInfo.RowSpan++;
                        }
                    }
                    else if (rowSpanInfo != null)
                    {
                        rowSpanInfo.TransferRowSpan();
                        tableState.RowSpanInfoList[tableState.GridStart] = null;
                    }
                    if (verticalMerge != null && verticalMerge.Val != null && verticalMerge.Val.Value == MergedCellValues.Restart)
                    {
                        if (rowSpanInfo != null)
                            rowSpanInfo.TransferRowSpan();
                        tableState.LastRowSpanInfo = new RowSpanInfo();
                        tableState.RowSpanInfoList[tableState.GridStart] = tableState.LastRowSpanInfo;
                    }
                    if (newCell)
                    {
                        tableState.NewCell();
                        tableState.ColSpan = colSpan;
                    }
                    // With IgnoreTableStyles on, the cell's shading fill is kept as a CSS colour
                    // for the cell item; otherwise no colour is carried.
                    if (blockParserParameters.ParserParameters.IgnoreTableStyles && properties != null && properties.Shading != null)
                    {
                        string fillColor = OpenXmlConversionHelper.GetCssColor(properties.Shading.Fill?.Value);
                        tableState.FillColor = fillColor;
                    }
                    else
                        tableState.FillColor = null;
                    // Continuation cells of a vertical merge set SkipNextCell, so their content is
                    // suppressed through SkipCell. GridStart then moves past all the columns that
                    // this cell spans.
                    tableState.SkipNextCell = !newCell;
                    tableState.GridStart += colSpan;
                }

                /// <summary>
                /// Pops the cell item if one was created, and closes any list still open in the
                /// cell. Both steps pop from the same stack, so together they remove the cell item
                /// and every open list level, whatever order they sit in.
                /// </summary>
                protected override void EndParsing(TableCell element, BlockParserParameters blockParserParameters)
                {
                    if (blockParserParameters.ParserState.CurrentTableState.CellItem != null)
                    {
                        blockParserParameters.ParserState.PopBlockContentItem();
                        blockParserParameters.ParserState.CurrentTableState.CellItem = null;
                    }
                    if (blockParserParameters.ParserState.CurrentLevel > 0)
                    {
                        blockParserParameters.ParserState.CloseCurrentList();
                    }
                    base.EndParsing(element, blockParserParameters);
                }
            }

            /// <summary>
            /// Has no hooks, so table properties add nothing, though their children are still
            /// visited.
            /// </summary>
            private class TablePropertiesParser : Parser<TableProperties>
            {
            }

            private class ParagraphParser : Parser<Paragraph>
            {
                /// <summary>
                /// Bullet and numbered list styles by invariant name, each with its nesting level
                /// from 1 to 3 and whether it is numbered.
                /// </summary>
                private static Dictionary<string, ListStyle> _listStyleMap;

                static ParagraphParser()
                {
                    _listStyleMap = new Dictionary<string, ListStyle>();
                    _listStyleMap.Add(StyleNames.BulletText1.InvariantName, new ListStyle(1, false));
                    _listStyleMap.Add(StyleNames.BulletText2.InvariantName, new ListStyle(2, false));
                    _listStyleMap.Add(StyleNames.BulletText3.InvariantName, new ListStyle(3, false));
                    _listStyleMap.Add(StyleNames.NumberedList1.InvariantName, new ListStyle(1, true));
                    _listStyleMap.Add(StyleNames.NumberedList2.InvariantName, new ListStyle(2, true));
                    _listStyleMap.Add(StyleNames.NumberedList3.InvariantName, new ListStyle(3, true));
                }

                /// <summary>
                /// When the style is not a list style, closes any open list and returns false.
                /// Otherwise it closes the list on a switch between bullets and numbers, then opens
                /// or pops list elements until the nesting matches the style's level, and opens a
                /// listitem for the paragraph. At bullet level 1, a BulletText3 paragraph opens two
                /// list elements, and a following level 1 paragraph pops them again.
                /// </summary>
                private bool HandleList(string styleName, BlockParserParameters blockParserParameters)
                {
                    if (!_listStyleMap.ContainsKey(styleName))
                    {
                        blockParserParameters.ParserState.CloseCurrentList();
                        return false;
                    }

                    ListStyle listStyle = _listStyleMap[styleName];
                    if (listStyle.Numbered != blockParserParameters.ParserState.NumberedList)
                        blockParserParameters.ParserState.CloseCurrentList();
                    blockParserParameters.ParserState.NumberedList = listStyle.Numbered;
                    int levelDelta = listStyle.Level - blockParserParameters.ParserState.CurrentLevel;
                    if (levelDelta > 0)
                    {
                        for (int i = 0; i < levelDelta; i++)
                            blockParserParameters.ParserState.CreateBlockContentItem(_ListElementName).AppendAttribute(_NumberedAttributeName, listStyle.Numbered ? _TrueValue : _FalseValue);
                    }
                    else
                    {
                        for (int i = 0; i < -levelDelta; i++)
                            blockParserParameters.ParserState.PopBlockContentItem();
                    }
                    blockParserParameters.ParserState.CurrentLevel = listStyle.Level;
                    blockParserParameters.ParserState.CreateBlockContentItem(_ListItemElementName);
                    return true;
                }

                /// <summary>
                /// Creates any pending row and cell items before the paragraph's own item. The
                /// first paragraph of a row thus decides whether it is a headerrow, subheaderrow or
                /// row, and the first paragraph of a cell gives it colspan, background and row span
                /// binding.
                /// </summary>
                protected override void StartParsing(Paragraph element, BlockParserParameters blockParserParameters)
                {
                    base.StartParsing(element, blockParserParameters);
                    string styleName = OpenXmlDocReader.GetParagraphStyle(element, blockParserParameters.ParserParameters.StyleNameMap);
                    bool subHeader = styleName == StyleNames.TableSubHeader;
                    TableState tableState = blockParserParameters.ParserState.CurrentTableState;
                    if (tableState.ToCreateRow)
                    {
                        bool headerRow = styleName == StyleNames.TableHeaderText;
                        tableState.RowItem = blockParserParameters.ParserState.CreateBlockContentItem(headerRow ? _HeaderRowElementName : subHeader ? _SubHeaderRowElementName : _RowElementName);
                        tableState.HeaderRow = headerRow;
                        tableState.ToCreateRow = false;
                    }
                    if (tableState.ToCreateCell)
                    {
                        tableState.CellItem = blockParserParameters.ParserState.CreateBlockContentItem(_CellElementName);
                        if (tableState.ColSpan > 1)
                            tableState.CellItem.AppendAttribute(_ColspanAttributeName, tableState.ColSpan.ToString());
                        if (blockParserParameters.ParserParameters.IgnoreTableStyles && tableState.FillColor != null)
                            tableState.CellItem.AppendAttribute(_CssStyleAttributeName, "background-color: " + tableState.FillColor + ";");
                        if (tableState.LastRowSpanInfo != null)
                        {
                            tableState.LastRowSpanInfo.CellItem = tableState.CellItem;
                            tableState.LastRowSpanInfo = null;
                        }
                        tableState.ToCreateCell = false;
                    }

                    // Paragraphs that are not list items get a paragraph item. A style that
                    // differs from the one expected here is written as a style attribute, in lower
                    // case with spaces removed. The expected style is block text in the block
                    // table, table header text in a header row, and table text or table sub-header
                    // elsewhere.
                    if (!HandleList(styleName, blockParserParameters))
                    {
                        BlockContentItem paragraphItem = blockParserParameters.ParserState.CreateBlockContentItem(_ParagraphElementName);
                        bool customStyle = tableState.IsBlockTable
                            ? styleName != StyleNames.BlockText.InvariantName
                            : tableState.HeaderRow
                                ? styleName != StyleNames.TableHeaderText.InvariantName
                                : styleName != StyleNames.TableText.InvariantName && styleName != StyleNames.TableSubHeader.InvariantName;
                        if (customStyle)
                            blockParserParameters.ParserState.CurrentItem.AppendAttribute(_StyleAttributeName, styleName.Replace(" ", string.Empty).ToLower());

                        // For sub-header paragraphs with IgnoreTableStyles on, two values become
                        // inline CSS on the paragraph. The first is the colour of the first run,
                        // falling back to the colour in the paragraph mark's run properties. The
                        // second is the first run's highlight.
                        if (subHeader && blockParserParameters.ParserParameters.IgnoreTableStyles)
                        {
                            RunProperties paragraphRunProperties = element?.ParagraphProperties?.Elements<RunProperties>()?.FirstOrDefault();
                            RunProperties runProperties = element.Elements<Run>().FirstOrDefault()?.RunProperties;
                            StringValue colorValue = runProperties?.Color?.Val ?? paragraphRunProperties?.Color?.Val;
                            string color = OpenXmlConversionHelper.GetCssColor(colorValue?.Value);
                            string backgroundColor = OpenXmlConversionHelper.GetCssColor(runProperties?.Highlight?.Val?.ToString());
                            string cssStyle = string.Join("",
                                color == null ? string.Empty : "color: " + color + ";",
                                backgroundColor == null ? string.Empty : "background-color: " + backgroundColor + ";");
                            if (!string.IsNullOrWhiteSpace(cssStyle))
                                paragraphItem.AppendAttribute(_CssStyleAttributeName, cssStyle);
                        }
                    }
                }

                /// <summary>
                /// Closes the open text element, puts the first bookmark seen in the paragraph on
                /// the paragraph or list item, and pops that item. List elements stay open for the
                /// next paragraph.
                /// </summary>
                protected override void EndParsing(Paragraph element, BlockParserParameters blockParserParameters)
                {
                    if (blockParserParameters.ParserState.TextActive)
                    {
                        blockParserParameters.ParserState.PopBlockContentItem();
                        blockParserParameters.ParserState.TextActive = false;
                    }
                    if (blockParserParameters.ParserState.Bookmark != null)
                    {
                        blockParserParameters.ParserState.CurrentItem.AppendAttribute(_BookmarkAttributeName, blockParserParameters.ParserState.Bookmark);
                        blockParserParameters.ParserState.Bookmark = null;
                    }
                    blockParserParameters.ParserState.PopBlockContentItem();
                    base.EndParsing(element, blockParserParameters);
                }

                private class ListStyle
                {
                    public int Level { get; private set; }
                    public bool Numbered { get; private set; }

                    public ListStyle(int level, bool numbered)
                    {
                        Level = level;
                        Numbered = numbered;
                    }
                }
            }

            private class BookmarkStartParser : Parser<BookmarkStart>
            {
                /// <summary>
                /// Maps table types to the type attribute values written on table items.
                /// </summary>
                private static Dictionary<TableType, string> _tableTypes;

                static BookmarkStartParser()
                {
                    _tableTypes = new Dictionary<TableType, string>();
                    _tableTypes.Add(TableType.IfThen, _IfThenTableTypeValue);
                    _tableTypes.Add(TableType.PartDescription, _PartDescriptionTableTypeValue);
                    _tableTypes.Add(TableType.StageDescription, _StageDescriptionTableTypeValue);
                    _tableTypes.Add(TableType.StepAction, _StepActionTableTypeValue);
                    _tableTypes.Add(TableType.PartFunction, _PartFunctionTableTypeValue);
                    _tableTypes.Add(TableType.WhenThen, _WhenThenTableTypeValue);
                    _tableTypes.Add(TableType.TopicSeePage, _TopicSeepageTableTypeValue);
                    _tableTypes.Add(TableType.Custom, _CustomTableTypeValue);
                }

                /// <summary>
                /// Bookmark names follow one of two layouts. With hidden bookmarks, a table
                /// bookmark has at least six underscore parts with fs second, and ExtraInfo drops
                /// the first four characters: _fs_a_b_1_c gives a_b_1_c, type from part 1 and
                /// custom id a. Otherwise it has at least five parts with fs first, and ExtraInfo
                /// drops three characters: fs_a_b_1_c gives the same values. Table ids are set only
                /// inside tables, whose state is not the block table.
                /// </summary>
                protected override void StartParsing(BookmarkStart element, BlockParserParameters blockParserParameters)
                {
                    base.StartParsing(element, blockParserParameters);
                    string bookmarkName = element.Name.Value;
                    string[] parts = bookmarkName.Split('_');
                    TableState tableState = blockParserParameters.ParserState.CurrentTableState;
                    if (Globals.UseHiddenBookmarks)
                    {
                        if (!tableState.IsBlockTable && parts.Length >= 6 && parts[1] == _BookmarkPrefix)
                        {
                            tableState.TableItem.ExtraInfo = bookmarkName.Substring(_BookmarkPrefix.Length + 2);
                            int tableTypeValue;
                            if (int.TryParse(parts[4], out tableTypeValue))
                            {
                                TableType tableType = (TableType)tableTypeValue;
                                if (_tableTypes.ContainsKey(tableType))
                                    tableState.TableItem.AppendAttribute(_TypeAttributeName, _tableTypes[tableType]);
                                if (tableType == TableType.Custom)
                                {
                                    string customTableName = string.Empty;
                                    customTableName = GetCustomTableName(parts[2]);
                                    if (customTableName != string.Empty)
                                    {
                                        tableState.TableItem.AppendAttribute(_CustomTableAttributeName, customTableName);
                                        int index = DocXmlReader._customTableList.FindIndex(item => item == customTableName);
                                        if (index < 0)
                                        {
                                            DocXmlReader._customTableList.Add(customTableName);
                                        }
                                    }
                                }
                            }
                        }
                        // Only the first bookmark of a paragraph is kept in the state;
                        // ParagraphParser.EndParsing writes it out and clears it. For fs-named
                        // bookmarks the value is the id part, a in the examples above; other
                        // bookmarks keep their full name.
                        if (blockParserParameters.ParserState.Bookmark == null)
                            blockParserParameters.ParserState.Bookmark = (parts.Length >= 3 && parts[1] == _BookmarkPrefix) ? parts[2] : element.Name.Value;
                    }
                    else
                    {
                        if (!tableState.IsBlockTable && parts.Length >= 5 && parts[0] == _BookmarkPrefix)
                        {
                            tableState.TableItem.ExtraInfo = bookmarkName.Substring(_BookmarkPrefix.Length + 1);
                            int tableTypeValue;
                            if (int.TryParse(parts[3], out tableTypeValue))
                            {
                                TableType tableType = (TableType)tableTypeValue;
                                if (_tableTypes.ContainsKey(tableType))
                                    tableState.TableItem.AppendAttribute(_TypeAttributeName, _tableTypes[tableType]);
                                if (tableType == TableType.Custom)
                                {
                                    string customTableName = string.Empty;
                                    customTableName = GetCustomTableName(parts[1]);
                                    if (customTableName != string.Empty)
                                    {
                                        tableState.TableItem.AppendAttribute(_CustomTableAttributeName, customTableName);
                                        int index = DocXmlReader._customTableList.FindIndex(item => item == customTableName);
                                        if (index < 0)
                                        {
                                            DocXmlReader._customTableList.Add(customTableName);
                                        }
                                    }
                                }
                            }
                        }
                        if (blockParserParameters.ParserState.Bookmark == null)
                            blockParserParameters.ParserState.Bookmark = (parts.Length >= 2 && parts[0] == _BookmarkPrefix) ? parts[1] : element.Name.Value;
                    }
                    // Every bookmark name is mapped to the paragraph's first bookmark value. Scan
                    // later resolves references against this map, and its own MapBookmarks leaves
                    // these entries in place.
                    blockParserParameters.ParserParameters.BookmarkMap.Add(element.Name.Value, blockParserParameters.ParserState.Bookmark);
                }

                /// <summary>
                /// Looks the id up in the active Word document's custom XML parts, using the text
                /// after the id's first underscore, or the whole id when it has none. The first
                /// part with a matching Name node wins. No match gives the empty string, which
                /// leaves the customtable attribute off.
                /// </summary>
                private static string GetCustomTableName(string id)
                {
                    Microsoft.Office.Core.CustomXMLParts customXmlParts = Globals.GetActiveDocument().CustomXMLParts;
                    foreach (Microsoft.Office.Core.CustomXMLPart part in customXmlParts)
                    {
                        Microsoft.Office.Core.CustomXMLNode node = part.SelectSingleNode("//CustomTables/CustomTableInfo[@Id='" + id.Substring(id.IndexOf('_') + 1) + "']/Name");
                        if (node != null)
                            return node.Text;
                    }
                    return string.Empty;
                }
            }

            private class RunParser : Parser<Run>
            {
                /// <summary>
                /// Formatting is reset at the start of each run. In the OpenXML schema a run's
                /// properties come before its text, and the walk is depth first, so the format
                /// parsers set the flags before TextParser reads them.
                /// </summary>
                protected override void StartParsing(Run element, BlockParserParameters blockParserParameters)
                {
                    base.StartParsing(element, blockParserParameters);
                    blockParserParameters.ParserState.CleanFormatState();
                }
            }

            private abstract class TextParserBase<T> : Parser<T> where T : class
            {
                protected abstract bool Ignore(T element);
                protected abstract string GetText(T element);

                /// <summary>
                /// Opens a format element for a flag that the run set. A false flag also gets clear
                /// set to true, marking formatting that is turned off. FormattingCount tracks how
                /// many were opened, so that EndParsing can pop them.
                /// </summary>
                private void AddFormattingElement(bool? value, ParserState parserState, string format)
                {
                    if (!value.HasValue)
                        return;
                    BlockContentItem formatItem = parserState.CreateBlockContentItem(_FormatElementName).AppendAttribute(_FormatTypeAttributeName, format);
                    if (!value.Value)
                        formatItem.AppendAttribute(_ClearAttributeName, _TrueValue);
                    parserState.FormattingCount++;
                }

                /// <summary>
                /// Consecutive text pieces of a paragraph share one text element, kept open through
                /// TextActive until the paragraph, a hyperlink, a field reference or a picture
                /// closes it. Each piece nests its value inside one format element per set flag, so
                /// a bold run Hi gives text, then format bold, then Hi.
                /// </summary>
                protected override void StartParsing(T element, BlockParserParameters blockParserParameters)
                {
                    base.StartParsing(element, blockParserParameters);
                    if (Ignore(element))
                        return;
                    if (!blockParserParameters.ParserState.TextActive)
                    {
                        blockParserParameters.ParserState.CreateBlockContentItem(_TextElementName);
                        blockParserParameters.ParserState.TextActive = true;
                    }
                    ParserState parserState = blockParserParameters.ParserState;
                    AddFormattingElement(parserState.Bold, parserState, _BoldFormatTypeValue);
                    AddFormattingElement(parserState.Italic, parserState, _ItalicFormatTypeValue);
                    AddFormattingElement(parserState.Underline, parserState, _UnderlineFormatTypeValue);
                    AddFormattingElement(parserState.Strike, parserState, _StrikeFormatTypeValue);
                    AddFormattingElement(parserState.SubScript, parserState, _SubScriptFormatTypeValue);
                    AddFormattingElement(parserState.SuperScript, parserState, _SuperScriptFormatTypeValue);
                    blockParserParameters.ParserState.CurrentItem.CreateNewChildValue(GetText(element));
                }

                protected override void EndParsing(T element, BlockParserParameters blockParserParameters)
                {
                    if (Ignore(element))
                        return;
                    // Pops the format elements this piece opened, leaving the shared text element
                    // current.
                    for (int i = 0; i < blockParserParameters.ParserState.FormattingCount; i++)
                        blockParserParameters.ParserState.PopBlockContentItem();
                    blockParserParameters.ParserState.FormattingCount = 0;
                    base.EndParsing(element, blockParserParameters);
                }
            }

            private class TextParser : TextParserBase<DocumentFormat.OpenXml.Wordprocessing.Text>
            {
                protected override bool Ignore(DocumentFormat.OpenXml.Wordprocessing.Text element)
                {
                    return false;
                }

                protected override string GetText(DocumentFormat.OpenXml.Wordprocessing.Text element)
                {
                    return element.InnerText;
                }
            }

            /// <summary>
            /// Only a Wingdings symbol with char F0FC is kept, and it is output as the symbol
            /// prefix followed by ✔. Other symbols, and ones missing the font or the char, are
            /// ignored and add nothing.
            /// </summary>
            private class SymbolParser : TextParserBase<SymbolChar>
            {
                protected override string GetText(SymbolChar element)
                {
                    return Ignore(element) ? string.Empty : _SymbolPrefix + '✔';
                }

                protected override bool Ignore(SymbolChar element)
                {
                    return !(element.Font.HasValue && element.Char.HasValue && element.Font.Value.Equals("WingDings", StringComparison.InvariantCultureIgnoreCase))
                        || !element.Char.Value.Equals("F0FC", StringComparison.InvariantCultureIgnoreCase);
                }
            }

            /// <summary>
            /// An on/off element without a value means on; otherwise its value sets the flag.
            /// </summary>
            private abstract class FormatParser<T> : Parser<T> where T : DocumentFormat.OpenXml.Wordprocessing.OnOffType
            {
                protected abstract void SetFlag(ParserState parserState, bool value);

                protected override void StartParsing(T element, BlockParserParameters blockParserParameters)
                {
                    base.StartParsing(element, blockParserParameters);
                    SetFlag(blockParserParameters.ParserState, element.Val == null || element.Val.Value);
                }
            }

            private class BoldParser : FormatParser<DocumentFormat.OpenXml.Wordprocessing.Bold>
            {
                protected override void SetFlag(ParserState parserState, bool value)
                {
                    parserState.Bold = value;
                }
            }

            private class ItalicParser : FormatParser<DocumentFormat.OpenXml.Wordprocessing.Italic>
            {
                protected override void SetFlag(ParserState parserState, bool value)
                {
                    parserState.Italic = value;
                }
            }

            private class UnderlineParser : Parser<DocumentFormat.OpenXml.Wordprocessing.Underline>
            {
                protected override void StartParsing(DocumentFormat.OpenXml.Wordprocessing.Underline element, BlockParserParameters blockParserParameters)
                {
                    base.StartParsing(element, blockParserParameters);
                    // Every underline style except none sets the underline flag.
                    blockParserParameters.ParserState.Underline = element.Val.Value != UnderlineValues.None;
                }
            }

            private class StrikeParser : FormatParser<DocumentFormat.OpenXml.Wordprocessing.Strike>
            {
                protected override void SetFlag(ParserState parserState, bool value)
                {
                    parserState.Strike = value;
                }
            }

            private class VerticalTextAlignmentParser : Parser<DocumentFormat.OpenXml.Wordprocessing.VerticalTextAlignment>
            {
                protected override void StartParsing(DocumentFormat.OpenXml.Wordprocessing.VerticalTextAlignment element, BlockParserParameters blockParserParameters)
                {
                    base.StartParsing(element, blockParserParameters);
                    ParserState parserState = blockParserParameters.ParserState;
                    // Baseline clears both flags, while subscript and superscript each set only
                    // their own flag.
                    switch (element.Val.Value)
                    {
                        case VerticalPositionValues.Baseline:
                            parserState.SubScript = false;
                            parserState.SuperScript = false;
                            break;
                        case VerticalPositionValues.Subscript:
                            parserState.SubScript = true;
                            break;
                        case VerticalPositionValues.Superscript:
                            parserState.SuperScript = true;
                            break;
                    }
                }
            }

            private abstract class ReferenceParserBase<T> : Parser<T> where T : class
            {
                /// <summary>
                /// Adds a reference element at the current position, makes it current and registers
                /// it under the bookmark name. ResolveBookmarkReferences can then fill its address
                /// after all blocks are parsed.
                /// </summary>
                protected void PushReference(BlockParserParameters blockParserParameters, string reference)
                {
                    ReferenceContentItem referenceItem = new ReferenceContentItem();
                    blockParserParameters.ParserState.CurrentItem.AddChildElement(referenceItem);
                    blockParserParameters.ParserState.SetBlockContentItem(referenceItem);
                    if (blockParserParameters.ParserParameters.ReferenceItems.ContainsKey(reference))
                        blockParserParameters.ParserParameters.ReferenceItems[reference].Add(referenceItem);
                    else
                        blockParserParameters.ParserParameters.ReferenceItems.Add(reference, new List<IExtraInfoItem>() { referenceItem });
                }

                /// <summary>
                /// Pops the flag pushed by the matching start. When an item was opened, the open
                /// text element is closed first, then the hyperlink or reference item. Each start
                /// that pushes a flag needs exactly one call here: hyperlinks close in their own
                /// end hook, and field codes close at the field's end character.
                /// </summary>
                protected void CloseReferenceIfProcessed(BlockParserParameters blockParserParameters)
                {
                    bool processed = (bool)blockParserParameters.ParserState.ParserStack.Pop();
                    if (processed)
                    {
                        if (blockParserParameters.ParserState.TextActive)
                        {
                            blockParserParameters.ParserState.PopBlockContentItem();
                            blockParserParameters.ParserState.TextActive = false;
                        }
                        blockParserParameters.ParserState.PopBlockContentItem();
                    }
                }
            }

            private class HyperlinkParser : ReferenceParserBase<Hyperlink>
            {
                /// <summary>
                /// A hyperlink with r:id becomes a hyperlink element holding the relationship's
                /// target, plus the anchor after a #. A target ending in /# takes the anchor as it
                /// is, one ending in / gets #, and any other gets /#. An anchor without r:id
                /// becomes a reference to a bookmark. A flag is pushed in every case, including
                /// when neither attribute is present.
                /// </summary>
                protected override void StartParsing(Hyperlink element, BlockParserParameters blockParserParameters)
                {
                    base.StartParsing(element, blockParserParameters);
                    bool processed = false;
                    bool hasId = element.Id != null && !string.IsNullOrWhiteSpace(element.Id.Value);
                    bool hasAnchor = element.Anchor != null && !string.IsNullOrWhiteSpace(element.Anchor.Value);
                    if (hasId || hasAnchor)
                    {
                        if (blockParserParameters.ParserState.TextActive)
                        {
                            blockParserParameters.ParserState.PopBlockContentItem();
                            blockParserParameters.ParserState.TextActive = false;
                        }
                        if (hasId)
                        {
                            BlockContentItem hyperlinkItem = blockParserParameters.ParserState.CreateBlockContentItem(_HyperlinkElementName);
                            string address = blockParserParameters.ParserParameters.Hyperlinks[element.Id.Value];
                            if (hasAnchor)
                            {
                                address = address + (address.EndsWith("/#") ? string.Empty : address.EndsWith("/") ? "#" : "/#") + element.Anchor.Value;
                            }
                            if (blockParserParameters.ParserParameters.Hyperlinks.ContainsKey(element.Id.Value))
                                hyperlinkItem.AppendAttribute(_AddressAttributeName, address);
                        }
                        else
                        {
                            PushReference(blockParserParameters, element.Anchor.Value);
                        }
                        processed = true;
                    }
                    blockParserParameters.ParserState.ParserStack.Push(processed);
                }

                protected override void EndParsing(Hyperlink element, BlockParserParameters blockParserParameters)
                {
                    CloseReferenceIfProcessed(blockParserParameters);
                    base.EndParsing(element, blockParserParameters);
                }
            }

            private class DrawingParser : ReferenceParserBase<DocumentFormat.OpenXml.Wordprocessing.Drawing>
            {
                protected override void StartParsing(DocumentFormat.OpenXml.Wordprocessing.Drawing element, BlockParserParameters blockParserParameters)
                {
                    base.StartParsing(element, blockParserParameters);
                    // Each drawing starts without a click hyperlink; HyperlinkOnClickParser sets
                    // the flag when it opens one.
                    blockParserParameters.ParserState.HyperlinkOnDrawing = false;
                }

                protected override void EndParsing(DocumentFormat.OpenXml.Wordprocessing.Drawing element, BlockParserParameters blockParserParameters)
                {
                    // Closes the hyperlink element opened for this drawing.
                    if (blockParserParameters.ParserState.HyperlinkOnDrawing)
                    {
                        blockParserParameters.ParserState.PopBlockContentItem();
                        blockParserParameters.ParserState.HyperlinkOnDrawing = false;
                    }
                    base.StartParsing(element, blockParserParameters);
                }
            }

            private class HyperlinkOnClickParser : ReferenceParserBase<HyperlinkOnClick>
            {
                /// <summary>
                /// Only the first click hyperlink inside a drawing opens a hyperlink element. It
                /// stays current until the drawing ends, so items parsed later in the drawing, such
                /// as the picture's image item, become its children. The address is set only when
                /// the relationship id is known.
                /// </summary>
                protected override void StartParsing(HyperlinkOnClick element, BlockParserParameters blockParserParameters)
                {
                    base.StartParsing(element, blockParserParameters);
                    if (blockParserParameters.ParserState.HyperlinkOnDrawing)
                        return;
                    if (element.Id != null && !string.IsNullOrWhiteSpace(element.Id.Value))
                    {
                        if (blockParserParameters.ParserState.TextActive)
                        {
                            blockParserParameters.ParserState.PopBlockContentItem();
                            blockParserParameters.ParserState.TextActive = false;
                        }
                        BlockContentItem hyperlinkItem = blockParserParameters.ParserState.CreateBlockContentItem(_HyperlinkElementName);
                        if (blockParserParameters.ParserParameters.Hyperlinks.ContainsKey(element.Id.Value))
                            hyperlinkItem.AppendAttribute(_AddressAttributeName, blockParserParameters.ParserParameters.Hyperlinks[element.Id.Value]);
                        blockParserParameters.ParserState.HyperlinkOnDrawing = true;
                    }
                }
            }

            private class FieldCodeParser : ReferenceParserBase<FieldCode>
            {
                /// <summary>
                /// Splits the field instruction into words. HYPERLINK with exactly one argument
                /// becomes a hyperlink with that address. REF, or HYPERLINK with more words,
                /// becomes a bookmark reference, taken from the second word for REF and the third
                /// for HYPERLINK. So REF bm1 \h refers to bm1, and HYPERLINK \l "bm1" refers to bm1
                /// once the quotes are removed. A flag is pushed either way for FieldCharParser to
                /// close.
                /// </summary>
                protected override void StartParsing(FieldCode element, BlockParserParameters blockParserParameters)
                {
                    base.StartParsing(element, blockParserParameters);
                    string[] tokens = element.Text.Split(' ');
                    List<string> words = new List<string>();
                    foreach (string token in tokens)
                        if (!string.IsNullOrWhiteSpace(token))
                            words.Add(token);
                    bool processed = false;
                    string fieldCode = words.Count > 0 ? words[0] : null;
                    if (words.Count == 2 && fieldCode == _HyperlinkFieldCode)
                    {
                        BlockContentItem hyperlinkItem = blockParserParameters.ParserState.CreateBlockContentItem(_HyperlinkElementName);
                        hyperlinkItem.AppendAttribute(_AddressAttributeName, RemoveQuotes(words[1]));
                        processed = true;
                    }
                    else if (words.Count > 1 && (fieldCode == _ReferenceFieldCode || fieldCode == _HyperlinkFieldCode))
                    {
                        if (blockParserParameters.ParserState.TextActive)
                        {
                            blockParserParameters.ParserState.PopBlockContentItem();
                            blockParserParameters.ParserState.TextActive = false;
                        }
                        string reference = fieldCode == _ReferenceFieldCode ? words[1] : words[2];
                        reference = RemoveQuotes(reference);
                        PushReference(blockParserParameters, reference);
                        processed = true;
                    }
                    blockParserParameters.ParserState.ParserStack.Push(processed);
                }

                /// <summary>
                /// Strips one pair of surrounding double quotes and leaves anything else unchanged.
                /// </summary>
                private string RemoveQuotes(string source)
                {
                    string result = source;
                    if (result.StartsWith("\"") && result.EndsWith("\""))
                    {
                        result = result.Substring(1, result.Length - 2);
                    }
                    return result;
                }
            }

            private class FieldCharParser : ReferenceParserBase<FieldChar>
            {
                /// <summary>
                /// Only the field's end character closes what the field code opened.
                /// </summary>
                protected override void EndParsing(FieldChar element, BlockParserParameters blockParserParameters)
                {
                    if (element.FieldCharType.Value == FieldCharValues.End)
                        CloseReferenceIfProcessed(blockParserParameters);
                    base.EndParsing(element, blockParserParameters);
                }
            }

            private class GraphicParser : Parser<Graphic>
            {
                /// <summary>
                /// Clearing the sized item at the end of a graphic keeps later extents from
                /// resizing an image that is already complete.
                /// </summary>
                protected override void EndParsing(Graphic element, BlockParserParameters blockParserParameters)
                {
                    blockParserParameters.ParserState.CurrentSizedItem = null;
                    base.EndParsing(element, blockParserParameters);
                }
            }

            private class EmbeddedObjectParser : Parser<EmbeddedObject>
            {
                /// <summary>
                /// Takes the relationship id from the first VML image data, or else from the first
                /// DrawingML blip with an embed id; without either, nothing is added. The image
                /// item is added but not made current. Its size comes from the first VML shape in
                /// the enclosing run, so a style of width:72pt;height:36pt gives both sizes through
                /// ConversionHelper's point conversion.
                /// </summary>
                protected override void StartParsing(EmbeddedObject element, BlockParserParameters blockParserParameters)
                {
                    base.StartParsing(element, blockParserParameters);
                    ImageData imageData = null;
                    string relationshipId = string.Empty;
                    imageData = element.Descendants<ImageData>().FirstOrDefault();
                    if (imageData != null && string.IsNullOrEmpty(relationshipId))
                        relationshipId = imageData.RelationshipId;
                    else
                    {
                        Blip blip = element.Descendants<Blip>().FirstOrDefault();
                        if (blip != null && !string.IsNullOrEmpty(blip.Embed))
                            relationshipId = blip.Embed;
                    }
                    if (string.IsNullOrEmpty(relationshipId))
                        return;

                    long? width = null;
                    long? height = null;
                    Run run = element.Ancestors<Run>().FirstOrDefault();
                    if (run != null)
                    {
                        DocumentFormat.OpenXml.Vml.Shape shape = run.Descendants<DocumentFormat.OpenXml.Vml.Shape>().FirstOrDefault();
                        if (shape != null)
                        {
                            if (shape.Style.HasValue)
                            {
                                string[] styleTokens = shape.Style.Value.Split(';');
                                width = GetPixels(styleTokens, _WidthAttributeName);
                                height = GetPixels(styleTokens, _HeightAttributeName);
                            }
                        }
                    }
                    ImageContentItem imageItem = new ImageContentItem();
                    blockParserParameters.ParserState.CurrentItem.AddChildElement(imageItem);
                    blockParserParameters.ParserState.CurrentSizedItem = imageItem;
                    if (width.HasValue)
                        imageItem.Width = width;
                    if (height.HasValue)
                        imageItem.Height = height;
                    imageItem.ExtraInfo = relationshipId;
                    if (blockParserParameters.ParserParameters.ExternalItems.ContainsKey(relationshipId))
                        blockParserParameters.ParserParameters.ExternalItems[relationshipId].Add(imageItem);
                    else
                        blockParserParameters.ParserParameters.ExternalItems.Add(relationshipId, new List<IExtraInfoItem>() { imageItem });
                }

                /// <summary>
                /// Reads the first token that starts with the name, and the first match in it with
                /// a parseable number decides. In width:72pt the leading positions give empty
                /// matches that fail to parse, then 72 with unit pt is converted from points. A
                /// unit of in converts from inches, and any other unit, such as px, gives null.
                /// </summary>
                private long? GetPixels(string[] tokens, string styleName)
                {
                    foreach (string token in tokens)
                    {
                        if (!token.StartsWith(styleName))
                        {
                            continue;
                        }
                        string pattern = "(?<v>[0-9.]*)(?<u>pt|in)*";
                        MatchCollection matches = Regex.Matches(token, pattern);
                        foreach (Match match in matches)
                        {
                            string number = match.Groups["v"].Value;
                            float value;
                            if (!float.TryParse(number, NumberStyles.Any, CultureInfo.InvariantCulture, out value))
                                continue;
                            string unit = match.Groups["u"].Value?.ToLower();
                            if (unit == "in")
                                return (long)ConversionHelper.InchesToPixels(value, true);
                            if (unit == "pt")
                                return (long)ConversionHelper.PointsToPixels(value, true);
                            return null;
                        }
                    }
                    return null;
                }
            }

            private class PictureParser : Parser<DocumentFormat.OpenXml.Drawing.Pictures.Picture>
            {
                /// <summary>
                /// Only pictures with a blip produce an image. The open text element is closed, and
                /// the image item becomes both the current item and the sized item, so the
                /// following extents set its size. It is also registered under the embed id for
                /// SaveImages. EndParsing repeats the same test, so it pops only what was pushed.
                /// </summary>
                protected override void StartParsing(DocumentFormat.OpenXml.Drawing.Pictures.Picture element, BlockParserParameters blockParserParameters)
                {
                    base.StartParsing(element, blockParserParameters);
                    if (element.BlipFill != null && element.BlipFill.Blip != null)
                    {
                        if (blockParserParameters.ParserState.TextActive)
                        {
                            blockParserParameters.ParserState.PopBlockContentItem();
                            blockParserParameters.ParserState.TextActive = false;
                        }
                        ImageContentItem imageItem = new ImageContentItem();
                        blockParserParameters.ParserState.CurrentItem.AddChildElement(imageItem);
                        blockParserParameters.ParserState.SetBlockContentItem(imageItem);
                        blockParserParameters.ParserState.CurrentSizedItem = imageItem;
                        string embedId = element.BlipFill.Blip.Embed;
                        imageItem.ExtraInfo = embedId;
                        if (blockParserParameters.ParserParameters.ExternalItems.ContainsKey(embedId))
                            blockParserParameters.ParserParameters.ExternalItems[embedId].Add(imageItem);
                        else
                            blockParserParameters.ParserParameters.ExternalItems.Add(embedId, new List<IExtraInfoItem>() { imageItem });
                    }
                }

                protected override void EndParsing(DocumentFormat.OpenXml.Drawing.Pictures.Picture element, BlockParserParameters blockParserParameters)
                {
                    if (element.BlipFill != null && element.BlipFill.Blip != null)
                        blockParserParameters.ParserState.PopBlockContentItem();
                    base.EndParsing(element, blockParserParameters);
                }
            }

            private class ExtentsParser : Parser<Extents>
            {
                /// <summary>
                /// Copies cx and cy, in EMU, onto the current sized item. With no sized item
                /// current, the extents are ignored.
                /// </summary>
                protected override void StartParsing(Extents element, BlockParserParameters blockParserParameters)
                {
                    base.StartParsing(element, blockParserParameters);
                    ISizedItem sizedItem = blockParserParameters.ParserState.CurrentSizedItem;
                    if (sizedItem != null)
                    {
                        if (element.Cx != null)
                            sizedItem.Width = element.Cx.Value;
                        if (element.Cy != null)
                            sizedItem.Height = element.Cy.Value;
                    }
                }
            }

            /// <summary>
            /// Tracks one vertical merge: the cell item that starts it and how many rows it covers.
            /// The rowspan attribute is written only for spans over more than one row. Since
            /// AppendAttribute keeps the first value, calling TransferRowSpan again adds nothing.
            /// </summary>
            private class RowSpanInfo
            {
                public BlockContentItem CellItem { get; set; }
                public int RowSpan { get; set; }

                public RowSpanInfo()
                {
                    RowSpan = 1;
                }

                public void TransferRowSpan()
                {
                    if (CellItem != null && RowSpan > 1)
                        CellItem.AppendAttribute(_RowspanAttributeName, RowSpan.ToString());
                }
            }

            /// <summary>
            /// RowIndex is -1 until the first row. Block-table states never request row or cell
            /// items. SkipCell is true for the first cell of their first row, and for any
            /// vertical-merge continuation cell.
            /// </summary>
            private class TableState
            {
                public int RowIndex { get; private set; }
                public int CellIndex { get; private set; }
                public bool IsBlockTable { get; private set; }
                public TableContentItem TableItem { get; set; }
                public bool ToCreateRow { get; set; }
                public BlockContentItem RowItem { get; set; }
                public bool HeaderRow { get; set; }
                public bool ToCreateCell { get; set; }
                public BlockContentItem CellItem { get; set; }
                public int? ColSpan { get; set; }
                public string FillColor { get; set; }
                public bool SkipNextCell { get; set; }
                public List<RowSpanInfo> RowSpanInfoList { get; private set; }
                public RowSpanInfo LastRowSpanInfo { get; set; }
                public int GridStart { get; set; }

                public bool SkipCell
                {
                    get { return (IsBlockTable && RowIndex == 0 && CellIndex == 0) || SkipNextCell; }
                }

                public TableState(bool isBlockTable)
                {
                    IsBlockTable = isBlockTable;
                    RowIndex = -1;
                    RowSpanInfoList = new List<RowSpanInfo>();
                }

                public void NewRow()
                {
                    RowIndex++;
                    CellIndex = -1;
                    ToCreateRow = !IsBlockTable;
                    GridStart = 0;
                }

                public void NewCell()
                {
                    CellIndex++;
                    ToCreateCell = !IsBlockTable;
                }
            }

            /// <summary>
            /// Pairs the reader-wide parameters with the state of the block being parsed;
            /// ParseBlock replaces ParserState for each block.
            /// </summary>
            private class BlockParserParameters
            {
                public ParserParameters ParserParameters { get; private set; }
                public ParserState ParserState { get; set; }

                public BlockParserParameters(ParserParameters parserParameters)
                {
                    this.ParserParameters = parserParameters;
                }
            }

            private interface IParser
            {
                Type ParsingType { get; }
                Type Type { get; }
                void StartParsing(OpenXmlElement element, BlockParserParameters blockParserParameters);
                void EndParsing(OpenXmlElement element, BlockParserParameters blockParserParameters);
            }
        }

        /// <summary>
        /// Shared across all blocks of a reader. ExternalItems and ReferenceItems map relationship
        /// ids and bookmark names to the items waiting for a value. Hyperlinks maps relationship
        /// ids to targets, and BookmarkMap maps bookmark names to the values that references
        /// resolve to.
        /// </summary>
        private class ParserParameters
        {
            public Dictionary<string, string> StyleNameMap { get; set; }
            public Dictionary<string, List<IExtraInfoItem>> ExternalItems { get; private set; }
            public Dictionary<string, string> Hyperlinks { get; private set; }
            public Dictionary<string, List<IExtraInfoItem>> ReferenceItems { get; private set; }
            public Dictionary<string, string> BookmarkMap { get; private set; }
            public bool IgnoreTableStyles { get; private set; }

            public ParserParameters()
            {
                ExternalItems = new Dictionary<string, List<IExtraInfoItem>>();
                ReferenceItems = new Dictionary<string, List<IExtraInfoItem>>();
                Hyperlinks = new Dictionary<string, string>();
                BookmarkMap = new Dictionary<string, string>();
                // The setting is read once per instance. Only a case-insensitive true turns it on,
                // and a missing setting leaves it off.
                string ignoreTableStyles = SystemSettings.Instance.GetSetting("IgnoreTableStyles");
                IgnoreTableStyles = ignoreTableStyles != null && string.Equals("true", ignoreTableStyles, StringComparison.InvariantCultureIgnoreCase);
            }
        }

        /// <summary>
        /// Remembers a scaled copy's EMU size and relative source, so that items with the same size
        /// reuse it.
        /// </summary>
        private class ScaledImage
        {
            public long Width { get; private set; }
            public long Height { get; private set; }
            public string NameInDocument { get; private set; }

            public ScaledImage(string documentName, long width, long height)
            {
                NameInDocument = documentName;
                Width = width;
                Height = height;
            }
        }

        /// <summary>
        /// Timing data for AddTagging: the tick sum of each step slot, the current slot and the
        /// last mark.
        /// </summary>
        private struct TimingState
        {
            public long[] steps;
            public int step;
            public long ticks;
        }
        #endregion
    }
}
