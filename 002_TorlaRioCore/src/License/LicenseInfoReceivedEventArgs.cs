using System;

namespace TorlaRio.Core.License
{
    /// <summary>
    /// Event data carrying both the current and the new cloud session so handlers can compare them.
    /// </summary>
    public class LicenseInfoReceivedEventArgs : EventArgs
    {
        public IFeatureSession CurrentCloudSession { get; set; }
        public IFeatureSession NewCloudSession { get; set; }

        //A flag that depeneds on the current read of the license Soft key. This will be set only when session refreshed by Update session
        public bool FromUpdateSession { get; set; }

    }
}
