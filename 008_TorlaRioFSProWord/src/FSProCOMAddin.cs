/*
 * Declares the delegate types and the contracts the add-in exposes: a COM-visible interface with
 * one shortcut-key entry point, and the ribbon interface other code calls to switch modes and
 * update button states.
 */
using System.Windows.Forms;

namespace TorlaRio.FSPro.Word
{
    public delegate void AttachDocument(bool implicitAttach);

    public delegate void GuardedAction();

    /// <summary>
    /// The COM interface exposed by the add-in.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public interface IFSProCOMAddin
    {
        void DoShortcutKey(string arg);
    }

    public interface IFSProRibbon
    {
        void SetupRibbonMode();
        void UpdateStyleDisplay(string style);
        void DisableByContext(Validations.Context ctx);
        void SetHasDocuments(bool yes);
        void SetStyleButtons(Microsoft.Office.Interop.Word.Selection sel);

        /// <summary>
        /// OutlinePane calls this when the user hides the outline pane of the active document.
        /// </summary>
        void SetOutlineClosed();
        bool IsAssistedMode { get; }
        void DisableBlockButtons();

        void ActivateTab(string tabId);

        void OnFeaturesUpdated();
    }
}
