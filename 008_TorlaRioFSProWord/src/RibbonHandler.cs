/*
 * Handles the Office ribbon for a Word add-in. Office calls its public methods for labels, images,
 * enabled, visible and pressed states, and for click actions. The getters read a single
 * RibbonState (CurrentState), and after any change the code calls ribbon.Invalidate or
 * InvalidateControl so Office asks the getters again. Most document edits run through
 * ExecuteGuardedAction, which hands them to ExecutionGuard.Instance. Ribbon_LoadBase must run
 * first: it stores the IRibbonUI and runs InitFSPro, which sets up UI, settings, translations and
 * the menu lists. Reusable units are written with Word's ExportFragment and then tagged with a
 * custom file property through the Open XML SDK, which is read back when a unit is inserted.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Xml;
using DocumentFormat.OpenXml.CustomProperties;
using DocumentFormat.OpenXml.Packaging;
using TorlaRio.Core.Helpers;
using TorlaRio.Core.I18n;
using TorlaRio.Core.License;
using TorlaRio.Core.Store;
using TorlaRio.Core.UI;
using TorlaRio.FSPro.Domain;
using TorlaRio.FSPro.Enums;
using TorlaRio.FSPro.Enums.UserInput;
using TorlaRio.FSPro.Publish;
using TorlaRio.FSPro.Store;
using static TorlaRio.FSPro.Store.UIData;
using TorlaRio.FSPro.TargetManager;
using TorlaRio.FSPro.TargetManagerOutline;
using TorlaRio.FSPro.UI;
using TorlaRio.FSPro.UI.Admin;
using TorlaRio.FSPro.UI.Dialogs;
using TorlaRio.FSPro.UI.Themes;
using TorlaRio.FSPro.UI.ViewModels;
using TorlaRio.FSPro.Validations;
using TorlaRio.FSPro.Word.Domain;
using TorlaRio.FSPro.Word.Elements;
using TorlaRio.FSPro.Word.Helpers;
using TorlaRio.FSPro.Word.Properties;
using TorlaRio.FSPro.Word.TableManager;
using TorlaRio.FSPro.TableManager;
using TorlaRio.Update;
using TorlaRio.Update.UI;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;
using SharePoint.Integration.Lib;
using SharePoint.Integration.UI;
using stdole;
using Application = Microsoft.Office.Interop.Word.Application;
using Style = Microsoft.Office.Interop.Word.Style;
using Table = Microsoft.Office.Interop.Word.Table;
using WdUnits = Microsoft.Office.Interop.Word.WdUnits;

namespace TorlaRio.FSPro.Word
{
    [ComVisible(true)]
    public partial class RibbonHandler : IFSProRibbon, IStyleProvider, IUpdaterUI, TorlaRio.FSPro.UI.Admin.IFontSetHolder
    {
        //inform user that its takeing a long time to load
        private Process _progressBar;
        /// <summary>
        /// Created in the constructor and used only by BtnTargetManager_Click, which reads and
        /// writes the setting that decides whether the welcome popup appears again.
        /// </summary>
        private TargetManagerController _targetManagerController;
        /// <summary>
        /// Set only in Ribbon_LoadBase. Most callbacks use it without a null check, so they assume
        /// Office has already loaded the ribbon; OnFeaturesUpdated, SetHasDocuments and
        /// ApplyRibbonMode are the members that check it first.
        /// </summary>
        private IRibbonUI ribbon;
        /// <summary>
        /// Built lazily by whichever of GetLanguages or GetLanguagesNew runs first, then kept and
        /// reused by both, so the first builder decides which buttons the menu holds.
        /// </summary>
        private ButtonItem[] LanguageButtons;
        /// <summary>
        /// Assigned in InitFSPro to the same instance that is stored in Globals.UI; dialogs
        /// launched here read their results back through UI.GetLastUserInput.
        /// </summary>
        private TorlaRio.FSPro.UI.UIManager UI;
        /// <summary>
        /// Translated caption of the update button, set in TranslateRibbon and returned by GetLabel
        /// for BtnUpdateNow.
        /// </summary>
        private string updateText;
        /// <summary>
        /// Status text received through IUpdaterUI.SetMessage; GetUpdateNowLabel shows it in
        /// parentheses after updateText.
        /// </summary>
        private string updateMsg;

        /// <summary>
        /// Win32 LockWindowUpdate. The dialog helpers below release the lock held in
        /// Globals.LockedWindowHandle before showing a window and lock that same handle again
        /// afterwards.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr LockWindowUpdate(IntPtr Handle);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr GetWindow(IntPtr hWnd, GetWindow_Cmd uCmd);
        
        /// <summary>
        /// Maps a language code to the suffix of its flag image when the two differ;
        /// GetMappedLanguageCode passes any other code through unchanged. For example "en-UK" gives
        /// the key "settings-language-en-gb", while "nl" is not listed and gives
        /// "settings-language-nl".
        /// </summary>
        private static Dictionary<string, string> _languageImageMap = new Dictionary<string, string>()
        {
            {"da", "de"},
            {"de", "de_1"},
            {"en-UK", "en-gb"},
            {"fr", "fr-fr"},
            {"tu", "tr"}
        };

        /// <summary>
        /// Win32 GetAncestor, called from ShowProgressBar with the GetParent flag.
        /// </summary>
        [DllImport("user32.dll", ExactSpelling = true)]
        private static extern IntPtr GetAncestor([In] IntPtr hwnd, [In] GetAncestorFlags flags);

        [DllImport("user32.dll")]
        private static extern IntPtr GetParent([In] IntPtr Handle);

        /// <summary>
        /// When true, ExecuteGuardedAction and InsertReusableMapAction give the guard
        /// AttachToDocument as its attach callback; when false they pass null.
        /// </summary>
        public bool ImplicitAttach { get; set; }

        /// <summary>
        /// Values match the Win32 GW_ command constants, so they can be passed straight to
        /// GetWindow.
        /// </summary>
        private enum GetWindow_Cmd : uint
        {
            GW_HWNDFIRST = 0,
            GW_HWNDLAST = 1,
            GW_HWNDNEXT = 2,
            GW_HWNDPREV = 3,
            GW_OWNER = 4,
            GW_CHILD = 5,
            GW_ENABLEDPOPUP = 6
        }

        /// <summary>
        /// Values match the Win32 GA_PARENT, GA_ROOT and GA_ROOTOWNER flags of GetAncestor.
        /// </summary>
        private enum GetAncestorFlags
        {
            GetParent = 1,
            GetRoot = 2,
            GetRootOwner = 3
        }

        /// <summary>
        /// Tutorial suffixes that have their own localized shortcut. Each entry starts with a space
        /// because BtnTutorial_Click builds the key as a space followed by the upper-cased first
        /// two letters of the language code, for example " FR" for "fr-fr".
        /// </summary>
        private static HashSet<string> _localizedTutorials = new HashSet<string>()
        {
            " FR",
            " NL",
            " ES"
        };

        /// <summary>
        /// Runs once, before the first instance is created, so debug logging is on and the start
        /// entries are written before any ribbon callback.
        /// </summary>
        static RibbonHandler()
        {
            LogHelper.EnableDebugging();
            LogHelper.Info("App Started on " + Environment.MachineName);
            LogHelper.Timing("Ribbon_Begin Init");
        }

        /// <summary>
        /// The single state object that all getters read. The reference is readonly but its members
        /// are changed throughout the class.
        /// </summary>
        private readonly RibbonState CurrentState = RibbonState.Default();

        /// <summary>
        /// Registers this instance as Globals.Ribbon and resets the lock handle to the null
        /// sentinel, so the dialog helpers do not touch window locking until something stores a
        /// handle. The ribbon field is still null until Office calls Ribbon_LoadBase.
        /// </summary>
        public RibbonHandler()
        {
            Globals.Ribbon = this;
            Globals.LockedWindowHandle = Globals.NullWindowHandle;
            _targetManagerController = new TargetManagerController();
        }

        /// <summary>
        /// ActivateTabMso selects a tab by its built-in control id.
        /// </summary>
        public void ActivateTab(string controlId)
        {
            ribbon.ActivateTabMso(controlId);
        }

        /// <summary>
        /// Copies the selection context into CurrentState; callers still have to invalidate the
        /// ribbon for the change to show.
        /// </summary>
        public void UpdateState(Context ctx)
        {
            CurrentState.Update(ctx);
        }

        public static string GetResourceText(string resourceName)
        {
            // Looks for the embedded resource whose full manifest name equals resourceName,
            // ignoring case, and returns its whole text. The first match wins and null comes back
            // when nothing matches, so a bare file name finds nothing unless it is the resource's
            // complete manifest name.
            var assembly = Assembly.GetExecutingAssembly();

            var resourceNames = assembly.GetManifestResourceNames();
            for (var i = 0; i < resourceNames.Length; ++i)
            {
                if (string.Compare(resourceName, resourceNames[i], StringComparison.OrdinalIgnoreCase) == 0)
                {
                    using (var resourceReader = new StreamReader(assembly.GetManifestResourceStream(resourceNames[i])))
                    {
                        if (resourceReader != null)
                        {
                            return resourceReader.ReadToEnd();
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Takes over the Tab key command. When the document is attached, Tab inside a top-level
        /// table goes to WordHandler.TabPressed; anywhere else the selection moves one cell to the
        /// right. Setting cancelDefault stops Word's own Tab handling. When the document is not
        /// attached, Word handles Tab as usual.
        /// </summary>
        public void TabPressed(IRibbonControl ctrl, ref bool cancelDefault)
        {
            if (DocManager.Active.IsAttached)
            {
                var sel = FSTools.GetCurrentSelection();
                // Tables[1] is the first table in the selection's range. Only when its
                // NestingLevel is 1 (a table that is not inside another table) is the add-in's own
                // Tab handling used.
                var parentTable = sel.Range.Tables.Count > 0 ? sel.Range.Tables[1] : null;
                if (parentTable != null && parentTable.NestingLevel == 1)
                {
                    WordHandler.TabPressed();
                }
                else
                {
                    sel.MoveRight(WdUnits.wdCell, 1, WdMovementType.wdMove);
                }
                cancelDefault = true;
            }
            else
                cancelDefault = false;
        }

        public void Ribbon_LoadBase(IRibbonUI ribbonUI)
        {
            // The ribbon must be stored before InitFSPro runs, because TranslateRibbon and
            // InitUpdates call methods on it.
            ribbon = ribbonUI;
            try
            {
                InitFSPro();
            }
            catch (Exception ex)
            {
                // Init errors are reported instead of thrown, so the ribbon still loads even when
                // setup partly fails.
                Globals.HandleError("Init FSPro", ex);
            }
        }

        public void InvalidateControl(string controlName)
        {
            ribbon.InvalidateControl(controlName);
        }

        /// <summary>
        /// Runs the attach steps in a fixed order: an embedded-document check, a short path that
        /// only refreshes the ribbon when already attached, the license check, the read-only check,
        /// an optional legacy prompt, then attach, spelling, legacy conversion and finalization.
        /// Screen updating is turned off only for an explicit attach, and the finally block turns
        /// it back on under the same condition.
        /// </summary>
        private void AttachFSPro(bool explicitAttach)
        {
            if (Globals.CheckEmbeddedAndReport()) return;

            if (DocManager.Active.IsAttached)
            {
                ApplyRibbonMode();
                return;
            }
            try
            {
                LicenseHelper.CheckLicense();
                if (!LicenseHelper.IsValid)
                {
                    // With an invalid license the state is set to detached and nothing else
                    // happens here.
                    CurrentState.IsAttached = false;
                    return;
                }
                if (explicitAttach)
                    Globals.Application.ScreenUpdating = false;

                // The message is passed on for IsReadonly to use. When it returns true, the ribbon
                // is marked detached and the document is left alone.
                if (DocManager.Active.IsReadonly(DlgMessages.MustNotBeReadonlyAttach))
                {
                    CurrentState.IsAttached = false;
                    return;
                }

                if (DocManager.Active.IsLegacyVersion)
                {
                    // If the user declines to update a legacy document, the method returns without
                    // attaching and without changing CurrentState.IsAttached.
                    if (!DocManager.Active.ShouldUpdateLegacy())
                        return;
                }
                DocManager.Active.AttachToDoc(false);
                FSTools.setSpellingLanguage();
                // Legacy conversion runs after AttachToDoc and spelling setup but before
                // FinalizeAttachment.
                if (DocManager.Active.IsLegacyVersion)
                    DocManager.Active.ConvertDocument();
                DocManager.Active.FinalizeAttachment();

                // The state copies the document's real attach flag, so a failed AttachToDoc leaves
                // the ribbon showing detached.
                CurrentState.IsAttached = DocManager.Active.IsAttached;
            }
            catch (Exception ex)
            {
                Globals.HandleError("Enable FSPro", ex);
            }
            finally
            {
                // Restores screen updating only when this call turned it off, then forces a
                // refresh so the attached document repaints.
                if (explicitAttach)
                {
                    Globals.Application.ScreenUpdating = true;
                    Globals.Application.ScreenRefresh();
                }
            }
        }

        public IPictureDisp GetImage(string imageId)
        {
            // Returns the image named by the ribbon XML through ImageHelper.
            return ImageHelper.GetImage(imageId);
        }
        public IPictureDisp GetSelectedFontSetImage(IRibbonControl ctrl)
        {
            // The control Tag holds the menu slot index and must parse as an int, or int.Parse
            // throws. The slot that matches the active font set's position gets the blue checkbox.
            // When the active set is not in the list (IndexOf returns -1), slot 0 gets it. For
            // example, with the active set at index 2, only the control tagged "2" shows the
            // checkbox.
            var tag = int.Parse(ctrl.Tag);
            var index = CurrentState.CustomFontSets.IndexOf(CurrentState.ActiveFontSet);

            string imageName = (index < 0 && tag == 0) || tag == index ? "checkbox_blue" : null;

            return !string.IsNullOrEmpty(imageName) ? ImageHelper.GetImage(imageName) : null;
        }
        public IPictureDisp GetInfoTypeImage(IRibbonControl ctrl)
        {
            // CurrentInfoTypeImage is set by SetInfoType. When it is empty, the generic unassigned
            // image is used.
            var imageName = !string.IsNullOrEmpty(CurrentState.CurrentInfoTypeImage) ? CurrentState.CurrentInfoTypeImage : "webpage_assign_info";
            return ImageHelper.GetImage(imageName);
        }

        /// <summary>
        /// Control may have Id Like GridCtrl_Bis. This will return the original Id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private string GetEffectiveId(string id)
        {
            string res = id;
            // Strips the 4-character "_Bis" suffix so a duplicate control reuses the original's
            // logic and translation key. For example "GridCtrl_Bis" becomes "GridCtrl"; ids
            // without the suffix are returned as they are.
            if (res.EndsWith("_Bis"))
                res = res.Substring(0, res.Length - 4);
            return res;

        }
        public string GetLabel(IRibbonControl ctrl)
        {
            // The main tab shows the assisted-mode label only when a document is attached in
            // assisted mode; otherwise it shows the normal label.
            if (ctrl.Id == "ribFSProMain")
            {
                var attached = DocManager.Active != null && DocManager.Active.IsAttached;
                var label = attached && CurrentState.IsAssistedMode ? Messages.RibbonLabelAssistedMode : Messages.RibbonLabel;
                return label.Text;
            }
            else
                if (ctrl.Id == "BtnUpdateNow")
                {
                    // The update button shows the translated text set by TranslateRibbon. Every
                    // other control falls through to its own id as its label.
                    return updateText;
                }
                else
                    return ctrl.Id;
        }

        public bool IsUpdateEnabled(IRibbonControl ctrl)
        {
            // Ties the update controls to the updater's global switch.
            return Updater.UpdatesEnabled;
        }

        public bool GetVisible(IRibbonControl ctrl)
        {
            // A control without a Tag is always visible.
            if (ctrl.Tag == null)
            {
                return true;
            }
            // Controls tagged "Assisted" appear only in assisted mode and those tagged "Expert"
            // only outside it. Any other tag leaves the control visible.
            if (ctrl.Tag.Equals("Assisted") || ctrl.Tag.Equals("Expert"))
            {
                return ctrl.Tag.Equals(CurrentState.IsAssistedMode
                    ? "Assisted"
                    : "Expert");
            }
            return true;
        }

        public bool GetBoxAssistedInfoTypeVisibleStatus(IRibbonControl ctrl)
        {
            // Combines the tag rule with assisted mode, so an "Expert"-tagged control never shows
            // here: GetVisible hides it in assisted mode, and outside assisted mode this method
            // returns false.
            if(GetVisible(ctrl))
            {
                return CurrentState.IsAssistedMode;
            }

            return false;
        }

        public bool GetEnable(IRibbonControl ctrl)
        {
            // Two controls have their own rule while attached. BtnBlock__btn needs a map earlier
            // in the document; btnInfoType needs the cached context to be inside a map.
            if (CurrentState.IsAttached && (ctrl.Id == "btnInfoType" || ctrl.Id == "BtnBlock__btn"))
            {
                return ctrl.Id == "BtnBlock__btn" ? DocReader.IsAfterFirstMap() : CurrentState.Context.InMap;
            }

            if (CurrentState.IsAttached && CurrentState.IsAssistedMode)
            {
                // In assisted mode the six info-type block buttons are enabled only once the
                // document contains a map before the selection, the same test used for
                // BtnBlock__btn.
                if (IsAssistedModeInfoTypeCtrl(ctrl))
                {
                    return DocReader.IsAfterFirstMap();
                }
            }

            // Every other control is enabled exactly when a document is attached.
            return CurrentState.IsAttached;
        }

        private static bool IsAssistedModeInfoTypeCtrl(IRibbonControl ctrl)
        {
            // The six assisted-mode info-type buttons. DisableBlockButtons invalidates the same
            // ids, so the two lists must be kept in step.
            return ctrl.Id == "BtnPrinciple__btn"
                   || ctrl.Id == "BtnProcess__btn"
                   || ctrl.Id == "BtnProcedure__btn"
                   || ctrl.Id == "BtnConcept__btn"
                   || ctrl.Id == "BtnStructure__btn"
                   || ctrl.Id == "BtnFact__btn";
        }

        public bool GetGroupTableEnable(IRibbonControl ctrl)
        {
            // Ids are compared after "_Bis" is removed, so duplicate controls share the rule.
            var id = GetEffectiveId(ctrl.Id);
            if (id == "BtnClassicTableDeleteRow" || id == "BtnTableDeleteRow"
                || id == "BtnClassicTableNumberRows" || id == "btnDeleteTable"
                || id == "BtnClassicTableSubHeader" || id == "BtnClassicTableExpandTable"
                || id == "BtnClassicTableAddRow" || id == "BtnClassicTableInsertRow")
            {
                // Row and table editing commands follow CanDeleteTable alone, without checking
                // attachment.
                return CurrentState.CanDeleteTable;
            }
            // All other table controls need an attached document and the context flag
            // EnableTableItems.
            return (DocManager.Active != null && DocManager.Active.IsAttached) ? CurrentState.EnableTableItems : false;
        }

        public bool GetAccessTableItemsVisible(IRibbonControl ctrl)
        {
            // Access-table items show only while the cached context is inside a block.
            return CurrentState.Context.InBlock;
        }
        public bool GetEnableMode(IRibbonControl ctrl)
        {
            var attached = DocManager.Active != null && DocManager.Active.IsAttached;
            if (ctrl.Id == "BtnEnableExpertMode")
            {
                // When detached, both mode buttons are enabled. When attached, only the button for
                // the other mode is enabled, so choosing the current mode again is not offered.
                return !attached || CurrentState.IsAssistedMode; // Dont enable for the current if attached as expert user.
            }
            if (ctrl.Id == "BtnEnableAssistedMode")
            {
                return !attached || !CurrentState.IsAssistedMode; // Dont enable for the current if attached as assisted user.
            }
            if (ctrl.Id == "BtnRemoveFSPro")
            {
                // Remove is offered only while attached; any id not handled above is disabled.
                return attached;
            }
            return false;
        }

        public bool GetAttachMenuEnabled(IRibbonControl ctrl)
        {
            // The attach menu follows MnuFSProQSEnable, which SetHasDocuments sets from whether
            // documents are open.
            return CurrentState.MnuFSProQSEnable;
        }

        public bool GetItemPressed(IRibbonControl ctrl)
        {
            if (ctrl.Id == "BtnShowOutline")
            {
                // The outline toggle counts as pressed only when the pane exists and is visible.
                return DocManager.Active != null && DocManager.Active.Pane.IsInitialized && DocManager.Active.Pane.Visible;
            }
            if (ctrl.Id == "BtnBullets")
            {
                // Bullet and numbering states are cached by SetBulletButtons; every other toggle
                // reads as not pressed.
                return CurrentState.BtnBulletsChecked;
            }

            if (ctrl.Id == "BtnOrderedList")
            {
                return CurrentState.BtnOrderedListChecked;
            }

            return false;
        }

        public string GetUpdateNowLabel(IRibbonControl ctrl)
        {
            // Shows the button text followed by the updater message in parentheses.
            return string.Format("{0} ({1})", updateText, updateMsg);
        }

        public string GetTranslatedLabel(IRibbonControl ctrl)
        {
            // Looks up "Toolbar.<id>" with "_Bis" removed, falling back to an empty string. For
            // example "BtnMap_Bis" reads the key "Toolbar.BtnMap".
            var label = string.Format("Toolbar.{0}",GetEffectiveId(ctrl.Id));
            return TranslationHelper.GetTranslation(label, string.Empty);
        }

        public string GetTranslatedScreentip(IRibbonControl ctrl)
        {
            // Unlike the label, screentip and supertip keys use the raw id, so a "_Bis" control
            // needs its own ".ScreenTip" and ".SuperTip" entries.
            var screenTip = string.Format("Toolbar.{0}.ScreenTip", ctrl.Id);
            return TranslationHelper.GetTranslation(screenTip, string.Empty);
        }

        public string GetTranslatedSupertip(IRibbonControl ctrl)
        {
            var superTip = string.Format("Toolbar.{0}.SuperTip", ctrl.Id);
            return TranslationHelper.GetTranslation(superTip, string.Empty);
        }

        public void OnModeSelectionChange(IRibbonControl ctrl)
        {
            // The mode is set before attaching so that the attach and the ribbon refresh both see
            // it. When the document is already attached, AttachFSPro only reapplies the ribbon
            // mode. The mode stays changed even if attaching fails.
            CurrentState.IsAssistedMode = ctrl.Id == "BtnEnableAssistedMode";
            try
            {
                AttachToDocument(true);
                ribbon.Invalidate();
            }
            catch (Exception ex)
            {
                Globals.HandleError(string.Format("Attaching {0} mode", CurrentState.IsAssistedMode ? "Assisted" : "Expert"), ex);
            }
        }
        

        private void AttachToDocument(bool explicitAttach)
        {
            // In the shortcut-registration mode only the keyboard shortcuts are registered and no
            // document is attached. This method is also the AttachDocument callback that
            // ExecuteGuardedAction passes to the guard when ImplicitAttach is on.
            if (ShortcutKeys.WriteOnly)
            {
                ShortcutKeys.RegisterShortcuts();
            }
            else
                AttachFSPro(explicitAttach);
        }




        public void BtnRemoveFSPro_Click(IRibbonControl ctrl)
        {
            // Detaches the document, recalculates the attached flag and font set through
            // ApplyRibbonMode, then makes Office re-query every control.
            DocManager.Active.Detach();
            ApplyRibbonMode();
            ribbon.Invalidate();
        }

        /// <summary>
        /// Releases the window lock so the popup can paint, shows it, and then locks the stored
        /// handle again. The return value is the dialog's result; callers read what the user
        /// entered through UI.GetLastUserInput afterwards.
        /// </summary>
        private bool UnlockWindowAndLaunchUI(PopupName popupName, object param = null)
        {
            // restore window
            if (Globals.LockedWindowHandle != Globals.NullWindowHandle)
                LockWindowUpdate(Globals.NullWindowHandle);

            bool result = UI.LaunchUI(popupName, Globals.LimitedValidation, param);

            // lock window
            if (Globals.LockedWindowHandle != Globals.NullWindowHandle)
                LockWindowUpdate(Globals.LockedWindowHandle);

            return result;
        }

        private bool LaunchPublisher(bool advancedTemplate)
        {
            // restore window
            if (Globals.LockedWindowHandle != Globals.NullWindowHandle)
                LockWindowUpdate(Globals.NullWindowHandle);

            // Only the file name without its extension is passed to the publisher. For example
            // "Manual.docx" becomes "Manual".
            var docName = Globals.GetActiveDocument().Name;

            if (!String.IsNullOrEmpty(docName))
            {
                docName = Path.GetFileNameWithoutExtension(docName);
            }
            // The publisher also receives the active document's target manager and filter.
            bool result = UI.LaunchPublisher(advancedTemplate, docName, DocManager.Active.TargetManager, DocManager.Active.TargetFilter);

            // lock window
            if (Globals.LockedWindowHandle != Globals.NullWindowHandle)
                LockWindowUpdate(Globals.LockedWindowHandle);

            return result;
        }

        /// <summary>
        /// Same unlock, show, relock pattern for dialogs. An optional callback lets the dialog call
        /// back into this class, as BtnStyleSets_Click does for built-in style checks.
        /// </summary>
        private bool UnlockWindowAndLaunchUI(DialogName dialogName, Func<object, object> callBackFunc = null)
        {
            // restore window
            if (Globals.LockedWindowHandle != Globals.NullWindowHandle)
                LockWindowUpdate(Globals.NullWindowHandle);

            var res = false;

            if (callBackFunc != null)
            {
                res = UI.LaunchUI(dialogName, callBackFunc);
            }
            else
            {
                res = UI.LaunchUI(dialogName);
            }

            // lock window
            if (Globals.LockedWindowHandle != Globals.NullWindowHandle)
                LockWindowUpdate(Globals.LockedWindowHandle);

            return res;
        }

        /// <summary>
        /// Installed as DialogMsg.showMsg in InitFSPro, so shared message boxes go through it. The
        /// icon is converted by member name, so every DialogMsg.IconType name must also exist in
        /// MessageBoxImage or Enum.Parse throws. Buttons and result are cast by number, so those
        /// enums must share values with MessageBoxButton and MessageBoxResult.
        /// </summary>
        private static DialogMsg.DialogResult ShowMessageBox(
            string text, string caption, DialogMsg.ButtonType b, DialogMsg.IconType i)
        {
            // restore window
            if (Globals.LockedWindowHandle != Globals.NullWindowHandle)
                LockWindowUpdate(Globals.NullWindowHandle);

            var image = (MessageBoxImage)Enum.Parse(typeof(MessageBoxImage), i.ToString());
            // A hidden-from-taskbar WPF window owned by Word serves as owner, so the box appears
            // above Word.
            var owner = new System.Windows.Window { ShowInTaskbar = false };
            owner.SetWordOwner();
            var result = (DialogMsg.DialogResult)MessageBox.Show(owner, text, caption, (MessageBoxButton)b, image);

            // lock window
            if (Globals.LockedWindowHandle != Globals.NullWindowHandle)
                LockWindowUpdate(Globals.LockedWindowHandle);

            return result;
        }

        private bool ExecuteGuardedAction(string actionName, GuardedAction action,
            bool allowUndo = true, bool showProgress = false, bool rebuildOutline = false)
        {
            // Every guarded edit in this class passes through here. Defaults are undo on, no
            // progress display and no outline rebuild; the attach callback is given only when
            // ImplicitAttach is set. The guard's result is returned unchanged.
            return ExecutionGuard.Instance.ExecuteGuardedAction(actionName, action,
                ImplicitAttach ? new AttachDocument(AttachToDocument) : null, allowUndo, showProgress, rebuildOutline);
        }

        private Process ShowProgressBar(string message, int pageCount)
        {
            // Launches the progress window only when the document has more pages than pageCount;
            // otherwise null is returned.
            if (DocContinuer.getPageCount() > pageCount)
                return ShowProgressBar(message);
            return null;
        }

        private Process ShowProgressBar(string message)
        {
            // Starts the external progress program from the program-files folder. Its arguments
            // are the current process's main window handle followed by the quoted message.
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.CreateNoWindow = false;
            startInfo.UseShellExecute = false;

            var location = StoreRegistry.FolderOf(StoreLocation.ProgFiles);
            startInfo.FileName = Path.Combine(location, "FsproProgressBar.exe");

            var fspro = Process.GetCurrentProcess().MainWindowHandle;
            var word = GetAncestor(fspro, GetAncestorFlags.GetParent);

            startInfo.Arguments = string.Format("{0} \"{1}\"", fspro, message);
            return Process.Start(startInfo);
        }

        private void CloseProgressBar()
        {
            // Kills the helper process if one is stored and clears the field; when the field is
            // null only the assignment runs.
            _progressBar?.Kill();
            _progressBar = null;
        }

        public void BtnWizard_Click(IRibbonControl ctrl)
        {
            ExecuteGuardedAction("Template Manager Click", () =>
            {
                // Captures the end of the current selection before the dialog, and selects it
                // again after the template is inserted.
                var insertionRange = Globals.Application.Selection.CollapseToEnd().Range;

                // Cancelling the template dialog returns without inserting anything.
                if (!UnlockWindowAndLaunchUI(DialogName.Templates))
                	return;

                Store.UIData.Wizard s = UI.GetLastUserInput<Store.UIData.Wizard>();
                Elements.Template.Insert(s.SelectedItem);
                insertionRange.Select();
            });
        }

        public void BtnAttachFsPro_Click(IRibbonControl ctrl)
        {
            ExecuteGuardedAction("Attach FSPRO2020 Click", () =>
            {
            });
        }

        public string GetLanguages(IRibbonControl ctrl)
        {
            // On the first call the buttons are built from the available languages. On later calls
            // only each button's selected mark is updated before the menu XML is produced again.
            if (LanguageButtons == null)
            {
                LanguageButtons = ButtonItem.FromList(TranslationHelper.AvailableLanguagesAsInfo());
            }
            else
            {
                foreach (var btn in LanguageButtons)
                {
                    btn.UpdateSelected();
                }
            }
            return ItemBuilder.BuildMenu(LanguageButtons);
        }

        public string GetLanguagesNew(IRibbonControl ctrl)
        {
            if (LanguageButtons == null)
            {
                // Builds the language buttons from the stored translation sets, skipping "ja".
                // Each image key is "settings-language-" plus the mapped code in lower case.
                var languages = StoreHelper.SpecialNames<TranslationStore>();

                var buttons = new List<ButtonItem>();
                foreach (var language in languages)
                {
                    if (language == "ja")
                        continue;


                    var translations = StoreHelper.Read<TranslationStore>(language);
                    ButtonItem button = new ButtonItem(new TranslationInfo(translations));
                    button.Image = "settings-language-" + GetMappedLanguageCode(language).ToLower();
                    buttons.Add(button);
                }
                LanguageButtons = buttons.ToArray();
            }
            return ItemBuilder.BuildMenu(LanguageButtons);
        }

        private string GetMappedLanguageCode(string code)
        {
            // Returns the code unchanged when it has no entry in _languageImageMap.
            if (_languageImageMap.ContainsKey(code) == false)
                return code;
            return _languageImageMap[code];
        }

        public string GetCurrentLanguageImageKey()
        {
            // Image key of the current language, built the same way as the menu button images.
            return "settings-language-" + GetMappedLanguageCode(TranslationHelper.Current.Code).ToLower();
        }

        internal void BtnAddOversizedTable_Click(IRibbonControl ctrl)
        {
            CreateTable<OversizeCol>();
        }

        public void OnLanguageChangeClicked(IRibbonControl ctrl)
        {
            // The menu button's id is the language code. Clicking the current language does
            // nothing, and an id that is not an available code makes First throw.
            if (ctrl.Id == TranslationHelper.Current.Code)
                return;
            var language = TranslationHelper.AvailableLanguages().First(x => x.Code == ctrl.Id);
            // Order: switch the translation language, store the code in settings, reset spelling
            // language, save settings, then retranslate the ribbon captions.
            TranslationHelper.SetLanguage(language);
            Globals.Settings.Language = language.Code;
            FSTools.setSpellingLanguage();
            StoreHelper.Save(Globals.Settings);
            TranslateRibbon();
        }

        public string GetDynamicMenu(List<string> items, string idPrefix, string actionName, string imageName)
        {
            // Builds a menu with one button per item. Ids are idPrefix plus the position and tags
            // are the position as text. For example items "A","B" with prefix "Map_" give ids
            // Map_0 and Map_1 with tags "0" and "1", all sharing one callback and image.
            var buttonsList = new List<ButtonItem>();
            var count = 0;
            foreach (var item in items)
            {
                buttonsList.Add(new ButtonItem()
                {
                    Id = idPrefix + count,
                    Label = item,
                    Tag = count.ToString(),
                    OnActionCallBack = actionName,
                    Image = imageName
                });
                count++;
            }
            return ItemBuilder.BuildMenu(buttonsList.ToArray());
        }

        public string GetInfoTypesContent(IRibbonControl ctrl)
        {
            var names = EnumTranslator.GetEnumTexts<InfoType>();
            // One button per InfoType value, Undefined included. The id is the enum member name so
            // btnInfoTypeSelected can parse it back, and the image is "it_" plus the lower-cased
            // name.
            var buttons = Enum.GetValues(typeof(InfoType)).Cast<InfoType>().Select(f => new ButtonItem()
            {
                Id = f.ToString(),
                Label = EnumTranslator.Convert(f),
                OnActionCallBack = "btnInfoTypeSelected",
                Image = "it_" + f.ToString().ToLower()
            }).ToArray();
            return ItemBuilder.BuildMenu(buttons);
        }

        public void btnInsertPicture_Click(IRibbonControl ctrl)
        {
            // The in-block check runs in its own guarded action. If the guard does not run it,
            // isInBlock stays false and the user sees the cannot-insert message.
            var isInBlock = false;
            ExecuteGuardedAction("Insert Picture: ", () =>
            {
                var rng = FSTools.GetCurrentSelectionsRange();
                isInBlock = Block.IsInBlock(rng);
            });
            if (!isInBlock)
            {
                DlgMessages.CantInsertPicture.Show();
                return;
            }

            // The file dialog is shown outside any guarded action, and the selection is read again
            // inside the second action, at the moment of insertion.
            var dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = ImgHelper.GetFilters();
            if (dlg.ShowDialog() == true)
            {
                ExecuteGuardedAction("Insert Picture: ", () =>
                {
                    var picturePath = dlg.FileName;
                    var rng = FSTools.GetCurrentSelectionsRange();
                    Elements.Picture.Insert(rng, picturePath);
                });

            }
        }

       

        public void btnInsertVideo_Click(IRibbonControl ctrl)
        {
            // Same three steps as picture insertion: a guarded in-block check, a dialog outside
            // the guard, then a guarded insert.
            var isInBlock = false;
            ExecuteGuardedAction("Insert Video: ", () =>
            {
                var rng = FSTools.GetCurrentSelectionsRange();
                isInBlock = Block.IsInBlock(rng);
            });
            if (!isInBlock)
            {
                DlgMessages.CantInsertVideo.Show();
                return;
            }

            var vmInsertWebVideo = new InsertWebVideoViewModel();
            var wndInsertWebVideo = new InsertWebVideoWindow() { DataContext = vmInsertWebVideo };
            var res = wndInsertWebVideo.ShowDialog();
            // A closed or cancelled window (null or false) stops the insertion.
            if (!res.HasValue || !res.Value)
                return;

            ExecuteGuardedAction("Insert Video: ", () =>
            {
                var url = (wndInsertWebVideo.DataContext as InsertWebVideoViewModel).Url;
                Range insertionRange = FSTools.GetCurrentSelectionsRange();
                Video.Insert(insertionRange, url);
            });
        }

        public void BtnMap_Click(IRibbonControl ctrl)
        {
            // Creates an untyped map with no creation info and no reusable source.
            ExecuteGuardedAction("Create Map", () => Map.CreateNew(null, null, InfoType.Undefined));
        }

        private static string GetReusableFilePath(ReusableItemType reusableItemType, string reusableItemName,
            string customPath)
        {
            // The folder is either the default folder for the item type or customPath. If no file
            // of that name exists there, a fresh path comes from GetReusablePath.
            var path = string.IsNullOrEmpty(customPath) ? SettingsManager.GetPathIfFileExists(reusableItemType, reusableItemName) : SettingsManager.GetPathIfFileExists(customPath, reusableItemName);
            if (string.IsNullOrEmpty(path))
                path = string.IsNullOrEmpty(customPath) ? SettingsManager.GetReusablePath(reusableItemType, reusableItemName) : SettingsManager.GetReusablePath(customPath, reusableItemName);
            else
            {
                var msg = "A reusable " + reusableItemType + " with this name already exists. Do you want to overwrite it?";
                var res = ShowMessageBox(msg, "FS Pro", DialogMsg.ButtonType.YesNo, DialogMsg.IconType.Question);
                // When the file exists the user is asked whether to overwrite. Yes keeps the
                // existing path. No calls GetReusablePath, the same call used when no file exists.
                path = res == DialogMsg.DialogResult.Yes ? path : string.IsNullOrEmpty(customPath) ? SettingsManager.GetReusablePath(reusableItemType, reusableItemName) : SettingsManager.GetReusablePath(customPath, reusableItemName);
            }
            return path;
        } 

        public void btnDeleteMap_Click(IRibbonControl ctrl)
        {
            ExecuteGuardedAction("Delete Map", () =>
            {
                // Finds the map that contains the selection by its title style; null means the
                // selection is not in a map.
                var rng = Map.GetMapRangeFromSelection(StyleNames.MapTitle);
                if (rng == null)
                {
                    DlgMessages.MapCannotBeDeletedDueToRange.Show();

                }
                else
                {
                    // delete empty lines in the map
                    try
                    {
                        // When the paragraph after the map holds only a page break and a paragraph
                        // mark ("\f\r"), the range is extended over it so it is deleted too. Any
                        // failure here, such as having no next paragraph, is ignored and only the
                        // map itself is deleted.
                        var afterMap = rng.Next(WdUnits.wdParagraph);
                        if (afterMap.Text == "\f\r")
                            rng.MoveEnd(WdUnits.wdParagraph);
                    }
                    catch
                    {
                    }
                    DocManager.DeleteAndUpdate(rng, Headings.MapTitle);
                    // Deleting a map can change whether a map lies before the selection, so the
                    // block buttons are re-queried.
                    DisableBlockButtons();
                }
            });
        }

        public void btnInsertPageBreak_Click(IRibbonControl ctrl)
        {
            ExecuteGuardedAction("On InsertPageBreak:", () =>
            {
                FSTools.InsertPageBreak();
            });
        }

        public void btnManageMaps_Click(IRibbonControl ctrl)
        {
            // Opens the reusable item manager for the type and then reloads that ribbon list,
            // whatever the user did in the manager.
            UI.LaunchReusableItemManager(ReusableItemType.Map);
            RefreshReusableMapItems();
        }

        public void btnManageSections_Click(IRibbonControl ctrl)
        {
            UI.LaunchReusableItemManager(ReusableItemType.Section);
            RefreshReusableSectionItems();
        }

        public void btnManageChapters_Click(IRibbonControl ctrl)
        {
            UI.LaunchReusableItemManager(ReusableItemType.Chapter);
            RefreshReusableChapterItems();
        }

        public void btnManageParts_Click(IRibbonControl ctrl)
        {
            UI.LaunchReusableItemManager(ReusableItemType.Part);
            RefreshReusablePartItems();
        }

        public void BtnOversizedBlock_Click(IRibbonControl ctrl)
        {
            // First runs the normal CreateBlock as its own guarded action, then a second guarded
            // action inserts the oversized block at the collapsed end of the current selection.
            CreateBlock();
            ExecuteGuardedAction("Create Oversized Block", () =>
            {
                var sel = FSTools.GetCurrentSelection();
                if (sel != null)
                {
                    var rng = sel.Range;
                    Range insertionRange = rng.CollapseToEnd();
                    Block.CreateOversizedBlock(insertionRange);
                    Globals.Application.ScreenRefresh();
                }
            });
        }

        public void CreateBlock()
        {
            // Finds where the new block goes. If the selection is not on a block line, the block
            // goes at the end of the selection's first paragraph. If it is on a block line, the
            // selection moves up one paragraph and the block goes at the end of that paragraph.
            // Hidden text is included so range positions count hidden characters.
            ExecuteGuardedAction("Create Block", () =>
            {
                var sel = FSTools.GetCurrentSelection();
                var rng = sel.Range;
                rng.TextRetrievalMode.IncludeHiddenText = true;

                if (rng.IsOfStyle(StyleNames.BlockLine) == false && rng.IsOfStyle(StyleNames.BlockLineContinued) == false)
                {
                   rng = rng.Paragraphs[1].Range;
                   rng.CollapseToEnd();
                }
                else
                {
                    sel.Move(WdUnits.wdParagraph, -1);
                    rng = sel.Range.Paragraphs[1].Range.CollapseToEnd();
                }
                rng.TextRetrievalMode.IncludeHiddenText = true;
                Block.CreateNew(false, rng);
                Globals.Application.ScreenRefresh();
                // After creating the block the screen is refreshed and the target filter is
                // applied again.
                DocManager.Active.TargetFilter.ApplyFilter(false);
            });
        }

        public void BtnBlock_Click(IRibbonControl ctrl)
        {
            CreateBlock();
        }

        public void BtnOverviewMap_Click()
        {
            // Builds an overview map with translated map and block titles, an introduction block
            // and a TSP table at section level.
            var overviewMapInfoToInsert = new OverviewMapInfo();

            overviewMapInfoToInsert.TitleOfMap = Translations.Overview.Text;
            overviewMapInfoToInsert.TitleOfBlock = Translations.Introduction.Text;
            overviewMapInfoToInsert.InsertMap = true;
            overviewMapInfoToInsert.InsertBlock = true;
            overviewMapInfoToInsert.AddTSPTable = true;
            overviewMapInfoToInsert.TitleLevel = TitleLevel.Section;

            // When the selection's first paragraph already has a publication, part, chapter or
            // section title style, no new title is made, and the map goes under that existing
            // title.
            if (FSTools.GetCurrentSelection().Paragraphs.Count > 0)
            {

                var style = FSTools.GetCurrentSelection().Paragraphs[1].GetStyleName();

                bool canInsertable = style == StyleNames.PublicationTitle.Name ||
                                     style == StyleNames.PartTitle ||
                                     style == StyleNames.ChapterTitle.Name || style == StyleNames.SectionTitle.Name;

                if (canInsertable)
                {
                    overviewMapInfoToInsert.CreateOverviewMapTitle = false;
                }
            }



            // Only the insertion runs inside the guard; the style check above runs outside it.
            ExecuteGuardedAction("Overview Map", () => OverviewMap.InsertOverviewMap(overviewMapInfoToInsert));



        }

        public void btnNewBlockLine_Click(IRibbonControl ctrl)
        {
            ExecuteGuardedAction("New Block Line", () =>
            {

                var sel = FSTools.GetCurrentSelection();
                // Inside a Word table or content table, a paragraph is added after the first table
                // in the selection and given the block line style, so the new line lands outside
                // the table. Elsewhere the selection's own paragraphs take the style.
                if (FSTools.IsInWordTable(sel.Range) || FSTools.IsInContentTable(sel.Range))
                {
                    Range selection = sel.Range;
                    Range tableRange = selection.Tables[1].Range;
                    tableRange.CollapseToEnd();
                    tableRange.InsertParagraphAfter();
                    tableRange.CollapseToStart();
                    tableRange.SetStyle(DocManager.Active.Styles.BlockLine);
                }
                else
                    sel.Range.SetStyle(DocManager.Active.Styles.BlockLine);

            });
        }
        private void CleanContinueAll(Range rng, string path)
        {
            // Does nothing unless the saved range holds continued block lines.
            if (!Block.IsContainBlockLineContinued(rng))
                return;

            // Opens the saved fragment in a hidden new document, removes all continue markers
            // there, and exports it back over the same path.
            Document fragmentDocument = Globals.Application.Documents.Add(Visible: false);
            try
            {
                Range fragmentDocRange = fragmentDocument.Range();

                fragmentDocRange.ImportFragment(path, false);

                DocContinuer.RemoveContinueAll(fragmentDocRange);
                Range returnedRng = fragmentDocument.Range();
                returnedRng.ExportFragment(path, WdSaveFormat.wdFormatDocumentDefault);

                Globals.Application.System.Cursor = WdCursorType.wdCursorWait;

                // The file is rewritten from the hidden document, so the reusable-type property is
                // added again here. Errors are logged, and the hidden document is closed without
                // saving in every case.
                AddReusableUnitMetadata(path, ReusableItemType.Block);
            }
            catch (Exception exc)
            {
                LogHelper.Error("CleanContinueAll", exc, true);

            }
            finally
            {
                fragmentDocument.Close(false);
            }
        }

        public void btnDeleteBlock_Click(IRibbonControl ctrl)
        {
            ExecuteGuardedAction("Delete Block", () =>
            {
                // The selection range is kept so that, after the block is deleted, the cursor can
                // be put at its start.
                Range oldrng = FSTools.GetCurrentSelectionsRange();

                // A null range means the selection is not inside a block; the user is told and
                // nothing is deleted.
                var rng = Block.GetBlockRangeFromSelection();
                if (rng == null)
                {
                    DlgMessages.NotInRange.Show();
                    return;
                }

                else
                {
                    Block.Delete(rng);
                    oldrng.CollapseToStart().Select();
                }
            });
        }

        public void BtnPrincipleMap_Click(IRibbonControl ctrl)
        {
            // Each map button creates a map tagged with its info type through
            // CreateMapForInfoType.
            CreateMapForInfoType(InfoType.Principle);
        }

        public void BtnProcessMap_Click(IRibbonControl ctrl)
        {
            CreateMapForInfoType(InfoType.Process);
        }

        public void BtnProcedureMap_Click(IRibbonControl ctrl)
        {
            CreateMapForInfoType(InfoType.Procedure);
        }

        public void BtnConceptMap_Click(IRibbonControl ctrl)
        {
            CreateMapForInfoType(InfoType.Concept);
        }

        public void BtnStructureMap_Click(IRibbonControl ctrl)
        {
            CreateMapForInfoType(InfoType.Structure);
        }

        public void BtnFactMap_Click(IRibbonControl ctrl)
        {
            // Creates a Fact map, then tags whatever element holds the selection with Fact through
            // btnInfoTypeSelectedImpl.
            CreateMapForInfoType(InfoType.Fact);
            btnInfoTypeSelectedImpl(InfoType.Fact);
        }

        public void CreateBlockForInfoType(InfoType it)
        {
            // Creates a block tagged with the given info type at the selection, then updates the
            // info-type button image.
            ExecuteGuardedAction("Create Block with InfoType " + it.ToString(), () =>
            {
                var sel = FSTools.GetCurrentSelection();
                var rng = sel.Range;
                rng.TextRetrievalMode.IncludeHiddenText = true;
                Block.CreateNew(false, rng, it);
                SelectInfoType(it);


            });
        }
        public void CreateMapForInfoType(InfoType it)
        {
            ExecuteGuardedAction("Create Map with InfoType" + it.ToString(), () =>
            {
                Map.CreateNew(null, null, it);
                var lbl = Map.GetCurrentMapsLabel();
                // If the new map has no label paragraph, the ribbon image is left unchanged.
                if (lbl == null)
                    return;

                SelectInfoType(it);
            });
        }

        public void BtnPrincipleBlock_Click(IRibbonControl ctrl)
        {
            // Each info-type block button creates the block and then runs a separate guarded
            // action that tags the element at the selection.
            CreateBlockForInfoType(InfoType.Principle);
            btnInfoTypeSelectedImpl(InfoType.Principle);
        }

        public void BtnHeadingsPart_Click(IRibbonControl ctrl)
        {
            ExecuteGuardedAction("Headings - Add part", () =>
            {
                // Inserts only a part title, without the map, block and TSP flags, then moves the
                // cursor to the end of the nearest part title.
                var overviewMapInfoToInsert = new OverviewMapInfo();
                overviewMapInfoToInsert.TitleLevel = TitleLevel.Part;

                OverviewMap.InsertOverviewMap(overviewMapInfoToInsert);
                MoveToTitleEnd(StyleNames.PartTitle);
            });
        }

        public void BtnHeadingsPart_Overview_Click(IRibbonControl ctrl)
        {
            ExecuteGuardedAction("Headings - Add part - overview", () =>
            {
                // Overview variant: part title plus overview map, introduction block and TSP
                // table, with no cursor move afterwards.
                var overviewMapInfoToInsert = new OverviewMapInfo();
                overviewMapInfoToInsert.TitleLevel = TitleLevel.Part;
                overviewMapInfoToInsert.TitleOfMap = Translations.Overview.Text;
                overviewMapInfoToInsert.TitleOfBlock = Translations.Introduction.Text;
                overviewMapInfoToInsert.InsertMap = true;
                overviewMapInfoToInsert.InsertBlock = true;
                overviewMapInfoToInsert.AddTSPTable = true;

                OverviewMap.InsertOverviewMap(overviewMapInfoToInsert);
            });
        }


        public void BtnHeadingsChapter_Click(IRibbonControl ctrl)
        {
            ExecuteGuardedAction("Headings - add chapter", () =>
            {
                // Chapter-level counterpart of BtnHeadingsPart_Click: a title only, then the
                // cursor goes to the end of the nearest chapter title.
                var overviewMapInfoToInsert = new OverviewMapInfo();
                overviewMapInfoToInsert.TitleLevel = TitleLevel.Chapter;

                OverviewMap.InsertOverviewMap(overviewMapInfoToInsert);
                MoveToTitleEnd(StyleNames.ChapterTitle);
            });
        }
        public void BtnHeadingsChapter_Overview_Click(IRibbonControl ctrl)
        {
            ExecuteGuardedAction("Headings - add chapter - overview", () =>
            {
                // Chapter title with overview map, introduction block and TSP table.
                var overviewMapInfoToInsert = new OverviewMapInfo();
                overviewMapInfoToInsert.TitleLevel = TitleLevel.Chapter;
                overviewMapInfoToInsert.TitleOfMap = Translations.Overview.Text;
                overviewMapInfoToInsert.TitleOfBlock = Translations.Introduction.Text;
                overviewMapInfoToInsert.InsertMap = true;
                overviewMapInfoToInsert.InsertBlock = true;
                overviewMapInfoToInsert.AddTSPTable = true;

                OverviewMap.InsertOverviewMap(overviewMapInfoToInsert);
            });
        }

        public void BtnHeadingsSection_Click(IRibbonControl ctrl)
        {
            ExecuteGuardedAction("Headings - add section", () =>
            {
                // Section-level counterpart: a title only, followed by the cursor move to the
                // nearest section title.
                var overviewMapInfoToInsert = new OverviewMapInfo();
                overviewMapInfoToInsert.TitleLevel = TitleLevel.Section;

                OverviewMap.InsertOverviewMap(overviewMapInfoToInsert);

                MoveToTitleEnd(StyleNames.SectionTitle);
            });
        }

        public void BtnHeadingsSection_Overview_Click(IRibbonControl ctrl)
        {
            ExecuteGuardedAction("Headings - add section - overview", () =>
            {
                // Section title with overview map, introduction block and TSP table.
                var overviewMapInfoToInsert = new OverviewMapInfo();
                overviewMapInfoToInsert.TitleLevel = TitleLevel.Section;
                overviewMapInfoToInsert.TitleOfMap = Translations.Overview.Text;
                overviewMapInfoToInsert.TitleOfBlock = Translations.Introduction.Text;
                overviewMapInfoToInsert.InsertMap = true;
                overviewMapInfoToInsert.InsertBlock = true;
                overviewMapInfoToInsert.AddTSPTable = true;

                OverviewMap.InsertOverviewMap(overviewMapInfoToInsert);
            });
        }

        public void BtnProcessBlock_Click(IRibbonControl ctrl)
        {
            // Process, Procedure, Concept, Structure and Fact block buttons follow the same two
            // guarded steps as BtnPrincipleBlock_Click.
            CreateBlockForInfoType(InfoType.Process);
            btnInfoTypeSelectedImpl(InfoType.Process);
        }

        public void BtnProcedureBlock_Click(IRibbonControl ctrl)
        {
            CreateBlockForInfoType(InfoType.Procedure);
            btnInfoTypeSelectedImpl(InfoType.Procedure);
        }

        public void BtnConceptBlock_Click(IRibbonControl ctrl)
        {
            CreateBlockForInfoType(InfoType.Concept);
            btnInfoTypeSelectedImpl(InfoType.Concept);
        }

        public void BtnStructureBlock_Click(IRibbonControl ctrl)
        {
            CreateBlockForInfoType(InfoType.Structure);
            btnInfoTypeSelectedImpl(InfoType.Structure);
        }

        public void BtnFactBlock_Click(IRibbonControl ctrl)
        {
            CreateBlockForInfoType(InfoType.Fact);
            btnInfoTypeSelectedImpl(InfoType.Fact);
        }

        public void btnInfoTypeSelected(IRibbonControl ctrl)
        {
            // The control id must be the exact InfoType member name, as GetInfoTypesContent builds
            // it, or Enum.Parse throws.
            InfoType it = (InfoType)Enum.Parse(typeof(InfoType), ctrl.Id);
            btnInfoTypeSelectedImpl(it);
        }

        public void btnInfoTypeSelectedImpl(InfoType it)
        {
            ExecuteGuardedAction("Set InfoType", () =>
            {
                // Checks, in this order, content table, block and map. The first one that contains
                // the selection's first paragraph is tagged, and the outline is refreshed for
                // block labels or map titles.
                Paragraph par = FSTools.GetCurrentSelectionsRange().GetFirstParagraph();
                if (FSTools.IsInContentTable(par.Range))
                {
                    var tbl = Elements.Table.GetCurrentContentsTable();
                    DocTagger.CheckAndSetType(tbl, it);
                    DocManager.Active.UpdateOutline(Headings.BlockLabel, false);
                }
                else
                    if (Block.IsInBlock(par.Range))
                    {
                        Table tbl = Block.GetParentBlock(par.Range);
                        DocTagger.CheckAndSetType(tbl, it);
                        DocManager.Active.UpdateOutline(Headings.BlockLabel, false);
                    }
                    else
                        if (Map.IsInMap(par.Range))
                        {
                            // Inside a map, the type is set on the map's label paragraph. A map
                            // without a label ends the action with nothing tagged.
                            par = Map.GetCurrentMapsLabel();
                            if (par == null)
                            {
                                return;
                            }
                            DocTagger.CheckAndSetType(par, it);
                            DocManager.Active.UpdateOutline(Headings.MapTitle, false);
                        }
                        else
                        {
                            // When the selection is in none of the three, only a debug line is
                            // written and the ribbon image is not changed.
                            LogHelper.Debug("Infotype button was enabled though it wasnt supposed to be");
                            return;
                        }
                SelectInfoType(it);
            });
        }

        /// <summary>
        /// With no type given, reads it from the surrounding block table or map label; anywhere
        /// else the type is Undefined. A map without a label returns early and leaves the image as
        /// it was.
        /// </summary>
        private void SelectInfoType(InfoType? it = null)
        {
            // determine what infotype this block is..
            if (it == null)
            {
                it = InfoType.Undefined;
                var par = FSTools.GetCurrentSelectionsRange().GetFirstParagraph();

                var isInBlock = false;
                if (Block.IsInBlock(par.Range))
                {
                    Table blockTable = Block.GetCurrentBlocksTable();
                    it = DocTagger.GetInfoType(blockTable);
                }
                else if (Map.IsInMap(par.Range))
                {
                    par = Map.GetCurrentMapsLabel();
                    if (par == null)
                    {
                        return;
                    }
                    it = DocTagger.GetInfoType(par);
                }                
            }
            SetInfoType(it.Value);
        }

        /// <summary>
        /// Undefined shows the generic unassigned image; any other type uses "it_" plus its
        /// lower-cased name, for example Procedure gives "it_procedure", the same key
        /// GetInfoTypesContent uses.
        /// </summary>
        private void SetInfoType(InfoType it)
        {
            if (it == InfoType.Undefined)
            {
                CurrentState.CurrentInfoTypeImage = "webpage_assign_info";
            }
            else
            {
                var idx = Resources.InfoTypes.IndexOf(it);
                CurrentState.CurrentInfoTypeImage = "it_" + it.ToString().ToLower();
            }
            // Only btnInfoType is re-queried, so its image callback picks up the new key.
            ribbon.InvalidateControl("btnInfoType");
        }

        public void customTable_Click(IRibbonControl ctrl)
        {
            // The Tag holds the position in CurrentState.CustomTables; a non-numeric or
            // out-of-range tag throws.
            var tbl = CurrentState.CustomTables.ElementAt(int.Parse(ctrl.Tag));
            CreateCustomTable(tbl);
        }

        #region Create Table

        public void BtnTableManager_Click(IRibbonControl ctrl)
        {
            if (UnlockWindowAndLaunchUI(DialogName.Table))
            {
                var s = UI.GetLastUserInput<Store.UIData.Table>();

                // User-defined tables from the dialog are built from their stored definition;
                // built-in types go through the type switch.
                if (s.SelectedItem.Type == FSProTable.TableType.UserDefined)
                {
                    CreateCustomTable(s.SelectedItem);
                }
                else
                {
                    CreateTable(s.SelectedItem.Type);
                }
            }

            // The custom-table list and both table menus are refreshed whether or not the dialog
            // was confirmed.
            RefreshCustomTableItems();
            InvalidateControl("MnuTable_CustomTables");
            InvalidateControl("MnuTable_StandardTables");
        }


        public void CreateTable(object typeObj)
        {
            // typeObj must be a boxed FSProTable.TableType or the cast throws. Decision and any
            // unlisted type show the not-implemented message instead of a table.
            FSProTable.TableType tbltype = (FSProTable.TableType)typeObj;
            switch (tbltype)
            {
                case FSProTable.TableType.StepAction:
                    CreateTable<StepActionTable>();
                    break;
                case FSProTable.TableType.IfThen:
                    CreateTable<IfThen>();
                    break;
                case FSProTable.TableType.PartFunction:
                    CreateTable<PartFunction>();
                    break;
                case FSProTable.TableType.StageDescription:
                    CreateTable<StageDescription>();
                    break;
                case FSProTable.TableType.WhenThen:
                    CreateTable<WhenThen>();
                    break;
                case FSProTable.TableType.TopicSeePage:
                    CreateTable<TopicSeePage>();
                    break;
                case FSProTable.TableType.Decision:
                    FeatureNotImplyet();
                    break;
                case FSProTable.TableType.TwoColumn:
                    CreateTable<TwoCol>();
                    break;
                case FSProTable.TableType.ThreeColumn:
                    CreateTable<ThreeCol>();
                    break;
                case FSProTable.TableType.FourColumn:
                    CreateTable<FourCol>();
                    break;
                case FSProTable.TableType.FourColumnOversized:
                    CreateTable<OversizeCol>();
                    break;
                case FSProTable.TableType.PartDescription:
                    CreateTable<PartDescription>();
                    break;
                default:
                    FeatureNotImplyet();
                    break;
            }
        }

        public void CreateCustomTable(FSProTable fstbl)
        {
            ExecuteGuardedAction("Create Custom Table", () =>
            {
                // Uses the cached context, not a fresh look at the selection, to require that the
                // cursor is inside a block.
                if (!CurrentState.Context.InBlock)
                {
                    DlgMessages.CantInsertTable.Show();
                    return;
                }
                var tbl = new CustomTable(fstbl);
                TableManager.TableManager.TableCreate(tbl, FSTools.GetCurrentSelectionsRange());
            });
        }

        public void BtnTablePD_Click(IRibbonControl ctrl)
        {
            CreateTable<PartDescription>();
        }

        public void btnClassicDeleteTable_Click(IRibbonControl ctrl)
        {
            ExecuteGuardedAction("Delete Table", () =>
            {
                // Shows the must-be-in-table error when the selection cannot delete a table.
                if (!Elements.Table.CanDeleteTable())
                {
                    FSTools.Error_MustbeinFSProTable();
                    return;
                }
                Elements.Table.DeleteTable();
            });
        }


        public void btnTableUpdateAllTSP_Click(IRibbonControl ctrl)
        {
            ExecuteGuardedAction("On TSP update All", () =>
            {
                UpdateAllTSPTables();
            });
        }

        public void UpdateAllTSPTables()
        {
            //get all TSP tables
            List<Table> tspTables = new List<Table>();
            // Looks only at tables nested directly inside each top-level table of the active
            // document and keeps those tagged as TopicSeePage.
            foreach (Table table in Globals.GetActiveDocument().Tables)
            {
                foreach (Table subTable in table.Tables)
                {
                    if (DocTagger.GetTableType(subTable) == TableType.TopicSeePage)
                    {
                        tspTables.Add(subTable);
                    }
                }
            }


            // Revision tracking is switched off for the updates and restored to its earlier value
            // at the end.
            var trackChange = Globals.Application.ActiveDocument.TrackRevisions;
            //important to do this for TOC update.
            Globals.Application.ActiveDocument.TrackRevisions = false;

            //check what table are too old
            foreach (Table tspTable in tspTables)
            {
                var titleType = TSPTable.GetTableTitleType(tspTable);

                // A TSP table with no stored title type is selected and the user is asked which
                // title level to use.
                if (titleType == null)
                {
                    tspTable.Range.Paragraphs.First.Range.Select();

                    if (UnlockWindowAndLaunchUI(PopupName.TSPOptions))
                        titleType = Globals.UI.GetLastUserInput<UpdateTSPOptions>().TitleType;
                }
                // If the dialog is cancelled or gives no choice, chapter titles are used.
                if (titleType == null)
                {
                    titleType = TitleType.ChapterTitle;
                }
                TSPTable.UpdateTSPTable(tspTable, TSPTable.GetItemInfobyTitle(titleType.Value, tspTable.Range));
            }

            // After updating, the cursor goes to the start of the second row of the first TSP
            // table found.
            if (tspTables.Count >= 1)
            {
                tspTables[0].Rows[2].Range.Paragraphs[1].Range.Select();
                Globals.Application.Selection.CollapseToStart();
            }

            Globals.Application.ActiveDocument.TrackRevisions = trackChange;
        }

        public void btnTableTSP_Click(IRibbonControl ctrl)
        {
            CreateTable<TopicSeePage>("Insert TSP Table");
        }

        public void btnTableUpdateTSP_Click(IRibbonControl ctrl)
        {
            ExecuteGuardedAction("Update TSP", () =>
            {
                // The selection must be inside a TSP table that is not continued; otherwise a
                // message is shown and nothing changes.
                if (!FSTools.IsCurrentSelectionInsideTSPTable())
                {
                    DlgMessages.NotaTSPTable.Show();
                    return;
                }
                if (FSTools.IsTSPTableContinued())
                {
                    DlgMessages.TSPTableContinued.Show();
                    return;
                }

                TitleType? titleType = TitleType.ChapterTitle;
                var sel = FSTools.GetCurrentSelectionsRange();
                // Finds the nearest publication, part, chapter or section title around the
                // selection; its style name becomes the dialog's default choice.
                var r = sel == null
                    ? null
                    : sel.FindNearest(true, false, false, null,
                        StyleNames.PublicationTitle, StyleNames.PartTitle,
                        StyleNames.ChapterTitle, StyleNames.SectionTitle);

                var mainTitle = r?.GetStyleName();

                // The options dialog is skipped once the document setting TSPNotAgain is on, and
                // then chapter titles are used.
                if (!StoreInfo.GetDocSettings().TSPNotAgain)
                {
                    if (!UnlockWindowAndLaunchUI(PopupName.TSPOptions, mainTitle))
                        return;

                    var userInf = UI.GetLastUserInput<UpdateTSPOptions>();

                    var fset = StoreInfo.GetDocSettings();
                    // The document settings are saved only when the user changed the "don't ask
                    // again" choice.
                    if (fset.TSPNotAgain != userInf.NotAgain)
                    {
                        fset.TSPNotAgain = userInf.NotAgain;
                        StoreInfo.SaveDocSettings(fset);
                    }
                    titleType = UI.GetLastUserInput<UpdateTSPOptions>().TitleType;
                }
                TSPTable.Update((TitleType)titleType);
            });
        }

        public void BtnClassicTableSubHeader_Click(IRibbonControl ctrl)
        {
            ExecuteGuardedAction("Apply Table Sub-Header Style", () =>
            {
                // Turns the current table row into a sub-header row.
                Elements.Table.CreateTableSubHeaderRow();
            });
        }

        public void BtnClassicTableDeleteRow_Click(IRibbonControl ctrl)
        {
            ExecuteGuardedAction("Delete Row", () =>
            {
                // Only rows of an add-in table can be deleted; otherwise the standard error is
                // shown.
                if (!Elements.Table.CanDeleteRow())
                {
                    FSTools.Error_MustbeinFSProTable();

                    return;
                }
                Elements.Table.DeleteRow(false);
            });
        }

        public void BtnClassicTableInsertRow1_Click(IRibbonControl ctrl)
        {
            ExecuteGuardedAction("Insert Row", () =>
            {
                // Same check before inserting a row.
                if (!Elements.Table.CanAddRow())
                {
                    FSTools.Error_MustbeinFSProTable();
                    return;
                }
                Elements.Table.AddRow(false);
            });
        }

        public void BtnClassicTableNumberRows_Click(IRibbonControl ctrl)
        {
            ExecuteGuardedAction("Applying Numbering", () =>
            {
                // Numbers the rows of the table at the selection.
                Elements.Table.ApplyRowNumbers(FSTools.GetCurrentSelectionsRange());
            });
        }

        public void BtnClassicTableSA_Click(IRibbonControl ctrl)
        {
            // Step/action tables get row numbers right after they are created; a null result means
            // nothing was created.
            var stbl = CreateTable<StepActionTable>();
            if (stbl != null)
            {
                Elements.Table.ApplyRowNumbers(stbl.Range);
            }
        }

        public void BtnClassicTablePF_Click(IRibbonControl ctrl)
        {
            CreateTable<PartFunction>();
        }

        public void BtnClassicTableSD_Click(IRibbonControl ctrl)
        {
            // Stage/description tables are numbered the same way.
            var stbl = CreateTable<StageDescription>();
            if (stbl != null)
            {
                Elements.Table.ApplyRowNumbers(stbl.Range);
            }
        }

        private Table CreateTable<T>(string actionName = null) where T : FSTable, new()
        {
            Table res = null;
            // The default action name is "Create Table" joined directly to the type name, for
            // example "Create TableIfThen". The method returns null when the guard skipped the
            // action or CanCreateTable refused.
            ExecuteGuardedAction(actionName ?? "Create Table" + typeof(T).Name, () =>
            {
                var tbl = new T();
                if (!CanCreateTable(tbl))
                    return;

                res = TableManager.TableManager.TableCreate(tbl, null);
                FSTools.setSpellingLanguage();
            });
            return res;
        }

        /// <summary>
        /// Restricts the creation of a TSP table inside a contents table.
        /// </summary>
        private bool CanCreateTable(FSTable tbl)
        {
            if (tbl is TopicSeePage)
            {
                var rng = FSTools.GetCurrentSelectionsRange();
                // TSP tables are allowed only when the selection is in a table with nesting level
                // below 2, meaning a table that is not inside another table. A deeper table shows
                // the can't-create message; with no table at all false is returned without a
                // message.
                if (rng.Tables.Count > 0)
                {
                    var tNestingLevel = rng.Tables[1].NestingLevel;
                    if (tNestingLevel < 2)
                        return true;
                    DlgMessages.CantCreateTSPTable.Show();
                }
                return false;
            }
            return true;
        }
        public void BtnClassicTableIT_Click(IRibbonControl ctrl)
        {
            CreateTable<IfThen>();
        }

        public void BtnClassicTableWT_Click(IRibbonControl ctrl)
        {
            CreateTable<WhenThen>();
        }

        public void BtnClassicTable2col_Click(IRibbonControl ctrl)
        {
            CreateTable<TwoCol>();
        }

        public void BtnClassicTable3col_Click(IRibbonControl ctrl)
        {
            CreateTable<ThreeCol>();
        }

        public void BtnClassicTable4col_Click(IRibbonControl ctrl)
        {
            CreateTable<FourCol>();
        }

        public void BtnClassicTable4ColOversized_Click(IRibbonControl ctrl)
        {
            CreateTable<OversizeCol>();
        }


        public void cboFSProStyleList_TextChanged(IRibbonControl ctrl, string text)
        {
            ExecuteGuardedAction("Set Style", () =>
            {
                var s = text;
                // Text that matches a known style name applies that style to the selection.
                var found = StyleNames.All.Where(sty => sty.Name == s);
                if (found.Count() > 0)
                {
                    var sty = found.First();
                    var p = FSTools.GetCurrentSelectionsRange();
                    p.SetStyle(sty);
                }
                else
                {
                    // Any other text creates a four-column oversize table named "NEW STYLE TABLE"
                    // and then sets up the first table in the selection, relying on the selection
                    // being inside the table just created.
                    var fourcolTable = new TorlaRio.FSPro.TableManager.FourColWithOversize();

                    TableHelpers.CreateNewFSTable(fourcolTable, "NEW STYLE TABLE");

                    var p = FSTools.GetCurrentSelectionsRange();

                    var headerBorderWidth = fourcolTable.Border.ThicknessInt;
                    var header = fourcolTable.HeaderOptions;
                    var headerStyle = StyleNames.SectionTitle;

                    var odd = fourcolTable.RowOptions[RowType.Odd];
                    var oddCell = StyleNames.TableText;

                    TableHelpers.SetupFSTable(
                        p.Tables[1], true, headerBorderWidth,
                        header, headerStyle,
                        odd, oddCell, null, null);
                }

            });
        }

        #endregion

        public void SetStyle(StyleName s)
        {
            // Only styles in the current valid list, filled by ReloadStyleItems from the context,
            // can be applied; others produce a message naming the style.
            if (!CurrentState.Styles.Contains(s))
            {
                FSProMessages.StyleNotUsable.Show(Translation.Literal(s.Name));
                return;
            }
            // Reuses the combo-box handler with a null control, then records the style as selected
            // and re-queries the combo box.
            cboFSProStyleList_TextChanged(null, s.Name);
            CurrentState.SelectedStyle = s.Name;
            ribbon.InvalidateControl("cboFSProStyleList");
        }

        public void BtnFSCopy_Click(IRibbonControl ctrl)
        {
            // Puts the element at the selection on the clipboard through ClipboardHelper.
            ClipboardHelper.CopyElementToClipboard();
        }

        public int GetStylesCount(IRibbonControl ctrl)
        {
            return CurrentState.Styles.Count;
        }
        public string GetStylesItemLabel(IRibbonControl ctrl, int index)
        {
            // Title styles get display labels with their heading level. Any name containing
            // "Chapter Title" shows as "h2, Chapter Title", while map titles are matched only at
            // the end of the name.
            var sty = CurrentState.Styles.ElementAt(index);
            if (sty.Name.Contains("Part Title")) return "h1, Part Title";
            if (sty.Name.Contains("Chapter Title")) return "h2, Chapter Title";
            if (sty.Name.Contains("Section Title")) return "h3, Section Title";
            if (sty.Name.EndsWith("Map Title")) return "h4, Map Title";
            return sty.Name;
        }
        public IPictureDisp GetStylesItemImage(IRibbonControl ctrl, int index)
        {
            // Previews come from the document's font set, or "Default" when there is no active
            // document or settings. They are looked up by the display label, not the style name,
            // so labels and preview keys must agree.
            var fontsetName = (DocManager.Active != null && DocManager.Active.Settings != null) ?
                DocManager.Active.Settings.FontSetName : "Default";
            return FontsSetImageController.Instance.GetImage(fontsetName, GetStylesItemLabel(ctrl, index));
        }

        public string GetStylesUpdateSelection(IRibbonControl ctrl)
        {
            // Office gets an empty string instead of null when no style is selected.
            return CurrentState.SelectedStyle ?? string.Empty;
        }
        public int GetCurrentStyleIndex()
        {
            // Returns the position of the selected style in the list. When nothing is selected or
            // the name is not in the list, 0 is returned, so the first entry shows.
            if (CurrentState.SelectedStyle == null) return 0;
            var ndx = 0;
            foreach (var sty in CurrentState.Styles)
            {
                if (sty.Name == CurrentState.SelectedStyle)
                    return ndx;
                ndx++;
            }
            return 0;
        }


        public void BtnTitleNumbering_Click(IRibbonControl ctrl)
        {
            // Runs the numbering dialog and the numbering itself inside one guarded action.
            ExecuteGuardedAction("Title Numbering", ApplyTitleNumbering);
        }

        /// <summary>
        /// Asks which titles to number and how, then numbers them through the document's title
        /// numbering list style (added on first use); with no titles chosen, the numbers go.
        /// </summary>
        private void ApplyTitleNumbering()
        {
            // The headings in use are stored in UIData before the dialog opens, so it can list
            // them.
            Store.UIData.HeadingsInUse = DocManager.ActiveDocument.HeadingsInUse();
            if (!UnlockWindowAndLaunchUI(DialogName.TitleNumbering))
                return;
            var input = UI.GetLastUserInput<Store.UIData.TitleNumbering>();
            var doc = DocManager.ActiveDocument;
            // Reuses the list style with this name if the document has it; otherwise a new list
            // style is added under that name.
            var listStyle = FSTools.GetStyleFromStyleName(TitleNumberingStyleName)
                ?? doc.Styles.Add(TitleNumberingStyleName, WdStyleType.wdStyleTypeList);
            var controller = new TitleNumberController(listStyle);
            // An empty or missing heading choice removes numbering; otherwise numbering is applied
            // over the outline with the chosen type, start value and first-map option.
            if (input.Headings == null || input.Headings.Count == 0)
                controller.ClearNumbering();
            else
                controller.ApplyNumbering(DocManager.Active.Outline, input.Headings, input.NumberType, input.StartAtNumbering, input.AutoNumberFirstMap);
        }

        /// <summary>
        /// Name of the list style that title numbering looks up and creates.
        /// </summary>
        private const string TitleNumberingStyleName = "FSProStyle7";

        /// <summary>
        /// The type of each style of the active document, by name.
        /// </summary>
        public Dictionary<string, FontSet.StyleType> MapBuiltinStyleTypes()
        {
            var map = new Dictionary<string, FontSet.StyleType>();
            var doc = Globals.GetActiveDocument();
            if (doc == null)
                return map;
            var styles = new FSProStyles();
            // Keys are local style names. A later style with the same local name overwrites the
            // earlier entry, and with no active document the map stays empty.
            foreach (Style style in doc.Styles)
                map[style.NameLocal] = styles.GetStyleType(style.Type);
            return map;
        }

        public void BtnBullets_Click(IRibbonControl ctrl, bool isPressed)
        {
            // The pressed flag from Office is ignored; SetBullet decides from the paragraph's
            // current list state.
            SetBullet(isBullet: true);
        }

        public void BtnOrderedList_Click(IRibbonControl ctrl, bool isPressed)
        {
            SetBullet(isBullet: false);
        }

        public void SetBullet(bool isBullet)
        {
            ExecuteGuardedAction("Set Bullet or Numbering", () =>
            {
                var sel = FSTools.GetCurrentSelection();
                var rng = FSTools.GetCurrentSelectionsRange();
                var res = false;

                // The first-level bullet or numbered-list style that will be applied when the
                // paragraph is not already of that kind.
                var newStyle = isBullet ? DocManager.Active.Styles.BulletStyles[StyleNames.BulletText1] : DocManager.Active.Styles.BulletStyles[StyleNames.NumberedList1];

                var lf = rng.ListFormat;
                var lvl = lf.ListLevelNumber;
                var ls = lf.ListString;
                // Since && binds tighter than ||, this reads as: a bullet request on a list
                // paragraph whose list string is "·", or a numbering request on a list paragraph
                // whose list string contains a digit. For example pressing numbering on "1."
                // matches and removes the list, while pressing bullets on "1." does not match and
                // switches the paragraph to bullets.
                var bltOrNumbLevel = isBullet && lvl > 0 && ls == "·" || !isBullet && lvl > 0 && ls.Any(char.IsDigit);
                if (bltOrNumbLevel)
                {
                    // Removing the list restores plain text: table text inside a level table,
                    // block text elsewhere.
                    if (rng.IsInLevelTable())
                        sel.set_Style(DocManager.Active.Styles.TableText);
                    else
                        sel.set_Style(DocManager.Active.Styles.BlockText);
                }
                else
                {
                    sel.set_Style(newStyle);
                }

                // if in QA mode, Word 2013 bug might mean that list was not applied on first try
                // so check and apply again
                if (Core.Constants.InQAMode && isBullet)
                {
                    if (!res)
                    {
                        sel.set_Style(newStyle);
                    }
                }

                // Refreshes the style combo box and the pressed state of both list buttons.
                UpdateStyleDisplay();
                SetBulletButtons();
            });
        }

        public void BtnPromote_Click(IRibbonControl ctrl)
        {
            PromoteDemote(false);
        }

        public void BtnDemote_Click(IRibbonControl ctrl)
        {
            PromoteDemote(true);
        }

        public void PromoteDemote(bool demote)
        {
            ExecuteGuardedAction(demote ? "Demote" : "Promote", () =>
            {
                // map bullet styles to bullet styles
                var map = Globals.LimitedValidation
                    ? (demote
                        ? StyleNames.DemoteBulletsLV
                        : StyleNames.PromoteBulletsLV)
                    : (demote
                        ? StyleNames.DemoteBullets
                        : StyleNames.PromoteBullets);

                var newNamesUsed = new HashSet<string>();
                var newNamesForUs = new HashSet<string>(); // new numbering has same name regardless of LV

                // if custom document template is applied and the selection contains numbered lists, check for new names
                var customTemplateApplied = !Globals.BundledUndo;
                if (customTemplateApplied && Globals.UseNewNumberStyles)
                {
                    // With a custom template and new number styles, the invariant names of the
                    // map's keys are collected so that paragraphs already in those styles are not
                    // looked up again.
                    foreach (var k in map.Keys)
                    {
                        var name = k.InvariantName;
                        newNamesUsed.Add(name);
                    }
                }

                var firstLevel = (Style)null;
                var rng = FSTools.GetCurrentSelectionsRange();
                foreach (Paragraph p in rng.Paragraphs)
                {
                    var s = p.GetStyleName();

                    // if custom doc template, get name from actual list
                    if (customTemplateApplied && Globals.UseNewNumberStyles && !newNamesUsed.Contains(s))
                    {
                        // Other list paragraphs take their name from the style linked to their
                        // level in the list template, so they can be matched against the map.
                        if (p.ListLevel() > 0)
                        {
                            var ndx = p.ListLevel();
                            if (p.Range.ListFormat != null && p.Range.ListFormat.ListTemplate != null)
                                s = p.Range.ListFormat.ListTemplate.ListLevels[ndx].
                                    LinkedStyle;
                        }
                    }

                    if (!demote && (s == StyleNames.BulletText1 || s == StyleNames.NumberedList1))
                    {
                        // Promoting a first-level bullet or number turns it into plain text. The
                        // text style is chosen from the first such paragraph, table text in a
                        // content table and block text elsewhere, and is then reused for every
                        // other one in the selection.
                        if (firstLevel == null)
                        {
                            firstLevel = FSTools.IsInContentTable(p.Range)
                                ? FSProStyles.Current.TableText
                                : FSProStyles.Current.BlockText;
                        }
                        p.SetStyle(firstLevel);
                    }
                    else
                    {
                        // Other paragraphs move to the mapped style; a style with no entry in the
                        // map is left as it is.
                        foreach (var kvp in map)
                        {
                            if (s == kvp.Key)
                            {
                                var sty = FSTools.GetStyleFromStyleName(kvp.Value.Name);
                                p.SetStyle(sty);
                                break;
                            }
                        }
                    }
                }
                UpdateStyleDisplay();
                // The list buttons are refreshed only when some paragraph left its list.
                if (firstLevel != null)
                {
                    SetBulletButtons();
                }
            });
        }

        public void btnPublish_Click(IRibbonControl ctrl)
        {
            ExecuteGuardedAction("Export Xml", () =>
            {
                // Publishing stops with a message when the outline is empty, has errors, or images
                // were removed for scanning while the document is unsaved. The whole action runs
                // with undo off.
                if (DocManager.Active.Outline.IsEmpty())
                {
                    DlgMessages.CannotPublish_Empty.Show();
                    return;
                }
                if (DocManager.Active.Outline.HasAnyErrors())
                {
                    DlgMessages.CannotPublish_Errors.Show();
                    return;
                }

                if (DocManager.RemoveImagesForScan() && !DocManager.Active.Doc.Saved)
                {
                    DlgMessages.DocumentMustBeSavedToPublish.Show();
                    return;
                }

                // The advanced-template feature flag is what is passed as LaunchPublisher's
                // advancedTemplate argument.
                var limitedVersion = Globals.FeaturesManager.AdvancedTemplateEnabled;
                if (LaunchPublisher(limitedVersion))
                {
                    var s = UI.GetLastUserInput<Store.UIData.Publisher>();

                    var publisherSettings = s.Item;

                    var progressBar = new ProgressBarWrapper()
                    {
                        ProgressBarWindowTitle = "FS Pro for Windows",
                        ProgressBarWindowMessage = "Preparing document for uploading..."
                    };
                    // The progress window is shown during publishing and disposed when the using
                    // block ends; a failed publish returns without any result message.
                    using (progressBar)
                    {
                        progressBar.Show();
                        if (!DocPublisher.Publish(s.Item))
                            return;
                    }

                    // Brings the current process's main window to the front after the progress
                    // window closes.
                    Avalon.Internal.Win32.NativeMethods.SetForegroundWindow(
                        new HandleRef(new object(), Process.GetCurrentProcess().MainWindowHandle));

                    // With cloud settings, the upload information is shown in a result dialog;
                    // otherwise a plain success message appears.
                    if (publisherSettings.CloudPublishSettings != null)
                    {
                        var upload = new CloudPublishController();
                        var uploadInfo = upload.GetUploadInfo(publisherSettings);
                        UIMgr.InitAndShowDialog(new PublicationResult() { UploadInfo = uploadInfo }, true);
                    }
                    else
                        DlgMessages.PublishSuccess.Show();
                }
            }, allowUndo: false);
        }

        public void BtnHelp_Click(IRibbonControl ctrl)
        {
            // Opens the help file found in the program-files folder with its associated program.
            string attachment = StoreRegistry.ProgFilesFile("FS Pro 2013 Help.chm", "Help File");
            System.Diagnostics.Process.Start(attachment);
        }

        public void Btn_Help_Click(IRibbonControl ctrl)
        {
            // Opens the support site address with the shell's default handler.
            string url = @"https://support.example/hc/en-us";
            System.Diagnostics.Process.Start(url);
        }

        public void BtnTutorial_Click(IRibbonControl ctrl)
        {
            // Builds a suffix from the first two letters of the language code, for example "fr-fr"
            // gives " FR" and "FS Pro 2020 Tutorial FR.url". Codes without a localized tutorial,
            // such as "de", use "FS Pro 2020 Tutorial.url". The code must have at least two
            // characters.
            var addition = ' ' + TranslationHelper.Current.Code.Substring(0, 2).ToUpper();
            if (!_localizedTutorials.Contains(addition))
                addition = string.Empty;

            var tutorial = StoreRegistry.ProgFilesFile($"FS Pro 2020 Tutorial{addition}.url", "Tutorial");
            Process.Start(tutorial);
        }

        public void BtnAbout_Click(IRibbonControl ctrl)
        {
            // The About window gets functions rather than values, so it reads the file name and
            // saved state when it needs them. A document whose path is null or empty yields that
            // path; otherwise its full name is returned.
            Func<string> fileNameProvide = () =>
            {
                var doc = Globals.GetActiveDocument();
                return string.IsNullOrEmpty(doc?.Path) ? doc?.Path : doc.FullName;
            };
            Func<bool> savedProvider = () => DocManager.ActiveDocument?.Saved ?? false;
            UI.ShowAbout(fileNameProvide, savedProvider);
        }
     
        public void BtnShowOutline_Click(IRibbonControl ctrl, bool pressed)
        {
            if (DocManager.Active == null) return;

            // The first click creates the pane; later clicks toggle its visibility. The button is
            // then re-queried so GetItemPressed shows the new state.
            if (!DocManager.Active.Pane.IsInitialized)
                DocManager.Active.ShowPane();
            else
                DocManager.Active.Pane.Visible = !DocManager.Active.Pane.Visible;

            InvalidateControl("BtnShowOutline");
        }

        public void useStyleSet_Click(IRibbonControl ctrl)
        {
            // The Tag is the position in CurrentState.CustomFontSets.
            var fontSet = CurrentState.CustomFontSets.ElementAt(int.Parse(ctrl.Tag));

            ApplyFontSet(fontSet);
        }

        private bool ApplyFontSet(NamedItemBase fontSet)
        {
            #region Logging timer

            Stopwatch stopWatchTotal = Stopwatch.StartNew();
            Stopwatch stopWatchBit = Stopwatch.StartNew();

            #endregion
            // The selection bounds are kept so they can be restored after restyling.
            int selectionStart = Globals.Application.Selection.Range.Start;
            int selectionEnd = Globals.Application.Selection.Range.End;

            // When the selection sits on a map title, block label, or chapter, section or part
            // title, it moves down one paragraph and collapses first.
            if (Globals.Application.Selection.get_Style().NameLocal == StyleNames.MapTitle.InvariantName || Globals.Application.Selection.get_Style().NameLocal == StyleNames.BlockLabel.InvariantName
                || Globals.Application.Selection.get_Style().NameLocal == StyleNames.ChapterTitle.InvariantName || Globals.Application.Selection.get_Style().NameLocal == StyleNames.SectionTitle.InvariantName
                || Globals.Application.Selection.get_Style().NameLocal == StyleNames.PartTitle.InvariantName)
            {
                Globals.Application.Selection.MoveDown(WdUnits.wdParagraph, 1);
                Globals.Application.Selection.CollapseToStart();
            }

            stopWatchBit.Stop();

            TorlaRio.Core.Helpers.LogHelper.Info("Section 1 : " + stopWatchBit.ElapsedMilliseconds);

            #region Logging timer

            stopWatchBit = Stopwatch.StartNew();

            #endregion
            // The font set is recorded as active, saved in the document's settings and made the
            // global default before any style is changed.
            CurrentState.ActiveFontSet = fontSet;
            DocManager.Active.Settings.FontSetName = fontSet.Name;
            DocManager.Active.SaveSettings(DocManager.Active.Settings);
            Globals.Settings.DefaultFontSetName = fontSet.Name;
            #region Logging timer
            stopWatchBit.Stop();

            TorlaRio.Core.Helpers.LogHelper.Info("Section 2 : " + stopWatchBit.ElapsedMilliseconds);

            stopWatchBit = Stopwatch.StartNew();
            #endregion

            var proStyle = new FSProStyles();
            // Style replacement, style copying and document fixes run in one guarded action with a
            // progress display; an unnamed font set is copied under the translated "Default" name.
            ExecuteGuardedAction("Apply_Fontset", () =>
            {
                LogHelper.Info("Applying Style");
                DocManager.Active.Styles = proStyle;
                DocManager.Active.Styles.SetFontset(fontSet, null);
                DocState.CopyStyles(fontSet.Name ?? Translations.Default.Text, null);
                proStyle.FixDocument(DocManager.Active.Doc, fontSet, DocManager.Active.GetBlockLabelWidth());
            }, showProgress: true);
            #region Logging timer
            stopWatchBit.Stop();

            LogHelper.Info("Section 3 : " + stopWatchBit.ElapsedMilliseconds);

            stopWatchBit = Stopwatch.StartNew();
            #endregion





            // Paragraph correction runs after and outside the guarded action.
            proStyle.CorrectParagraphStyles();

            #region Logging timer
            stopWatchBit.Stop();

            LogHelper.Info("Section 4 : " + stopWatchBit.ElapsedMilliseconds);
            #endregion
            ribbon.Invalidate();


            #region Logging timer

            stopWatchTotal.Stop();

            LogHelper.Info("Totaltime : " + stopWatchTotal.ElapsedMilliseconds);

            #endregion

            // Puts back the original selection by its start and end offsets, then updates the
            // outline.
            Range rng = Globals.Application.Selection.Range;
            rng.Start = selectionStart;
            rng.End = selectionEnd;
            rng.Select();
            DocManager.Active.UpdateOutline(false, true);
            // Returns true whenever it gets this far, whatever the guard reported.
            return true;
        }






        public void BtnTOC_Click(IRibbonControl ctrl)
        {
            ExecuteGuardedAction("Insert TOC", () =>
            {
                // The lock is released inside the guarded action so the TOC window can paint, and
                // restored after. A null result from the window means cancel, and no TOC is built.
                if (Globals.LockedWindowHandle != Globals.NullWindowHandle)
                    LockWindowUpdate(Globals.NullWindowHandle);
                var docpagecount = DocContinuer.getPageCount();
                var tocSettings = Globals.UI.LaunchInsertTOCWindow(docpagecount);
                if (tocSettings != null)
                {
                    TableOfContentsManager tocmg = new TableOfContentsManager();
                    tocmg.CreateTocAtLocation(tocSettings);
                    FSTools.setSpellingLanguage();
                }
                if (Globals.LockedWindowHandle != Globals.NullWindowHandle)
                    LockWindowUpdate(Globals.LockedWindowHandle);
            });
        }

        public void BtnStyleSets_Click(IRibbonControl ctrl)
        {
            ExecuteGuardedAction("Font Manager", () =>
            {
                // Lets the style dialog ask whether a name is already a built-in style of the
                // active document.
                Func<object, object> callBack = CheckStyleNameIsBuiltin;
                UnlockWindowAndLaunchUI(DialogName.Styles, callBack);

                // The last input is read whether or not the dialog was confirmed. A changed list
                // reloads the font sets; a changed default reloads the default name from stored
                // settings. The action runs with undo off.
                var inp = UI.GetLastUserInput<Store.UIData.Style>();

                if (inp.ListHasChanged)
                {
                    RefreshStyleSets();
                }
                if (inp.DefaultHasChanged)
                {
                    Globals.Settings.DefaultFontSetName = StoreHelper.ReadOrDefault<FSPro5Settings>().DefaultFontSetName;
                }
            }, false);
        }

        public void BtnNewStyleSets_Click(IRibbonControl ctrl)
        {
            UI.LaunchStyleManager(this);
        }

        public object CheckStyleNameIsBuiltin(object name)
        {
            // Typed as object in and out to fit Func<object, object>; a non-string argument makes
            // the cast throw.
            return DocManager.ActiveDocument.IsStyleBuiltin((string)name);
        }

        public void btnImportExport_Click(IRibbonControl ctrl)
        {
            if (!UnlockWindowAndLaunchUI(DialogName.ImportSettings))
                return;

            try
            {
                TorlaRio.FSPro.Store.UIData.Settings s = UI.GetLastUserInput<TorlaRio.FSPro.Store.UIData.Settings>();
                // After importing or exporting, only the ribbon lists whose setting names were
                // chosen are reloaded.
                SettingsManager.ImportExport(s);
                if (s.Names.Contains(SettingName.CustomStylesets))
                {
                    RefreshStyleSets();
                }
                if (s.Names.Contains(SettingName.ReusableBlocks))
                {
                    RefreshReusableBlockItems();
                }
                if (s.Names.Contains(SettingName.ReusableMaps))
                {
                    RefreshReusableMapItems();
                }
                if (s.Names.Contains(SettingName.CustomTables))
                {
                    RefreshCustomTableItems();
                }
            }
            catch (Exception ex)
            {
                Globals.HandleError("Import/Export", ex);
            }

        }

        public void BtnContinues_Click(IRibbonControl ctrl)
        {
            ExecuteGuardedAction("Add Continue Item", () =>
            {
                Range rng = FSTools.GetCurrentSelectionsRange();
                // Adds a continue marker for the selection and refreshes the outline.
                DocContinuer.ContinueOnNextPage(rng, null);
                DocManager.Active.UpdateOutline(false, true);

            });
        }

        public void BtnContinuesContinueAllPages_Click(IRibbonControl ctrl)
        {
            ExecuteGuardedAction("Continue All Pages", () =>
            {
                // Continues items across all pages in one guarded action.
                DocContinuer.ContineAllPages();
            });
        }

        public void BtnContinuesContinueRemoveContinue_Click(IRibbonControl ctrl)
        {
            ExecuteGuardedAction("Remove Continue", () =>
            {
                // Removes the continue marker at the selection.
                DocContinuer.RemoveContinue();
            });
        }

        public void BtnContinuesContinueRemoveAllContinues_Click(IRibbonControl ctrl)
        {
            ExecuteGuardedAction("Remove All Continues", () =>
            {
                // Removes every continue marker in the document.
                DocContinuer.RemoveContinueAll(true);
            });
        }

        #region License
        public void BtnLicense_Click(IRibbonControl ctrl)
        {
            try
            {
                // The license is checked first so the popup shows its current state; errors are
                // reported, not thrown.
                TorlaRio.Core.License.LicenseHelper.CheckLicense();
                UnlockWindowAndLaunchUI(PopupName.License);
            }
            catch (Exception ex)
            {
                Globals.HandleError("License View", ex);
            }
        }

        public void BtnTransfer_Click(IRibbonControl ctrl)
        {
            // Checks the license before transferring it.
            TorlaRio.Core.License.LicenseHelper.CheckLicense();
            TorlaRio.Core.License.LicenseHelper.Transfer();
        }

        public void BtnActivate_Click(IRibbonControl ctrl)
        {
            // Opens the key activation window.
            TorlaRio.Core.License.LicenseHelper.ShowKeyActivationWindow();
        }
        #endregion

        public void BtnUpdateNow_Click(IRibbonControl ctrl)
        {
            // Opens the updater's window through UpdateNow.
            UpdateNow();
        }

        public void btnUpdateSettings_Click(IRibbonControl ctrl)
        {
            // Opens the update settings window.
            ShowUpdateDialog();
        }

        private void FeatureNotImplyet()
        {
            // Shows the standard not-implemented message.
            DlgMessages.FeatureNotImplemented.Show();
        }


        #region Dynamic

        public void insertFile(string filePath)
        {
            try
            {
                // Inserts the whole file at the current selection range; any failure is reported
                // through Globals.HandleError.
                var sel = FSTools.GetCurrentSelectionsRange();
                sel.InsertFile(filePath);
            }
            catch (Exception exp)
            {
                Globals.HandleError("File insert failed", exp);
            }
        }

        #region Templates
        internal (Dictionary<int, TemplateDocument> imageTypes, TemplateDocument newDocument) GetTemplateImages()
        {
            var templateImages = new Dictionary<int, TemplateDocument>();
            // Reads PNG previews from the wizard folder for the current language.
            var dirPath = Path.Combine(WizardManager.WizardDocsPath, TranslationHelper.Current.LegacyCode);
            var files = Directory.GetFiles(dirPath, "*.png");
            string fileName;
            var count = 0;

            var newdoc = new TemplateDocument()
            {
                TemplateName = "New Document"
            };

            foreach (var file in files)
            {
                fileName = Path.GetFileNameWithoutExtension(file);
                // "New Document" is skipped here and returned separately, without an image.
                if (fileName == "New Document")
                    continue;

                // Keys run from 0 in the order Directory.GetFiles returns. Each entry is already a
                // full path, so Path.Combine returns it unchanged.
                templateImages.Add(count, new TemplateDocument()
                {
                    TemplateName = fileName,
                    TemplateImage = ImageHelper.GetImage(System.Drawing.Image.FromFile(Path.Combine(dirPath, file)))
                });
                count++;
            }

            return (templateImages, newdoc);
        }

        internal void CreateNewDocument(string id, bool builtIn = true)
        {
           
            bool openXml = true;
            // Built-in templates come from the language folder of the wizard path, custom ones
            // from the custom wizard folder.
            string templateFolder = builtIn ? Path.Combine(WizardManager.WizardDocsPath, TranslationHelper.Current.LegacyCode) : WizardManager.CustomWizardDocsPath;
            var name = Path.Combine(templateFolder, id) + ".docx";
            // Extensions are tried as .docx, then .doc, then .dotx; only a .docx keeps openXml
            // true. If none exists, nothing happens.
            if (!File.Exists(name))
            {
                name = Path.Combine(templateFolder, id) + ".doc";
                openXml = false;
            }
            if(!File.Exists(name))
            {
                name = Path.Combine(templateFolder, id) + ".dotx";
            }
            if (!File.Exists(name)) return;

            var fontSet = FontSetManager.GetDefault(FontSetManager.GetFontSets());
            var fsName = fontSet.Name ?? Translations.Default.Text;

            // The flag is set before either way of opening, so the document manager knows the next
            // document comes from a template.
            DocManager.CreateByTemplateRequested = true;
            if (openXml)
            {
                // A .docx gets the default font set applied to a temporary copy, which is opened
                // through a new Word process. If no copy is made, the original file is used as a
                // template for Documents.Add.
                var tmpCopy = OpenXmlHelper.ApplyFontSet(name, fsName, null);
                if (tmpCopy != null)
                {
                    OpenDocAsTemplate(tmpCopy);
                    return;
                }
            }
            Globals.Application.Documents.Add(name);

        }

        private void OpenDocAsTemplate(string pathName)
        {
            // Starts the program at Globals.ProgramPathName with the /n and /f switches and the
            // quoted file path.
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.CreateNoWindow = false;
            startInfo.UseShellExecute = false;
            startInfo.FileName = Globals.ProgramPathName;
            startInfo.Arguments = $" /n /f \"{pathName}\"";
            Process.Start(startInfo);
        }
        #endregion

        public void OnFeaturesUpdated()
        {
            // A null ribbon is only logged; the ?. calls then skip the invalidations.
            if (ribbon == null)
            {
                LogHelper.Info("OnFeaturesUpdated ribbon is null");
            }

            try
            {
                // Makes Office re-query the SharePoint menu items after the feature flags change.
                ribbon?.InvalidateControl("MnuReusableItems_Save_InSharePoint");
                ribbon?.InvalidateControl("MnuReusableItems_Retrieve_FromSharePoint");
                ribbon?.InvalidateControl("BtnSharepointAccountSettings");
            }
            catch (Exception ex)
            {
                LogHelper.Error("OnFeaturesUpdated", ex, true);
            }
        }

        #region Help to take heading to title

        private void MoveToTitleEnd(StyleName styleName)
        {
            var sel = FSTools.GetCurrentSelectionsRange();

            // Looks for the nearest paragraph in the given title style around the selection.
            var range = sel.FindNearest(true, false, false, null, styleName);

            // The cursor moves to the end of that title only when the range is not empty and holds
            // only text.
            if (range?.End > range?.Start)
            {
                if (range.PureTextRange())
                {
                    range.CollapseToEnd()?.Select();
                }
            }
        }
        #endregion

        public void BtnTargetManager_Click(IRibbonControl ctr)
        {
            // Null when there is no active document or no target manager, and then neither dialog
            // opens below.
            var targetManagerEnabled = DocManager.Active?.TargetManager?.Enabled;
            var settings = _targetManagerController.GetTargetManagerSettings();

            // The welcome popup appears when the manager is disabled or the stored setting asks
            // for it. The "don't show again" choice is saved only when the manager is enabled. For
            // example, with the manager disabled the popup appears on every click and no window
            // follows.
            if (targetManagerEnabled == false || settings.ShowTargetManagerPopup)
            {
                TargetManagerWelcomePopup popup = new TargetManagerWelcomePopup();
                popup.TargetManagerEnabled = DocManager.Active.TargetManager.Enabled;

                popup.ShowDialog();

                if (targetManagerEnabled == true)
                {
                    settings.ShowTargetManagerPopup = false;
                    _targetManagerController.SetTargetManagerSettings(settings);
                }
            }

            // The manager window opens only for an enabled target manager.
            if (targetManagerEnabled == true)
            {
                TargetManagerWindow window = new TargetManagerWindow();
                window.TargetManager = DocManager.Active.TargetManager;

                window.ShowDialog();
            }
        }
        #endregion

        #region IFSProRibbon
        void IFSProRibbon.SetupRibbonMode()
        {
            // Reapplies the attached flag and font set and refreshes the ribbon.
            ApplyRibbonMode();
        }

        void IFSProRibbon.UpdateStyleDisplay(string style)
        {
            // Records the style under the cursor and re-queries only the style combo box.
            CurrentState.SelectedStyle = style;
            ribbon.InvalidateControl("cboFSProStyleList");
        }

        void IFSProRibbon.DisableByContext(Context ctx)
        {
            LogTiming("BTN Enable - Start Reload Style Items");
            // Loads the styles valid at the new selection into the combo box.
            ReloadStyleItems(ctx.ValidStyles);



            LogTiming("BTN Enable - Start Update Table Items");
            // The table state is rebuilt only when one of the three flags differs from the
            // context. UpdateTableItems copies the whole context and refreshes the ribbon.
            if (CurrentState.EnableTableItems != ctx.CanInsertTable || CurrentState.CanDeleteTable != ctx.CanDeleteTable ||
                CurrentState.CanEnableAccessTable != ctx.InMap)
            {
                UpdateTableItems(ctx);
            }


            LogTiming("BTN Enable - Start Update Table Items");
            // The reusable-menu flags follow whether the selection is in a map or a block.
            if (CurrentState.EnableMapReusable != ctx.InMap || CurrentState.EnableBlockReusable != ctx.InBlock)
            {
                CurrentState.EnableMapReusable = ctx.InMap;
                CurrentState.EnableBlockReusable = ctx.InBlock;
            }

            // A null type in the context makes SelectInfoType read it from the document.
            SelectInfoType(ctx.InfoType);

            LogTiming("BTN Enable - StartInvalidate");
            ribbon.Invalidate();
            LogTiming("BTN Enable - Finidhed");
        }

        /// <summary>
        /// Has an empty body, so the timing calls in DisableByContext record nothing.
        /// </summary>
        private static void LogTiming(string s)
        {
        }

        void IFSProRibbon.SetHasDocuments(bool yes)
        {
            // Recomputes the attached flag and enables the attach menu when documents are open;
            // the refresh is skipped while the ribbon is not loaded.
            var attached = DocManager.Active != null && DocManager.Active.IsAttached;
            CurrentState.IsAttached = attached;
            CurrentState.MnuFSProQSEnable = yes;
            if (ribbon != null)
            {
                ribbon.Invalidate();
            }
        }

        void IFSProRibbon.SetStyleButtons(Selection sel)
        {
            // Updates the list buttons from the given selection.
            SetBulletButtons(sel);
        }

        void IFSProRibbon.SetOutlineClosed()
        {
            // Hides the outline pane if it exists and un-presses the outline button.
            if (DocManager.Active != null && DocManager.Active.Pane.IsInitialized)
            {
                DocManager.Active.Pane.Visible = false;
            }
            ribbon.InvalidateControl("BtnShowOutline");
        }


        bool IFSProRibbon.IsAssistedMode
        {
            // Exposes the mode to other parts of the add-in through the interface.
            get { return CurrentState.IsAssistedMode; }
        }
        #endregion
        #region Private

        private void UpdateStyleDisplay()
        {
            // Goes through Globals.Ribbon, which holds this instance, to the explicit interface
            // member that records the style.
            Globals.Ribbon.UpdateStyleDisplay(Globals.Application.Selection.Range.GetStyleName());
        }

        public void DisableBlockButtons()
        {
            // Makes Office call GetEnable again so the after-first-map rule is re-evaluated, for
            // the info-type buttons too in assisted mode.
            ribbon.InvalidateControl("BtnBlock__btn");
            if (CurrentState.IsAssistedMode)
            {
                InvalidateAssistedModeInfoTypes();
            }
        }

        /// <summary>
        /// Must name the same six ids as IsAssistedModeInfoTypeCtrl.
        /// </summary>
        private void InvalidateAssistedModeInfoTypes()
        {
            ribbon.InvalidateControl("BtnPrinciple__btn");
            ribbon.InvalidateControl("BtnProcess__btn");
            ribbon.InvalidateControl("BtnProcedure__btn");
            ribbon.InvalidateControl("BtnConcept__btn");
            ribbon.InvalidateControl("BtnStructure__btn");
            ribbon.InvalidateControl("BtnFact__btn");
        }

        private void InitDynamic()
        {
            // Sets mode and font sets first, then loads each reusable list and the custom tables;
            // each step updates CurrentState and invalidates its controls.
            ApplyRibbonMode();
            RefreshStyleSets();
            RefreshReusableMapItems();
            RefreshReusableSectionItems();
            RefreshReusableChapterItems();
            RefreshReusablePartItems();
            RefreshReusableBlockItems();
            RefreshCustomTableItems();
        }

        private void ApplyRibbonMode()
        {
            // Recomputes attachment and the active font set, then refreshes the ribbon if it is
            // loaded.
            var attached = DocManager.Active != null && DocManager.Active.IsAttached;
            CurrentState.IsAttached = attached;
            RefreshActiveFontSet();
            if (ribbon != null)
            {
                ribbon.Invalidate();
            }
        }

        private void UpdateTableItems(Context ctx)
        {
            // A null context is ignored; otherwise it is copied into the state and the ribbon
            // refreshed.
            if (ctx != null)
            {
                UpdateState(ctx);
                ribbon.Invalidate();
            }
        }

        public string GetCustomItemLabel(IRibbonControl ctrl)
        {
            // The Tag is the slot index. Table slots show the table name, style slots the font set
            // name, with the built-in set shown under FSProStyles.DefaultName. Slots past the end
            // of the list get an empty label.
            var ndx = int.Parse(ctrl.Tag);
            if (ctrl.Id.StartsWith("TableItem"))
            {
                return CurrentState.CustomTables.Count > ndx ?
                   CurrentState.CustomTables.ElementAt(ndx).NameAndSuffix :
                    string.Empty;
            }
            if (ctrl.Id.StartsWith("StyleItem"))
            {
                if (CurrentState.CustomFontSets.Count > ndx)
                {
                    var f = CurrentState.CustomFontSets.ElementAt(ndx);
                    return f != CurrentState.DefaultFontSet ? f.NameAndSuffix : FSProStyles.DefaultName;
                }
                return string.Empty;
            }
            return string.Empty;
        }

        public bool GetCustomItemVisible(IRibbonControl ctrl)
        {
            // A slot is visible only while its index is below the list's count.
            var ndx = int.Parse(ctrl.Tag);
            if (ctrl.Id.StartsWith("TableItem_"))
            {
                return CurrentState.CustomTables.Count > ndx;
            }
            if (ctrl.Id.StartsWith("StyleItem_"))
            {
                return CurrentState.CustomFontSets.Count > ndx;
            }
            return false;
        }
        private void RefreshCustomTableItems()
        {
            // Keeps only the user-defined tables, then invalidates the table slots.
            CurrentState.CustomTables = SettingsManager.
    GetTables().Where(f => f.IsUserDefined).ToList();

            InvalidateSplitButton(true);
        }

        private void InvalidateSplitButton(bool tableNotStyle)
        {
            // Invalidates the fixed slots "TableItem_0" to "TableItem_9" or "StyleItem_0" to
            // "StyleItem_9"; only those ten ids are re-queried.
            var prefix = tableNotStyle ? "Table" : "Style";

            for (var count = 0; count < 10; count++)
                ribbon.InvalidateControl(prefix + "Item_" + count);
        }

        private void RefreshReusableMapItems()
        {
            // Reloads the reusable maps and re-queries their menu.
            CurrentState.CustomMaps = SettingsManager.GetReusable(ReusableItemType.Map);

            ribbon.InvalidateControl("MnuCustomMaps");
        }

        private void RefreshReusableBlockItems()
        {
            // Reloads reusable blocks and re-queries their menu.
            CurrentState.CustomBlocks = SettingsManager.GetReusable(ReusableItemType.Block);
            ribbon.InvalidateControl("MnuCustomBlocks");
        }

        private void RefreshReusableSectionItems()
        {
            // Reloads reusable sections and re-queries their menu.
            CurrentState.CustomSections =  SettingsManager.GetReusable(ReusableItemType.Section);
            ribbon.InvalidateControl("MnuCustomSections");
        }

        private void RefreshReusableChapterItems()
        {
            // Reloads reusable chapters and re-queries their menu.
            CurrentState.CustomChapters = SettingsManager.GetReusable(ReusableItemType.Chapter);
            ribbon.InvalidateControl("MnuCustomChapters");
        }

        private void RefreshReusablePartItems()
        {
            // Reloads reusable parts and re-queries their menu.
            CurrentState.CustomParts = SettingsManager.GetReusable(ReusableItemType.Part);
            ribbon.InvalidateControl("MnuCustomParts");
        }

        private void RefreshReusableMapItems(ReusableItemType itemType, string menuName)
        {
            // Reloads one of the four title-level lists chosen by type. For any other type, such
            // as Block, only the named menu is invalidated.
            switch (itemType)
            {
                case ReusableItemType.Chapter:
                    CurrentState.CustomChapters = SettingsManager.GetReusable(itemType);
                    break;
                case ReusableItemType.Part:
                    CurrentState.CustomParts = SettingsManager.GetReusable(itemType);
                    break;
                case ReusableItemType.Section:
                    CurrentState.CustomSections = SettingsManager.GetReusable(itemType);
                    break;
                case ReusableItemType.Map:
                    CurrentState.CustomMaps = SettingsManager.GetReusable(itemType);
                    break;
            }
            ribbon.InvalidateControl(menuName);
        }

        private List<ReusableItem> GetReusableMapItems(ReusableItemType itemType)
        {
            // Returns the cached list for a title-level type, or null for anything else.
            switch (itemType)
            {
                case ReusableItemType.Chapter:
                    return CurrentState.CustomChapters;
                case ReusableItemType.Part:
                    return CurrentState.CustomParts;
                case ReusableItemType.Section:
                    return CurrentState.CustomSections;
                case ReusableItemType.Map:
                    return CurrentState.CustomMaps;
                default:
                    return null;
            }
        }

        private void ReloadStyleItems(StyleName[] list)
        {
            // Empties the old list object before the state takes a new list built from the
            // context's styles.
            CurrentState.Styles.Clear();
            CurrentState.Styles = list.ToList();
            ribbon.InvalidateControl("cboFSProStyleList");
        }

        public void RefreshStyleSets()
        {
            // Reloads the font sets, takes the built-in one as the default, resolves the active
            // set again and invalidates the style slots.
            CurrentState.CustomFontSets = FontSetManager.GetFontSets();
            CurrentState.DefaultFontSet = FontSetManager.GetBuiltIn(CurrentState.CustomFontSets);
            RefreshActiveFontSet();
            InvalidateSplitButton(false);
        }

        private void RefreshActiveFontSet()
        {
            // Does nothing before the font sets are loaded.
            if (CurrentState.CustomFontSets == null)
                return;

            if (DocManager.Active != null && DocManager.Active.IsAttached)
            {
                // With a document attached, font sets are matched by the name in the document
                // settings. One match or none gives that set or null. Several matches give the
                // first one whose location is not "Local". If still null, the set with a null
                // name, the built-in default, is taken.
                var matchedFS = CurrentState.CustomFontSets.Where(f => string.Equals(f.Name, DocManager.Active.Settings.FontSetName)).ToArray();
                if (matchedFS.Length == 0 ||
                    matchedFS.Length == 1)
                    CurrentState.ActiveFontSet = matchedFS.FirstOrDefault();
                if (matchedFS.Length > 1)
                    CurrentState.ActiveFontSet = matchedFS.First(s => s.Location != "Local");
                if (CurrentState.ActiveFontSet == null)
                    CurrentState.ActiveFontSet = CurrentState.CustomFontSets.FirstOrDefault(f => f.Name == null);
            }
            else
            {
                // With no attached document the first set in the list is active.
                CurrentState.ActiveFontSet = CurrentState.CustomFontSets.FirstOrDefault();
            }
        }

        private void SetBulletButtons(Selection sel = null)
        {
            if (sel == null)
            {
                sel = Globals.Application.Selection;
            }
            // Numbered lists check the numbering button; any other list level checks the bullet
            // button, so both are never checked at once.
            CurrentState.BtnOrderedListChecked = FSTools.ListIsOrdered(sel.Range);
            CurrentState.BtnBulletsChecked = FSTools.ListLevel(sel.Range) != null && !CurrentState.BtnOrderedListChecked;
            ribbon.InvalidateControl("BtnBullets");
            ribbon.InvalidateControl("BtnOrderedList");
        }

        #endregion


        internal void BtnNetworkSettings_Click(IRibbonControl ctrl)
        {
            // Opens the network settings dialog directly, without touching the window lock.
            Globals.UI.LaunchUI(DialogName.NetworkSettings);
        }

        internal void BtnSharepointAccountSettings_Click(IRibbonControl ctrl)
        {
            // Opens the SharePoint sign-in window.
            Globals.UI.LaunchSharePointAuthWindow(false);
        }
        protected ReusableItemType? GetReusableUnitType(string path)
        {
            try
            {
                // Opens the file read-only as a Word package and reads the "ReusableUnitType"
                // custom property written by AddReusableUnitMetadata.
                using (var package = WordprocessingDocument.Open(path, false))
                {
                    if (package.CustomFilePropertiesPart == null)
                        return null;
                    var properties = package.CustomFilePropertiesPart.Properties;
                    if (properties == null)
                        return null;
                    var prop = properties.Where(p => ((DocumentFormat.OpenXml.CustomProperties.CustomDocumentProperty)p).Name.Value == "ReusableUnitType")
                        .FirstOrDefault() as CustomDocumentProperty;
                    // An empty value, a name that is not a ReusableItemType, a missing property
                    // part or any exception gives null; exceptions are logged.
                    if (prop != null && prop.VTLPWSTR != null && !(string.IsNullOrEmpty(prop.VTLPWSTR.InnerText)))
                    {
                        if (Enum.TryParse<ReusableItemType>(prop.VTLPWSTR.InnerText, out var result))
                            return result;
                    }                
                }
            }
            catch (Exception exp)
            {
                LogHelper.Error("Inserted file is unrecognizable: " + exp);
            }
            return null;
        }

        protected void AddReusableUnitMetadata(string path, ReusableItemType reusableItemType)
        {
            // Opens the package for writing and adds a custom properties part if there is none.
            using (var package = WordprocessingDocument.Open(path, true))
            {
                var customPart = package.CustomFilePropertiesPart;
                if (customPart == null)
                {
                    customPart = package.AddCustomFilePropertiesPart();
                    customPart.Properties = new DocumentFormat.OpenXml.CustomProperties.Properties();
                }
                var props = customPart.Properties;

                if(props != null)
                {
                    //remove old custom property
                    var oldProp = props.Where(p => ((CustomDocumentProperty)p).Name.Value == "ReusableUnitType").FirstOrDefault();
                    if (oldProp != null)
                    {
                        oldProp.Remove();
                    }
                }

                

                // The type is stored as its enum name in a text property.
                var prop = new CustomDocumentProperty();
                prop.VTLPWSTR = new DocumentFormat.OpenXml.VariantTypes.VTLPWSTR(reusableItemType.ToString());
                prop.Name = "ReusableUnitType";
                prop.FormatId = "{D5CDD505-2E9C-101B-9397-08002B2CF9AE}";

                props.AppendChild(prop);

                // Renumbers every property from 2 upward in document order, 2 being the first id
                // custom properties may use; for example three properties get 2, 3 and 4.
                var pid = 2;
                foreach (var p in props)
                {
                    var p2 = (DocumentFormat.OpenXml.CustomProperties.CustomDocumentProperty)p;
                    p2.PropertyId = pid++;
                }

                props.Save();
            }
        }

        private CustomReusableItem ChooseSavePathForReusableUnit()
        {
            // Asks for an .xml save path. The returned item carries the path, a name taken from
            // the file name and the location "CustomLocal"; cancelling returns null.
            var saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.Filter = "Reusable units (*.xml)|*.xml";
            saveFileDialog.FilterIndex = 0;
            saveFileDialog.CheckPathExists = true;
            var result = saveFileDialog.ShowDialog();
            if (result == true)
            {

                CustomReusableItem reusableItem = new CustomReusableItem() { CustomPath = saveFileDialog.FileName, Name = Path.GetFileNameWithoutExtension(saveFileDialog.FileName) };
                ((IItemBase)reusableItem).Location = "CustomLocal";
                return reusableItem;
            }
            return null;
        }

        private CustomReusableItem BrowseReusableUnit()
        {
            // Same as the save chooser, but it opens an existing .docx or .xml unit.
            var openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Filter = "Reusable units (*.docx;*.xml)|*.docx;*.xml";
            openFileDialog.FilterIndex = 0;
            openFileDialog.CheckPathExists = true;
            var result = openFileDialog.ShowDialog();
            if (result == true)
            {
                CustomReusableItem reusableItem = new CustomReusableItem() { CustomPath = openFileDialog.FileName, Name = Path.GetFileNameWithoutExtension(openFileDialog.FileName) };
                ((IItemBase)reusableItem).Location = "CustomLocal";
                return reusableItem;
            }

            return null;
        }

        private ReusableItemType? DetectSelectedReusableItemType()
        {
            var sel = FSTools.GetCurrentSelection();
            if (sel != null && sel.Paragraphs.Count > 0)
            {
                // The unit type comes from the first paragraph's style name through substring
                // tests in this order: block label or text, map title, section, chapter, part. A
                // name that contains several of them takes the first match.
                var styleName = sel.Paragraphs.First.GetStyleName();
                if (styleName.Contains(StyleNames.BlockLabel.Name) || styleName.Contains(StyleNames.BlockText.Name))
                {
                    return ReusableItemType.Block;
                }
                if (styleName.Contains(StyleNames.MapTitle.Name))
                {
                    return ReusableItemType.Map;
                }
                if (styleName.Contains(StyleNames.SectionTitle.Name))
                {
                    return ReusableItemType.Section;
                }
                if (styleName.Contains(StyleNames.ChapterTitle.Name))
                {
                    return ReusableItemType.Chapter;
                }
                if (styleName.Contains(StyleNames.PartTitle.Name))
                {
                    return ReusableItemType.Part;
                }
            }
            return null;
        }

        private ReusableItemType? CheckSelectedReusableItemType()
        {
            var itemType = DetectSelectedReusableItemType();
            // With no recognizable unit, a translated warning is shown and null returned.
            if (itemType == null)
            {
                var msg = TranslationHelper.GetTranslation("DialogMessages.SaveInFolder.NoUnit", "No reusable unit selected");
                var caption = TranslationHelper.GetTranslation("DialogMessages.SaveInFolder.Error", "Error");
                System.Windows.MessageBox.Show(msg, caption, System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Warning);
                return null;
            }

            return itemType;
        }

        private bool DeleteReusableUnitFromRibbon(ReusableItem reusableItem)
        {
            // Callback of the retrieve window. Deletes the unit, reloads the matching ribbon list
            // and always returns true.
            SettingsManager.DeleteReusable(new List<ReusableItem> { reusableItem });

            switch (reusableItem.Type)
            {
                case ReusableItemType.Block:
                    RefreshReusableBlockItems();
                    break;
                case ReusableItemType.Map:
                    RefreshReusableMapItems();
                    break;
                case ReusableItemType.Section:
                    RefreshReusableSectionItems();
                    break;
                case ReusableItemType.Chapter:
                    RefreshReusableChapterItems();
                    break;
                case ReusableItemType.Part:
                    RefreshReusablePartItems();
                    break;
            }

            return true;
        }

        private void SaveSelectedReusableUnit(string path)
        {
            // A null or blank path leads to name prompts and the default folder; a given path is
            // written directly.
            var itemType = CheckSelectedReusableItemType();
            if (itemType == null)
                return;
            switch (itemType)
            {
                case ReusableItemType.Block:
                    SaveReusableBlock(path);
                    break;
                case ReusableItemType.Map:
                    SaveReusableMap(StyleNames.MapTitle, ReusableItemType.Map, path);
                    break;
                case ReusableItemType.Section:
                    SaveReusableMap(StyleNames.SectionTitle, ReusableItemType.Section, path);
                    break;
                case ReusableItemType.Chapter:
                    SaveReusableMap(StyleNames.ChapterTitle, ReusableItemType.Chapter, path);
                    break;
                case ReusableItemType.Part:
                    SaveReusableMap(StyleNames.PartTitle, ReusableItemType.Part, path);
                    break;
            }
        }

        public void MnuReusableItems_Save_InSharePoint_Click(IRibbonControl ctrl)
        {
            // The type is checked before the guarded action, so the warning appears outside it.
            // The save then runs with undo off.
            var itemType = CheckSelectedReusableItemType();
            if (itemType == null)
                return;

            ExecuteGuardedAction("Save reusable unit in Sharepoint", () => //use ExecuteGuardedAction so that it does not clean up the doc
            {
                switch (itemType)
                {
                    case ReusableItemType.Block:
                        SaveBlockToSharePoint();
                        break;
                    case ReusableItemType.Map:
                        SaveReusableUnitToSharePoint(StyleNames.MapTitle);
                        break;
                    case ReusableItemType.Section:
                        SaveReusableUnitToSharePoint(StyleNames.SectionTitle);
                        break;
                    case ReusableItemType.Chapter:
                        SaveReusableUnitToSharePoint(StyleNames.ChapterTitle);
                        break;
                    case ReusableItemType.Part:
                        SaveReusableUnitToSharePoint(StyleNames.PartTitle);
                        break;
                }
            }, allowUndo: false);
        }

        public void MnuReusableItems_Save_InFolder_Click(IRibbonControl ctrl)
        {
            var itemType = CheckSelectedReusableItemType(); //get seleced unit type

            if (itemType == null)
                return;

            // Only the chosen file path is passed on; the name the chooser built is not used.
            var customPath = ChooseSavePathForReusableUnit();
            if (customPath != null)
            {
                SaveSelectedReusableUnit(customPath.CustomPath);
            }
        }

        public void MnuReusableItems_Save_InTheFSProRibbon_Click(IRibbonControl ctrl)
        {
            // A null path means the unit is saved in the default reusable folder.
            SaveSelectedReusableUnit(null);
        }

        private bool InsertReusableMapAction(string actionName, GuardedAction action,
            bool allowUndo = true, bool showProgress = false)
        {
            // Captures the custom field values the document uses before inserting, runs the
            // insertion with the outline rebuild off, then applies those values to the whole
            // document content. Returns false when no values were captured or the guard reports
            // failure.
            CustomPropertyController cpController = new CustomPropertyController();
            object usedProperties = null;
            var currentDoc = FSTools.GetCurrentSelectionsRange().Document;
            ExecuteGuardedAction("Get Used Properties", () => usedProperties = cpController.GetUsedFields(currentDoc), allowUndo: true);
            if (usedProperties == null)
                return false;

            if (!ExecutionGuard.Instance.ExecuteGuardedAction(actionName, action,
                ImplicitAttach ? new AttachDocument(AttachToDocument) : null, allowUndo, showProgress, false))
                return false;

            cpController.UpdateCustomFields(currentDoc.Content, usedProperties);
            return true;
        }

        private void ConvertUnitIfNecessary(List<ReusableItem> unitsToInsert)
        {
            foreach (var reusableUnit in unitsToInsert)
            {
                var path = SettingsManager.GetReusablePath(reusableUnit);
                // Only files ending in "xml" are examined.
                if (Path.GetExtension(path).EndsWith("xml"))
                {
                    //validate whether this file is an exported OpenXML or not

                    var isXML = false;
                    try
                    {
                        using (StreamReader reader = new StreamReader(path))
                        {
                            String firstLine = reader.ReadLine();
                            // A file whose first line starts with "<?xml" is treated as an XML
                            // export. An empty file makes ReadLine return null, so StartsWith
                            // throws and it is reported as a failure to open.
                            if (firstLine.StartsWith("<?xml"))
                            {
                                isXML = true;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        LogHelper.Error("Failed to open unit " + reusableUnit.Name, e, true);
                        throw new Exception("Failed to open unit " + reusableUnit.Name, e);
                    }

                    if(isXML)
                    {
                        try
                        {
                            // Opens the XML in Word without showing it and saves it over the same
                            // path in Word's default format, keeping the .xml file name.
                            var d = Globals.Application.Documents.Open(path, Visible: false);
                            d.SaveAs2(path, WdSaveFormat.wdFormatDocumentDefault);
                            d.Close(false);
                        }
                        catch (Exception e)
                        {
                            // Conversion errors are logged and rethrown wrapped, so the caller's
                            // error message is shown.
                            LogHelper.Error("Failed to convert unit " + reusableUnit.Name, e, true);
                            throw new Exception("Failed to convert unit " + reusableUnit.Name, e);
                        }
                    }
                }
            }
        }

        internal void MnuReusableItems_Retrieve_FromTheFSProRibbon_Click(IRibbonControl ctrl)
        {
            var reusableUnits = new List<ReusableItem>();

            // The window lists all five kinds of saved units and can delete them through
            // DeleteReusableUnitFromRibbon.
            reusableUnits.AddRange(CurrentState.CustomBlocks);
            reusableUnits.AddRange(CurrentState.CustomMaps);
            reusableUnits.AddRange(CurrentState.CustomSections);
            reusableUnits.AddRange(CurrentState.CustomChapters);
            reusableUnits.AddRange(CurrentState.CustomParts);

            var wnd = new RibbonReusableUnitsWindow(reusableUnits, DeleteReusableUnitFromRibbon);
            ThemeManager.ApplyToWindow(wnd);

            ReusableItem reusableUnit = null;

            var result = wnd.ShowDialog();
            if (result == true && wnd.SelectedUnitsToInsert.Any())
            {
                try
                {
                    reusableUnit = wnd.SelectedUnitsToInsert.First();
                    // The type of the first selected unit decides the route. Blocks are inserted
                    // one at a time; anything else inserts the whole selection as a set.
                    if (reusableUnit.Type == ReusableItemType.Block)
                    {
                        //convert the unit to openxml if necessary
                        ConvertUnitIfNecessary(wnd.SelectedUnitsToInsert);
                        foreach (var reusableUnitToInsert in wnd.SelectedUnitsToInsert)
                        {
                            reusableUnit = reusableUnitToInsert;
                            CustomPropertyController cpController = new CustomPropertyController();
                            Table blockTable = null;
                            // Field values are captured again for each block. A block for which
                            // none are captured is skipped without a message.
                            var usedProperties = cpController.GetUsedFields(FSTools.GetCurrentSelectionsRange().Document);
                            if (usedProperties != null)
                            { 
                                if (!ExecuteGuardedAction("Add Reusable Block", () =>
                                {
                                    var insertionRange = FSTools.GetCurrentSelectionsRange();
                                    blockTable = Block.CreateNew(false, insertionRange, reusableItem: reusableUnit);
                                }))
                                {
                                    // A false guard result becomes an exception so the catch below
                                    // reports the unit.
                                    throw new Exception("Failed to insert block: " + reusableUnit.Name);
                                }
                                if (blockTable != null)
                                {
                                    // The captured field values are applied only within the new
                                    // block's table.
                                    cpController.UpdateCustomFields(blockTable.Range, usedProperties);
                                }
                            }
                        }

                    }
                    else
                    {
                        if(!InsertReusableMapAction("Add Reusable Items", () =>
                        {
                            ConvertUnitIfNecessary(wnd.SelectedUnitsToInsert);
                            // The whole selection is converted and inserted as one set, with
                            // creation info taken from the first unit.
                            Map.CreateNewSet(GetCreationInfo(reusableUnit), wnd.SelectedUnitsToInsert);
                            DisableBlockButtons();
                        }))
                        {
                            throw new Exception("Failure during to insert");
                        }

                    }

                }
                catch(Exception ex)
                {
                    // The message names the unit handled last, which is the failing one when
                    // blocks are inserted.
                    var msg = $"Failed to insert reusable unit: {reusableUnit.Name} ({reusableUnit.Type})";
                    LogHelper.Error(msg, ex, true);

                    var translatedMsg =
TranslationHelper.GetTranslation("DialogMessages.RetrieveReusableUnit.InsertFailed", "Failed to insert reusable unit: " + reusableUnit.Name);


                    System.Windows.MessageBox.Show(translatedMsg, "Error", System.Windows.MessageBoxButton.OK,
                        System.Windows.MessageBoxImage.Exclamation);

                }
            }
        }

        private CreationInfo.Map GetCreationInfo(ReusableItem item)
        {
            // A plain map needs no creation info; parts, chapters and sections get the matching
            // title level.
            switch (item.Type)
            {
                case ReusableItemType.Map:
                    return null;
                case ReusableItemType.Chapter:
                    return new CreationInfo.Map(TitleLevel.Chapter);
                case ReusableItemType.Section:
                    return new CreationInfo.Map(TitleLevel.Section);
                case ReusableItemType.Part:
                    return new CreationInfo.Map(TitleLevel.Part);
                default:
                    return null;
            }
        }

        public void InsertReusableUnit()
        {
            CustomPropertyController cpController = new CustomPropertyController();
            Table blockTable = null;
            object usedProperties = null;
            // Field values are captured before the file is chosen.
            ExecuteGuardedAction("Get Used Properties", () =>  usedProperties = cpController.GetUsedFields(FSTools.GetCurrentSelectionsRange().Document));

            var reusableUnit = BrowseReusableUnit();
            if (reusableUnit == null)
                return;

            
            // The type comes from the stored custom property first, then from a guess based on the
            // file's content. If both fail, the file is inserted as plain content.
            var unit = GetReusableUnitType(reusableUnit.CustomPath);
            if (unit == null)
            {
                unit = OpenXmlHelper.GuessReusableType(reusableUnit.CustomPath);
                if(unit == null)
                {
                    insertFile(reusableUnit.CustomPath);
                    return;
                }
            }

            switch (unit)
            {
                case ReusableItemType.Block:
                    if (unit == ReusableItemType.Block)
                    {
                        // A block is inserted at the selection; if a table was created, the
                        // captured field values are applied to it alone.
                        ExecuteGuardedAction("Browse and Add Reusable Block ", () =>
                        {
                            var insertionRange = FSTools.GetCurrentSelectionsRange();
                            blockTable = Block.CreateNew(false, insertionRange, reusableItem: reusableUnit);
                        });
                        if (blockTable != null)
                            cpController.UpdateCustomFields(blockTable.Range, usedProperties);
                    }
                    break;
                case ReusableItemType.Section:
                    // Title-level units and maps go through InsertReusableMapAction, and each
                    // refreshes the block buttons afterwards.
                    InsertReusableMapAction("Browse and Add Reusable Section ", () =>
                    {
                        Map.CreateNew(new CreationInfo.Map(TitleLevel.Section), reusableUnit);
                        DisableBlockButtons();
                    });
                    break;
                case ReusableItemType.Part:
                    InsertReusableMapAction("Browse and Add Reusable Part", () =>
                    {
                        Map.CreateNew(new CreationInfo.Map(TitleLevel.Part), reusableUnit);
                        DisableBlockButtons();
                    });
                    break;
                case ReusableItemType.Chapter:
                    InsertReusableMapAction("Browse and Add Reusable Chapter", () =>
                    {
                        Map.CreateNew(new CreationInfo.Map(TitleLevel.Chapter), reusableUnit);
                        DisableBlockButtons();
                    });
                    break;
                case ReusableItemType.Map:
                    InsertReusableMapAction("Browse and Add Reusable Map ", () =>
                        {
                            Map.CreateNew(null, reusableUnit);
                            DisableBlockButtons();
                        });
                    break;
            }
        }

        public void MnuReusableItems_Retrieve_Browse_Click(IRibbonControl ctrl)
        {
            // Lets the user browse for a unit file and insert it.
            InsertReusableUnit();
        }

        private void SaveReusableMap(StyleName styleName, ReusableItemType reusableItemType, string path = null)
        {
            // Finds the map, section, chapter or part that holds the selection by its title style;
            // null shows a message.
            Range saveRange = Map.GetMapRangeFromSelection(styleName);
            if (saveRange == null)
            {
                DlgMessages.CannotBeSavedAsReusableOverviewMap.Show();
            }
            else
            {
                int defaultItemNameLength = 50;
                // The proposed name is the first paragraph's text with special characters removed,
                // cut down to 50 characters when longer.
                var value = Core.Helpers.StringHelper.RemoveSpecialCharacters(saveRange.Paragraphs[1].Range.Text, false);
                value = value.Length > defaultItemNameLength
                    ? Core.Helpers.IOHelper.RestrictFileNameLength(value, defaultItemNameLength)
                    : value;
                var overviewMapInfo = OverviewMapInfoCollection.GetMapInfo(styleName);
                var useDefaultFolderForImport = string.IsNullOrWhiteSpace(path);
                string customPath = useDefaultFolderForImport ? null : path;
                
                // With no path given, the user confirms the name. Cancelling or an empty name
                // stops the save, and the path comes from GetReusableFilePath in the default
                // folder. With a path given, the range is written straight to it.
                if (useDefaultFolderForImport)
                {
                    var returnValues = UI.LaunchFileInput(overviewMapInfo.InputPurpose, value);

                    if (returnValues == null)
                        return;
                    //updating variables
                    value = returnValues.Item1;
                    if (string.IsNullOrEmpty(value))
                        return;

                    path = GetReusableFilePath(overviewMapInfo.ItemType, value, customPath);
                }

                // Writes the range as a Word document, tags the file with its type, marks the
                // blocks in the range as reusable and reloads the ribbon list that matches the
                // title style.
                saveRange.ExportFragment(path, WdSaveFormat.wdFormatDocumentDefault);
                AddReusableUnitMetadata(path, reusableItemType);

                DocTagger.TagBlocksInReusableMap(saveRange);
                if (string.Compare(styleName.Name, StyleNames.MapTitle.Name, true) == 0)
                {
                    RefreshReusableMapItems();
                }
                else
                if (string.Compare(styleName.Name, StyleNames.ChapterTitle.Name, true) == 0)
                {
                    RefreshReusableChapterItems();
                }
                else
                if (string.Compare(styleName.Name, StyleNames.PartTitle.Name, true) == 0)
                {
                    RefreshReusablePartItems();
                }
                else
                if (string.Compare(styleName.Name, StyleNames.SectionTitle.Name, true) == 0)
                {
                    RefreshReusableSectionItems();
                }
            }
        }

        public void SaveReusableBlock(string path)
        {
            // Runs with undo off. A selection outside any block shows a message and saves nothing.
            ExecuteGuardedAction("Save Reusable Block", () => //use ExecuteGuardedAction so that it does not clean up the doc
            {
                //selection returns the active selection position, e.g. if the table contains the active cursor.
                Range saveRange = Block.GetBlockRangeFromSelection();

                if (saveRange == null)
                {
                    DlgMessages.CannotBeSavedAsReusableBlock.Show();
                    return;
                }
                int defaultItemNameLength = 50;
                // The proposed name is the block label with special characters removed, cut to 50
                // characters when longer.
                var value = Core.Helpers.StringHelper.RemoveSpecialCharacters(Block.GetBlockLabel(saveRange), false);
                value = value.Length > defaultItemNameLength
                    ? Core.Helpers.IOHelper.RestrictFileNameLength(value, defaultItemNameLength)
                    : value;
                var useDefaultFolderForImport = string.IsNullOrWhiteSpace(path);
                string customPath = useDefaultFolderForImport ? null : path;
                if (useDefaultFolderForImport)
                {
                    var returnValues = UI.LaunchFileInput(InputPurpose.SaveAsReusableBlock, value);

                    if (returnValues == null)
                        return;
                    //updating variables
                    value = returnValues.Item1;
                    if (string.IsNullOrEmpty(value))
                        return;

                    // Unlike maps, the block prompt also returns a folder, which becomes the
                    // custom path.
                    customPath = returnValues.Item2;
                    path = GetReusableFilePath(ReusableItemType.Block, value, customPath);
                }

                // Exports the block, writes the type property, then strips continue markers from
                // the saved copy, tags the block table and reloads the block list.
                saveRange.ExportFragment(path, WdSaveFormat.wdFormatDocumentDefault);
                Globals.Application.System.Cursor = WdCursorType.wdCursorWait;

                AddReusableUnitMetadata(path, ReusableItemType.Block);

                CleanContinueAll(saveRange, path);

                DocTagger.TagReusableBlock(saveRange.Tables[1]);
                RefreshReusableBlockItems();
            }, allowUndo: false);
        }

        public void RefreshReusableItems(ReusableItemType reusableItemType)
        {
            // Reloads the ribbon list for the given type.
            switch (reusableItemType)
            {
                case ReusableItemType.Block:
                    RefreshReusableBlockItems();
                    break;
                case ReusableItemType.Chapter:
                    RefreshReusableChapterItems();
                    break;
                case ReusableItemType.Map:
                    RefreshReusableMapItems();
                    break;
                case ReusableItemType.Part:
                    RefreshReusablePartItems();
                    break;
                case ReusableItemType.Section:
                    RefreshReusableSectionItems();
                    break;
            }
        }

        public void SaveReusableUnitToSharePoint(StyleName styleName)
        {
            var mapRng = Map.GetMapRangeFromSelection(styleName);
            if (mapRng == null)
            {
                DlgMessages.CannotBeSavedAsReusableOverviewMap.Show();
            }
            else
            {
                // Nothing happens without SharePoint credentials.
                var cred = SharePoint.Integration.UI.AuthManager.GetCredentials();

                if (cred != null)
                {
                    ReusableItemType? type = null;

                    // The unit type follows the title style of the found range.
                    if (styleName == StyleNames.MapTitle)
                        type = ReusableItemType.Map;
                    else if (styleName == StyleNames.ChapterTitle)
                        type = ReusableItemType.Chapter;
                    else if (styleName == StyleNames.PartTitle)
                        type = ReusableItemType.Part;
                    else if (styleName == StyleNames.SectionTitle)
                        type = ReusableItemType.Section;

                    var name = FSTools.GetActiveDocumentTitle();

                    // The export runs only when the SharePoint window calls this function. It
                    // writes the range to a new temporary file and returns that path, and the
                    // document title is offered as the name.
                    Globals.UI.LaunchSaveToSharePoint(() =>
                    {
                        var mapInfo = OverviewMapInfoCollection.GetMapInfo(styleName);
                        var tempFilePath = System.IO.Path.GetTempFileName();

                        mapRng.ExportFragment(tempFilePath, WdSaveFormat.wdFormatDocumentDefault);
                        Globals.Application.System.Cursor = WdCursorType.wdCursorWait;

                        return tempFilePath;
                    }, 
                    type.Value, name);
                }
            }
        }

        public void SaveBlockToSharePoint()
        {
            //selection returns the active selection position, e.g. if the table contains the active cursor.
            var rng = Block.GetBlockRangeFromSelection();

            if (rng == null)
            {
                DlgMessages.CannotBeSavedAsReusableBlock.Show();
            }
            else
            {
                var cred = SharePoint.Integration.UI.AuthManager.GetCredentials();

                if (cred != null)
                {
                    var name = FSTools.GetActiveDocumentTitle();

                    // As with maps, the block is exported to a temporary file only when the upload
                    // window asks for it.
                    Globals.UI.LaunchSaveToSharePoint(() =>
                    {
                        var tempFilePath = System.IO.Path.GetTempFileName();


                        rng.ExportFragment(tempFilePath, WdSaveFormat.wdFormatDocumentDefault);
                        Globals.Application.System.Cursor = WdCursorType.wdCursorWait;

                        return tempFilePath;
                    }, 
                    ReusableItemType.Block, name);
                }
            }
        }

        public void SearchReusableUnitInSharePoint(ReusableItemType? reusableItemType = null)
        {
            var cred = SharePoint.Integration.UI.AuthManager.GetCredentials();

            if (cred != null)
            {
                // The search window calls back with the unit type and the local path of the
                // downloaded file, from which a custom item named after the file is built.
                Globals.UI.LaunchSearchInSharePoint(null, (type, path) =>
                {
                    CustomReusableItem reusableItem =
                        new CustomReusableItem() { CustomPath = path };
                    reusableItem.Type = type;
                    reusableItem.Name = Path.GetFileNameWithoutExtension(path);
                    ((IItemBase)reusableItem).Location = "CustomLocal";
                    switch (type)
                    {
                        case ReusableItemType.Map:
                            // Maps, parts, sections and chapters are inserted, and the cursor is
                            // moved to the end of the new unit's range when it can be found.
                            Map.CreateNew(null, reusableItem);
                            var mapRange = Map.GetMapRangeFromSelection(StyleNames.MapTitle);
                            if (mapRange != null)
                            {
                                mapRange.CollapseToEnd().Select();
                            }
                            break;
                        case ReusableItemType.Block:
                            var insertionRange = FSTools.GetCurrentSelectionsRange();
                            // A block is inserted at the selection without moving the cursor
                            // afterwards.
                            Block.CreateNew(false, insertionRange, reusableItem: reusableItem);
                            break;
                        case ReusableItemType.Part:
                            Map.CreateNew(new CreationInfo.Map(TitleLevel.Part), reusableItem);
                            var partrng = Map.GetMapRangeFromSelection(StyleNames.PartTitle);
                            if (partrng != null)
                            {
                                partrng.CollapseToEnd().Select();
                            }
                            break;
                        case ReusableItemType.Section:
                            Map.CreateNew(new CreationInfo.Map(TitleLevel.Section), reusableItem);
                            var secrng = Map.GetMapRangeFromSelection(StyleNames.SectionTitle);
                            if (secrng != null)
                            {
                                secrng.CollapseToEnd().Select();
                            }
                            break;
                        case ReusableItemType.Chapter:
                            Map.CreateNew(new CreationInfo.Map(TitleLevel.Chapter), reusableItem);
                            var chaprng = Map.GetMapRangeFromSelection(StyleNames.ChapterTitle);
                            if (chaprng != null)
                            {
                                chaprng.CollapseToEnd().Select();
                            }
                            break;
                    }

                    return true;
                });
            }
        }

        #region INIT
        /// <summary>
        /// this is all init, from and old class
        /// </summary>
        private void InitFSPro()
        {
            // Init order matters: the UI manager and message-box hook come first because later
            // steps may show dialogs, and settings and language are loaded before any translated
            // text is read.
            Globals.UI = this.UI = new TorlaRio.FSPro.UI.UIManager();
            DialogMsg.showMsg = ShowMessageBox;
            StoreInfo.RegisterFSProInfo();

            Globals.Settings = StoreHelper.ReadOrDefault<FSPro5Settings>();
            if (!string.IsNullOrEmpty(Globals.Settings.Language))
            {
                //resets language from settings
                Languages.Default = Languages.GetLanguage(Globals.Settings.Language);
            }

            // do loadup of TranslationHelper here so that everything's here once 
            // and we don't need to bother about it later
            TranslationHelper.GetTranslation("dummy", string.Empty);
            LogHelper.Timing("Ribbon_TranslationHelper Initialized");

            // Needs the ribbon field, which Ribbon_LoadBase sets before calling InitFSPro.
            TranslateRibbon();

            Globals.ElementCreationSettings = StoreHelper.ReadOrDefault<ElementCreationSettings>();
            LoadSettings();

            WordThemes.SetThemeAndIcons();

            // This instance serves as style provider and ribbon before the dynamic lists and
            // updater start.
            FontSetManager.StyleProvider = this;
            Globals.Ribbon = this;

            InitDynamic();
            LogHelper.Timing("Ribbon_FSPro Initialized");

            InitUpdates();
            // SharePoint sign-in uses the same UI manager.
            SharePoint.Integration.UI.AuthManager.Initialize(this.UI);
        }

        public static void LoadSettings()
        {
            // Loads the system settings at most once per process. The flag is set before the file
            // check, so a missing file is not tried again later.
            var instance = Core.SystemSettings.Instance;

            if (instance.Instantiated)
                return;

            instance.Instantiated = true;

            var appSettingsFilePath = StoreRegistry.ProgFilesFile("Data\\SystemSettings.dat", null);

            LogHelper.Info($"Trying to retrieve settings from : {appSettingsFilePath}");

            if (!File.Exists(appSettingsFilePath)) return;

            // Expects an XML file of "Setting" rows with Name and Value columns.
            var ds = new DataSet("Settings");
            var dt = new DataTable("Setting");
            ds.Tables.Add(dt);
            dt.Columns.Add("Name", typeof(string));
            dt.Columns.Add("Value", typeof(string));

            // DTDs are ignored and no resolver is set, so the reader fetches no external
            // resources.
            var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
            using (var reader = XmlReader.Create(appSettingsFilePath, readerSettings))
            {
                ds.ReadXml(reader);
            }

            foreach (DataRow dr in dt.Rows)
            {
                LogHelper.Info($"Setting {dr[0]} : {dr[1]}");
                // Each row's name and value are logged and added in file order.
                instance.AddSetting(dr[0].ToString(), dr[1].ToString());
            }
        }

        public List<string> GetAvailableFonts()
        {
            // Without a Word application an empty list is returned and nothing is cached.
            if (Globals.Application == null)
                return new List<string>();

            // Font names are read from Word once, sorted and cached in Globals.FontNames for later
            // calls.
            if (Globals.FontNames == null)
            {
                List<string> names = new List<String>();
                foreach (string FontName in Globals.Application.FontNames)
                {
                    names.Add(FontName);
                }
                names.Sort();
                Globals.FontNames = names;
            }

            return Globals.FontNames;
        }

        private void TranslateRibbon()
        {
            // Sets the translated update caption, restores the version message, refreshes the
            // ribbon and retranslates the outline pane titles.
            updateText = TranslationHelper.GetTranslation("Toolbar.BtnUpdateNow", "Update Now");

            ((IUpdaterUI)this).SetMessage(Translations.CurrentVersion.Text + " " + Updater.GetVersion());
            ribbon.Invalidate();
            DocManager.UpdatePaneTitles();
        }

        private void InitUpdates()
        {
            // The updater gets this instance as its UI, then the version message is set and an
            // update check starts.
            ribbon.InvalidateControl("BtnUpdateSettings");
            Updater.Initialize(this);

            ((IUpdaterUI)this).SetMessage(Translations.CurrentVersion.Text + " " + Updater.GetVersion());
            Updater.CheckForUpdates();
        }

        private void UpdateNow()
        {
            // Starts the updater's UI with false as its argument.
            Updater.LaunchUI(false);
        }

        private void ShowUpdateDialog()
        {
            // Shows the updater's settings window.
            TorlaRio.Update.UI.UIManager.ShowSettings();
        }
        #endregion
        #region IUpdaterUI

        void IUpdaterUI.SetMessage(string msg)
        {
            // Stores the message and re-queries the update button so its label changes.
            updateMsg = msg;
            ribbon.InvalidateControl("BtnUpdateNow");
        }



        public bool ApplyFontSet(string fontSetName)
        {
            // Applies the first font set with the given name; a null name matches the built-in
            // default. With no match false is returned.
            foreach (var fs in CurrentState.CustomFontSets)
            {
                if (fs.Name == fontSetName)
                    return ApplyFontSet(fs);
            }
            return false;
        }

        public bool ApplyFontSetByNamedItem(NamedItemBase targetItem)
        {
            // Reloads the font sets first, then applies the built-in default for a null target, or
            // else the set matching both name and location.
            RefreshStyleSets();
            foreach (var fs in CurrentState.CustomFontSets)
            {
                     //default has null name and Null location in stored in the registry. So when comparing with defualt one have to unpack it and compare the null values check for null fields present
                        if (targetItem == null)
                        {
                            if (fs.Name == null)
                                return ApplyFontSet(fs);
                        }
                        else if (fs.Name == targetItem.Name && fs.Location == targetItem.Location)
                            return ApplyFontSet(fs);
            }

            return false;
        }

        public string FontSetName
        {
            get
            {
                // Returns the active set's name with its suffix, or null when none is active.
                var set = CurrentState.ActiveFontSet as Store.FontSet;
                if (CurrentState.ActiveFontSet != null)
                    return CurrentState.ActiveFontSet.NameAndSuffix;
                return null;
            }
        }

        public NamedItemBase FontSet
        {
            get
            {
                // The font set currently active in the ribbon state.
                return CurrentState.ActiveFontSet;
            }
        }

        public bool IsAttached
        {
            get
            {
                // Whether the ribbon state counts a document as attached.
                return CurrentState.IsAttached;
            }
        }

        #endregion
    }
}
