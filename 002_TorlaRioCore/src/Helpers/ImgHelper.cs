using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;

namespace TorlaRio.Core.Helpers
{
	/// <summary>
	/// Image helpers: pictures as Base64 text for settings files, metafile rendering, the
	/// open-file filter, and pictures loaded as WPF images.
	/// </summary>
	public static class ImgHelper
	{
		/// <summary>
		/// The picture as Base64 PNG; null for no picture.
		/// </summary>
		public static string GetData(Image image)
		{
			if (image == null)
				return null;
			using (var ms = new MemoryStream())
			{
				image.Save(ms, ImageFormat.Png);
				return Convert.ToBase64String(ms.ToArray());
			}
		}

		/// <summary>
		/// Reads back what GetData wrote; empty text gives no picture.
		/// </summary>
		public static Image ReadImage(string data)
		{
			if (string.IsNullOrEmpty(data))
				return null;
			return Image.FromStream(new MemoryStream(Convert.FromBase64String(data)));
		}

		/// <summary>
		/// Draws the metafile on a white bitmap of the given size and saves it; colorDepth is in
		/// bytes per pixel (3 or 4).
		/// </summary>
		public static void RenderEnhancedMetaFile(string metaFile, string outputFile, ImageFormat format, int colorDepth, int width, int height)
		{
			using (var meta = new Metafile(metaFile))
			using (var bmp = new Bitmap(width, height, colorDepth == 4 ? PixelFormat.Format32bppArgb : PixelFormat.Format24bppRgb))
			{
				using (var g = Graphics.FromImage(bmp))
				{
					g.Clear(Color.White);
					g.DrawImage(meta, 0, 0, width, height);
				}
				bmp.Save(outputFile, format);
			}
		}

		/// <summary>
		/// Open-file dialog filters for every image format that can be read, as in ZipHelper.
		/// </summary>
		public static string GetFilters()
		{
			var res = new List<string>();
			var files = new List<string>();
			var tmp = "{0} ({1})|{1}";
			foreach (var codec in ImageCodecInfo.GetImageDecoders())
			{
				var name = codec.FormatDescription + " Files";
				var xlist = codec.FilenameExtension.ToLower();
				res.Add(string.Format(tmp, name, xlist));
				files.Add(xlist);
			}
			res.Insert(0, string.Format(tmp, CoreTranslations.AllImages.Text, string.Join(";", files)));
			res.Add(string.Format(tmp, CoreTranslations.AllFiles.Text, "*.*"));
			return string.Join("|", res.ToArray());
		}

		/// <summary>
		/// The picture as a frozen WPF image, read at once so that the stream or file is free
		/// afterwards.
		/// </summary>
		public static BitmapImage Load(Image image)
		{
			using (var ms = new MemoryStream())
			{
				image.Save(ms, ImageFormat.Png);
				ms.Position = 0;
				return Load(ms);
			}
		}

		public static BitmapImage Load(string path)
		{
			using (var stream = File.OpenRead(path))
				return Load(stream);
		}

		private static BitmapImage Load(Stream stream)
		{
			var bitmap = new BitmapImage();
			bitmap.BeginInit();
			bitmap.CacheOption = BitmapCacheOption.OnLoad;
			bitmap.StreamSource = stream;
			bitmap.EndInit();
			bitmap.Freeze();
			return bitmap;
		}
	}
}
