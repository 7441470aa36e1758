using System.Text.RegularExpressions;

namespace TorlaRio.Core.Helpers
{
	/// <summary>
	/// The Vimeo counterpart of YoutubeHelper: first-frame image and embed code of a Vimeo URL.
	/// </summary>
	public static class VimeoHelper
	{
		/// <summary>
		/// The id is the number that ends the path, e.g. https://vimeo.com/channels/staff/76979871.
		/// </summary>
		private static readonly Regex _vimeoVideoRegex = new Regex(@"vimeo\.com/(?:.*/)?(\d+)", RegexOptions.IgnoreCase);

		private const string _vimeoEmbedFormat = @"<iframe type=""text/html"" class=""embed-responsive-item"" src=""https://player.vimeo.com/video/{0}""></iframe>";

		private static string GetVideoId(string url)
		{
			var match = string.IsNullOrEmpty(url) ? null : _vimeoVideoRegex.Match(url);
			return match != null && match.Success ? match.Groups[1].Value : string.Empty;
		}

		/// <summary>
		/// Gets the url to the first frame of the vimeo URL, or empty when it holds no video id.
		/// </summary>
		public static string GetUrlForFirstFrame(string url)
		{
			var id = GetVideoId(url);

			if (string.IsNullOrEmpty(id)) return string.Empty;
			return "https://vumbnail.com/" + id + ".jpg";
		}

		/// <summary>
		/// Downloads as YoutubeHelper does, to a new GUID-named .jpg in the folder.
		/// </summary>
		public static string DownloadImageFromUrl(string url, string folder)
		{
			return YoutubeHelper.DownloadImageFromUrl(url, folder);
		}

		public static string UrlToEmbedCode(string url)
		{
			var id = GetVideoId(url);
			return string.IsNullOrEmpty(id) ? null : string.Format(_vimeoEmbedFormat, id);
		}
	}
}
