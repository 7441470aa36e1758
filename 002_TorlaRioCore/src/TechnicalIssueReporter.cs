/*
 * Builds a technical-issue report for support: it gathers text about the user, machine, host
 * process and stored files into a uniquely named temp folder, copies selected configuration,
 * reusable-item and log files beside it, and zips that folder into the reports folder. MakeReport
 * drives the whole run, and the settings flags decide which sections are included. CalcOnly turns
 * the run into a dry estimate: sizes and counts are gathered, but no folders, copies, report text
 * or zip are produced. The temp folder is removed at the end whether the run succeeds or throws.
 */
using Ionic.Zip;
using TorlaRio.Core.Helpers;
using TorlaRio.Core.Store;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Management;
using System.Security.Principal;

namespace TorlaRio.Core
{
    /// <summary>
    /// Collects the report sections and writes the zip. The optional text pieces are appended to
    /// one "Issue Report.txt", and the files are copied into subfolders of the same temp tree.
    /// </summary>
    public class TechnicalIssueReporter
    {
        /// <summary>
        /// Resolved from StoreRegistry on each access. MakeReport creates the folder before
        /// zipping, and GetReportZipPath saves into it. The extended configuration copy leaves this
        /// folder out, so earlier report zips are not packed into a new one.
        /// </summary>
        public static string ReportsFolder => StoreRegistry.FolderOf(StoreLocation.Local, new [] {"TechReports"});

        /// <summary>
        /// Written verbatim into the text report by ReportFSProVersion, together with DateValue. A
        /// null value shows as an empty value after the label.
        /// </summary>
        public string FSProVersion { get; set; }
        public string DateValue { get; set; }
        /// <summary>
        /// Called without a null check whenever IncludeReusableItemsFromRibbon is set, so it must
        /// be assigned before such a run.
        /// </summary>
        public Func<ReusableItemsInfo> ReusableUnitsProvider { get; set; }
        /// <summary>
        /// May be left null. MakeReport then skips the current-file copy even if CopyCurrentFile is
        /// set.
        /// </summary>
        public Func<string> CurrentDocumentPathProvider { get; set; }

        /// <summary>
        /// Three lines: a header followed by the two caller-supplied strings.
        /// </summary>
        private void ReportFSProVersion(StringBuilder sb)
        {
            sb.AppendLine("FS Pro for Word Information:");
            sb.AppendLine("Version: " + FSProVersion);
            sb.AppendLine("Date: " + DateValue);
        }

        /// <summary>
        /// Environment facts first, then six WMI classes in a fixed order. Each FillWMI call
        /// catches its own errors, so a class that fails to load only adds an error line and the
        /// later classes are still queried.
        /// </summary>
        private void ReportWindowsVersion(StringBuilder sb)
        {
            sb.AppendLine("OS Information (Environment):");
            sb.AppendLine("Version: " + Environment.OSVersion);
            sb.AppendLine(string.Format("64bit: {0}", Environment.Is64BitOperatingSystem));
            sb.AppendLine("SystemDirectory: " + Environment.SystemDirectory);
            sb.AppendLine(string.Format("ProcessorCount: {0}", Environment.ProcessorCount));
            sb.AppendLine("UserDomainName: " + Environment.UserDomainName);
            sb.AppendLine("UserName: " + Environment.UserName);
            sb.AppendLine("MachineName: " + Environment.MachineName);

            FillWMI(sb, "Win32_Processor");
            FillWMI(sb, "Win32_ComputerSystem");
            FillWMI(sb, "Win32_DiskDrive");
            FillWMI(sb, "Win32_OperatingSystem");
            FillWMI(sb, "Win32_SystemDevices");
            FillWMI(sb, "Win32_StartupCommand");
        }

        /// <summary>
        /// Prints, for every instance, one "Name: value" line per property of the class schema,
        /// with no separator between instances. A class with 3 instances and 20 properties yields
        /// 60 lines. Any exception is written into the report text and also logged, and it is not
        /// rethrown.
        /// </summary>
        private void FillWMI(StringBuilder sb, string path)
        {
            sb.AppendLine("WMI Info: " + path);
            try
            {
                var mc = new ManagementClass(path);
                var instances = mc.GetInstances();
                var properties = mc.Properties;

                foreach (var instance in instances)
                {
                    foreach (var property in properties)
                    {
                        sb.AppendLine(property.Name + ": " + instance.Properties[property.Name].Value);
                    }
                }
            }
            catch (Exception exc)
            {
                sb.AppendLine("Error: " + exc);
                LogHelper.Error("TIR: WMI Error: " + exc);
            }
        }

        /// <summary>
        /// Reads the version of the current process's main module and the machine-wide ClickToRun
        /// configuration values. Unlike the WMI and drive sections, this method has no try/catch,
        /// so an exception here propagates out of MakeReport.
        /// </summary>
        private void ReportWordInfo(StringBuilder sb)
        {
            var modulePath = Process.GetCurrentProcess().MainModule.FileName;
            var versionInfo = FileVersionInfo.GetVersionInfo(modulePath);
            sb.AppendLine("Word executable version:");
            sb.AppendLine("Product version: " + versionInfo.ProductVersion);
            sb.AppendLine("File version: " + versionInfo.FileVersion);
            sb.AppendLine(string.Format("64bit: {0}", Environment.Is64BitProcess));

            // OpenSubKey returns null when the key is absent, and that case is skipped. Each value
            // is written only when it is non-empty.
            using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default).OpenSubKey(@"SOFTWARE\Microsoft\Office\ClickToRun\Configuration"))
            {
                if (key != null)
                {
                    string cdnBaseUrl = (string)key.GetValue("CDNBaseUrl");
                    string productReleaseIds = (string)key.GetValue("ProductReleaseIds");
                    string versionToReport = (string)key.GetValue("VersionToReport");
                    string clientVersionToReport = (string)key.GetValue("ClientVersionToReport");
                    if (!string.IsNullOrEmpty(cdnBaseUrl))
                    {
                        sb.AppendLine("CDNBaseUrl: " + cdnBaseUrl);
                    }
                    if (!string.IsNullOrEmpty(productReleaseIds))
                    {
                        sb.AppendLine("ProductReleaseIds: " + productReleaseIds);
                    }
                    if (!string.IsNullOrEmpty(versionToReport))
                    {
                        sb.AppendLine("VersionToReport: " + versionToReport);
                    }
                    if (!string.IsNullOrEmpty(clientVersionToReport))
                    {
                        sb.AppendLine("ClientVersionToReport: " + clientVersionToReport);
                    }
                }
            }
        }

        /// <summary>
        /// Thin wrapper over Path.Combine, used to join every report path under the temp folder.
        /// </summary>
        string CombinePath(string dir, string path)
        {
            return Path.Combine(dir, path);
        }

        /// <summary>
        /// Flattens the files into dest by file name alone. File.Copy is called without overwrite,
        /// so if two sources share a name, the second copy throws; that failure is logged and the
        /// loop moves on to the next file.
        /// </summary>
        void CopyFiles(IEnumerable<string> files, string dest)
        {
            foreach (var file in files)
            {
                var fileName = Path.GetFileName(file);
                var fileDest = Path.Combine(dest, fileName);
                try
                {
                    File.Copy(file, fileDest);
                }
                catch (Exception exc)
                {
                    LogHelper.Error("TIR: File copy error to " + fileDest, exc, true);
                }
            }
        }

        /// <summary>
        /// Dry-run switch. Folder creation, copies, text writes, the process list, the WMI section
        /// and the zip are all skipped. TotalBytes and FilesCount are still filled in, and ZipPath
        /// stays unset.
        /// </summary>
        public bool CalcOnly { get; set; }

        /// <summary>
        /// Does nothing in CalcOnly mode. A creation failure is logged rather than thrown, so any
        /// later write into that folder is where the failure will surface.
        /// </summary>
        void CreateDirectoryWrapper(string path)
        {
            if (CalcOnly)
                return;

            try
            {
                Directory.CreateDirectory(path);
            }
            catch (Exception exc)
            {
                LogHelper.Error("TIR: CreateDirectory error", exc, true);
            }
        }

        /// <summary>
        /// Guards CopyFiles with CalcOnly, so every file copy in a report goes through this check.
        /// </summary>
        void CopyFilesWrapper(IEnumerable<string> files, string dest)
        {
            if (CalcOnly)
                return;
            CopyFiles(files, dest);
        }

        /// <summary>
        /// Runs the sections in a fixed order: user and comment text, Log folder, user config,
        /// system config, system info, extended config, reusable items, current document, and logs.
        /// Each step both copies its files (unless CalcOnly) and feeds sizeCounter and files, which
        /// become TotalBytes and FilesCount. Zipping happens last, inside the try, so that the
        /// finally block deletes the temp tree only after the zip is saved.
        /// </summary>
        public TechnicalIssueReport MakeReport(LogTechIssueSettings settings)
        {
            var report = new TechnicalIssueReport();

            // A fresh GUID in the folder name keeps concurrent or repeated runs from sharing a
            // temp folder.
            var dir = Path.Combine(Path.GetTempPath(), string.Format("FSPROReport-{0}", Guid.NewGuid()));
            var sizeCounter = new FileSizeCounter();

            CreateDirectoryWrapper(dir);

            // Source paths are kept in a set, so a file reached by two sections counts once in
            // FilesCount.
            var files = new HashSet<string>();

            // The only text file of the report. It is created by the first AppendAllText and grows
            // by appends in section order.
            var reportFile = CombinePath(dir, "Issue Report.txt");
            try
            {
                // The byte count uses Encoding.Default on the line without its newline, so the
                // estimate is slightly below the written size.
                var userInfo = "User: " + WindowsIdentity.GetCurrent().Name;
                sizeCounter.Add(Encoding.Default.GetByteCount(userInfo));
                if (!CalcOnly)
                {
                    File.AppendAllText(reportFile, userInfo + Environment.NewLine);
                }

                // Written only when both the flag and a non-empty value are present, with every
                // '#' removed from the value.
                if (!string.IsNullOrEmpty(settings.TicketNumber) && settings.HasTicketNumber)
                {
                    var ticketInfo = "Ticket number: " + settings.TicketNumber.Replace("#", "");
                    sizeCounter.Add(Encoding.Default.GetByteCount(ticketInfo));
                    if (!CalcOnly)
                    {
                        File.AppendAllText(reportFile, ticketInfo + Environment.NewLine);
                    }
                }

                if (!string.IsNullOrEmpty(settings.Comments))
                {
                    var sb = new StringBuilder();
                    sb.AppendLine("Comments:");
                    sb.AppendLine(settings.Comments);
                    sizeCounter.Add(Encoding.Default.GetByteCount(sb.ToString()));
                    if (!CalcOnly)
                    {
                        File.AppendAllText(reportFile, sb.ToString() + Environment.NewLine);
                    }
                }

                // Logs are gathered into this set first and copied in one pass near the end, into
                // the Log folder created just below.
                var chosenLogs = new HashSet<string>();

                var logDir = CombinePath(dir, "Log");

                CreateDirectoryWrapper(logDir);

                if (settings.IncludeUserConfigurationData)
                {
                    string userConfigurationDataDir = CombinePath(dir, "UserConfigurationData");

                    CreateDirectoryWrapper(userConfigurationDataDir);

                    var localUserData =
                        StoreRegistry.FolderOf(
                            StoreLocation.LocalData);

                    // Skips any file that has a path component exactly equal to "Log". This
                    // mirrors the directory filter given to the copy below, so the counted files
                    // track what is copied.
                    var localDirFiles = Directory.GetFiles(localUserData, "*", SearchOption.AllDirectories)
                        .Where(p => !p.Split(Path.DirectorySeparatorChar).Contains("Log"));

                    if (!CalcOnly)
                    {
                        CopyDirHelper.Copy(localUserData, userConfigurationDataDir, null,
                            di => di.Name != "Log");
                    }

                    // Counted even in CalcOnly mode. The copy itself happens above through
                    // CopyDirHelper, not file by file.
                    foreach (var file in localDirFiles)
                    {
                        files.Add(file);
                        sizeCounter.Add(file);
                    }
                }

                // Picks out four named files across two stores. Any file that does not exist is
                // silently left out of both the copy and the totals.
                if (settings.IncludeSystemConfigurationData)
                {
                    string systemConfigurationDataDir = CombinePath(dir, "SystemConfigurationData");

                    CreateDirectoryWrapper(systemConfigurationDataDir);

                    var systemConfigurationDataSet = new HashSet<string>();

                    var programDataPath =
                        StoreRegistry.FolderOf(StoreLocation.ProgFilesData);

                    var ssPath = Path.Combine(programDataPath, "SystemSettings.dat");
                    if (File.Exists(ssPath))
                    {
                        files.Add(ssPath);
                        systemConfigurationDataSet.Add(ssPath);
                        sizeCounter.Add(ssPath);
                    }

                    var fsPath = Path.Combine(programDataPath, "FontSet.dat");
                    if (File.Exists(fsPath))
                    {
                        files.Add(fsPath);
                        systemConfigurationDataSet.Add(fsPath);
                        sizeCounter.Add(fsPath);
                    }

                    var lsPath = Path.Combine(programDataPath, "LicenseServer.txt");
                    if (File.Exists(lsPath))
                    {
                        files.Add(lsPath);
                        systemConfigurationDataSet.Add(lsPath);
                        sizeCounter.Add(lsPath);
                    }

                    // The variable is reused for the ProgFiles store, which is where client.wyc is
                    // looked up.
                    programDataPath =
                        StoreRegistry.FolderOf(StoreLocation.ProgFiles);

                    var cPath = Path.Combine(programDataPath, "client.wyc");
                    if (File.Exists(cPath))
                    {
                        files.Add(cPath);
                        systemConfigurationDataSet.Add(cPath);
                        sizeCounter.Add(cPath);
                    }

                    // All four files land flat in SystemConfigurationData.
                    CopyFilesWrapper(systemConfigurationDataSet, systemConfigurationDataDir);
                }

                if (settings.IncludeSystemInfo)
                {
                    var sb = new StringBuilder();

                    // Windows version
                    if (!CalcOnly)
                    {
                        // In CalcOnly mode the environment and WMI part is skipped, so the
                        // estimated byte count for this section leaves it out.
                        ReportWindowsVersion(sb);
                    }

                    // Word executable version
                    ReportWordInfo(sb);

                    // FS Pro version
                    ReportFSProVersion(sb);

                    // Drives info
                    ReportDiskSpace(sb);

                    // WYS Files Sizes
                    var progFiles = new CalcDirSpaceHelper().CalcSize(
                        StoreRegistry.FolderOf(StoreLocation.ProgFiles));
                    // Appends a size tree of the ProgFiles store and then one of the Local store,
                    // each starting at indent 0.
                    ReportFilesDirsSizes(sb, progFiles, 0);
                    var localData = new CalcDirSpaceHelper().CalcSize(
                        StoreRegistry.FolderOf(StoreLocation.Local));
                    ReportFilesDirsSizes(sb, localData, 0);

                    sizeCounter.Add(Encoding.Default.GetByteCount(sb.ToString()));
                    if (!CalcOnly)
                    {
                        File.AppendAllText(reportFile, sb.ToString() + Environment.NewLine);
                    }

                    // The text report joins the files set only here, so it counts toward
                    // FilesCount only when system info is included, even though the user and
                    // comment lines are written in every run.
                    files.Add(reportFile);
                }

                // Counts and copies whole store trees, and also appends the running-process list
                // to the text report.
                if (settings.ExtendedConfigurationReport)
                {
                    var programDataDir = CombinePath(dir, @"ExtendedConfigurationReport\ProgFilesData");
                    var localDataDir = CombinePath(dir, @"ExtendedConfigurationReport\Local");

                    var programDataPath =
                        StoreRegistry.FolderOf(StoreLocation.ProgFilesData);

                    // Every file under ProgFilesData, searched recursively, is counted. The
                    // matching copy below uses no filter.
                    var pdFiles = Directory.GetFiles(programDataPath, "*", SearchOption.AllDirectories);
                    foreach (var file in pdFiles)
                    {
                        files.Add(file);
                        sizeCounter.Add(file);
                    }

                    if (!CalcOnly)
                    {
                        CopyDirHelper.Copy(programDataPath, programDataDir, null, null);
                    }

                    var localDataPath =
                        StoreRegistry.FolderOf(StoreLocation.Local);
 
                    // The full path is normalized to end in exactly one separator, so the prefix
                    // test matches only items inside the folder. For example, "...\TechReports\"
                    // does not match "...\TechReportsOld\a.zip".
                    var reportsPrefix = Path.GetFullPath(ReportsFolder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                    // Leaves out earlier report zips. Files under Log or Temp-named folders are
                    // still counted here, although the copy below skips those folders.
                    var ldFiles = Directory.GetFiles(localDataPath, "*", SearchOption.AllDirectories)
                        .Where(p => !Path.GetFullPath(p).StartsWith(reportsPrefix, StringComparison.OrdinalIgnoreCase));
                    foreach (var file in ldFiles)
                    {
                        files.Add(file);
                        sizeCounter.Add(file);
                    }

                    if (!CalcOnly)
                    {
                        // The process list is built and written only when not in CalcOnly, and it
                        // is not added to sizeCounter.
                        var sb = new StringBuilder();
                        ReportProcesses(sb);
                        File.AppendAllText(reportFile, sb.ToString() + Environment.NewLine);

                        // The directory filter skips folders named "Log", any folder whose name
                        // contains "Temp", and the reports folder. The reports folder is matched
                        // with the same trailing-separator normalization as reportsPrefix.
                        CopyDirHelper.Copy(localDataPath, localDataDir, null,
                            di => di.Name != "Log" && !di.Name.Contains("Temp")
                                && !string.Equals(di.FullName.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, reportsPrefix, StringComparison.OrdinalIgnoreCase));
                    }
                }

                // Five categories, each copied flat into its own subfolder under ReusableUnits and
                // added to the totals. A category with an empty list creates an empty folder.
                if (settings.IncludeReusableItemsFromRibbon)
                {
                    var reusableItemsDir = CombinePath(dir, "ReusableUnits");
                    var items = ReusableUnitsProvider();

                    // Blocks
                    var blocksDir = CombinePath(reusableItemsDir, "Blocks");
                    CreateDirectoryWrapper(blocksDir);
                    CopyFilesWrapper(items.Blocks, blocksDir);
                    foreach (var file in items.Blocks)
                    {
                        files.Add(file);
                        sizeCounter.Add(file);
                    }

                    // Maps
                    var mapDir = CombinePath(reusableItemsDir, "Maps");
                    CreateDirectoryWrapper(mapDir);
                    CopyFilesWrapper(items.Maps, mapDir);
                    foreach (var file in items.Maps)
                    {
                        files.Add(file);
                        sizeCounter.Add(file);
                    }

                    // Sections
                    var sectionsDir = CombinePath(reusableItemsDir, "Sections");
                    CreateDirectoryWrapper(sectionsDir);
                    CopyFilesWrapper(items.Sections, sectionsDir);
                    foreach (var file in items.Sections)
                    {
                        files.Add(file);
                        sizeCounter.Add(file);
                    }

                    // Chapters
                    var chaptersDir = CombinePath(reusableItemsDir, "Chapters");
                    CreateDirectoryWrapper(chaptersDir);
                    CopyFilesWrapper(items.Chapters, chaptersDir);
                    foreach (var file in items.Chapters)
                    {
                        files.Add(file);
                        sizeCounter.Add(file);
                    }

                    // Parts
                    var partsDir = CombinePath(reusableItemsDir, "Parts");
                    CreateDirectoryWrapper(partsDir);
                    CopyFilesWrapper(items.Parts, partsDir);
                    foreach (var file in items.Parts)
                    {
                        files.Add(file);
                        sizeCounter.Add(file);
                    }
                }

                // The document is copied flat into the root of the temp folder, next to the text
                // report.
                if (settings.CopyCurrentFile && CurrentDocumentPathProvider != null)
                {
                    // A null or empty current path is skipped.
                    var current = CurrentDocumentPathProvider();
                    if (!string.IsNullOrEmpty(current))
                    {
                        CopyFilesWrapper(new []{current}, dir);
                        sizeCounter.Add(current);
                        files.Add(current);
                    }
                }

                // The three log options form an else-if chain, so only the first flag set takes
                // effect. This branch keeps files whose name contains "logging.log" and whose last
                // write falls on today's local date.
                if (settings.IncludeLatestLog)
                {
                    var logs = Directory.GetFiles(LogHelper.LogFolder)
                                    .Where(f => f.Contains("logging.log"))
                                    .Select(f => new Tuple<string, DateTime>(f, new FileInfo(f).LastWriteTime))
                                    .Where(t => t.Item2.Date == DateTime.Now.Date)
                                    .Select(f => f.Item1)
                                    .ToList();

                    foreach (var log in logs)
                    {
                        chosenLogs.Add(log);
                        sizeCounter.Add(log);
                    }
                }
                else if (settings.Include10LatestLogs)
                {
                    // Sorted by last write time, newest first, and cut to at most 10.
                    var logs = Directory.GetFiles(LogHelper.LogFolder)
                                    .Where(f => f.Contains("logging.log"))
                                    .Select(f => new Tuple<string, DateTime>(f, new FileInfo(f).LastWriteTime))
                                    .OrderByDescending(f => f.Item2)
                                    .Take(10)
                                    .Select(f => f.Item1);

                    foreach (var log in logs)
                    {
                        chosenLogs.Add(log);
                        sizeCounter.Add(log);
                    }
                }
                else if (settings.IncludeAllLogs)
                {
                    // Takes every file in the log folder whose name contains "logging.log",
                    // whatever its age.
                    var logs = Directory.GetFiles(LogHelper.LogFolder)
                                    .Where(f => f.Contains("logging.log"))
                                    .ToList();

                    foreach (var log in logs)
                    {
                        chosenLogs.Add(log);
                        sizeCounter.Add(log);
                    }
                }

                // Merging into files here keeps FilesCount from double-counting a log that another
                // section already reached.
                foreach (var chosenLogFile in chosenLogs)
                {
                    files.Add(chosenLogFile);
                }

                // Flattened into Log by file name. If two logs share a name, only the first is
                // copied.
                CopyFilesWrapper(chosenLogs, logDir);

                if (!CalcOnly)
                {
                    // The reports folder must exist before Save. GetReportZipPath picks a name in
                    // it that is not already taken.
                    CreateDirectoryWrapper(ReportsFolder);

                    using (var zip = new ZipFile())
                    {
                        var zipPath = GetReportZipPath();

                        // Adds the whole temp tree, so the zip mirrors the folder layout built
                        // above.
                        zip.AddDirectory(dir);

                        zip.Save(zipPath);

                        report.ZipPath = zipPath;
                    }
                }

                // Filled in for both real and CalcOnly runs.
                report.TotalBytes = sizeCounter.TotalBytes;
                report.FilesCount = files.Count;
            }
            finally
            {
                // Best-effort cleanup that also runs when an exception is on its way out. Each
                // delete failure is swallowed, so cleanup never replaces the original exception.
                if (Directory.Exists(dir))
                {
                    // Files are deleted first because Directory.Delete without the recursive flag
                    // removes only empty folders.
                    foreach (var file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
                    {
                        try
                        {
                            File.Delete(file);
                        }
                        catch (Exception)
                        {
                        }
                    }

                    foreach (var subdir in Directory.GetDirectories(dir, "*", SearchOption.AllDirectories))
                    {
                        try
                        {
                            Directory.Delete(subdir);
                        }
                        catch (Exception)
                        {
                        }
                    }

                    try
                    {
                        Directory.Delete(dir);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return report;
        }

        /// <summary>
        /// Tries the plain day-stamped name first, then appends "_1", "_2" and so on until a name
        /// is free. With the plain name and "_1" already present, the result ends in "_2.zip". The
        /// day stamp is recomputed on each pass.
        /// </summary>
        string GetReportZipPath()
        {
            var counter = 0;
            string path = null;
            do
            {
                var now = DateTime.Now.ToString("ddMMyyyy");

                if (counter == 0)
                {
                    path = CombinePath(ReportsFolder, "FSPro_IssueReport_" + now + ".zip");
                }
                else
                {
                    path = CombinePath(ReportsFolder, string.Format("FSPro_IssueReport_{0}_{1}.zip", now, counter));
                }
                counter++;
            } while (File.Exists(path));

            return path;
        }

        /// <summary>
        /// Writes one tab per level.
        /// </summary>
        private void Indent(StringBuilder sb, int indent)
        {
            for (int i = 0; i < indent; i++)
            {
                sb.Append("\t");
            }
        }

        /// <summary>
        /// Walks the tree depth-first. Each child directory line is followed by its own contents
        /// one tab deeper, and then the current directory's files are listed at the current indent.
        /// The directory passed at indent 0 gets no header line of its own.
        /// </summary>
        private void ReportFilesDirsSizes(StringBuilder sb, DirInfo dirInfo, int indent)
        {
            foreach (var child in dirInfo.Children)
            {
                Indent(sb, indent);
                // The size shown is TotalBytes of the child as computed by CalcDirSpaceHelper,
                // while the file sizes come from FileInfo.Length.
                sb.AppendLine(string.Format("Directory: {0} Total Size: {1}", child.DirectoryInfo.Name, child.TotalBytes));

                ReportFilesDirsSizes(sb, child, indent + 1);
            }

            foreach (var file in dirInfo.DirectoryInfo.GetFiles())
            {
                Indent(sb, indent);
                sb.AppendLine(string.Format("File: {0} Size: {1}", file.Name, file.Length));
            }
        }

        /// <summary>
        /// One line per process returned by GetProcessesInfo. If the WMI query fails, only the
        /// header is written.
        /// </summary>
        private void ReportProcesses(StringBuilder sb)
        {
            var processesInfo = GetProcessesInfo();
            sb.AppendLine("Running processes:");
            foreach (var procInfo in processesInfo)
            {
                sb.AppendLine("Name: " + procInfo.Name + " Location: " + procInfo.ExecutablePath + " Started by: " + procInfo.Credentials);
            }
        }

        /// <summary>
        /// Queries Win32_Process through WMI. A failure of the whole query is logged and the list
        /// collected so far is returned, so callers always get a list, possibly empty.
        /// </summary>
        static List<ProcInfo> GetProcessesInfo()
        {
            string query = "SELECT * FROM Win32_Process";
            var result = new List<ProcInfo>();

            try
            {
                using (var searcher = new ManagementObjectSearcher(query))
                using (var objCollection = searcher.Get())
                {
                    foreach (ManagementObject p in objCollection.Cast<ManagementObject>())
                    {
                        var procInfo = new ProcInfo();
                        if (p["ExecutablePath"] != null)
                        {
                            procInfo.ExecutablePath = p["ExecutablePath"].ToString();
                        }
                        if (p["Name"] != null)
                        {
                            procInfo.Name = p["Name"].ToString();
                        }

                        try
                        {
                            // GetOwner fills this array in place: index 0 receives the user name
                            // and index 1 the domain. A return value of 0 means success, and only
                            // then are the values copied.
                            string[] o = new String[] { string.Empty, string.Empty };
                            var owner = Convert.ToInt32(p.InvokeMethod("GetOwner", o));
                            if (owner == 0)
                            {
                                procInfo.Domain = o[1];
                                procInfo.UserName = o[0];
                            }
                        }
                        catch (Exception)
                        {
                            // GetOwner may fail
                        }

                        // Entries with neither a path nor a name are dropped. An entry whose owner
                        // lookup failed is still kept, just without credentials.
                        if (!string.IsNullOrEmpty(procInfo.ExecutablePath) || !string.IsNullOrEmpty(procInfo.Name))
                        {
                            result.Add(procInfo);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                LogHelper.Error("TIR: WMI failed. Exception: " + exc);
            }

            return result;
        }

        /// <summary>
        /// Lists fixed drives only, in whole megabytes by integer division. For example,
        /// 536870912000 bytes / 1048576 = 512000. A drive that fails is logged and left out of the
        /// text, and the remaining drives are still listed.
        /// </summary>
        private void ReportDiskSpace(StringBuilder sb)
        {
            try
            {
                var driveInfos = DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Fixed);
                sb.AppendLine("Drives:");
                foreach (var driveInfo in driveInfos)
                {
                    try
                    {
                        sb.AppendLine(string.Format("{0} Total Size (MB): {1} Available (MB): {2}", 
                            driveInfo.Name, driveInfo.TotalSize/(1024*1024), driveInfo.TotalFreeSpace/ (1024 * 1024)));
                    }
                    catch (Exception exc)
                    {
                        LogHelper.Error("TIR: Failed to obtain drive info. Exception: " + exc);
                    }
                }
            }
            catch (Exception exc)
            {
                LogHelper.Error("TIR: GetDrives failed. Exception: " + exc);
            }
        }
    }

    /// <summary>
    /// Holds the WMI fields for one process. UserName and Domain stay null when the owner lookup
    /// fails.
    /// </summary>
    public class ProcInfo
    {
        public string ExecutablePath { get; set; }
        public string Name { get; set; }
        public string UserName { get; set; }
        public string Domain { get; set; }

        /// <summary>
        /// Returns "Domain\UserName" when a domain is known and otherwise UserName alone, which may
        /// be null.
        /// </summary>
        public string Credentials
        {
            get
            {
                if (!string.IsNullOrEmpty(Domain))
                {
                    return Domain + "\\" + UserName;
                }

                return UserName;
            }
        }
    }

    /// <summary>
    /// Every list starts empty, so a provider that fills only some categories still leaves the
    /// others safe for MakeReport to iterate and copy.
    /// </summary>
    public class ReusableItemsInfo
    {
        public List<string> Blocks { get; set; } = new List<string>();
        public List<string> Maps { get; set; } = new List<string>();
        public List<string> Sections { get; set; } = new List<string>();
        public List<string> Chapters { get; set; } = new List<string>();
        public List<string> Parts { get; set; } = new List<string>();
    }

    /// <summary>
    /// ZipPath stays null in CalcOnly runs. TotalBytes is the sizeCounter estimate, and FilesCount
    /// is the number of distinct source paths.
    /// </summary>
    public class TechnicalIssueReport
    {
        public string ZipPath { get; set; }
        public long TotalBytes { get; set; }
        public long FilesCount { get; set; }
    }
}
