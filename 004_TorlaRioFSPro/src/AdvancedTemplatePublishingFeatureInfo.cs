/*
 * Registers the "Advanced template publishing" license feature under its code from Features.
 */
using TorlaRio.Core.License;

namespace TorlaRio.FSPro
{
	public class AdvancedTemplatePublishingFeatureInfo : FeatureInfo
	{
		public AdvancedTemplatePublishingFeatureInfo() {
			this.Name = "Advanced template publishing";
			this.Code = Features.AdvancedTemplatePublishingFeatureCode;
		}
	}
}
