using System.Windows;

namespace TorlaRio.Core.UI
{
    public interface ICoreUIManager
    {
        bool ShowDialog(Window window);

        /// <summary>
        /// Theming is applied unless applyTheme is passed as false.
        /// </summary>
        void InitWindow(Window window, bool applyTheme = true);

        /// <summary>
        /// set the window background in the base theme
        /// </summary>
        void ApplyBgd(Window window);
    }
}
