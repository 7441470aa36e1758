/*
 * Reads and edits the program's XML settings document, which either constructor loads once into
 * Xf, and turns its entries into folder paths, file names and language codes. Most path getters
 * pass the configured folder through CheckPath, which falls back to DefaultPath or the literal
 * "Error", and then add a trailing separator. Font sets are fontset elements under
 * FSOPTIONS/fontsets, and their default, doccurrent and fmcurrent attributes decide which style
 * file name is returned. The methods that add, delete or switch font sets change Xf in memory and
 * then write the whole document through SaveXMLConfigFile to FSConfigSettings.xml, in the folder
 * that FindXMLConfigFile(true) returns.
 */
using System;
using System.Linq;
using System.IO;
using System.Xml;
using System.Windows.Forms;

using Microsoft.VisualBasic;

namespace TorlaRio.FSPro.Legacy {
    public partial class FSConfig {
        /// <summary>
        /// Set only by the constructor that takes a styles reference; the parameterless constructor
        /// leaves it null.
        /// </summary>
        private FSIMIStyles ELLERIXStyles;
        /// <summary>
        /// In-memory settings document shared by every getter and by the font set editors; edits
        /// here reach disk only when SaveXMLConfigFile writes it.
        /// </summary>
        private XmlDocument Xf;
        private string FSProFolder;
        public string TorlaRioFolder;
        /// <summary>
        /// Fallback folder for CheckPath, taken from FSCore4.Config.FSProFolderTree(true, false)
        /// when the object is built.
        /// </summary>
        private string DefaultPath;
        public static bool ELLERIXStyleDebugMode = false;

        /// <summary>
        /// The folder names are read before any getter runs, because FSProFolderTree and
        /// TableLocalInfoFilePath build paths from them.
        /// </summary>
        public FSConfig() {
            FSProFolder = FSCore4.Config.getFSProFolderName();
            TorlaRioFolder = FSCore4.Config.getTorlaRioFolderName();
            DefaultPath = FSCore4.Config.FSProFolderTree(true, false);
            FSCore4.Config tmpC = new FSCore4.Config();
            tmpC.XMLConfigFile_Load(tmpC.FSConfigSettingsFileName(), out Xf);
        }
        /// <summary>
        /// Configured folder for the table info file after CheckPath. If neither that folder nor
        /// DefaultPath exists, the result is "Error" followed by the separator.
        /// </summary>
        public string TableInfoFilePath {
            get {
                string functionReturnValue = null;
                XmlElement tmpEl = (XmlElement)Xf.SelectSingleNode("FSOPTIONS/TableInfoFilePath");

                functionReturnValue = CheckPath(tmpEl.InnerText);
                // The separator comes from the application's PathSeparator, not from
                // DirectorySeparatorChar, and is added only when the path does not already end
                // with it.
                if (Strings.Right(functionReturnValue, 1) != AllTables_41.ThisApplication.PathSeparator){
                    functionReturnValue = functionReturnValue + AllTables_41.ThisApplication.PathSeparator;
                }
                return functionReturnValue;
            }
        }

        public string TableInfoFileName {
            get{
                XmlElement tmpEl = (XmlElement)Xf.SelectSingleNode("FSOPTIONS/TableInfoFileName");
                return tmpEl.InnerText;
            }
        }


        /// <summary>
        /// Exposed to other .NET languages under the name TableLocalInfoFileSavePath; it always
        /// builds under LocalApplicationData and does not consult the settings document for the
        /// folder.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("TableLocalInfoFileSavePath")]
        public string this[bool Pathonly = true] {
            get
            {
                // FSProFolderTree(false) gives LocalApplicationData plus the TorlaRio and FSPro
                // folder names, with no trailing separator.
                string TmpPath = FSProFolderTree(false);
                string tmpXMLFileName = TableLocalInfoFileName;

                if (Strings.Right(TmpPath, 1) != System.IO.Path.DirectorySeparatorChar.ToString()) TmpPath += System.IO.Path.DirectorySeparatorChar.ToString();

                // With the default true the caller gets the folder ending in a separator. With
                // false the configured local file name is appended, giving the full file path.
                if (Pathonly)
                    return TmpPath;

                TmpPath += tmpXMLFileName;
                return TmpPath;
            }
        
        }
        /// <summary>
        /// The per-user folder LocalApplicationData\TorlaRio folder\FSPro folder wins whenever the
        /// local table file already exists there. Otherwise the configured path, checked by
        /// CheckPath, is used.
        /// </summary>
        public string TableLocalInfoFilePath {
            get {
                string functionReturnValue = null;
                string TmpPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                string tmpXMLFileName = TableLocalInfoFileName;

                if (Strings.Right(TmpPath, 1) != System.IO.Path.DirectorySeparatorChar.ToString()) TmpPath += System.IO.Path.DirectorySeparatorChar.ToString();
                // Builds the same per-user folder as FSProFolderTree(false) but ends it with a
                // separator, so the file name can be appended directly in the existence check.
                TmpPath += this.TorlaRioFolder + System.IO.Path.DirectorySeparatorChar.ToString() + this.FSProFolder + System.IO.Path.DirectorySeparatorChar.ToString();


                //check to see if that tableinfo file exists there
                if (System.IO.File.Exists(TmpPath + tmpXMLFileName))
                    functionReturnValue = TmpPath;
                else
                {
                    XmlElement tmpEl = (XmlElement)Xf.SelectSingleNode("FSOPTIONS/TableLocalInfoFilePath");
                    // The fallback branch checks only the configured folder, not whether the file
                    // is there, and it ends the path with the application's PathSeparator.
                    functionReturnValue = CheckPath(tmpEl.InnerText);
                    if (Strings.Right(functionReturnValue, 1) != AllTables_41.ThisApplication.PathSeparator)
                    {
                        functionReturnValue = functionReturnValue + AllTables_41.ThisApplication.PathSeparator;
                    }
                    //as always it's ok to return the app folder if we fail.
                }

                return functionReturnValue;
            }
        }

        public string TableRemoteInfoFileName {
            get {
                XmlElement tmpEl = (XmlElement)Xf.SelectSingleNode("FSOPTIONS/TableRemoteInfoFileName");
                return tmpEl.InnerText;
            }
        }

        public string TableLocalInfoFileName {
            get {
                XmlElement tmpEl = (XmlElement)Xf.SelectSingleNode("FSOPTIONS/TableLocalInfoFileName");
                return tmpEl.InnerText;
            }
        }
        /// <summary>
        /// Joins a root special folder, TorlaRioFolder and FSProFolder, adding a directory
        /// separator between them only where one is missing. The result has no trailing separator,
        /// so callers add one before appending a file name.
        /// </summary>
        private string FSProFolderTree(bool ProgramFiles = false) {
            string tmpRootPath = null;
            if (ProgramFiles)
                tmpRootPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            else
                tmpRootPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            if (Strings.Right(tmpRootPath, 1) != System.IO.Path.DirectorySeparatorChar.ToString()) tmpRootPath += System.IO.Path.DirectorySeparatorChar.ToString();
            tmpRootPath += this.TorlaRioFolder;

            if (Strings.Right(tmpRootPath, 1) != System.IO.Path.DirectorySeparatorChar.ToString()) tmpRootPath += System.IO.Path.DirectorySeparatorChar.ToString();
            tmpRootPath += this.FSProFolder;

            return tmpRootPath;

        }

        /// <summary>
        /// Same steps as TableInfoFilePath, but reading the TableRemoteInfoFilePath entry.
        /// </summary>
        public string TableRemoteInfoFilePath {
            get {
                string functionReturnValue = null;
                XmlElement tmpEl = (XmlElement)Xf.SelectSingleNode("FSOPTIONS/TableRemoteInfoFilePath");

                functionReturnValue = CheckPath(tmpEl.InnerText);
                if (Strings.Right(functionReturnValue, 1) != AllTables_41.ThisApplication.PathSeparator)
                {
                    functionReturnValue = functionReturnValue + AllTables_41.ThisApplication.PathSeparator;
                }
                return functionReturnValue;
            }
        }

        /// <summary>
        /// Returns path unchanged when that directory exists. Otherwise it returns DefaultPath if
        /// that directory exists, and otherwise the string "Error". A null or empty path fails
        /// Directory.Exists and so takes the fallback.
        /// </summary>
        public string CheckPath(string path) {
            string functionReturnValue = path;

            if (!Directory.Exists(path))
            {
                if (!Directory.Exists(DefaultPath))
                {
                    functionReturnValue = "Error";
                }
                else
                {
                    functionReturnValue = DefaultPath;
                }
            }
            return functionReturnValue;

        }

        public string LanguageFilePath {
            // Language list location: the folder from FindXMLConfigFile(true) joined with
            // Languages.xml; no existence check is made here.
            get { return Path.Combine(FSCore4.Config.FindXMLConfigFile(true), "Languages.xml"); }
        }

        /// <summary>
        /// Unlike the table paths, the trailing separator here is DirectorySeparatorChar.
        /// </summary>
        public string TranslationFilePath {
            get {
                string functionReturnValue = null;
                XmlNode tmpEl = Xf.SelectSingleNode("FSOPTIONS/TranslationFilePath");
                functionReturnValue = CheckPath(tmpEl.InnerText);
                if (Strings.Right(functionReturnValue, 1) != System.IO.Path.DirectorySeparatorChar.ToString()) functionReturnValue += System.IO.Path.DirectorySeparatorChar;
                return functionReturnValue;
            }
        }


        /// <summary>
        /// Same set-up as the parameterless constructor, and it also keeps the passed styles object
        /// in ELLERIXStyles.
        /// </summary>
        public FSConfig(ref FSIMIStyles paramimistyles) {
            FSProFolder = FSCore4.Config.getFSProFolderName();
            TorlaRioFolder = FSCore4.Config.getTorlaRioFolderName();
            DefaultPath = FSCore4.Config.FSProFolderTree(true, false);
            ELLERIXStyles = paramimistyles;
            FSCore4.Config tmpC = new FSCore4.Config();
            tmpC.XMLConfigFile_Load(tmpC.FSConfigSettingsFileName(), out Xf);
        }

        /// <summary>
        /// Creates the target folder if needed and writes the whole of Xf to the file, replacing
        /// any file already there.
        /// </summary>
        private void SaveXMLConfigFile(string XMLFilePath, string XMLFileName) {
            if (!Directory.Exists(XMLFilePath))
                Directory.CreateDirectory(XMLFilePath);
            string strSaveFile = Path.Combine(XMLFilePath, XMLFileName);
            Xf.Save(strSaveFile);
        }

        /// <summary>
        /// The "//" query matches the first StyleLocalInfoFilePath element anywhere in the
        /// document, and the value is not passed through CheckPath.
        /// </summary>
        public string StyleLocalInfoFilePath {
            get {
                string functionReturnValue = null;
                XmlElement tmpEl = (XmlElement)Xf.SelectSingleNode("//StyleLocalInfoFilePath");
                functionReturnValue = tmpEl.InnerText;
                if (Strings.Right(functionReturnValue, 1) != System.IO.Path.DirectorySeparatorChar.ToString()) functionReturnValue += System.IO.Path.DirectorySeparatorChar;
                return functionReturnValue;
            }
        }

        /// <summary>
        /// Returns the inner text of every child of FSOPTIONS/fontsets, sorted with the default
        /// string comparer. For fontset elements that text is the set's name, because
        /// UpdateFontSetListinConfig writes the name as inner text.
        /// </summary>
        public string[] FontSetList {
            get {
                string[] NodeList, ReturnList;
                XmlElement tmpEl = (XmlElement)Xf.SelectSingleNode("FSOPTIONS/fontsets");
                NodeList = new string[(tmpEl.ChildNodes.Count - 1) + 1];
                ReturnList = new string[(tmpEl.ChildNodes.Count - 1) + 1];
                for (int i = 0; i <= (tmpEl.ChildNodes.Count - 1); i++)
                    ReturnList[i] = tmpEl.ChildNodes[i].InnerText;

                Array.Sort(ReturnList);
                NodeList = ReturnList;

                return NodeList;

            }
            set {
            }

        }

        /// <summary>
        /// Chooses a fontset element and returns its filename attribute. "(default)" or "default"
        /// selects default='true'. A null or empty name selects fmcurrent='true' when fmopen is set
        /// and doccurrent='true' otherwise. Any other name needs an exact, case-sensitive match on
        /// the name attribute.
        /// </summary>
        public string get_StyleLocalInfoFileName(bool fmopen, string fontsetname="") {
            XmlElement tmpEl;

            if ((fontsetname == "(default)") | (fontsetname == "default"))
                tmpEl = (XmlElement)Xf.SelectSingleNode("FSOPTIONS/fontsets/fontset[@default='true']");
            else if (string.IsNullOrEmpty(fontsetname)) {
                if (fmopen) {
                    // Reading InnerText throws when no fmcurrent node exists, which sends control
                    // to the catch and its fallback to the default set.
                    try {
                        XmlElement tmpEl2 = (XmlElement)Xf.SelectSingleNode("FSOPTIONS/fontsets/fontset[@fmcurrent='true']");
                        string tmpStr = tmpEl2.InnerText;
                        tmpEl = tmpEl2;
                    } catch (Exception) {
                        XmlElement tmpEl2 = (XmlElement)Xf.SelectSingleNode("FSOPTIONS/fontsets/fontset[@default='true']");
                        string tmpStr = tmpEl2.InnerText;
                        tmpEl = tmpEl2;
                    }
                } else {
                    // The doccurrent branch has no fallback, so a missing doccurrent node raises
                    // an exception when its text is read.
                    XmlElement tmpEl2 = (XmlElement)Xf.SelectSingleNode("FSOPTIONS/fontsets/fontset[@doccurrent='true']");
                    string tmpStr = tmpEl2.InnerText;
                    tmpEl = tmpEl2;
                }
            } else
                tmpEl = Xf.SelectNodes("FSOPTIONS/fontsets/fontset").Cast<XmlElement>().FirstOrDefault(e => e.GetAttribute("name") == fontsetname);
            // When no element was found, tmpEl is null here and the attribute read throws.
            return tmpEl.Attributes["filename"].InnerText;
        }

        /// <summary>
        /// The fallbacks run only when the query itself throws, for example when the name holds an
        /// apostrophe that breaks the quoted XPath literal. A well-formed query that matches
        /// nothing returns null, and the filename read below then throws.
        /// </summary>
        public string get_StyleLocalInfoFileName_byName(string fontsetname) {

            XmlElement tmpEl;
            try {
                tmpEl = (XmlElement)Xf.SelectSingleNode("FSOPTIONS/fontsets/fontset[@name='" + fontsetname + "']");
            } catch (Exception) {
                try {
                    tmpEl = (XmlElement)Xf.SelectSingleNode("FSOPTIONS/fontsets/fontset[@doccurrent='true']");
                } catch (Exception) {
                    tmpEl = (XmlElement)Xf.SelectSingleNode("FSOPTIONS/fontsets/fontset[@default='true']");
                }
            }
            return tmpEl.Attributes["filename"].InnerText;
        }

        public string StyleLocalInfoFileName_FMCurrent {
            get {
                // Unlike the DocCurrent and default getters, this one uses the full
                // FSOPTIONS/fontsets path. All three throw when no element has the attribute set
                // to true.
                XmlElement tmpEl = (XmlElement)Xf.SelectSingleNode("FSOPTIONS/fontsets/fontset[@fmcurrent='true']");
                return tmpEl.Attributes["filename"].InnerText;
            }

        }

        public string StyleLocalInfoFileName_DocCurrent {
            get {
                XmlElement tmpEl = (XmlElement)Xf.SelectSingleNode("//fontset[@doccurrent='true']");
                return tmpEl.Attributes["filename"].InnerText;
            }
        }

        public string StyleInfoFileName_default {
            get {
                XmlElement tmpEl = (XmlElement)Xf.SelectSingleNode("//fontset[@default='true']");
                return tmpEl.Attributes["filename"].InnerText;
            }
        }

        /// <summary>
        /// Loads Languages.xml on each call; a load failure is outside the try and reaches the
        /// caller. It looks for a LANGUAGE element whose Code child has value LangCode, then one
        /// matching TemplateLanguage, and returns the value attribute of its ShortName child. For
        /// example, an unknown LangCode with no TemplateLanguage entry gives "1033", and if that is
        /// also absent the result is "US".
        /// </summary>
        public string get_TemplateLanguageShortName(string LangCode) {
            string temp;
            XmlDocument xDoc = new XmlDocument();
            string languageFilePath = LanguageFilePath;
            xDoc.Load(languageFilePath);
            // Resets the Visual Basic Err state before the lookup; the catch resets it again, so a
            // failed lookup leaves no error behind.
            Microsoft.VisualBasic.CompilerServices.ProjectData.ClearProjectError();
            try {
                if (!(xDoc.SelectSingleNode("//LANGUAGE[Code[@value = '" + LangCode + "']]") == null)) {
                    XmlNode tmpNode = xDoc.SelectSingleNode("//LANGUAGE[Code[@value = '" + LangCode + "']]");
                    tmpNode = tmpNode.SelectSingleNode("ShortName");
                    temp = tmpNode.Attributes.GetNamedItem("value").Value;
                } else if (!(xDoc.SelectSingleNode("//LANGUAGE[Code[@value = '" + TemplateLanguage + "']]") == null)) {
                    XmlNode tmpNode = xDoc.SelectSingleNode("//LANGUAGE[Code[@value = '" + TemplateLanguage + "']]");
                    tmpNode = tmpNode.SelectSingleNode("ShortName");
                    temp = tmpNode.Attributes.GetNamedItem("value").Value;
                } else {
                    temp = "US";
                }
            } catch (Exception) {
                temp = "US";
                Microsoft.VisualBasic.CompilerServices.ProjectData.ClearProjectError();
            }
            return temp;
        }

        /// <summary>
        /// Returns the first TemplateLanguage element anywhere in the document, or "1033" when the
        /// element is missing or empty.
        /// </summary>
        public string TemplateLanguage {
            get {
                XmlElement tmpEl = (XmlElement)Xf.SelectSingleNode("//TemplateLanguage");

                if (tmpEl == null)
                    return "1033";

                if (tmpEl.InnerText == "")
                    return "1033";
                else
                    return tmpEl.InnerText;
            }
        }


        /// <summary>
        /// Removes the first child of fontsets whose name attribute matches FSetname regardless of
        /// case, then saves the document even if nothing was removed.
        /// </summary>
        public void FontSentDelete(string FSetname) {
            XmlNode FsetNode = Xf.SelectSingleNode("//fontsets");
            foreach (XmlNode currentNi in FsetNode.ChildNodes) {
                // Each child must have a name attribute; one without it throws here.
                if (currentNi.Attributes["name"].Value.ToLower().Equals(FSetname.ToLower())) {
                    try {
                        FsetNode.RemoveChild(currentNi);
                        // Stops the loop right after removal, because the ChildNodes list being
                        // enumerated has just changed.
                        break;
                    } catch (Exception localException) {
                        MessageBox.Show(localException.Message);
                    }
                }
            }

            string FSettingsPath = FSCore4.Config.FindXMLConfigFile(true);
            string FileName = "FSConfigSettings.xml";

            SaveXMLConfigFile(FSettingsPath, FileName);

        }

        /// <summary>
        /// Adds a font set: it copies the default set's style file to NewFileName beside the config
        /// file and appends a fontset entry marked fmcurrent. Success becomes false on a duplicate
        /// name or a failed copy. An exception caught by the outer handler is shown and logged, and
        /// Success keeps its value.
        /// </summary>
        public void FontSetSaveNew(string FontSetname, string NewFileName, ref bool Success) {
            try {

                XmlDocument xDoc = new XmlDocument();
                Success = true;

                string cfgFile = FSCore4.Config.FindXMLConfigFile(false);

                // xDoc is used only in the FileNotFoundException fallback, where GetFontSetPath
                // gives a second source folder.
                xDoc.Load(cfgFile);

                XmlNode fontsets = Xf.SelectSingleNode("//fontsets");

                if (FSCore4.Config.FontSetExists(fontsets, FontSetname)) {
                    MessageBox.Show("Font Set Name already in use\r\n\r\nPlease choose a new name and try again.", "Font Set Name Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    Success = false;
                    return;
                }

                string folder, filePath;

                folder = Path.GetDirectoryName(cfgFile);
                filePath = Path.Combine(folder, NewFileName);

                string sourceStyleInfoFileName = StyleInfoFileName_default;

                bool overWrite = false;

                try {
                    bool copyFile = true;
                    if (File.Exists(filePath)) {
                        if (DialogResult.Yes == MessageBox.Show("A Font set file with that name already exists, would you like to overwrite that file now?", "Overwrite Font Set?", MessageBoxButtons.YesNo, MessageBoxIcon.Question)) {
                            overWrite = true;
                        } else {
                            // Choosing No keeps the existing file and skips the copy, but the new
                            // entry is still registered below.
                            copyFile = false;
                        }
                    }
                    if (copyFile)
                        File.Copy(Path.Combine(folder, sourceStyleInfoFileName), filePath, overWrite);
                } catch (System.IO.FileNotFoundException exIO) {
                    string tmpStr = exIO.Message;
                    try {
                        string tmpPath = FSCore4.Config.GetFontSetPath(xDoc);
                        File.Copy(Path.Combine(tmpPath, sourceStyleInfoFileName), filePath, overWrite);
                    } catch (Exception ex) {
                        MessageBox.Show(ex.Message);
                        Success = false;
                        return;
                    }
                } catch (System.IO.IOException ex) {
                    //file already exists 
                    string tmpStr = ex.Message;
                } catch (Exception ex) {
                    Success = false;
                    MessageBox.Show(ex.Message);
                    return;
                }

                //_ setting update current 
                foreach (XmlNode currentNi in fontsets.ChildNodes) {

                    if (currentNi.Attributes["fmcurrent"].Value == "true")
                        currentNi.Attributes["fmcurrent"].Value = "false";

                }

                UpdateFontSetListinConfig(FontSetname, NewFileName, fontsets);



            } catch (Exception ex) {
                MessageBox.Show(ex.Message.ToString());
                FSCore4.Logging.LoglineS(ex.Message.ToString(), "EllerixStyles.FSConfig.FontSetSaveNew", false);
            }
        }

        /// <summary>
        /// The new element has default and doccurrent set to false and fmcurrent set to true, and
        /// its inner text is the set name, which FontSetList reads. After appending it, the whole
        /// document is saved.
        /// </summary>
        private void UpdateFontSetListinConfig(string FontSetname, string NewFileName, XmlNode Fontsetsnode) {
            //create a new fontset node

            XmlElement newel = Xf.CreateElement("fontset");
            XmlAttribute newatt = Xf.CreateAttribute("name");
            newatt.Value = FontSetname;
            newel.Attributes.Append(newatt);
            XmlAttribute newdefau = Xf.CreateAttribute("default");
            newdefau.Value = "false";
            newel.Attributes.Append(newdefau);
            XmlAttribute newCurrDoc = Xf.CreateAttribute("doccurrent");
            newCurrDoc.Value = "false";
            newel.Attributes.Append(newCurrDoc);
            XmlAttribute newCurrFOC = Xf.CreateAttribute("fmcurrent");
            newCurrFOC.Value = "true";
            newel.Attributes.Append(newCurrFOC);
            XmlAttribute newfilename = Xf.CreateAttribute("filename");
            newfilename.Value = NewFileName;
            newel.Attributes.Append(newfilename);
            newel.InnerText = FontSetname;

            //save this at the end
            Fontsetsnode.AppendChild(newel);

            string FSettingsPath = FSCore4.Config.FindXMLConfigFile(true);
            string FileName = "FSConfigSettings.xml";
            SaveXMLConfigFile(FSettingsPath, FileName);

        }


        /// <summary>
        /// Makes the fontset named FontSetname (exact match, anywhere in the document) the
        /// fmcurrent set, and does nothing if no such set exists.
        /// </summary>
        public void FontSetUpdateFMCurr(string FontSetname) {
            //find the old fmcurrent node and remove it..
            XmlNode Fontsetsnode = Xf.SelectSingleNode("FSOPTIONS/fontsets");

            XmlDocument xDoc = new XmlDocument();
            string filePath = FSCore4.Config.FindXMLConfigFile(false);

            xDoc.Load(filePath);


            XmlElement newfmcurrent = Xf.SelectNodes("//fontset").Cast<XmlElement>().FirstOrDefault(e => e.GetAttribute("name") == FontSetname);
            if (newfmcurrent == null)
                return;

            XmlElement oldfmcurrent = (XmlElement)Xf.SelectSingleNode("FSOPTIONS/fontsets/fontset[@fmcurrent='true']");
            if (oldfmcurrent == null) {

            } else {
                // Appending an attribute whose name already exists replaces the old one, so this
                // sets fmcurrent to false. AppendChild then moves the existing node to the end of
                // fontsets instead of copying it.
                XmlAttribute att0 = Xf.CreateAttribute("fmcurrent");
                att0.Value = "false";
                oldfmcurrent.Attributes.Append(att0);
                Fontsetsnode.AppendChild(oldfmcurrent);
            }

            //find the new one node and update it... 
            XmlAttribute att1 = Xf.CreateAttribute("fmcurrent");
            att1.Value = "true";
            newfmcurrent.Attributes.Append(att1);
            Fontsetsnode.AppendChild(newfmcurrent);

            string FSettingsPath = FSCore4.Config.FindXMLConfigFile(true);
            string FileName = "FSConfigSettings.xml";

            // The save happens only when a matching set was found, because the early return above
            // skips it.
            SaveXMLConfigFile(FSettingsPath, FileName);

        }







    }
}
