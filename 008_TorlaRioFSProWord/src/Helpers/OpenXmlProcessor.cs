using DocumentFormat.OpenXml.Packaging;
using TorlaRio.FSPro.Converters;

namespace TorlaRio.FSPro.Word.Helpers
{
    /// <summary>
    /// Works on .docx files on disk.
    /// </summary>
    public class OpenXmlProcessor
    {
        /// <summary>
        /// Gives the file the styles of the named font set (found by its name and suffix when
        /// one is given) and saves it.
        /// </summary>
        public bool ApplyFontSetToDocument(string path, string fontSetName, string fontSetNameAndSuffix = null)
        {
            using (var doc = WordprocessingDocument.Open(path, true))
            {
                return new OpenXmlConvertor().ApplyFullStylesToDocument(doc, fontSetName, fontSetNameAndSuffix);
            }
        }
    }
}
