/*
 * Defines the license feature codes of the product and the ProductInfo that ties the product to
 * them. Only the main and server codes go into Product. The advanced template publishing,
 * SharePoint and target manager codes are used by their own FeatureInfo classes.
 */
using TorlaRio.Core.I18n;
using TorlaRio.Core.License;

namespace TorlaRio.FSPro
{
	/// <summary>
	/// License
	/// </summary>
	public static class Features
	{
		public static readonly FeatureCode MainFeatureCode = new FeatureCode("QHD001");
	    public static readonly FeatureCode ServerVersionFeatureCode = new FeatureCode("QHD002");
		public static readonly FeatureCode SharePointIntegrationFeatureCode = new FeatureCode("QHD003");
		public static readonly FeatureCode AdvancedTemplatePublishingFeatureCode = new FeatureCode("QHD004");
		public static readonly FeatureCode TargetManagerFeatureCode = new FeatureCode("QHD005");

        /// <summary>
        /// Because this initializer reads MainFeatureCode and ServerVersionFeatureCode, those
        /// fields must stay declared above it, or it would read null.
        /// </summary>
        public static readonly ProductInfo Product = new ProductInfo
        {
            Manufacturer = "TorlaRio",
            Name = "FsPro",
            MainFeatureCode = Features.MainFeatureCode,
            ServerFeatureCode = Features.ServerVersionFeatureCode,
        };
	}
}
