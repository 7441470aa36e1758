using Microsoft.Win32;

namespace TorlaRio.Core.Helpers
{
	public static class WinHelper
	{
		/// <summary>
		/// True on Windows Server editions, read from the installation type in the registry.
		/// </summary>
		public static bool IsServerVersion()
		{
			var type = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "InstallationType", null) as string;
			return type != null && type.StartsWith("Server");
		}
	}
}
