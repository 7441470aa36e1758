namespace TorlaRio.FSPro.Store
{
	/// <summary>
	/// A target badge on an outline element; a transparent badge tells that only some of the
	/// elements below carry the target.
	/// </summary>
	public class VisualTarget
	{
		public Target Target { get; set; }

		public bool Transparent { get; set; }
	}
}
