using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using TorlaRio.Core.Helpers;

namespace TorlaRio.Core.Store
{
	public static class StoreHelper
	{
		#region Properties

		/// <summary>
		/// A null special name selects the base file, with no ".name" part in the file name.
		/// </summary>
		const string DefaultSplName = null;

		/// <summary>
		/// Extra serializer types per container type. This is a plain static dictionary with no
		/// locking, so registration should be finished before concurrent use.
		/// </summary>
		private static Dictionary<Type, Type[]> ExtraTypes = new Dictionary<Type, Type[]>();

		#endregion

		#region Public Methods

		/// <summary>
		/// Registers extra types that allow a container to contain multiple types derived from TItem. 
		/// This use of TItem is the equivalent to adding XmlIncludes on DocControl
		/// </summary>
		/// <typeparam name="TCont"></typeparam>
		/// <typeparam name="TItem"></typeparam>
		public static void RegisterExtraTypes<TCont, TItem>()
		{
			var itmType = typeof(TItem);

			//load all extra types based on sub-types
			var conType = typeof(TCont);
			// Only public nested types of TCont that derive from TItem are registered, and any
			// earlier entry is overwritten.
			var extraTypes = conType.GetNestedTypes().Where(x => x.IsSubclassOf(itmType)).ToArray();
			ExtraTypes[conType] = extraTypes;
		}

		/// <summary>
		/// Define extratypes that may be deserialized. These may not all be sub-types of Tkey
		/// </summary>
		/// <typeparam name="Tkey"></typeparam>
		/// <param name="value"></param>
		public static void RegisterExtraTypes<Tkey>(params Type[] value)
		{
			var conType = typeof(Tkey);

			//Register the container type if not already registered
			if (!ExtraTypes.Keys.Contains(conType))
			{
				ExtraTypes.Add(conType, value);
			}
		}

		/// <summary>
		/// Reads and deserialized an object from disk
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <returns></returns>
		public static T Read<T>()
		{
			return Read<T>(DefaultSplName);
		}

		public static T Read<T>(string splName)
		{
			return ReadFrom<T>(GetPath<T>(splName), splName);
		}

		public static T ReadFrom<T>(StoreLocation locn, string splName)
		{
			return ReadFrom<T>(StoreRegistry.GetPath<T>(splName, locn), splName);
		}

		/// <summary>
		/// Reads and deserialized an object from a specific file location
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="fileName"></param>
		/// <returns></returns>
		public static T ReadFrom<T>(string fileName,string splName)
		{
			// A missing or locked file gives default(T) instead of an exception, so callers must
			// handle null.
			var fileInfo = new FileInfo(fileName);
			if (!fileInfo.Exists)
				return default(T);

			//Preventcall when file locked
			if (Helpers.IOHelper.IsLocked(fileInfo))
				return default(T);

			var serializer = GetSerializer<T>();
			using (var fs = fileInfo.OpenRead())
			{
				using (var reader = new System.Xml.XmlTextReader(fs))
				{
					var obj = serializer.Deserialize(reader);
					var me = obj as ILoadedFile;
					if (me != null)
					{
						// FileName receives the special name, not the disk name, so Delete can
						// rebuild the path from it.
						me.FileName = splName;
						me.FilePath = fileName;
					}
					return (T)obj;
				}
			}
		}

		/// <summary>
		/// Returns the file described ONLY by the base name
		/// if it does not exist the default is returned
		/// </summary>
		public static T ReadOrDefault<T>()
		{
			CopyDefaultIfMissing<T>();
			return StoreHelper.Read<T>(null);
		}

		/// <summary>
		/// On first use the shipped default from ProgFilesData is copied into the type's own
		/// location; returns that location.
		/// </summary>
		public static string CopyDefaultIfMissing<T>()
		{
			var fileName = StoreRegistry.GetPath<T>(null);
			//if file doesn't exist, copy default
			if (!File.Exists(fileName))
			{
				//copy from DataRoot and return
				var defaultPath = StoreRegistry.GetPath<T>(null, StoreLocation.ProgFilesData);
				// The program-files default must exist; the check runs before the copy so the
				// failure gets a clear message.
				Helpers.IOHelper.CheckFileExists(defaultPath, string.Format("Default for {0}", Path.GetFileNameWithoutExtension(fileName)));
				File.Copy(defaultPath, fileName);
			}
			return fileName;
		}

		public static void Save<T>(T obj)
		{
			Save(obj, DefaultSplName);
		}

		public static void Save<T>(T obj, string splName)
		{
			SaveTo(obj, GetPath<T>(splName));
		}

		/// <summary>
		/// Saves the given object to a particular location. Not very useful for normal storage elements
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="obj"></param>
		/// <param name="locn"></param>
		/// <param name="splName"></param>
		public static void SaveTo<T>(T obj, StoreLocation locn, string splName)
		{
			SaveTo(obj, StoreRegistry.GetPath<T>(splName, locn));
		}

		/// <summary>
		/// Saves the given object to a specific file. Not very useful for normal storage elements
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="obj"></param>
		/// <param name="fileName"></param>
		public static void SaveTo<T>(T obj, string fileName)
		{
			var serializer = GetSerializer<T>();
			var fileInfo = new FileInfo(fileName);
			// The old file is deleted first, so if serialization fails the previous data is lost
			// and a partial file may be left behind.
			if (fileInfo.Exists)
			{
				fileInfo.Delete();
			}

			using (var fs = fileInfo.OpenWrite())
			{
				// The empty prefix mapping drops the default xmlns attributes; see GetNamespace.
				serializer.Serialize(fs, obj, GetNamespace<T>());
			}
		}

		/// <summary>
		/// Serializes an object to a stream
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="obj"></param>
		public static Stream SaveToStream<T>(T obj)
		{
			var serializer = GetSerializer<T>();
			var ms = new MemoryStream();
			serializer.Serialize(ms, obj, GetNamespace<T>());
			// Rewound so callers can read from the start; the caller owns and disposes the stream.
			ms.Position = 0;
			return ms;
		}

		/// <summary>
		/// Saves the given object into the location defined by the registry for the object type
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="obj"></param>
		public static void SaveToDefault<T>(T obj)
		{
			SaveToDefault(obj, null);
		}

		/// <summary>
		/// Saves the given object into the location defined by the registry for the object type, using for the file name
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="obj"></param>
		/// <param name="splName"></param>
		public static void SaveToDefault<T>(T obj, string splName)
		{
			// Writes the shipped default under program files, which may need write rights to that
			// folder.
			SaveTo(obj, StoreRegistry.GetPath<T>(splName, StoreLocation.ProgFilesData));
		}

		/// <summary>
		/// Deserializes an object from a string
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="xmlContent"></param>
		/// <returns></returns>
		public static T FromXml<T>(string xmlContent)
		{
			using (var sw = new StringReader(xmlContent))
			{
				var serializer = GetSerializer<T>();
				return (T)serializer.Deserialize(sw);
			}
		}

		/// <summary>
		/// Returns the serialized object as an xml string
		/// </summary>
		public static string ToXml<T>(T obj)
		{
			using (var sw = new StringWriter())
			{
				var serializer = GetSerializer<T>();
				// The namespace handling in GetNamespace is not used here, so the output may
				// include default xmlns attributes.
				serializer.Serialize(sw, obj);
				return sw.ToString();
			}
		}

		/// <summary>
		/// Deletes the disc resource that backs the given object
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="obj"></param>
		public static void Delete<T>(T obj) where T : ILoadedFile
		{
			// The path is rebuilt from the loaded special name and the type's registered location,
			// not from FilePath.
			var fileInfo = new FileInfo(StoreRegistry.GetPath<T>(obj.FileName));
			if (fileInfo.Exists)
			{
				fileInfo.Delete();
			}
		}

		/// <summary>
		/// Deletes the named instance of the dataset passed
		/// </summary>
		public static void Delete<T>(string splName)
		{
			var path = GetPath<T>(splName);
			if (File.Exists(path)) File.Delete(path);
		}

		/// <summary>
		/// Deletes the default instance of the dataset passed
		/// </summary>
		public static void Delete<T>()
		{
			var fileInfo = new FileInfo(StoreRegistry.GetPath<T>(null));
			if (fileInfo.Exists)
			{
				fileInfo.Delete();
			}
		}

		public static void DeleteFrom<T>(T obj, string path) where T : IItemBase
		{
			var fileInfo = new FileInfo(path);
			if (fileInfo.Exists)
			{
				fileInfo.Delete();
			}
			// For imported items the containing folder is removed too; Directory.Delete without
			// recursion throws if the folder still holds other files.
			if (obj.IsImported)
			{
				var folder = Path.GetDirectoryName(path);
				if (Directory.Exists(folder))
				{
					Directory.Delete(folder);
				}
			}
		}

		/// <summary>
		/// True if a default instance of the specified dataset is known
		/// </summary>
		public static bool DefaultExists<T>()
		{
			var fileName = StoreRegistry.GetPath<T>(null, StoreLocation.ProgFilesData);
			return File.Exists(fileName);
		}

		#endregion



		/// <summary>
		/// Lists all special names available in default location, including null for a default version of the file if it exists
		/// </summary>
		public static List<string> SpecialNames<T>()
		{
			return SpecialNames<T>(StoreRegistry.LocationOf<T>(), true);
		}
		public static List<string> SpecialNames<T>(string location)
		{
			return SpecialNames<T>(location, true);
		}


		/// <summary>
		/// Lists the special names by matching "Name.*.dat" in locn and taking the text after the
		/// base name. A null entry goes first when the base file also exists.
		/// </summary>
		private static List<string> SpecialNames<T>(string locn, bool includeSplNull)
		{
			var name = StoreRegistry.GetName<T>("*");
			// The wildcard position is where the special name starts in each file name, so
			// Substring(index) keeps only that name.
			var index = name.IndexOf("*");
			LogHelper.Info(string.Format("Getting files with location {0} and name {1}", locn, name));
			var files = new DirectoryInfo(locn)
				.GetFiles(name, SearchOption.TopDirectoryOnly);
			foreach (var file in files)
			{
				LogHelper.Info(string.Format("File found {0}", file.Name));
			}
			var result2 = files
				.Select(x => Path.GetFileNameWithoutExtension(x.Name)
					.Substring(index))
				.ToList();

			foreach(var item in result2)
			{
				LogHelper.Info(string.Format("Name in list before null insert: {0}", item));
			}

			if (includeSplNull)
			{
				// "Name.*.dat" becomes "Name.dat", the base file for a null special name.
				name = name.Replace(".*", string.Empty);
				var fileName = Path.Combine(locn, name);
				if (File.Exists(fileName))
				{
					result2.Insert(0, null);
				}
			}
			foreach (var item in result2)
			{
				LogHelper.Info(string.Format("Name in list before null insert: {0}", item));
			}
			return result2;
		}

		#region Private Methods

		/// <summary>
		/// The default file location is from the registry, then by name
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="splName"></param>
		/// <returns></returns>
		static string GetPath<T>(string splName)
		{
			return StoreRegistry.GetPath<T>(splName);
			
		}

		static XmlSerializerNamespaces GetNamespace<T>()
		{
			var ns = new XmlSerializerNamespaces();
			// An empty prefix mapping suppresses the default xsd and xsi declarations on the root
			// element.
			ns.Add(string.Empty, string.Empty);
			if (ExtraTypes.ContainsKey(typeof(T)))
			{
				// Types with extra types need xsi:type attributes for derived items, so the
				// instance namespace is kept under a fixed prefix.
				ns.Add("d5p1", "http://www.w3.org/2001/XMLSchema-instance");
			}
			return ns;
		}

		/// <summary>
		/// Builds a serializer based on any specified extra types linked to the main type
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <returns></returns>
		static XmlSerializer GetSerializer<T>()
		{
			Type[] extraTypes = null;
			ExtraTypes.TryGetValue(typeof(T), out extraTypes);
			// A new serializer is built on every call; a null extraTypes means no extra types.
			return new XmlSerializer(typeof(T), extraTypes);
		}

		#endregion

	}
}
