/*
 * Keeps three optional features (SharePoint integration, advanced template publishing, target
 * manager) in sync inside the shared license feature list of LicenseHelper.Provider, and reports
 * each change through FeaturesUpdated. When the license provider delivers new license info, the
 * handler first applies the cloud session flags and then calls LoadFeatures, so non-empty system
 * settings override what the session decided. The read-only properties only check whether a
 * feature object of the matching type is currently in that list. Dispose detaches from the
 * provider so no further license updates reach this instance.
 */
using System;
using System.Linq;
using System.Web.UI;
using TorlaRio.Core.License;

namespace TorlaRio.FSPro.Word
{
    /// <summary>
    /// Manages fsPro Features.
    /// </summary>
    public class FeaturesManager : IDisposable
    {
        /// <summary>
        /// Called when the fsPro features updated.
        /// </summary>
        public event EventHandler FeaturesUpdated;

        /// <summary>
        /// Initializes a new instance of the <see cref="FeaturesManager"/> class.
        /// </summary>
        /// <param name="licenseProvider">The license provider.</param>
        public FeaturesManager(ILicenseProvider licenseProvider)
        {
            // Subscribing here means every license info update from this provider rebuilds the
            // feature list until Dispose is called.
            licenseProvider.LicenseInfoReceived += new EventHandler<LicenseInfoReceivedEventArgs>(LicenseProvider_LicenseInfoReceived);
            _licenseProvider = licenseProvider;
        }

        /// <summary>
        /// Applies the session flags, then the system setting overrides, then notifies listeners.
        /// </summary>
        void LicenseProvider_LicenseInfoReceived(object sender, LicenseInfoReceivedEventArgs e)
        {
            // A newly received cloud session takes precedence over the current one; at least one
            // of them must be non-null, because the flags are read from it without a check.
            IFeatureSession session = e.NewCloudSession ?? e.CurrentCloudSession; 

            // Any value other than true removes every SharePointFeatureInfo; the feature is added
            // only when none exists, so repeated updates never stack duplicates.
            if (session.SharePointIntegration == true)
            {
                if (LicenseHelper.Provider.License.Features.Where(f => f is SharePointFeatureInfo).Count() == 0)
                    LicenseHelper.Provider.License.Features.Add(new SharePointFeatureInfo());
            }
            else
                LicenseHelper.Provider.License.Features.RemoveAll(f => f is SharePointFeatureInfo);

            if (session.AdvancedTemplateEnabled == true)
            {
                if (LicenseHelper.Provider.License.Features.Where(f => f is AdvancedTemplatePublishingFeatureInfo).Count() == 0)
                    LicenseHelper.Provider.License.Features.Add(new AdvancedTemplatePublishingFeatureInfo());
            }
            else
                LicenseHelper.Provider.License.Features.RemoveAll(f => f is AdvancedTemplatePublishingFeatureInfo);

            // Only product id 3 enables the target manager; every other id removes it.
            if (session.ProductId == 3)
            {
                if (LicenseHelper.Provider.License.Features.Where(f => f is TargetManagerFeatureInfo).Count() == 0)
                   LicenseHelper.Provider.License.Features.Add(new TargetManagerFeatureInfo());
            }
            else
                LicenseHelper.Provider.License.Features.RemoveAll(f => f is TargetManagerFeatureInfo);

            // Runs after the session flags so that a non-empty setting wins, e.g. a session
            // enabling SharePoint is undone when the setting is "false".
            LoadFeatures();

            // LoadFeatures has already raised the event once, so a license update notifies
            // subscribers twice.
            if (FeaturesUpdated != null)
                FeaturesUpdated(this, EventArgs.Empty);
        }

        /// <summary>
        /// Loads the fsPro features from the system settings and updates the license provider.
        /// </summary>
        public void LoadFeatures()
        {
            // A missing or empty setting leaves the feature exactly as it currently stands in the
            // list.
            string value = Core.SystemSettings.Instance.GetSetting("SharePointIntegration");

            if (!String.IsNullOrEmpty(value))
            {
                // The check ignores case: "true" or "True" enable the feature, while any other
                // non-empty text, such as "yes", removes it.
                if (value.ToUpper() == "TRUE")
                {
                    if (LicenseHelper.Provider.License.Features.Where(f => f is SharePointFeatureInfo).Count() == 0)
                        LicenseHelper.Provider.License.Features.Add(new SharePointFeatureInfo());
                }
                else
                    LicenseHelper.Provider.License.Features.RemoveAll(f => f is SharePointFeatureInfo);
            }

            value = Core.SystemSettings.Instance.GetSetting("AdvancedTemplateEnabled");

            if (!String.IsNullOrEmpty(value))
            {
                if (value.ToUpper() == "TRUE")
                {
                    if (LicenseHelper.Provider.License.Features.Where(f => f is AdvancedTemplatePublishingFeatureInfo).Count() == 0)
                        LicenseHelper.Provider.License.Features.Add(new AdvancedTemplatePublishingFeatureInfo());
                }
                else
                    LicenseHelper.Provider.License.Features.RemoveAll(f => f is AdvancedTemplatePublishingFeatureInfo);
            }

            value = Core.SystemSettings.Instance.GetSetting("TargetManagerEnabled");

            if (!String.IsNullOrEmpty(value))
            {
                if (value.ToUpper() == "TRUE")
                {
                    if (LicenseHelper.Provider.License.Features.Where(f => f is TargetManagerFeatureInfo).Count() == 0)
                        LicenseHelper.Provider.License.Features.Add(new TargetManagerFeatureInfo());
                }
                else
                    LicenseHelper.Provider.License.Features.RemoveAll(f => f is TargetManagerFeatureInfo);
            }

            // Raised even when no setting changed anything, so subscribers should re-read the
            // properties rather than assume a change.
            if (FeaturesUpdated != null)
                FeaturesUpdated(this, EventArgs.Empty);
        }

        /// <summary>
        /// Kept only so Dispose can unsubscribe; the feature list itself is reached through
        /// LicenseHelper.Provider.
        /// </summary>
        private ILicenseProvider _licenseProvider;

        /// <summary>
        /// Releases all resources used by this instance.
        /// </summary>
        public void Dispose()
        {
            if (_licenseProvider != null)
            {
                 // A new delegate for the same method on this instance compares equal, so this
                 // removes the handler added in the constructor.
                 _licenseProvider.LicenseInfoReceived -= new EventHandler<LicenseInfoReceivedEventArgs>(LicenseProvider_LicenseInfoReceived);
                 // Clearing the field makes a second Dispose call do nothing.
                 _licenseProvider = null;
            }
        }

        /// <summary>
        /// Gets the value which shows whether SharePoint integration is enabled or not.
        /// </summary>
        /// <value><c>true</c> if SharePoint integration is enabled; otherwise, <c>false</c>.</value>
        public bool SharepointIntegration
        {
            get
            {
                // Evaluated on every read, so it reflects the latest update without caching.
                return LicenseHelper.Provider.License.Features.Where(f => f is SharePointFeatureInfo).Count() > 0;
            }
        }

        /// <summary>
        /// Gets the value which shows whether the advanced publishing in the fsPro application is enabled or not.
        /// </summary>
        /// <value><c>true</c> if the advanced template publishing in the fsPro application is enabled; otherwise, <c>false</c>.</value>
        public bool AdvancedTemplateEnabled
        {
            get
            {
                return LicenseHelper.Provider.License.Features.Where(f => f is AdvancedTemplatePublishingFeatureInfo).Count() > 0;
            }
        }

        /// <summary>
        /// True while a TargetManagerFeatureInfo is present in the shared feature list.
        /// </summary>
        public bool TargetManagerEnabled
        {
            get
            {
                return LicenseHelper.Provider.License.Features.Where(f => f is TargetManagerFeatureInfo).Count() > 0;
            }
        }
    }
}
