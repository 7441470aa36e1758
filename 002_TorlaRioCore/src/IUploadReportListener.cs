/*
 * Receives upload progress values through a single callback.
 */
namespace TorlaRio.Core
{
	public interface IUploadReportListener
	{
		void ReportProgress(int progress);
	}
}
