/*
 * Holds the user's application settings and switches the process-wide TLS setting from them.
 * IsTlsEnabled is true when either the network or the SharePoint account settings ask for TLS 1.2.
 * ApplyTls reads it to either force ServicePointManager to TLS 1.2 or put back the protocol that
 * was in effect before its first forcing. The constructor creates both nested settings objects, so
 * they are non-null unless something replaces them, such as deserialization.
 */
using System;
using System.Xml.Serialization;
using System.Net;
using TorlaRio.Core.Helpers;

namespace TorlaRio.FSPro.Store
{
    public class FSPro5Settings
    {
        public FSPro5Settings()
        {
            NetworkSettings = new NetworkSettings();
            SharePointAccountSettings = new SharePointAccountSettings();
        }

        public String DefaultFontSetName { get; set; }
        public bool SuppressExpiryReminder { get; set; }
        public string Language { get; set; }
        public bool DisableAutoRegister { get; set; }
        public int DefaultRowsInTables { get; set; }
        public MeasureSize BlockLabelWidth { get; set; }
        public String ReusableMapCustomPath { get; set; }
        public String ReusableBlockCustomPath { get; set; }
        public String ReusableSectionCustomPath { get; set; }
        public String ReusableChapterCustomPath { get; set; }
        public String ReusablePartCustomPath { get; set; }
        public bool HideOutlinPane { get; set; }

        public NetworkSettings NetworkSettings { get; set; }
        public SharePointAccountSettings SharePointAccountSettings { get; set; }

        public bool IsTlsEnabled
        {
            get
            {
                var useTLS = false;
                if (NetworkSettings != null)
                {
                    useTLS |= NetworkSettings.ForceTLS12;
                }
                if (SharePointAccountSettings != null)
                {
                    useTLS |= SharePointAccountSettings.ForceTLS12;
                }
                return useTLS;
            }
        }

        /// <summary>
        /// Protocol captured just before this instance first forces TLS 1.2. It is null until then,
        /// and it is kept afterwards so that later calls restore that same value.
        /// </summary>
        private SecurityProtocolType? _defaultProtocol;

        /// <summary>
        /// Call this again after changing either ForceTLS12 flag. If this instance never forced
        /// TLS, the disabled path leaves the global setting untouched.
        /// </summary>
        public void ApplyTls()
        {
            if (IsTlsEnabled)
            {
                if (_defaultProtocol == null)
                {
                    _defaultProtocol = ServicePointManager.SecurityProtocol;
                }
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            }
            else
            {
                if (_defaultProtocol != null)
                {
                    ServicePointManager.SecurityProtocol = _defaultProtocol.Value;
                }
            }
        }
    }
}
