/*
 * Turns the active document into published XML or HTML output. Publish fills in default
 * stylesheets, reads the document, marks elements for publishing from the selected targets, then
 * hands off to the XML or HTML path. Each path builds one shared list of SaveUnit entries
 * (directories to create, files to copy, and in-memory streams of generated pages), producing
 * either one output file or one per map. It then adds images and writes the list to disk, to a zip
 * archive, or to a single page with inlined images, and finally disposes the streams. The HTML
 * path also sets info.ResourceList, which the later copy steps use to choose which stylesheet and
 * script files to take from each source folder.
 */
using DocumentFormat.OpenXml.Packaging;
using Ionic.Zip;
using TorlaRio.Core.Helpers;
using TorlaRio.Core.Store;
using TorlaRio.FSPro.Domain;
using TorlaRio.FSPro.Store;
using static TorlaRio.FSPro.Store.UIData;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Xml.Xsl;

namespace TorlaRio.FSPro.Word.Domain
{
    /// <summary>
    /// Has only static members, so every run carries its state in the PublisherSettings argument
    /// and the SaveUnit list passed between methods; it also reads shared state from
    /// DocManager.Active and DocXmlReader._customTableList.
    /// </summary>
    public class DocPublisher
    {
        /// <summary>
        /// Returns false only when the user cancels the unsupported-images warning, in which case
        /// nothing is written; otherwise it returns true after the output is saved.
        /// </summary>
        public static bool Publish(PublisherSettings info)
        {
            // Null stylesheets are replaced with the defaults before the document is read, so the
            // later code that dereferences info.Xsl and info.Screen (for example
            // SetXsltArgumentList) finds them set.
            info.Xsl = info.Xsl ?? StylesheetManager.DefaultOf(Stylesheet.CategoryType.XSL);
            info.Screen = info.Screen ?? StylesheetManager.DefaultOf(Stylesheet.CategoryType.CSS);
            FSProDocument doc = DocReader.ReadDocForExport(DocManager.ActiveDocument, info);

            // With target management disabled, no ToPublish flags are set here, so elements keep
            // whatever flags the reader gave them.
            if(DocManager.Active.TargetManager.Enabled)
            {
                doc.Targets = DocManager.Active.TargetManager.GetUsedTargets();
                doc.TargetsLists = DocManager.Active.TargetManager.TargetsListsDictionary;
                // Runs after Targets and TargetsLists are attached, so those are in place on the
                // document when the flags are computed.
                FillAssignedTargetsForPublish(doc, info.SelectedTargets);
            }
            
            // The dialog is only shown when unsupported images exist, because && stops at a false
            // first operand; Cancel stops before any file is queued.
            if (doc.Images.HasUnsupportedImages && DlgMessages.UnsupportedImagesWarning.Show() == TorlaRio.Core.I18n.DialogMsg.DialogResult.Cancel)
                return false;

            if (info.SaveAsXml)
                PublishAsXml(info, doc);
            else
                PublishAsHtml(info, doc);
            
            return true;
        }

        /// <summary>
        /// Runs in two passes: the recursive pass sets leaf flags and records parents in pre-order,
        /// then the parents are updated in reverse. For example, Chapter A holding Section B is
        /// recorded as [A, B], so B is updated before A, and A then sees B's final flag.
        /// </summary>
        private static void FillAssignedTargetsForPublish(FSProDocument doc, List<Guid> selectedTargets)
        {
            List<DocParentElement> parents = new List<DocParentElement>();
            foreach(DocElement element in doc.RootItems)
            {
                FillAssignedTargetsForPublish(element, selectedTargets, parents);
            }

            //update parents from deepest to shallowest
            for (int i = parents.Count - 1; i >= 0; i--)
            {
                UpdateParent(parents[i]);
            }
        }

        /// <summary>
        /// A parent is published if at least one direct child is published, and this overrides any
        /// flag its own target list gave it; a parent with no published child gets false.
        /// </summary>
        private static void UpdateParent(DocParentElement parent)
        {
            bool toPublish = true;
            if (parent.Children.Where(i => i.ToPublish).Count() == 0)
            {
                toPublish = false;
            }

            parent.ToPublish = toPublish;
        }

        /// <summary>
        /// Elements whose list resolves to no targets keep their existing ToPublish value.
        /// Otherwise, for example, targets {T1, T2} with selection {T2} give true, selection {T3}
        /// gives false, and an empty selection gives true.
        /// </summary>
        private static void FillAssignedTargetsForPublish(DocElement el, List<Guid> selectedTargets, List<DocParentElement> parents)
        {
            string listId = el.AssignedTargetsListId; 
            var targets = DocManager.Active.TargetManager.GetTargetsFromList(listId);
            if (targets != null && targets.Count > 0)
            {
                el.AssignedTargetsList.AddRange(targets);

                var toPublish = false;
                // If not targets selected then publish all
                if(selectedTargets.Count == 0)
                {
                    toPublish = true;
                }

                // True when at least one of the element's targets is among the selected ones; this
                // can only raise the flag set above.
                if (targets.Where(t => selectedTargets.Contains(t)).Any())
                {
                    toPublish = true;
                }

                el.ToPublish = toPublish;
            }

            DocParentElement parent = el as DocParentElement;
            if (parent != null && parent.HasChildren)
            {
                // Subtrees without assignable children are neither recorded nor visited, so their
                // descendants keep the flags they were read with.
                if (parent.HasAssignableForTargetsChildren)
                {
                    parents.Add(parent);
                    foreach (DocElement childElement in parent.Children)
                    {
                        FillAssignedTargetsForPublish(childElement, selectedTargets, parents);
                    }
                }
            }
        }

        /// <summary>
        /// The order matters: title numbers are attached before the XML is written, and every unit
        /// is queued before SaveFiles runs, because the streams are read during saving and only
        /// disposed afterwards.
        /// </summary>
        private static void PublishAsXml(PublisherSettings info, FSProDocument doc)
        {
            // A directory unit for the resource folder; SaveFilesToLocal creates directory units
            // before it copies any files into them.
            var filesToSave = new List<SaveUnit>();
            // create directory if needed
            filesToSave.Add(SaveUnit.Create(info.Folder, info.ResourceFolder, null, true));

            // Add title numbers to document
            FSTools.AttachTitleNumbers(doc);

            // add stylesheets
            filesToSave.Add(SaveUnit.Create(StylesheetManager.GetPath(info.Xsl, true), info.ResourcePath));

            // In map mode each map gets its own XML file; otherwise a single file named after
            // info.Name holds the whole document.
            if (info.Output.AsSeperateMap)
            {
                PublishAsSeparateMap(doc, info, filesToSave);
            }
            else
            {
                // The href is relative: it joins ResourceFolder with the XSL file name, for
                // example "res" and "a.xsl" give href="res\a.xsl" with the Windows separator.
                var linkType = string.Format("href=\"{0}\" type=\"text/xsl\"", Path.Combine(info.ResourceFolder, info.Xsl.FileName));
                var xslDoc = new XProcessingInstruction("xml-stylesheet", linkType);

                // TransformXmlUnit writes the xml-stylesheet instruction built here.
                TransformXmlUnit(doc, xslDoc, filesToSave, info);
            }

            //add images
            CopyImages(filesToSave, info, doc);

            // Saving must come before the disposal below, since generated units are copied from
            // their still-open memory streams.
            SaveFiles(filesToSave, info);
            // Only generated units own a stream; copy and directory units have none and are
            // skipped.
            filesToSave.ForEach(x =>
            {
                if (x.FileStream != null)
                {
                    x.FileStream.Dispose();
                }
            });
        }

        /// <summary>
        /// IncludeResourceFiles runs first because it both queues the resource units and sets
        /// info.ResourceList, which the later save steps rely on.
        /// </summary>
        private static void PublishAsHtml(PublisherSettings info, FSProDocument doc)
        {
            var filesToSave = new List<SaveUnit>();

            //add Resource stylesheets
            IncludeResourceFiles(info, filesToSave);

            // Add title numbers to document
            FSTools.AttachTitleNumbers(doc);

            if (info.Output.AsSeperateMap)
            {
                PublishAsSeparateMap(doc, info, filesToSave);
            }
            else
            {
                TransformHtmlUnit(doc, info, filesToSave);
            }

            //add images
            CopyImages(filesToSave, info, doc);
            LogHelper.Info(string.Format("Publishing with flag Embed Imaged: {0}", info.Output.EmbedImages));
            // With embedding off, pages and resources are written as separate files; with it on,
            // only the page is written, with its images inlined.
            if (!info.Output.EmbedImages)
            {
                SaveFiles(filesToSave, info);
            }
            else
            {
                SaveAsSingleFile(filesToSave, info);
            }
            filesToSave.ForEach(x =>
            {
                if (x.FileStream != null)
                {
                    x.FileStream.Dispose();
                }
            });

        }

        /// <summary>
        /// mapguids is built from the same ChildrenOfType&lt;Map&gt; call as maps below, so every
        /// map looked up has a file name. elementguids tells each map's writer which file holds
        /// each referenced element.
        /// </summary>
        private static void PublishAsSeparateMap(FSProDocument doc, PublisherSettings info, List<SaveUnit> filesToSave)
        {
            var mapguids = FixOutputMapTitles(doc, info);
            // Finalize the reference filename
            var elementguids = FinalizeReferenceFilename(doc, mapguids);
            var maps = DocParentElement.ChildrenOfType<FSProDocument.Map>(doc);
            if (info.SaveAsXml)
            {
                var linkType = string.Format("href=\"{0}\" type=\"text/xsl\"", Path.Combine(info.ResourceFolder, info.Xsl.FileName));
                var xsl = new XProcessingInstruction("xml-stylesheet", linkType);
                maps.ForEach(
                        map => TransformXmlUnit(map, xsl, filesToSave, info, mapguids[map.Guid],elementguids)
                    );
            }
            else
            {
                maps.ForEach(
                        map => TransformHtmlUnit(map, info, filesToSave, mapguids[map.Guid],elementguids)
                    );
            }

        }

        /// <summary>
        /// Each name is the sanitized info.Name + '_' + map.Content; repeats get a counter. For
        /// example, three maps titled Intro in document Doc give Doc_Intro, Doc_Intro(1) and
        /// Doc_Intro(2): the second adds a count of 1, the third increments it to 2. returndict.Add
        /// throws if two maps share a Guid.
        /// </summary>
        private static Dictionary<string, string> FixOutputMapTitles(FSProDocument doc, PublisherSettings info)
        {
            var titlehash = new HashSet<string>();
            var returndict = new Dictionary<string, string>();
            var duplicatecount = new Dictionary<string, int>();

            foreach (var map in DocParentElement.ChildrenOfType<FSProDocument.Map>(doc))
            {
                var mapTitle = IOHelper.SanitizeFileName(info.Name + '_' + map.Content);

                if (titlehash.Contains(mapTitle))
                {
                    //this title is already done so we append a (x) to it where x is the number of duplicates thus far

                    int appendCount = 1;

                    if (duplicatecount.ContainsKey(mapTitle))
                    {
                        appendCount = ++duplicatecount[mapTitle];
                    }
                    else
                        duplicatecount.Add(mapTitle, appendCount);

                    mapTitle = string.Format("{0}({1})", mapTitle, appendCount);
                }

                titlehash.Add(mapTitle);
                returndict.Add(map.Guid, mapTitle);
            }

            return returndict;
        }

        /// <summary>
        /// Walks the parent elements in the order ChildrenOfType returns them. Parts, chapters and
        /// sections are queued until the next map, then assigned to that map's file along with the
        /// map itself, its blocks and any bookmark that points to it. For [Chapter C, Section S,
        /// Map M1, Map M2], C, S and M1 go to M1's file and M2 to its own; anything after the last
        /// map gets no entry. Add throws if a key repeats.
        /// </summary>
        private static Dictionary<string,string> FinalizeReferenceFilename(FSProDocument doc, Dictionary<string, string> mapguids)
        {
            Dictionary<string, string> elementguids = new Dictionary<string, string>();

            var lastaddedguids = new List<string>();

            // Entries pair a bookmark name (Key) with the Guid of the element it points to
            // (Value), as the lookup below reads them.
            var bookmarklist = FSTools.GetReferenceBookmarkMappedList();

            var children = DocParentElement.ChildrenOfType<DocParentElement>(doc);

            for (var i = 0; i < children.Count; i++)
            {
                var child = children[i];
                var t = child.GetType();

                // Other parent types are neither queued nor assigned a map file.
                if (CanAdd(t))
                {
                    if(t == typeof(FSProDocument.Map))
                    {
                        var mapchild = (FSProDocument.Map)child;

                        var mapindexguid = mapguids[child.Guid];
                        // Queued elements come before this map and had no map yet, so they go to
                        // this map's file.
                        foreach (var guid in lastaddedguids)
                        {
                            elementguids.Add(guid, mapguids[child.Guid]);
                        }
                        lastaddedguids.Clear();

                        elementguids.Add(child.Guid, mapguids[child.Guid]);

                        foreach (var block in mapchild.Blocks)
                        {
                            elementguids.Add(block.Guid, mapguids[child.Guid]);
                        }

                        // Bookmarks pointing at the map are keyed by their name, so references
                        // that go through a bookmark also resolve to this file.
                        var bookmarknames = bookmarklist.Where(x => x.Value == child.Guid)
                                        .Select(x => x.Key).ToList();


                        bookmarknames.ForEach(bm => elementguids.Add(bm, mapguids[child.Guid]));

                    }
                    else
                    {
                        // Held until the next map is reached; if no map follows, these never enter
                        // the dictionary.
                        lastaddedguids.Add(child.Guid);
                    }
                }
            }
            return elementguids;
        }

        private static bool CanAdd(Type t)
        {
            // Compares exact runtime types, so a class derived from one of these four would not
            // match.
            return (t == typeof(FSProDocument.Part) || t == typeof(FSProDocument.Chapter) || t == typeof(FSProDocument.Section)
                || t == typeof(FSProDocument.Map) ? true : false);
        }

        /// <summary>
        /// Every unit queued here is flagged as a directory and, apart from the first, all share
        /// ResourcePath as target. SaveFilesToLocal therefore creates that folder, does not copy
        /// these units one by one, and instead handles them as one duplicate group whose source
        /// folders are copied, filtered by ResourceList.
        /// </summary>
        private static void IncludeResourceFiles(PublisherSettings info, List<SaveUnit> filesToSave)
        {
            filesToSave.Add(SaveUnit.Create(info.Folder, info.ResourceFolder, null, true));
            if (info.Screen != null)
            {
                filesToSave.Add(SaveUnit.Create(StylesheetManager.GetPath(info.Screen, false), info.ResourcePath, null, true));
                if (!info.Screen.IsBuiltin)
                {
                    // Only non-builtin screen stylesheets pull in the bootstrap CSS from the
                    // program's Data\CSS folder.
                    filesToSave.Add(SaveUnit.Create(StoreRegistry.ProgFilesFile(@"Data\CSS\" + info.BootstrapCss, "File missing"),info.ResourcePath, null, true));
                }
            }

            filesToSave.Add(SaveUnit.Create(StylesheetManager.GetPath(info.Xsl, true), info.ResourcePath, null, true));
            filesToSave.Add(SaveUnit.Create(StoreRegistry.ProgFilesFile(@"Data\Js\" + info.BootstrapJs, "File missing"), info.ResourcePath, null, true));

            //Resource List
            info.ResourceList = new List<string>();
            // ResourceList holds file names, not paths: for example, the jQuery and scripts files
            // have no unit of their own but are copied if they sit in the same folder as the
            // bootstrap script.
            info.ResourceList.Add(info.BootstrapCss);
            if (info.Screen != null)
            {   
                info.ResourceList.Add(info.Screen.FileName);
            }
            info.ResourceList.Add(info.BootstrapJs);
            info.ResourceList.Add(info.JqueryJs);
            info.ResourceList.Add(info.ScriptsJs);
        }

        #region Resource files class

        /// <summary>
        /// Each name is compared with the selected screen stylesheet's Name in SetXsltArgumentList
        /// to set one boolean XSLT parameter; the last one also makes its file name be passed as
        /// customCSS.
        /// </summary>
        private static class CssStyleSheet
        {
            public static readonly string defaultCSS = "default";
            public static readonly string noBlockLineCSS = "no block lines";
            public static readonly string skyCSS = "sky";
            public static readonly string tabCSS = "tabs";
            public static readonly string newspaperCSS = "newspaper";
            public static readonly string InfoMapCss = "IMI Website Template";
        }

        /// <summary>
        /// These are matched against the lowercased FromPath to classify a unit as stylesheet or
        /// script, and are also used as the subfolder names; the css test is tried first.
        /// </summary>
        private static class ResourceCategory
        {
            public static readonly string CSS = "css";
            public static readonly string JS = "js";
        }

        #endregion

        /// <summary>
        /// Each image becomes a plain copy unit from the temporary folder into ResourcePath; a null
        /// LeafNames list adds nothing.
        /// </summary>
        private static void CopyImages(List<SaveUnit> filesToSave, PublisherSettings info, FSProDocument doc)
        {
            if (doc.Images.LeafNames != null)
            {
                foreach(string e in doc.Images.LeafNames)
                    filesToSave.Add(SaveUnit.Create(Path.Combine(doc.Images.TemporaryFolder, e), info.ResourcePath));
            }
        }

        /// <summary>
        /// Names are made unique before writing; a zip is only made when both separate maps and Zip
        /// are set, so Zip has no effect on single-document output.
        /// </summary>
        private static void SaveFiles(List<SaveUnit> filesToSave, PublisherSettings info)
        {
            NormalizeFileNames(filesToSave, info);
            if (info.Output.AsSeperateMap && info.Output.Zip)
            {
                SaveFilesAsZip(filesToSave, info);
            }
            else
            {
                SaveFilesToLocal(filesToSave, info);
            }

        }
        /// <summary>
        /// Extensions are stored in upper case and compared after ToUpper, so the match ignores
        /// case; other image types are left as links.
        /// </summary>
        private static HashSet<string> _imageExtensions = new HashSet<string> { ".PNG", ".JPG", ".JPEG" };
        /// <summary>
        /// Rewrites the one generated page line by line, replacing image sources under
        /// ResourceFolder with base64 data URIs; resource and image units are not copied. For
        /// example, with ResourceFolder "res", the line &lt;img src="res/pic.png"/&gt; yields the
        /// key pic.png, and res/pic.png is replaced with data:image/png;base64,...
        /// </summary>
        private static void SaveAsSingleFile(List<SaveUnit> filesToSave, PublisherSettings info)
        {
            LogHelper.Info("Save as single file");
            filesToSave.Where(f => f.IsDirectory)
                .ToList()
                .ForEach(x =>
            IOHelper.EnsureDirectoryExists(info.Folder, String.Empty));

            // Keys are file names without folders, so ToDictionary throws if two queued images
            // share a file name.
            Dictionary<string, string> imageFiles =
                 filesToSave.Where(f => f.FromPath != null && _imageExtensions.Contains(Path.GetExtension(f.FromPath).ToUpper()))
                         .ToDictionary(f => Path.GetFileName(f.FromPath), f => f.FromPath);

            //Unit representing the HTML page
            SaveUnit unit = filesToSave.Where(f => f.FileStream != null).Single();
            // Single throws unless exactly one unit holds a stream, so this path expects exactly
            // one generated page.
            Stream stream = unit.FileStream;
            // Rewinds so the whole page is read from its first byte.
            stream.Seek(0, SeekOrigin.Begin);
            TextReader textReader = new StreamReader(stream);
            // Opens the page's target path for writing, creating or overwriting the file; the
            // source is the in-memory stream, so no file is read and written at once.
            TextWriter textWriter = new StreamWriter(unit.ToDirectory);

            string resourceMatch = string.Format("SRC=\"{0}", info.ResourceFolder.ToUpper());
            string line;
            while ((line = textReader.ReadLine()) != null)
            {
                string upperLine = line.ToUpper();
                // Both tests use the uppercased line, so tag and attribute case do not matter, but
                // the tag and its source must be on the same line.
                if (upperLine.Contains("<IMG") && upperLine.Contains(resourceMatch))
                {
                    // Line with a link to the image
                    string toMatch = (line.Substring(upperLine.IndexOf(resourceMatch) + resourceMatch.Length + 1)).Split('\"')[0]; //now string means the image path
                    if (imageFiles.ContainsKey(toMatch)) //key means image path with file name
                    {
                        string dataPattern = String.Format("{0}/{1}", info.ResourceFolder, toMatch);
                        string content = "data:image/png;base64"  + Convert.ToBase64String(File.ReadAllBytes(imageFiles[toMatch]));
                        string extension = Path.GetExtension(toMatch).Substring(1).ToLower();
                        // Replace is case-sensitive and searches for ResourceFolder + "/" + name,
                        // so only sources written that way are inlined; the MIME subtype is the
                        // lowercased extension without its dot, for example .JPG gives jpg.
                        line = line.Replace(string.Format("{0}/{1}", info.ResourceFolder, toMatch), string.Format("data:image/{0};base64,{1}",extension, Convert.ToBase64String(File.ReadAllBytes(imageFiles[toMatch]))));
                    }
                }
                textWriter.WriteLine(line);
            }
            // Closing flushes the writer and releases the output file; the page's source stream is
            // disposed later by the caller.
            textWriter.Close();
        }

        /// <summary>
        /// Within each group of units sharing a target path, files with an extension get a counter
        /// from 0 inserted, so two units for out\a.png become out\a(0).png and out\a(1).png.
        /// Directory units and extensionless targets keep their path. Replace changes every
        /// occurrence of the extension text in the path.
        /// </summary>
        private static void NormalizeFileNames(List<SaveUnit> filesToSave, PublisherSettings info)
        {
            foreach (IGrouping<string, SaveUnit> group in
                filesToSave.GroupBy(x => x.ToDirectory))
            {
                if (group.Count() == 1)
                    continue;
                int count = 0;
                foreach (SaveUnit file in group)
                {
                    string extension = Path.GetExtension(file.ToDirectory); // get the Extension
                    if (!string.IsNullOrEmpty(extension) && !file.IsDirectory)
                    {
                        file.ToDirectory = file.ToDirectory.Replace(extension, string.Format("({0}){1}", count, extension));
                        count++;   // update the File Name counter so that next File is saved as Filename followed by counter.
                    }
                }
            }
        }

        /// <summary>
        /// Generated pages enter the archive under their path relative to info.Folder, copied files
        /// go into the ResourceFolder entry, and groups of units sharing a target add their css or
        /// js source folders' files. The archive is written into info.Folder and named after
        /// info.Name.
        /// </summary>
        private static void SaveFilesAsZip(List<SaveUnit> filesToSave, PublisherSettings info)
        {
            //create missing directories;
            filesToSave.Where(f => f.IsDirectory)
                .ToList()
                .ForEach(x =>
            IOHelper.EnsureDirectoryExists(info.Folder, String.Empty));

            using (ZipFile zip = new ZipFile())
            {
                foreach (SaveUnit entry in filesToSave.Where(x => x.IsDirectory == false))
                {
                    if (entry.FileStream != null)
                    {
                        // Strips the output folder from the target, for example
                        // C:\out\Doc_Intro.html becomes \Doc_Intro.html inside the archive.
                        string zipFolder = entry.ToDirectory.Replace(info.Folder, "");
                        zip.AddEntry(zipFolder, entry.FileStream);
                    }
                    else
                    {
                        // The second argument is the folder inside the archive, so every copied
                        // file lands under ResourceFolder whatever its target path.
                        zip.AddFile(entry.FromPath, info.ResourceFolder);
                    }
                }

                foreach (IGrouping<string, SaveUnit> group in
                        filesToSave.GroupBy(x => x.ToDirectory))
                {
                    // Single-unit targets were already added above; only shared targets, such as
                    // the resource units from IncludeResourceFiles, are expanded into their
                    // folders.
                    if (group.Count() == 1) // No duplicates
                        continue;
                    foreach (SaveUnit entry in group)
                    {
                        if (entry.FromPath.ToLower().Contains(ResourceCategory.CSS))
                        {
                            CopyStyleSheetToZip(info, zip, entry, false);
                        }
                        else if (entry.FromPath.ToLower().Contains(ResourceCategory.JS))
                        {
                            CopyStyleSheetToZip(info, zip, entry, true);
                        }
                    }

                }
                zip.Save(info.Folder + "//" + info.Name + ".zip");
            }

        }
        /// <summary>
        /// For scripts the source is the parent folder of the file. For stylesheets FromPath itself
        /// is treated as a folder unless it names a file. Only files named in ResourceList are added.
        /// </summary>
        private static void CopyStyleSheetToZip(PublisherSettings info, ZipFile zip, SaveUnit entry, bool isJS)
        {
            string subFolder = isJS ? ResourceCategory.JS : ResourceCategory.CSS;
            string fromPath = isJS || File.Exists(entry.FromPath) ? Path.GetDirectoryName(entry.FromPath) : entry.FromPath;
            DirectoryInfo directory = new DirectoryInfo(fromPath);
            // List.Contains uses the default case-sensitive comparison, so a file whose name
            // differs from the listed name only in case is skipped.
            FileInfo[] resourceFiles =
                directory.GetFiles()
                         .Where(x => info.ResourceList.Contains(x.Name))
                         .ToArray();

            foreach (var file in resourceFiles)
            {
                // Files land in the css or js subfolder under ResourceFolder in the archive.
                var zipPath = info.ResourceFolder + "//" + subFolder;
                var filePath = Path.Combine(file.DirectoryName, file.Name);
                zip.AddFile(filePath, zipPath);
            }

        }
        /// <summary>
        /// Creates the folders for directory units first, then writes each generated stream or
        /// copied file, overwriting existing files. Finally, when ResourceList is set, every target
        /// shared by several units is treated as a resource folder whose css and js files are
        /// copied in.
        /// </summary>
        private static void SaveFilesToLocal(List<SaveUnit> filesToSave, PublisherSettings info)
        {
            //create missing directories;
            filesToSave.Where(f => f.IsDirectory)
                .ToList()
                .ForEach(x =>
            IOHelper.EnsureDirectoryExists(info.Folder, x.ToDirectory));

            //copy files    
            foreach (SaveUnit file in filesToSave.Where(x => x.IsDirectory == false))
            {
                LogHelper.Info("FromPath : " + file.FromPath);
                if (file.FileStream != null)
                {
                    // FileMode.Create truncates any existing file, so a repeated publish replaces
                    // the old page.
                    IOHelper.CopyTo(file.FileStream, file.ToDirectory, FileMode.Create);
                }
                else
                {
                    IOHelper.CopyTo(file.FromPath, file.ToDirectory, true);
                }
            }

            //Copy Style sheet  
            if (info.ResourceList == null)
                return;

            //Temporary fix for duplicates
            foreach (IGrouping<string, SaveUnit> group in filesToSave.GroupBy(x => x.ToDirectory))
            {
                if (group.Count() == 1) // No duplicates
                    continue;

                foreach (SaveUnit file in group)
                {
                    if (info.Output.AsSeperateMap && info.Output.Zip) // Ignore zip
                        continue;
                    else // Single Map without Zipping
                    {
                        if (file.FromPath.ToLower().Contains(ResourceCategory.CSS))
                        {
                            // The bootstrap stylesheet unit points at a file, so its containing
                            // folder is searched; other stylesheet units have their path itself
                            // listed as a folder. The match is against the lowercased path, so
                            // BootstrapCss only matches if it is lowercase too.
                            if (file.FromPath.ToLower().Contains(info.BootstrapCss))
                            {
                                CopyStylesheetToLocal(file, info, false, true);
                            }
                            else
                            {
                                CopyStylesheetToLocal(file, info, false, false);
                            }
                            
                            
                        }
                        else if (file.FromPath.ToLower().Contains(ResourceCategory.JS))
                        {
                            // Script units always point at a file, so their containing folder is
                            // searched.
                            CopyStylesheetToLocal(file, info, true, true);
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Creates a css or js folder under the unit's target, then copies the files named in
        /// ResourceList from the source folder into it. For example, target C:\out\res with isJS
        /// gives C:\out\res\js.
        /// </summary>
        private static void CopyStylesheetToLocal(SaveUnit entry, PublisherSettings info, bool isJS, bool includeFileName)
        {
            string subFolder = isJS ? Path.Combine(entry.ToDirectory, ResourceCategory.JS) : Path.Combine(entry.ToDirectory, ResourceCategory.CSS);
            if (!Directory.Exists(subFolder))
            {
                Directory.CreateDirectory(subFolder);
            }
            // The unit's FromPath is overwritten, so anything reading this unit later sees the
            // folder rather than the file.
            entry.FromPath = includeFileName ? Path.GetDirectoryName(entry.FromPath) : entry.FromPath;
            DirectoryInfo directory = new DirectoryInfo(entry.FromPath);
            FileInfo[] resourceFiles =
                directory.GetFiles()
                         .Where(x => info.ResourceList.Contains(x.Name))
                         .ToArray();
            CopyFilesToLocal(subFolder, resourceFiles);
        }
        private static void CopyFilesToLocal(string toLocalDirectory, FileInfo[] files)
        {

            // Copies under the same file name and overwrites existing files.
            files.ToList().ForEach(file => file.CopyTo(Path.Combine(toLocalDirectory, file.Name), true));

        }
        /// <summary>
        /// Writes the element tree into an in-memory XML document, runs it through the XSL
        /// stylesheet with the parameters from SetXsltArgumentList, and filters the result. It then
        /// queues the page as a stream unit at info.Folder/&lt;fileName or info.Name&gt;.html.
        /// referencedMapInfo lets WriteToXml resolve references to other map files.
        /// </summary>
        private static void TransformHtmlUnit(DocParentElement doc, PublisherSettings info, List<SaveUnit> filesToSave, string fileName = null, Dictionary<string, string> referencedMapInfo = null)
        {
            //add html document
            var htmlDocPath = Path.Combine(info.Folder, string.Format("{0}.html", (fileName == null) ? info.Name : fileName));

            //get xsl path
            var xslPath = StylesheetManager.GetPath(info.Xsl, true);

            // build xslt params 
            var xsltParams = SetXsltArgumentList(info);
 
            Stream input = null;
            input = new MemoryStream(); 
            var settings = new XmlWriterSettings()
            {
                Indent = true,
                IndentChars = new string(' ', 4),
                NewLineChars = System.Environment.NewLine,
                NewLineHandling = NewLineHandling.Replace
            };
            // create input stream from doc structure
            var writerHtml = XmlWriter.Create(input, settings);
            writerHtml.WriteStartDocument();
            writerHtml.WriteStartElement("fsprodocument");
            // Unlike the XML path, documentinfo is left empty here.
            writerHtml.WriteStartElement("documentinfo");
            writerHtml.WriteEndElement();
            doc.WriteToXml(writerHtml, referencedMapInfo);
            writerHtml.WriteEndElement();
            writerHtml.Flush();
            // The writer leaves the position at the end; the transform must start reading from the
            // beginning.
            input.Position = 0;
            MemoryStream filteredInput = new MemoryStream();
            input  = TranformationHelper.TransformToStream(input, xslPath, xsltParams);

            TextReader textReader = new StreamReader(input);
            TextWriter textWriter = new StreamWriter(filteredInput);
            string newRow;
            string toBeDeleted = null;

            // A line that is exactly </thead> is held back; if the next line is <thead>, both are
            // dropped, merging adjacent header sections into one. For "</thead>", "<thead>",
            // "<tr>" only "<tr>" is written; for "</thead>", "<tbody>" both are written.
            while ((newRow = textReader.ReadLine()) != null)
            {
                if (newRow.Trim().Equals("</thead>", StringComparison.InvariantCultureIgnoreCase))
                {
                    toBeDeleted = newRow;
                    continue;
                }
                else if (newRow.Trim().Equals("<thead>", StringComparison.InvariantCultureIgnoreCase) && toBeDeleted != null)
                {//Dont print the first </thead> tag as it is only after and tbody tag is found the tag has to be removed
                    toBeDeleted = null;
                    continue;
                }
                if (toBeDeleted!= null)
                {
                    textWriter.WriteLine(toBeDeleted);
                    toBeDeleted = null;
                }
                textWriter.WriteLine(newRow);
            }
            // Flushes buffered text into the memory stream before rewinding; the writer is not
            // closed, so filteredInput stays open for the save step.
            textWriter.Flush();
            filteredInput.Position = 0;
            input = filteredInput;

            // FromPath is null, so the save step writes from the stream; the caller disposes it
            // after saving.
            filesToSave.Add(SaveUnit.Create(null, htmlDocPath, input));
        }

        private static XsltArgumentList SetXsltArgumentList(PublisherSettings info)
        {
            // The cast requires info.Screen to be set and to be a NamedItemBase; Publish replaces
            // a null Screen with the default.
            var selectedCssStyleSheet = ((NamedItemBase)info.Screen).Name;
            XsltArgumentList xsltParams = new XsltArgumentList();
            xsltParams.AddParam("documenttitle", string.Empty, info.Name);
            xsltParams.AddParam("isDefaultStylesheet", string.Empty, IsRequired(selectedCssStyleSheet, CssStyleSheet.defaultCSS));
            xsltParams.AddParam("isNoblocklineStylesheet", string.Empty, IsRequired(selectedCssStyleSheet, CssStyleSheet.noBlockLineCSS));
            xsltParams.AddParam("isSkyStylesheet", string.Empty, IsRequired(selectedCssStyleSheet, CssStyleSheet.skyCSS));
            xsltParams.AddParam("isTabStylesheet", string.Empty, IsRequired(selectedCssStyleSheet, CssStyleSheet.tabCSS));
            xsltParams.AddParam("isNewspaperStylesheet", string.Empty, IsRequired(selectedCssStyleSheet, CssStyleSheet.newspaperCSS));
            // Custom sheets and the named template sheet are passed by file name so the stylesheet
            // can link them.
            if (!info.Screen.IsBuiltin || selectedCssStyleSheet == CssStyleSheet.InfoMapCss)
            {
                xsltParams.AddParam("customCSS", string.Empty, info.Screen.FileName);
            }
            xsltParams.AddParam("resourceFolder", string.Empty, info.ResourceFolder);
            // The list is read from static state in DocXmlReader and joined with commas; an empty
            // string is passed when it is empty, so the parameter is always defined.
            if (DocXmlReader._customTableList.Count > 0)
            {
                xsltParams.AddParam("customTableList", string.Empty, string.Join(",", DocXmlReader._customTableList.ToArray()));
            }
            else
            {
                xsltParams.AddParam("customTableList", string.Empty, "");
            }
            return xsltParams;
        }

        /// <summary>
        /// Returns true if the selected stylesheet name is equal to the required stylesheet
        /// Else returns false
        /// </summary>
        /// <param name="selectedStyleSheet"></param>
        /// <param name="styleSheet"></param>
        /// <returns></returns>
        private static object IsRequired(string selectedStyleSheet, string styleSheet)
        {
            // string.Equals here is ordinal and case-sensitive, and true when both are null; the
            // bool is boxed into object, which AddParam accepts.
            return string.Equals(selectedStyleSheet, styleSheet);
        }
        /// <summary>
        /// Writes the stylesheet processing instruction, then the fsprodocument root holding the
        /// element tree, and queues the result as a stream unit at info.Folder/&lt;fileName or
        /// info.Name&gt;.xml.
        /// </summary>
        private static void TransformXmlUnit<T>(T doc, XProcessingInstruction xsl, List<SaveUnit> filesToSave
                                                        , PublisherSettings info, string fileName = null, Dictionary<string,string> referencedMapInfo = null
                                                    ) where T: DocParentElement
        {
            //add xml document

            var xmlDocPath = Path.Combine(info.Folder, string.Format("{0}.xml", (fileName == null)? info.Name : fileName));
            var xmlOutput = new MemoryStream();

            XmlWriterSettings settings = new XmlWriterSettings() { Indent = true, IndentChars = new string(' ', 4), NewLineChars = System.Environment.NewLine, NewLineHandling = NewLineHandling.Replace };

            var writer = XmlWriter.Create(xmlOutput, settings);
            writer.WriteStartDocument();
            // Written before the root element so it sits in the document prolog, where browsers
            // look for it.
            writer.WriteProcessingInstruction(xsl.Target, xsl.Data);
            writer.WriteStartElement("fsprodocument");
            // Document info only applies to whole-document output, where doc is the FSProDocument;
            // in map mode doc is a map, which FillDocumentInfo's cast would turn into null.
            if (!info.Output.AsSeperateMap)
            {
                writer.WriteStartElement("documentinfo");
                FillDocumentInfo(writer, doc);
                writer.WriteEndElement();
            }
            
            doc.WriteToXml(writer, referencedMapInfo);
            
            writer.WriteEndElement();
            writer.Flush();
            // Rewinds so SaveFiles copies the XML from its first byte.
            xmlOutput.Position = 0;
            filesToSave.Add(SaveUnit.Create(null, xmlDocPath, xmlOutput));
        }
        /// <summary>
        /// The application name is written only when non-empty; every count is always written as
        /// the text of its number, each as its own child element.
        /// </summary>
        private static void FillDocumentInfo(XmlWriter xmlWriter,DocParentElement doc)
        {
            
                if (!string.IsNullOrEmpty((doc as FSProDocument).DocumentInfo.AplicationName))
                    WriteXMLElement(xmlWriter, "applicationname", (doc as FSProDocument).DocumentInfo.AplicationName);
            WriteXMLElement(xmlWriter, "pages", (doc as FSProDocument).DocumentInfo.NumberOfPages.ToString());
            WriteXMLElement(xmlWriter, "words", (doc as FSProDocument).DocumentInfo.NumberOfWords.ToString());
            WriteXMLElement(xmlWriter, "characters", (doc as FSProDocument).DocumentInfo.NumberOfCharacters.ToString());
            WriteXMLElement(xmlWriter, "bytes", (doc as FSProDocument).DocumentInfo.NumberOfBytes.ToString());
            WriteXMLElement(xmlWriter, "lines", (doc as FSProDocument).DocumentInfo.NumberOfLines.ToString());
            WriteXMLElement(xmlWriter, "paragraphs", (doc as FSProDocument).DocumentInfo.NumberOfParagraphs.ToString());
            WriteXMLElement(xmlWriter, "slides", (doc as FSProDocument).DocumentInfo.NumberOfSlides.ToString());
            WriteXMLElement(xmlWriter, "notes", (doc as FSProDocument).DocumentInfo.NumberOfNotes.ToString());
            WriteXMLElement(xmlWriter, "hiddenslides", (doc as FSProDocument).DocumentInfo.NumberOfHiddenSlides.ToString());
            WriteXMLElement(xmlWriter, "multimediaclips", (doc as FSProDocument).DocumentInfo.NumberOfMultimediaClips.ToString());
            WriteXMLElement(xmlWriter, "characterswithbase", (doc as FSProDocument).DocumentInfo.NumberOfCharacterWithBase.ToString());
        }

        private static void WriteXMLElement(XmlWriter xmlWriter, string docInfoElement, string docInfoElementValue)
        {
            xmlWriter.WriteStartElement(docInfoElement);
            // WriteString escapes markup characters, so values cannot break the XML structure.
            xmlWriter.WriteString(docInfoElementValue);
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Describes one planned output: a directory to create (IsDirectory), a file to copy
        /// (FromPath to ToDirectory), or generated content (FileStream to ToDirectory). For files,
        /// ToDirectory holds the full target file path, not a folder.
        /// </summary>
        public class SaveUnit
        {
            public static SaveUnit Create(string fromPath, string toPath, Stream fileStream = null, bool isDirectory = false, bool isImage = false)
            {
                return new SaveUnit { IsDirectory = isDirectory, FromPath = fromPath, ToDirectory = toPath, FileStream = fileStream, IsImage = isImage };
            }
            public string FromPath { get; set; }
            public Stream FromStream { get; set; }
            public string ToDirectory { get; set; }
            public Stream FileStream { get; set; }
            public bool IsImage { get; set; }
            public bool IsDirectory { get; set; }
        }
        /// <summary>
        /// Equals ignores case under the invariant culture and GetHashCode hashes the lowercased
        /// text, so strings differing only in case hash alike; a null argument throws.
        /// </summary>
        private class EqualityComparer : IEqualityComparer<string>
        {
            public bool Equals(string x, string y)
            {
                return x.Equals(y, StringComparison.InvariantCultureIgnoreCase);
            }

            public int GetHashCode(string obj)
            {
                return obj.ToLower().GetHashCode();
            }
        }
    }




}
