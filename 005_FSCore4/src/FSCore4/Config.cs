using System;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using System.Reflection;
using System.Diagnostics;

namespace FSCore4
{

    public class Config
    {
        //These will be the new standard for locating the paths
        public const string FSProFolder = "FS Pro 4.2";
        public const string TorlaRioFolder = "TorlaRio";
        public const string CustomWizardDocFolderName = @"Wizard Documents\Custom";
        public const string strFSConfigSettingsFileName = "FSConfigSettings.xml";
        public const string QSFileName = "FSQuickStart.dot";
        public const string QS07FileName = "FSQuickStart.dotm";
        public const string AboutFileName = "licabout.xml";
        public const string LicenseKeyFileName = "License.txt";

        public int main()
        {
            return 1;
        }

        #region StaticTools

        /// <summary>
        /// This function gets the value for the FSPro4.2 Folder
        /// </summary>
        /// <returns></returns>
        public static string getFSProFolderName()
        {
            return FSProFolder;
        }

        /// <summary>
        /// This function gets the value for the TorlaRio Folder
        /// </summary>
        /// <returns></returns>
        public static string getTorlaRioFolderName()
        {
            return TorlaRioFolder;
        }

        /// <summary>
        /// This function determines whether a font set exists
        /// </summary>
        /// <param name="Fontsetsnode"></param>
        /// <param name="FontSetname"></param>
        /// <returns></returns>
        public static bool FontSetExists(XmlNode Fontsetsnode, string FontSetname)
        {
            foreach (XmlNode fs in Fontsetsnode.ChildNodes)
            {
                // The comparison ignores case. Every child node must carry a name attribute, or a
                // NullReferenceException is thrown.
                if (fs.Attributes["name"].Value.ToLower().Equals(FontSetname.ToLower()))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// This function is a stub to accommodate the older method of determining the FSPro folde tree
        /// </summary>
        /// <param name="ProgramFiles"></param>
        /// <param name="relativepath"></param>
        /// <returns></returns>
        public static string FSProFolderTree(bool ProgramFiles, bool relativepath)
        {
            string tmpstr = "";
            tmpstr = Config.FSProFolderTree(ProgramFiles);
            return tmpstr;
        }

        /// <summary>
        /// This function return the full FSPro local Data folder
        /// </summary>
        /// <param name="ProgramFiles"></param>
        /// <returns></returns>
        public static string FSProFolderTree(bool ProgramFiles)
        {
            string retfolder = "";
            if (ProgramFiles)
            {
                try
                {
                    retfolder = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles).ToString();
                    retfolder = Path.Combine(retfolder, TorlaRioFolder);
                    retfolder = Path.Combine(retfolder, FSProFolder);
                    if (Directory.Exists(retfolder)) return retfolder;
                    //Last attempt, single parent back
                    retfolder = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
                    retfolder = Path.Combine(retfolder, TorlaRioFolder);
                    retfolder = Path.Combine(retfolder, FSProFolder);
                    if (Directory.Exists(retfolder))
                    {
                        return retfolder;
                    }
                    // "Error" is the sentinel used when neither Program Files location exists.
                    // Callers compare against it rather than catching exceptions.
                    retfolder = "Error";
                }
                catch
                {
                    retfolder = "Error";
                }
                
            }
            else
            {
                try
                {
                    // The local data branch never checks whether the folder exists. It only fails
                    // when the path cannot be built.
                    retfolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData).ToString();
                    retfolder = Path.Combine(retfolder, TorlaRioFolder);
                    retfolder = Path.Combine(retfolder, FSProFolder);
                }
                catch
                {
                    retfolder = "Error";
                }
                
            }
            return retfolder;

        }

        /// <summary>
        /// This function locates the XML Configfile 
        /// </summary>
        /// <param name="PathOnly"></param>
        /// <returns></returns>
        public static string FindXMLConfigFile(bool PathOnly)
        {
            string tmpf = strFSConfigSettingsFileName;
            // The per-user local data folder is searched first. The folder next to the assembly is
            // searched after it.
            string tmppath = Config.FSProFolderTree(false,false);
            string returnpath = "";
            string findpath = "";
            // If the file is found nowhere, the result is a user-facing message, not "Error". The
            // message is also logged.
            returnpath = "Error";
            findpath = Path.Combine(tmppath, tmpf);
            if (File.Exists(findpath))
            {
                if (PathOnly)
                {
                    returnpath = tmppath;
                }
                else
                {
                    returnpath = findpath;
                }
                  
                return returnpath;
            }
            //Look 1 up (for testing)
            string path1 = "";
            // The out-overload gives the directory that contains the assembly file.
            Config.GetAssemblyStartupPath(out path1);
            string findpath1 = Path.Combine(path1, tmpf);
            if (File.Exists(findpath1))
            {
                if (PathOnly)
                {
                    returnpath = path1;
                }
                else
                {
                    returnpath = findpath1;
                }
                return returnpath;
            }

            string findpath2 = Path.Combine(path1, tmpf);
            if (File.Exists(findpath2))
            {
                if (PathOnly)
                {
                    returnpath = path1;
                }
                else
                {
                    returnpath = findpath2;
                }

                return returnpath;
            }

            //CHeck the parent
            DirectoryInfo di1 = Config.GetAssemblyStartupPath();
            string path2 = "";
            // path2 ends up as the assembly's folder, because the parent name is overwritten on
            // the next line.
            path2 = di1.Parent.Name.ToString();
            path2 = di1.Parent.FullName;
            string findpath3 = Path.Combine(path2, tmpf);
            if (File.Exists(findpath3))
            {
                if (PathOnly)
                {
                    returnpath = path2;
                }
                else
                {
                    returnpath = findpath3;
                }
                return returnpath;
            }
            //Last Chance,
            string tmperr = tmpf + " file not found\n\nThe file "
                   + tmpf + " was expected at the following location '"
                   + path2 + "' and was not found.  FS Pro will not function properly without it."
                   + "\n\nPlease correct this problem before continuing.";
            returnpath = tmperr;
            logConfigitem("ERROR-" + returnpath);
            return returnpath;

        }

        /// <summary>
        /// This function locates the XML Config file
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static string FindXMLConfigFile(string filename)
        {
            string tmpf = filename;
            string tmppath = Config.FSProFolderTree(false,false);
            string returnpath = "";
            string findpath = "";
            // The separator is added by hand because the path here is built by concatenation, not
            // with Path.Combine.
            if (!tmppath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                tmppath = tmppath + Path.DirectorySeparatorChar.ToString();
            }
            findpath = tmppath + tmpf;
            if (File.Exists(findpath))
            {
                returnpath = findpath;
                return returnpath;
            }

            //Look  up (for testing)
            string path1 = GetAssemblyStartupPath().Parent.FullName;
            if (!path1.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                path1 = path1 + Path.DirectorySeparatorChar.ToString();
            }
            string findpath1 = path1 + tmpf;
            if (File.Exists(findpath1))
            {
                returnpath = findpath1;
                return returnpath;
            }

            string findpath2 = path1 + tmpf;
            if (File.Exists(findpath2))
            {
                returnpath = findpath2;
                return returnpath;
            }

            //CHeck the parent
            DirectoryInfo di1 = Config.GetAssemblyStartupPath();
            string path2 = "";
            path2 = di1.Parent.Name.ToString();
            path2 = di1.Parent.FullName;
            if (!path2.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                path2 = path2 + Path.DirectorySeparatorChar.ToString();
            }
            string findpath3 = path2 + tmpf;
            if (File.Exists(findpath3))
            {
                returnpath = findpath3;
                return returnpath;
            }
            //Last Chance,
            string tmperr = tmpf + " file not found\n\nThe file "
                   + tmpf + " was expected at the following location '"
                   + path2 + "' and was not found.  FS Pro will not function properly without it."
                   + "\n\nPlease correct this problem before continuing.";
            // The value logged here is the empty returnpath, because the message is assigned to it
            // only afterwards.
            Logging.LoglineS(returnpath, "FSCore4.Config.FindXMLConfigFile");
            returnpath = tmperr;
            return returnpath;

        }

        /// <summary>
        /// This function gets the filename from a file path
        /// </summary>
        /// <param name="strpath"></param>
        /// <returns></returns>
        public static string GetFileNameFromString(string strpath)
        {
            string fname = "";
            try
            {
                fname = Path.GetFileName(strpath);
                Logging.LoglineS(fname, "FSCore4.Config.GetFileNameFromString");
                return fname;
            }
            catch (Exception ex)
            {
                Logging.LoglineS(ex.ToString(), "FSCore4");
                return "";
            }
        }

        /// <summary>
        /// This function gets the full file path from a string (error checks folders)
        /// </summary>
        /// <param name="strpath"></param>
        /// <returns></returns>
        public static string GetFullPathFromString(string strpath)
        {
            string fname = "";
            try
            {
                fname = Path.GetFullPath(strpath);

                Logging.LoglineS(fname, "FSCore4.Config.GetFullPathFromString");
                return fname;
            }
            catch (Exception ex)
            {
                Logging.LoglineS(ex.ToString(), "FSCore4");
                return "";
            }

        }

        /// <summary>
        /// This function gets the folder name from a string
        /// </summary>
        /// <param name="strpath"></param>
        /// <returns></returns>
        public static string GetFolderNameFromString(string strpath)
        {
            string fName = "";
            try
            {
                fName = Path.GetDirectoryName(strpath);
                Logging.LoglineS(fName, "FSCore4.Config.GetFolderNameFromString");
                return fName;
            }
            catch (Exception ex)
            {
                Logging.LoglineS(ex.ToString(), "FSCore4");
                return "";
            }

        }

        /// <summary>
        /// This function gets the start up path from the assembly
        /// </summary>
        /// <returns></returns>
        static DirectoryInfo GetAssemblyStartupPath()
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            // The DirectoryInfo wraps the assembly file path itself, so FullName includes the file
            // name. Callers take its directory name to get the folder.
            DirectoryInfo di = new DirectoryInfo(asm.Location.ToString());
            try
            {
                return di;
            }
            catch (Exception ex)
            {
                Logging.LoglineS(ex.InnerException.ToString(), "FSCore4.GetAssemblyStartupPath");
                return di;
            }
        }

        /// <summary>
        /// This function gets the startup path from the assembly
        /// </summary>
        /// <returns></returns>
        static void GetAssemblyStartupPath(out string path)
        {
            path = "";
            try
            {
                DirectoryInfo di = Config.GetAssemblyStartupPath();
                // GetFolderNameFromString logs the result. It returns an empty string if the path
                // is invalid.
                path = GetFolderNameFromString(di.FullName.ToString());
            }
            catch (Exception ex)
            {
                Logging.LoglineS(ex.InnerException.ToString(), "FSCore4");
            }
        }

        /// <summary>
        /// This function returns the Core startup folder
        /// </summary>
        /// <returns></returns>
        public static string returmCoreStartupPath()
        {
            string path = "";
            Config.GetAssemblyStartupPath(out path);
            return path;
        }

        #endregion StaticTools

        /// <summary>
        /// This function saves the new revision of the XML file
        /// </summary>
        /// <param name="newXMLContent"></param>
        public static void SaveFSConfigSettings(string newXMLContent)
        {
            string xmlHeader = "FSConfigSettings.xml";
            // The path-only form gives the folder. SaveXMLConfigFile then joins it with the file
            // name.
            var filepath = FindXMLConfigFile(true);
            SaveXMLConfigFile(filepath, xmlHeader, newXMLContent);
        }

        /// <summary>
        /// This function returns the template path for the production app and the debugger
        /// </summary>
        /// <returns></returns>
        public static string GetTemplatePath()
        {
            try
            {
                string callingapp = "";
                GetAssemblyStartupPath(out callingapp);
                Logging.LoglineS("GetTemplatePath=" + callingapp, "FSCore4.Config.GetTemplatePath");
                return callingapp;
            }
            catch (Exception ex)
            {
                Logging.LoglineS(ex.InnerException.ToString(),"FSCore4.Config.GetTemplatePath");
                return "";

            }
        }

        /// <summary>
        /// This function stubs the call for powershell 2.0 -- cannot call static functions from within
        /// </summary>
        /// <returns></returns>
        public string GetTemplatePathA()
        {
            return Config.GetTemplatePath();
        }

        /// <summary>
        /// This function sets the paths 
        /// </summary>
        public static string SetPaths()
        {
            Config tmpstr = new Config();
            string tmpFSConfigfilepath = FindXMLConfigFile(true);
            // FindXMLConfigFile(true) returns a folder with no trailing separator, so one is
            // added before the file name. When that check fails, the result becomes a Program
            // Files folder.
            if (!System.IO.File.Exists(tmpFSConfigfilepath + Path.DirectorySeparatorChar.ToString() + strFSConfigSettingsFileName))
            {
                // PROCESSOR_ARCHITEW6432 is set only for a 32-bit process on 64-bit Windows. There
                // the 32-bit Program Files folder is chosen.
                if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432")))
                {
                    tmpFSConfigfilepath = Environment.GetEnvironmentVariable("ProgramFiles");
                }
                else
                {
                    tmpFSConfigfilepath = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
                }
            }
            return tmpFSConfigfilepath;
        }

        /// <summary>
        /// This function returns the font set path
        /// </summary>
        /// <param name="XDoc"></param>
        /// <returns></returns>
        public static string GetFontSetPath(XmlDocument XDoc)
        {
            string retstr = "";
            try
            {
                retstr = Config.FSProFolderTree(false,false);
                // The settings value replaces the default folder only when the default folder does
                // not exist and the configured folder does.
                if (!Directory.Exists(retstr))
                {
                    XmlNode tmpelement = XDoc.SelectSingleNode("//StyleInfoFilePath");
                    // A missing StyleInfoFilePath node throws here. The empty catch then keeps the
                    // default folder already in retstr.
                    if (Directory.Exists(tmpelement.InnerText.ToString())) retstr = tmpelement.InnerText.ToString();
                }
            }
           catch
            {

            }

            return retstr;
        }

       

        /// <summary>
        /// THis function returns the style sheet path
        /// </summary>
        /// <param name="XDoc"></param>
        /// <returns></returns>
        public static string GetStyleSheetPath(XmlDocument XDoc)
        {
            string retstr = "";
            try
            {
                retstr = Config.FSProFolderTree(false,false);
                if (!Directory.Exists(retstr))
                {
                    XmlNode tmpelement = XDoc.SelectSingleNode("//DefaultXSLPath");
                    if (Directory.Exists(tmpelement.InnerText.ToString())) retstr = tmpelement.InnerText.ToString();
                }
            }
            catch
            {

            }
            return retstr;
        }

       /// <summary>
       /// This function gets the template file path from the settings
       /// </summary>
       /// <param name="XDoc"></param>
       /// <returns></returns>
        public static string GetTemplateFilePath(XmlDocument XDoc)
        {
            XmlNode tmpelement = XDoc.SelectSingleNode("//TemplateFilePath");
            // This method has no try block, so a missing TemplateFilePath node raises a
            // NullReferenceException to the caller.
            return tmpelement.InnerText;
        }

        /// <summary>
        /// This function returns the table file path
        /// </summary>
        /// <param name="XDoc"></param>
        /// <returns></returns>
        public static string GetTableFilePath(XmlDocument XDoc)
        {
            string tmpstr = "";
            try
            {
                tmpstr = Config.FSProFolderTree(false,false);
                if (!Directory.Exists(tmpstr))
                {
                    XmlNode tmpelement = XDoc.SelectSingleNode("//TableLocalInfoFilePath");
                    if (Directory.Exists(tmpelement.InnerText.ToString())) tmpstr = tmpelement.InnerText.ToString();
                }
            }
            catch
            {
            }
            // The chosen folder is always logged, including when the default was kept after a
            // failed lookup.
            Logging.LoglineS("GetTableFilePath=" + tmpstr,"FSCore4.Config.GetTableFilePath");
            return tmpstr;
        }
        
        /// <summary>
        /// This function returns the table file name
        /// </summary>
        /// <param name="XDoc"></param>
        /// <returns></returns>
        public static string GetTableFileName(XmlDocument XDoc)
        {
            string tmpstr = "";
            try
            {
                XmlNode tmpelement = XDoc.SelectSingleNode("//TableLocalInfoFileName");
                // A missing node leaves the result as an empty string.
                tmpstr = tmpelement.InnerText.ToString();
            }
            catch
            {
               
            }
            return tmpstr;
        }

        /// <summary>
        /// This function gets the list of FontSets Sets
        /// </summary>
        /// <param name="XDoc"></param>
        /// <returns></returns>
        public static void GetFontSetsList(XmlDocument XDoc, out string[,] fontsetlist )
        {
            XmlNodeList nodefontsets = XDoc.SelectNodes("//fontset");
           
            int i = 0;
            // The array has one row per fontset node and two columns: column 0 holds the node's
            // XML and column 1 holds its filename attribute. A node without a filename attribute
            // throws a NullReferenceException.
            string[,] arrfs = new string[nodefontsets.Count, 2];
            foreach (XmlNode node in nodefontsets)
            {
                arrfs[i, 0] = node.OuterXml;
                arrfs[i, 1] = node.Attributes["filename"].Value.ToString();
                i++;
            }
            fontsetlist = arrfs;
        }
        
        /// <summary>
        /// This function gets the list of FontSets Sets
        /// </summary>
        /// <param name="XDoc"></param>
        /// <returns></returns>
        public static string[,] GetFontSetsList(XmlDocument XDoc )
        {
            XmlNodeList nodefontsets = XDoc.SelectNodes("//fontset");

            int i = 0;
            // This builds the same two-column layout as the out-parameter overload. With no
            // fontset nodes it returns a 0-by-2 array.
            string[,] arrfs = new string[nodefontsets.Count, 2];
            foreach (XmlNode node in nodefontsets)
            {
                arrfs[i, 0] = node.OuterXml;
                arrfs[i, 1] = node.Attributes["filename"].Value.ToString();
                i++;
            }
            return arrfs;
        }
        
        /// <summary>
        /// This function logs config item
        /// </summary>
        /// <param name="strlogline"></param>
        private static void logConfigitem(string strlogline)
        {
            StackTrace sti = new StackTrace();
            // Frame 1 is the method that called logConfigitem, so its name becomes part of the log
            // component.
            string tmpstr = sti.GetFrame(1).GetMethod().Name;
            Logging.LoglineS("Value=" + strlogline, "FSCore4." + tmpstr);
        }

        
        #region ConvertTo PowerShell 2.0 

        public static string CheckPath(string path)
        {
            string retpath = path;
            // Any path that does not exist is replaced by the Program Files install folder, or by
            // "Error" if that folder is also missing.
            if (!System.IO.Directory.Exists(path))
            {
                string tmpstr2 = FSProFolderTree(true,false);
                if (System.IO.Directory.Exists(tmpstr2))
                {
                    retpath = tmpstr2;
                }
                else
                {
                    retpath = "Error";
                }
            }
            return retpath;
        }

        /// <summary>
        /// This function gets the list of FontSets Sets  (PowerShell 2.0)
        /// </summary>
        /// <param name="XDoc"></param>
        /// <returns></returns>
        public void GetFontSetsListA(XmlDocument XDoc, out string[,] fontsetlist)
        {
            XmlNodeList nodefontsets = XDoc.SelectNodes("//fontset");
            int i = 0;
            string[,] arrfs = new string[nodefontsets.Count, 2];
            foreach (XmlNode node in nodefontsets)
            {
                // This element stores InnerText, while the static GetFontSetsList stores OuterXml.
                // Callers that feed the result to getfontsetnamesfromlist need the OuterXml form.
                arrfs[i, 0] = node.InnerText;
                arrfs[i, 1] = node.Attributes["filename"].Value.ToString();
                i++;
            }
            string[] fontSetNames = new string[arrfs.GetLength(0)];

            // The loop stops before GetUpperBound(0), so the last row's name is not copied into
            // fontSetNames. The sorted fontSetNames is also not returned; fontsetlist keeps the
            // rows in document order.
            for (i = 0; i < arrfs.GetUpperBound(0); i++)
            {
                fontSetNames[i] = arrfs[i, 0];
            }

            System.Array.Sort(fontSetNames);
            fontsetlist = arrfs;
        }

        /// <summary>
        /// This function parse a 2 dimension array into a single array
        /// </summary>
        /// <param name="fontsets"></param>
        /// <returns></returns>
        public static string[] getfontsetnamesfromlist(string[,] fontsets)
        {
            // GetUpperBound(0) + 1 equals the row count, so the result has one name per font set
            // row. For an array with zero rows the result is an empty array.
            string[] tmparr = new string[fontsets.GetUpperBound(0) + 1];
            for (int i = 0; i <= fontsets.GetUpperBound(0); i++)
            {
                string tmpstr = fontsets[i, 0].ToString();
                // The name is taken as the text between the first ">" and the first "<" found from
                // index 2. For "<fontset filename=\"a\">Arial</fontset>" that gives indxfrom 23
                // and indxto 28, so the result is "Arial".
                int indxfrom = tmpstr.IndexOf(">") + 1;
                int indxto = tmpstr.IndexOf("<",2);
                tmpstr = tmpstr.Substring(indxfrom, indxto - indxfrom);
                tmparr[i] = tmpstr;
            }
            return tmparr;
        }
    
        /// <summary>
        /// This function stubs the visible function - powershell does not provide this ability
        /// </summary>
        /// <returns></returns>
        public string GetCustomWizardDocumentFolderExt()
        {
            return Config.CustomWizardDocFolderName;
        }

        /// <summary>
        /// This function stubs the visible function - powershell does not provide this ability
        /// </summary>
        /// <returns></returns>
        public string FSConfigSettingsFileName()
        {
            return Config.strFSConfigSettingsFileName;
        }

        /// <summary>
        /// This function loads the settings file - powershell does not provide this ability
        /// </summary>
        /// <param name="inFilename"></param>
        /// <param name="outfile"></param>
        public void XMLConfigFile_Load(string inFilename, out XmlDocument outfile)
        {
            XmlDocument xmlDoc = new XmlDocument();
            string xmlPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData).ToString();
            string xmlHeader = "";
            string tmperr = "";
            string configfilepathold = Config.FindXMLConfigFile(false);
            if (!File.Exists(configfilepathold))
            {
                configfilepathold = System.IO.Path.Combine(Config.FSProFolderTree(false, false), inFilename);
            }
            // If the requested file is not the main settings file, it is looked for in the same
            // folder as the main settings file.
            if (System.IO.Path.GetFileName(configfilepathold).ToLower() != inFilename.ToLower())
            {
                configfilepathold = System.IO.Path.Combine(FSCore4.Config.FindXMLConfigFile(true), inFilename);
            }
            Logging.LoglineS("ConfigfileName=" + configfilepathold, "FSCore4.Config.XMLConfigFile_Load");
            if (File.Exists(configfilepathold))
            {
                xmlHeader = configfilepathold;
            }
            else
            {
                xmlHeader = Config.FindXMLConfigFile(System.IO.Path.GetFileName(configfilepathold));
            }
            

            //the xmlHeader is returned with a full file path
            if (!File.Exists(xmlHeader))
            {
                Logging.LoglineS("ConfigfileName=" + xmlHeader + " not found", "FSCore4.Config.XMLConfigFile_Load");
                tmperr = configfilepathold + " file not found\n\nThe file "
                       + configfilepathold + " was expected at the following location '"
                       + xmlPath + "' and was not found.  FS Pro will not function properly without it."
                       + "\n\nPlease correct this problem before continuing.";
                // A missing file yields an empty XML root instead of throwing. Later lookups then
                // find nothing, and their own defaults apply.
                xmlDoc.InnerXml = "<XML></XML>";
            }
            else
            {
                xmlDoc.Load(xmlHeader);
            }
            outfile = xmlDoc;
        }

        /// <summary>
        /// This function saves the XML settings file 
        /// </summary>
        /// <param name="XMLFilePath"></param>
        /// <param name="XMLFileName"></param>
        /// <param name="xf"></param>
        public static void SaveXMLConfigFile(string XMLFilePath, string XMLFileName, string xf)
        {
            string tempstr = "";
            tempstr = System.IO.Path.Combine(XMLFilePath, XMLFileName);
            // The false argument overwrites the file. The text is written in the StreamWriter
            // default encoding, UTF-8 without a byte order mark.
            StreamWriter xs = new StreamWriter(tempstr, false);
            xs.Write(xf);
            xs.Close();
        }

        /// <summary>
        /// This function gets the temporay path
        /// </summary>
        /// <returns></returns>
        public string strTempPath()
        {
            return System.IO.Path.GetTempPath();
        }
        
        /// <summary>
        /// This functions gets a config item (if available)
        /// </summary>
        /// <param name="xDoc"></param>
        /// <param name="ItemName"></param>
        /// <returns></returns>
        public string getConfigItem(System.Xml.XmlDocument xDoc, string ItemName)
        {
            string tempstr = "";
            try
            {
                XmlNode retelement = xDoc.SelectSingleNode("//" + ItemName);
                tempstr = retelement.InnerText.ToString();
            } 
            catch (Exception ex)
            {
                Logging.LoglineS(ex.ToString(),"FSCore4.Config.getConfigItem");
                // Callers can detect a missing item by the ";Error" suffix, because an empty
                // string is a valid value.
                return ItemName + ";Error";
            }
            return tempstr;
        }

        /// <summary>
        /// This function sets a config item and saves the settings file
        /// </summary>
        /// <param name="xDoc"></param>
        /// <param name="ItemName"></param>
        /// <param name="newvalue"></param>
        /// <returns></returns>
        public string setConfigItem(System.Xml.XmlDocument xDoc, string ItemName,string newvalue)
        {
            // "0" means success. On failure the result is ItemName followed by ";Error=" and the
            // exception message.
            string retval = "0";
            try
            {
                // ItemName is placed directly into an XPath query, so it must be a valid element
                // name. If nothing matches, the assignment throws and the error string is
                // returned.
                XmlNode retelement = xDoc.SelectSingleNode("//" + ItemName);
                retelement.InnerText = newvalue;

                XmlNode tempel1 = xDoc.DocumentElement;
                // AppendChild moves the found node to the end of the root element. The settings
                // file is then rewritten from the root's OuterXml, so any XML declaration before
                // the root is not written back.
                tempel1.AppendChild(retelement);
                SaveFSConfigSettings(tempel1.OuterXml);
            }
            catch (Exception ex)
            {
                retval = ItemName + ";Error=" + ex.Message.ToString();
            }
            return retval;
        }

        /// <summary>
        /// This function returns the template language code to use for template language. 
        /// </summary>
        /// <returns></returns>

        public string TemplateLanguage()
        {
            XmlNode tmpel;
            // 1033 is the fallback used when the settings file or the TemplateLanguage node cannot
            // be read.
            string tmpstr = "1033";

            XmlDocument tmpdoc = new XmlDocument();

            try
            {
                XMLConfigFile_Load(strFSConfigSettingsFileName, out tmpdoc);
                // This path is relative to the document node, so it matches only when the root
                // element is FSOPTIONS.
                tmpel = tmpdoc.SelectSingleNode("FSOPTIONS/TemplateLanguage");
                tmpstr = tmpel.InnerText;
            }
            catch (Exception ex)
            {
                Logging.LoglineS(ex.Message, "FSCore4.Config.TemplateLanguage");
                tmpstr = "1033"; //give them a default
            }
            return tmpstr;
        }

        /// <summary>
        /// This function returns the shortname of the language based on the code submitted
        /// set to US if no match is returned
        /// </summary>
        /// <param name="LangCode"></param>
        /// <returns></returns>
        public string TemplateLanguageShortName(string LangCode)
        {
            XmlDocument xmlDoc = new XmlDocument();
            XmlNode tmpel;
            string tmpstr = "US"; //set the default if fail to something
            try
            {
                XMLConfigFile_Load("Languages.xml", out xmlDoc);
                // LangCode is inserted into the XPath query as a quoted literal. A code with no
                // matching LANGUAGE node makes the next line throw, which leads to the "US"
                // default.
                tmpel = xmlDoc.SelectSingleNode("//LANGUAGE[Code[@value = '"+ LangCode + "']]");
                tmpel = tmpel.SelectSingleNode("ShortName");
                tmpstr = tmpel.Attributes["value"].Value;
            }
            catch (Exception ex)
            {
                Logging.LoglineS(ex.Message, "TemplateLanguageShortName");
                tmpstr = "US"; //give them a default
            }
            return tmpstr;
        }

        /// <summary>
        /// This function returns the custom wizard document folder
        /// </summary>
        /// <param name="xDoc"></param>
        /// <returns></returns>
        public string GetWizardDocumentPath(XmlDocument xDoc)
        {
            string retstr = "";
            //see if I can open the file from AppData first
            try
            {
                // The custom wizard folder sits under the folder that holds the settings file. It
                // is created when missing.
                retstr = FindXMLConfigFile(true);
                retstr = System.IO.Path.Combine(retstr,CustomWizardDocFolderName);
                if (!System.IO.Directory.Exists(retstr))
                {
                    //Can't Create the folder in program files
                    try
                    {
                        System.IO.Directory.CreateDirectory(retstr);
                    }
                    catch
                    {
                        // The settings value is used only when the folder cannot be created. If
                        // that lookup also fails, the exception message is returned in place of a
                        // path.
                        try
                        {
                            XmlNode tmpelement = xDoc.SelectSingleNode("//WizardDocumnetFilePath");
                            retstr = tmpelement.InnerText.ToString();
                        }
                        catch (Exception ex)
                        {
                            retstr = ex.Message;
                        }
                    }
                    
                }
            }
            catch (Exception ex)
            {
                // A failure here returns the message text as the result, so callers cannot tell an
                // error from a path by its type.
                retstr = ex.Message;
            }
            logConfigitem(retstr);
            return retstr;
        }

        #endregion ConvertTo PowerShell 2.0 


    }
}
