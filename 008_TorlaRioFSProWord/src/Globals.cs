namespace TorlaRio.FSPro.Word
{
    using System;
    using System.Windows.Forms;
    using Microsoft.Office.Tools.Word;
    using Word = Microsoft.Office.Interop.Word;
    using FSPro = TorlaRio.FSPro;
    using store = TorlaRio.FSPro.Store;
    using Core = TorlaRio.Core;
    using Program = TorlaRio.Core.SystemSettings;
    using Dlg = TorlaRio.FSPro.Word.DlgMessages;
    using TorlaRio.FSPro.Word.Domain;

    #region //--------- Globals Class ---------

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "15.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal sealed partial class Globals
    {
        //-------------------------------------------------------------

        private Globals()
        {
        }

        internal static ThisAddIn ThisAddIn { get; set; }
        private static ApplicationFactory _factory;
        internal static ApplicationFactory Factory
        {
            get
            {
                return _factory;
            }
            set
            {
                if ((_factory == null))
                {
                    _factory = value;
                    return;
                }
                throw new System.NotSupportedException();
            }
        }
        internal static ThisRibbonCollection Ribbons
        {
            get
            {
                if ((_ThisRibbonCollection == null))
                {
                    _ThisRibbonCollection = new ThisRibbonCollection(_factory.GetRibbonFactory());
                }
                return _ThisRibbonCollection;
            }
        }
        private static System.Nullable<System.DateTime> LastErrorAt;
        public static IFSProRibbon Ribbon { get; set; }
        public static IUIManager UI { get; set; }

        // global variable used by the FS Pro's element builder
        public static FSPro.Store.ElementCreationSettings ElementCreationSettings { get; set; }

        public static FSPro.Store.FSPro5Settings Settings { get; set; }

        public static FeaturesManager FeaturesManager { get; set; }

        public static Word.Application Application { get; set; }

        public static bool BundledUndo { get; set; }

        public static bool ResetNumbering { get; set; }

        public static bool IsDocOpen { get; private set; }

        public static bool LimitedValidation { get; set; }

        public static System.Collections.Generic.List<string> FontNames { get; set; }
        
        public static bool ChangesInProgress { get; private set; }
        
        public static Word.Document GetActiveDocument()
        {
            return Application?.ActiveDocument;
        }

        public static Word.Document GetActiveDocument(Word.Document doc) { return doc; }

        public static string ProgramPathName { get; set; }

        public static readonly IntPtr NullWindowHandle = IntPtr.Zero;
        public static IntPtr LockedWindowHandle = NullWindowHandle;
        
        public static bool ErrorsSince(DateTime when)
        {
            return LastErrorAt.HasValue && LastErrorAt > when;
        }

        public static void HandleError(string where, Exception ex)
        {
            LastErrorAt = DateTime.Now;

            if (ChangesInProgress) { AfterChangeDoc(); }
            
            if (DocManager.Active != null && DocManager.Active.Pane.IsInitialized)
            {
                if (DocManager.Active.Pane.IsUpdating)
                {
                    // reset the flag without calling Update()
                    DocManager.Active.Pane.IsUpdating = false;
                }
            }

            Core.Helpers.LogHelper.Error(where, ex, true);

            if (!string.Equals("true", Program.Instance.GetSetting("DisableErrorMails"), StringComparison.InvariantCultureIgnoreCase))
            {
                var result = Dlg.ErrorOccurred.Show(TorlaRio.Core.I18n.Translation.Literal(Environment.NewLine), TorlaRio.Core.I18n.Translation.Literal(where), TorlaRio.Core.I18n.Translation.Literal(ex.Message));

                if (result == TorlaRio.Core.I18n.DialogMsg.DialogResult.Yes && Core.Helpers.LogHelper.LastError != null)
                {
                    string mailTo = Program.Instance.GetSetting("ErrorMailAddress") ?? "exception@helpdesk.example";
                    string message = string.Format("Where: {1}{0}Machine: {2}{0}When: {3}, {4}{0}Version: {5}{0}", Environment.NewLine, where, Environment.MachineName,
                                DateTime.Now, TimeZone.CurrentTimeZone.StandardName, Update.Updater.GetVersion());
                    string appLanguage = (Application != null ? Application.Language.ToString().Replace("msoLanguageID", string.Empty) : "[App not yet set, unable to read language]");
                    message += "Language: OS: " + System.Globalization.CultureInfo.CurrentCulture.EnglishName + " / Word: " + appLanguage + " / FS Pro: " + TorlaRio.Core.I18n.TranslationHelper.Current.Name + Environment.NewLine;
                    message = "Thank you for sharing this FS Pro report!" + Environment.NewLine + Environment.NewLine +
                        "Please note that this e-mail is used for logging purposes only." +
                        "If you wish to open a support case, go to http://helpdesk.example" +
                        " and click “Submit a request”." +
                        "Please attach the sample document if possible." + Environment.NewLine + Environment.NewLine + message;
                    message += Core.Helpers.LogHelper.LastError;
                    message = message.Replace(Environment.NewLine, "%0d%0A" + Environment.NewLine).Replace("&", "%26");
                    if (message.Length > 2000) message = message.Substring(0, 2000) + "...";
                    string mail = string.Format("mailto:{0}?subject={1} Error on {3}&body={2}", mailTo, "FS Pro", message, Environment.MachineName);
                    System.Diagnostics.Process.Start(mail);
                }
            } 
            else
            {
                Dlg.ErrorOccurredNoMail.Show(TorlaRio.Core.I18n.Translation.Literal(Environment.NewLine), TorlaRio.Core.I18n.Translation.Literal(where), TorlaRio.Core.I18n.Translation.Literal(ex.Message));
            }
        }

        public static void BeforeChangeDoc()
        {
            ChangesInProgress = true;
        }

        public static void AfterChangeDoc()
        {
            ChangesInProgress = false;
        }
        
        public static bool UseNewNumberStyles { get; set; }

        public static bool UseProgrammedStyles { get; set; }

        public static bool UseHiddenBookmarks { get; set; }

        public static bool AdjustTOCFormatting { get; set; }

        public static bool UseNewConversion { get; set; }

        public static bool UseNewTitleNumbering { get; set; }

        public static bool Staging { get; set; }

        private static bool _embeddedChecked = false;

        private static bool _embedded = false;

        public static bool IsEmbedded
        {
            get
            {
                try
                {
                    Core.Helpers.LogHelper.Info($@"Checking Embedded Mode, Checked: {_embeddedChecked}, Embedded: {_embedded}");
                    if (_embeddedChecked) return _embedded;

                    if (Core.SystemSettings.Instance.GetSettingFlag("IgnoreEmbeddedMode"))
                    {
                        _embedded = false;
                    }
                    else
                    {

                        // To check whether this instance is embedded into another process, we will use a WMI query.
                        // See https://msdn.microsoft.com/en-us/library/aa394531.aspx/.
                        using (var current = System.Diagnostics.Process.GetCurrentProcess())
                        using (var query = new System.Management.ManagementObjectSearcher($"select * from Win32_Process where ProcessId={current.Id}"))
                        using (var objs = query.Get())
                        {
                            Core.Helpers.LogHelper.Info($"Current process : Id:{current.Id}, Machine:{current.MachineName}, Module:{current.MainModule}, Name:{current.ProcessName}");
                            foreach (var obj in objs)
                            {
                                using (obj)
                                {
                                    var cmd = obj["CommandLine"] as string;
                                    Core.Helpers.LogHelper.Info($@"Command line of process : {cmd}");

                                    _embedded = (!string.IsNullOrWhiteSpace(cmd) && cmd.ToLower().Contains("-embedding"));
                                }
                            }
                        }
                    }
                    _embeddedChecked = true;
                    Core.Helpers.LogHelper.Info($@"Finished Embedded Mode, Checked: {_embeddedChecked}, Embedded: {_embedded}");

                    return _embedded;
                }
                catch (Exception ex)
                {
                    Core.Helpers.LogHelper.Error("Checking Embedded Mode failed.", ex, true);
                    // Ignore errors - fall through to default return.
                }
                return false;
            }
        }

        public static bool CheckEmbeddedAndReport()
        {
            if (IsEmbedded)
            {
                TorlaRio.FSPro.UI.UIMessages.CannotFunctionInEmbeddedMode.Show();
                return true;
            }

            return false;
        }
    }

    #endregion
}
