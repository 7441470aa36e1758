/*
 * Gives the UI a background colour and icon set that follow the system control colour, and reads
 * the Office theme number from the registry. The colour is cached in a static field until
 * OnThemeChanged clears it.
 */
using System.Drawing;
using Microsoft.Win32;
using TorlaRio.Core;
using TorlaRio.Core.Store;
using TorlaRio.FSPro.UI.Themes;
using TorlaRio.FSPro.Word.Properties;


namespace TorlaRio.FSPro.Word
{
    public static class WordThemes
    {
        private const string OfficeCommonKey = @"Software\Microsoft\Office\{0}\Common";
        private const string OfficeThemeValueName = "Theme";

        private const int ThemeBlue = 1;
        private const int ThemeSilver = 2;
        private const int ThemeBlack = 3;

        private const string Ver2007 = "12.0";
        private const string Ver2010 = "14.0";

        static Color? BackColor;

        /// <summary>
        /// Called at startup
        /// </summary>
        public static void SetThemeAndIcons()
        {
            // The back colour is set before the icons are registered and the theme applied.
            ThemeManager.SetThemeBackColor(GetBackColor());
            var imagesFolder = StoreRegistry.FolderOf(Core.Store.StoreLocation.ProgFilesData, "Images");

            Resources.RegisterIcons2020(imagesFolder);
            ThemeManager.SetTheme(false);
        }

        /// <summary>
        /// The first call converts WPF's SystemColors.ControlColor into a System.Drawing colour
        /// from its R, G and B bytes. Later calls return the cached value until OnThemeChanged
        /// clears it.
        /// </summary>
        public static Color GetBackColor()
        {
            if (BackColor != null)
            {
                return BackColor.Value;
            }

            var color = System.Windows.SystemColors.ControlColor;
            BackColor = ColorExtensions.FromByte(color.R, color.G, color.B);

            return BackColor.Value;
        }


        static void OnThemeChanged()
        {
            BackColor = null;
        }

        /// <summary>
        /// Reads the Office theme setting of the given Office version from the registry.
        /// </summary>
        private static int? ReadRegistryKey(string officeVersion, int defaultValue)
        {
            string keyName = string.Format(OfficeCommonKey, officeVersion);
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyName, false))
            {
                if (key == null)
                {
                    return null;
                }

                var val = key.GetValue(OfficeThemeValueName) ?? defaultValue;
                return (int)val;
            }
        }
    }
}
