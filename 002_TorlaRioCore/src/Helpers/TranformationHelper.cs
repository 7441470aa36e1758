using System.IO;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;

namespace TorlaRio.Core.Helpers
{
	/// <summary>
	/// Provides methods for starting an XSL transformation.
	/// </summary>
	public class TranformationHelper
	{
		/// <summary>
		/// Transforms xml using an xsl and returns the outcome in a stream.
		/// </summary>
		/// <param name="xml">Xml stream.</param>
		/// <param name="xsl">Path of an xsl file.</param>
		/// <param name="args">XSLT arguments.</param>
		public static Stream TransformToStream(Stream xml, string xsl, XsltArgumentList args = null)
		{
			XmlReader xslr = null;
			try {
				var mstream = new MemoryStream();
				// Passing true enables XSLT debugging.
				var xslt = new XslCompiledTransform(true);
				xslt.Load(xslr = XmlReader.Create(xsl));
				using (XmlWriter writer = XmlWriter.Create(mstream, xslt.OutputSettings))
				{
					xslt.Transform(new XPathDocument(xml), args, writer);
				}
				// Rewinds the stream so the caller reads it from the start; the caller owns and
				// has to dispose it.
				mstream.Position = 0;
				return mstream;
			} finally {
				if (xslr != null)
					xslr.Close();
			}
		}

		public static void TransformToFile(string xml, string xsl, string output, XsltArgumentList args = null)
		{
			using (var stream = File.OpenRead(xml))
			{
				TransformToFile(stream, xsl, output, args);
			}
		}

		public static void TransformToFile(Stream xml, string xsl, string output, XsltArgumentList args = null)
		{
			var xslt = new XslCompiledTransform(true);
			// This reader is not closed here, unlike the one in TransformToStream.
			xslt.Load(XmlReader.Create(xsl));
			using (XmlWriter writer = XmlWriter.Create(output, xslt.OutputSettings))
			{

				xslt.Transform(XmlReader.Create(xml), args, writer);
			}
		}
	}
}
