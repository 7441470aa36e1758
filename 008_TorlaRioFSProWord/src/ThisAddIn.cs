using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Policy;
using TorlaRio.Core;
using TorlaRio.Core.License;
using TorlaRio.Licenses.LicProtector;
using TorlaRio.FSPro.Word.Domain;
using TorlaRio.FSPro.Word.Elements;
using Microsoft.Office.Core;

namespace TorlaRio.FSPro.Word
{
    /// <summary>
    /// The add-in as Word starts it. Word asks for the ribbon before Startup runs, so the ribbon
    /// object exists first; the ribbon's onLoad may come before or after Startup.
    /// </summary>
    public partial class ThisAddIn
    {
        private static bool _evidenceSet;
        private FSProCOMAddin _comAddin;

        /// <summary>
        /// Settings come first, since the Globals flags, the licence provider and the features are
        /// read from them; DocTagger reads UseHiddenBookmarks once, so the flags are set before
        /// any document is taken in.
        /// </summary>
        private void ThisAddIn_Startup(object sender, EventArgs e)
        {
            Globals.Application = Application;
            Globals.ProgramPathName = Process.GetCurrentProcess().MainModule.FileName;

            RibbonHandler.LoadSettings();
            var settings = SystemSettings.Instance;
            Globals.UseHiddenBookmarks = settings.GetSettingFlag("UseHiddenBookmarks");
            Globals.LimitedValidation = settings.GetSettingFlag("LimitedValidation");
            Globals.BundledUndo = settings.GetSettingFlag("BundledUndo");
            Globals.UseNewNumberStyles = settings.GetSettingFlag("UseNewNumberStyles");
            Globals.UseProgrammedStyles = settings.GetSettingFlag("UseProgrammedStyles");
            Globals.UseNewConversion = settings.GetSettingFlag("UseNewConversion");
            Globals.Staging = settings.GetSettingFlag("Staging");

            LicenseHelper.Provider = new CloudLicenseProvider(ProxyHelper.GetProxy);

            Globals.FeaturesManager = new FeaturesManager(LicenseHelper.Provider);
            Globals.FeaturesManager.FeaturesUpdated += (s, args) => Globals.Ribbon?.OnFeaturesUpdated();
            Globals.FeaturesManager.LoadFeatures();

            FollowDocuments();
        }

        /// <summary>
        /// Subscribes the Word events, registers the document settings and selection context
        /// handlers and takes in the documents already open. Apart from the rest of the start, as
        /// the outline pane and the document states hold WPF controls, which a runtime without WPF
        /// cannot load.
        /// </summary>
        private void FollowDocuments()
        {
            OutlinePane.Panes = CustomTaskPanes;
            DocManager.Initialize(Application);
        }

        private void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
            ShortcutKeys.UnregisterShortcuts();
            LicenseHelper.ReleaseSession();
            Globals.FeaturesManager?.Dispose();
        }

        protected override IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return new Fspro2020Ribbon();
        }

        /// <summary>
        /// The object that the Shortcuts.dotm macros reach through the COM add-in's Object.
        /// </summary>
        protected override object RequestComAddInAutomationService()
        {
            return _comAddin ?? (_comAddin = new FSProCOMAddin());
        }

        /// <summary>
        /// Word's add-in domain has no evidence, so isolated storage, which System.IO.Packaging
        /// uses for large parts, cannot tell who calls it; the add-in's own location is given as
        /// its evidence, once. A runtime without that field keeps its own evidence.
        /// </summary>
        public static void EvidenceForIsolatedStorage()
        {
            if (_evidenceSet) return;
            _evidenceSet = true;

            var field = typeof(AppDomain).GetField("_SecurityIdentity", BindingFlags.Instance | BindingFlags.NonPublic);
            if (field == null) return;

            var evidence = new Evidence();
            evidence.AddHost(new Zone(SecurityZone.MyComputer));
            evidence.AddHost(new Url(Assembly.GetExecutingAssembly().CodeBase));
            field.SetValue(AppDomain.CurrentDomain, evidence);
        }

        #region VSTO generated code

        private void InternalStartup()
        {
            this.Startup += new System.EventHandler(ThisAddIn_Startup);
            this.Shutdown += new System.EventHandler(ThisAddIn_Shutdown);
        }

        #endregion
    }

    /// <summary>
    /// Hands the shortcut that a Shortcuts.dotm macro names on to the add-in.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class FSProCOMAddin : IFSProCOMAddin
    {
        public void DoShortcutKey(string arg)
        {
            ShortcutKeys.DoShortcut(arg);
        }
    }
}
