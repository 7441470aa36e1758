using System.Windows;
using TorlaRio.Core.UI.Themes;

namespace TorlaRio.Core.UI
{
    /// <summary>
    /// Sets up core windows: owned by Word, translated by their control names and themed.
    /// </summary>
    public class CoreUIManager : ICoreUIManager
    {
        public bool ShowDialog(Window window)
        {
            return window.ShowDialog() == true;
        }

        public void InitWindow(Window window, bool applyTheme = true)
        {
            window.SetWordOwner();
            UITranslator.TranslateWindow(window);
            if (applyTheme)
                ThemeManager.ApplyToWindow(window);
        }

        public void ApplyBgd(Window window)
        {
            ThemeManager.ApplyBgd(window);
        }
    }
}
