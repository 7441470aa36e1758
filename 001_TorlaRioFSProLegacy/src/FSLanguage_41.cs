/*
 * Translates interface text by looking up phrases in per-language XML files. A short language name
 * is matched in the language list file to a translation file name, which is appended to the
 * translation folder path. That file is loaded into the shared xTransFile and searched for a
 * PHRASE whose Value is the lowercased item name. Every lookup reloads both XML files, and a
 * missing language entry or phrase yields an empty string. InsertLanguageInForm applies this to a
 * form's controls, using the template language.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Xml;
using Microsoft.VisualBasic;

namespace TorlaRio.FSPro.Legacy
{
    public partial class FSLanguage_41
    {
        // Language Function vars
        private string LangRegPath;
        private XmlDocument xTransFile = new XmlDocument { XmlResolver = null };
        public FSConfig FSCO;
        internal string FSConfigPathName;

        public FSLanguage_41()
        {
            // A failed settings load only shows a message; FSCO then stays null, as no settings
            // instance could be made.
            try
            {
                FSCO = new FSConfig();
            }
            catch (Exception ex)
            {
                Interaction.MsgBox("Error loading application settings from FSConfigSettings.xml." + "\r\n" + "\r\n" + ex.Message, MsgBoxStyle.OkOnly);
            }
        }

        public string LanguageCode()
        {
            string r;

            // A null or empty short name falls back to "US".
            r = FSCO.get_TemplateLanguageShortName(FSCO.TemplateLanguage);
            if (string.IsNullOrEmpty(r)) r = "US";
            return r;
        }

        public string GetTemplateLanguage()
        {
            return FSCO.TemplateLanguage;
        }

        public void InsertLanguageInForm(object Form)
        {
            // Only the form's direct controls are visited; controls nested inside panels or group
            // boxes are not reached.
            foreach (object item in (IEnumerable)((dynamic)Form).Controls)
            {
                Control i = (Control)item;
                TranslateFormControl(ref i);
            }
        }

        private void TranslateFormControl(ref Control ctrl)
        {
            // A control whose name has no phrase keeps its text.
            string r = this[ctrl.Name, LanguageCode()];
            if (!string.IsNullOrEmpty(r)) ctrl.Text = r;
        }

        public string Languagetext(string ItemName, string LangShortName = "US")
        {
            return this[ItemName, LangShortName];
        }

        /// <summary>
        /// The attribute names the indexer TranslateText for other .NET languages; from C# it is
        /// still written this[name, lang].
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("TranslateText")]
        public string this[string iname, string sname = "US"]
        {
            get
            {
                string r;
                XmlNode xNode;
                string langFileName = GetLangTransFilePath(sname);
                if (langFileName == "Error") return "";

                // Reloads on every call, replacing whatever xTransFile held; a missing or
                // malformed file throws out of the indexer.
                LoadXMLTranslationFile(langFileName);

                // The item name is lowercased but the language is not, so "btnOK" with "US"
                // searches //LANGUAGE[@Lang = 'US']/PHRASE[@Value= 'btnok'].
                xNode = xTransFile.SelectSingleNode("//LANGUAGE[@Lang = " + XPathLiteral(sname) + "]/PHRASE[@Value= " + XPathLiteral(Strings.LCase(iname)) + "]");
                try
                {
                    // No matching phrase leaves xNode null, and the resulting exception is caught
                    // to return "".
                    r = xNode.InnerText;
                }
                catch (Exception)
                {
                    r = "";
                }

                return r;
            }
        }

        public void LoadXMLTranslationFile(string FilePath)
        {
            xTransFile.Load(FilePath);
        }

        public string GetLangTransFilePath(string ShortName)
        {
            string TransFile;
            string xTranslationFilePath;
            XmlDocument xDoc = new XmlDocument { XmlResolver = null };
            XmlNode xNode;

            string xFilePathURI = FSCO.LanguageFilePath;
            xDoc.Load(xFilePathURI);

            // Picks the TranslationFileName whose sibling ShortName has a value attribute equal to
            // ShortName.
            xNode = xDoc.SelectSingleNode("//TranslationFileName[../ShortName[@value = " + XPathLiteral(ShortName) + "]]");
            if (xNode != null)
            {
                TransFile = xNode.Attributes.GetNamedItem("value").Value;
                xTranslationFilePath = FSCO.TranslationFilePath;
                // Plain concatenation, so TranslationFilePath must already end with a path
                // separator.
                return xTranslationFilePath + TransFile;
            }
            else
            {
                // When no entry matches, "Error" is returned as the path; the indexer then gives
                // an empty string.
                return "Error";
            }
        }

        /// <summary>
        /// XPath 1.0 has no escape for quotes: O'Neil becomes "O'Neil", and a'b"c becomes
        /// concat('a',"'",'b"c').
        /// </summary>
        private static string XPathLiteral(string value)
        {
            if (value == null) return "''";
            if (!value.Contains("'")) return "'" + value + "'";
            if (!value.Contains("\"")) return "\"" + value + "\"";
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }
    }
}
