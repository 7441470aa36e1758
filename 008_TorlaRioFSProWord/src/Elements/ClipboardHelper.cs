using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using TorlaRio.Core.Store;
using TorlaRio.FSPro.Domain;
using TorlaRio.FSPro.Enums.UserInput;
using TorlaRio.FSPro.Word.Domain;
using Word = Microsoft.Office.Interop.Word;

namespace TorlaRio.FSPro.Word.Elements
{
    public static partial class ClipboardHelper
    {
        private const string ClipboardName = "Clipboard.docx";
        static Dictionary<string, TitleLevel> _styleMap = new Dictionary<string, TitleLevel>() {
            { "Title",TitleLevel.Title },
            { "Heading1",TitleLevel.Level1 },
            { "Heading2",TitleLevel.Level2 },
            { "Heading3",TitleLevel.Level3 }
        };

        public static void CopyElementToClipboard()
        {
            CopyElementToClipboard(FSTools.GetCurrentSelectionsRange());
        }

        /// <summary>
        /// Copies the element at the range to the clipboard and keeps it as the clipboard
        /// document: on a title, the title with all below it up to the next title of its level
        /// or above; in a block, the block; else the range itself.
        /// </summary>
        public static void CopyElementToClipboard(Microsoft.Office.Interop.Word.Range rng)
        {
            var title = rng.StyleIfHeading();
            var element = title != null && !ReferenceEquals(title, StyleNames.BlockLabel) ? Map.GetMapRange(rng, title) : Block.GetBlockRange(rng);
            element = element ?? rng;
            element.Copy();
            element.ExportFragment(GetClipboardPath(), Microsoft.Office.Interop.Word.WdSaveFormat.wdFormatXMLDocument);
        }

        /// <summary>
        /// Reads the saved clipboard document and returns the first recognised element: a table
        /// gives (null, false), Heading4 gives (null, true), a mapped heading gives (level, true),
        /// and a Block Line paragraph gives (null, false). The result is null when nothing
        /// matches.
        /// </summary>
        private static Tuple<TitleLevel?, bool> GetElementType(string path)
        {
            Tuple<TitleLevel?, bool> titleLevel = null;
            using (WordprocessingDocument wordDocument = WordprocessingDocument.Open(path, false))
            {
                foreach (OpenXmlElement openXmlElement in wordDocument.MainDocumentPart.Document.Body)
                {
                    // Only the first table or styled paragraph in body order counts. Later
                    // elements are never looked at.
                    if (openXmlElement is DocumentFormat.OpenXml.Wordprocessing.Table)
                    {
                        titleLevel = new Tuple<TitleLevel?, bool>(null, false);
                        break;
                    }
                    Paragraph p = openXmlElement as Paragraph;
                    if (p == null)
                        continue;

                    var paragraphStyleId = p.ParagraphProperties?.ParagraphStyleId?.Val;
                    if (paragraphStyleId == null)
                        continue;
                    if (paragraphStyleId == "Heading4")
                    {
                        titleLevel = new Tuple<TitleLevel?, bool>(null, true);
                        break;
                    }
                    if (_styleMap.ContainsKey(paragraphStyleId))
                    {
                        titleLevel = new Tuple<TitleLevel?, bool>(_styleMap[paragraphStyleId], true);
                        break;
                    }
                    // The block style is found by its display name, not its id. SingleOrDefault
                    // throws if more than one style has that name, and a missing style is
                    // skipped.
                    Style mapBlock = wordDocument.MainDocumentPart.StyleDefinitionsPart?.Styles?.OfType<Style>().SingleOrDefault(s => s.StyleName?.Val == "Block Line");
                    if (mapBlock != null && paragraphStyleId == mapBlock.StyleId)
                    {
                        titleLevel = new Tuple<TitleLevel?, bool>(null, false);
                        break;
                    }
                }
            }
            return titleLevel;
        }

        private static string GetClipboardPath()
        {
            return Path.Combine(StoreRegistry.LocationOf(StoreLocation.Local), "Data", ClipboardName);
        }
    }
}
