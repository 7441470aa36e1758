/*
 * Groups static holders shaped like Word's application and document objects with one settings
 * object and one language object per instance. Nothing here reads files or keeps state between
 * instances except the shared static fields.
 */
using System.Collections.Generic;

namespace TorlaRio.FSPro.Legacy
{
    public class AllTables_41
    {
        #region "----------USED TO SIMULATE THE APPLICATION OBJECT IN WORD (ie, Application.Width/Height)"

        public class ThisApplication
        {
            public static string PathSeparator = "";

            /// <summary>
            /// Both conversions hand back their argument unchanged, so "2" stays "2" and no unit
            /// math happens.
            /// </summary>
            public static string InchesToPoints(string s)
            {
                return s;
            }
            public static string CentimetersToPoints(string s)
            {
                return s;
            }
        }

        #endregion

        //--------FSLibrary Variables--------
        internal FSConfig FSCO = new FSConfig();
        /// <summary>
        /// FSLanguage_41 builds its own FSConfig in its constructor, so each instance of this class
        /// ends up with two separate settings objects.
        /// </summary>
        internal FSLanguage_41 FSLO = new FSLanguage_41();

        #region "----------USED TO SIMULATE THE DOCUMENT OBJECT IN WORD (ie, Document.Attributes)"
        public class ThisDocument
        {
            public static string LanguageID;
            public static string AttachedTemplatePath;
            /// <summary>
            /// Stays null until some caller assigns a list.
            /// </summary>
            public static List<Variable> Variables;
        }
        #endregion
    }

    public class Variable
    {
        public string Name;
        public int Index;
        public object Value;
    }
}
