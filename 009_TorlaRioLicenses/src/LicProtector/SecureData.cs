/*
 * Holds a constant key, exposed read-only through ReadKey once the type initialises.
 */
using System.Security;

namespace TorlaRio.Licenses.LicProtector
{
	[SecurityCritical]
	public class SecureData
	{
		private const string READ_KEY = "<READ_KEY>";

		public static string ReadKey { get; private set; }

		static SecureData()
		{
			ReadKey = READ_KEY;
		}
	}
}
