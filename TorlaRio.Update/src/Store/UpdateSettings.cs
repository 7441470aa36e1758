namespace TorlaRio.Update.Store
{
	/// <summary>
	/// The user's update settings, stored as UpdateSettings.dat. UpdateUrl is the folder that offers
	/// UpdateVersion.dat and the update itself.
	/// </summary>
	public class UpdateSettings
	{
		public bool Enabled { get; set; } = true;
		public string UpdateUrl { get; set; } = "https://update.example/fspro/";
	}
}
