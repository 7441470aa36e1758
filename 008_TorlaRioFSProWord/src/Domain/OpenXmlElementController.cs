using System;
using System.Collections.Generic;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using TorlaRio.FSPro.Store;
using BorderInfo = TorlaRio.FSPro.Store.FontSet.BorderInfo;
using BorderStyle = TorlaRio.FSPro.Store.FontSet.BorderStyle;

namespace TorlaRio.FSPro.Word.Domain
{
    /// <summary>
    /// Base of the controllers that build an element as Open XML inside the package of the range
    /// it goes into (Range.WordOpenXML), so the element's paragraphs take that document's style ids.
    /// </summary>
    public abstract class OpenXmlElementController
    {
        private readonly string _originalOxml;
        private readonly bool _isNewElement;

        public FontSet FontSet { get; private set; }

        /// <summary>
        /// Style name (with its alias after the list separator) to style id, from the styles of
        /// the original package.
        /// </summary>
        public Dictionary<string, string> StyleMap { get; private set; }

        /// <summary>
        /// Width of the block table in twentieths of a point.
        /// </summary>
        public uint BlockTableWidth { get; private set; }

        protected OpenXmlElementController(string originalOxml, FontSet fontSet, uint blockTableWidth, bool isNewElement)
        {
            _originalOxml = originalOxml;
            _isNewElement = isNewElement;
            FontSet = fontSet;
            BlockTableWidth = blockTableWidth;
            using (var package = WordprocessingDocument.FromFlatOpcString(originalOxml))
            {
                var stylePart = package.MainDocumentPart.StyleDefinitionsPart;
                StyleMap = stylePart == null ? new Dictionary<string, string>() : PureOpenXmlHelper.CreateInvertedStyleMap(stylePart.Styles);
            }
        }

        protected OpenXmlElementController(OpenXmlElementController source, bool isNewElement)
        {
            _originalOxml = source._originalOxml;
            _isNewElement = isNewElement;
            FontSet = source.FontSet;
            StyleMap = source.StyleMap;
            BlockTableWidth = source.BlockTableWidth;
        }

        protected virtual void SetContent(Document document)
        {
        }

        /// <summary>
        /// The original package with the element appended to its body, as flat OPC for
        /// Range.InsertXML. A new element replaces the body's content instead.
        /// </summary>
        public string GetAppendedOpenXml()
        {
            using (var package = WordprocessingDocument.FromFlatOpcString(_originalOxml))
            {
                var document = package.MainDocumentPart.Document;
                if (document.Body == null)
                    document.Body = new Body();
                if (_isNewElement)
                    foreach (var child in new List<OpenXmlElement>(document.Body.ChildElements))
                        if (!(child is SectionProperties))
                            child.Remove();
                var sectionProperties = document.Body.GetFirstChild<SectionProperties>();
                sectionProperties?.Remove();
                SetContent(document);
                if (sectionProperties != null)
                    document.Body.Append(sectionProperties);
                document.Save();
                return package.ToFlatOpcString();
            }
        }

        /// <summary>
        /// A paragraph of the given style; without text it has no run.
        /// </summary>
        public Paragraph CreateParagraph(string text, string styleId)
        {
            var paragraph = new Paragraph(new ParagraphProperties(new ParagraphStyleId { Val = styleId }));
            if (text != null)
                paragraph.Append(new Run(new Text(text)));
            return paragraph;
        }

        public Paragraph AppendParagraph(OpenXmlCompositeElement parent, string text, string styleId)
        {
            return parent.AppendChild(CreateParagraph(text, styleId));
        }

        /// <summary>
        /// An unset border returns null, which leaves that side to the table's own borders.
        /// </summary>
        public T CreateBorderProperties<T>(BorderInfo borderInfo) where T : BorderType, new()
        {
            if (borderInfo == null || !borderInfo.IsSet) return null;
            return new T
            {
                Val = _borderStyleMap[borderInfo.Style],
                Size = Convert.ToUInt32(borderInfo.Width * 8),
                Color = borderInfo.ColorRGB.Substring(1).ToUpper()
            };
        }

        private static readonly Dictionary<BorderStyle, BorderValues> _borderStyleMap = new Dictionary<BorderStyle, BorderValues>()
        {
            {BorderStyle.Solid, BorderValues.Single},
            {BorderStyle.Dashed, BorderValues.DashSmallGap},
            {BorderStyle.Dotted, BorderValues.Dotted}
        };
    }
}
