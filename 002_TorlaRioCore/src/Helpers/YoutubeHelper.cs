using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace TorlaRio.Core.Helpers
{
	/// <summary>
	/// Contains methods for manipulating youtube URL's.
	/// </summary>
	public static class YoutubeHelper
	{
		private static readonly Regex _youtubeVideoRegex = new Regex(@"youtu(?:\.be|be\.com)/(?:(.*)v(/|=)|(.*/)?)([a-zA-Z0-9-_]+)", RegexOptions.IgnoreCase);

		private const string _youtubeEmbedFormat = @"<iframe type=""text/html"" class=""embed-responsive-item"" src=""https://www.youtube.com/embed/{0}""></iframe>";

		/// <summary>
		/// Gets the video id from the given URL.
		/// </summary>
		/// <param name="url">Youtube Url.</param>
		public static string GetVideoId(string url)
		{
			if (url.Contains(@"www.youtube.com"))
			{
				// The id is everything after the last "?v=", up to the next query parameter.
				var txt = url.GetSubStringAfterLastKey(@"?v=").Split('&')[0];
				return txt;
			}
			if (url.Contains("youtu.be"))
			{
				// For short links the id is the last path segment.
				var txt = url.GetSubStringAfterLastKey(@"/");
				return txt;
			}
			return string.Empty;
		}

		/// <summary>
		/// Gets the url to the first frame of the youtube URL.
		/// </summary>
		public static string GetUrlForFirstFrame(string url)
		{
			//http://stackoverflow.com/questions/2068344/how-do-i-get-a-youtube-video-thumbnail-from-the-youtube-api
			var id = GetVideoId(url);

			if (string.IsNullOrEmpty(id)) return string.Empty;
			//for some this url is not working
			return "http://img.youtube.com/vi/" + id + @"/0.jpg";
		}

		/// <summary>
		/// Each download gets a new GUID file name, so an earlier image is never overwritten.
		/// </summary>
		public static string DownloadImageFromUrl(string url, string folder)
		{
			var wc = new WebClient();
			var img = Path.Combine(folder, string.Format("{0}.jpg", Guid.NewGuid()));
			wc.DownloadFile(url, img);
			return img;
		}

		public static string UrlToEmbedCode(this string url)
		{
			if (!string.IsNullOrEmpty(url))
			{
				Match vidMatch = _youtubeVideoRegex.Match(url);
				if (vidMatch.Success)
				{
					// The last group of the match holds the id: letters, digits, '-' and '_'.
					return GetYoutubeEmbedCode(vidMatch.Groups[vidMatch.Groups.Count - 1].Value);
				}
			}

			return null;
		}

		private static string GetYoutubeEmbedCode(string youtubeId)
		{
			return string.Format(_youtubeEmbedFormat, youtubeId);
		}
	}
}
