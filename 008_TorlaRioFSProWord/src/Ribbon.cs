/*
 * Acts as the COM-visible callback target for a Word ribbon. It returns the custom UI XML from an
 * embedded resource, answers Word's getter callbacks (labels, visibility, enabled, pressed,
 * images, dynamic menus) from one shared RibbonState, and handles the button clicks. Most handlers
 * that change the document run their work through ExecuteGuardedAction, which turns off screen
 * updating, can bundle an undo record, reports errors and refreshes the outline. When state
 * changes, the code invalidates controls or the whole ribbon so Word calls the getters again.
 * Ribbon_Load must run first, because it stores the IRibbonUI that most methods use and then runs
 * InitFSPro.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.IO;
using System.Xml.Linq;
using System.Runtime.InteropServices;
using System.Drawing.Text;
using System.Windows.Media;
using TorlaRio.Core.Helpers;
using TorlaRio.Core.License;
using TorlaRio.Core.Store;
using TorlaRio.FSPro.UI;
using TorlaRio.FSPro.Store;
using TorlaRio.FSPro.Validations;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;
using IWin32Window = System.Windows.Forms.IWin32Window;
using Selection = Microsoft.Office.Interop.Word.Selection;
using TorlaRio.FSPro.Word.Elements;
using TorlaRio.FSPro.Word.Properties;
using TorlaRio.FSPro.Word.Domain;
using TorlaRio.FSPro.Domain;
using TorlaRio.FSPro.UI.Dialogs;
using TorlaRio.FSPro.Enums;
using TorlaRio.FSPro.Enums.UserInput;
using TorlaRio.FSPro.Store.UIData;
using TorlaRio.FSPro.Word.Elements.TabPage;
using TorlaRio.FSPro.Validations.Rules;
using TorlaRio.FSPro.Word.TableManager;
using TorlaRio.Update;
using TorlaRio.Core.I18n;
using TorlaRio.Core;

namespace TorlaRio.FSPro.Word
{
    using Word = Microsoft.Office.Interop.Word;

    [ComVisible(true)]
    public partial class Ribbon : IFSProRibbon, IRibbonExtensibility, IStyleProvider, IUpdaterUI
    {
        #region Private Members
        /// <summary>
        /// The IRibbonUI handed over in Ribbon_Load. Invalidate and InvalidateControl on it make
        /// Word call the getter callbacks again. It is null until Ribbon_Load runs.
        /// </summary>
        private IRibbonUI ribbon;
        /// <summary>
        /// The single state object that every getter callback reads. The reference is readonly, so
        /// the code changes its properties in place and never replaces the object.
        /// </summary>
        private readonly RibbonState CurrentState = RibbonState.Default();
        /// <summary>
        /// Language menu entries. GetLanguages builds them on its first call and reuses them on
        /// later calls.
        /// </summary>
        private ButtonItem[] LanguageButtons;
        /// <summary>
        /// Created in InitFSPro and also stored in Globals.UI. Dialog handlers call LaunchUI and
        /// then read the result with GetLastUserInput&lt;T&gt;.
        /// </summary>
        private UIManager UI;
        /// <summary>
        /// Translated label of the update button, set in TranslateRibbon. GetLabel returns it for
        /// BtnUpdateNow, and GetUpdateNowLabel combines it with updateMsg.
        /// </summary>
        private string updateText;
        /// <summary>
        /// Status text set through IUpdaterUI.SetMessage, for example the current version string
        /// built in TranslateRibbon and InitUpdates.
        /// </summary>
        private string updateMsg;
        #endregion

        #region Interface
        /// <summary>
        /// Entry point for other code when the attach state of the active document may have
        /// changed. It delegates to ApplyRibbonMode.
        /// </summary>
        void IFSProRibbon.SetupRibbonMode()
        {
            ApplyRibbonMode();
        }

        /// <summary>
        /// Records the style name and invalidates only the style combo box, so
        /// GetStylesUpdateSelection returns the new name.
        /// </summary>
        void IFSProRibbon.UpdateStyleDisplay(string style)
        {
            CurrentState.SelectedStyle = style;
            ribbon.InvalidateControl("cboFSProStyleList");
        }

        /// <summary>
        /// Applies a selection Context to the ribbon state. It reloads the allowed style list,
        /// refreshes table state only when a table flag differs, copies the map and block flags,
        /// recomputes the info-type image, and ends with a full invalidation.
        /// </summary>
        void IFSProRibbon.DisableByContext(Context ctx)
        {
            ReloadStyleItems(ctx.ValidStyles);
            // UpdateTableItems runs RibbonState.Update with the whole context. That update is
            // skipped when CanInsertTable, CanDeleteTable and InMap all already match the stored
            // state.
            if (CurrentState.EnableTableItems != ctx.CanInsertTable
                    || CurrentState.CanDeleteTable != ctx.CanDeleteTable
                    || CurrentState.CanEnableAccessTable != ctx.InMap)
            {
                UpdateTableItems(ctx);
            }
            if (CurrentState.EnableMapReusable != ctx.InMap || CurrentState.EnableBlockReusable != ctx.InBlock)
            {
                CurrentState.EnableMapReusable = ctx.InMap;
                CurrentState.EnableBlockReusable = ctx.InBlock;
            }
            // With no argument, SelectInfoType reads the info type of the block or map under the
            // current selection.
            SelectInfoType();
            ribbon.Invalidate();
        }

        /// <summary>
        /// The argument only controls whether the attach menu is enabled (GetAttachMenuEnabled).
        /// IsAttached is worked out again from the active document. The null check on ribbon allows
        /// this to be called before Ribbon_Load.
        /// </summary>
        void IFSProRibbon.SetHasDocuments(bool yes)
        {
            bool attached = DocManager.Active != null && DocManager.Active.IsAttached;
            CurrentState.IsAttached = attached;
            CurrentState.MnuFSProQSEnable = yes;
            if (ribbon != null)
            {
                ribbon.Invalidate();
            }
        }

        void IFSProRibbon.SetStyleButtons(Selection sel)
        {
            // Passes the given selection on, so the bullet toggle states come from that selection
            // and not from the application's current one.
            SetBulletButtons(sel);
        }

        void IFSProRibbon.SetOutlineClosed()
        {
            // The pane is hidden only once it is initialized. The invalidation below still runs,
            // so GetItemPressed reports the pane's real state.
            if (DocManager.Active != null && DocManager.Active.Pane.IsInitialized)
            {
                DocManager.Active.Pane.Visible = false;
            }
            ribbon.InvalidateControl("BtnShowOutline");
        }

        /// <summary>
        /// Read by other code to learn the mode that the user last chose through
        /// OnModeSelectionChange.
        /// </summary>
        bool IFSProRibbon.IsAssistedMode { get { return CurrentState.IsAssistedMode; } }
        #endregion

        #region Init/ Reload
        /// <summary>
        /// Reads the style name of the current selection's range and sends it through
        /// Globals.Ribbon, which the constructor sets to this instance.
        /// </summary>
        private void UpdateStyleDisplay()
        {
            Globals.Ribbon.UpdateStyleDisplay(Globals.Application.Selection.Range.GetStyleName());
        }

        /// <summary>
        /// Runs once from InitFSPro, after ribbon has been set. It applies the attach mode, then
        /// loads font sets (before the active set is chosen), then the reusable maps and blocks,
        /// then the user-defined tables.
        /// </summary>
        private void InitDynamic()
        {
            ApplyRibbonMode();
            RefreshStyleSets();
            RefreshReusableMapItems();
            RefreshReusableBlockItems();
            RefreshCustomTableItems();
        }
        /// <summary>
        /// Works out IsAttached again from the active document, selects the active font set and
        /// invalidates everything. The null check covers calls that arrive through SetupRibbonMode
        /// before Ribbon_Load.
        /// </summary>
        private void ApplyRibbonMode()
        {
            var attached = DocManager.Active != null && DocManager.Active.IsAttached;
            CurrentState.IsAttached = attached;
            RefreshActiveFontSet();
            if (ribbon != null)
            {
                ribbon.Invalidate();
            }
        }

        /// <summary>
        /// A null context leaves the state as it is and causes no invalidation.
        /// </summary>
        private void UpdateTableItems(Context ctx)
        {
            if (ctx != null)
            {
                UpdateState(ctx);
                ribbon.Invalidate();
            }
        }
        /// <summary>
        /// Label callback for the fixed split-button slots. The Tag holds the slot index into
        /// CustomTables or CustomFontSets. A slot past the end of the list gets an empty label. For
        /// example, with three custom tables, tag "4" gives "". For style slots, the default font
        /// set shows FSProStyles.DefaultName instead of its own name.
        /// </summary>
        public string GetCustomItemLabel(IRibbonControl ctrl)
        {
            // Int32.Parse throws a FormatException if the Tag is missing or not a number.
            int index = Int32.Parse(ctrl.Tag);
            if (ctrl.Id.StartsWith("TableItem"))
            {
                return CurrentState.CustomTables.Count > index ? CurrentState.CustomTables.ElementAt(index).NameAndSuffix : string.Empty;
            }
            if (ctrl.Id.StartsWith("StyleItem"))
            {
                if (CurrentState.CustomFontSets.Count > index)
                {
                    var fs = CurrentState.CustomFontSets.ElementAt(index);
                    return fs != CurrentState.DefaultFontSet ? fs.NameAndSuffix : FSProStyles.DefaultName;
                }
                return string.Empty;
            }
            return string.Empty;
        }
        /// <summary>
        /// A slot is visible only when its Tag index is smaller than the list count. For example,
        /// with two font sets, StyleItem_0 and StyleItem_1 are shown and StyleItem_2 is hidden. Ids
        /// that match neither prefix are hidden.
        /// </summary>
        public bool GetCustomItemVisible(IRibbonControl ctrl)
        {
            var index = Int32.Parse(ctrl.Tag);
            if (ctrl.Id.StartsWith("TableItem_"))
            {
                return CurrentState.CustomTables.Count > index;
            }
            if (ctrl.Id.StartsWith("StyleItem_"))
            {
                return CurrentState.CustomFontSets.Count > index;
            }
            return false;
        }

        /// <summary>
        /// Only user-defined tables go into the split-button list. Built-in table types have their
        /// own buttons.
        /// </summary>
        private void RefreshCustomTableItems()
        {
            CurrentState.CustomTables = SettingsManager.GetTables().Where(f => f.IsUserDefined).ToList();
            InvalidateSplitButton(tableNotStyle: true);
        }

        /// <summary>
        /// Invalidates the ten slot ids "TableItem_0" to "TableItem_9" or "StyleItem_0" to
        /// "StyleItem_9". Word then calls the label, visibility and image callbacks for each of
        /// them again.
        /// </summary>
        private void InvalidateSplitButton(bool tableNotStyle)
        {
            var splitButtonControlName = tableNotStyle ? "Table" : "Style";
            for (int i = 0; i < 10; i++)
            {
                ribbon.InvalidateControl(splitButtonControlName + "Item_" + i);
            }
        }
        /// <summary>
        /// Reloads the reusable maps from the settings store and invalidates the dynamic menu, so
        /// GetCustomMaps rebuilds it with fresh indices.
        /// </summary>
        private void RefreshReusableMapItems()
        {
            CurrentState.CustomMaps = SettingsManager.GetReusable(ReusableItemType.Map);
            ribbon.InvalidateControl("MnuCustomMaps");
        }
        /// <summary>
        /// Same as the map refresh, for reusable blocks and the MnuCustomBlocks menu read by
        /// GetCustomBlocks.
        /// </summary>
        private void RefreshReusableBlockItems()
        {
            CurrentState.CustomBlocks = SettingsManager.GetReusable(ReusableItemType.Block);
            ribbon.InvalidateControl("MnuCustomBlocks");
        }
        /// <summary>
        /// Replaces the style combo's list with the styles that are valid in the current context.
        /// SetStyle refuses any style that is not in this list.
        /// </summary>
        private void ReloadStyleItems(StyleName[] list)
        {
            CurrentState.Styles.Clear();
            CurrentState.Styles = list.ToList();
            ribbon.InvalidateControl("cboFSProStyleList");
        }
        /// <summary>
        /// The default set is computed from the list that was just loaded. RefreshActiveFontSet
        /// runs after both are set because it reads CustomFontSets.
        /// </summary>
        private void RefreshStyleSets()
        {
            CurrentState.CustomFontSets = FontSetManager.GetFontSets();
            CurrentState.DefaultFontSet = FontSetManager.GetDefault(CurrentState.CustomFontSets);
            RefreshActiveFontSet();
            InvalidateSplitButton(tableNotStyle: false);
        }
        /// <summary>
        /// For an attached document, the active set is the one whose name equals the document's
        /// FontSetName, or null if none matches. Otherwise it is the first loaded set, or null if
        /// the list is empty. GetSelectedFontSetImage treats a null active set as slot 0.
        /// </summary>
        private void RefreshActiveFontSet()
        {
            if (DocManager.Active != null && DocManager.Active.IsAttached)
            {
                CurrentState.ActiveFontSet = CurrentState.CustomFontSets.FirstOrDefault(
                        f => string.Equals(f.Name, DocManager.Active.Settings.FontSetName));
            }
            else if (CurrentState.CustomFontSets != null)
            {
                CurrentState.ActiveFontSet = CurrentState.CustomFontSets.FirstOrDefault();
            }
        }
        /// <summary>
        /// The two toggles never both show as pressed. The ordered button follows ListIsOrdered,
        /// and the bullets button is pressed only for a list paragraph that is not ordered. For
        /// example, a numbered item gives ordered=true and bullets=false, and plain text gives both
        /// false.
        /// </summary>
        private void SetBulletButtons(Word.Selection sel = null)
        {
            if (sel == null)
            { sel = Globals.Application.Selection; }
            CurrentState.BtnOrderedListChecked = FSTools.ListIsOrdered(sel.Range);
            CurrentState.BtnBulletsChecked = FSTools.ListLevel(sel.Range).HasValue && !CurrentState.BtnOrderedListChecked;
            ribbon.InvalidateControl("BtnBullets");
            ribbon.InvalidateControl("BtnOrderedList");
        }
        #endregion

        #region Ctor
        /// <summary>
        /// Runs once, before the first instance is created. It turns on debug logging and records
        /// the start of initialization timing.
        /// </summary>
        static Ribbon()
        {
            LogHelper.EnableDebugging();
            LogHelper.Info("App Started on " + Environment.MachineName);
            LogHelper.Timing("Ribbon_Begin Init");
        }
        /// <summary>
        /// Registers this instance in Globals.Ribbon. InitFSPro assigns it again later.
        /// </summary>
        public Ribbon()
        {
            Globals.Ribbon = this;
        }

        /// <summary>
        /// Copies the selection context into the shared ribbon state. The caller must invalidate
        /// the ribbon afterwards.
        /// </summary>
        public void UpdateState(Context ctx)
        {
            CurrentState.Update(ctx);
        }

        #endregion
        #region IRibbonExtensibility Members
        /// <summary>
        /// Compares the requested name with every manifest resource name, ignoring case, and
        /// returns the full text of the first match. It returns null when no name matches.
        /// </summary>
        private static string GetResourceText(string resourceName)
        {
            var asm = System.Reflection.Assembly.GetExecutingAssembly();
            var resourceNames = asm.GetManifestResourceNames();
            for (int i = 0; i < resourceNames.Length; ++i)
            {
                if (string.Compare(resourceName, resourceNames[i], StringComparison.OrdinalIgnoreCase) == 0)
                {
                    using (StreamReader resourceReader = new StreamReader(asm.GetManifestResourceStream(resourceNames[i])))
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
        #endregion

        #region Event Handlers
        /// <summary>
        /// Parameterless body type for ExecuteGuardedAction. The click handlers pass lambdas, which
        /// convert to it.
        /// </summary>
        delegate void GuardedAction();

        /// <summary>
        /// Tab key callback. When the active document is attached, Tab inside a top-level table
        /// (nesting level 1) goes to WordHandler.TabPressed. In any other position it moves one
        /// cell to the right. Setting cancelDefault to true stops Word's own Tab handling. When the
        /// document is not attached, Word handles Tab as usual.
        /// </summary>
        public void TabPressed(IRibbonControl ctrl, ref bool cancelDefault)
        {
            if (DocManager.Active.IsAttached)
            {
                var zSel = FSTools.GetCurrentSelection();
                // Word collections are 1-based, so Tables[1] is the first table that the selection
                // range touches.
                var table = zSel.Range.Tables.Count > 0 ? zSel.Range.Tables[1] : null;
                if (table != null && table.NestingLevel == 1)
                {
                    WordHandler.TabPressed();
                }
                else
                {
                    // These COM movement arguments are passed by reference as boxed objects: move
                    // one cell, without extending the selection.
                    object unit = Word.WdUnits.wdCell;
                    object count = 1;
                    object extend = Word.WdMovementType.wdMove;
                    zSel.MoveRight(ref unit, ref count, ref extend);
                }
                cancelDefault = true;
            }
            else cancelDefault = false;
        }

        /// <summary>
        /// Word calls this once after loading the ribbon XML. The IRibbonUI is stored before
        /// InitFSPro because initialization invalidates controls. Failures are reported through
        /// HandleError and are not passed back to Word.
        /// </summary>
        public void Ribbon_Load(IRibbonUI ribbonUI)
        {
            this.ribbon = ribbonUI;
            try
            {
                InitFSPro();
            }
            catch (Exception ex)
            { Globals.HandleError("Init FSPro", ex); }
        }
        /// <summary>
        /// Attaches the active document step by step. An already attached document only refreshes
        /// the mode. Otherwise the steps are: license check, read-only check (with a message),
        /// legacy check, setting IsAttached, and setting the spelling language. A failed license or
        /// read-only check clears the state flag and stops.
        /// </summary>
        void AttachFSPro()
        {
            if (DocManager.Active.IsAttached) { ApplyRibbonMode(); return; }
            try
            {
                LicenseHelper.CheckLicense();
                if (!LicenseHelper.IsValid)
                {
                    CurrentState.IsAttached = false;
                    return;
                }
                // IsReadonly receives the message to show when the document is read-only.
                if (DocManager.Active.IsReadonly(DlgMessages.MustNotBeReadonlyAttach)) { CurrentState.IsAttached = false; return; }
                DocManager.Active.CheckNotLegacy();
                // Legacy documents are not switched to attached. The state flag is still copied
                // from the document below.
                if (!DocManager.Active.IsLegacyVersion)
                {
                    try
                    {
                        // A COMException here shows the "close before attach" message and returns,
                        // leaving CurrentState.IsAttached unchanged.
                        DocManager.Active.IsAttached = true;
                    }
                    catch (COMException)
                    {
                        TorlaRio.FSPro.Word.Properties.DlgMessages.MustCloseBeforeAttach.Show();
                        return;
                    }
                    FSTools.setSpellingLanguage();
                }
                // After a successful attach, the state mirrors the document's real flag.
                CurrentState.IsAttached = DocManager.Active.IsAttached;
            }
            catch (Exception ex) { Globals.HandleError("Enable FSPro", ex); }
        }
        #region IRibbonExtensibility Members

        /// <summary>
        /// Word passes a ribbon ID, but this returns the same embedded XML for every ID.
        /// </summary>
        public string GetCustomUI(string ribbonID)
        {
            return GetResourceText("TorlaRio.FSPro.Word.Ribbon.xml");
        }
        #endregion
        /// <summary>
        /// Image callback for static control images, looked up by their image id.
        /// </summary>
        public stdole.IPictureDisp GetImage(string imageId)
        { return ImageHelper.GetImage(imageId); }
        /// <summary>
        /// Puts a checkmark on the style-set slot that holds the active font set. Because
        /// &amp;&amp; binds tighter than ||, the test is (selected&lt;0 and id 0) or id equals
        /// selected. For example, if the active set is at index 2, only tag "2" gets the checkmark.
        /// If ActiveFontSet is null or not in the list, the index is -1 and tag "0" gets it.
        /// </summary>
        public stdole.IPictureDisp GetSelectedFontSetImage(IRibbonControl ctrl)
        {

            int id = Int32.Parse(ctrl.Tag);
            int selectedIndex = CurrentState.CustomFontSets.IndexOf(CurrentState.ActiveFontSet);
            var image = (selectedIndex < 0) && (id == 0) || (id == selectedIndex) ? "checkbox_blue" : null;
            return string.IsNullOrEmpty(image) ? null : ImageHelper.GetImage(image);
        }
        /// <summary>
        /// Falls back to the generic assign image while no info type image is set.
        /// </summary>
        public stdole.IPictureDisp GetInfoTypeImage(IRibbonControl ctrl)
        { return ImageHelper.GetImage(string.IsNullOrEmpty(CurrentState.CurrentInfoTypeImage) ? "webpage_assign_info" : CurrentState.CurrentInfoTypeImage); }

        /// <summary>
        /// The main tab label shows the assisted-mode text only when the document is attached and
        /// assisted mode is on. Other controls use their id as the label, except the update button,
        /// which uses updateText.
        /// </summary>
        public string GetLabel(IRibbonControl ctrl)
        {
            if (ctrl.Id == "ribFSProMain")
            {
                var attached = DocManager.Active != null && DocManager.Active.IsAttached;
                var label = attached && CurrentState.IsAssistedMode ? Messages.RibbonLabelAssistedMode : Messages.RibbonLabel;
                return label.Text;
            }
            else if (ctrl.Id == "BtnUpdateNow")
                return updateText;
            return ctrl.Id;

        }
        /// <summary>
        /// Controls tagged "Assisted" or "Expert" are visible only in the matching mode. For
        /// example, "Expert" is hidden while IsAssistedMode is true. Untagged controls and controls
        /// with any other tag are visible.
        /// </summary>
        public bool GetVisible(IRibbonControl ctrl)
        {
            if (ctrl.Tag == null) { return true; }
            if (ctrl.Tag.Equals("Assisted") || ctrl.Tag.Equals("Expert"))
            {
                return ctrl.Tag.Equals(CurrentState.IsAssistedMode ? "Assisted" : "Expert");
            }
            return true;
        }
        /// <summary>
        /// Visible only when the tag check passes and assisted mode is on. A control tagged
        /// "Expert" therefore never shows here.
        /// </summary>
        public bool GetBoxAssistedInfoTypeVisibleStatus(IRibbonControl ctrl)
        {
            if (GetVisible(ctrl))
                return CurrentState.IsAssistedMode;
            return false;

        }
        /// <summary>
        /// When not attached, every control using this callback is disabled. When attached,
        /// btnInfoType is enabled only inside a map, BtnBlock__btn only after the first map
        /// (DocReader.IsAfterFirstMap), and all other controls are enabled.
        /// </summary>
        public bool GetEnable(IRibbonControl ctrl)
        {
            if (CurrentState.IsAttached && (ctrl.Id == "btnInfoType" || ctrl.Id == "BtnBlock__btn"))
                return ctrl.Id == "BtnBlock__btn" ? DocReader.IsAfterFirstMap() : CurrentState.Context.InMap;
            return CurrentState.IsAttached;

        }
        /// <summary>
        /// The delete, insert-row and numbering controls listed here depend only on CanDeleteTable.
        /// Every other table control needs an attached active document and EnableTableItems.
        /// </summary>
        public bool GetGroupTableEnable(IRibbonControl ctrl)
        {
            if (ctrl.Id == "BtnClassicTableDeleteRow" || ctrl.Id == "BtnTableDeleteRow"
                || ctrl.Id == "btnClassicDeleteTable" || ctrl.Id == "BtnClassicTableInsertRow1"
                || ctrl.Id == "BtnClassicTableNumberRows" || ctrl.Id == "btnDeleteTable")
                return CurrentState.CanDeleteTable;
            return DocManager.Active != null
                   && DocManager.Active.IsAttached
                   && CurrentState.EnableTableItems;
        }

        /// <summary>
        /// Controls that access tables are visible only while the selection is inside a block.
        /// </summary>
        public bool GetAccessTableItemsVisible(IRibbonControl ctrl)
        {
            return CurrentState.Context.InBlock;
        }
        /// <summary>
        /// While detached, both mode buttons are enabled, because either one attaches the document.
        /// Once attached, only the button for the other mode is enabled. The remove button is
        /// enabled only when attached, and unknown ids are disabled.
        /// </summary>
        public bool GetEnableMode(IRibbonControl ctrl)
        {
            var attached = DocManager.Active != null && DocManager.Active.IsAttached;
            if (ctrl.Id == "BtnEnableExpertMode")
            {
                return !attached || CurrentState.IsAssistedMode;
            }
            if (ctrl.Id == "BtnEnableAssistedMode")
            {
                return !attached || !CurrentState.IsAssistedMode;
            }
            if (ctrl.Id == "BtnRemoveFSPro")
            {
                return attached;
            }
            return false;
        }
        /// <summary>
        /// Follows the value last passed to SetHasDocuments.
        /// </summary>
        public bool GetAttachMenuEnabled(IRibbonControl ctrl)
        { return CurrentState.MnuFSProQSEnable; }
        /// <summary>
        /// Pressed state of the toggle buttons. The outline button is pressed only when the pane
        /// exists, is initialized and is visible. The bullet toggles read the flags set by
        /// SetBulletButtons.
        /// </summary>
        public bool GetItemPressed(IRibbonControl ctrl)
        {
            if (ctrl.Id == "BtnShowOutline")
            {
                return DocManager.Active != null && DocManager.Active.Pane.IsInitialized && DocManager.Active.Pane.Visible;
            }
            if (ctrl.Id == "BtnBullets")
            {
                return CurrentState.BtnBulletsChecked;
            }
            if (ctrl.Id == "BtnOrderedList")
            {
                return CurrentState.BtnOrderedListChecked;
            }
            return false;
        }

        /// <summary>
        /// Produces text such as "Update Now (message)" from the translated label and the updater's
        /// message.
        /// </summary>
        public string GetUpdateNowLabel(IRibbonControl ctrl)
        { return string.Format("{0} ({1})", updateText, updateMsg); }

        /// <summary>
        /// Translation keys are built from the control id: "Toolbar.&lt;id&gt;" here, with
        /// ".ScreenTip" and ".SuperTip" added for the two tip callbacks below.
        /// </summary>
        public string GetTranslatedLabel(IRibbonControl ctrl)
        {
            string key = string.Format("Toolbar.{0}", ctrl.Id);
            return TranslationHelper.GetTranslation(key);
        }
        public string GetTranslatedScreentip(IRibbonControl ctrl)
        {
            string key = string.Format("Toolbar.{0}.ScreenTip", ctrl.Id);
            return TranslationHelper.GetTranslation(key);
        }

        public string GetTranslatedSupertip(IRibbonControl ctrl)
        {
            string key = string.Format("Toolbar.{0}.SuperTip", ctrl.Id);
            return TranslationHelper.GetTranslation(key);
        }

        #region Mode
        /// <summary>
        /// The mode flag is set before attaching, so AttachFSPro and the label and visibility
        /// callbacks see the chosen mode. While ShortcutKeys.WriteOnly is set, the handler only
        /// registers shortcuts and returns. The mode flag is already changed at that point, but no
        /// attach or invalidation happens.
        /// </summary>
        public void OnModeSelectionChange(IRibbonControl ctrl)
        {
            CurrentState.IsAssistedMode = ctrl.Id == "BtnEnableAssistedMode";
            try
            {
                if (Elements.ShortcutKeys.WriteOnly)
                {
                    Elements.ShortcutKeys.RegisterShortcuts();
                    return;
                }
                AttachFSPro();
                ribbon.Invalidate();
            }
            catch (Exception ex) { Globals.HandleError(string.Format("Attaching {0} mode", CurrentState.IsAssistedMode ? "Assisted" : "Expert"), ex); }
        }
        /// <summary>
        /// Detaches the active document. ApplyRibbonMode reads the now false flag back into the
        /// state and invalidates, which disables the controls that require attachment.
        /// </summary>
        public void BtnRemoveFSPro_Click(IRibbonControl ctrl)
        {
            DocManager.Active.IsAttached = false;
            ApplyRibbonMode();
            ribbon.Invalidate();
        }
        #endregion
        #region Import/Export
        /// <summary>
        /// Runs a document change as one unit. Nothing happens while Globals.ChangesInProgress is
        /// set. The steps are: screen updating off, BeforeChangeDoc, an optional custom undo record
        /// so the action undoes in one step, then the action. Errors go to HandleError and are not
        /// rethrown. Callers pass allowUndo=false for exports and dialog-only work.
        /// </summary>
        private void ExecuteGuardedAction(string actionName, GuardedAction action, bool allowUndo = true)
        {
            if (Globals.ChangesInProgress) return;
            Globals.Application.ScreenUpdating = false;
            Globals.BeforeChangeDoc();

            Word.UndoRecord undo = null;
            try
            {
                // An undo record opens only when the global bundling setting and allowUndo are
                // both true. Otherwise undo stays null, so the finally block does not end a record
                // that was never started.
                if (Globals.BundledUndo && allowUndo)
                {
                    undo = Globals.Application.UndoRecord;
                    undo.StartCustomRecord(actionName);
                }
                action();
            }
            catch (Exception ex)
            {
                Globals.HandleError(actionName, ex);
            }
            finally
            {
                // The finally block runs after a normal finish, an early return inside the action,
                // or an exception. The outline refresh, the end of the undo record and the
                // restoring of screen updating happen in all three cases.
                DocManager.Active.UpdateOutline(false);

                if (undo != null) undo.EndCustomRecord();
                Globals.AfterChangeDoc();
                Globals.Application.ScreenUpdating = true;
                Globals.Application.ScreenRefresh();
            }
        }

        /// <summary>
        /// LaunchUI returns false when the dialog is cancelled, and nothing is inserted. Otherwise
        /// the chosen template from the dialog's last input is inserted.
        /// </summary>
        public void BtnWizard_Click(IRibbonControl ctrl)
        {
            ExecuteGuardedAction("Template Manager Click", () =>
            {
                if (!UI.LaunchUI(DialogName.TemplateManager)) return;
                Wizard ui = UI.GetLastUserInput<Wizard>();
                Elements.Template.Insert(ui.SelectedItem);
            });
        }



        /// <summary>
        /// getContent callback for the language menu. The first call builds one item per available
        /// language. Later calls refresh each item's Selected flag, so the checkmark follows the
        /// current language. ItemBuilder uses the checkmark image because these items have no
        /// Image.
        /// </summary>
        public string GetLanguages(IRibbonControl ctrl)
        {
            if (LanguageButtons == null)
            {
                // first time , init them 
                LanguageButtons = ButtonItem.FromList(TranslationHelper.AvailableLanguagesAsInfo());
            }
            else
            {
                foreach (var b in LanguageButtons)
                {
                    b.UpdateSelected();
                }
            }
            return ItemBuilder.BuildMenu(LanguageButtons);
        }

        /// <summary>
        /// The control id is the language code, so clicking the current language does nothing.
        /// First throws if no available language has that code. The new language is then applied,
        /// copied into settings and to spelling, saved, and the ribbon is translated again.
        /// </summary>
        public void OnLanguageChangeClicked(IRibbonControl ctrl)
        {

            if (ctrl.Id == TranslationHelper.Current.Code)
            { return; }
            var newValue = TranslationHelper.AvailableLanguages().First(x => x.Code == ctrl.Id);
            TranslationHelper.SetLanguage(newValue);
            Globals.Settings.Language = newValue.Code;
            FSTools.setSpellingLanguage();
            StoreHelper.Save(Globals.Settings);
            TranslateRibbon();
        }

        /// <summary>
        /// Inserts an overview map from the options of the overview map dialog, unless the dialog
        /// is cancelled.
        /// </summary>
        public void BtnOverviewMap_Click(IRibbonControl ctrl)
        {
            ExecuteGuardedAction("Overview Map", () =>
            {
                if (!UI.LaunchUI(PopupName.OverviewMap)) return;
                NewOverviewMap overUI = UI.GetLastUserInput<NewOverviewMap>();
                Elements.OverviewMap.InsertOverviewMap(overUI);
            });
        }

        /// <summary>
        /// Builds the reusable-map menu. Each entry's Tag is its position in
        /// CurrentState.CustomMaps, for example "2" for the third map, and OnReUsableMapClicked
        /// uses it as the index. RefreshReusableMapItems invalidates the menu so that indices are
        /// rebuilt after each reload.
        /// </summary>
        public string GetCustomMaps(IRibbonControl ctrl)
        {
            var items = new List<ButtonItem>();
            int i = 0;
            foreach (ReusableItem fstbl in CurrentState.CustomMaps)
            {
                items.Add(new ButtonItem() { Id = "MapItem" + i, Label = fstbl.NameAndSuffix, Tag = i.ToString(), OnActionCallBack = "OnReUsableMapClicked", Image = "fspro_new_map" });
                i++;
            }
            return ItemBuilder.BuildMenu(items.ToArray());
        }

        /// <summary>
        /// Looks up the map by its menu Tag in the list as it stood when the menu was built,
        /// records its name for error reports, and creates a new map from it.
        /// </summary>
        public void OnReUsableMapClicked(IRibbonControl ctrl)
        {
            ExecuteGuardedAction("Add Reusable Map", () =>
            {
                var reusItem = CurrentState.CustomMaps.ElementAt(Int32.Parse(ctrl.Tag));
                LogHelper.SetErrorInfo("Custom Map Name", reusItem.NameAndSuffix);
                Elements.Map.CreateNew(null, reusItem);
            });
        }

        /// <summary>
        /// Same construction as GetCustomMaps, for blocks. Ids are "BlockItem&lt;i&gt;" and Tags
        /// index CurrentState.CustomBlocks.
        /// </summary>
        public string GetCustomBlocks(IRibbonControl ctrl)
        {
            var items = new List<ButtonItem>();
            int i = 0;
            foreach (ReusableItem fstbl in CurrentState.CustomBlocks)
            {
                items.Add(new ButtonItem() { Id = "BlockItem" + i, Label = fstbl.NameAndSuffix, Tag = i.ToString(), OnActionCallBack = "OnReUsableBlockClicked", Image = "fspro_new_block" });
                i++;
            }
            return ItemBuilder.BuildMenu(items.ToArray());
        }

        /// <summary>
        /// The reusable block is created at the current selection range with insert:false, no info
        /// type and an empty name.
        /// </summary>
        public void OnReUsableBlockClicked(IRibbonControl ctrl)
        {
            ExecuteGuardedAction("Add Reusable Block", () =>
                {
                    var reusBlock = CurrentState.CustomBlocks.ElementAt(Int32.Parse(ctrl.Tag));
                    LogHelper.SetErrorInfo("Custom Block Name", reusBlock.NameAndSuffix);
                    var current = FSTools.GetCurrentSelectionsRange();
                    Elements.Block.CreateNew(insert: false, atLocation: current, type: InfoType.None, name: string.Empty, reusable: reusBlock);
                });
        }

        #region GetItem Content
        /// <summary>
        /// Builds one menu entry for every InfoType member. The id is the member name so
        /// btnInfoTypeSelected can parse it back, and the image is "it_" plus the lowercase name.
        /// For example, Principle gives "it_principle".
        /// </summary>
        public string GetInfoTypesContent(IRibbonControl ctrl)
        {
            var infoTypes = System.Enum.GetValues(typeof(InfoType));
            var list = infoTypes.Cast<InfoType>().Select(f => new ButtonItem()
            {
                Id = f.ToString(),
                Label = EnumTranslator.Convert(f),
                OnActionCallBack = "btnInfoTypeSelected",
                Image = "it_" + f.ToString().ToLower()
            }).ToArray();
            return ItemBuilder.BuildMenu(list);
        }
        #endregion

        #region GenericInsert
        /// <summary>
        /// With InsertInNewBlock set, a block is first created at the selection, and the target
        /// moves to cell (1,2) of the first table in that range. After the picture goes in, a
        /// paragraph is inserted before that cell range. Without the option, the picture goes
        /// straight at the selection.
        /// </summary>
        public void btnInsertPicture_Click(IRibbonControl ctrl)
        {
            ExecuteGuardedAction("Insert Picture: ", () =>
            {
                if (!UI.LaunchUI(PopupName.Picture)) return;

                TorlaRio.FSPro.Store.UIData.Picture pic = UI.GetLastUserInput<TorlaRio.FSPro.Store.UIData.Picture>();
                Word.Range loc = FSTools.GetCurrentSelectionsRange();
                if (pic.InsertInNewBlock)
                {
                    Elements.Block.CreateNew(insert: false, atLocation: loc);
                    loc = loc.Tables[1].Cell(1, 2).Range;
                }

                Elements.Picture.Insert(loc, pic.FileName);
                if (pic.InsertInNewBlock) { loc.InsertParagraphBefore(); }
            });
        }


        #endregion

        #region Maps

        /// <summary>
        /// Creates an empty map with no given location and no reusable source.
        /// </summary>
        public void BtnMap_Click(IRibbonControl ctrl)
        {
            ExecuteGuardedAction("Create Map", () => Elements.Map.CreateNew(atLocation: null, from: null));
        }

        /// <summary>
        /// Saves the map around the selection as a reusable item. No undo record is opened because
        /// only a file is written. A selection outside a map, or a cancelled or empty name, stops
        /// without a message. The fragment is exported in Word XML format, and the menu is
        /// reloaded.
        /// </summary>
        public void btnSaveMapReusable_Click(IRibbonControl ctrl)
        {
            ExecuteGuardedAction("Save Reusable Map", () =>
            {
                var mapRange = Elements.Map.GetMapRangeFromSelection();

                if (mapRange == null)
                {
                    return;
                }
                string name = UI.LaunchInput(InputPurpose.RUIMap);

                if (string.IsNullOrEmpty(name)) return;
                mapRange.ExportFragment(SettingsManager.GetReusablePath(ReusableItemType.Map, name), Word.WdSaveFormat.wdFormatXML);
                RefreshReusableMapItems();
            }, false);
        }

        /// <summary>
        /// Deletes the map at the selection, or shows NotInRange when the selection is outside a
        /// map. DeleteAndUpdate receives Headings.Map so the matching outline entries are updated.
        /// </summary>
        public void btnDeleteMap_Click(IRibbonControl ctrl)
        {
            ExecuteGuardedAction("Delete Map", () =>
            {
                var mapRange = Elements.Map.GetMapRangeFromSelection();

                if (mapRange == null)
                {
                    DlgMessages.NotInRange.Show();
                    return;
                }
                try
                {
                    object unit = Word.WdUnits.wdParagraph;
                    object count = System.Reflection.Missing.Value;
                    // The text "\f\r" is a paragraph holding only a page-break character and its
                    // paragraph mark. If such a paragraph follows the map, the range is extended
                    // by one paragraph so the break is deleted with the map. Any exception, for
                    // example at the end of the document, is ignored, and only the map range is
                    // deleted.
                    if (mapRange.Next(ref unit, ref count).Text == "\f\r")
                    {
                        object u = Word.WdUnits.wdParagraph;
                        object c = System.Reflection.Missing.Value;
                        mapRange.MoveEnd(ref u, ref c);
                    }
                }
                catch { }

                DocManager.DeleteAndUpdate(mapRange, Headings.Map);
            });
        }

        /// <summary>
        /// Inserts a page break at the selection inside a guarded action.
        /// </summary>
        public void btnInsertPageBreak_Click(IRibbonControl ctrl)
        {
            ExecuteGuardedAction("On InsertPageBreak:", () =>
            {
                FSTools.InsertPageBreak();
            });
        }


        /// <summary>
        /// Not guarded. It opens the reusable map manager and then reloads the map menu, since
        /// entries may have been renamed or removed.
        /// </summary>
        public void btnManageMaps_Click(IRibbonControl ctrl)
        {
            UI.LaunchReusableItemManager(ReusableItemType.Map);
            RefreshReusableMapItems();
        }
        #endregion
        #region Blocks

        /// <summary>
        /// If the selection is not on a BlockLine-styled paragraph, the location becomes the end of
        /// the selection's first paragraph. The new block therefore goes after that paragraph
        /// instead of at the selection. The screen is refreshed inside the action as well as
        /// afterwards.
        /// </summary>
        public void BtnBlock_Click(IRibbonControl ctrl)
        {
            ExecuteGuardedAction("Create Block", () =>
                {
                    var sel = FSTools.GetCurrentSelection();
                    var loc = sel.Range;
                    if (!loc.IsOfStyle(StyleNames.BlockLine))
                    {
                        loc = loc.Paragraphs[1].Range;
                        loc.CollapseToEnd();
                    }

                    Elements.Block.CreateNew(insert: false, atLocation: loc);
                    Globals.Application.ScreenRefresh();
                }
                );
        }
        /// <summary>
        /// Applies the BlockLine style and the configured BlockLabelWidth indent to the selection.
        /// Selections inside a Word table or a content table are left unchanged. The settings are
        /// read from the store on each click.
        /// </summary>
        public void btnNewBlockLine_Click(IRibbonControl ctrl)
        {
            ExecuteGuardedAction("New Block Line", () =>
            {
                var sel = FSTools.GetCurrentSelection();

                if (!sel.Range.IsInWordTable() && !sel.Range.IsInContentTable())
                {
                    sel.Range.SetStyle(DocManager.Active.Styles.BlockLine);
                    var settings = StoreHelper.ReadOrDefault<FSPro5Settings>();
                    sel.Range.ParagraphFormat.LeftIndent = settings.BlockLabelWidth.Value;
                }
            });
        }
        /// <summary>
        /// Asks for the name before looking for the block. A cancelled name or a selection outside
        /// a block stops without a message. No undo record is opened.
        /// </summary>
        public void btnSaveBlockReusable_Click(IRibbonControl ctrl)
        {
            ExecuteGuardedAction("Save Reusable Block", () =>
            {
                string name = UI.LaunchInput(InputPurpose.RUIBlock);
                if (string.IsNullOrEmpty(name)) { return; }
                var block = Elements.Block.GetBlockRangeFromSelection();
                if (block == null)
                {
                    return;

                }
                block.ExportFragment(SettingsManager.GetReusablePath(ReusableItemType.Block, name), Word.WdSaveFormat.wdFormatXML);
                RefreshReusableBlockItems();

            }, false);
        }

        /// <summary>
        /// GetBlockRangeForDeletion returns null outside a block, which shows NotInRange. Otherwise
        /// the block is deleted and the block headings in the outline are updated.
        /// </summary>
        public void btnDeleteBlock_Click(IRibbonControl ctrl)
        {
            ExecuteGuardedAction("Delete Block", () =>
            {
                Word.Range block = Elements.Block.GetBlockRangeForDeletion();
                if (block == null)
                {
                    DlgMessages.NotInRange.Show();
                }
                else
                    DocManager.DeleteAndUpdate(block, Headings.Block);
            });
        }

        /// <summary>
        /// Opens the reusable block manager inside a guarded action and reloads the block menu
        /// afterwards.
        /// </summary>
        public void btnBlockManager_Click(IRibbonControl ctrl)
        {
            ExecuteGuardedAction("Manage Blocks", () =>
            {
                UI.LaunchReusableItemManager(ReusableItemType.Block);
                RefreshReusableBlockItems();
            });
        }
        #endregion
        #region BodyContent
        /// <summary>
        /// Map buttons for each info type. The Fact buttons, here and for blocks, use
        /// InfoType.Important.
        /// </summary>
        public void BtnPrincipleMap_Click(IRibbonControl ctrl)
        { CreateMapForInfoType(InfoType.Principle); }
        public void BtnProcessMap_Click(IRibbonControl ctrl)
        { CreateMapForInfoType(InfoType.Process); }
        public void BtnProcedureMap_Click(IRibbonControl ctrl)
        { CreateMapForInfoType(InfoType.Procedure); }
        public void BtnConceptMap_Click(IRibbonControl ctrl)
        { CreateMapForInfoType(InfoType.Concept); }
        public void BtnStructureMap_Click(IRibbonControl ctrl)
        { CreateMapForInfoType(InfoType.Structure); }
        public void BtnFactMap_Click(IRibbonControl ctrl)
        { CreateMapForInfoType(InfoType.Important); }

        /// <summary>
        /// Creates a block of the given info type at the selection and shows that type's image
        /// without reading the document again.
        /// </summary>
        public void CreateBlockForInfoType(InfoType it)
        {
            ExecuteGuardedAction("Create Block with InfoType " + it.ToString(), () =>
            {
                var sel = FSTools.GetCurrentSelection();
                var loc = sel.Range;

                Elements.Block.CreateNew(insert: false, atLocation: loc, type: it);
                SelectInfoType(it);
            });
        }
        /// <summary>
        /// Creates a map at the default location, then tags the current map's label with the info
        /// type. If no label is found, the action stops and the ribbon image is left unchanged.
        /// </summary>
        public void CreateMapForInfoType(InfoType it)
        {
            ExecuteGuardedAction("Create Map with InfoType" + it.ToString(), () =>
            {
                Elements.Map.CreateNew(atLocation: null, from: null);
                var label = Elements.Map.GetCurrentMapsLabel();
                if (label == null) { return; }
                DocTagger.CheckAndSetType(label, it);
                SelectInfoType(it);
            });
        }
        #endregion
        public void BtnPrincipleBlock_Click(IRibbonControl ctrl)
        { CreateBlockForInfoType(InfoType.Principle); }
        public void BtnProcessBlock_Click(IRibbonControl ctrl)
        { CreateBlockForInfoType(InfoType.Process); }
        public void BtnProcedureBlock_Click(IRibbonControl ctrl)
        { CreateBlockForInfoType(InfoType.Procedure); }
        public void BtnConceptBlock_Click(IRibbonControl ctrl)
        { CreateBlockForInfoType(InfoType.Concept); }
        public void BtnStructureBlock_Click(IRibbonControl ctrl)
        { CreateBlockForInfoType(InfoType.Structure); }
        public void BtnFactBlock_Click(IRibbonControl ctrl)
        { CreateBlockForInfoType(InfoType.Important); }


        /// <summary>
        /// The control id is an InfoType member name (see GetInfoTypesContent). Enum.Parse throws
        /// on any other id.
        /// </summary>
        public void btnInfoTypeSelected(IRibbonControl ctrl)
        {
            var infoType = (InfoType)System.Enum.Parse(typeof(InfoType), ctrl.Id);
            btnInfoTypeSelectedImpl(infoType);
        }

        /// <summary>
        /// Sets the info type of the element under the selection, checked in this order: a content
        /// table, then a block (using the parent block when the selection is in a continuation
        /// block), then a map's label. Only the matching heading level of the outline is refreshed.
        /// Outside all three, a debug entry is logged and the image stays unchanged.
        /// </summary>
        public void btnInfoTypeSelectedImpl(InfoType it)
        {
            ExecuteGuardedAction("Set InfoType", () =>
            {
                var para = FSTools.GetCurrentSelectionsRange().GetFirstParagraph();
                Word.Table table;

                if (FSTools.IsInContentTable(para.Range))
                {
                    table = Elements.Table.GetCurrentContentsTable();
                    table.CheckAndSetType(it);
                    DocManager.Active.UpdateOutline(Headings.Block, false);
                }
                else if (Elements.Block.IsInBlock(para.Range))
                {
                    table = Elements.Block.GetParentBlockIfInContinueBlock(para.Range);
                    table.CheckAndSetType(it);
                    DocManager.Active.UpdateOutline(Headings.Block, false);
                }
                else if (Elements.Map.IsInMap(para.Range))
                {
                    para = Elements.Map.GetCurrentMapsLabel();
                    if (para == null) { return; }
                    para.CheckAndSetType(it);
                    DocManager.Active.UpdateOutline(Headings.Map, false);
                }
                else
                {
                    LogHelper.Debug("Infotype button was enabled though it wasnt supposed to be");
                    return;
                }
                SelectInfoType(it);
            });
        }

        /// <summary>
        /// With no argument, the type is read from the current block's table, or from the current
        /// map's label, and is None otherwise. A map without a label returns early and leaves the
        /// image as it is. None shows the generic assign image, and any other type shows
        /// "it_&lt;lowercase name&gt;", for example Concept gives "it_concept".
        /// </summary>
        private void SelectInfoType(InfoType? it = null)
        {
            if (it == null)
            {
                it = InfoType.None;
                var par = FSTools.GetCurrentSelectionsRange().GetFirstParagraph();
                if (Elements.Block.IsInBlock(par.Range))
                {
                    var table = Elements.Block.GetCurrentBlocksTable();
                    it = table.GetInfoType();
                }
                else if (Elements.Map.IsInMap(par.Range))
                {
                    par = Elements.Map.GetCurrentMapsLabel();
                    if (par == null) { return; }
                    it = par.GetInfoType();
                }
            }

            if (it == InfoType.None)
            {
                CurrentState.CurrentInfoTypeImage = "webpage_assign_info";
            }
            else
            {
                CurrentState.CurrentInfoTypeImage = "it_" + it.ToString().ToLower();
            }
            ribbon.InvalidateControl("btnInfoType");
        }

        #endregion

        #region Tables

        /// <summary>
        /// The Tag indexes CurrentState.CustomTables, matching the slot used by GetCustomItemLabel.
        /// </summary>
        public void customTable_Click(IRibbonControl ctrl)
        {
            var fstbl = CurrentState.CustomTables.ElementAt(Int32.Parse(ctrl.Tag));
            CreateCustomTable(fstbl);
        }
        /// <summary>
        /// Not guarded itself. Custom tables go to CreateCustomTable and other types go to
        /// CreateTable, and both of those guard their own work. The custom table list is reloaded
        /// whether or not the dialog was confirmed.
        /// </summary>
        public void BtnTableManager_Click(IRibbonControl ctrl)
        {
            if (UI.LaunchUI(DialogName.Table))
            {
                TorlaRio.FSPro.Store.UIData.Table ui = UI.GetLastUserInput<TorlaRio.FSPro.Store.UIData.Table>();
                if (ui.SelectedItem.Type == FSProTable.TableType.Custom)
                {
                    CreateCustomTable(ui.SelectedItem);
                }
                else
                {
                    CreateTable(ui.SelectedItem.Type);
                }
            }
            RefreshCustomTableItems();
        }

        /// <summary>
        /// Maps a table type to its CreateTable&lt;T&gt; call. Question and any type without a case
        /// show the "feature not implemented" message. The cast throws InvalidCastException if
        /// typeObj is not a TableType value.
        /// </summary>
        public void CreateTable(object typeObj)
        {
            switch ((FSProTable.TableType)typeObj)
            {
                case FSProTable.TableType.StepAction: CreateTable<TorlaRio.FSPro.Word.TableManager.StepActionTable>(); break;
                case FSProTable.TableType.Ifthen: CreateTable<IfThen>(); break;
                case FSProTable.TableType.MapTitleOrPartTable: CreateTable<PartFunction>(); break;
                case FSProTable.TableType.Stage: CreateTable<StageDescription>(); break;
                case FSProTable.TableType.WhenThen: CreateTable<WhenThen>(); break;
                case FSProTable.TableType.TSP: CreateTable<TopicSeePage>(); break;
                case FSProTable.TableType.Question: FeatureNotImplyet(); break;
                case FSProTable.TableType.Plain_2: CreateTable<TwoCol>(); break;
                case FSProTable.TableType.Plain_3: CreateTable<ThreeCol>(); break;
                case FSProTable.TableType.Plain_4: CreateTable<FourCol>(); break;
                case FSProTable.TableType.Plain_OverSized: CreateTable<OversizeCol>(); break;
                default: FeatureNotImplyet(); break;
            }
        }
        /// <summary>
        /// Custom tables are inserted only inside a block, at the current selection. Outside a
        /// block, the CantInsertTable message is shown instead.
        /// </summary>
        public void CreateCustomTable(FSProTable fstbl)
        {
            ExecuteGuardedAction("Create Custom Table", () =>
            {
                if (!CurrentState.Context.InBlock)
                {
                    DlgMessages.CantInsertTable.Show();
                    return;
                }
                TableManager.TableManager.TableCreate(new CustomTable(fstbl), FSTools.GetCurrentSelectionsRange());
            });
        }
        /// <summary>
        /// Inserts a part/description table through the same guarded CreateTable&lt;T&gt; path as
        /// the other built-in tables.
        /// </summary>
        public void BtnTablePD_Click(IRibbonControl ctrl)
        { CreateTable<TorlaRio.FSPro.Word.TableManager.PartDescription>(); }

        /// <summary>
        /// Runs outside ExecuteGuardedAction, so there is no undo bundling, screen suppression or
        /// error handler. Outside a table that can be deleted, the must-be-in-table error is shown.
        /// </summary>
        public void btnClassicDeleteTable_Click(IRibbonControl ctrl)
        {
            if (!Elements.Table.CanDeleteTable())
            {
                FSTools.Error_MustbeinFSProTable();
            }
            else
                Elements.Table.DeleteTable();
        }

        /// <summary>
        /// Updates every TSP table in the document inside one guarded action.
        /// </summary>
        public void btnTableUpdateAllTSP_Click(IRibbonControl ctrl)
        {
            ExecuteGuardedAction("On TSP update All", () =>
            {
                TorlaRio.FSPro.Word.Domain.TSPTable.UpdateAll();
            });
        }
        /// <summary>
        /// The explicit action name replaces the default "Create Table&lt;TypeName&gt;" label.
        /// </summary>
        public void btnTableTSP_Click(IRibbonControl ctrl)
        { CreateTable<TopicSeePage>("Insert TSP Table"); }
        /// <summary>
        /// Updates the TSP table under the selection, or shows NotaTSPTable when the selection is
        /// outside one. When the document setting TSPNotAgain is true, the update uses SameAsMap
        /// without asking. Otherwise the dialog chooses the title type, and cancelling it does
        /// nothing. The dialog's "not again" choice is saved only when it differs from the stored
        /// value.
        /// </summary>
        public void btnTableUpdateTSP_Click(IRibbonControl ctrl)
        {
            ExecuteGuardedAction("Update TSP", () =>
            {
                if (FSTools.IsCurrentSelectionInsideTSPTable())
                {
                    TitleType tsptype = TitleType.SameAsMap;
                    if (!StoreInfo.GetDocSettings().TSPNotAgain)
                    {
                        if (!UI.LaunchUI(PopupName.UpdateTSP)) return;

                        var uiData = UI.GetLastUserInput<UpdateTSPOptions>();

                        var docSettings = StoreInfo.GetDocSettings();
                        if (docSettings.TSPNotAgain != uiData.NotAgain)
                        {
                            docSettings.TSPNotAgain = uiData.NotAgain;
                            StoreInfo.SaveDocSettings(docSettings);
                        }
                        tsptype = UI.GetLastUserInput<UpdateTSPOptions>().TitleType;
                    }
                    TSPTable.Update(tsptype);
                }
                else
                {
                    DlgMessages.NotaTSPTable.Show();
                }
            });
        }

        /// <summary>
        /// Deletes the current row if the table allows it, otherwise shows the must-be-in-table
        /// error.
        /// </summary>
        public void BtnClassicTableDeleteRow_Click(IRibbonControl ctrl)
        {
            ExecuteGuardedAction("Delete Row", () =>
            {
                if (!Elements.Table.CanDeleteRow())
                {
                    FSTools.Error_MustbeinFSProTable();
                }
                else
                    Elements.Table.DeleteRow();
            });
        }
        /// <summary>
        /// Adds a row if the table allows it, otherwise shows the same error.
        /// </summary>
        public void BtnClassicTableInsertRow1_Click(IRibbonControl ctrl)
        {
            ExecuteGuardedAction("Insert Row", () =>
            {
                if (!Elements.Table.CanAddRow())
                {
                    FSTools.Error_MustbeinFSProTable();
                }
                else
                    Elements.Table.AddRow();
            });
        }
        /// <summary>
        /// Numbers the rows of the table at the current selection range.
        /// </summary>
        public void BtnClassicTableNumberRows_Click(IRibbonControl ctrl)
        {
            ExecuteGuardedAction("Applying Numbering", () =>
            {
                Elements.Table.ApplyRowNumbers(FSTools.GetCurrentSelectionsRange());
            });
        }
        public void BtnClassicTableSA_Click(IRibbonControl ctrl)
        { CreateTable<StepActionTable>(); }
        public void BtnClassicTablePF_Click(IRibbonControl ctrl)
        { CreateTable<PartFunction>(); }
        public void BtnClassicTableSD_Click(IRibbonControl ctrl)
        { CreateTable<StageDescription>(); }

        /// <summary>
        /// The undo and error label defaults to "Create Table" followed by the type name, for
        /// example "Create TableIfThen". A new T is created on each click. Creation passes a null
        /// location, and the spelling language is set afterwards.
        /// </summary>
        private void CreateTable<T>(string actionName = null) where T : FSTable, new()
        {
            ExecuteGuardedAction(actionName ?? "Create Table" + typeof(T).Name, () =>
            {
                var tbl = new T();
                if (!CanCreateTable(tbl)) return;
                TableManager.TableManager.TableCreate(tbl, null);
                FSTools.setSpellingLanguage();
            });
        }

        /// <summary>
        /// Only TopicSeePage tables are restricted. They are allowed when the selection touches a
        /// table whose nesting level is below 2. A deeper nesting level shows CantCreateTSPTable
        /// and returns false. A selection outside every table returns false with no message. All
        /// other table types return true.
        /// </summary>
        private bool CanCreateTable(FSTable tbl)
        {
            if (tbl is TopicSeePage)
            {
                // Check for nested tables
                var rng = FSTools.GetCurrentSelectionsRange();
                if (rng.Tables.Count > 0)
                {
                    var nest = rng.Tables[1].NestingLevel;
                    if (nest < 2)
                    {
                        return true;
                    }
                    else
                    {
                        DlgMessages.CantCreateTSPTable.Show();
                    }
                }
                return false;
            }
            return true;
        }

        public void BtnClassicTableIT_Click(IRibbonControl ctrl)
        { CreateTable<IfThen>(); }
        public void BtnClassicTableWT_Click(IRibbonControl ctrl)
        { CreateTable<WhenThen>(); }
        public void BtnClassicTable2col_Click(IRibbonControl ctrl)
        { CreateTable<TwoCol>(); }
        public void BtnClassicTable3col_Click(IRibbonControl ctrl)
        { CreateTable<ThreeCol>(); }
        public void BtnClassicTable4col_Click(IRibbonControl ctrl)
        { CreateTable<FourCol>(); }
        public void BtnClassicTable4ColOversized_Click(IRibbonControl ctrl)
        { CreateTable<OversizeCol>(); }
        #endregion

        #region Word Styles
        /// <summary>
        /// A style that is not in the current context's list is rejected with a message. Otherwise
        /// it is applied through the combo box's change handler with a null control, and the combo
        /// box is refreshed to show it.
        /// </summary>
        public void SetStyle(StyleName s)
        {
            if (!CurrentState.Styles.Contains(s))
            {
                FSProMessages.StyleNotUsable.Show(Translation.Literal(s.Name));
                return;
            }
            cboFSProStyleList_TextChanged(null, s.Name);
            CurrentState.SelectedStyle = s.Name;
            ribbon.InvalidateControl("cboFSProStyleList");
        }

        /// <summary>
        /// Pastes into the current selection using the FSPaste extension.
        /// </summary>
        public void BtnFSPaste_Click(IRibbonControl ctrl)
        {
            Selection sel = FSTools.GetCurrentSelection();
            sel.FSPaste();
        }

        /// <summary>
        /// Dropdown callbacks: Word asks for the count, then asks for a label for each index from 0
        /// to count-1 in CurrentState.Styles.
        /// </summary>
        public int GetStylesCount(IRibbonControl ctrl)
        {
            return CurrentState.Styles.Count;
        }

        public string GetStylesItemLabel(IRibbonControl ctrl, int index)
        {
            return CurrentState.Styles.ElementAt(index).Name;
        }

        /// <summary>
        /// A null selected style shows as an empty combo box text.
        /// </summary>
        public string GetStylesUpdateSelection(IRibbonControl ctrl)
        {
            return CurrentState.SelectedStyle == null ? string.Empty : CurrentState.SelectedStyle;
        }

        /// <summary>
        /// If the numbering dialog is cancelled, loc stays null and ApplyFromSelection still runs
        /// with a null location.
        /// </summary>
        public void BtnTitleNumbering_Click(IRibbonControl ctrl)
        {
            ExecuteGuardedAction("Title Numbering", () =>
           {
               Word.Range loc = null;
               if (UI.LaunchUI(PopupName.NumberingTile))
               {
                   SectionTitle ui = UI.GetLastUserInput<SectionTitle>();
                   loc = ui.Location;
               }
               TitleNumbering.ApplyFromSelection(loc, null);
           });
        }
        /// <summary>
        /// The isPressed argument is not used. Each click toggles based on the paragraph under the
        /// selection, as SetBullet decides.
        /// </summary>
        public void BtnBullets_Click(IRibbonControl ctrl, bool isPressed)
        { SetBullet(StyleNames.BulletText1); }
        public void BtnOrderedList_Click(IRibbonControl ctrl, bool isPressed)
        { SetBullet(StyleNames.NumberedList1); }

        /// <summary>
        /// Acts as a toggle decided by the first paragraph only. If that paragraph already has a
        /// style from the family of the clicked button, every selected paragraph goes back to body
        /// text (TableText inside a content table, BlockText otherwise). If not, every paragraph
        /// gets the clicked bullet style. For example, clicking the numbered button on three
        /// numbered paragraphs turns all three into BlockText.
        /// </summary>
        public void SetBullet(StyleName bullet)
        {
            ExecuteGuardedAction("Set Bullet or Numbering", () =>
                {
                    Word.Range rng = FSTools.GetCurrentSelectionsRange();
                    // isOrdered is true for the numbered-list button. In QA mode only,
                    // and only when the style was not just reverted, the list template is then
                    // applied again to the whole list.
                    var isOrdered = bullet != StyleNames.BulletText1;
                    var reverted = false;
                    object applyTo = Word.WdListApplyTo.wdListApplyToWholeList;

                    var TheList = bullet == StyleNames.BulletText1 ? StyleNames.AllUnorderedLists : StyleNames.AllOrderedLists;
                    Word.Range firstPara = rng.GetFirstParagraph().Range;

                    Word.Style style;
                    if (firstPara.IsOneOfStyles(TheList))
                    {
                        style = firstPara.IsInContentTable() ? FSProStyles.Current.TableText : FSProStyles.Current.BlockText;
                        reverted = true;
                    }
                    else
                    {
                        // The style object comes from the active document's bullet style table,
                        // keyed by the style name.
                        style = DocManager.Active.Styles.BulletStyles[bullet];
                    }
                    foreach (Word.Paragraph para in rng.Paragraphs)
                    {
                        para.SetStyle(style);
                    }

                    if ( TorlaRio.Core.Constants.InQAMode)
                    {
                        if (isOrdered && !reverted)
                        {
                            // Passing false for ContinuePreviousList makes the reapplied template
                            // restart numbering instead of continuing an earlier list.
                            object cont = false;
                            rng.ListFormat.ApplyListTemplate(rng.ListFormat.ListTemplate, ref cont, ref applyTo);
                        }
                    }

                    // Updates the style combo and both toggle buttons after the change.
                    UpdateStyleDisplay();
                    SetBulletButtons();
                } );
        }

        public void BtnPromote_Click(IRibbonControl ctrl)
        { PromoteDemote(false); }

        public void BtnDemote_Click(IRibbonControl ctrl)
        { PromoteDemote(true); }

        /// <summary>
        /// Handles each paragraph in turn. Promoting a level-1 bullet or numbered paragraph takes
        /// it out of the list, into body text. Any other paragraph whose style is a key in the
        /// promote or demote map gets the target style stored as that key's value. Paragraphs with
        /// other styles are left unchanged.
        /// </summary>
        public void PromoteDemote(bool demote)
        {
            ExecuteGuardedAction(demote ? "Demote" : "Promote", () =>
            {
                var styles = demote ? StyleNames.DemoteBullets : StyleNames.PromoteBullets;
                var bullets = DocManager.Active.Styles.BulletStyles;
                Word.Style def = null;

                Word.Range rng = FSTools.GetCurrentSelectionsRange();
                string sn;
                foreach (Word.Paragraph para in rng.Paragraphs)
                {
                    sn = para.GetStyleName();

                    if (!demote && (sn == StyleNames.BulletText1 || sn == StyleNames.NumberedList1))
                    {
                        if (def == null)
                        {
                            // The body text style is chosen once, from the first paragraph that
                            // leaves a list, and reused for the rest of the selection.
                            def = para.Range.IsInContentTable() ? FSProStyles.Current.TableText : FSProStyles.Current.BlockText;
                        }
                        para.SetStyle(def);
                    }
                    else
                    {
                        foreach (var name in styles)
                        {
                            if (sn == name.Key)
                            {
                                para.SetStyle(bullets[name.Value]);
                                break;
                            }
                        }
                    }
                }
                UpdateStyleDisplay();
                // The bullet toggles change only if some paragraph left a list, so they are
                // refreshed only in that case.
                if (def != null)
                {
                    SetBulletButtons();
                }
            });
        }
        #endregion

        #region Publish/Help
        /// <summary>
        /// Checks run in order: an empty outline, then outline errors, each with its own message,
        /// then the export dialog. Publishing runs only after the dialog is confirmed. No undo
        /// record is opened because the export does not edit the document.
        /// </summary>
        public void btnPublish_Click(IRibbonControl ctrl)
        {
            ExecuteGuardedAction("Export Xml", () =>
            {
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
                if (!UI.LaunchUI(DialogName.Export)) return;
                TorlaRio.FSPro.Store.UIData.Publisher ui = UI.GetLastUserInput<TorlaRio.FSPro.Store.UIData.Publisher>();
                DocPublisher.Publish(ui.Item);
                DlgMessages.PublishSuccess.Show();
            }, false);
        }

        /// <summary>
        /// Finds the file by its path under the program files location and opens it with
        /// Process.Start, which uses the shell's file association.
        /// </summary>
        public void BtnHelp_Click(IRibbonControl ctrl)
        {
            var helpFile = StoreRegistry.ProgFilesFile(@"FS Pro 2013 Help.chm", "Help File");
            System.Diagnostics.Process.Start(helpFile);
        }
        public void BtnTutorial_Click(IRibbonControl ctrl)
        {
            var helpFile = StoreRegistry.ProgFilesFile(@"FS Pro 2013 Tutorial.url", "Tutorial");
            System.Diagnostics.Process.Start(helpFile);
        }



        /// <summary>
        /// Shows the about dialog.
        /// </summary>
        public void BtnAbout_Click(IRibbonControl ctrl)
        {
            UI.ShowAbout();
        }
        #endregion

        #region Overview Pane/Style Set
        /// <summary>
        /// The pressed argument is not used. The handler flips the pane's actual visibility, and if
        /// the pane is not initialized nothing changes. The invalidation makes the button show the
        /// real state again.
        /// </summary>
        public void BtnShowOutline_Click(IRibbonControl ctrl, bool pressed)
        {
            if (DocManager.Active != null && DocManager.Active.Pane.IsInitialized)
            {
                DocManager.Active.Pane.Visible = !DocManager.Active.Pane.Visible;
            }
            ribbon.InvalidateControl("BtnShowOutline");
        }

        /// <summary>
        /// The Tag indexes CustomFontSets. The set's name is stored in and saved to the document
        /// settings, then the set is applied to the document styles. A full invalidation moves the
        /// checkmark to the new slot.
        /// </summary>
        public void useStyleSet_Click(IRibbonControl ctrl)
        {
            var fs = CurrentState.CustomFontSets.ElementAt(Int32.Parse(ctrl.Tag));
            CurrentState.ActiveFontSet = fs;
            DocManager.Active.Settings.FontSetName = fs.Name;
            DocManager.Active.SaveSettings(DocManager.Active.Settings);
            DocManager.Active.Styles.ApplyFontSet(fs);
            ribbon.Invalidate();
        }
        #endregion
        #region TOC
        /// <summary>
        /// Creates a table of contents from the TOC dialog's options, then sets the spelling
        /// language again.
        /// </summary>
        public void BtnTOC_Click(IRibbonControl ctrl)
        {
            ExecuteGuardedAction("Insert TOC", () =>
            {
                if (!UI.LaunchUI(PopupName.TOC)) return;
                InsertTOC ui = UI.GetLastUserInput<InsertTOC>();
                (new TableOfContentsManager()).CreateTocAtLocation(ui);
                FSTools.setSpellingLanguage();
            });
        }
        #endregion
        #region Styles Manager

        /// <summary>
        /// The dialog's result is not checked, so the last user input is read in every case. If the
        /// font set list changed, the sets are reloaded. If the default changed, the default name
        /// is read from the stored settings into Globals.Settings.
        /// </summary>
        public void BtnStyleSets_Click(IRibbonControl ctrl)
        {
            ExecuteGuardedAction("Font Manager", () =>
                {
                    UI.LaunchUI(DialogName.FontManager);
                    TorlaRio.FSPro.Store.UIData.Style ui = UI.GetLastUserInput<TorlaRio.FSPro.Store.UIData.Style>();

                    if (ui.ListHasChanged)
                    {
                        RefreshStyleSets();
                    }
                    if (ui.DefaultHasChanged)
                    {
                        Globals.Settings.DefaultFontSetName = StoreHelper.ReadOrDefault<FSPro5Settings>().DefaultFontSetName;
                    }
                }, false);
        }

        #endregion
        #region Import Export

        /// <summary>
        /// After the import or export, only the menus for the setting categories that were included
        /// are reloaded. For example, choosing only Tables refreshes only the custom table slots.
        /// </summary>
        public void btnImportExport_Click(IRibbonControl ctrl)
        {
            if (!UI.LaunchUI(DialogName.ImportExport)) return;
            var nams = UI.GetLastUserInput<TorlaRio.FSPro.Store.UIData.Settings>();
            SettingsManager.ImportExport(nams);
            if (nams.Names.Contains(SettingName.Blocks))
            {
                RefreshReusableBlockItems();
            }
            if (nams.Names.Contains(SettingName.Maps))
            {
                RefreshReusableMapItems();
            }
            if (nams.Names.Contains(SettingName.FontManager))
            {
                RefreshStyleSets();
            }
            if (nams.Names.Contains(SettingName.Tables))
            {
                RefreshCustomTableItems();
            }
        }

        #endregion
        #region Continues

        /// <summary>
        /// Continues the element at the selection on the next page. The outline is refreshed here
        /// and again in the guarded finally block.
        /// </summary>
        public void BtnContinues_Click(IRibbonControl ctrl)
        {
            ExecuteGuardedAction("Add Continue Item", () =>
            {
                DocContinuer.ContinueOnNextPage(FSTools.GetCurrentSelectionsRange());
                DocManager.Active.UpdateOutline(false);
            });
        }
        /// <summary>
        /// These three actions continue every page, remove the continuation at the selection, or
        /// remove all continuations, each inside a guarded action.
        /// </summary>
        public void BtnContinuesContinueAllPages_Click(IRibbonControl ctrl)
        {
            ExecuteGuardedAction("Continue All Pages", () =>
            {
                DocContinuer.ContineAllPages();
            });
        }
        public void BtnContinuesContinueRemoveContinue_Click(IRibbonControl ctrl)
        {
            ExecuteGuardedAction("Remove Continue", () =>
            {
                DocContinuer.RemoveContinue();
            });
        }
        public void BtnContinuesContinueRemoveAllContinues_Click(IRibbonControl ctrl)
        {
            ExecuteGuardedAction("Remove All Continues", () =>
            {
                DocContinuer.RemoveContinueAll();
            });
        }

        #endregion
        #region License
        /// <summary>
        /// Errors from the license check or from the license dialog are reported through
        /// HandleError.
        /// </summary>
        public void BtnLicense_Click(IRibbonControl ctrl)
        {
            try
            {

                LicenseHelper.CheckLicense();
                UI.LaunchUI(PopupName.License);
            }
            catch (Exception ex) { Globals.HandleError("License View", ex); }
        }
        /// <summary>
        /// Checks the license first and then starts the transfer. Neither call is wrapped in an
        /// error handler here.
        /// </summary>
        public void BtnTransfer_Click(IRibbonControl ctrl)
        {
            LicenseHelper.CheckLicense();
            LicenseHelper.Transfer();
        }

        /// <summary>
        /// Opens the key activation window.
        /// </summary>
        public void BtnActivate_Click(IRibbonControl ctrl)
        {
            LicenseHelper.ShowKeyActivationWindow();
        }

        public void BtnUpdateNow_Click(IRibbonControl ctrl)
        {
            UpdateNow();
        }

        public void btnUpdateSettings_Click(IRibbonControl ctrl)
        {
            ShowUpdateDialog();
        }
        #endregion
        #endregion Event Handlers
        /// <summary>
        /// Shows the "feature not implemented" message, used for table types that have no creation
        /// case.
        /// </summary>
        private void FeatureNotImplyet()
        {
            DlgMessages.FeatureNotImplemented.Show();
        }
        /// <summary>
        /// Initializes in this order: UI manager, info registration, settings, and the saved
        /// language as the default before the first translation lookup. Then a lookup is made and
        /// timed, the ribbon is translated (this needs ribbon to be set), element settings are
        /// loaded, the license provider and theme are set, and this instance is registered as style
        /// provider. Dynamic menus and update checks come last.
        /// </summary>
        private void InitFSPro()
        {
            Globals.UI = this.UI = new UIManager();
            StoreInfo.RegisterFSProInfo();
            Globals.Settings = StoreHelper.ReadOrDefault<FSPro5Settings>();
            if (!string.IsNullOrEmpty(Globals.Settings.Language))
            {
                TorlaRio.Core.I18n.Languages.Default = TorlaRio.Core.I18n.Languages.GetLanguage(Globals.Settings.Language);
            }
            TorlaRio.Core.I18n.TranslationHelper.GetTranslation("dummy");
            LogHelper.Timing("Ribbon_TranslationHelper Initialized");
            TranslateRibbon();
            Globals.ElementCreationSettings = StoreHelper.ReadOrDefault<ElementCreationSettings>();
            LicenseHelper.Provider = new TorlaRio.Licenses.LicProtector.LicProtectorWrapper(Features.Product);

            WordThemes.SetThemeAndIcons();

            FontSetManager.StyleProvider = this;
            Globals.Ribbon = this;
            InitDynamic();
            LogHelper.Timing("Ribbon_FSPro Initialized");
            InitUpdates();
        }
        /// <summary>
        /// Collects family names from the system Fonts folder through WPF's Fonts.GetFontFamilies,
        /// adding every localized name of each family, so one family can appear more than once. If
        /// any exception occurs, the list is rebuilt from GDI+ InstalledFontCollection names
        /// instead. The result is sorted, and duplicates are not removed.
        /// </summary>
        public List<string> GetAvailableFonts()
        {
            var fonts = new List<string>();
            try
            {
                var fontFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Fonts);
                var families = Fonts.GetFontFamilies(fontFolder);

                foreach (var font in families)
                {
                    foreach (var name in font.FamilyNames.Values)
                    {
                        fonts.Add(name);
                    }
                }
            }
            catch
            {
                fonts.Clear();
                fonts = (new InstalledFontCollection()).Families.GetValues(x => x.Name);
            }
            fonts.Sort();
            return fonts;
        }

        /// <summary>
        /// Reloads the update label, with "Update Now" as the fallback, and resets the version
        /// message in the new language. It then invalidates all controls and updates the pane
        /// titles.
        /// </summary>
        private void TranslateRibbon()
        {
            updateText = TranslationHelper.GetTranslation("Toolbar.BtnUpdateNow", "Update Now");
            ((IUpdaterUI)this).SetMessage(Translations.CurrentVersion.Text + " " + Updater.GetVersion());
            ribbon.Invalidate();
            DocManager.UpdatePaneTitles();
        }

        /// <summary>
        /// Registers this instance with the updater before setting the version message, then starts
        /// the update check, so the updater can report back through SetMessage.
        /// </summary>
        private void InitUpdates()
        {
            ribbon.InvalidateControl("BtnUpdateSettings");
            Updater.Initialize(this);
            ((IUpdaterUI)this).SetMessage(Translations.CurrentVersion.Text + " " + Updater.GetVersion());
            Updater.CheckForUpdates();
        }

        /// <summary>
        /// Opens the updater's UI, passing false.
        /// </summary>
        private void UpdateNow()
        {
            Updater.LaunchUI(false);
        }

        /// <summary>
        /// Called by the updater and by this class. It stores the message and refreshes the update
        /// button label.
        /// </summary>
        void IUpdaterUI.SetMessage(string msg)
        {
            updateMsg = msg;
            ribbon.InvalidateControl("BtnUpdateNow");
        }

        /// <summary>
        /// Opens the updater's settings dialog.
        /// </summary>
        private void ShowUpdateDialog()
        {
            TorlaRio.Update.UI.UIManager.ShowSettings();
        }

        /// <summary>
        /// Builds the XML for a dynamicMenu callback: a menu element in the customUI namespace with
        /// one button child per item, keeping the order of the items. An empty item array gives an
        /// empty menu.
        /// </summary>
        public static class ItemBuilder
        {
            public static string BuildMenu(params ButtonItem[] items)
            {
                var ns = XNamespace.Get("http://schemas.microsoft.com/office/2006/01/customui");
                var elements = new List<XElement>();

                foreach (ButtonItem item in items)
                {
                    var m = new XElement(ns + "button");
                    m.SetAttributeValue("id", item.Id);
                    m.SetAttributeValue("label", item.Label);
                    m.SetAttributeValue("onAction", item.OnActionCallBack);
                    // Nested conditional: use the item's own Image if it has one, else
                    // "checkbox_blue" when Selected, else "none". A language item that is not
                    // current therefore gets "none".
                    m.SetAttributeValue("image", !string.IsNullOrEmpty(item.Image) ? item.Image : item.Selected ? "checkbox_blue" : "none");
                    // The tag attribute is written only for non-empty Tags. Language items have
                    // none, and map and block items carry their list index.
                    if (!string.IsNullOrEmpty(item.Tag))
                    {
                        m.SetAttributeValue("tag", item.Tag);
                    }
                    elements.Add(m);
                }
                var xml = new XDocument(new XElement(ns + "menu", elements.ToArray()));
                return xml.ToString();


            }
        }

        /// <summary>
        /// Plain data for one dynamic menu button, turned into XML by ItemBuilder.BuildMenu.
        /// </summary>
        public class ButtonItem
        {
            public string Id { get; set; }
            public string Label { get; set; }
            public string OnActionCallBack { get; set; }
            public bool Selected { get; set; }
            public string Image { get; set; }
            public string Tag { get; set; }

            /// <summary>
            /// Builds a language entry: the id is the language code, which OnLanguageChangeClicked
            /// compares and looks up, the label is the language's local name, and the selection
            /// flag is set at once.
            /// </summary>
            private ButtonItem(TranslationInfo x)
            {
                Id = x.Language.Code;
                Label = x.LocalName;
                OnActionCallBack = "OnLanguageChangeClicked";
                UpdateSelected();
            }

            public ButtonItem()
            {
            }

            /// <summary>
            /// Creates one language entry per TranslationInfo, in list order.
            /// </summary>
            public static ButtonItem[] FromList(List<TranslationInfo> list)
            {
                return list.Select(x => new ButtonItem(x)).ToArray();
            }
            /// <summary>
            /// Selected is true only when the current language code equals this item's Id, compared
            /// with ordinal case.
            /// </summary>
            public void UpdateSelected()
            {
                Selected = TranslationHelper.Current.Code.Equals(Id);
            }

        }



    }
}
