/*
 * Reads a wizard document list XML file and turns each LANGUAGE element whose lang attribute
 * matches a language code into one row of a fixed 100-by-10 string table. SetPaths picks the
 * folder that holds the list and stores it in the shared FSFileLocation field. It uses the local
 * application data folder when FSConfigSettings.xml exists there, and otherwise a Program Files
 * folder. The static constructor runs SetPaths once, and every call to LoadWizardItemList runs it
 * again, so any value assigned to FSFileLocation from outside is replaced before each load.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.IO;

namespace FSWizard
{
    public static class FSWizard41
    {
        public static string FSFileLocation;
        public static string LocalAppDataPath = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        public static string FSFileLocationEXT = @"\TorlaRio\FS Pro 4.2\";
        public static string WizdocFoldername = @"Wizard Documents\";
        public static string WizdocFoldernameCUSTOM = @"custom\";
        public static string wlFileName = "WizardDocumentList.xml";
        public static string LangCode = "US";

        static FSWizard41()
        {
            SetPaths();
        }

        /// <summary>
        /// Returns the table and puts the number of filled rows in ubound, and rows past ubound
        /// stay null. Columns 0 to 9 hold value, description, template name, custom, fontset,
        /// orientation, header, display order, the parent's name and Builtin.
        /// </summary>
        public static string[,] LoadWizardItemList(string LangCode, out int ubound, string filePath = null)
        {
            // Capacity is fixed at 100 rows, so a 101st matching node would index outside the
            // array.
            string[,] FS_WIZARD4X = new string[100, 10];
            ubound = 0;
            SetPaths();

            string Filepath = filePath ?? (FSFileLocation + wlFileName);

            XmlDocument xmlDoc = new XmlDocument();
            XmlTextReader xmlReader;
            XmlNodeList nodeList;
            int i;

            if (System.IO.File.Exists(Filepath))
            {
                xmlReader = new XmlTextReader(Filepath);
                // With no resolver, the reader does not fetch external DTDs or entities that the
                // file refers to.
                xmlReader.XmlResolver = null;
                xmlReader.Read();
                xmlDoc.Load(xmlReader);

                // With LangCode "US", this selects //WIZARDDOCUMENT/LANGUAGE[@lang='US'].
                nodeList = xmlDoc.SelectNodes("//WIZARDDOCUMENT/LANGUAGE[@lang='" + LangCode + "']");
                i = 0;
                foreach (XmlNode node in nodeList)
                {
                    // Name and Builtin come from the enclosing WIZARDDOCUMENT, and a missing
                    // Builtin becomes "False" with a capital F.
                    FS_WIZARD4X[i, 8] = node.ParentNode.Attributes["name"].Value;
                    FS_WIZARD4X[i, 9] = node.ParentNode.Attributes["Builtin"] != null ?
                                    node.ParentNode.Attributes["Builtin"].Value : "False";

                    if (node.NodeType == XmlNodeType.Element)
                    {
                        // Defaults are set first so that attributes missing from the file still
                        // leave usable values.
                        FS_WIZARD4X[i, 3] = "false"; //custom
                        FS_WIZARD4X[i, 4] = "";
                        FS_WIZARD4X[i, 5] = "0"; //'Used to store pg1Orientation
                        FS_WIZARD4X[i, 6] = "0"; //'Used to store pg1Header
                        FS_WIZARD4X[i, 7] = "0"; //'Used to store DisplayOrder
                        // Attributes are read only from the first child of LANGUAGE. They are
                        // matched without regard to case, and a later match overwrites an earlier
                        // one.
                        foreach (XmlAttribute xAttribute in node.ChildNodes.Item(0).Attributes)
                        {
                            if (xAttribute.LocalName.ToLower() == "value")
                            {
                                FS_WIZARD4X[i, 0] = xAttribute.Value;
                            }
                            if (xAttribute.LocalName.ToLower() == "custom")
                            {
                                FS_WIZARD4X[i, 3] = xAttribute.Value.ToLower();
                            }
                            if (xAttribute.LocalName.ToLower() == "fontset")
                            {
                                FS_WIZARD4X[i, 4] = xAttribute.Value;
                            }
                            if (xAttribute.LocalName.ToLower() == "pg1orentation")
                            {
                                FS_WIZARD4X[i, 5] = xAttribute.Value.ToLower();
                            }
                            if (xAttribute.LocalName.ToLower() == "pg1header")
                            {
                                FS_WIZARD4X[i, 6] = xAttribute.Value.ToLower();
                            }
                            if (xAttribute.LocalName.ToLower() == "displayorder")
                            {
                                FS_WIZARD4X[i, 7] = xAttribute.Value.ToLower();
                            }
                        }

                        foreach (XmlNode xNode in node.ChildNodes)
                        {
                            // DESCRIPTION and TEMPLATENAME each supply the value of their first
                            // attribute.
                            if (xNode.LocalName.ToUpper() == "DESCRIPTION")
                            {
                                FS_WIZARD4X[i, 1] = xNode.Attributes.Item(0).Value;
                            }
                            if (xNode.LocalName.ToUpper() == "TEMPLATENAME")
                            {
                                FS_WIZARD4X[i, 2] = xNode.Attributes.Item(0).Value;
                            }
                        }

                        i += 1;
                    }
                    // ubound is updated after each node, so it ends equal to the number of rows
                    // filled, or 0 when nothing matched.
                    ubound = i;
                }
                xmlReader.Close();
            }
            else
            {
                // A missing file leaves the table empty and ubound at 0.
                MessageBox.Show("File Not Found");
            }

            return FS_WIZARD4X;
        }

        private static void SetPaths()
        {
            FSFileLocation = LocalAppDataPath + FSFileLocationEXT;

            if (!System.IO.File.Exists(FSFileLocation + "FSConfigSettings.xml"))
            {
                // PROCESSOR_ARCHITEW6432 is defined only for a 32-bit process running on 64-bit
                // Windows, and in that case the ProgramFiles(x86) folder is used.
                if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432")))
                {
                    FSFileLocation = System.Environment.GetEnvironmentVariable("ProgramFiles");
                }
                else
                {
                    FSFileLocation = System.Environment.GetEnvironmentVariable("ProgramFiles(x86)");
                }
                // Both branches end with the same subfolder and a trailing backslash, so file
                // names can be appended directly.
                FSFileLocation = FSFileLocation + FSFileLocationEXT;
            }   
        }
    }
}
