using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Ionic.Zip;
using TorlaRio.Core.I18n;
using TorlaRio.Core.Store;
using TorlaRio.FSPro.Converters;
using TorlaRio.FSPro.Enums;
using TorlaRio.FSPro.Store;

namespace TorlaRio.FSPro
{
    /// <summary>
    /// Finds the settings the user works with: style sets, tables, templates, stylesheets and
    /// reusable units. Each item comes from one of three places, kept in its Location: "Builtin"
    /// (the install's Data folder), "Local" (the user's Data folder) or, for items imported from a
    /// 4.2 settings file, the name of their folder under the user's Settings folder. Reusable
    /// units are files in a folder per type in the user's folder. Nothing is cached: every Get
    /// reads the store.
    /// </summary>
    public static class SettingsManager
    {
        public const string Builtin = "Builtin";
        public const string Local = "Local";
        private const string ImportsFolder = "Settings";
        private const string ReusableExtension = ".xml";

        private static readonly Dictionary<ReusableItemType, string> ReusableFolders = new Dictionary<ReusableItemType, string>
        {
            { ReusableItemType.Map, "Map" },
            { ReusableItemType.Block, "Block" },
            { ReusableItemType.Section, "Section" },
            { ReusableItemType.Chapter, "Chapter" },
            { ReusableItemType.Part, "Part" },
        };

        /// <summary>
        /// The files of the user's folder that an export takes for each kind of setting, as a
        /// folder and a file pattern.
        /// </summary>
        private static Dictionary<SettingName, string[][]> SettingFiles => new Dictionary<SettingName, string[][]>
        {
            { SettingName.ApplicationSettings, new[] { new[] { "Data", StoreRegistry.GetName<FSPro5Settings>(null) } } },
            { SettingName.CustomTables, new[] { new[] { "Data", StoreRegistry.GetName<List<FSProTable>>(null) } } },
            { SettingName.CustomStylesets, new[] { new[] { "Data", StoreRegistry.GetName<FontSet>("*") } } },
            { SettingName.CustomTemplates, new[] { new[] { "Data", StoreRegistry.GetName<List<WizardDoc>>(null) }, new[] { "Wizard Docs", "*" } } },
            { SettingName.CustomStylesheets, new[] { new[] { "Data", StoreRegistry.GetName<List<Stylesheet>>(null) }, new[] { "Data/Css", "*" }, new[] { "Data/Stylesheets", "*" } } },
            { SettingName.ReusableMaps, new[] { new[] { "Map", "*" } } },
            { SettingName.ReusableBlocks, new[] { new[] { "Block", "*" } } },
            { SettingName.ReusableSections, new[] { new[] { "Section", "*" } } },
            { SettingName.ReusableChapters, new[] { new[] { "Chapter", "*" } } },
            { SettingName.ReusableParts, new[] { new[] { "Part", "*" } } },
        };

        #region Locations

        /// <summary>
        /// The file of the given special name that holds an item of type T from the item's place.
        /// </summary>
        public static string LocationOf<T>(IItemBase item, string name)
        {
            return Path.Combine(FolderOf(item), StoreRegistry.GetName<T>(name));
        }

        public static string LocationOf<T>(T item, string name = null) where T : IItemBase
        {
            return LocationOf<T>((IItemBase)item, name);
        }

        /// <summary>
        /// A folder among the files of an imported item, for example its wizard documents.
        /// </summary>
        public static string SubfolderOf(IItemBase item, string folder)
        {
            return Path.Combine(ImportFolder(item.Location), folder);
        }

        public static T GetFirstBuiltin<T>(List<T> items) where T : IItemBase
        {
            return items.FirstOrDefault(x => x.Location == Builtin);
        }

        public static void Refresh()
        {
        }

        private static string FolderOf(IItemBase item)
        {
            if (item.Location == Builtin)
                return StoreRegistry.LocationOf(StoreLocation.ProgFilesData);
            return item.IsImported ? ImportFolder(item.Location) : StoreRegistry.LocationOf(StoreLocation.LocalData);
        }

        private static string ImportFolder(string name)
        {
            return Path.Combine(StoreRegistry.LocationOf(StoreLocation.Local), ImportsFolder, name);
        }

        /// <summary>
        /// The built-in folder, the user's folder, then one folder per imported settings file.
        /// </summary>
        private static IEnumerable<IItemBase> Places()
        {
            yield return Place(Builtin, false);
            yield return Place(Local, false);
            var imports = Path.Combine(StoreRegistry.LocationOf(StoreLocation.Local), ImportsFolder);
            if (Directory.Exists(imports))
            {
                foreach (var folder in Directory.GetDirectories(imports).OrderBy(x => x))
                    yield return Place(Path.GetFileName(folder), true);
            }
        }

        private static IItemBase Place(string location, bool imported)
        {
            IItemBase place = new NamedItemBase();
            SetPlace(place, location, imported);
            return place;
        }

        private static T SetPlace<T>(T item, string location, bool imported) where T : IItemBase
        {
            item.Location = location;
            item.IsImported = imported;
            item.NameSuffix = imported ? " (" + location + ")" : string.Empty;
            return item;
        }

        /// <summary>
        /// Reads the list of type T kept in each place, each item marked with its place.
        /// </summary>
        private static List<T> ReadLists<T>() where T : IItemBase
        {
            var result = new List<T>();
            foreach (var place in Places())
            {
                var items = StoreHelper.ReadFrom<List<T>>(LocationOf<List<T>>(place, null), null);
                if (items != null)
                    result.AddRange(items.Select(x => SetPlace(x, place.Location, place.IsImported)));
            }
            return result;
        }

        /// <summary>
        /// Saves the items of the user's own place; built-in and imported ones stay where they are.
        /// </summary>
        private static void SaveList<T>(List<T> items) where T : IItemBase
        {
            var own = items.Where(x => x.Location != Builtin && !x.IsImported).ToList();
            StoreHelper.SaveTo(own, LocationOf<List<T>>(Place(Local, false), null));
        }

        #endregion

        #region Style sets, tables, templates and stylesheets

        /// <summary>
        /// One item per style set file; its Name is the file's special name, null for the built-in
        /// default.
        /// </summary>
        public static List<NamedItemBase> GetStylesetNames()
        {
            var result = new List<NamedItemBase>();
            foreach (var place in Places())
            {
                foreach (var name in StoreHelper.SpecialNames<FontSet>(FolderOf(place)))
                    result.Add(SetPlace(new NamedItemBase { Name = name }, place.Location, place.IsImported));
            }
            return result;
        }

        public static List<FontSet> GetStylesets()
        {
            var result = new List<FontSet>();
            foreach (var item in GetStylesetNames())
            {
                var set = StoreHelper.ReadFrom<FontSet>(LocationOf<FontSet>(item, item.Name), item.Name);
                if (set != null)
                    result.Add(SetPlace(set, item.Location, item.IsImported));
            }
            return result;
        }

        public static List<FSProTable> GetTables()
        {
            return ReadLists<FSProTable>();
        }

        public static void SaveTables(List<FSProTable> tables)
        {
            SaveList(tables);
        }

        public static List<WizardDoc> GetTemplates()
        {
            return ReadLists<WizardDoc>();
        }

        public static void SaveTemplates(List<WizardDoc> templates)
        {
            SaveList(templates);
        }

        public static List<Stylesheet> GetStylesheets()
        {
            return ReadLists<Stylesheet>();
        }

        public static void SaveStylesheets(List<Stylesheet> stylesheets)
        {
            SaveList(stylesheets);
        }

        #endregion

        #region Reusable units

        public static List<ReusableItem> GetReusable(ReusableItemType type)
        {
            var folder = ReusableFolderOf(type);
            return Directory.GetFiles(folder).OrderBy(x => x)
                .Select(path => SetPlace(new ReusableItem { Name = Path.GetFileNameWithoutExtension(path), Type = type, Path = path }, Local, false))
                .ToList();
        }

        public static string GetReusablePath(ReusableItem item)
        {
            var custom = item as CustomReusableItem;
            if (custom != null)
                return custom.CustomPath;
            return item.Path ?? GetReusablePath(item.Type, item.Name);
        }

        public static string GetReusablePath(ReusableItemType type, string name)
        {
            return GetReusablePath(ReusableFolderOf(type), name);
        }

        public static string GetReusablePath(string folder, string name)
        {
            return Path.Combine(folder, name + ReusableExtension);
        }

        public static string GetPathIfFileExists(ReusableItemType type, string name)
        {
            return GetPathIfFileExists(ReusableFolderOf(type), name);
        }

        public static string GetPathIfFileExists(string folder, string name)
        {
            var path = GetReusablePath(folder, name);
            return File.Exists(path) ? path : null;
        }

        public static void DeleteReusable(List<ReusableItem> items)
        {
            foreach (var item in items)
                File.Delete(GetReusablePath(item));
        }

        /// <summary>
        /// The folder the user chose for the kind of unit in the application settings, else the
        /// kind's folder in the user's folder.
        /// </summary>
        private static string ReusableFolderOf(ReusableItemType type)
        {
            var settings = StoreHelper.ReadOrDefault<FSPro5Settings>();
            var custom = new Dictionary<ReusableItemType, string>
            {
                { ReusableItemType.Map, settings.ReusableMapCustomPath },
                { ReusableItemType.Block, settings.ReusableBlockCustomPath },
                { ReusableItemType.Section, settings.ReusableSectionCustomPath },
                { ReusableItemType.Chapter, settings.ReusableChapterCustomPath },
                { ReusableItemType.Part, settings.ReusablePartCustomPath },
            }[type];
            var folder = string.IsNullOrEmpty(custom) ? Path.Combine(StoreRegistry.LocationOf(StoreLocation.Local), ReusableFolders[type]) : custom;
            Directory.CreateDirectory(folder);
            return folder;
        }

        #endregion

        #region Import and export

        /// <summary>
        /// Imports the chosen kinds of settings from the settings file, or exports them to it. A
        /// file exported by FS Pro 4.2 is imported into a folder of its own; a file exported here
        /// holds the user's files and they are put back in the user's folder.
        /// </summary>
        public static void ImportExport(UIData.Settings settings)
        {
            if (settings.ImportNotExport)
                Import(settings.FileName, settings.Names);
            else
                Export(settings.FileName, settings.Names);
        }

        private static void Export(string fileName, List<SettingName> names)
        {
            var root = StoreRegistry.LocationOf(StoreLocation.Local);
            using (var zip = new ZipFile())
            {
                foreach (var file in names.SelectMany(x => SettingFiles[x]))
                {
                    var folder = Path.Combine(root, file[0]);
                    if (!Directory.Exists(folder))
                        continue;
                    foreach (var path in Directory.GetFiles(folder, file[1]))
                        zip.AddFile(path, file[0]);
                }
                zip.Save(fileName);
            }
        }

        private static void Import(string fileName, List<SettingName> names)
        {
            using (var zip = ZipFile.Read(fileName))
            {
                if (SettingsImporter42.ZippedByLegacy(zip))
                {
                    ImportLegacy(zip, Path.GetFileNameWithoutExtension(fileName), names);
                    return;
                }

                var files = names.SelectMany(x => SettingFiles[x]).ToList();
                var entries = zip.Entries.Where(x => !x.IsDirectory && IsSettingFile(x.FileName, files)).ToList();
                if (entries.Count == 0)
                {
                    FSProMessages.ImportInvalid.Show(Translation.Literal(fileName));
                    return;
                }
                foreach (var entry in entries)
                    entry.Extract(StoreRegistry.LocationOf(StoreLocation.Local), ExtractExistingFileAction.OverwriteSilently);
            }
        }

        private static void ImportLegacy(ZipFile zip, string name, List<SettingName> names)
        {
            var destination = ImportFolder(name);
            if (Directory.Exists(destination))
            {
                if (FSProMessages.ImportSetExists.Show(Translation.Literal(name)) != DialogMsg.DialogResult.Yes)
                    return;
                Directory.Delete(destination, true);
            }
            Directory.CreateDirectory(destination);

            // The importer joins these folders and the names in the file without separators
            var working = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(working);
            try
            {
                new SettingsImporter42(zip, working + "\\", destination + "\\").Import(names);
            }
            finally
            {
                Directory.Delete(working, true);
            }
        }

        private static bool IsSettingFile(string entryName, List<string[]> files)
        {
            var folder = Path.GetDirectoryName(entryName.Replace('\\', '/')).Replace('\\', '/');
            var file = Path.GetFileName(entryName);
            return files.Any(x => x[0] == folder
                && Regex.IsMatch(file, "^" + Regex.Escape(x[1]).Replace("\\*", ".*") + "$", RegexOptions.IgnoreCase));
        }

        #endregion
    }
}
