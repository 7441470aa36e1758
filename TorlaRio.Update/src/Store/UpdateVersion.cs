using System;

namespace TorlaRio.Update.Store
{
	/// <summary>
	/// The installed update level, stored as UpdateVersion.dat; the update source offers one of the same form.
	/// </summary>
	public class UpdateVersion
	{
		public int Version { get; set; }
		public DateTime Date { get; set; }
	}
}
