/*
 * Holds a template's name together with its picture as an OLE IPictureDisp.
 */
using stdole;

namespace TorlaRio.FSPro.Word
{
    public class TemplateDocument
    {
        public string TemplateName { get; set; }
        public IPictureDisp TemplateImage { get; set; }
    }
}
