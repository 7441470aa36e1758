using System;
using System.IO;

namespace TorlaRio.Core.Helpers
{
	/// <summary>
	/// Copies a folder tree. A null filter lets everything through; the folder filter is asked
	/// about every subfolder, and a refused folder is skipped with all it holds.
	/// </summary>
	public static class CopyDirHelper
	{
		public static void Copy(string source, string target, Func<FileInfo, bool> fileFilter, Func<DirectoryInfo, bool> dirFilter)
		{
			var dir = new DirectoryInfo(source);
			Directory.CreateDirectory(target);
			foreach (var file in dir.GetFiles())
			{
				if (fileFilter == null || fileFilter(file))
					file.CopyTo(Path.Combine(target, file.Name), true);
			}
			foreach (var sub in dir.GetDirectories())
			{
				if (dirFilter == null || dirFilter(sub))
					Copy(sub.FullName, Path.Combine(target, sub.Name), fileFilter, dirFilter);
			}
		}
	}
}
