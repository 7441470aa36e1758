namespace TorlaRio.Update
{
	/// <summary>
	/// Shows the updater's messages, such as the current version or a newer version on offer.
	/// </summary>
	public interface IUpdaterUI
	{
		void SetMessage(string msg);
	}
}
