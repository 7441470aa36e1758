/*
 * Data for one licensed feature: code, name, expiry, demo and expired flags, server-version state,
 * license type, and in KeyData the key it was activated with. ValidServerVersion stays null until
 * it is set.
 */
using System;

namespace TorlaRio.Core.License
{
    public class FeatureInfo
    {
        public class KeyData
        {
            public string Key { get; set; }
            public bool IsSerialKey { get; set; }
            public int NumberOfLicenses { get; set; }
            public int OnlineValidationRequired { get; set; } = 0;
            public bool IsDemoVersion { get; set; }
            public DateTime? NewExpiryDate { get; set; }
        }

        public string Name { get; set; }
        public FeatureCode Code { get; set; }
        public DateTime? ValidUntil { get; set; }
        public bool IsDemoVersion { get; set; }
        public bool? ValidServerVersion { get; set; } = null;

        public LicenseType LicenseType { get; set; }

        public bool IsExpired { get; set; }

        public KeyData LicenseKey { get; set; }
    }
}
