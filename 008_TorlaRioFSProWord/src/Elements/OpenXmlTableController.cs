/*
 * Builds Open XML table markup from an FSTable description, styled by the font set's table style.
 * The constructor looks up that style once and turns its background colours into strings;
 * CreateTable then calls CreateRow for an optional header row and each content row, and CreateRow
 * calls GetTableCellProperties for each cell. Edge flags passed down this chain decide which cells
 * take the outer border, and the first cell of the top row carries a bookmark.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using TorlaRio.Core;
using TorlaRio.FSPro.Domain;
using static TorlaRio.FSPro.Store.FontSet;
using TorlaRio.FSPro.Store;
using TorlaRio.FSPro.Word.TableManager;
using TorlaRio.FSPro.Word.Domain;

namespace TorlaRio.FSPro.Word.Elements
{
    public class OpenXmlTableController : OpenXmlElementController
    {
        TorlaRio.FSPro.Store.FontSet.TableStyle _tableStyle;
        public string _headerColor;
        public string _subHeaderColor;
        public string _contentColor;

        public OpenXmlTableController(OpenXmlElementController sourceController)
            : base(sourceController, false)
        {
            // SingleOrDefault throws if the font set holds more than one table style with this
            // name; with no font set or no match the style stays null and cells later get widths
            // only.
            _tableStyle = FontSet == null ? null : FontSet.TableStyles.SingleOrDefault(x => x.Name == StyleNames.TableStyle);
            
            if(_tableStyle != null && _tableStyle.HeaderBackgroundColor != null)
            {
                // An automatic colour is stored as the transparent colour's string rather than
                // left null.
                _headerColor = _tableStyle.HeaderBackgroundColor.IsAuto ? OpenXmlConversionHelper.GetColorString(System.Drawing.Color.Transparent) : OpenXmlConversionHelper.GetColorString(_tableStyle.HeaderBackgroundColor.Color);
            }
            if (_tableStyle != null && _tableStyle.SubHeaderBackgroundColor != null)
            {
                _subHeaderColor = _tableStyle.SubHeaderBackgroundColor.IsAuto ? OpenXmlConversionHelper.GetColorString(System.Drawing.Color.Transparent) : OpenXmlConversionHelper.GetColorString(_tableStyle.SubHeaderBackgroundColor.Color);
                
            }
            if (_tableStyle != null && _tableStyle.ContentBackgroundColor != null)
            {
                _contentColor = _tableStyle.ContentBackgroundColor.IsAuto ? OpenXmlConversionHelper.GetColorString(System.Drawing.Color.Transparent) : OpenXmlConversionHelper.GetColorString(_tableStyle.ContentBackgroundColor.Color);
            }
        }

        public DocumentFormat.OpenXml.Wordprocessing.Table CreateTable(TorlaRio.FSPro.Word.TableManager.FSTable ftable)
        {
            // Column distances become widths in fiftieths of a percent, the unit of Pct widths: a
            // distance of 25 gives 1250, a quarter of the 5000 (100%) table width set below.
            // Convert.ToUInt32 rounds to the nearest integer.
            var widthList = ftable.coldist.Select(cw => Convert.ToUInt32(cw * 50f).ToString()).ToList();
            var childElements = new List<OpenXmlElement>();
            if (!ftable.NoHeaderRow)
            {
                // The header row is the table's top edge; the bookmark started in its first cell
                // is closed right after it by a BookmarkEnd with the same id.
                childElements.Add(CreateRow(ftable, widthList, true, true, false));
                childElements.Add(new BookmarkEnd() { Id = "1" });
            }
            for (var r = 0; r < ftable.rows; r++)
            {
                // Without a header row the first content row takes the top edge; the last content
                // row takes the bottom edge.
                childElements.Add(CreateRow(ftable, widthList, false, ftable.NoHeaderRow && r == 0, r == ftable.rows - 1));
            }
            
            var table = new DocumentFormat.OpenXml.Wordprocessing.Table(new TableProperties(new TableWidth() {Width="5000", Type = TableWidthUnitValues.Pct},
                    new TableLayout {Type = TableLayoutValues.Fixed }));
            table.Append(childElements.ToArray());

            return table;
        }
        private TableRow CreateRow(FSTable ftable, List<string> widthList, bool header, bool outerTop, bool outerBottom)
        {
            var childElements = new List<OpenXmlElement>();
            // Cells in this row have no top or bottom padding.
            childElements.Add(new TablePropertyExceptions(new TableCellMarginDefault(
                            new BottomMargin { Width = "0", Type = TableWidthUnitValues.Dxa },
                            new TopMargin { Width = "0", Type = TableWidthUnitValues.Dxa })));

            for (int c = 0; c < ftable.cols; c++)
            {
                // Header cells get the column's header text and header style; content cells pass
                // no text and use the table text style.
                var para = CreateParagraph(header ? ftable.headers[c] : null, StyleMap[header ? StyleNames.TableHeaderText.InvariantName : StyleNames.TableText.InvariantName]);
                
                if (header && ( ftable is IfThen || ftable is WhenThen))
                    para.ParagraphProperties.Justification = new Justification() { Val = JustificationValues.Left };
                if (!header && c == 0 && (ftable is StepActionTable || ftable is StageDescription))
                    para.ParagraphProperties.Justification = new Justification() { Val = JustificationValues.Center };
                
                // The bookmark tagging the table's info type and table type goes before the first
                // run of the top-left cell, and only when that paragraph has a run.
                if (outerTop && c == 0)
                {
                    var firstRun = para.GetFirstChild<Run>();
                    if(firstRun != null)
                    {
                        string infoTypeBookmarkName = Tagger.GetNewTableTag(Word.Domain.DocTagger.BookmarkPrefix, ftable.InfoType, ftable.TableType, 0);
                        para.InsertBefore(new BookmarkStart()
                        {
                            Name = infoTypeBookmarkName,
                            Id = "1",
                            ColumnFirst = 0,
                            ColumnLast = 0
                        } ,firstRun);
                    }
                }

                // The first column is the left edge and the last the right, so in a 3-column
                // content row the middle cell gets inner borders on both sides.
                var cell = new TableCell(
                        new TableCellProperties(GetTableCellProperties(widthList[c], header, c == 0, outerTop, c == ftable.cols - 1, outerBottom)));
                cell.AppendChild(para);
                childElements.Add(cell);
            }
            return new TableRow(childElements.ToArray());
        }

        private OpenXmlElement[] GetTableCellProperties(string width, bool headerCell, bool outerLeft, bool outerTop, bool outerRight, bool outerBottom)
        {
            var tcPropList = new List<OpenXmlElement>();
            tcPropList.Add(new TableCellWidth { Width = width, Type = TableWidthUnitValues.Pct });

            string setting = SystemSettings.Instance.GetSetting("IgnoreTableStyles");
            // Widths are always kept; borders and shading are left out when there is no table
            // style or the IgnoreTableStyles setting is "true" in any letter case.
            if (_tableStyle == null || setting != null && string.Equals("true", setting, StringComparison.InvariantCultureIgnoreCase))
                return tcPropList.ToArray();

            // Each side uses the outer border on a table edge and the inner border elsewhere.
            tcPropList.Add(new TableCellBorders()
            {
                TopBorder = CreateBorderProperties<TopBorder>(outerTop ? _tableStyle.OuterBorder : _tableStyle.InnerBorder),
                BottomBorder = CreateBorderProperties<BottomBorder>(outerBottom ? _tableStyle.OuterBorder : _tableStyle.InnerBorder),
                LeftBorder = CreateBorderProperties<LeftBorder>(outerLeft ? _tableStyle.OuterBorder : _tableStyle.InnerBorder),
                RightBorder = CreateBorderProperties<RightBorder>(outerRight ? _tableStyle.OuterBorder : _tableStyle.InnerBorder)
            });
            var colorString = headerCell ? _headerColor : _contentColor;
            // Header cells take the header colour and all others the content colour; no shading is
            // added when that colour is missing or "auto".
            if (colorString != null && colorString != "auto")
                tcPropList.Add(new Shading() { Fill = new StringValue(colorString) });
            return tcPropList.ToArray();
        }

    }
}
