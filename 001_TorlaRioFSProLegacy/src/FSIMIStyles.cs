/*
 * Loads a list of paragraph and character styles from an XML file, copies it into a table held in
 * memory, and writes edits back to that file. The constructor fixes the folder names and the
 * decimal separator, then loads the XML into RemoteSF. GetAllStylesList or UpdateAllStylesList
 * then fills StylesInfo with one row per IMIStyle element. ResetStyle reloads one row, and
 * InsertStyle and DeleteStyle change RemoteSF and save it under local application data. Every
 * method reads or writes the one RemoteSF document, so a reload through ImportFromFile changes
 * what each later call works on.
 */
using Microsoft.VisualBasic.CompilerServices;
using System.ComponentModel;
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Microsoft.VisualBasic;
using TorlaRio.FSPro.Legacy;

namespace TorlaRio.FSPro.Legacy
{
    public class FSIMIStyles
    {
        public static bool IMIStyleDebugMode = false;
        private string _importFromFile;

        /// <summary>
        /// Setting it loads the styles again, from the given file.
        /// </summary>
        public string ImportFromFile
        {
            get { return _importFromFile; }
            set
            {
                _importFromFile = value;
                RemoteSF = LoadIMIStylesXMLInfoFile();
            }
        }

        private XmlDocument LocalSF;

        /// <summary>
        /// The XML document that every read, update, delete and save works on.
        /// LoadIMIStylesXMLInfoFile replaces it in the constructor and in the ImportFromFile
        /// setter; in both cases StylesInfo is not refreshed until GetAllStylesList or
        /// UpdateAllStylesList runs again.
        /// </summary>
        private XmlDocument RemoteSF;
        private string TorlaRioFolder;
        private string FSProFolder;
        private string FSTree;
        internal Object[,] RemoteStylesInfo;
        internal Object[,] LocalStylesInfo;

        /// <summary>
        /// One row per style and one column per setting. The columns are: 0 name, 1 base style, 2
        /// next paragraph style, 3 to 7 font name, size, bold, italic and underline, 8 horizontal
        /// alignment, 9 and 10 spacing before and after, 11 to 13 font red, green and blue, 14 and
        /// 15 top border style and width, 16 line spacing rule, 17 display name item, 18
        /// IsStyleBuiltin code, 19 to 21 top border line colour, 22 and 23 left and right indent,
        /// 24 and 25 indent special and by, and 26 to 30 bullet settings.
        /// </summary>
        public Object[,] StylesInfo;


        internal Object[,] FontSets;


        internal string[,] Tableheaders;


        internal string[] TableColWidths;


        /// <summary>
        /// Set from StylesInfo.GetLength(0) after a full load, which includes the empty row at the
        /// end, so after loading 5 styles it is 6. ResetStyle sets it to the plain node count
        /// instead.
        /// </summary>
        public int StylesCount;
        internal int NewLocalTablesCount;
        internal int RemoteStylesCount;
        /// <summary>
        /// The separator that LocalizeDecimal converts indent values to; it stays "." if reading
        /// the culture fails.
        /// </summary>
        public string DecSepChar;
        public FSIMIStyles()
        {
            this.TorlaRioFolder = FSCore4.Config.getTorlaRioFolderName();
            this.FSProFolder = FSCore4.Config.getFSProFolderName();
            // A relative path, the two configured folder names each followed by a backslash.
            // Loading, backup and delete add it after a base folder such as local application data
            // or Program Files.
            this.FSTree = this.TorlaRioFolder + @"\" + this.FSProFolder + @"\";
            // These are placeholder sizes only; GetAllStylesList and UpdateAllStylesList replace
            // StylesInfo with an array sized from the XML whenever at least one style is found.
            this.RemoteStylesInfo = new object[2, 17];
            this.LocalStylesInfo = new object[2, 17];
            this.StylesInfo = new object[2, 30];
            this.Tableheaders = new string[2, 2];
            this.TableColWidths = new string[2];
            this.DecSepChar = ".";
            try
            {
                // Read once here, so a culture change made after construction does not reach
                // LocalizeDecimal.
                DecSepChar = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator.ToString();
            }
            catch (Exception localException)
            {
                ProjectData.SetProjectError(localException);
                Exception exception = localException;
                Interaction.MsgBox("Error initializing FSLanguage.\r\n\r\n" + exception.Message, MsgBoxStyle.OkOnly, null);
                ProjectData.ClearProjectError();
            }
            // ImportFromFile is not set yet, so this first load uses the per-user path or the
            // installed path.
            RemoteSF = LoadIMIStylesXMLInfoFile();
        }

        /// <summary>
        /// Picks the file and loads it into a new XmlDocument. A set ImportFromFile comes first,
        /// then the per-user copy under local application data, then the configured
        /// StyleLocalInfoFilePath folder. If loading fails, a message is shown and the empty
        /// document is still returned, so later XPath queries find no styles and no exception
        /// reaches the caller.
        /// </summary>
        private XmlDocument LoadIMIStylesXMLInfoFile()
        {
            string path;
            string filepath1;
            FSConfig objConfig;
            checked
            {
                XmlDocument xmlDocument = new XmlDocument();
                objConfig = new FSConfig();
                string localAppDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                // Each folder gets a trailing separator before anything is appended to it, so for
                // example a local application data path without a final backslash still joins to
                // FSTree correctly.
                if (Operators.CompareString(Strings.Right(localAppDataFolder, 1), Conversions.ToString(Path.DirectorySeparatorChar), false) != 0)
                    localAppDataFolder += Conversions.ToString(Path.DirectorySeparatorChar);
                localAppDataFolder = localAppDataFolder + FSTree;
                if (Operators.CompareString(Strings.Right(localAppDataFolder, 1), Conversions.ToString(Path.DirectorySeparatorChar), false) != 0)
                    localAppDataFolder += Conversions.ToString(Path.DirectorySeparatorChar);
                // This configured folder is the fallback, used only when the per-user file does
                // not exist.
                path = objConfig.StyleLocalInfoFilePath;
                if (Operators.CompareString(Strings.Right(path, 1), Conversions.ToString(Path.DirectorySeparatorChar), false) != 0)
                    path += Conversions.ToString(Path.DirectorySeparatorChar);
                // The same name call is made again by DeleteStyle and InsertStyle, so saving
                // writes to the file name that was loaded here under local application data.
                string filename = objConfig.get_StyleLocalInfoFileName(LegacyConstants.frmDefineFontsIsOpen, "");
                // Operators.CompareString treats null and an empty string as equal, so an
                // ImportFromFile of either kind falls through to the per-user path. IIf evaluates
                // both branches, which is harmless here because both are plain strings.
                filepath1 = Conversions.ToString(Interaction.IIf(Operators.CompareString(ImportFromFile, null, false) != 0, ImportFromFile, localAppDataFolder + filename));
                // An ImportFromFile that points to a missing file also ends up here and silently
                // uses the configured folder instead.
                if (!File.Exists(filepath1))
                    filepath1 = path + filename;
                try
                {
                    xmlDocument.Load(filepath1);
                }
                catch (Exception ex)
                {
                    ProjectData.SetProjectError(ex);
                    // The error is shown but not rethrown; the caller gets an empty document and
                    // cannot tell a failed load from a file with no styles.
                    Interaction.MsgBox("Error loading " + filepath1, MsgBoxStyle.OkOnly, null);
                    ProjectData.ClearProjectError();
                }
                return xmlDocument;
            }
        }

        /// <summary>
        /// Fills StylesInfo from every IMIStyle element under the IMIStyles root, in document
        /// order, so row i matches node i. That order matters because ResetStyle uses the same
        /// index to reload one row. Most attributes are read with no null check, so a style missing
        /// one of them throws out of this method. Only the indent special and by pair and the
        /// border line colour cells are caught and blanked.
        /// </summary>
        public void GetAllStylesList()
        {
            checked
            {
                XmlDocument oStyleXmlDOM = new XmlDocument();
                // The descendant search finds IMIStyles elements at any depth, whereas
                // FindStyleNode looks only at a root IMIStyles element. Styles placed deeper are
                // listed here but cannot be found for update or delete.
                XmlNodeList oLocalStyleXmlNodeList = RemoteSF.SelectNodes("//IMIStyles/IMIStyle");
                StylesCount = oLocalStyleXmlNodeList.Count;
                if (oLocalStyleXmlNodeList.Count != 0)
                {
                    // Allocated with one more row than there are styles and 31 columns, which
                    // covers indexes 0 to 30. The final row is never filled and stays null.
                    StylesInfo = new object[oLocalStyleXmlNodeList.Count + 1, 31];
                    int loopTo = oLocalStyleXmlNodeList.Count - 1;
                    for (int i = 0; i <= loopTo; i++)
                    {
                        StylesInfo[i, 0] = oLocalStyleXmlNodeList.Item(i).Attributes.GetNamedItem("name").Value;
                        StylesInfo[i, 1] = oLocalStyleXmlNodeList.Item(i).Attributes.GetNamedItem("basestyle").Value;
                        StylesInfo[i, 2] = oLocalStyleXmlNodeList.Item(i).Attributes.GetNamedItem("nextparastyle").Value;
                        XmlNode oFontXmlNode = oLocalStyleXmlNodeList.Item(i).SelectSingleNode("font");
                        StylesInfo[i, 3] = oFontXmlNode.Attributes.GetNamedItem("name").Value;
                        StylesInfo[i, 4] = oFontXmlNode.Attributes.GetNamedItem("size").Value;
                        StylesInfo[i, 5] = oFontXmlNode.Attributes.GetNamedItem("bold").Value;
                        StylesInfo[i, 6] = oFontXmlNode.Attributes.GetNamedItem("italic").Value;
                        StylesInfo[i, 7] = oFontXmlNode.Attributes.GetNamedItem("underlinestyle").Value;
                        XmlNode oParaformatXmlNode = oLocalStyleXmlNodeList.Item(i).SelectSingleNode("paragraphformat");
                        StylesInfo[i, 8] = oParaformatXmlNode.Attributes.GetNamedItem("halign").Value;
                        XmlNode oSpacingXmlNode = oParaformatXmlNode.SelectSingleNode("spacing");
                        StylesInfo[i, 9] = oSpacingXmlNode.Attributes.GetNamedItem("before").Value;
                        StylesInfo[i, 10] = oSpacingXmlNode.Attributes.GetNamedItem("after").Value;
                        XmlNode oIndentXmlNode = oParaformatXmlNode.SelectSingleNode("indent");
                        // Indents are stored as float here, unlike UpdateAllStylesList, which
                        // stores text. With DecSepChar "," a stored "1.5" becomes "1,5" before
                        // conversion, so it matches the culture's decimal separator.
                        float leftValue = Conversions.ToSingle(LocalizeDecimal(oIndentXmlNode.Attributes.GetNamedItem("left").Value));
                        float rightValue = Conversions.ToSingle(LocalizeDecimal(oIndentXmlNode.Attributes.GetNamedItem("right").Value));
                        StylesInfo[i, 22] = leftValue;
                        StylesInfo[i, 23] = rightValue;
                        // If either special or by is missing, GetNamedItem returns null and
                        // reading Value throws. Both cells are then set to "", even when special
                        // alone was present.
                        try
                        {
                            StylesInfo[i, 24] = oIndentXmlNode.Attributes.GetNamedItem("special").Value;
                            StylesInfo[i, 25] = oIndentXmlNode.Attributes.GetNamedItem("by").Value;
                        }
                        catch (Exception ex)
                        {
                            ProjectData.SetProjectError(ex);
                            StylesInfo[i, 24] = "";
                            StylesInfo[i, 25] = "";
                            ProjectData.ClearProjectError();
                        }
                        XmlNode oBulletXmlNode = oLocalStyleXmlNodeList.Item(i).SelectSingleNode("bullets");
                        XmlNode oBulletcharacterXmlNode = oBulletXmlNode.SelectSingleNode("bulletcharacter");
                        XmlNode oBulletpositionXmlNode = oBulletXmlNode.SelectSingleNode("bulletposition");
                        XmlNode oTextpositionXmlNode = oBulletXmlNode.SelectSingleNode("textposition");
                        // Columns 26 to 30 are filled only when the bullets element has child
                        // nodes; otherwise they stay null in the fresh array.
                        if (oBulletXmlNode.HasChildNodes)
                        {
                            StylesInfo[i, 26] = oBulletcharacterXmlNode.Attributes.GetNamedItem("font").Value;
                            StylesInfo[i, 27] = oBulletcharacterXmlNode.Attributes.GetNamedItem("charactercode").Value;
                            StylesInfo[i, 28] = oBulletpositionXmlNode.Attributes.GetNamedItem("indent").Value;
                            StylesInfo[i, 29] = oTextpositionXmlNode.Attributes.GetNamedItem("tabspaceafter").Value;
                            StylesInfo[i, 30] = oTextpositionXmlNode.Attributes.GetNamedItem("indent").Value;
                        }
                        // The presence of colorRed decides the whole colour group: green and blue
                        // are then read too. Without it, columns 11 to 13 stay null instead of "".
                        if (oFontXmlNode.Attributes.GetNamedItem("colorRed") != null)
                        {
                            StylesInfo[i, 11] = oFontXmlNode.Attributes.GetNamedItem("colorRed").Value;
                            StylesInfo[i, 12] = oFontXmlNode.Attributes.GetNamedItem("colorGreen").Value;
                            StylesInfo[i, 13] = oFontXmlNode.Attributes.GetNamedItem("colorBlue").Value;
                        }
                        // Only the first border whose position attribute is top is read; borders
                        // at other positions never reach StylesInfo.
                        XmlNode oParaBorderXmlNode = oLocalStyleXmlNodeList.Item(i).SelectSingleNode("borders/border[@position = 'top']");
                        if (oParaBorderXmlNode != null)
                        {
                            StylesInfo[i, 14] = oParaBorderXmlNode.Attributes.GetNamedItem("style").Value;
                            StylesInfo[i, 15] = oParaBorderXmlNode.Attributes.GetNamedItem("width").Value;
                        }
                        else
                        {
                            StylesInfo[i, 14] = "";
                            StylesInfo[i, 15] = "";
                        }
                        StylesInfo[i, 16] = oSpacingXmlNode.Attributes.GetNamedItem("linespacingrule").Value;
                        if (oLocalStyleXmlNodeList.Item(i).Attributes.GetNamedItem("displaynametranslationitem") != null)
                            StylesInfo[i, 17] = oLocalStyleXmlNodeList.Item(i).Attributes.GetNamedItem("displaynametranslationitem").Value;
                        else
                        {
                            StylesInfo[i, 17] = "";
                        }
                        // Stores the code that IsStyleBuiltin returns for the name, for example -1
                        // for "Normal" and 0 for any name not in its list.
                        StylesInfo[i, 18] = IsStyleBuiltin(Conversions.ToString(StylesInfo[i, 0]));
                        // Line colours are optional. If any one of the three is missing, all three
                        // cells become "", even ones already set. With no top border at all, the
                        // cells stay null.
                        try
                        {
                            if (oParaBorderXmlNode != null)
                            {
                                StylesInfo[i, 19] = oParaBorderXmlNode.Attributes.GetNamedItem("linecolorRed").Value;
                                StylesInfo[i, 20] = oParaBorderXmlNode.Attributes.GetNamedItem("linecolorGreen").Value;
                                StylesInfo[i, 21] = oParaBorderXmlNode.Attributes.GetNamedItem("linecolorBlue").Value;
                            }
                        }
                        catch (Exception ex)
                        {
                            ProjectData.SetProjectError(ex);
                            StylesInfo[i, 19] = "";
                            StylesInfo[i, 20] = "";
                            StylesInfo[i, 21] = "";
                            ProjectData.ClearProjectError();
                        }
                    }
                }
                // When no styles were found the array is not replaced, so this counts the rows of
                // the previous StylesInfo, 2 for the constructor's placeholder.
                StylesCount = StylesInfo.GetLength(0);
            }
        }

        /// <summary>
        /// Rebuilds StylesInfo the same way as GetAllStylesList with two differences. Indents stay
        /// as localised text rather than float, and the indent special and by columns and the
        /// bullet columns 24 to 30 are not read, so they stay null in the new array.
        /// </summary>
        internal void UpdateAllStylesList()
        {
            checked
            {
                XmlDocument oStyleXmlDOM = new XmlDocument();
                XmlNodeList oLocalStyleXmlNodeList = RemoteSF.SelectNodes("//IMIStyles/IMIStyle");
                StylesCount = oLocalStyleXmlNodeList.Count;
                if (oLocalStyleXmlNodeList.Count != 0)
                {
                    StylesInfo = new object[oLocalStyleXmlNodeList.Count + 1, 31];
                    int loopTo = oLocalStyleXmlNodeList.Count - 1;
                    for (int i = 0; i <= loopTo; i++)
                    {
                        StylesInfo[i, 0] = oLocalStyleXmlNodeList.Item(i).Attributes.GetNamedItem("name").Value;
                        StylesInfo[i, 1] = oLocalStyleXmlNodeList.Item(i).Attributes.GetNamedItem("basestyle").Value;
                        StylesInfo[i, 2] = oLocalStyleXmlNodeList.Item(i).Attributes.GetNamedItem("nextparastyle").Value;
                        XmlNode oFontXmlNode = oLocalStyleXmlNodeList.Item(i).SelectSingleNode("font");
                        StylesInfo[i, 3] = oFontXmlNode.Attributes.GetNamedItem("name").Value;
                        StylesInfo[i, 4] = oFontXmlNode.Attributes.GetNamedItem("size").Value;
                        StylesInfo[i, 5] = oFontXmlNode.Attributes.GetNamedItem("bold").Value;
                        StylesInfo[i, 6] = oFontXmlNode.Attributes.GetNamedItem("italic").Value;
                        StylesInfo[i, 7] = oFontXmlNode.Attributes.GetNamedItem("underlinestyle").Value;
                        XmlNode oParaformatXmlNode = oLocalStyleXmlNodeList.Item(i).SelectSingleNode("paragraphformat");
                        StylesInfo[i, 8] = oParaformatXmlNode.Attributes.GetNamedItem("halign").Value;
                        XmlNode oSpacingXmlNode = oParaformatXmlNode.SelectSingleNode("spacing");
                        StylesInfo[i, 9] = oSpacingXmlNode.Attributes.GetNamedItem("before").Value;
                        StylesInfo[i, 10] = oSpacingXmlNode.Attributes.GetNamedItem("after").Value;
                        XmlNode oIndentXmlNode = oParaformatXmlNode.SelectSingleNode("indent");
                        // Kept as a string here, so callers of this method see for example "1,5"
                        // rather than the number 1.5.
                        StylesInfo[i, 22] = LocalizeDecimal(oIndentXmlNode.Attributes.GetNamedItem("left").Value);
                        StylesInfo[i, 23] = LocalizeDecimal(oIndentXmlNode.Attributes.GetNamedItem("right").Value);
                        if (oFontXmlNode.Attributes.GetNamedItem("colorRed") != null)
                        {
                            StylesInfo[i, 11] = oFontXmlNode.Attributes.GetNamedItem("colorRed").Value;
                            StylesInfo[i, 12] = oFontXmlNode.Attributes.GetNamedItem("colorGreen").Value;
                            StylesInfo[i, 13] = oFontXmlNode.Attributes.GetNamedItem("colorBlue").Value;
                        }
                        XmlNode oParaBorderXmlNode = oLocalStyleXmlNodeList.Item(i).SelectSingleNode("borders/border[@position = 'top']");
                        if (oParaBorderXmlNode != null)
                        {
                            StylesInfo[i, 14] = oParaBorderXmlNode.Attributes.GetNamedItem("style").Value;
                            StylesInfo[i, 15] = oParaBorderXmlNode.Attributes.GetNamedItem("width").Value;
                        }
                        else
                        {
                            StylesInfo[i, 14] = "";
                            StylesInfo[i, 15] = "";
                        }
                        StylesInfo[i, 16] = oSpacingXmlNode.Attributes.GetNamedItem("linespacingrule").Value;
                        if (oLocalStyleXmlNodeList.Item(i).Attributes.GetNamedItem("displaynametranslationitem") != null)
                            StylesInfo[i, 17] = oLocalStyleXmlNodeList.Item(i).Attributes.GetNamedItem("displaynametranslationitem").Value;
                        else
                        {
                            StylesInfo[i, 17] = "";
                        }
                        StylesInfo[i, 18] = IsStyleBuiltin(Conversions.ToString(StylesInfo[i, 0]));
                        try
                        {
                            if (oParaBorderXmlNode != null)
                            {
                                StylesInfo[i, 19] = oParaBorderXmlNode.Attributes.GetNamedItem("linecolorRed").Value;
                                StylesInfo[i, 20] = oParaBorderXmlNode.Attributes.GetNamedItem("linecolorGreen").Value;
                                StylesInfo[i, 21] = oParaBorderXmlNode.Attributes.GetNamedItem("linecolorBlue").Value;
                            }
                        }
                        catch (Exception ex)
                        {
                            ProjectData.SetProjectError(ex);
                            StylesInfo[i, 19] = "";
                            StylesInfo[i, 20] = "";
                            StylesInfo[i, 21] = "";
                            ProjectData.ClearProjectError();
                        }
                    }
                }

                StylesCount = StylesInfo.GetLength(0);
            }
        }

        /// <summary>
        /// Restores one StylesInfo row from RemoteSF by position. It assumes row selectedstyleindex
        /// still matches node selectedstyleindex from the last full load. Columns 0 to 17, 22 and
        /// 23 are rewritten; column 18, the line colours and the indent and bullet extras keep
        /// their current values.
        /// </summary>
        internal void ResetStyle(int selectedstyleindex)
        {
            checked
            {
                XmlDocument oStyleXmlDOM = new XmlDocument();
                XmlNodeList oLocalStyleXmlNodeList = RemoteSF.SelectNodes("//IMIStyles/IMIStyle");
                StylesCount = oLocalStyleXmlNodeList.Count;
                // The upper bound check allows the index of the empty final row, for example 5
                // when 5 styles were loaded. Item then returns null for that index, so the
                // attribute read that follows throws.
                if (oLocalStyleXmlNodeList.Count != 0 && StylesInfo.GetUpperBound(0) >= selectedstyleindex)
                {
                    StylesInfo[selectedstyleindex, 0] = oLocalStyleXmlNodeList.Item(selectedstyleindex).Attributes.GetNamedItem("name").Value;
                    StylesInfo[selectedstyleindex, 1] = oLocalStyleXmlNodeList.Item(selectedstyleindex).Attributes.GetNamedItem("basestyle").Value;
                    StylesInfo[selectedstyleindex, 2] = oLocalStyleXmlNodeList.Item(selectedstyleindex).Attributes.GetNamedItem("nextparastyle").Value;
                    XmlNode oFontXmlNode = oLocalStyleXmlNodeList.Item(selectedstyleindex).SelectSingleNode("font");
                    StylesInfo[selectedstyleindex, 3] = oFontXmlNode.Attributes.GetNamedItem("name").Value;
                    StylesInfo[selectedstyleindex, 4] = oFontXmlNode.Attributes.GetNamedItem("size").Value;
                    StylesInfo[selectedstyleindex, 5] = oFontXmlNode.Attributes.GetNamedItem("bold").Value;
                    StylesInfo[selectedstyleindex, 6] = oFontXmlNode.Attributes.GetNamedItem("italic").Value;
                    StylesInfo[selectedstyleindex, 7] = oFontXmlNode.Attributes.GetNamedItem("underlinestyle").Value;
                    XmlNode oParaformatXmlNode = oLocalStyleXmlNodeList.Item(selectedstyleindex).SelectSingleNode("paragraphformat");
                    StylesInfo[selectedstyleindex, 8] = oParaformatXmlNode.Attributes.GetNamedItem("halign").Value;
                    XmlNode oSpacingXmlNode = oParaformatXmlNode.SelectSingleNode("spacing");
                    StylesInfo[selectedstyleindex, 9] = oSpacingXmlNode.Attributes.GetNamedItem("before").Value;
                    StylesInfo[selectedstyleindex, 10] = oSpacingXmlNode.Attributes.GetNamedItem("after").Value;
                    XmlNode oIndentXmlNode = oParaformatXmlNode.SelectSingleNode("indent");
                    StylesInfo[selectedstyleindex, 22] = LocalizeDecimal(oIndentXmlNode.Attributes.GetNamedItem("left").Value);
                    StylesInfo[selectedstyleindex, 23] = LocalizeDecimal(oIndentXmlNode.Attributes.GetNamedItem("right").Value);
                    if (oFontXmlNode.Attributes.GetNamedItem("colorRed") != null)
                    {
                        StylesInfo[selectedstyleindex, 11] = oFontXmlNode.Attributes.GetNamedItem("colorRed").Value;
                        StylesInfo[selectedstyleindex, 12] = oFontXmlNode.Attributes.GetNamedItem("colorGreen").Value;
                        StylesInfo[selectedstyleindex, 13] = oFontXmlNode.Attributes.GetNamedItem("colorBlue").Value;
                    }
                    XmlNode oParaBorderXmlNode = oLocalStyleXmlNodeList.Item(selectedstyleindex).SelectSingleNode("borders/border[@position = 'top']");
                    if (oParaBorderXmlNode != null)
                    {
                        StylesInfo[selectedstyleindex, 14] = oParaBorderXmlNode.Attributes.GetNamedItem("style").Value;
                        StylesInfo[selectedstyleindex, 15] = oParaBorderXmlNode.Attributes.GetNamedItem("width").Value;
                    }
                    else
                    {
                        StylesInfo[selectedstyleindex, 14] = "";
                        StylesInfo[selectedstyleindex, 15] = "";
                    }
                    StylesInfo[selectedstyleindex, 16] = oSpacingXmlNode.Attributes.GetNamedItem("linespacingrule").Value;
                    if (oLocalStyleXmlNodeList.Item(selectedstyleindex).Attributes.GetNamedItem("displaynametranslationitem") != null)
                        StylesInfo[selectedstyleindex, 17] = oLocalStyleXmlNodeList.Item(selectedstyleindex).Attributes.GetNamedItem("displaynametranslationitem").Value;
                    else
                    {
                        StylesInfo[selectedstyleindex, 17] = "";
                    }
                }
            }
        }

        /// <summary>
        /// Saves RemoteSF to XMLFilePath plus XMLFileName, retrying once a missing folder has been
        /// created. The folder is created only when strRootPath already exists. Every failure ends
        /// with a critical message box, and none is rethrown, so callers cannot tell whether the
        /// save worked.
        /// </summary>
        private void SaveXMLStyleInfoFile(string XMLFilePath, string XMLFileName, string strRootPath)
        {

            // An empty XMLFilePath gets no separator, so the file name alone is saved relative to
            // the current working directory.
            if (Operators.CompareString(XMLFilePath, "", false) != 0)
            {
                if (Operators.CompareString(Strings.Right(XMLFilePath, 1), Conversions.ToString(Path.DirectorySeparatorChar), false) != 0)
                    XMLFilePath = XMLFilePath + Conversions.ToString(Path.DirectorySeparatorChar);
            }
            // The loop runs again only through the continue after a folder is created. Every other
            // path leaves through one of the break statements.
            while (true)
            {
                string filepath = XMLFilePath + XMLFileName;
                try
                {
                    RemoteSF.Save(filepath);
                }
                catch (DirectoryNotFoundException ex1)
                {
                    ProjectData.SetProjectError(ex1);
                    // A DirectoryNotFoundException while the folder does exist is not repaired; it
                    // goes to the "Unknow Error 1" message and stops.
                    if (!Directory.Exists(XMLFilePath))
                    {
                        if (Operators.CompareString(Strings.Right(strRootPath, 1), Conversions.ToString(Path.DirectorySeparatorChar), false) != 0)
                            strRootPath = strRootPath + Conversions.ToString(Path.DirectorySeparatorChar);
                        string path = strRootPath;
                        // The root, for example the local application data folder, must exist
                        // already; only the folders below it are created.
                        if (!Directory.Exists(strRootPath))
                        {
                            Interaction.MsgBox("Error: " + Conversions.ToString(Information.Err().Number) + "\r\n\r\n" + Information.Err().Description + "\r\n\r\nSource: " + Information.Err().Source, MsgBoxStyle.Critical, "Unknow Error 2");
                            ProjectData.ClearProjectError();
                            break;
                        }
                        // CreateDirectory also makes any missing parent folders, so for example
                        // both FSTree levels are built in one call.
                        Directory.CreateDirectory(XMLFilePath);
                        if (!Directory.Exists(XMLFilePath))
                            Interaction.MsgBox("Error: " + Conversions.ToString(Information.Err().Number) + "\r\n\r\n" + Information.Err().Description + "\r\n\r\nSource: " + Information.Err().Source, MsgBoxStyle.Critical, "Unknow Error 3");
                        else
                        {
                            ProjectData.ClearProjectError();
                            continue;
                        }
                    }
                    else
                    {
                        Interaction.MsgBox("Error: " + Conversions.ToString(Information.Err().Number) + "\r\n\r\n" + Information.Err().Description + "\r\n\r\nSource: " + Information.Err().Source, MsgBoxStyle.Critical, "Unknow Error 1");
                        ProjectData.ClearProjectError();
                        break;
                    }
                    ProjectData.ClearProjectError();
                }
                catch (Exception ex2)
                {
                    // Any other save error, such as a denied write, is reported with the VB error
                    // number and text and is not retried.
                    ProjectData.SetProjectError(ex2);
                    Interaction.MsgBox("Error: " + Conversions.ToString(Information.Err().Number) + "\r\n\r\n" + Information.Err().Description + "\r\n\r\nSource: " + Information.Err().Source, MsgBoxStyle.Critical, "Unknow Error 4");
                    ProjectData.ClearProjectError();
                }
                break;
            }
        }


        /// <summary>
        /// Copies the style file to a timestamped .bak beside it, overwriting any backup with the
        /// same stamp. If the source is missing it retries from the copy under Program Files, while
        /// the backup still goes to XMLFilePath. A missing target folder is created and the copy
        /// retried. Every other failure shows a message, and nothing is returned or rethrown.
        /// </summary>
        internal void CreateXMLStyleBackup(string XMLFilePath, string XMLFileName)
        {
            string basefile;

            if (Operators.CompareString(XMLFilePath, "", false) != 0 && Operators.CompareString(Strings.Right(XMLFilePath, 1), Conversions.ToString(Path.DirectorySeparatorChar), false) != 0)
                XMLFilePath = XMLFilePath + Conversions.ToString(Path.DirectorySeparatorChar);
            basefile = XMLFilePath + XMLFileName;
            DateTime now1 = DateTime.Now;
            // Fourteen digits from year to second, so two backups made in the same second share
            // one name and the later one overwrites the earlier.
            string now = now1.ToString("yyyyMMddHHmmss");
            while (true)
            {
                try
                {
                    string sourceFileName = basefile;
                    // Drops the last four characters of the file name as its extension, so
                    // "styles.xml" becomes "styles_" followed by the 14-digit stamp and ".bak".
                    // This assumes a three-letter extension.
                    string[] strArray = new string[] { XMLFilePath, Strings.Left(XMLFileName, Strings.Len(XMLFileName) - 4), "_", now, ".bak" };
                    File.Copy(sourceFileName, string.Concat(strArray), true);
                }
                catch (DirectoryNotFoundException ex1)
                {
                    ProjectData.SetProjectError(ex1);
                    // Creating the folder and looping runs once; after that Directory.Exists is
                    // true, so a second DirectoryNotFoundException ends with a message instead.
                    if (!Directory.Exists(XMLFilePath))
                    {
                        Directory.CreateDirectory(XMLFilePath);
                        ProjectData.ClearProjectError();
                        continue;
                    }
                    Interaction.MsgBox("DirectoryNotFoundException\r\n\r\n" + Information.Err().Description, MsgBoxStyle.Critical, null);
                    ProjectData.ClearProjectError();
                }
                catch (FileNotFoundException ex2)
                {
                    ProjectData.SetProjectError(ex2);
                    // Program Files plus FSTree plus XMLFileName becomes the new source, for
                    // example the installed copy of the style file.
                    string path2 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                    if (Operators.CompareString(Strings.Right(path2, 1), Conversions.ToString(Path.DirectorySeparatorChar), false) != 0)
                        path2 += Conversions.ToString(Path.DirectorySeparatorChar);
                    basefile = path2 + FSTree + XMLFileName;
                    // If the installed copy is missing too, the method ends with no message and no
                    // backup.
                    if (File.Exists(basefile))
                    {
                        ProjectData.ClearProjectError();
                        continue;
                    }
                    ProjectData.ClearProjectError();
                }
                catch (AccessViolationException ex3)
                {
                    ProjectData.SetProjectError(ex3);
                    string[] strArray2 = new string[] { "Error: ", Conversions.ToString(Information.Err().Number), "\r\n\r\n", Information.Err().Description, "\r\n\r\nSource ", Information.Err().Source };
                    Interaction.MsgBox(string.Concat(strArray2), MsgBoxStyle.Critical, "Access Violation Exception");
                    ProjectData.ClearProjectError();
                }
                catch (Exception ex4)
                {
                    ProjectData.SetProjectError(ex4);
                    string[] strArray3 = new string[] { "Error: ", Conversions.ToString(Information.Err().Number), "\r\n\r\n", Information.Err().Description, "\r\n\r\nSource ", Information.Err().Source };
                    Interaction.MsgBox(string.Concat(strArray3), MsgBoxStyle.Critical, "General Exception");
                    ProjectData.ClearProjectError();
                }
                // Reached after a successful copy and after each catch that does not continue, so
                // every case that is not retried ends here.
                break;
            }
        }


        /// <summary>
        /// Removes the first style whose name matches the trimmed argument (case-sensitive). The
        /// whole document is then saved to the configured style file under local application data,
        /// even when no node was removed.
        /// </summary>
        internal void DeleteStyle(string Stylename)
        {
            XmlNode objLocalStyleXmlNode = RemoteSF.SelectSingleNode("IMIStyles");
            XmlNode objStyleXmlNode;
            // FindStyleNode compares names case-sensitively, so "normal" does not match a style
            // named "Normal". It also looks only at the direct children of the root IMIStyles
            // element.
            objStyleXmlNode = FindStyleNode(Strings.Trim(Stylename));
            if (objStyleXmlNode != null && objLocalStyleXmlNode != null)
                objLocalStyleXmlNode.RemoveChild(objStyleXmlNode);
            string path = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            if (Operators.CompareString(Strings.Right(path, 1), Conversions.ToString(Path.DirectorySeparatorChar), false) != 0)
                path += Conversions.ToString(Path.DirectorySeparatorChar);
            string path2 = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            if (Operators.CompareString(Strings.Right(path2, 1), Conversions.ToString(Path.DirectorySeparatorChar), false) != 0)
                path2 += Conversions.ToString(Path.DirectorySeparatorChar);
            // Uses the same file name that LoadIMIStylesXMLInfoFile loaded the styles from.
            FSConfig fsConfig = new FSConfig();
            // The save root is local application data, so the FSTree folders below it are created
            // if missing. The result is a per-user copy that LoadIMIStylesXMLInfoFile finds first
            // on the next load.
            SaveXMLStyleInfoFile(path2 + FSTree, fsConfig.get_StyleLocalInfoFileName(LegacyConstants.frmDefineFontsIsOpen, ""), path2);
        }


        /// <summary>
        /// Copies StylesInfo row Styleindex back into the existing XML node with the same trimmed
        /// name and saves. Nothing is written or saved when no node matches, so a style that exists
        /// only in StylesInfo is not added to the file. Most attributes are changed only if they
        /// already exist. Indent left and right and the border style and width are written
        /// directly, and border line colours are created when missing.
        /// </summary>
        public void InsertStyle(int Styleindex)
        {
            checked
            {
                XmlNode objLocalStyleXmlNode = RemoteSF.SelectSingleNode("IMIStyles");
                XmlNode oStyleXmlNode;
                // The row's name cell must be set; a null cell, such as the empty final row,
                // throws here.
                string styleName = StylesInfo[Styleindex, 0].ToString();
                oStyleXmlNode = FindStyleNode(Strings.Trim(styleName));
                if (oStyleXmlNode != null)
                {
                    if (oStyleXmlNode.Attributes.GetNamedItem("basestyle") != null)
                        oStyleXmlNode.Attributes.GetNamedItem("basestyle").Value = StylesInfo[Styleindex, 1].ToString();
                    if (oStyleXmlNode.Attributes.GetNamedItem("nextparastyle") != null)
                        oStyleXmlNode.Attributes.GetNamedItem("nextparastyle").Value = StylesInfo[Styleindex, 2].ToString();
                    XmlNode oFontXmlNode = oStyleXmlNode.SelectSingleNode("font");
                    if (oFontXmlNode != null)
                    {
                        if (oFontXmlNode.Attributes.GetNamedItem("name") != null)
                            oFontXmlNode.Attributes.GetNamedItem("name").Value = StylesInfo[Styleindex, 3].ToString();
                        if (oFontXmlNode.Attributes.GetNamedItem("size") != null)
                            oFontXmlNode.Attributes.GetNamedItem("size").Value = StylesInfo[Styleindex, 4].ToString();
                        if (oFontXmlNode.Attributes.GetNamedItem("bold") != null)
                            oFontXmlNode.Attributes.GetNamedItem("bold").Value = StylesInfo[Styleindex, 5].ToString();
                        if (oFontXmlNode.Attributes.GetNamedItem("italic") != null)
                            oFontXmlNode.Attributes.GetNamedItem("italic").Value = StylesInfo[Styleindex, 6].ToString();
                        if (oFontXmlNode.Attributes.GetNamedItem("underlinestyle") != null)
                            oFontXmlNode.Attributes.GetNamedItem("underlinestyle").Value = StylesInfo[Styleindex, 7].ToString();
                    }
                    XmlNode oParaXmlNode = oStyleXmlNode.SelectSingleNode("paragraphformat");
                    if (oParaXmlNode != null)
                    {
                        if (oParaXmlNode.Attributes.GetNamedItem("halign") != null)
                            oParaXmlNode.Attributes.GetNamedItem("halign").Value = StylesInfo[Styleindex, 8].ToString();
                    }
                    XmlNode oSpacingXmlNode = oParaXmlNode.SelectSingleNode("spacing");
                    if (oSpacingXmlNode != null)
                    {
                        if (oSpacingXmlNode.Attributes.GetNamedItem("before") != null)
                            oSpacingXmlNode.Attributes.GetNamedItem("before").Value = StylesInfo[Styleindex, 9].ToString();
                        if (oSpacingXmlNode.Attributes.GetNamedItem("after") != null)
                            oSpacingXmlNode.Attributes.GetNamedItem("after").Value = StylesInfo[Styleindex, 10].ToString();
                        XmlNode oIndentXmlNode = oParaXmlNode.SelectSingleNode("indent");
                        // Indents go through LocalizeDecimal, so with a comma culture the file
                        // ends up holding "1,5" even if it held "1.5" when loaded. This works
                        // whether the cell holds GetAllStylesList's float or UpdateAllStylesList's
                        // string.
                        oIndentXmlNode.Attributes.GetNamedItem("left").Value = LocalizeDecimal(Conversions.ToString(StylesInfo[Styleindex, 22]));
                        oIndentXmlNode.Attributes.GetNamedItem("right").Value = LocalizeDecimal(Conversions.ToString(StylesInfo[Styleindex, 23]));
                        if (oSpacingXmlNode.Attributes.GetNamedItem("linespacingrule") != null)
                            oSpacingXmlNode.Attributes.GetNamedItem("linespacingrule").Value = StylesInfo[Styleindex, 16].ToString();
                    }
                    // Colour attributes are written only when the file already has them. For a
                    // style loaded without colorRed, the null cells would turn into empty text
                    // through ToString, but that write is skipped because the attribute is absent.
                    if (oFontXmlNode.Attributes.GetNamedItem("colorRed") != null)
                        oFontXmlNode.Attributes.GetNamedItem("colorRed").Value = StylesInfo[Styleindex, 11].ToString();
                    if (oFontXmlNode.Attributes.GetNamedItem("colorGreen") != null)
                        oFontXmlNode.Attributes.GetNamedItem("colorGreen").Value = StylesInfo[Styleindex, 12].ToString();
                    if (oFontXmlNode.Attributes.GetNamedItem("colorBlue") != null)
                        oFontXmlNode.Attributes.GetNamedItem("colorBlue").Value = StylesInfo[Styleindex, 13].ToString();
                    // Like the loaders, this handles only the first top border. When that border
                    // is missing, no border element is created.
                    XmlNode oParaBorderXmlNode = oStyleXmlNode.SelectSingleNode("borders/border[@position = 'top']");
                    // Update
                    if (oParaBorderXmlNode != null)
                    {
                        oParaBorderXmlNode.Attributes.GetNamedItem("style").Value = StylesInfo[Styleindex, 14].ToString();
                        oParaBorderXmlNode.Attributes.GetNamedItem("width").Value = StylesInfo[Styleindex, 15].ToString();
                        // A missing line colour attribute is added from the row instead of being
                        // skipped, so after an edit the file holds all three line colours for the
                        // top border.
                        if (oParaBorderXmlNode.Attributes.GetNamedItem("linecolorRed") == null)
                        {
                            // Add
                            XmlAttribute oLineColorRed;
                            oLineColorRed = RemoteSF.CreateAttribute("linecolorRed");
                            oLineColorRed.Value = StylesInfo[Styleindex, 19].ToString();
                            oParaBorderXmlNode.Attributes.SetNamedItem(oLineColorRed);
                        }
                        else
                        {
                            oParaBorderXmlNode.Attributes.GetNamedItem("linecolorRed").Value = StylesInfo[Styleindex, 19].ToString();
                        }
                        if (oParaBorderXmlNode.Attributes.GetNamedItem("linecolorGreen") == null)
                        {
                            // Add
                            XmlAttribute oLineColorGreen;
                            oLineColorGreen = RemoteSF.CreateAttribute("linecolorGreen");
                            oLineColorGreen.Value = StylesInfo[Styleindex, 20].ToString();
                            oParaBorderXmlNode.Attributes.SetNamedItem(oLineColorGreen);
                        }
                        else
                        {
                            oParaBorderXmlNode.Attributes.GetNamedItem("linecolorGreen").Value = StylesInfo[Styleindex, 20].ToString();
                        }
                        if (oParaBorderXmlNode.Attributes.GetNamedItem("linecolorBlue") == null)
                        {
                            // Add
                            XmlAttribute oLineColorBlue;
                            oLineColorBlue = RemoteSF.CreateAttribute("linecolorBlue");
                            oLineColorBlue.Value = StylesInfo[Styleindex, 21].ToString();
                            oParaBorderXmlNode.Attributes.SetNamedItem(oLineColorBlue);
                        }
                        else
                        {
                            oParaBorderXmlNode.Attributes.GetNamedItem("linecolorBlue").Value = StylesInfo[Styleindex, 21].ToString();
                        }
                    }
                    string path = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                    if (Operators.CompareString(Strings.Right(path, 1), Conversions.ToString(Path.DirectorySeparatorChar), false) != 0)
                        path += Conversions.ToString(Path.DirectorySeparatorChar);
                    string path2 = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    if (Operators.CompareString(Strings.Right(path2, 1), Conversions.ToString(Path.DirectorySeparatorChar), false) != 0)
                        path2 += Conversions.ToString(Path.DirectorySeparatorChar);
                    // Only the file name comes from the configuration. The folder is local
                    // application data plus the two configured folder names, which is the same as
                    // FSTree, so this matches the path DeleteStyle saves to.
                    FSConfig fsConfig = new FSConfig();
                    // Saves under local application data, using the file name that
                    // LoadIMIStylesXMLInfoFile loaded the styles from.
                    SaveXMLStyleInfoFile(path2 + TorlaRioFolder + Conversions.ToString(Path.DirectorySeparatorChar) + FSProFolder + Conversions.ToString(Path.DirectorySeparatorChar), fsConfig.get_StyleLocalInfoFileName(LegacyConstants.frmDefineFontsIsOpen, ""), path2);
                }
            }
        }


        /// <summary>
        /// Returns the first IMIStyle directly under the root IMIStyles whose name attribute equals
        /// styleName exactly, or null. Nodes without a name attribute are skipped rather than
        /// throwing.
        /// </summary>
        private XmlNode FindStyleNode(string styleName)
        {
            // The relative path is resolved from the document node, so it matches only a root
            // element named IMIStyles.
            foreach (XmlNode oNode in RemoteSF.SelectNodes("IMIStyles/IMIStyle"))
            {
                XmlNode oNameXmlNode = oNode.Attributes.GetNamedItem("name");
                // Passing false as the third argument makes the comparison case-sensitive. Callers
                // trim only the search name, so an XML name with surrounding spaces never matches.
                if (oNameXmlNode != null && Operators.CompareString(oNameXmlNode.Value, styleName, false) == 0)
                    return oNode;
            }
            return null;
        }


        /// <summary>
        /// Maps the fixed style names, compared without regard to case through LCase, to negative
        /// codes for StylesInfo column 18. For example "Chapter Title" gives -3, "block text" gives
        /// -85 and any other name gives 0.
        /// </summary>
        private int IsStyleBuiltin(string strStyleName)
        {
            string b = Strings.LCase(strStyleName);
            if (Operators.CompareString(b, "normal", false) == 0)
            {
                return -1;
            }
            else if (Operators.CompareString(b, "part title", false) == 0)
            {
                return -2;
            }
            else if (Operators.CompareString(b, "chapter title", false) == 0)
            {
                return -3;
            }
            else if (Operators.CompareString(b, "section title", false) == 0)
            {
                return -4;
            }
            else if (Operators.CompareString(b, "map title", false) == 0)
            {
                return -5;
            }
            else if (Operators.CompareString(b, "block label", false) == 0)
            {
                return -6;
            }
            else if (Operators.CompareString(b, "sub label", false) == 0)
            {
                return -7;
            }
            else if (Operators.CompareString(b, "block text", false) == 0)
            {
                return -85;
            }
            else
            {
                return 0;
            }

        }

        
        /// <summary>
        /// Converts between "." and "," to match DecSepChar, for example "2.25" becomes "2,25" when
        /// the separator is ",". It is used both when reading indents from XML and when writing
        /// them back.
        /// </summary>
        private string LocalizeDecimal(string num)
        {
            // Any separator other than "," or "." leaves the text unchanged. No other character is
            // touched, so "1,000.5" with DecSepChar "," becomes "1,000,5".
            if (Operators.CompareString(DecSepChar, ",", false) == 0)
                num = num.Replace(".", ",");
            else if (Operators.CompareString(DecSepChar, ".", false) == 0)
                num = num.Replace(",", ".");
            return num;
        }
    }
}
