/*
 * Imports a settings archive exported by 4.2 into destFolder. The archive is recognised by its
 * manifest entry, which Import extracts and loads before converting the requested categories in a
 * fixed order; each category writes its own files. The manifest settings and the current
 * application settings are read once, on first need, and the application settings are saved at the
 * end if they were read. Every extraction goes through Extract, which refuses entries that would
 * land outside the working folder.
 */
using Ionic.Zip;
using TorlaRio.Core.I18n;
using TorlaRio.Core.Store;
using TorlaRio.FSPro.Enums;
using TorlaRio.FSPro.Store;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace TorlaRio.FSPro.Converters
{
    public class SettingsImporter42
    {
        private const string ManifestName = "FSProSettingsExportManifest.xml";

        private readonly ZipFile zip;
        private readonly string workingFolder;
        /// <summary>
        /// Output paths are built by appending names to this value by plain concatenation, so it
        /// needs a trailing separator.
        /// </summary>
        private readonly string destFolder;
        private XDocument manifest;
        /// <summary>
        /// Child elements of the manifest root's first node; these stay null until
        /// CheckReadSettings fills them.
        /// </summary>
        private List<XElement> settings;
        /// <summary>
        /// Current application settings, loaded together with the manifest settings; DoFontsets may
        /// change the default font set name here before Import saves them.
        /// </summary>
        private FSPro5Settings appSettings;

        public SettingsImporter42(ZipFile zip, string workingFolder, string destFolder)
        {
            this.zip = zip;
            this.workingFolder = workingFolder;
            this.destFolder = destFolder;
        }

        /// <summary>
        /// An archive counts as legacy when exactly one non-directory entry ends in "/" plus the
        /// manifest name.
        /// </summary>
        public static bool ZippedByLegacy(ZipFile zip)
        {
            return GetManifest(zip) != null;
        }

        public void Import(List<SettingName> names)
        {
            var zipEntry = GetManifest(zip);
            var path = Extract(zipEntry);
            manifest = XDocument.Load(path);

            // Categories run in this order regardless of the order of names.
            if (names.Contains(SettingName.ApplicationSettings))
            {
                DoSettings();
            }
            if (names.Contains(SettingName.CustomStylesets))
            {
                DoFontsets();
            }
            if (names.Contains(SettingName.CustomTables))
            {
                DoTables();
            }
            if (names.Contains(SettingName.CustomTemplates))
            {
                DoWizards();
            }

            // Each category reads settings through CheckReadSettings or GetSetting, so appSettings
            // is non-null and saved whenever at least one category ran.
            if (appSettings != null)
            {
                StoreHelper.Save(appSettings);
            }
        }

        private static ZipEntry GetManifest(ZipFile zip)
        {
            return GetZipFile(zip, ManifestName);
        }

        private static ZipEntry GetZipFile(ZipFile zip, string fileName)
        {
            // The slash means only entries inside a folder match:
            // "export/FSProSettingsExportManifest.xml" matches, but a root-level entry of the same
            // name does not. SingleOrDefault returns null when nothing matches and throws when
            // more than one entry does.
            fileName = "/" + fileName;
            return zip.Entries.SingleOrDefault(x => !x.IsDirectory && x.FileName.EndsWith(fileName));
        }

        private void DoSettings()
        {
            CheckReadSettings();

            var updateTspOptionsScr = GetSetting("UpdateTSPOptionsScr") == "1";
            var blockLineIndent = float.Parse(GetSetting("blocklineindent"));
        }

        private void DoFontsets()
        {
            CheckReadSettings();

            string defaultName;
            var fontsets = GetFontsets(out defaultName);
            foreach (var set in fontsets)
            {
                var rawEntry = GetZipFile(zip, set.Item2);
                // Sets whose file is missing from the archive are skipped, as is the imistyles.xml
                // style file; if the skipped set was the default, the prompt below is suppressed.
                if (rawEntry == null || set.Item2 == "imistyles.xml")
                {
                    if (set.Item1 == defaultName)
                    {
                        defaultName = null;
                    }
                    continue;
                }

                var file = Extract(rawEntry);
                // Each fontset file becomes a style set named after its manifest entry and stored
                // under a file name from StoreRegistry.
                var style = Settings42.ImportStyle(file);
                style.Name = set.Item1;
                var destination = destFolder + StoreRegistry.GetName<FontSet>(set.Item1);
                StoreHelper.SaveTo(style, destination);                
            }

            if (defaultName != null)
            {
                // Asks whether the archive's default should replace the current one, or the
                // Default text when none is set; Yes only changes appSettings, which Import saves
                // afterwards.
                var def = Translation.Literal(appSettings.DefaultFontSetName ?? Translations.Default.Text);
                var other = Translation.Literal(defaultName);
                var msg = FSProMessages.ReplaceFontset;
                if (msg.Show(def, other) == DialogMsg.DialogResult.Yes)
                {
                    appSettings.DefaultFontSetName = defaultName;
                }
            }
        }

        private void DoTables()
        {
            var filename = GetSetting("TableLocalInfoFileName");
            var rawEntry = GetZipFile(zip, filename);
            var file = Extract(rawEntry);

            // Only user-defined tables come back; with none, nothing is written.
            var all = Settings42.ImportTables(file);
            if (all.Count == 0) return;

            var destination = destFolder + StoreRegistry.GetName<List<FSProTable>>(null);
            StoreHelper.SaveTo(all, destination);
        }

        private void DoWizards()
        {
            var filename = GetSetting("WizardDocumnetListFileName");
            var rawEntry = GetZipFile(zip, filename);
            var file = Extract(rawEntry);

            var all = Settings42.ImportTemplates(file);
            if (all.Count == 0) return;

            var subFolder = destFolder + "Wizard Docs\\";
            System.IO.Directory.CreateDirectory(subFolder);
            // Each template file is moved from the working folder into Wizard Docs, replacing a
            // file of the same name. A template whose file is not in the archive stays in the
            // saved list without a file.
            foreach (var doc in all)
            {
                var z = GetZipFile(zip, doc.FileName);
                if (z == null) continue;

                var f = Extract(z);
                var target = subFolder + System.IO.Path.GetFileName(doc.FileName);
                if (System.IO.File.Exists(target))
                {
                    System.IO.File.Delete(target);
                }
                System.IO.File.Move(f, target);
            }
            var destination = destFolder + StoreRegistry.GetName<List<WizardDoc>>(null);
            StoreHelper.SaveTo(all, destination);
        }

        private void CheckReadSettings()
        {
            if (settings == null)
            {
                // The root's first node must be an element container, and its element children are
                // the name-value settings.
                settings = (manifest.Root.FirstNode as XContainer).Nodes().OfType<XElement>().ToList();
                appSettings = StoreHelper.Read<FSPro5Settings>();
            }
        }

        private string GetSetting(string name)
        {
            CheckReadSettings();
            // Single throws when the name is absent or repeated; repeated names go through
            // GetSettings instead.
            return settings.Single(x => x.Name == name).Value;
        }

        private string[] GetSettings(string name)
        {
            CheckReadSettings();
            return settings.Where(x => x.Name == name).Select(x => x.Value).ToArray();
        }

        private List<Tuple<string, string>> GetFontsets(out string defaultName)
        {
            defaultName = null;

            var sets = GetSettings("fontset");
            var fontsets = new List<Tuple<string, string>>();
            foreach (var set in sets)
            {
                // Each fontset value is an HTML-encoded XML element with name, filename and
                // default attributes; if several have default="true" the last one wins.
                var decoded = WebUtility.HtmlDecode(set);
                var element = XElement.Parse(decoded);
                var name = element.Attribute(XName.Get("name")).Value;
                var storeFileName = element.Attribute(XName.Get("filename")).Value;

                var isDefault = element.Attribute(XName.Get("default")).Value;
                if (isDefault == "true")
                {
                    defaultName = name;
                }

                fontsets.Add(new Tuple<string, string>(name, storeFileName));
            }
            return fontsets;
        }

        private string Extract(ZipEntry file)
        {
            // Forward slashes in the entry name become backslashes appended to workingFolder,
            // giving where ZipEntry.Extract writes the file.
            var path = workingFolder + file.FileName.Replace("/", "\\");
            if (!IsInsideWorkingFolder(path))
            {
                // The check runs before extraction, so an entry such as "../x.xml" throws without
                // writing anything.
                throw new InvalidOperationException("Archive entry '" + file.FileName + "' lies outside the extraction folder.");
            }

            file.Extract(workingFolder);
            return path;
        }

        private bool IsInsideWorkingFolder(string path)
        {
            // An empty working folder stands for the current directory. The trailing backslash
            // keeps a sibling such as "C:\work2" from passing as inside "C:\work", and the
            // comparison ignores case.
            var baseFull = System.IO.Path.GetFullPath(string.IsNullOrEmpty(workingFolder) ? "." : workingFolder);
            if (!baseFull.EndsWith("\\"))
            {
                baseFull += "\\";
            }
            return System.IO.Path.GetFullPath(path).StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }
    }
}
