/*
 * Serializable license settings: validation mode, viewer permissions, download identifiers, upload
 * state, last log time and the online activation interval. Default builds local validation with
 * the viewer shown, key activation and deactivation allowed, options disabled and
 * OnlineActivationRequired of 90.
 */
using System;

namespace TorlaRio.Core.License
{
    [Serializable]
    public class LicenseConfig
    {
        public class DownLoadConfig
        {
            public string UniqueID { get; set; }
            public string FileDescription { get; set; }
            public string EncryptionCode { get; set; }
        }

        public class ViewerOptions
        {
            public bool CanDeActivate { get; set; }
            public bool CanActivateKey { get; set; }
            public bool EnableOptions { get; set; }
        }

        public enum ValidationType
        {
            Online, Local, Network
        }

        /// <summary>
        /// Builds a new object on each access, so changing one result never affects another.
        /// </summary>
        public static LicenseConfig Default
        {
            get
            {
                return new LicenseConfig
                {
                    ValidatioType = ValidationType.Local,
                    ShowLicenseViewer = true,
                    UploadDone = false,
                    Viewer = new ViewerOptions
                    {
                        CanActivateKey = true,
                        CanDeActivate = true,
                        EnableOptions = false
                    },
                    //Should have these dummy values to avoid null references
                    Download = new DownLoadConfig
                    {
                        UniqueID = "CustomerUniqueId115",
                        FileDescription = String.Empty,
                        EncryptionCode = String.Empty,
                    },
                    OnlineActivationRequired = 90
                };

            }
        }

        public string Path { get; set; }
        /// <summary>
        /// The XML element name follows the property name, so renaming it stops stored
        /// configurations from loading this value.
        /// </summary>
        public ValidationType ValidatioType { get; set; }
        //To prevent serialization- loaded lazy, when needed, only when application startup
        [System.Xml.Serialization.XmlIgnore]
        public string SerialKey { get; set; }

        public bool ShowLicenseViewer { get; set; }

        public bool UploadDone { get; set; }

        /// <summary>
        /// Default leaves this at DateTime.MinValue.
        /// </summary>
        public DateTime LastLicenseLog { get; set; }

        public ViewerOptions Viewer { get; set; }

        public DownLoadConfig Download { get; set; }

        //Gives 90 days of offline validation, by registering itself online
        public int OnlineActivationRequired { get; set; }
    }
}
