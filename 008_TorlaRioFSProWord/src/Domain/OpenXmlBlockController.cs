/*
 * Builds a two-cell block table in Open XML: a label cell as wide as the block line indent, and a
 * content cell that fills the rest of the block width. The constructor takes the block table style
 * from the font set and turns its header and content background colors into color strings.
 * AppendBlockTable lays out the table, GetTableCellProperties supplies each cell's width, borders
 * and shading, and GetStyleId resolves the content paragraph's style.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorlaRio.FSPro.Domain;
using TableStyle = TorlaRio.FSPro.Store.FontSet.TableStyle;
using System.Drawing;
using Color = System.Drawing.Color;
using TCell = DocumentFormat.OpenXml.Wordprocessing.TableCell;
using OpenXmlElement = DocumentFormat.OpenXml.OpenXmlElement;
using DocumentFormat.OpenXml;
using TorlaRio.Core;
using DocumentFormat.OpenXml.Wordprocessing;
using Table = DocumentFormat.OpenXml.Wordprocessing.Table;
using Paragraph = DocumentFormat.OpenXml.Wordprocessing.Paragraph;
using Document = DocumentFormat.OpenXml.Wordprocessing.Document;
using StyleName = TorlaRio.FSPro.Domain.StyleName;
using TorlaRio.FSPro.Word.Elements;

namespace TorlaRio.FSPro.Word.Domain
{
    public class OpenXmlBlockController : OpenXmlElementController
    {
        /// <summary>
        /// Null when there is no font set or no table style with the block table style name;
        /// borders and shading are then left out. More than one matching style makes
        /// SingleOrDefault throw.
        /// </summary>
        private TableStyle _blockTableStyle;
        /// <summary>
        /// Stays null without a style or header color; an automatic color becomes the transparent
        /// color string.
        /// </summary>
        public string _blockLabelColor;
        public string _blockContentColor;

        public OpenXmlBlockController(OpenXmlElementController sourceController)
            : base(sourceController, false)
        {
            _blockTableStyle = FontSet == null ? null : FontSet.TableStyles.SingleOrDefault(x => x.Name == StyleNames.BlockTableStyle);

            if (_blockTableStyle != null && _blockTableStyle.HeaderBackgroundColor != null)
            {
                _blockLabelColor = this._blockTableStyle.HeaderBackgroundColor.IsAuto
                                   ? OpenXmlConversionHelper.GetColorString(Color.Transparent)
                                   : OpenXmlConversionHelper.GetColorString(this._blockTableStyle.HeaderBackgroundColor.Color);
            }
            if (_blockTableStyle != null && _blockTableStyle.ContentBackgroundColor != null)
            {
                this._blockContentColor = _blockTableStyle.ContentBackgroundColor.IsAuto
                                          ? OpenXmlConversionHelper.GetColorString(Color.Transparent)
                                          : OpenXmlConversionHelper.GetColorString(_blockTableStyle.ContentBackgroundColor.Color);
            }
        }

        /// <summary>
        /// Adds nothing here; the shown callers use AppendBlockTable instead.
        /// </summary>
        protected override void SetContent(Document document)
        {
        }

        public void AppendBlockTable(OpenXmlCompositeElement parent, string blockLabel = null, OpenXmlElement[] contentElements = null)
        {
            // Label cell width in Dxa: the block line indent times 20, so an indent of 72 gives
            // 1440.
            var indent = Convert.ToInt32(Block.GetBlockLineIndent() * 20);
            // The content cell takes the remaining width. A block width of 9000 and an indent of
            // 1440 leave 7560, so the two cells together span the block width.
            var blockContentWidth = (BlockTableWidth - indent).ToString();
            var blockLabelWidth = "5000";


            // Open XML counts Pct values in fiftieths of a percent, so 5000 is the full width. The
            // fixed layout makes Word keep the Dxa cell widths.
            var fixedWidth = new TableWidth { Width = blockLabelWidth, Type = TableWidthUnitValues.Pct };

            // Assigned inside the constructor expression so that caller elements can be appended
            // after the cell's empty paragraph.
            TableCell contentCell;
            // The zero top and bottom margins remove vertical cell padding. The label style id is
            // read directly; BlockText goes through GetStyleId.
            parent
                .AppendChild(new Table(
                    new TableProperties(
                        fixedWidth,
                        new TableLayout()
                        {
                            Type = TableLayoutValues.Fixed
                        }),
                    new TableRow(
                        new TablePropertyExceptions(
                            new TableCellMarginDefault()
                            {
                                BottomMargin = new BottomMargin() { Width = "0", Type = TableWidthUnitValues.Dxa },
                                TopMargin = new TopMargin() { Width = "0", Type = TableWidthUnitValues.Dxa }
                            }),
                        new TableCell(
                            new TableCellProperties(GetTableCellProperties(indent.ToString(), true)),
                            CreateParagraph(blockLabel, StyleMap[StyleNames.BlockLabel.InvariantName])),
                        contentCell = new TableCell(
                            new TableCellProperties(GetTableCellProperties(blockContentWidth, false)),
                            CreateParagraph(null, GetStyleId(StyleNames.BlockText, "BlockText"))))
                    ));

            // Without content elements, the content cell holds only its empty paragraph.
            if (contentElements != null)
                contentCell.Append(contentElements);
        }

        /// <summary>
        /// Tries the invariant name first. Next it tries the localized name with each ';' replaced
        /// by the first character of the current culture's list separator. Otherwise it returns
        /// guessedId.
        /// </summary>
        private string GetStyleId(StyleName styleName, string guessedId)
        {
            if (StyleMap.ContainsKey(styleName.InvariantName)) return StyleMap[styleName.InvariantName];
            var name = styleName.Name.Replace(';', System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator[0]);
            if (StyleMap.ContainsKey(name)) return StyleMap[name];

            return guessedId;
        }

        private OpenXmlElement[] GetTableCellProperties(string width, bool headerCell)
        {
            var properties = new List<OpenXmlElement>();

            properties.Add(new TableCellWidth() { Width = width, Type = TableWidthUnitValues.Dxa });

            // Borders and shading are added only when a block style exists and IgnoreTableStyles
            // is set to something other than "true" (in any case). A missing setting also skips
            // them.
            if (_blockTableStyle == null || TorlaRio.Core.SystemSettings.Instance.GetSetting("IgnoreTableStyles") == null
                || string.Equals("true", TorlaRio.Core.SystemSettings.Instance.GetSetting("IgnoreTableStyles"), StringComparison.InvariantCultureIgnoreCase))
                return properties.ToArray();

            // Top and bottom use the outer border. The label's left edge and the content's right
            // edge are outer; the edge the two cells share uses the inner border.
            properties.Add(new TableCellBorders()
            {
                TopBorder = this.CreateBorderProperties<TopBorder>(this._blockTableStyle.OuterBorder),
                BottomBorder = this.CreateBorderProperties<BottomBorder>(this._blockTableStyle.OuterBorder),
                LeftBorder = this.CreateBorderProperties<LeftBorder>(headerCell ? this._blockTableStyle.OuterBorder : this._blockTableStyle.InnerBorder),
                RightBorder = this.CreateBorderProperties<RightBorder>(!headerCell ? this._blockTableStyle.OuterBorder : this._blockTableStyle.InnerBorder)
            });

            string color = headerCell ? _blockLabelColor : _blockContentColor;
            // No shading is written for a null or "auto" color.
            if (color != null && color != "auto")
                properties.Add(new Shading() { Fill = new StringValue(color) });

            return properties.ToArray();
        }

    }
}
