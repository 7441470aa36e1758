using System;
using System.Security.Policy;
using Microsoft.Office.Core;
using Microsoft.Office.Tools;
using TorlaRio.Core;
using TorlaRio.Core.License;
using TorlaRio.FSPro.Word.Domain;
using TorlaRio.FSPro.Word.Elements;

namespace TorlaRio.FSPro.Word
{
    /// <summary>
    /// The add-in as Word loads it: the ribbon, the COM object that shortcut macros call, and
    /// at startup the settings, licence, features, task panes and the Word events that the
    /// add-in follows.
    /// </summary>
    public sealed partial class ThisAddIn : AddInBase
    {
        internal Microsoft.Office.Interop.Word.Application Application;
        internal CustomTaskPaneCollection CustomTaskPanes;

        public ThisAddIn(Microsoft.Office.Tools.Word.ApplicationFactory factory, IServiceProvider serviceProvider)
            : base(factory, serviceProvider)
        {
            Globals.Factory = factory;
            CustomTaskPanes = factory.CreateCustomTaskPaneCollection();
        }

        protected override void Initialize()
        {
            base.Initialize();
            Application = GetHostItem<Microsoft.Office.Interop.Word.Application>(typeof(Microsoft.Office.Interop.Word.Application), "Application");
            Globals.ThisAddIn = this;
        }

        protected override void FinishInitialization()
        {
            Startup += ThisAddIn_Startup;
            Shutdown += ThisAddIn_Shutdown;
            base.FinishInitialization();
        }

        protected override IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return new Fspro2020Ribbon();
        }

        protected override object RequestComAddInAutomationService()
        {
            return new FSProCOMAddin();
        }

        private void ThisAddIn_Startup(object sender, EventArgs e)
        {
            Globals.Application = Application;
            RibbonHandler.LoadSettings();
            Globals.Staging = SystemSettings.Instance.GetSettingFlag("Staging");
            LicenseHelper.Provider = new TorlaRio.Licenses.LicProtector.CloudLicenseProvider(ProxyHelper.GetProxy);
            Globals.FeaturesManager = new FeaturesManager(LicenseHelper.Provider);
            Globals.FeaturesManager.LoadFeatures();
            Globals.FeaturesManager.FeaturesUpdated += (s, args) => Globals.Ribbon?.OnFeaturesUpdated();
            OutlinePane.Panes = CustomTaskPanes;
            DocManager.Initialize(Application);
        }

        private void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
            ShortcutKeys.UnregisterShortcuts();
            Globals.FeaturesManager?.Dispose();
            LicenseHelper.ReleaseSession();
        }

        /// <summary>
        /// Gives the add-in's domain the URL of the add-in as host evidence, which isolated
        /// storage asks for and Office's add-in domain lacks.
        /// </summary>
        public static void EvidenceForIsolatedStorage()
        {
            var evidence = AppDomain.CurrentDomain.Evidence;
            if (evidence.GetHostEvidence<Url>() == null)
                evidence.AddHostEvidence(new Url(new Uri(typeof(ThisAddIn).Assembly.CodeBase).AbsoluteUri));
        }
    }

    /// <summary>
    /// The add-in's ribbons as VSTO knows them; the ribbon itself comes from
    /// CreateRibbonExtensibilityObject.
    /// </summary>
    internal sealed class ThisRibbonCollection : Microsoft.Office.Tools.Ribbon.RibbonCollectionBase
    {
        internal ThisRibbonCollection(Microsoft.Office.Tools.Ribbon.RibbonFactory factory)
            : base(factory)
        {
        }
    }

    internal sealed partial class Globals
    {
        private static ThisRibbonCollection _ThisRibbonCollection;
    }
}
