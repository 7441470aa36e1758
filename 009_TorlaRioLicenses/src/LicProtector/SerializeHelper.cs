/*
 * Converts objects to and from DataContractSerializer XML, either through a string or on a
 * caller's stream. Each serializer is built for T, not for the object's runtime type.
 */
using System.IO;
using System.Runtime.Serialization;

namespace TorlaRio.Licenses.LicProtector
{
	internal static class SerializeHelper
	{
		public static string GetStringFromObject<T>(object obj)
		{
			var ser = new DataContractSerializer(typeof(T));

			var res = string.Empty;

			using (var mem = new MemoryStream())
			{
				ser.WriteObject(mem, obj);

				mem.Flush();
				// Without rewinding, ReadToEnd would start at the end of the stream and return an
				// empty string.
				mem.Position = 0;

				using (var reader = new StreamReader(mem))
				{
					res = reader.ReadToEnd();
				}
			}

			return res;
		}

		public static T GetObjectFromString<T>(string str)
			where T : class
		{
			using (var mem = new MemoryStream())
			using (var writer = new StreamWriter(mem))
			{
				writer.Write(str);
				// Flush moves the buffered text into the stream before the rewind, so the
				// serializer sees the whole XML.
				writer.Flush();

				mem.Position = 0;

				var ser = new DataContractSerializer(typeof(T));
				return ser.ReadObject(mem) as T;
			}
		}

		public static T GetObjectFromStream<T>(Stream stream)
		{
			var ser = new DataContractSerializer(typeof(T));
			return (T)ser.ReadObject(stream);
		}

		public static void StreamObject<T>(Stream stream, T obj)
		{
			var ser = new DataContractSerializer(typeof(T));
			ser.WriteObject(stream, obj);
		}

		public static void StreamObjectAndClose<T>(Stream stream, T obj)
		{
			StreamObject(stream, obj);

			stream.Flush();
			stream.Close();
		}
	}
}
