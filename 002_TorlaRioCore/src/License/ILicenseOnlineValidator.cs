/*
 * Online check contract; failures are raised as a message plus criticality flag.
 */
namespace TorlaRio.Core.License
{
	public delegate void OnlineCheckFailedHandler(string errorMessage, bool isCritical);

	public interface ILicenseOnlineValidator
	{
		event OnlineCheckFailedHandler OnOnlineCheckFailed;
		void CallHome();
	}
}
