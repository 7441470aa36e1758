using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using TorlaRio.Core.I18n;

namespace TorlaRio.Core.Helpers
{
	/// <summary>
	/// File and folder helpers, and deep copy and compare of [Serializable] objects.
	/// </summary>
	public static class IOHelper
	{
		/// <summary>
		/// Characters that Windows does not allow in file names, each with the character that
		/// replaces it.
		/// </summary>
		public static readonly Dictionary<char, char> SpecialChars = "<>:\"/\\|?*".ToDictionary(c => c, c => '_');

		/// <summary>
		/// Deep copy through binary serialization, so every type in the graph must be
		/// [Serializable]; a null gives null.
		/// </summary>
		public static T Clone<T>(this T obj)
		{
			if (obj == null)
				return default(T);
			using (var ms = new MemoryStream())
			{
				var formatter = new BinaryFormatter();
				formatter.Serialize(ms, obj);
				ms.Position = 0;
				return (T)formatter.Deserialize(ms);
			}
		}

		/// <summary>
		/// True when both are null, or both serialize to the same bytes.
		/// </summary>
		public static bool Equals<T>(T one, T other)
		{
			if (one == null || other == null)
				return one == null && other == null;
			return Serialize(one).SequenceEqual(Serialize(other));
		}

		static byte[] Serialize(object obj)
		{
			using (var ms = new MemoryStream())
			{
				new BinaryFormatter().Serialize(ms, obj);
				return ms.ToArray();
			}
		}

		/// <summary>
		/// Throws FileNotFoundException, naming what the file is for, when the file is missing.
		/// </summary>
		public static void CheckFileExists(this string fileName, string fileFor)
		{
			if (!File.Exists(fileName))
				throw new FileNotFoundException(Messages.FileMissing.Format(Translation.Literal(fileFor)), fileName);
		}

		public static bool IsFileExists(string fileName)
		{
			return File.Exists(fileName);
		}

		public static bool DirectoryExists(string folder)
		{
			return Directory.Exists(folder);
		}

		/// <summary>
		/// True when the file cannot be opened for reading, e.g. while another process writes it.
		/// </summary>
		public static bool IsLocked(FileInfo file)
		{
			try
			{
				using (file.Open(FileMode.Open, FileAccess.Read, FileShare.Read)) { }
				return false;
			}
			catch (IOException)
			{
				return true;
			}
		}

		public static void EnsureDirectoryExists(string root, string subFolder)
		{
			Directory.CreateDirectory(Path.Combine(root, subFolder));
		}

		public static void EnsureEmptyFileExists(string fileName)
		{
			if (!File.Exists(fileName))
				File.WriteAllText(fileName, string.Empty);
		}

		public static void Write(string fileName, string text)
		{
			File.WriteAllText(fileName, text);
		}

		/// <summary>
		/// Copies into the target folder under the source's name, or to the target file path when
		/// no such folder exists.
		/// </summary>
		public static void CopyTo(string source, string target, bool overwrite)
		{
			if (Directory.Exists(target))
				target = Path.Combine(target, Path.GetFileName(source));
			File.Copy(source, target, overwrite);
		}

		public static void CopyTo(Stream source, string fileName, FileMode mode)
		{
			using (var fs = new FileStream(fileName, mode))
			{
				source.CopyTo(fs);
			}
		}

		/// <summary>
		/// Deletes the files directly in the folder; subfolders stay.
		/// </summary>
		public static void EmptyDirectory(string folder)
		{
			if (!Directory.Exists(folder))
				return;
			foreach (var file in Directory.GetFiles(folder))
				File.Delete(file);
		}

		/// <summary>
		/// Deletes every file and subfolder in the folder; the folder itself stays.
		/// </summary>
		public static void EmptyRecursiveDirectory(string folder)
		{
			EmptyDirectory(folder);
			if (!Directory.Exists(folder))
				return;
			foreach (var dir in Directory.GetDirectories(folder))
				Directory.Delete(dir, true);
		}

		public static string SanitizeFileName(string name)
		{
			return new string(name.Select(c => SpecialChars.ContainsKey(c) ? SpecialChars[c] : c).ToArray());
		}

		public static string RestrictFileNameLength(string name, int maxLength)
		{
			return name.Length > maxLength ? name.Substring(0, maxLength) : name;
		}

		/// <summary>
		/// "C:\Docs\a.docx" with "Converted - " gives "C:\Docs\Converted - a.docx".
		/// </summary>
		public static string PrependFileName(string fileName, string prefix)
		{
			return Path.Combine(Path.GetDirectoryName(fileName), prefix + Path.GetFileName(fileName));
		}

		/// <summary>
		/// Opens the file with the program the shell associates with it.
		/// </summary>
		public static void LaunchFile(string fileName)
		{
			Process.Start(fileName);
		}
	}
}
