/*
 * Registers the "SharePoint integration" license feature under its code from Features.
 */
using TorlaRio.Core.License;

namespace TorlaRio.FSPro
{
	public class SharePointFeatureInfo : FeatureInfo
	{
		public SharePointFeatureInfo() {
			this.Name = "SharePoint integration";
			this.Code = Features.SharePointIntegrationFeatureCode;
		}
	}
}
