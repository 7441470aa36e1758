/*
 * Reads interop text from an Open XML paragraph and classifies field paragraphs.
 */
using DocumentFormat.OpenXml.Wordprocessing;
using TorlaRio.FSPro.Store;
using TorlaRio.FSPro.Enums;

namespace TorlaRio.FSPro.Domain
{
	public interface IInteropMapper
	{
		string GetInteropText(Paragraph para);
		bool IsRejectedFieldParagraph(Paragraph para);
		bool IsFieldParagraph(Paragraph para);
	}
}
