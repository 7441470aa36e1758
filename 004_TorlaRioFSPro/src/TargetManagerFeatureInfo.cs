/*
 * Registers the "Target Manager" license feature under its code from Features.
 */
using TorlaRio.Core.License;

namespace TorlaRio.FSPro
{
	public class TargetManagerFeatureInfo : FeatureInfo
	{
		public TargetManagerFeatureInfo() {
			this.Name = "Target Manager";
			this.Code = Features.TargetManagerFeatureCode;
		}
	}
}
