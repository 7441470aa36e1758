using System;
using System.IO;
using System.Net;

namespace TorlaRio.Core.Helpers
{
	/// <summary>
	/// Tools for checking url's and excessing localserver urls.
	/// </summary>
	public class UrlHelper
	{
		/// <summary>
		/// Checks the URL by making a request and checking for a 200(OK) code.
		/// </summary>
		/// <returns><c>true</c>, if url was checked, <c>false</c> otherwise.</returns>
		/// <param name="url">Web Url.</param>
		public static bool CheckUrl(string url)
		{
			try
			{
				var webRequest = WebRequest.Create(url) as HttpWebRequest;
				webRequest.Method = "HEAD";
				var webResponse = webRequest.GetResponse() as HttpWebResponse;
				var isOk = webResponse.StatusCode == HttpStatusCode.OK;
				webResponse.Close();
				return isOk;
			}
			catch
			{
				// Any failure, including an error status, a bad url or a null url, gives false.
				return false;
			}
		}

		/// <summary>
		/// Determines whether the URL is a youtube URL.
		/// </summary>
		/// <returns><c>true</c> if this instance is youtube the specified url; otherwise, <c>false</c>.</returns>
		/// <param name="url">URL.</param>
		public static bool IsYoutube(string url)
		{
			return url.Contains("youtu.be") || url.Contains("youtube.com");
		}
	}
}
