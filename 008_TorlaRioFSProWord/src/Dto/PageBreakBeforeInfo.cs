/*
 * Four settable flags, named map, section, part and chapter, each saying whether a page break
 * comes before that element.
 */
using TorlaRio.FSPro.Enums;
using TorlaRio.FSPro.Store;
using Microsoft.Office.Interop.Word;

namespace TorlaRio.FSPro.Word.Dto
{
    public class PageBreakBeforeInfo
    {
        public bool Map { get; set; }
        public bool Section { get; set; }
        public bool Part { get; set; }
        public bool Chapter { get; set; }
    }
}
