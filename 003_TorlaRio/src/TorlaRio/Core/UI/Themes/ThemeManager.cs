/*
 * Keeps process-wide theme state, a background image and an optional back colour, and applies it
 * to WPF windows. SetTheme must run first to pick the image and, optionally, the colour. ApplyBgd
 * paints the image, and ApplyToWindow paints the colour on windows that carry no image brush.
 */
using System.Drawing;
using System.Windows.Media;
using TorlaRio.Core.Helpers;

using Brush = System.Windows.Media.Brush;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Drawing.Color;
using Window = System.Windows.Window;

namespace TorlaRio.Core.UI.Themes
{
    public static class ThemeManager
    {
        private static Brush BackColor = null;
        private static Image WindowBgdBlue;
        private static Image WindowBgdSilver;
        private static Image WindowBgd;

        /// <summary>
        /// Applies only the Background of the theme
        /// </summary>
        public static void ApplyBgd(Window w)
        {
            // Until SetTheme has run no image is chosen, so the window is left unchanged.
            if (WindowBgd != null)
            {
                var backgroundBrush = ImgHelper.Load(WindowBgd);

                var bgimg = new ImageBrush(backgroundBrush);
                // Fill stretches the image to the window size, aligned to the top and not
                // repeated.
                bgimg.Stretch = Stretch.Fill;
                bgimg.TileMode = TileMode.None;
                bgimg.AlignmentY = AlignmentY.Top;
                w.Background = bgimg;
            }
        }

        public static void SetThemeBackColor(Color backColor)
        {
            // Converts the System.Drawing colour to a WPF colour for the brush.
            BackColor = new SolidColorBrush(ColorConverter.ToMediaColor(backColor));
        }

        public static void SetTheme(bool colourToo = false, int height = 600)
        {
            // Any height other than 600 selects the shorter H400 image.
            WindowBgdBlue = height == 600 ? Properties.Resources.windowbgd : Properties.Resources.windowbgd_H400;
            WindowBgdSilver = Properties.Resources.windowbgd_silver;

            WindowBgd = WindowBgdSilver; //change to blue if you need

            if (colourToo)
            {
                SetThemeBackColor(Color.FromArgb(227, 239, 255));
            }
        }

        public static void ApplyToWindow(Window window)
        {
            // Leaves image backgrounds from ApplyBgd in place, and the window's own colour until
            // a colour is set; otherwise sets BackColor.
            if (window.Background is ImageBrush || BackColor == null)
                return;
            window.Background = BackColor;
        }
    }
}
