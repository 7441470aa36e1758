/*
 * Keeps static theme state for windows. ApplyBgd puts the stored background image on a window, and
 * ApplyToWindow gives a solid brush to any window that has no image background. SetTheme must run
 * before ApplyBgd, because WindowBgd stays null until then and ApplyBgd does nothing. BackColor is
 * set by SetThemeBackColor or by SetTheme(true).
 */
using System.Windows.Media;
using TorlaRio.Core.Helpers;
using TorlaRio.Core.UI;
using TorlaRio.Core.UI.Themes;

namespace TorlaRio.FSPro.UI.Themes
{
    public static class ThemeManager
    {
        private static Brush BackColor;
        private static System.Drawing.Image WindowBgdBlue;
        private static System.Drawing.Image WindowBgdSilver;
        private static System.Drawing.Image WindowBgd;
        public static Brush BackColor2 = Brushes.White;

        public static void ApplyBgd(System.Windows.Window w)
        {
            if (WindowBgd != null)
            {
                var bi = ImgHelper.Load(WindowBgd);
                var bgd = new ImageBrush(bi);
                // Windows narrower than 600 get the image scaled to fill, and wider ones show it
                // at its natural size anchored to the top. A window with no explicit Width has NaN
                // here, so it takes the natural-size branch.
                bgd.Stretch = w.Width < 600 ? Stretch.UniformToFill : Stretch.None;
                bgd.TileMode = TileMode.None;
                bgd.AlignmentY = System.Windows.Media.AlignmentY.Top;
                w.Background = bgd;
            }
        }

        public static void SetThemeBackColor(System.Drawing.Color backColor)
        {
            BackColor = new SolidColorBrush(backColor.ToMediaColor());
        }

        public static void SetTheme(bool colourToo = false)
        {
            WindowBgdBlue = Properties.Resources.windowbgd;
            WindowBgdSilver = Properties.Resources.windowbgd_silver;
            // The silver image becomes the background that ApplyBgd uses.
            WindowBgd = WindowBgdSilver;

            if (colourToo)
            {
                SetThemeBackColor(System.Drawing.Color.FromArgb(227,239,255));
            }
        }

        public static void ApplyToWindow(System.Windows.Window window)
        {
            // An image background set by ApplyBgd is left in place. Any other background is
            // replaced with BackColor, which stays null until a colour is set.
            if (window.Background is System.Windows.Media.ImageBrush) return;
            window.Background = BackColor;
        }
    }
	
}
