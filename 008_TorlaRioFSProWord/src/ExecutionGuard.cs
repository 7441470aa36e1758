using TorlaRio.Core.Store;
using TorlaRio.FSPro.Word.Domain;
using Microsoft.Office.Core;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using TorlaRio.Core.License;
using TorlaRio.Core.I18n;

namespace TorlaRio.FSPro.Word
{
    /// <summary>
    /// Use this Class to run code while guarding from many common crashes
    /// </summary>
    public class ExecutionGuard
    {
        /// <summary>
        /// Referance to Ribbon
        /// </summary>

        private IRibbonUI ribbon;

        private enum GetAncestorFlags
        {
            GetParent = 1,
            GetRoot = 2,
            GetRootOwner = 3
        }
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
        [DllImport("user32.dll")]
        private static extern IntPtr LockWindowUpdate(IntPtr Handle);

        [DllImport("user32.dll")]
        static extern IntPtr GetParent(IntPtr Handle);

        [DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr GetWindow(IntPtr hWnd, GetWindow_Cmd uCmd);

        [DllImport("user32.dll", ExactSpelling = true)]
        private static extern IntPtr GetAncestor(IntPtr hwnd, GetAncestorFlags flags);

        static ExecutionGuard _instance;

        #region singleton
        /// <summary>
        /// Instance of ExecutionGuard
        /// </summary>
        public static ExecutionGuard Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new ExecutionGuard();
                return _instance;
            }
        }

        private ExecutionGuard()
        {
        }
        #endregion
        /// <summary>
        /// ExecutionGuard will run the guarded code in a try-catch in order to avoid crashes and guard the code from crashes
        /// </summary>
        /// <param name="actionName">The name of the action used for translation of error messages, Please add action name to the translation excel besides messages keys CrashExceptionMesage, AbnormalExceptionMessage and FailActionDetails</param>
        /// <param name="action">The action that need to be run as lambda expression of void with no input params</param>
        /// <param name="showProgress">If True will show a progress bar for the action until it finish before final update of outline (default should be False)</param>
        /// <param name="rebuildOutline">If True will rebuild the outline before updating it (default should be False unless you are changing text in the document manually)</param>  
        /// <returns>true if the action worked without any exceptions, false if the action had crashed</returns>
        public bool ExecuteGuardedAction(String actionName, GuardedAction action, AttachDocument attachDocument, bool allowUndo = true, bool showProgress = false, bool rebuildOutline = false)
        {
            // Returns false without running anything while ChangesInProgress is set, so an action
            // started during another guarded run is skipped rather than nested.
            if (Globals.ChangesInProgress)
                return false;

            Process progressBarProcess = null;

            // We use this to freeze the screen so no flickering is seen during operations
            Microsoft.Office.Interop.Word.UndoRecord record = null;

            try
            {
                // Attach the application and open the document, we could run FSPro without opening a document
                // Only if the document is not attached we attach FSPro to it if we are asked to attach with the attachDocument param, we use it to pass attach doc method to attach in case it is the firstTime we run any action in FS Pro
                // If the attachDocument was not passed AND the document is not open this should be the first time that we run FSPro (Ribbon Buttons for example) then we need to Open the document, as we cant {yet} run things headless
                if (!DocManager.Active.IsAttached && attachDocument != null)
                {
                    // The full licence check runs only on the first attach; later runs only
                    // refresh the session.
                    LicenseHelper.CheckLicense();
                    if (!LicenseHelper.IsValid)
                        return false;

                    progressBarProcess = ShowProgressBar("Attaching", "Attaching Fspro to Document");
                    attachDocument(false);
                }

                // We refresh the License Session
                if (!LicenseHelper.RefreshSession())
                {
                    FSProMessages.LicenseCouldNotBeRefreshed.Show();
                    return false;
                }

                // A window opened while attaching is reused, so at most one progress window runs
                // at a time.
                if (showProgress && progressBarProcess == null)
                {
                    progressBarProcess = ShowProgressBar(actionName, actionName);
                }
            }
            catch (Exception ex)
            {
                if (progressBarProcess != null && !progressBarProcess.HasExited)
                {
                    // Process.Kill is asynchronous; the 500 ms pause gives the progress window
                    // time to close before work continues.
                    progressBarProcess.Kill();
                    System.Threading.Thread.Sleep(500);
                }

                Globals.HandleError(actionName, ex);
            }

            Globals.Application.ScreenUpdating = false;
            if (allowUndo)
            {
                // The parent of the main window is the one locked. Its handle is kept in Globals
                // so the final cleanup can find it and release the lock.
                IntPtr handleWhatsLocked = Process.GetCurrentProcess().MainWindowHandle;
                Globals.LockedWindowHandle = GetAncestor(handleWhatsLocked, GetAncestorFlags.GetParent);
                LockWindowUpdate(Globals.LockedWindowHandle);
            }

            Globals.BeforeChangeDoc();

            // Run the Guarded Action
            try
            {
                try
                {
                    if (Globals.BundledUndo && allowUndo)
                    {
                        // The custom record groups all edits made by the action under a single
                        // undo entry named after the action.
                        record = Globals.Application.UndoRecord;
                        record.StartCustomRecord(actionName);
                    }

                    action();
                    // Both finally blocks still run after this return, so the outline update, undo
                    // record closing and screen restore happen on success as well; false is
                    // returned only after an exception.
                    return true;
                }
                catch (Exception ex)
                {
                    Globals.HandleError(actionName, ex);
                }
                finally
                {
                    // The selection range is taken before the outline update and selected again
                    // afterwards, so the user's selection is restored.
                    var activeRange = Globals.Application.Selection.Range;
                    DocManager.Active.UpdateOutline(false, rebuildOutline);
                    activeRange.Select();
                }
            }
            catch (Exception ex)
            {
                // Catches failures from the inner finally, such as the outline update or
                // reselecting the range, which the inner catch does not cover.
                Globals.HandleError(actionName, ex);
            }
            finally
            {
                // Release System Resources
                if (record != null)
                    record.EndCustomRecord();

                // Runs in finally so every BeforeChangeDoc call is matched, whatever the outcome.
                Globals.AfterChangeDoc();
                if (progressBarProcess != null && !progressBarProcess.HasExited)
                {
                    progressBarProcess.Kill(); // Just in case it is still running?
                    System.Threading.Thread.Sleep(500);
                }

                if (Globals.LockedWindowHandle != Globals.NullWindowHandle)
                {
                    // The stored handle is cleared before the call so a later run does not see a
                    // stale lock.
                    Globals.LockedWindowHandle = Globals.NullWindowHandle;
                    LockWindowUpdate(Globals.LockedWindowHandle);
                }

                Globals.Application.ScreenUpdating = true;
                Globals.Application.ScreenRefresh();
            }

            return false;
        }

        /// <summary>
        /// Starts the external progress window from the plugin folder, or returns null when the
        /// executable is missing. For messageKey "Attaching" the text comes from translation key
        /// "ProgressBar.Attaching", with the given message as fallback.
        /// </summary>
        private Process ShowProgressBar(string messageKey, string message)
        {
            ProcessStartInfo processsInfo = new ProcessStartInfo();
            processsInfo.CreateNoWindow = false;
            processsInfo.UseShellExecute = false;

            var exeLocation = StoreRegistry.FolderOf(StoreLocation.ProgFiles);
            processsInfo.FileName = Path.Combine(exeLocation, "FsproProgressBar.exe");

            // Parent Window
            IntPtr MainWindowHandle = Process.GetCurrentProcess().MainWindowHandle;
            IntPtr ParentWindow = GetAncestor(MainWindowHandle, GetAncestorFlags.GetParent);
            if (System.IO.File.Exists(processsInfo.FileName.ToString()))
            {

                // Texts are quoted so that messages containing spaces arrive as single arguments.
                processsInfo.Arguments = string.Format("{0} \"{1}\" \"{2}\"", MainWindowHandle.ToString(), TranslationHelper.GetTranslation("ProgressBar."+ messageKey, message), TranslationHelper.GetTranslation("ProgressBar.Title", "FS Pro is Working"));

                return Process.Start(processsInfo);
            }

            return null;
        }
    }
}
