using System.Windows;

namespace TorlaRio.Core.UI
{
    /// <summary>
    /// Entry point of the core UI: the window manager in use and the dialog shortcuts built on it.
    /// </summary>
    public static class UIMgr
    {
        public static ICoreUIManager Inst { get; } = new CoreUIManager();

        /// <summary>
        /// Set when no window may be shown or set up, as in unattended runs; false by default.
        /// </summary>
        public static bool IsSilent { get; set; }

        public static void InitAndShowDialog(Window window, bool applyTheme)
        {
            InitAndShowDialogWithResult(window, applyTheme);
        }

        /// <summary>
        /// True when the dialog was closed with a positive result.
        /// </summary>
        public static bool InitAndShowDialogWithResult(Window window, bool applyTheme = true)
        {
            Inst.InitWindow(window, applyTheme);
            return Inst.ShowDialog(window);
        }
    }
}
