/*
 * Maps stored data types to folders and file names, and manages the Word add-in's registry state.
 * A path is the name from GetName (type name, alias, optional special name, extension) joined to
 * the folder from LocationOf, which uses the StoreLocation registered for the type or LocalData.
 * Folder lookups create missing directories and cache the program root and the o:\ check in static
 * fields. Registrations live in static dictionaries and must be made before paths for that type
 * are asked for.
 */
using TorlaRio.Core.Helpers;
using TorlaRio.Core.I18n;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace TorlaRio.Core.Store
{
    public static class StoreRegistry
    {
        #region Constants

        /// <summary>
        /// Prefix for per-user add-in keys; the add-in name is appended to reach the key whose
        /// Manifest and LoadBehavior values are read.
        /// </summary>
        public const string AddinsPath = @"Software\Microsoft\Office\Word\Addins\";
        public const string FsproRegisterPath = @"Software\TorlaRio\Fs Pro\5.0";
        /// <summary>
        /// The {0} slot takes each entry of Versions in turn when GetDisabledItemsKey searches for
        /// the disabled-items key.
        /// </summary>
        public const string DisabledAddinPath = @"Software\Microsoft\Office\{0}\Word\Resiliency\DisabledItems";

        const string WordAddinName = "TorlaRio.FSPro.Word";
        /// <summary>
        /// ProgFilesFile and ProgFilesFol insert this name after a \Data\ segment as a second place
        /// to look, e.g. o:\Data\x.dat becomes o:\Data\DataRoot6\x.dat.
        /// </summary>
        const string DataFolderName = "DataRoot6";
        /// <summary>
        /// Appended by GetName whenever the extension is asked for, which is the default.
        /// </summary>
        const string DataExtension = ".dat";

        #endregion

        #region Properties

        /// <summary>
        /// Filled on the first ProgFiles lookup from GetRootPath and reused afterwards, so the
        /// registry is read once per process.
        /// </summary>
        static string RootPath = null;

        /// <summary>
        /// Available solution root override used for data store
        /// </summary>
        static bool? MySolnRootExists = null;
        /// <summary>
        /// When true, ProgFilesData resolves to o:\Data instead of the Data folder under the
        /// program root.
        /// </summary>
        static bool _useSolnRootForData = false;
        public static bool UseSolnRootForData
        {
            get { return StoreRegistry._useSolnRootForData; }
            set { StoreRegistry._useSolnRootForData = value; }
        }
        public static bool SolnRootExists
        {
            // Directory.Exists runs once and the result stays in MySolnRootExists for the life of
            // the process, so a drive that appears later is not seen.
            get { return (MySolnRootExists ?? (MySolnRootExists = Directory.Exists(@"o:\"))).Value; }
        }

        /// <summary>
        /// Order matters: GetDisabledItemsKey takes the first of these whose key exists.
        /// </summary>
        public readonly static string[] Versions = new string[] { "14.0", "15.0", "16.0" };


        #endregion

        #region Global Setup

        /// <summary>
        /// Keyed by the type's base name without extension; the value replaces that whole base name
        /// in GetName.
        /// </summary>
        private readonly static Dictionary<string, string> Aliases = new Dictionary<string, string>();
        /// <summary>
        /// Keyed by the name with extension and with any alias already applied, which matches the
        /// key LocationOf&lt;T&gt; looks up.
        /// </summary>
        private readonly static Dictionary<string, StoreLocation> Locations = new Dictionary<string, StoreLocation>();

        #endregion

        #region Public Methods

        /// <summary>
        /// Dictionary.Add throws if the type already has an alias. Register the alias before
        /// RegisterLocation for the same type, because the location key is computed with the alias
        /// in place; an alias added later changes the lookup key and the type falls back to
        /// LocalData.
        /// </summary>
        public static void RegisterAlias<T>(string alias)
        {
            var name = GetName<T>(null, false);
            Aliases.Add(name, alias);
        }

        /// <summary>
        /// Registering the same type twice throws from Dictionary.Add.
        /// </summary>
        public static void RegisterLocation<T>(StoreLocation locn)
        {
            var name = GetName<T>(null);
            Locations.Add(name, locn);
        }

        /// <summary>
        /// Returns the root folder for a given location, optionally specifying relative sub-folders at the end
        /// </summary>
        /// <param name="locn"></param>
        /// <param name="subFolders"></param>
        public static string FolderOf(StoreLocation locn, params string[] subFolders)
        {
            //Get the root folder
            var folder = LocationOf(locn);

            //build up any sub folders on it
            folder = BuildFolderFromParts(folder, subFolders);

            //folder can then be used to concantate a non-folder name on the end
            if (!folder.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                folder = folder + Path.DirectorySeparatorChar;
            }
            return folder;
        }

        /// <summary>
        /// Returns the location a given type should be stored in. Note this is the FOLDER only, not including naming
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static string LocationOf<T>()
        {
            var name = GetName<T>(null);
            // Unregistered types default to LocalData, the Data folder under the user's local
            // profile.
            StoreLocation locn = Locations.ContainsKey(name) ? Locations[name] : StoreLocation.LocalData;

            return LocationOf(locn);
        }

        /// <summary>
        /// Given a type designated as being either a program files data type, or at a single user location,
        /// returns the location where that type is stored
        /// </summary>
        /// <param name="locn"></param>
        /// <returns></returns>
        public static string LocationOf(StoreLocation locn)
        {
            if (locn != StoreLocation.Local)
                LogHelper.Info(string.Format("Getting location for : {0}", locn));
            string path = null;

            switch (locn)
            {
                // The program root is resolved from the registry once and cached in RootPath.
                case StoreLocation.ProgFiles: path = RootPath ?? (RootPath = GetRootPath()); break;
                case StoreLocation.ProgFilesData:
                    if (UseSolnRootForData)
                    {
                        // This path is returned as is; unlike the other branch, it is not created
                        // if missing.
                        path = Path.Combine(@"o:\", "Data");
                    }
                    else
                    {
                        path = LocationOf(StoreLocation.ProgFiles);
                        path = BuildFolderFromParts(path, "Data");
                    }
                    break;
                case StoreLocation.ProgFilesDataLang:
                    // Throws DirectoryNotFoundException if neither the program folder nor the o:\
                    // fallbacks hold the languages folder.
                    path = ProgFilesFol(@"Data\Languages", "Program Files / Languages");
                    break;
                case StoreLocation.Roaming:
                case StoreLocation.Local:
                    path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    if (locn == StoreLocation.LocalData || locn == StoreLocation.Local)
                    {
                        path = path.Replace("\\Roaming", "\\Local");
                    }
                    path = BuildFolderFromParts(path, "TorlaRio", "FS Pro 6");
                    break;
                case StoreLocation.RoamingData:
                case StoreLocation.LocalData:
                    // Each data location is its profile root plus a Data sub-folder, reached by
                    // recursing into the matching root case.
                    path = LocationOf(locn == StoreLocation.RoamingData ? StoreLocation.Roaming : StoreLocation.Local);
                    path = BuildFolderFromParts(path, "Data");
                    break;
                case StoreLocation.MyDocuments: path = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments); break;
                // Word's user templates folder.
                case StoreLocation.NormalTemplate:
                    path = BuildFolderFromParts(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft", "Templates");
                    break;
                // Any StoreLocation value without a case here throws, so a new enum member needs a
                // branch before it is used.
                default: throw new ArgumentOutOfRangeException("StoreRegistry has not defined a path for " + locn);
            }
            if (locn != StoreLocation.Local)
                LogHelper.Info(string.Format("Location is :'{0}", path));
            return path;
        }

        /// <summary>
        /// Returns the full file path that the given generic type+id should be stored in
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static string GetPath<T>(string splName = null)
        {
            // Example: GetPath<List<Item>>("a") with no alias or location registered gives the
            // local data folder plus ItemList.a.dat.
            var name = GetName<T>(splName);
            name = Path.Combine(LocationOf<T>(), name);
            return name;
        }

        /// <summary>
        /// Returns the full file path that the given generic type+id should be stored in
        /// </summary>
        public static string GetPath<T>(string splName, StoreLocation locn)
        {
            // The folder comes from the given location, ignoring any location registered for T.
            var name = GetName<T>(splName);
            name = Path.Combine(LocationOf(locn), name);
            return name;
        }

        /// <summary>
        /// Returns the name of the file that would be stored for the 
        /// type (using any registered aliases). Includes extension
        /// </summary>
        public static string GetName<T>(string splName)
        {
            return GetName<T>(splName, true);
        }

        /// <summary>
        /// Gets a file name from the ProgFilesRoot
        /// </summary>
        public static string ProgFilesFile(string fileRelName, string failMsg)
        {
            var fileName = Path.Combine(LocationOf(StoreLocation.ProgFiles), fileRelName);
            // The o:\ fallback is tried only when the file is missing under the program root and
            // the o:\ drive was found at the first check.
            if (!File.Exists(fileName) && SolnRootExists)
            {
                bool prefixed = false;
                // A name without Data\ is placed under Data\Root6, e.g. x.dll becomes
                // o:\Data\Root6\x.dll; a name that already contains Data\ is kept and marked
                // prefixed for the second try below.
                if (!fileRelName.Contains("Data\\"))
                    fileRelName = Path.Combine("Data", "Root6", fileRelName);
                else
                    prefixed = true;
                fileName = Path.Combine(@"o:\", fileRelName);
                // Only prefixed names get the DataFolderName retry, and the altered path is used
                // only if that file exists; otherwise the plain o:\ path stays.
                if (!File.Exists(fileName) & prefixed)
                {
                    //NB that we should more correctly use a replace string [DATA] or such, but this is much easier
                    var altName = fileName.Replace("\\Data\\",
                        string.Format("\\Data\\{0}\\", DataFolderName));
                    if (File.Exists(altName))
                        fileName = altName;
                }
            }
            // With a null failMsg no check is made and a missing path is returned as is;
            // ExecEnable and ExecInstall rely on this and test File.Exists themselves.
            if (failMsg != null)
                IOHelper.CheckFileExists(fileName, failMsg);
            return fileName;
        }
        /// <summary>
        /// Tries the program root, then o:\ plus the relative name, then the DataFolderName variant
        /// when the path has a \Data\ segment. Unlike ProgFilesFile it always throws if the final
        /// folder is missing, with a translated message naming folderFor and the path.
        /// </summary>
        public static string ProgFilesFol(string folRelName, string folderFor)
        {
            var fileName = Path.Combine(LocationOf(StoreLocation.ProgFiles), folRelName);
            if (!Directory.Exists(fileName) && SolnRootExists)
            {
                fileName = Path.Combine(@"o:\", folRelName);
                if (!Directory.Exists(fileName) && fileName.Contains("\\Data\\"))
                {
                    //NB that we should more correctly use a replace string [DATA] or such, but this is much easier
                    var altName = fileName.Replace("\\Data\\",
                        string.Format("\\Data\\{0}\\", DataFolderName));
                    if (Directory.Exists(altName))
                        fileName = altName;
                }
            }
            if (!Directory.Exists(fileName))
            {
                throw new DirectoryNotFoundException(
                    Messages.DirectoryMissing.Format(
                    Translation.Literal(folderFor), Translation.Literal(fileName)));
            }
            return fileName;
        }

        /// <summary>
        /// Get the folder from which the application was loaded
        /// </summary>
        static string GetRootPath()
        {
            string path = null;
            // WordAddinName is a non-empty constant, so the registry branch is the one that runs.
            if (string.IsNullOrEmpty(WordAddinName))
            {
                path = typeof(StoreRegistry).Assembly.CodeBase;
            }
            else
            {
                //PRetty crude way of calculating
                using (var regKey = Registry.CurrentUser.OpenSubKey(AddinsPath + WordAddinName, false))
                {
                    // A missing add-in key throws, and since RootPath stays null the next
                    // ProgFiles lookup reads the registry again.
                    if (regKey == null) { throw new ArgumentOutOfRangeException("AddinName: ", WordAddinName, "Unable to find installed Addin in the registry"); }
                    path = (string)regKey.GetValue("Manifest");
                    // The Manifest value can carry a |vstolocal suffix, which is stripped before
                    // the path is used.
                    path = path.Replace("|vstolocal", string.Empty);
                }
            }
            path = path.Replace("file:///", string.Empty).Replace("/", "\\");

            return new FileInfo(path).Directory.FullName;
        }

        #endregion



        /// <summary>
        /// Returns the name of the file that would be stored for the 
        /// type (using any registered aliases). Includes or excludes extension
        /// </summary>
        static string GetName<T>(string splName, bool includeExtension)
        {
            // Arrays map to their element name plus List, e.g. Item[] becomes ItemList.
            var name = typeof(T).Name.Replace("[]", "List");
            // Generic List<T> and ObservableCollection<T> have names like List`1, so the first
            // generic argument is used instead; ObservableCollection<Item> also becomes ItemList
            // and shares a file name with List<Item>.
            if (typeof(T).IsGenericType
                && (name.StartsWith("List")
                || name.StartsWith("ObservableCollection"))
               )
            //add "List" for lists of objects if not already "List" is ObservableCollection generated name
            {
                name = typeof(T).GetGenericArguments()[0].Name + "List";
            }
            name = SubtituteAliases(name);
            if (splName != null)
            {
                // A special name makes a sibling file, e.g. Settings plus "user" gives
                // Settings.user.dat.
                name = name + "." + splName;
            }
            if (includeExtension)
            {
                name = name + DataExtension;
            }
            return name;
        }


        static string BuildFolderFromParts(string root, params string[] subFolders)
        {
            root = Path.Combine(root, Path.Combine(subFolders));
            if (!Directory.Exists(root))
            {
                Directory.CreateDirectory(root);
            }
            return root;
        }

        static string SubtituteAliases(string name)
        {
            if (Aliases.ContainsKey(name))
            {
                return Aliases[name];
            }
            else
                return name;
        }


        public static void EnsureAddinEnabled(string addinName)
        {
            // Load behaviour is set first, which starts an install if the add-in key is missing,
            // then any disabled-items entry for the add-in is removed.
            SetAddinLoadBehavior(addinName);
            ActivateDisabledAddin(addinName);
        }
        private static void ActivateDisabledAddin(string addinName)
        {
            RegistryKey disabledItemsKey = GetDisabledItemsKey();

            if (disabledItemsKey != null)
            {
                string keyValue = GetDisabledItemsAddinValue(addinName, disabledItemsKey);
                if (keyValue != null) disabledItemsKey.DeleteValue(keyValue);
            }
        }
        private static RegistryKey GetDisabledItemsKey()
        {
            foreach (string version in Versions)
            {
                // Opened writable so ActivateDisabledAddin can delete a value from it.
                RegistryKey disabledItemsKey = Registry.CurrentUser.OpenSubKey(string.Format(DisabledAddinPath, version), true);
                if (disabledItemsKey != null) return disabledItemsKey;
            }
            return null;
        }
        private static string GetDisabledItemsAddinValue(string addinName, RegistryKey disabledItemsKey)
        {
            if (disabledItemsKey == null) return null;
            string[] valueNames = disabledItemsKey.GetValueNames();
            foreach (string valueName in valueNames)
            {
                RegistryValueKind valueKind = disabledItemsKey.GetValueKind(valueName);
                if (valueKind == RegistryValueKind.Binary)
                {
                    byte[] value = (byte[])disabledItemsKey.GetValue(valueName);
                    // As read here, bytes 0 to 3 are skipped, bytes 4 to 7 hold a byte length, and
                    // the name text starts at byte 12.
                    BinaryReader binaryReader = new BinaryReader(new MemoryStream(value));
                    binaryReader.ReadInt32();
                    int length = binaryReader.ReadInt32();
                    // Guards against short values; e.g. a length of 40 needs at least 52 bytes,
                    // and then 38 bytes, 19 UTF-16 characters, are decoded.
                    if (value.Length >= 12 + length)
                    {
                        string v = Encoding.Unicode.GetString(value, 12, length - 2);
                        // Case-insensitive substring match, so a shorter addinName can match a
                        // longer entry; the first matching value name is returned.
                        if (v.ToLower().Contains(addinName.ToLower()))
                        {
                            return valueName;
                        }
                    }
                }
            }
            return null;
        }
        private static void SetAddinLoadBehavior(string addinName)
        {
            using (RegistryKey regKey = Registry.CurrentUser.OpenSubKey(AddinsPath + @"\" + addinName, true))
            {
                if (regKey != null)
                {
                    object o = regKey.GetValue("LoadBehavior");
                    // Written only when LoadBehavior is not already 3, the value
                    // IsAddinLoadatStartup checks for.
                    if ((int)o != 3)
                        regKey.SetValue("LoadBehavior", "3", RegistryValueKind.DWord);
                }
                else
                {
                    // Without an add-in key, the shell executable is asked to install the add-in
                    // instead.
                    ExecInstall(addinName, true);
                }
            }
        }

        public static void ExecEnable(string addinName, bool enable)
        {
            // ProgFilesFile with a null message returns the path unchecked, so existence is tested
            // here before the o:\ build output is tried.
            var shellExe = StoreRegistry.ProgFilesFile("TorlaRio.FSPro.Shell.exe", null);
            if (!File.Exists(shellExe))
                shellExe = Path.Combine(@"o:\", @"FSPro\FSPro.Shell\bin\Debug\TorlaRio.FSPro.Shell.exe");
            if (File.Exists(shellExe))
            {
                // Only these two add-in names start a process; any other name does nothing. The
                // process is started and not waited on.
                switch (addinName)
                {
                    case "TorlaRio.FSPro.Assistant":
                        var info = new System.Diagnostics.ProcessStartInfo { UseShellExecute = false, FileName = shellExe };
                        info.Arguments = enable ? "/enable-assistant" : "/disable-assistant";
                        System.Diagnostics.Process.Start(info);
                        break;
                    case "TorlaRio.FSPro.Word":
                        var info2 = new System.Diagnostics.ProcessStartInfo { UseShellExecute = false, FileName = shellExe };
                        info2.Arguments = enable ? "/enable-addin" : "/disable-addin";
                        System.Diagnostics.Process.Start(info2);
                        break;
                }
            }
        }

        public static void ExecInstall(string addinName, bool install)
        {
            var shellExe = StoreRegistry.ProgFilesFile("TorlaRio.FSPro.Shell.exe", null);
            if (!File.Exists(shellExe))
                shellExe = Path.Combine(@"o:\", @"FSPro\FSPro.Shell\bin\Debug\TorlaRio.FSPro.Shell.exe");
            if (File.Exists(shellExe))
            {
                switch (addinName)
                {
                    case "TorlaRio.FSPro.Assistant":
                        var info = new System.Diagnostics.ProcessStartInfo { UseShellExecute = false, FileName = shellExe };
                        info.Arguments = install ? "/install-assistant" : "/uninstall-assistant";
                        System.Diagnostics.Process.Start(info);
                        break;
                    case "TorlaRio.FSPro.Word":
                        var info2 = new System.Diagnostics.ProcessStartInfo { UseShellExecute = false, FileName = shellExe };
                        info2.Arguments = install ? "/install" : "/uninstall";
                        System.Diagnostics.Process.Start(info2);
                        break;
                }
            }
        }

        public static bool IsAddinDisabled(string addinName)
        {
            // Disabled when LoadBehavior is not 3 or the add-in key is missing, or when a
            // disabled-items value names the add-in.
            if (!IsAddinLoadatStartup(addinName)) return true;
            if (IsAddinHardDisabled(addinName)) return true;
            return false;
        }
        private static bool IsAddinLoadatStartup(string addinName)
        {
            using (RegistryKey regKey = Registry.CurrentUser.OpenSubKey(AddinsPath + @"\" + addinName, true))
            {
                if (regKey != null)
                {
                    object o = regKey.GetValue("LoadBehavior");
                    if ((int)o == 3)
                        return true;
                }
            }
            return false;
        }
        private static bool IsAddinHardDisabled(string addinName)
        {
            RegistryKey disabledItemsKey = GetDisabledItemsKey();

            if (disabledItemsKey != null)
            {
                string keyValue = GetDisabledItemsAddinValue(addinName, disabledItemsKey);
                if (keyValue != null) return true;
            }
            return false;
            }


        /// <summary>
        /// Migrates from the version 5 user profile to version 6
        /// </summary>
        public static void CopyFSPro5UserData()
        {
            var folders = new List<string>() { "Data", "Map", "Block", "Settings", "Wizard Docs" };
            var files = new List<string>() { "ElementCreationSettings", "FSPro5Settings", "UpdateSettings", "UpdateVersion" };
            var appdataLocal = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            appdataLocal = appdataLocal.Replace("\\Roaming", "\\Local");
            var profile6 = Path.Combine(appdataLocal, "TorlaRio", "FS Pro 6");
            var profile5 = profile6.Replace("FS Pro 6", "FS Pro 5.0");
            // A Data folder in the new profile marks the copy as done, so this runs at most once
            // and only when the older profile folder exists.
            if (!IOHelper.DirectoryExists(Path.Combine(profile6, "Data"))) //hence 5-6 copy has not been done
            {
                if (IOHelper.DirectoryExists(profile5))
                {
                    Directory.CreateDirectory(profile6);
                    var dirs = Directory.GetDirectories(profile5);
                    foreach (var folder in dirs)
                    {
                        string folderName = new DirectoryInfo(folder).Name;
                        // Only the listed folders are copied, and only their top-level files;
                        // sub-folders inside them are not visited.
                        if (folders.Contains(folderName))
                        {
                            var targetFolder = Path.Combine(profile6, folderName);
                            Directory.CreateDirectory(targetFolder);
                            foreach (var file in Directory.GetFiles(folder))
                            {
                                var fileName = Path.GetFileName(file);
                                // Files whose base names are in the files list are left behind.
                                // File.Copy does not overwrite, so an existing target file throws.
                                if (!files.Contains(Path.GetFileNameWithoutExtension(file)))
                                {
                                    var targetFile = Path.Combine(targetFolder, fileName);
                                    File.Copy(file, targetFile);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
