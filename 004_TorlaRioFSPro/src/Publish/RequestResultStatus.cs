/*
 * Result codes of a request: success or one of three failure kinds.
 */
namespace TorlaRio.FSPro.Publish
{
	public enum RequestResultStatus
	{
		OK,
		NoCloudSession,
		TimeOut,
		ServerError,
	}
}
