namespace TorlaRio.Core.UI.Themes
{
    public static class ColorConverter
    {
        /// <summary>
        /// The same colour as a WPF colour, alpha included.
        /// </summary>
        public static System.Windows.Media.Color ToMediaColor(this System.Drawing.Color color)
        {
            return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
        }
    }
}
