/*
 * Pairs one Word range with whether to hide it, its element type and parent, and processing flags;
 * it only stores values.
 */
using System;
using TorlaRio.FSPro.Enums;
using TorlaRio.FSPro.Store;
using Microsoft.Office.Interop.Word;

namespace TorlaRio.FSPro.Word.Dto
{
    public class VisibilityInfo
    {
        public Range Range { get; set; }
        public bool ToHide { get; set; }
        public ElementType ElementType { get; set; }
        public DocParentElement DocParentElement { get; set; }
        /// <summary>
        /// Nullable, so an unset page-break choice stays distinct from an explicit true or false.
        /// </summary>
        public bool? PageBreakBefore { get; set; }
        public bool IsContinued { get; set; }
        public bool NeedToProcess { get; set; }
        public bool IsLastBlock { get; set; }
    }
}
