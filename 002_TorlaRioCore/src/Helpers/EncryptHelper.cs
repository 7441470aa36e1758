using System;
using System.Security.Cryptography;
using System.Text;

namespace TorlaRio.Core.Helpers
{
	/// <summary>
	/// Protects text with DPAPI; the protected form is Base64 so it can be stored in settings
	/// files. A null entropy means none.
	/// </summary>
	public static class EncryptHelper
	{
		public static string Protect(string text, string entropy, DataProtectionScope scope)
		{
			var data = ProtectedData.Protect(Encoding.UTF8.GetBytes(text), Bytes(entropy), scope);
			return Convert.ToBase64String(data);
		}

		public static string Unprotect(string text, string entropy, DataProtectionScope scope)
		{
			var data = ProtectedData.Unprotect(Convert.FromBase64String(text), Bytes(entropy), scope);
			return Encoding.UTF8.GetString(data);
		}

		static byte[] Bytes(string entropy)
		{
			return entropy == null ? null : Encoding.UTF8.GetBytes(entropy);
		}
	}
}
