using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Imaging;
using TorlaRio.FSPro.Store;

namespace TorlaRio.FSPro.UI
{
    /// <summary>
    /// The icons of the outline, registered by the add-in under the keys of IDHelper (a type name,
    /// or a value such as "InfoType_Concept") and handed out as WPF images.
    /// </summary>
    public static class IconConverter
    {
        private static readonly Dictionary<string, System.Drawing.Image> _icons = new Dictionary<string, System.Drawing.Image>();
        private static readonly Dictionary<string, BitmapSource> _converted = new Dictionary<string, BitmapSource>();

        public static void AddIconByKey(string key, System.Drawing.Image image)
        {
            _icons[key] = image;
            _converted.Remove(key);
        }

        public static void AddIcon<T>(T value, System.Drawing.Image image) where T : struct => AddIconByKey(IDHelper.KeyOf(value), image);

        public static void AddIcon<T>(System.Drawing.Image image) => AddIconByKey(IDHelper.KeyOf<T>(), image);

        /// <summary>
        /// The icon registered under the key, or null when there is none.
        /// </summary>
        public static BitmapSource GetIcon(string key)
        {
            if (key == null || !_icons.TryGetValue(key, out var image))
                return null;
            if (!_converted.TryGetValue(key, out var source))
            {
                var stream = new MemoryStream();
                image.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                stream.Position = 0;
                _converted[key] = source = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            }
            return source;
        }
    }
}
