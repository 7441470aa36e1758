/*
 * Loads stylesheet entries through SettingsManager, remembers the built-in ones, builds an
 * open-file filter string, imports a stylesheet file into its category folder and resolves that
 * folder's path. GetList fills the static Defaults cache that DefaultOf reads, so GetList must run
 * before DefaultOf. Create uses GetPath to decide where the copied file goes.
 */
using TorlaRio.FSPro.Enums;
using TorlaRio.FSPro.Store;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorlaRio.FSPro.Domain
{
    public class StylesheetManager
    {
        public const string FolderName = "Stylesheets";
        public const string CssFolderName = "Css";

        private static List<Stylesheet> Defaults;

        public static List<Stylesheet> GetList()
        {
            var result = SettingsManager.GetStylesheets();
            // The cache is replaced on every call, so DefaultOf reflects the most recent GetList
            // result.
            Defaults = result.FindAll(x => x.IsBuiltin);
            return result;
        }

        public static void Save(List<Stylesheet> list)
        {
            SettingsManager.SaveStylesheets(list);
        }

        public static Stylesheet DefaultOf(Stylesheet.CategoryType type)
        {
            // Returns null when no built-in stylesheet of that category was loaded.
            return Defaults.FirstOrDefault(x => x.Category == type);
        }

        public static string GetFilters()
        {
            var itemTemplate = "{0} ({1})|{1}";
            // The "all stylesheets" entry is inserted at index 0 after the others, so it comes
            // first in the joined string.
            var filterList = new List<string>();

            //add all individual filters first (to get order)
            filterList.Add(string.Format(itemTemplate, "Xsl Files (*.xsl;*.xslt)", "*.xsl;*.xslt"));
            filterList.Add(string.Format(itemTemplate, "Css Files (*.css)", "*.css"));
            //add the "all stylesheets" filter
            filterList.Insert(0, string.Format(itemTemplate, Translations.AllStylesheets.Text, "*.css;*.xsl;*.xslt"));
            //concatenate the different filter options and return

            return string.Join("|", filterList.ToArray());
        }

        /// <summary>
        /// Creates a stylesheet from the specified file.
        /// Note that this does not save it in the repository.
        /// </summary>
        /// <param name="source">The source file.</param>
        /// <returns>A <see cref="Stylesheet">Stylesheet</see></returns>
        public static Stylesheet Create(string source)
        {
            // The extension check ignores case, and any file not ending in ".css" becomes an XSL
            // stylesheet.
            var css = source.EndsWith(".css", StringComparison.InvariantCultureIgnoreCase);
            var s = new Stylesheet
            {
                Category = css ? Stylesheet.CategoryType.CSS : Stylesheet.CategoryType.XSL,
                FileName = System.IO.Path.GetFileName(source)
            };
            s.Name = System.IO.Path.GetFileNameWithoutExtension(s.FileName);
            // Passing false yields only the folder, which is created before the file is copied
            // into it.
            var targetPath = GetPath(s, false);
            Core.Helpers.IOHelper.EnsureDirectoryExists(targetPath, string.Empty);
            Core.Helpers.IOHelper.CopyTo(source, targetPath, true);
            return s;
        }

        public static string GetPath(Stylesheet s, bool includeFileName = true)
        {
            var folder = s.Category == Stylesheet.CategoryType.XSL ? FolderName : CssFolderName;
            var parent = System.IO.Path.GetDirectoryName(SettingsManager.LocationOf(s));
            string path = System.IO.Path.Combine(parent, folder);
            var installRoot = Core.Store.StoreRegistry.LocationOf(Core.Store.StoreLocation.ProgFiles);
            // The part of the path after the install root, minus one separator, is passed on.
            // Example: root "C:\Prog" (length 7) gives i = 8, so "C:\Prog\Css" becomes "Css".
            if (path.StartsWith(installRoot))
            {
                int i = installRoot.Length;
                if (!installRoot.EndsWith("\\")) i++;
                var s1 = path.Substring(i);
                path = Core.Store.StoreRegistry.ProgFilesFol(s1, "Css or XSL file");
            }

            return includeFileName
                ? System.IO.Path.Combine(path, s.FileName)
                : path;
        }
    }
}
