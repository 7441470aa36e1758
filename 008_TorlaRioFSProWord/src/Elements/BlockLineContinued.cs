/*
 * Finds the paragraphs styled as block-line continuation markers directly after each block table
 * in every map of a document, at any nesting depth, and fills them with the localized "Continued
 * on next page" text. The maps are first gathered into a shared static list, which each lookup
 * clears and rebuilds before walking the blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorlaRio.Core.I18n;
using TorlaRio.FSPro.Domain;
using TorlaRio.FSPro.Word.Domain;
using TorlaRio.FSPro.Store;
using Microsoft.Office.Interop.Word;

namespace TorlaRio.FSPro.Word.Elements
{
    public class BlockLineContinued
    {
        /// <summary>
        /// Only builds and fills a document model from the active Word document; it writes no
        /// marker text itself.
        /// </summary>
        public static void Translate()
        {
            var doc = new FSProDocument();
            new DocReader().FillFSProDocument(DocManager.ActiveDocument, doc, true, false);
        }

        public static void Translate(FSProDocument doc)
        {
            var blockLineContinuedRanges = GetBlockLineContinuedRanges(doc);

            foreach (var range in blockLineContinuedRanges)
            {
                var text = TranslationHelper.GetTranslation(
                    "TextLiterals.ContinuedOnNextPage", "Continued on next page");

                SetText(range, text);
            }
        }

        static Range[] GetBlockLineContinuedRanges(FSProDocument doc)
        {
            SetMaps(doc);

            var ranges = new List<Range>();
            foreach (var map in Maps)
            {
                foreach(var block in map.Blocks)
                {   
                    Range rng = block.GetAssociatedRange();
                    // The range is the label paragraph in the block table's first cell; only the
                    // paragraph right after the block table is checked for the marker.
                    Range nextparrng = rng.Tables[1].Range.Next(WdUnits.wdParagraph, 1);
                    // A block with no following paragraph, or whose next paragraph has another
                    // style, is skipped, so ordinary text after a block table is never
                    // overwritten.
                    if (nextparrng == null || nextparrng.GetInvariantStyleName() != StyleNames.BlockLineContinued) continue;

                    ranges.Add(nextparrng);
                }
            }

            return ranges.ToArray();
        }

        static void SetText(Range range, string text)
        {
            // The appended paragraph mark replaces the one the range already covers, so the marker
            // stays a paragraph of its own; the style is then reapplied to it.
            range.Text = text + "\r";
            range.SetStyle(DocManager.Active.Styles.ContinuedBlockLine);
        }

        #region map parentitem stuff

        /// <summary>
        /// Static, so its contents persist across calls and match a given document only right after
        /// SetMaps has run for it.
        /// </summary>
        private static readonly List<FSProDocument.Map> Maps = new List<FSProDocument.Map>();

        static void SetMaps(FSProDocument doc)
        {
            Maps.Clear();
            var items = doc.RootItems;
            var rootMaps = items.OfType<FSProDocument.Map>().ToArray();
            Maps.AddRange(rootMaps); // collect root lvl maps
            // Root maps are added just above; recursing from every root item then adds the maps
            // nested at any depth below it.
            foreach (var item in items) { ProcessMaps(item); }
        }

        static void ProcessMaps(DocParentElement item)
        {
            var maps = item.Children.OfType<FSProDocument.Map>().ToArray();
            Maps.AddRange(maps);
            foreach (DocParentElement child in item.Children) { ProcessMaps(child); }
        }
        #endregion
    }
}
