/*
 * Writes a map into an Open XML document body, choosing a standard or an overview map from the
 * creation info. The standard map is a map title and an empty block table, framed by block line
 * paragraphs. The overview map adds an optional heading, the map title, an optional titled block
 * and an optional topics table inside a Contents block. Block tables are built by
 * OpenXmlBlockController and the topics table by OpenXmlTableController, each created from this
 * controller.
 */
using System.Collections.Generic;
using System.Linq;
using TorlaRio.FSPro.Domain;
using TorlaRio.FSPro.Store;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using OpenXmlElement = DocumentFormat.OpenXml.OpenXmlElement;
using Word = Microsoft.Office.Interop.Word;
using TorlaRio.FSPro.Word.Elements;

namespace TorlaRio.FSPro.Word.Domain
{
    public class OpenXmlMapController : OpenXmlElementController
    {
        /// <summary>
        /// When null, SetContent writes the standard map.
        /// </summary>
        private CreationInfo.Map _info;

        public OpenXmlMapController(string originalOxml, FontSet fontSet, CreationInfo.Map info, uint blockTableWidth, bool isNewElement)
            : base(originalOxml, fontSet, blockTableWidth, isNewElement)
        {
            _info = info;
        }

        protected override void SetContent(Document document)
        {
            if (_info == null || !_info.IncludeOverview)
                SetStandardMap(document.Body);
            else
                SetOverviewMap(document.Body);
        }

        private void SetStandardMap(Body body)
        {
            AppendParagraph(body, Translations.MapTitle.Text, StyleMap[StyleNames.MapTitle.InvariantName]);
            AppendParagraph(body, null, StyleMap[StyleNames.BlockLine.InvariantName]);
            new OpenXmlBlockController(this).AppendBlockTable(body);
            AppendParagraph(body, null, StyleMap[StyleNames.BlockLine.InvariantName]);
        }

        /// <summary>
        /// Gives each of four title levels its heading style. Any other level makes the lookup in
        /// SetOverviewMap throw KeyNotFoundException.
        /// </summary>
        static Dictionary<TorlaRio.FSPro.Enums.UserInput.TitleLevel, TorlaRio.FSPro.Domain.StyleName> _headingsMap = new Dictionary<TorlaRio.FSPro.Enums.UserInput.TitleLevel, TorlaRio.FSPro.Domain.StyleName>()
            {
                { TorlaRio.FSPro.Enums.UserInput.TitleLevel.Publication, StyleNames.PublicationTitle },
                { TorlaRio.FSPro.Enums.UserInput.TitleLevel.Part, StyleNames.PartTitle },
                { TorlaRio.FSPro.Enums.UserInput.TitleLevel.Section, StyleNames.SectionTitle },
                { TorlaRio.FSPro.Enums.UserInput.TitleLevel.Chapter, StyleNames.ChapterTitle }
            };

        private void SetOverviewMap(Body body)
        {
            if (_info.CreateOverviewMapTitle)
            {
                // The text is the translation of the Headings value that has the same number as
                // the title level.
                AppendParagraph(
                    body,
                    TorlaRio.Core.I18n.EnumTranslator.GetEnumText<TorlaRio.FSPro.Enums.Headings>((TorlaRio.FSPro.Enums.Headings)_info.TitleLevel),
                    StyleMap[_headingsMap[_info.TitleLevel].InvariantName]);
            }
            
            // The map title is skipped only when limited validation is on and the map is not
            // requested.
            if (!Globals.LimitedValidation || _info.IncludeMap)
            {
                var title = CreateParagraph(_info.MapTitle, StyleMap[StyleNames.MapTitle.InvariantName]);
                ParagraphProperties paraMarkProperties = title.ParagraphProperties;
                // Direct formatting with Val false overrides any page break the map title style
                // asks for, so the title stays on the current page.
                paraMarkProperties.PageBreakBefore = new PageBreakBefore() { Val = false };
                body.Append(title);
            }

            // When a block was added, its closing block line also opens the topics table, so the
            // separator is not doubled.
            var blockAdded = false;

            if (_info.IncludeBlock)
            {
                AppendParagraph(body, null, StyleMap[StyleNames.BlockLine.InvariantName]);
                new OpenXmlBlockController(this).AppendBlockTable(body, _info.BlockTitle);
                AppendParagraph(body, null, StyleMap[StyleNames.BlockLine.InvariantName]);
                blockAdded = true;
            }

            if (_info.IncludeTSPTable)
            {
                var tspTable = new OpenXmlTableController(this).CreateTable(new TableManager.TopicSeePage());

                if(!blockAdded) AppendParagraph(body, null, StyleMap[StyleNames.BlockLine.InvariantName]);
                // A table cell must end in a paragraph, so this follows the nested table. Preserve
                // keeps its single space from being dropped.
                var paragraph = CreateParagraph(" ", StyleMap[StyleNames.TableText.InvariantName]);
                (paragraph.GetFirstChild<Run>().GetFirstChild<Text>()).Space = SpaceProcessingModeValues.Preserve;
                new OpenXmlBlockController(this).AppendBlockTable(body,
                                                                  Translations.Contents.Text,
                                                                  new OpenXmlElement[]
                                                                      {
                                                                          tspTable,
                                                                          paragraph
                                                                         
                                                                      });
                AppendParagraph(body, null, StyleMap[StyleNames.BlockLine.InvariantName]);
            }
        }
    }
}
