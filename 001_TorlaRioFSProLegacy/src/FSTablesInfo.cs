/*
 * Loads table definitions from XML files into two-dimensional object arrays, merges them, and
 * reads and writes per-column captions, widths and alignments plus table-wide options kept in a
 * local XML document. The constructor loads that local document into LocalTF. GetAllTablesList
 * fills RemoteTablesInfo from the remote (or imported) file and then calls GetLocalTableInfo for
 * the local custom tables. CombineLocalAndRemoteTableInfo then builds TablesInfo and clears both
 * source arrays, so the TablesInfo lookups only work after that sequence has run. Setters change
 * LocalTF in memory and write it back through SaveXMLTableInfoFile, while document variables read
 * by myGetDocumentVar take precedence over the XML for indent, indent unit and block label width.
 */
namespace TorlaRio.FSPro.Legacy
{
    using FSCore4;
    using Microsoft.VisualBasic;
    using Microsoft.VisualBasic.CompilerServices;
    using System;
    using System.Data;
    using System.Globalization;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Xml;

    /// <summary>
    /// Keeps the parsed table lists and the local XML document together so that list building,
    /// default-table lookups and column edits all share one set of state.
    /// </summary>
    public class FSTablesInfo
    {
        /// <summary>
        /// Folder segment placed after the local application data folder when the load methods
        /// build their per-user search path, followed by FSProFolder.
        /// </summary>
        public string FSProFolder;
        public string TorlaRioFolder;
        /// <summary>
        /// Stays null until ImportFromFile is assigned, and a null value makes the load methods
        /// fall back to their configured search paths.
        /// </summary>
        private string _importFromFile;

        /// <summary>
        /// Setting it loads the tables again, from the given file.
        /// </summary>
        public string ImportFromFile
        {
            get { return _importFromFile; }
            set
            {
                // The field is assigned before the load runs, so if Load throws for a bad path the
                // new value is kept while LocalTF still holds the previous document.
                _importFromFile = value;
                this.LocalTF = this.LoadLocalXMLTableInfoFile();
            }
        }

        /// <summary>
        /// Provides the configured file paths and names through FSCO and the translated texts
        /// through FSLO for every method here.
        /// </summary>
        private AllTables_41 alltables;
        /// <summary>
        /// In-memory local table document; every setter and add or delete method edits this
        /// document and then saves it to the local path.
        /// </summary>
        private XmlDocument LocalTF;
        /// <summary>
        /// Read by the caption, width and alignment lookups when isRemoteTable is true.
        /// </summary>
        private XmlDocument RemoteTF;
        /// <summary>
        /// One row per table, fifteen cells per row: 0 function name, 1 display-name translation
        /// item, 2 display-name literal, 3 type, 4 balanced, 5 placement, 6 description translation
        /// item, 7 description, 8 borders, 9 column count, 10 optional3rd, 11 row count, 12 row
        /// height, 13 default-custom-table flag.
        /// </summary>
        public object[,] RemoteTablesInfo;
        /// <summary>
        /// Uses the same cell layout as RemoteTablesInfo, but GetLocalTableInfo allocates one more
        /// row than there are custom tables, and that last row stays empty.
        /// </summary>
        public object[,] LocalTablesInfo;
        /// <summary>
        /// Merged list: remote rows first, then the local rows, built by
        /// CombineLocalAndRemoteTableInfo and read by the default-table and name lookups.
        /// </summary>
        internal object[,] TablesInfo;
        /// <summary>
        /// Only cell 0 of each row is filled, with the column header text; the second cell of the
        /// row stays unused.
        /// </summary>
        internal string[,] Tableheaders;
        internal string[] TableColWidths;
        /// <summary>
        /// Number of standard tables in the last file GetAllTablesList read; custom rows in
        /// RemoteTablesInfo and TablesInfo begin at this index.
        /// </summary>
        internal int StandardTablesCount;
        /// <summary>
        /// Count of custom tables in the local file; CombineLocalAndRemoteTableInfo copies exactly
        /// this many local rows, leaving out the spare row.
        /// </summary>
        public int NewLocalTablesCount;
        public int RemoteTablesCount;
        private const bool Debugmode = false;

        public FSTablesInfo()
        {
            this.alltables = new AllTables_41();
            // The arrays start at two rows by fifteen cells, and the list-building methods replace
            // them with arrays of the real size.
            this.RemoteTablesInfo = new object[2, 14 + 1];
            this.LocalTablesInfo = new object[2, 14 + 1];
            this.TablesInfo = new object[2, 14 + 1];
            this.Tableheaders = new string[2, 1 + 1];
            this.TableColWidths = new string[1 + 1];
            // The folder names have to be set before the load below, because the load uses them to
            // build the per-user search path.
            this.FSProFolder = Config.getFSProFolderName();
            this.TorlaRioFolder = Config.getTorlaRioFolderName();
            // ImportFromFile is not set yet, so this first load uses the path search in the else
            // branch below.
            this.LocalTF = this.LoadLocalXMLTableInfoFile();
        }

        /// <summary>
        /// Search order: ImportFromFile if set, then the user's local application data folder under
        /// TorlaRioFolder\FSProFolder, then TableLocalInfoFilePath. The last path is not checked
        /// for existence, so a missing file makes Load throw.
        /// </summary>
        private XmlDocument LoadLocalXMLTableInfoFile()
        {
            // The caller owns the returned document; the constructor and the ImportFromFile setter
            // store it in LocalTF.
            XmlDocument document = new XmlDocument();
            // With no resolver, Load does not fetch external DTDs or entities referenced by the
            // file.
            document.XmlResolver = null;
            string xMLFilePath = "";
            if (this.ImportFromFile != null)
            {
                xMLFilePath = this.ImportFromFile;
            }
            else
            {
                xMLFilePath = this.alltables.FSCO.TableLocalInfoFileName;
                string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                // Adds a trailing separator only when it is missing, so the folder names below are
                // always joined with exactly one separator.
                if (Operators.CompareString(Strings.Right(folderPath, 1), Conversions.ToString(Path.DirectorySeparatorChar), false) != 0)
                {
                    folderPath = folderPath + Conversions.ToString(Path.DirectorySeparatorChar);
                }
                folderPath = folderPath + this.TorlaRioFolder + Conversions.ToString(Path.DirectorySeparatorChar) + this.FSProFolder + Conversions.ToString(Path.DirectorySeparatorChar);
                // The candidate path is local application data, then TorlaRioFolder, then
                // FSProFolder, then the configured local file name.
                folderPath = folderPath + xMLFilePath;
                if (File.Exists(folderPath))
                {
                    xMLFilePath = folderPath;
                }
                else
                {
                    string str2 = "";
                    str2 = str2 + this.alltables.FSCO.TableLocalInfoFilePath;
                    if (Operators.CompareString(Strings.Right(str2, 1), Conversions.ToString(Path.DirectorySeparatorChar), false) != 0)
                    {
                        str2 = str2 + Conversions.ToString(Path.DirectorySeparatorChar);
                    }
                    // This fallback is used without an existence check, so a missing file here
                    // surfaces as an exception from Load.
                    xMLFilePath = str2 + this.alltables.FSCO.TableLocalInfoFileName;
                }
            }
            document.Load(xMLFilePath);
            return document;
        }

        /// <summary>
        /// Looks for the remote file first under the per-user folder and then under
        /// TableRemoteInfoFilePath, and uses the local file when neither exists. Unlike the local
        /// loader it ignores ImportFromFile.
        /// </summary>
        private XmlDocument LoadRemoteXMLTableInfoFile()
        {
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            string xMLFilePath = "";
            xMLFilePath = this.alltables.FSCO.TableRemoteInfoFileName;
            string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            if (Operators.CompareString(Strings.Right(folderPath, 1), Conversions.ToString(Path.DirectorySeparatorChar), false) != 0)
            {
                folderPath = folderPath + Conversions.ToString(Path.DirectorySeparatorChar);
            }
            folderPath = folderPath + this.TorlaRioFolder + Conversions.ToString(Path.DirectorySeparatorChar) + this.FSProFolder + Conversions.ToString(Path.DirectorySeparatorChar);
            folderPath = folderPath + xMLFilePath;
            if (File.Exists(folderPath))
            {
                xMLFilePath = folderPath;
            }
            else
            {
                string str2 = "";
                str2 = str2 + this.alltables.FSCO.TableRemoteInfoFilePath;
                // This step checks and appends ThisApplication.PathSeparator, while the other path
                // joins in this class use Path.DirectorySeparatorChar.
                if (Operators.CompareString(Strings.Right(str2, 1), AllTables_41.ThisApplication.PathSeparator, false) != 0)
                {
                    str2 = str2 + AllTables_41.ThisApplication.PathSeparator;
                }
                xMLFilePath = str2 + xMLFilePath;
                // When the remote file is missing in both places, the configured local file takes
                // its place, and that last path is loaded without checking that it exists.
                if (!File.Exists(xMLFilePath))
                {
                    str2 = "";
                    xMLFilePath = "";
                    str2 = str2 + this.alltables.FSCO.TableLocalInfoFilePath;
                    if (Operators.CompareString(Strings.Right(str2, 1), Conversions.ToString(Path.DirectorySeparatorChar), false) != 0)
                    {
                        str2 = str2 + Conversions.ToString(Path.DirectorySeparatorChar);
                    }
                    xMLFilePath = str2 + this.alltables.FSCO.TableLocalInfoFileName;
                }
            }
            document.Load(xMLFilePath);
            return document;
        }

        /// <summary>
        /// Fills RemoteTablesInfo with standard tables followed by custom tables, sets
        /// StandardTablesCount and RemoteTablesCount, and then fills LocalTablesInfo. It must run
        /// before CombineLocalAndRemoteTableInfo.
        /// </summary>
        public void GetAllTablesList()
        {
            string path = this.alltables.FSCO.TableRemoteInfoFilePath;
            string TableLocalInfoFileName = this.alltables.FSCO.TableRemoteInfoFileName;
            XmlDocument TRemote = new XmlDocument();
            TRemote.XmlResolver = null;
            // An imported file takes the place of the remote file; otherwise Path.Combine joins
            // the remote folder and name and supplies any separator that is needed.
            string filename = this.ImportFromFile ?? Path.Combine(path, TableLocalInfoFileName);
            if (!File.Exists(filename))
            {
                path = this.alltables.FSCO.TableLocalInfoFilePath;
                TableLocalInfoFileName = this.alltables.FSCO.TableLocalInfoFileName;
                // The fallback joins path and name by plain concatenation with no separator added,
                // so the configured local path is used exactly as it is stored.
                filename = path + TableLocalInfoFileName;
            }
            TRemote.Load(filename);
            var standardTables = TRemote.SelectNodes("//standardtables/table");
            var customTables = TRemote.SelectNodes("//customtables/customtable");
            // Custom rows are written at StandardTablesCount + i, so this count must be set before
            // either loop runs.
            this.StandardTablesCount = standardTables.Count;
            if (standardTables.Count > 0)
            {
                // The "- 1 + 1" cancel out; for example, 5 standard and 2 custom tables give 7
                // rows, with the custom tables at rows 5 and 6.
                this.RemoteTablesInfo = new object[standardTables.Count + customTables.Count - 1 + 1, 14 + 1];
                int num4 = standardTables.Count - 1;
                for (int i = 0; i <= num4; i++)
                {
                    XmlNode attributes;

                    int count = standardTables[i].Attributes.Count + standardTables[i].ChildNodes[0].Attributes.Count;
                    // GetNamedItem returns null for a missing attribute, so reading .Value then
                    // throws; every attribute read here must be present on each table element.
                    this.RemoteTablesInfo[i, 0] = standardTables[i].Attributes.GetNamedItem("functionname").Value;
                    this.RemoteTablesInfo[i, 1] = standardTables[i].Attributes.GetNamedItem("displaynametranslationitem").Value;
                    this.RemoteTablesInfo[i, 2] = standardTables[i].Attributes.GetNamedItem("displaynameliteraltext").Value;
                    this.RemoteTablesInfo[i, 3] = standardTables[i].Attributes.GetNamedItem("type").Value;
                    this.RemoteTablesInfo[i, 4] = standardTables[i].Attributes.GetNamedItem("balancedtable").Value;
                    this.RemoteTablesInfo[i, 5] = standardTables[i].Attributes.GetNamedItem("placement").Value;
                    this.RemoteTablesInfo[i, 6] = standardTables[i].Attributes.GetNamedItem("descriptiontranslationitem").Value;
                    // Cell 7 holds the description translated into the current FSLO language,
                    // looked up by the translation item stored in cell 6.
                    this.RemoteTablesInfo[i, 7] = this.alltables.FSLO.Languagetext(Conversions.ToString(this.RemoteTablesInfo[i, 6]), this.alltables.FSLO.LanguageCode());
                    // An empty translation falls back to the literal description attribute, so
                    // cell 7 is filled for every standard table either way.
                    if (Operators.CompareString(this.RemoteTablesInfo[i, 7].ToString(), "", false) == 0)
                    {
                        this.RemoteTablesInfo[i, 7] = standardTables[i].Attributes.GetNamedItem("descriptionliteraltext").Value;
                    }
                    this.RemoteTablesInfo[i, 8] = standardTables[i].Attributes.GetNamedItem("showtableborders").Value;
                    // This variable holds the columns child element; its numbcols and optional3rd
                    // attributes go into cells 9 and 10.
                    attributes = standardTables[i].SelectSingleNode("columns");
                    this.RemoteTablesInfo[i, 9] = attributes.Attributes.GetNamedItem("numbcols").Value;
                    this.RemoteTablesInfo[i, 10] = attributes.Attributes.GetNamedItem("optional3rd").Value;
                    XmlNode rowsNode = standardTables[i].SelectSingleNode("rows");
                    this.RemoteTablesInfo[i, 11] = rowsNode.Attributes.GetNamedItem("numbrows").Value;
                    this.RemoteTablesInfo[i, 12] = rowsNode.Attributes.GetNamedItem("rowheight").Value;
                }
            }
            if (customTables.Count > 0)
            {
                int num5 = customTables.Count - 1;
                for (int i = 0; i <= num5; i++)
                {
                    // Custom tables have no translation items, so cells 1 and 6 are set to empty
                    // strings and the literal texts are used directly.
                    this.RemoteTablesInfo[this.StandardTablesCount + i, 0] = customTables[i].Attributes.GetNamedItem("functionname").Value;
                    this.RemoteTablesInfo[this.StandardTablesCount + i, 1] = "";
                    this.RemoteTablesInfo[this.StandardTablesCount + i, 2] = customTables[i].Attributes.GetNamedItem("displaynameliteraltext").Value;
                    this.RemoteTablesInfo[this.StandardTablesCount + i, 3] = customTables[i].Attributes.GetNamedItem("type").Value;
                    this.RemoteTablesInfo[this.StandardTablesCount + i, 4] = customTables[i].Attributes.GetNamedItem("balancedtable").Value;
                    this.RemoteTablesInfo[this.StandardTablesCount + i, 5] = customTables[i].Attributes.GetNamedItem("placement").Value;
                    this.RemoteTablesInfo[this.StandardTablesCount + i, 6] = "";
                    this.RemoteTablesInfo[this.StandardTablesCount + i, 7] = customTables[i].Attributes.GetNamedItem("descriptionliteraltext").Value;
                    this.RemoteTablesInfo[this.StandardTablesCount + i, 8] = customTables[i].Attributes.GetNamedItem("showtableborders").Value;
                    XmlNode customColumnsNode = customTables[i].SelectSingleNode("customcolumns");
                    this.RemoteTablesInfo[this.StandardTablesCount + i, 9] = customColumnsNode.Attributes.GetNamedItem("numbcols").Value;
                    this.RemoteTablesInfo[this.StandardTablesCount + i, 10] = "";
                    XmlNode rowsNode = customTables[i].SelectSingleNode("customrows");
                    this.RemoteTablesInfo[this.StandardTablesCount + i, 11] = rowsNode.Attributes.GetNamedItem("numbrows").Value;
                    this.RemoteTablesInfo[this.StandardTablesCount + i, 12] = rowsNode.Attributes.GetNamedItem("rowheight").Value;
                    // Only custom rows get a value in cell 13; standard rows leave it null.
                    this.RemoteTablesInfo[this.StandardTablesCount + i, 13] = customTables[i].Attributes.GetNamedItem("defaultcustomtable").Value;
                }
            }
            // Counts the rows of the array as it stands after the loops, custom tables included.
            this.RemoteTablesCount = this.RemoteTablesInfo.GetLength(0);
            // The local pass runs last because it checks local names against the RemoteTablesInfo
            // filled above.
            this.GetLocalTableInfo();
        }

        /// <summary>
        /// Reads only the custom tables of the local file at TableLocalInfoFilePath +
        /// TableLocalInfoFileName, which is loaded afresh from disk and ignores ImportFromFile,
        /// into LocalTablesInfo.
        /// </summary>
        internal void GetLocalTableInfo()
        {
            string path = this.alltables.FSCO.TableLocalInfoFilePath;
            string TableLocalInfoFileName = this.alltables.FSCO.TableLocalInfoFileName;
            XmlDocument TLocal = new XmlDocument();
            TLocal.XmlResolver = null;
            string TableLocalInfoFile = path + TableLocalInfoFileName;
            TLocal.Load(TableLocalInfoFile);
            var standardTables = TLocal.SelectNodes("//standardtables/table");
            var customTables = TLocal.SelectNodes("//customtables/customtable");
            this.NewLocalTablesCount = customTables.Count;
            // For example, 3 local custom tables give 4 rows; rows 0 to 2 are filled and row 3
            // stays empty.
            this.LocalTablesInfo = new object[this.NewLocalTablesCount + 1, 14 + 1];
            int num = 0;
            if (customTables.Count > 0)
            {
                XmlNode attributes;
                string tablename;
                int num3 = customTables.Count - 1;
                for (int i = 0; i <= num3; i++)
                {
                    tablename = customTables[i].Attributes.GetNamedItem("functionname").Value;
                    this.LocalTablesInfo[num, 0] = customTables[i].Attributes.GetNamedItem("functionname").Value;
                    this.LocalTablesInfo[num, 1] = "";
                    this.LocalTablesInfo[num, 2] = customTables[i].Attributes.GetNamedItem("displaynameliteraltext").Value;
                    // A local table whose name also exists remotely gets " - " plus a translated
                    // marker appended to its display name, so the two entries can be told apart in
                    // a list.
                    if (this.TableNameExistsRemote(tablename))
                    {
                        this.LocalTablesInfo[num, 2] = Operators.ConcatenateObject(this.LocalTablesInfo[num, 2], " - " + this.alltables.FSLO.Languagetext("lstuserdefined_itemlocal", this.alltables.FSLO.LanguageCode()));
                    }
                    this.LocalTablesInfo[num, 3] = customTables[i].Attributes.GetNamedItem("type").Value;
                    this.LocalTablesInfo[num, 4] = customTables[i].Attributes.GetNamedItem("balancedtable").Value;
                    this.LocalTablesInfo[num, 5] = customTables[i].Attributes.GetNamedItem("placement").Value;
                    this.LocalTablesInfo[num, 6] = "";
                    this.LocalTablesInfo[num, 7] = customTables[i].Attributes.GetNamedItem("descriptionliteraltext").Value;
                    this.LocalTablesInfo[num, 8] = customTables[i].Attributes.GetNamedItem("showtableborders").Value;
                    attributes = customTables[i].SelectSingleNode("customcolumns");
                    this.LocalTablesInfo[num, 9] = attributes.Attributes.GetNamedItem("numbcols").Value;
                    this.LocalTablesInfo[num, 10] = "";
                    XmlNode rowsNode = customTables[i].SelectSingleNode("customrows");
                    this.LocalTablesInfo[num, 11] = rowsNode.Attributes.GetNamedItem("numbrows").Value;
                    this.LocalTablesInfo[num, 12] = rowsNode.Attributes.GetNamedItem("rowheight").Value;
                    this.LocalTablesInfo[num, 13] = customTables[i].Attributes.GetNamedItem("defaultcustomtable").Value;
                    // num always equals i here, because every custom table produces exactly one
                    // row.
                    num++;
                }
            }
        }

        /// <summary>
        /// Appends the NewLocalTablesCount local rows after all remote rows; for example, 7 remote
        /// and 2 local rows give 9 rows, with the local ones at 7 and 8. The checked block throws
        /// OverflowException if the row count overflows.
        /// </summary>
        internal void CombineLocalAndRemoteTableInfo()
        {
            TablesInfo = new object[checked(RemoteTablesInfo.GetLength(0) + NewLocalTablesCount - 1 + 1), 14 + 1];
            var num = 0;
            int num3 = RemoteTablesInfo.GetUpperBound(0);
            for (int i = 0; i <= num3; i++)
            {
                // Copies every cell of the row, so a cell left null in the source stays null in
                // TablesInfo.
                int num4 = RemoteTablesInfo.GetUpperBound(1);
                for (int j = 0; j <= num4; j++)
                {
                    TablesInfo[num, j] = RemoteTablesInfo[i, j];
                }
                num++;
            }
            // Stopping at NewLocalTablesCount - 1 leaves out the spare empty row that
            // GetLocalTableInfo allocated.
            int num6 = NewLocalTablesCount - 1;
            for (int i = 0; i <= num6; i++)
            {
                int num7 = LocalTablesInfo.GetUpperBound(1);
                for (int j = 0; j <= num7; j++)
                {
                    TablesInfo[num, j] = LocalTablesInfo[i, j];
                    // A local table flagged "true" after trimming and lowercasing clears the flag
                    // on every remote-origin row, so a local default takes precedence over a
                    // remote one.
                    if ((j == 13) && (Operators.CompareString(Strings.LCase(Strings.Trim(Conversions.ToString(LocalTablesInfo[i, j]))), "true", false) == 0))
                    {
                        int num8 = RemoteTablesInfo.GetUpperBound(0);
                        for (int k = 0; k <= num8; k++)
                        {
                            // Only rows 0 through the last remote row are reset; a local row
                            // copied earlier that was also flagged keeps its "true".
                            TablesInfo[k, 13] = "false";
                        }
                    }
                }
                num++;
            }
            // Both source arrays are dropped after the merge, so the merge cannot run again, and
            // TableNameExistsRemote cannot be called, until GetAllTablesList has refilled them.
            this.RemoteTablesInfo = null;
            this.LocalTablesInfo = null;
        }

        /// <summary>
        /// Returns the function name of the first row in TablesInfo whose cell 13 equals "true", or
        /// an empty string when none does. This comparison is binary and does not lowercase, so
        /// "True" does not match.
        /// </summary>
        public string GetDefaultTableName()
        {
            string str = "";
            int index = 0;
            int num2 = TablesInfo.GetUpperBound(0);
            while (index <= num2)
            {
                if (Operators.ConditionalCompareObjectEqual(TablesInfo[index, 13], "true", false))
                {
                    str = Conversions.ToString(TablesInfo[index, 0]);
                    break;
                }
                index++;
            }
            return str;
        }

        /// <summary>
        /// Searches only the custom rows, starting at StandardTablesCount, and lowercases cell 13
        /// before comparing. For example, with 5 standard tables and the default at row 6 the
        /// result is "6"; with no default it is "-1".
        /// </summary>
        public string GetDefaultTableIndex()
        {
            string str = Conversions.ToString(-1);
            int standardTablesCount = this.StandardTablesCount;
            int num3 = TablesInfo.GetUpperBound(0);
            for (int i = standardTablesCount; i <= num3; i++)
            {
                if (Operators.CompareString(Strings.LCase(TablesInfo[i, 13].ToString()), "true", false) == 0)
                {
                    str = Conversions.ToString(i);
                    break;
                }
            }
            return str;
        }

        /// <summary>
        /// Sets defaultcustomtable="false" on the custom tables in LocalTF through SetNamedItem,
        /// which replaces any attribute of that name, and then saves the file. TablesInfo is not
        /// updated by this method.
        /// </summary>
        public void SetDefaultCustomTablePropertiesToFalse()
        {
            var attribute = LocalTF.CreateAttribute("defaultcustomtable");
            attribute.Value = "false";

            foreach (XmlNode rn in LocalTF.SelectNodes("//customtables/customtable"))
            {
                rn.Attributes.SetNamedItem(attribute);
            }

            string xMLFilePath = alltables.FSCO.TableLocalInfoFilePath;
            string str2 = alltables.FSCO.TableLocalInfoFileName;
            SaveXMLTableInfoFile(xMLFilePath, str2);
        }

        /// <summary>
        /// Compares trimmed, lowercased names, so " MyTable" matches "mytable"; it needs TablesInfo
        /// to have been built by the merge.
        /// </summary>
        public bool TableNameExists(string TableName)
        {
            int num3 = TablesInfo.GetLength(0) - 1;
            for (int i = 0; i <= num3; i++)
            {
                if (Operators.CompareString(Strings.LCase(Strings.Trim(TablesInfo[i, 0].ToString())), Strings.LCase(Strings.Trim(TableName)), false) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Uses the same trimmed, case-insensitive match, but against the remote list, which only
        /// exists until the merge clears it.
        /// </summary>
        public bool TableNameExistsRemote(string TableName)
        {
            int num3 = RemoteTablesInfo.GetLength(0) - 1;
            for (int i = 0; i <= num3; i++)
            {
                if (Operators.CompareString(Strings.LCase(Strings.Trim(RemoteTablesInfo[i, 0].ToString())), Strings.LCase(Strings.Trim(TableName)), false) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The name is trimmed and lowercased the same way AddCustomTable stores it, so any casing
        /// the caller uses still finds the element.
        /// </summary>
        internal void DeleteCustomTable(string Tablename)
        {
            XmlNode node = this.LocalTF.SelectSingleNode("Tables/customtables");
            XmlNode oldChild = this.LocalTF.SelectSingleNode("Tables/customtables/customtable[@functionname = '" + Strings.LCase(Strings.Trim(Tablename)) + "']");
            // When either node is missing nothing is removed, but the save below still writes
            // LocalTF out.
            if ((node != null) & (oldChild != null))
            {
                node.RemoveChild(oldChild);
            }
            string xMLFilePath = this.alltables.FSCO.TableLocalInfoFilePath;
            string str2 = this.alltables.FSCO.TableLocalInfoFileName;
            this.SaveXMLTableInfoFile(xMLFilePath, str2);
        }

        /// <summary>
        /// Resolves a column caption in two stages: a literal text whose trimmed length is greater
        /// than one wins, and otherwise the translation item is looked up in FSLO for the template
        /// language of ThisDocument. The table name is used as given and is not trimmed or
        /// lowercased.
        /// </summary>
        [IndexerName("ColumnHeader")]
        public string this[byte colnumber, string TableName, bool isCustomTable = false, bool isRemoteTable = false]
        {
            get
            {
                string str = "";
                // The language comes from the active document's template language, not from
                // FSLO.LanguageCode as in the list-building methods.
                string targetLanguageCode = this.alltables.FSCO.get_TemplateLanguageShortName(AllTables_41.ThisDocument.LanguageID);
                str = "";
                XmlElement captionNode = null;
                if (isRemoteTable)
                {
                    if (isCustomTable)
                    {
                        captionNode = (XmlElement)this.RemoteTF.SelectSingleNode("Tables/customtables/customtable[@functionname = '" + TableName + "']/customcolumns/customliteraltext[@colpos = '" + Conversions.ToString(colnumber) + "']");
                    }
                    else
                    {
                        captionNode = (XmlElement)this.RemoteTF.SelectSingleNode("Tables/standardtables/table[@functionname = '" + TableName + "']/columns/literaltext[@colpos = '" + Conversions.ToString(colnumber) + "']");
                    }
                }
                else if (isCustomTable)
                {
                    captionNode = (XmlElement)this.LocalTF.SelectSingleNode("Tables/customtables/customtable[@functionname = '" + TableName + "']/customcolumns/customliteraltext[@colpos = '" + Conversions.ToString(colnumber) + "']");
                }
                else
                {
                    captionNode = (XmlElement)this.LocalTF.SelectSingleNode("Tables/standardtables/table[@functionname = '" + TableName + "']/columns/literaltext[@colpos = '" + Conversions.ToString(colnumber) + "']");
                }
                if (captionNode != null)
                {
                    // A literal of zero or one character after trimming is ignored, so a
                    // one-letter caption falls through to the translation lookup.
                    if (Strings.Len(Strings.Trim(captionNode.InnerText)) > 1)
                    {
                        return Strings.Trim(captionNode.InnerText);
                    }
                }
                str = "";
                if (isRemoteTable)
                {
                    if (isCustomTable)
                    {
                        captionNode = (XmlElement)this.RemoteTF.SelectSingleNode("Tables/customtables/customtable[@functionname = '" + TableName + "']/customcolumns/customtranslationitem[@colpos = '" + Conversions.ToString(colnumber) + "']");
                    }
                    else
                    {
                        captionNode = (XmlElement)this.RemoteTF.SelectSingleNode("Tables/standardtables/table[@functionname = '" + TableName + "']/columns/translationitem[@colpos = '" + Conversions.ToString(colnumber) + "']");
                    }
                }
                else if (isCustomTable)
                {
                    captionNode = (XmlElement)this.LocalTF.SelectSingleNode("Tables/customtables/customtable[@functionname = '" + TableName + "']/customcolumns/customtranslationitem[@colpos = '" + Conversions.ToString(colnumber) + "']");
                }
                else
                {
                    captionNode = (XmlElement)this.LocalTF.SelectSingleNode("Tables/standardtables/table[@functionname = '" + TableName + "']/columns/translationitem[@colpos = '" + Conversions.ToString(colnumber) + "']");
                }
                if (captionNode != null)
                {
                    // Indexing FSLO with the item key and the language code gives the translated
                    // caption; when there is no translation item node the result is an empty
                    // string.
                    str = this.alltables.FSLO[captionNode.InnerText, targetLanguageCode];
                }
                else
                {
                    str = "";
                }
                return str;
            }
            // This updates the matching literal node. When no node exists at that position, it
            // adds one at that position to the table's columns node. It always saves LocalTF to
            // the local path, even after a remote edit.
            set
            {
                XmlElement newChild = null;
                if (isRemoteTable)
                {
                    if (isCustomTable)
                    {
                        newChild = (XmlElement)this.RemoteTF.SelectSingleNode("Tables/customtables/customtable[@functionname = '" + TableName + "']/customcolumns/customliteraltext[@colpos = '" + Conversions.ToString(colnumber) + "']");
                    }
                    else
                    {
                        newChild = (XmlElement)this.RemoteTF.SelectSingleNode("Tables/standardtables/table[@functionname = '" + TableName + "']/columns/literaltext[@colpos = '" + Conversions.ToString(colnumber) + "']");
                    }
                }
                else if (isCustomTable)
                {
                    newChild = (XmlElement)this.LocalTF.SelectSingleNode("Tables/customtables/customtable[@functionname = '" + TableName + "']/customcolumns/customliteraltext[@colpos = '" + Conversions.ToString(colnumber) + "']");
                }
                else
                {
                    newChild = (XmlElement)this.LocalTF.SelectSingleNode("Tables/standardtables/table[@functionname = '" + TableName + "']/columns/literaltext[@colpos = '" + Conversions.ToString(colnumber) + "']");
                }
                if (newChild != null)
                {
                    newChild.InnerText = value;
                }
                else
                {
                    XmlElement columns = null;
                    if (isRemoteTable)
                    {
                        if (isCustomTable)
                        {
                            columns = (XmlElement)this.RemoteTF.SelectSingleNode("Tables/customtables/customtable[@functionname = '" + TableName + "']/customcolumns");
                        }
                        else
                        {
                            columns = (XmlElement)this.RemoteTF.SelectSingleNode("Tables/standardtables/table[@functionname = '" + TableName + "']/columns");
                        }
                    }
                    else if (isCustomTable)
                    {
                        columns = (XmlElement)this.LocalTF.SelectSingleNode("Tables/customtables/customtable[@functionname = '" + TableName + "']/customcolumns");
                    }
                    else
                    {
                        columns = (XmlElement)this.LocalTF.SelectSingleNode("Tables/standardtables/table[@functionname = '" + TableName + "']/columns");
                    }
                    if (columns != null)
                    {
                        // The element is created by the document that owns the columns node, so it
                        // can be appended there; it gets only colpos and text, with no width or
                        // alignment attributes.
                        newChild = columns.OwnerDocument.CreateElement(isCustomTable ? "customliteraltext" : "literaltext");
                        newChild.SetAttribute("colpos", Conversions.ToString(colnumber));
                        newChild.InnerText = value;
                        columns.AppendChild(newChild);
                    }
                }
                string path = this.alltables.FSCO.TableLocalInfoFilePath;
                string TableLocalInfoFileName = this.alltables.FSCO.TableLocalInfoFileName;
                this.SaveXMLTableInfoFile(path, TableLocalInfoFileName);
            }
        }

        /// <summary>
        /// Returns the colwidthpercent attribute of the column's literal node as stored, without
        /// LocalizeDecimal, or an empty string when the node is missing or has only one attribute.
        /// </summary>
        public string get_ColumnWidthPct(byte colnumber, string TableName, bool iscustomtable = false, bool isRemoteTable = false)
        {
            string str = "";
            XmlElement node = null;
            if (isRemoteTable)
            {
                if (iscustomtable)
                {
                    node = (XmlElement)this.RemoteTF.SelectSingleNode("Tables/customtables/customtable[@functionname = '" + TableName + "']/customcolumns/customliteraltext[@colpos = '" + Conversions.ToString(colnumber) + "']");
                }
                else
                {
                    node = (XmlElement)this.RemoteTF.SelectSingleNode("Tables/standardtables/table[@functionname = '" + TableName + "']/columns/literaltext[@colpos = '" + Conversions.ToString(colnumber) + "']");
                }
            }
            else if (iscustomtable)
            {
                node = (XmlElement)this.LocalTF.SelectSingleNode("Tables/customtables/customtable[@functionname = '" + TableName + "']/customcolumns/customliteraltext[@colpos = '" + Conversions.ToString(colnumber) + "']");
            }
            else
            {
                node = (XmlElement)this.LocalTF.SelectSingleNode("Tables/standardtables/table[@functionname = '" + TableName + "']/columns/literaltext[@colpos = '" + Conversions.ToString(colnumber) + "']");
            }
            if (node != null)
            {
                // Having more than one attribute is taken to mean colwidthpercent is present; a
                // node whose second attribute is something else makes GetNamedItem return null and
                // the .Value read throw.
                if (node.Attributes.Count > 1)
                {
                    str = node.Attributes.GetNamedItem("colwidthpercent").Value;
                }
            }
            return str;
        }

        public void set_ColumnWidthPct(byte colnumber, string TableName, bool iscustomtable, bool isRemoteTable, string ColumnWidthLit)
        {
        }

        /// <summary>
        /// Appends a new customtable element to LocalTF and saves it. Booleans are stored in
        /// lowercase, for example true becomes "true", and the function name is stored trimmed and
        /// lowercased. No duplicate check is made, and a later lookup by name finds the first
        /// matching element.
        /// </summary>
        public void AddCustomTable(string functionname, ref DataTable dtColumns, int numbcols = 2, int numbRows = 3, double rowheight = 9.0, string type = "custom", bool balancedtable = false, string displaynameliteraltext = "", string descriptionliteraltext = "", string placement = "insideblock", bool showtableborders = true, bool defaultCustomTable = false)
        {
            // If the file has no Tables/customtables element, node is null and the AppendChild
            // below throws.
            XmlNode node = this.LocalTF.SelectSingleNode("Tables/customtables");
            XmlElement newChild = this.LocalTF.CreateElement("customtable");
            XmlAttribute attribute = this.LocalTF.CreateAttribute("functionname");
            attribute.Value = Strings.LCase(Strings.Trim(functionname));
            newChild.Attributes.Append(attribute);
            XmlAttribute attribute2 = this.LocalTF.CreateAttribute("type");
            attribute2.Value = type;
            newChild.Attributes.Append(attribute2);
            XmlAttribute attribute3 = this.LocalTF.CreateAttribute("balancedtable");
            attribute3.Value = Strings.LCase(Conversions.ToString(balancedtable));
            newChild.Attributes.Append(attribute3);
            XmlAttribute attribute4 = this.LocalTF.CreateAttribute("displaynameliteraltext");
            attribute4.Value = displaynameliteraltext;
            newChild.Attributes.Append(attribute4);
            XmlAttribute attribute5 = this.LocalTF.CreateAttribute("descriptionliteraltext");
            attribute5.Value = descriptionliteraltext;
            newChild.Attributes.Append(attribute5);
            XmlAttribute attribute6 = this.LocalTF.CreateAttribute("placement");
            attribute6.Value = placement;
            newChild.Attributes.Append(attribute6);
            XmlAttribute attribute7 = this.LocalTF.CreateAttribute("showtableborders");
            attribute7.Value = Strings.LCase(Conversions.ToString(showtableborders));
            newChild.Attributes.Append(attribute7);
            XmlAttribute attribute8 = this.LocalTF.CreateAttribute("defaultcustomtable");
            attribute8.Value = Strings.LCase(Conversions.ToString(defaultCustomTable));
            newChild.Attributes.Append(attribute8);
            node.AppendChild(newChild);
            XmlNode TableElementCustomColumns = this.LocalTF.CreateElement("customcolumns");
            XmlAttribute attribute9 = this.LocalTF.CreateAttribute("numbcols");
            // The stored column count comes from numbcols, not from the number of rows in
            // dtColumns, so the two can differ.
            attribute9.Value = Conversions.ToString(numbcols);
            TableElementCustomColumns.Attributes.Append(attribute9);
            newChild.AppendChild(TableElementCustomColumns);
            XmlNode TableElementCustomRows = this.LocalTF.CreateElement("customrows");
            XmlAttribute attribute10 = this.LocalTF.CreateAttribute("numbrows");
            attribute10.Value = Conversions.ToString(numbRows);
            TableElementCustomRows.Attributes.Append(attribute10);
            XmlAttribute attribute11 = this.LocalTF.CreateAttribute("rowheight");
            attribute11.Value = Conversions.ToString(rowheight);
            TableElementCustomRows.Attributes.Append(attribute11);
            newChild.AppendChild(TableElementCustomRows);
            if (dtColumns != null)
            {
                int num = 0;
                // Each row becomes a customliteraltext element with a 1-based colpos: cell 0 is
                // the caption, cell 1 the width percent and cell 2 the alignment. For example,
                // three rows give colpos 1, 2 and 3.
                foreach (DataRow row in dtColumns.Rows)
                {
                    num++;
                    XmlNode node3 = LocalTF.CreateElement("customliteraltext");
                    var tableElementPosAttribute = LocalTF.CreateAttribute("colpos");
                    tableElementPosAttribute.Value = Conversions.ToString(num);
                    node3.Attributes.Append(tableElementPosAttribute);
                    var tableElementColumnWidthAttribute = LocalTF.CreateAttribute("colwidthpercent");
                    tableElementColumnWidthAttribute.Value = row[1].ToString();
                    node3.Attributes.Append(tableElementColumnWidthAttribute);
                    XmlAttribute tableElementAlignmentAttribute = LocalTF.CreateAttribute("colAlignment");
                    tableElementAlignmentAttribute.Value = row[2].ToString();
                    node3.Attributes.Append(tableElementAlignmentAttribute);
                    node3.InnerText = row[0].ToString();
                    TableElementCustomColumns.AppendChild(node3);
                }
            }
            string xMLFilePath = this.alltables.FSCO.TableLocalInfoFilePath;
            string str2 = this.alltables.FSCO.TableLocalInfoFileName;
            this.SaveXMLTableInfoFile(xMLFilePath, str2);
        }

        /// <summary>
        /// Reading returns the indent converted to points: the document variable TableIndent if it
        /// is non-empty, otherwise the XML value, with its decimal separator localized and then
        /// converted according to DefaultTableIndentUnit. Writing stores the raw value in the XML
        /// only, so a value set here is hidden while the document variable is non-empty.
        /// </summary>
        public string DefaultTableIndent
        {
            get
            {
                string str;
                if (Operators.ConditionalCompareObjectNotEqual(this.myGetDocumentVar("TableIndent"), "", false))
                {
                    str = Conversions.ToString(this.myGetDocumentVar("TableIndent"));
                }
                else
                {
                    XmlElement node = (XmlElement)this.LocalTF.SelectSingleNode("Tables/standardtables/TableOptions/tableindent");
                    // The tableindent node must exist, or this line throws when the document
                    // variable is empty.
                    str = node.InnerText;
                }
                str = this.LocalizeDecimal(str);
                // The unit is compared case-insensitively; any value other than "inches" is
                // converted as centimetres.
                if (Operators.CompareString(Strings.LCase(this.DefaultTableIndentUnit), Strings.LCase("inches"), false) == 0)
                {
                    str = AllTables_41.ThisApplication.InchesToPoints(str);
                }
                else
                {
                    str = AllTables_41.ThisApplication.CentimetersToPoints(str);
                }
                return str;
            }
            set
            {
                XmlElement node = (XmlElement)this.LocalTF.SelectSingleNode("Tables/standardtables/TableOptions/tableindent");
                if (node != null)
                {
                    // The value is stored exactly as given, so it should be in the unit of
                    // DefaultTableIndentUnit, not in points as the getter returns it.
                    node.InnerText = value;
                    string xMLFilePath = this.alltables.FSCO.TableLocalInfoFilePath;
                    string str2 = this.alltables.FSCO.TableLocalInfoFileName;
                    this.SaveXMLTableInfoFile(xMLFilePath, str2);
                }
            }
        }

        /// <summary>
        /// Saves LocalTF to XMLFilePath plus XMLFileName, adding a separator when the path lacks
        /// one. It is the only place where LocalTF is written to disk.
        /// </summary>
        private void SaveXMLTableInfoFile(string XMLFilePath = "", string XMLFileName = "")
        {
            string str = XMLFilePath;
            if (Operators.CompareString(Strings.Right(str, 1), Conversions.ToString(Path.DirectorySeparatorChar), false) != 0)
            {
                str = str + Conversions.ToString(Path.DirectorySeparatorChar);
            }
            str = str + XMLFileName;
            // The loop runs Save again after creating a missing directory; every other exit from
            // the loop is a break.
            while (true)
            {
                try
                {
                    this.LocalTF.Save(str);
                    break;
                }
                catch (DirectoryNotFoundException exception)
                {
                    ProjectData.SetProjectError(exception);
                    // The directory is created from the path as passed, without the appended
                    // separator or file name, and then the save is tried again.
                    Directory.CreateDirectory(XMLFilePath);
                    ProjectData.ClearProjectError();
                    continue;
                }
                catch (Exception exception)
                {
                    ProjectData.SetProjectError(exception);
                    // Any other error is shown in a message box built from the VB Err object that
                    // SetProjectError filled, and is not passed on to the caller, so the change
                    // stays only in memory.
                    Interaction.MsgBox(string.Concat(new object[] { "Error: ", Information.Err().Number, "\r\n\r\n", Information.Err().Description, "\r\n\r\nSource: ", Information.Err().Source }), MsgBoxStyle.Critical, "Unknow Error 1");
                    ProjectData.ClearProjectError();
                }
                break;
            }
        }

        /// <summary>
        /// Returns the stored alignment of a column translated into the current language, where
        /// left, center and right map to the three dgrdcolumns_alignment items. Any other stored
        /// value is returned unchanged, and an empty string is returned when the node is missing or
        /// has a single attribute.
        /// </summary>
        public string get_ColumnAlignmentName(byte colnumber, string TableName, bool isCustomtable = false, bool isRemotetable = false)
        {
            string str = "";
            XmlElement node = null;
            if (isRemotetable)
            {
                if (isCustomtable)
                {
                    node = (XmlElement)this.RemoteTF.SelectSingleNode("Tables/customtables/customtable[@functionname = '" + TableName + "']/customcolumns/customliteraltext[@colpos = '" + Conversions.ToString(colnumber) + "']");
                }
                else
                {
                    node = (XmlElement)this.RemoteTF.SelectSingleNode("Tables/standardtables/table[@functionname = '" + TableName + "']/columns/literaltext[@colpos = '" + Conversions.ToString(colnumber) + "']");
                }
            }
            else if (isCustomtable)
            {
                node = (XmlElement)this.LocalTF.SelectSingleNode("Tables/customtables/customtable[@functionname = '" + TableName + "']/customcolumns/customliteraltext[@colpos = '" + Conversions.ToString(colnumber) + "']");
            }
            else
            {
                node = (XmlElement)this.LocalTF.SelectSingleNode("Tables/standardtables/table[@functionname = '" + TableName + "']/columns/literaltext[@colpos = '" + Conversions.ToString(colnumber) + "']");
            }
            if (node != null)
            {
                if (node.Attributes.Count > 1)
                {
                    string name;
                    str = node.Attributes.GetNamedItem("colAlignment").Value;
                    // The stored value is lowercased once into name, so "Center" and "center" both
                    // map to the second item.
                    if (Operators.CompareString(name = Strings.LCase(str), "left", false) == 0)
                    {
                        str = this.alltables.FSLO.Languagetext("dgrdcolumns_alignment_item1", this.alltables.FSLO.LanguageCode());
                    }
                    else if (Operators.CompareString(name, "center", false) == 0)
                    {
                        str = this.alltables.FSLO.Languagetext("dgrdcolumns_alignment_item2", this.alltables.FSLO.LanguageCode());
                    }
                    else if (Operators.CompareString(name, "right", false) == 0)
                    {
                        str = this.alltables.FSLO.Languagetext("dgrdcolumns_alignment_item3", this.alltables.FSLO.LanguageCode());
                    }
                }
            }
            return str;
        }

        public void set_ColumnAlignmentName(byte colnumber, string TableName, bool isCustomtable, bool isRemotetable, string ColumnWidthLit)
        {
        }

        /// <summary>
        /// The document variable TableIndentUnit takes precedence when non-empty; otherwise the XML
        /// node is used, and "inches" is the result when that node is missing. DefaultTableIndent
        /// and DefaultBlockLabelWidth both use this value to choose their conversion.
        /// </summary>
        public string DefaultTableIndentUnit
        {
            get
            {
                string str;
                if (Operators.ConditionalCompareObjectNotEqual(this.myGetDocumentVar("TableIndentUnit"), "", false))
                {
                    str = Conversions.ToString(this.myGetDocumentVar("TableIndentUnit"));
                }
                else
                {
                    XmlElement node = (XmlElement)this.LocalTF.SelectSingleNode("Tables/standardtables/TableOptions/tableindentunit");
                    if (node == null)
                    {
                        str = "inches";
                    }
                    else
                    {
                        str = node.InnerText;
                    }
                }
                return str;
            }
            set
            {
                XmlElement node = (XmlElement)this.LocalTF.SelectSingleNode("Tables/standardtables/TableOptions/tableindentunit");
                if (node != null)
                {
                    node.InnerText = value;
                    string xMLFilePath = this.alltables.FSCO.TableLocalInfoFilePath;
                    string str2 = this.alltables.FSCO.TableLocalInfoFileName;
                    this.SaveXMLTableInfoFile(xMLFilePath, str2);
                }
            }
        }

        /// <summary>
        /// Resolved the same way as DefaultTableIndent, with document variable first, then XML,
        /// then localized and converted to points, and it is converted with the indent unit as
        /// well.
        /// </summary>
        public string DefaultBlockLabelWidth
        {
            get
            {
                string str;
                if (Operators.ConditionalCompareObjectNotEqual(this.myGetDocumentVar("BlockLabelWidth"), "", false))
                {
                    str = Conversions.ToString(this.myGetDocumentVar("BlockLabelWidth"));
                }
                else
                {
                    XmlElement node = (XmlElement)this.LocalTF.SelectSingleNode("Tables/standardtables/TableOptions/blocklabelwidth");
                    // The blocklabelwidth node must exist when the document variable is empty, or
                    // reading InnerText throws.
                    str = node.InnerText;
                }
                str = this.LocalizeDecimal(str);
                if (Operators.CompareString(Strings.LCase(this.DefaultTableIndentUnit), Strings.LCase("inches"), false) == 0)
                {
                    str = AllTables_41.ThisApplication.InchesToPoints(str);
                }
                else
                {
                    str = AllTables_41.ThisApplication.CentimetersToPoints(str);
                }
                return str;
            }
            set
            {
                XmlElement node = (XmlElement)this.LocalTF.SelectSingleNode("Tables/standardtables/TableOptions/blocklabelwidth");
                // Unlike the other option setters, a missing node is reported in a message box
                // instead of being silently ignored.
                if (node == null)
                {
                    Interaction.MsgBox("Error Setting Property", MsgBoxStyle.Critical, "Property Error");
                }
                else
                {
                    node.InnerText = value;
                    string xMLFilePath = this.alltables.FSCO.TableLocalInfoFilePath;
                    string str2 = this.alltables.FSCO.TableLocalInfoFileName;
                    this.SaveXMLTableInfoFile(xMLFilePath, str2);
                }
            }
        }

        /// <summary>
        /// Loads the local file from disk, not LocalTF, and fills Tableheaders and TableColWidths
        /// for one standard table from its translation items, translating them into the template
        /// language of ThisDocument.
        /// </summary>
        public void gettableheadervalues(string TableName)
        {
            var TLocal = new XmlDocument();
            TLocal.XmlResolver = null;
            string path = this.alltables.FSCO.TableLocalInfoFilePath;
            string TableLocalInfoFileName = this.alltables.FSCO.TableLocalInfoFileName;
            string TableLocalInfoFile = path + TableLocalInfoFileName;
            TLocal.Load(TableLocalInfoFile);
            string targetLanguageCode = this.alltables.FSCO.get_TemplateLanguageShortName(AllTables_41.ThisDocument.LanguageID);
            XmlNodeList tableNodeSet = TLocal.SelectNodes("//standardtables/table[@functionname ='" + TableName + "']/columns/translationitem");
            // A table with no translation items gives zero-length arrays, and the loop below does
            // not run.
            this.Tableheaders = new string[tableNodeSet.Count - 1 + 1, 1 + 1];
            this.TableColWidths = new string[tableNodeSet.Count - 1 + 1];
            int num2 = tableNodeSet.Count - 1;
            for (int i = 0; i <= num2; i++)
            {
                this.Tableheaders[i, 0] = this.alltables.FSLO[tableNodeSet[i].InnerText, targetLanguageCode];
                // The width is read only when the item has more than one attribute; otherwise that
                // entry of TableColWidths stays null.
                if (tableNodeSet[i].Attributes.Count > 1)
                {
                    this.TableColWidths[i] = this.LocalizeDecimal(tableNodeSet[i].Attributes.GetNamedItem("colwidthpercent").Value);
                }
            }
        }

        /// <summary>
        /// Fills Tableheaders and TableColWidths from the caller's DataTable, reading the columns
        /// named "Header" and "Width %", and localizes each width's decimal separator. Both named
        /// columns must exist in the table.
        /// </summary>
        public void getcustomtableheadervalues(ref DataTable dtColumns)
        {
            string defaultColumnName, defaultWidth, defaultAlign;
            this.Tableheaders = new string[dtColumns.Rows.Count - 1 + 1, 1 + 1];
            this.TableColWidths = new string[dtColumns.Rows.Count - 1 + 1];

            defaultColumnName = this.alltables.FSLO["dgrdcolumns_header", this.alltables.FSLO.LanguageCode()];
            if (Operators.CompareString(defaultColumnName, "", false) == 0)
            {
                defaultColumnName = "Header";
            }
            defaultWidth = this.alltables.FSLO["dgrdcolumns_width", this.alltables.FSLO.LanguageCode()];
            if (Operators.CompareString(defaultWidth, "", false) == 0)
            {
                defaultWidth = "Width %";
            }
            defaultAlign = this.alltables.FSLO["dgrdcolumns_alignment", this.alltables.FSLO.LanguageCode()];
            if (Operators.CompareString(defaultAlign, "", false) == 0)
            {
                defaultAlign = "Alignment";
            }

            int num2 = dtColumns.Rows.Count - 1;
            for (int i = 0; i <= num2; i++)
            {
                this.Tableheaders[i, 0] = Conversions.ToString(dtColumns.Rows[i]["Header"]);
                this.TableColWidths[i] = this.LocalizeDecimal(Conversions.ToString(dtColumns.Rows[i]["Width %"]));
            }
        }

        public string get_PreDefinedTableInfoNumbCols(string strtablename)
        {
            XmlElement node = (XmlElement)this.LocalTF.SelectSingleNode("Tables/standardtables/table[@functionname ='" + strtablename + "']/columns[@numbcols]");
            return node.Attributes.GetNamedItem("numbcols").Value;
        }

        /// <summary>
        /// Writes the new column count and saves; when no table or columns element matches, nothing
        /// is written and nothing is saved.
        /// </summary>
        public void set_PreDefinedTableInfoNumbCols(string strtablename, string Cols)
        {
            XmlElement node = (XmlElement)this.LocalTF.SelectSingleNode("Tables/standardtables/table[@functionname ='" + strtablename + "']/columns[@numbcols]");
            if (node != null)
            {
                if (node.Attributes.GetNamedItem("numbcols") == null)
                {
                    return;
                }
                else
                {
                    node.Attributes.GetNamedItem("numbcols").Value = Cols;
                    string xMLFilePath = this.alltables.FSCO.TableLocalInfoFilePath;
                    string str2 = this.alltables.FSCO.TableLocalInfoFileName;
                    this.SaveXMLTableInfoFile(xMLFilePath, str2);
                }
            }
        }

        /// <summary>
        /// Reading returns the stored count plus one, and "2" is used when the node is missing. For
        /// example, a stored "4" reads as "5", and a missing node reads as "3". Writing stores the
        /// value unchanged, so a value written here reads back one higher.
        /// </summary>
        public string DefaultNumberOfTableRows
        {
            get
            {
                string str;
                XmlElement node = (XmlElement)this.LocalTF.SelectSingleNode("Tables/standardtables/TableOptions/DefaultNumbRows");
                if (node == null)
                {
                    str = Conversions.ToString(2);
                }
                else
                {
                    str = node.InnerText;
                }
                str = Conversions.ToString(Conversions.ToDouble(str) + 1.0);
                return str;
            }
            set
            {
                XmlElement node = (XmlElement)this.LocalTF.SelectSingleNode("Tables/standardtables/TableOptions/DefaultNumbRows");
                if (node != null)
                {
                    node.InnerText = value;
                    string xMLFilePath = this.alltables.FSCO.TableLocalInfoFilePath;
                    string str2 = this.alltables.FSCO.TableLocalInfoFileName;
                    this.SaveXMLTableInfoFile(xMLFilePath, str2);
                }
            }
        }

        /// <summary>
        /// Reads only standard tables in LocalTF. It accepts English words or the translated center
        /// and right labels and normalizes them to "left", "center" or "right". A missing node or
        /// attribute, or any unmatched value, gives "left".
        /// </summary>
        public string get_ColumnAlignment(byte colnumber, string TableName)
        {
            XmlDocument localTF = this.LocalTF;
            XmlElement node = (XmlElement)localTF.SelectSingleNode("Tables/standardtables/table[@functionname = '" + TableName + "']/columns/literaltext[@colpos = '" + Conversions.ToString(colnumber) + "']");
            if (node == null)
            {
                return "left";
            }
            XmlAttribute attribute = (XmlAttribute)node.Attributes.GetNamedItem("colAlignment");
            if (attribute == null)
            {
                return "left";
            }
            string str = Strings.LCase(node.Attributes.GetNamedItem("colAlignment").Value);
            // The stored value and the translated text are both lowercased before the comparison.
            if ((Operators.CompareString(str, Strings.LCase(this.alltables.FSLO.Languagetext("dgrdcolumns_alignment_item2", this.alltables.FSLO.LanguageCode())), false) == 0) || (Operators.CompareString(str, "center", false) == 0))
            {
                return "center";
            }
            if ((Operators.CompareString(str, Strings.LCase(this.alltables.FSLO.Languagetext("dgrdcolumns_alignment_item3", this.alltables.FSLO.LanguageCode())), false) == 0) || (Operators.CompareString(str, "right", false) == 0))
            {
                return "right";
            }
            return "left";
        }

        public void set_ColumnAlignment(byte colnumber, string TableName, string Value)
        {
        }

        /// <summary>
        /// Turns a localised display name back into left/center/right. The name and the
        /// translations are both lowercased before the comparison.
        /// </summary>
        public string get_ConvertColumnAlignmentName(string colalignmentName)
        {
            string name;
            // Blank or whitespace-only input returns "left" without any translation lookup.
            if (Operators.CompareString(Strings.Trim(colalignmentName), "", false) == 0)
            {
                return "left";
            }
            if (Operators.CompareString(name = Strings.LCase(Strings.Trim(colalignmentName)), Strings.LCase(this.alltables.FSLO.Languagetext("dgrdcolumns_alignment_item2", this.alltables.FSLO.LanguageCode())), false) == 0)
            {
                return "center";
            }
            if (Operators.CompareString(name, Strings.LCase(this.alltables.FSLO.Languagetext("dgrdcolumns_alignment_item3", this.alltables.FSLO.LanguageCode())), false) == 0)
            {
                return "right";
            }
            // Plain English "center" or "right" is not matched here unless it equals the
            // translated label, so it also returns "left".
            return "left";
        }

        public void set_ConvertColumnAlignmentName(string colalignmentName, string Value)
        {
        }

        /// <summary>
        /// When the node exists the stored value is returned plus one, so a stored "2" reads as
        /// "3". When the node is missing "3" is returned without the extra one. The setter stores
        /// its value unchanged.
        /// </summary>
        public string DefaultNumberOfEmbeddedTableRows
        {
            get
            {
                string str;
                XmlElement node = (XmlElement)this.LocalTF.SelectSingleNode("Tables/standardtables/TableOptions/DefaultNumbEmbeddedRows");
                if (node == null)
                {
                    str = Conversions.ToString(3);
                }
                else
                {
                    str = node.InnerText;
                    str = Conversions.ToString(Conversions.ToDouble(str) + 1.0);
                }
                return str;
            }
            set
            {
                XmlElement node = (XmlElement)this.LocalTF.SelectSingleNode("Tables/standardtables/TableOptions/DefaultNumbEmbeddedRows");
                if (node != null)
                {
                    node.InnerText = value;
                    string xMLFilePath = this.alltables.FSCO.TableLocalInfoFilePath;
                    string str2 = this.alltables.FSCO.TableLocalInfoFileName;
                    this.SaveXMLTableInfoFile(xMLFilePath, str2);
                }
            }
        }

        /// <summary>
        /// Only the exact string "true" reads the XML, which falls back to "insideblock" when the
        /// node is missing; any other argument, including "True", gives "outsideblock".
        /// </summary>
        public string get_DefaultTablePlacement(string useblokctable = "true")
        {
            FSConfig config = new FSConfig();
            if (Operators.CompareString(useblokctable, "true", false) == 0)
            {
                XmlElement node = (XmlElement)this.LocalTF.SelectSingleNode("Tables/standardtables/TableOptions/DefaultPlacement");
                if (node == null)
                {
                    return "insideblock";
                }
                return node.InnerText;
            }
            return "outsideblock";
        }

        /// <summary>
        /// The first argument has no effect; the placement is written and saved only when the
        /// DefaultPlacement node exists.
        /// </summary>
        public void set_DefaultTablePlacement(string useblokctable, string tablePlacement)
        {
            XmlElement node = (XmlElement)this.LocalTF.SelectSingleNode("Tables/standardtables/TableOptions/DefaultPlacement");
            if (node != null)
            {
                node.InnerText = tablePlacement;
                string xMLFilePath = this.alltables.FSCO.TableLocalInfoFilePath;
                string str2 = this.alltables.FSCO.TableLocalInfoFileName;
                this.SaveXMLTableInfoFile(xMLFilePath, str2);
            }
        }

        /// <summary>
        /// Returns the value of the named variable of ThisDocument, or an empty string when the
        /// document has no variables or none with that name. The name match is case-sensitive.
        /// </summary>
        public object myGetDocumentVar(string VarName)
        {
            if (AllTables_41.ThisDocument.Variables.Count == 0)
            {
                return "";
            }
            // varindex stays 0 when no name matches, and 0 is treated as "not found" below.
            int varindex = 0;
            foreach (Variable varObj in AllTables_41.ThisDocument.Variables)
            {
                if (Operators.CompareString(varObj.Name, VarName, false) == 0)
                {
                    varindex = varObj.Index;
                    break;
                }
            }
            if (varindex > 0)
            {
                return RuntimeHelpers.GetObjectValue(AllTables_41.ThisDocument.Variables[varindex].Value);
            }
            return "";
        }

        /// <summary>
        /// Swaps the decimal separator to the one the current culture uses. For example, "1.5"
        /// becomes "1,5" under a comma culture and "2,25" becomes "2.25" under a dot culture. Every
        /// occurrence is replaced, and text is unchanged when the culture uses some other
        /// separator.
        /// </summary>
        public string LocalizeDecimal(string strDecimal)
        {
            string currentDecimalSeparator = NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;
            if ((Operators.CompareString(currentDecimalSeparator, ",", false) == 0) & (Strings.InStr(strDecimal, ".", CompareMethod.Binary) > 0))
            {
                return strDecimal.Replace(".", ",");
            }
            if ((Operators.CompareString(currentDecimalSeparator, ".", false) == 0) & (Strings.InStr(strDecimal, ",", CompareMethod.Binary) > 0))
            {
                return strDecimal.Replace(",", ".");
            }
            return strDecimal;
        }

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public string AssyVerData()
        {
            // Returns the version of the assembly that contains FSTablesInfo, formatted by
            // Version.ToString with its components separated by dots.
            return new Microsoft.VisualBasic.ApplicationServices.AssemblyInfo(typeof(FSTablesInfo).Assembly).Version.ToString();
        }
    }
}
