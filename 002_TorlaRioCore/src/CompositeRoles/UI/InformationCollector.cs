using System;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace TorlaRio.Core.CompositeRoles.UI
{
	/// <summary>
	/// Collects what identifies this system to the licence server.
	/// </summary>
	public class InformationCollector
	{
		/// <summary>
		/// The same key on every call on one system: a SHA-256 in hex of the machine name and
		/// Windows' machine GUID (left out where the registry holds none).
		/// </summary>
		public string GetSystemKey()
		{
			var guid = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Cryptography", "MachineGuid", null) as string;
			using (var sha = SHA256.Create())
				return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "|" + guid))).Replace("-", "");
		}
	}
}
