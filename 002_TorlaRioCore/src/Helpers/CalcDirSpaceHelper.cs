using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace TorlaRio.Core.Helpers
{
	/// <summary>
	/// Measures a folder tree: each folder's total holds its own files and all its subfolders.
	/// </summary>
	public class CalcDirSpaceHelper
	{
		public DirInfo CalcSize(string folder)
		{
			return Calc(new DirectoryInfo(folder));
		}

		DirInfo Calc(DirectoryInfo dir)
		{
			var children = dir.GetDirectories().Select(Calc).ToList();
			return new DirInfo
			{
				DirectoryInfo = dir,
				Children = children,
				TotalBytes = dir.GetFiles().Sum(f => f.Length) + children.Sum(c => c.TotalBytes)
			};
		}
	}

	public class DirInfo
	{
		public DirectoryInfo DirectoryInfo { get; set; }
		public IEnumerable<DirInfo> Children { get; set; }
		public long TotalBytes { get; set; }
	}
}
