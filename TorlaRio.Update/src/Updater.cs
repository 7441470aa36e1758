using System;
using System.Diagnostics;
using System.Net;
using TorlaRio.Core.Helpers;
using TorlaRio.Core.I18n;
using TorlaRio.Core.Store;
using TorlaRio.Update.Store;

namespace TorlaRio.Update
{
	/// <summary>
	/// Compares the installed update level with the one the update source offers and tells the UI.
	/// </summary>
	public static class Updater
	{
		private static IUpdaterUI _ui;

		public static UpdateSettings Settings
		{
			get { return StoreHelper.Read<UpdateSettings>() ?? new UpdateSettings(); }
		}

		public static bool UpdatesEnabled
		{
			get { return IsActive(Settings); }
		}

		/// <summary>
		/// The product version followed by the installed update level, e.g. "7.0.2.013 (1)".
		/// </summary>
		public static string GetVersion()
		{
			return string.Format("{0} ({1})", SharedAssemblyInfo.FSProVersion, StoreHelper.ReadOrDefault<UpdateVersion>().Version);
		}

		public static void Initialize(IUpdaterUI ui)
		{
			_ui = ui;
		}

		/// <summary>
		/// Tells the UI when the update source offers a newer level than the installed one; stays
		/// silent when it doesn't, when updates are off, or when the source can't be reached.
		/// </summary>
		public static void CheckForUpdates()
		{
			var offered = GetNewerVersion(Settings);
			if (offered != null && _ui != null)
				_ui.SetMessage(string.Format(TranslationHelper.GetTranslation("Update.NewVersion", "Update {0} of {1:d} available"), offered.Version, offered.Date));
		}

		/// <summary>
		/// Opens the update source when it offers a newer level; otherwise tells the UI, unless silent.
		/// </summary>
		public static void LaunchUI(bool silent)
		{
			var settings = Settings;
			if (GetNewerVersion(settings) != null)
				Process.Start(settings.UpdateUrl);
			else if (!silent && _ui != null)
				_ui.SetMessage(TranslationHelper.GetTranslation("Update.NoUpdate", "No update available"));
		}

		private static bool IsActive(UpdateSettings settings)
		{
			return settings.Enabled && !string.IsNullOrEmpty(settings.UpdateUrl);
		}

		private static UpdateVersion GetNewerVersion(UpdateSettings settings)
		{
			if (!IsActive(settings))
				return null;
			try
			{
				string xml;
				using (var client = new WebClient())
					xml = client.DownloadString(new Uri(new Uri(settings.UpdateUrl), "UpdateVersion.dat"));
				var offered = StoreHelper.FromXml<UpdateVersion>(xml);
				return offered.Version > StoreHelper.ReadOrDefault<UpdateVersion>().Version ? offered : null;
			}
			catch (Exception ex)
			{
				LogHelper.Error("Update check failed", ex);
				return null;
			}
		}
	}
}
