/*
 * Builds a file dialog filter string: a combined all-zips entry first, then one entry per zip
 * extension, then an all-files entry, each as "label (pattern)|pattern" and all joined by '|'.
 */
using System.Collections.Generic;
using System.Linq;
using Ionic.Zip;
using Ionic.Zlib;
using TorlaRio.Core.I18n;

namespace TorlaRio.Core.Helpers
{
	public class ZipHelper
	{
		public static string GetFilters()
		{
			var res = new List<string>();
			var files = new List<string>();
			var tmp = "{0} ({1})|{1}";
			foreach (var ext in new[] { "*.zip" })
			{
				var name = "Zip Files";
				var xlist = ext;
				res.Add(string.Format(tmp, name, xlist));
				files.Add(xlist);
			}
			res.Insert(0, string.Format(tmp, CoreTranslations.AllZips.Text, string.Join(";", files)));
			res.Add(string.Format(tmp, CoreTranslations.AllFiles.Text, "*.*"));
			return string.Join("|", res.ToArray());
		}
	}



}
