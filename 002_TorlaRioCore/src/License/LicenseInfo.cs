/*
 * Holds the result of reading a license: licensee and login, validity dates and time left, client
 * type, the main feature, and any additional features. The constructor starts Features as an empty
 * list rather than null, and IsOnline as true.
 */
using TorlaRio.Core.I18n;
using System;
using System.Collections.Generic;

namespace TorlaRio.Core.License
{
    public class LicenseInfo
    {
        public LicenseInfo()
        {
            Features = new List<FeatureInfo>();
            IsOnline = true;
        }
        public string LicensedTo { get; set; }
        public string Login { get; set; }

        public string LicenseName { get; set; }
        public DateTime LastHeartBeat { get; set; }

        /// <summary>
        /// A TimeSpan, not a day count; callers read its Days or TotalDays.
        /// </summary>
        public TimeSpan DaysLeft { get; set; }
        public DateTime ValidUntil { get; set; }

        public ClientType ClientType { get; set; }

        public FeatureInfo MainFeature { get; set; }
        //This will contain attachment features or additional features
        public List<FeatureInfo> Features { get; set; }

        public bool IsOnline { get; set; }

        public bool NeedToConnectToServer { get; set; }
    }
}
