namespace TorlaRio.Core.License
{
    /// <summary>
    /// Identifies the product and the feature codes that govern its licensing.
    /// </summary>
    public struct ProductInfo
    {
        public string Name { get; set; }
        public string Manufacturer { get; set; }

        //Main License Feature Code
        public FeatureCode MainFeatureCode { get; set; }

        //License feature that controls Network users
        public FeatureCode ServerFeatureCode { get; set; }

    }
}
