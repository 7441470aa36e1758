/*
 * Pairs a stored-document Map with a Word Range in one mutable holder.
 */
using Microsoft.Office.Interop.Word;
using TorlaRio.FSPro.Store;

namespace TorlaRio.FSPro.Word
{
    internal class MapCategoryInfo
    {
        public FSProDocument.Map Map { get; set; }
        public Range Range { get; set; }
    }
}
