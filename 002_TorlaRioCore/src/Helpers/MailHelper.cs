/*
 * Builds a MIME multipart/mixed message as text and writes it to a file as a draft, which the
 * X-Unsent header marks for the mail program to open for editing. Each attachment is read from
 * disk, Base64-encoded and placed in its own part, with the parts separated by a boundary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace TorlaRio.Core.Helpers
{
	/// <summary>
	/// Writes an unsent mail draft (.eml) that the mail program opens ready to send.
	/// </summary>
	public static class MailHelper
	{
		public static void GenerateEML(string to, string subject, List<MailAttachmentInfo> attachments, string fileName)
		{
			// A new GUID on each call keeps the boundary from plausibly appearing inside any
			// part's content.
			var boundary = "----=_Part_" + Guid.NewGuid().ToString("N");
			var sb = new StringBuilder();
			sb.Append("X-Unsent: 1\r\n");
			sb.Append("To: " + to + "\r\n");
			sb.Append("Subject: " + subject + "\r\n");
			sb.Append("MIME-Version: 1.0\r\n");
			sb.Append("Content-Type: multipart/mixed; boundary=\"" + boundary + "\"\r\n\r\n");
			// The first part is an empty plain-text body.
			sb.Append("--" + boundary + "\r\nContent-Type: text/plain; charset=utf-8\r\n\r\n\r\n");
			foreach (var attachment in attachments)
			{
				var name = Path.GetFileName(attachment.Path);
				sb.Append("--" + boundary + "\r\n");
				sb.Append(string.Format("Content-Type: {0}/{1}; name=\"{2}\"\r\n", attachment.MediaType, attachment.MediaSubType, name));
				sb.Append("Content-Transfer-Encoding: base64\r\n");
				sb.Append("Content-Disposition: attachment; filename=\"" + name + "\"\r\n\r\n");
				// InsertLineBreaks wraps the Base64 every 76 characters, keeping lines within
				// MIME's length limit.
				sb.Append(Convert.ToBase64String(File.ReadAllBytes(attachment.Path), Base64FormattingOptions.InsertLineBreaks));
				sb.Append("\r\n");
			}
			// The boundary followed by "--" closes the multipart body.
			sb.Append("--" + boundary + "--\r\n");
			File.WriteAllText(fileName, sb.ToString(), Encoding.ASCII);
		}
	}

	public class MailAttachmentInfo
	{
		public string Path { get; set; }
		public string MediaType { get; set; }
		public string MediaSubType { get; set; }
	}
}
