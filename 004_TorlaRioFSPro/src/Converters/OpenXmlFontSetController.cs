/*
 * Writes a font set's styles into a Word document's style definitions. Each font-set style is
 * matched to a Word style and gets new run properties (font, size, bold, italic, underline,
 * colour). Paragraph-level font-set styles also get spacing, indent, alignment, page break, list
 * numbering and borders. Style, linked-style and numbering lookups go through the shared
 * OpenXmlStyleController. Measurements are converted to Word units: twentieths of a point for
 * spacing and indents, half-points for font size and eighths of a point for border width.
 */
using System;
using System.Collections.Generic;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using TorlaRio.FSPro.Enums;
using TorlaRio.FSPro.Store;
using static TorlaRio.FSPro.Store.FontSet;

using StyleNames = TorlaRio.FSPro.Domain.StyleNames;
using Style = DocumentFormat.OpenXml.Wordprocessing.Style;
using FontSetStyle = TorlaRio.FSPro.Store.FontSet.Style;
using Spacing = TorlaRio.FSPro.Store.FontSet.Spacing;

namespace TorlaRio.FSPro.Converters
{
    class OpenXmlFontSetController
    {
        private OpenXmlStyleController _styleController;

        public OpenXmlFontSetController(OpenXmlStyleController styleController)
        {
            _styleController = styleController;
        }

        public void ApplyFontSet(FontSet fontSet)
        {
            foreach (CharacterStyle fsStyle in fontSet.Styles)
            {
                // Custom-group styles are created if absent. Other groups are only looked up by
                // alias, so a missing built-in style yields null and is skipped below.
                Style wordStyle = fsStyle.Group == TypeGroup.Custom
                    ? _styleController.GetOrCreateCustomStyle(fsStyle.Name)
                    : _styleController.GetStyleByAlias(fsStyle.Name);

                if (wordStyle != null)
                {
                    SetStyleProperties(wordStyle, fsStyle);
                    // The block-line style's settings are copied onto a separate continued custom
                    // style, which is created when needed.
                    if (fsStyle.Name == StyleNames.BlockLine.InvariantName)
                    {
                        wordStyle =
                            _styleController.GetOrCreateCustomStyle(StyleNames.BlockLineContinued.InvariantName);
                        SetStyleProperties(wordStyle, fsStyle);
                    }
                }
            }
        }

        private void SetStyleProperties(Style style, CharacterStyle fsStyle)
        {

            // Paragraph properties are kept or created here, but run properties are replaced
            // wholesale, so any earlier run formatting on the style is dropped.
            style.StyleParagraphProperties = style.StyleParagraphProperties ?? new StyleParagraphProperties();
            style.StyleRunProperties = GetStyleRunProperties(fsStyle.Font, fsStyle.ColorRGB);
            style.StyleRunProperties.Color = new Color() { Val = fsStyle.ColorRGB };

            // A linked style gets the same font and colour. GetStyleRunProperties builds a new
            // element on each call, so the two styles do not share one element instance.
            if (style.LinkedStyle != null && style.LinkedStyle.Val != null)
            {
                var linkedStyleId = style.LinkedStyle.Val.Value;
                if (linkedStyleId != null)
                {
                    var linkedStyle = _styleController.GetStyleById(linkedStyleId);
                    if (linkedStyle != null)
                        linkedStyle.StyleRunProperties = GetStyleRunProperties(fsStyle.Font, fsStyle.ColorRGB);
                }
            }

            // Plain character styles stop after run properties. Only FontSet.Style instances carry
            // paragraph, list and border data.
            var fsPStyle = fsStyle as FontSetStyle;
            if (fsPStyle == null) return;
            SetParagraphProperties(style.StyleParagraphProperties, fsPStyle);
            SetNumberingProperties(style.StyleParagraphProperties, fsPStyle);
            SetBorders(style.StyleParagraphProperties, fsPStyle);
        }

        private DocumentFormat.OpenXml.Wordprocessing.StyleRunProperties GetStyleRunProperties(FontData fontData,
            string color)
        {

            // A Size of 10.5 points gives FontSize "21", because Word stores sizes in half-points.
            StyleRunProperties styleRunProperties = new DocumentFormat.OpenXml.Wordprocessing.StyleRunProperties()
            {
                RunFonts = new RunFonts()
                {
                    Ascii = fontData.Name,
                    HighAnsi = fontData.Name
                },
                FontSize = new FontSize()
                {
                    Val = Convert.ToUInt32(fontData.Size * 2).ToString()
                },
                Bold = !fontData.Bold ? new Bold() { Val = false } : new Bold() { Val = true },
                Italic = !fontData.Italic ? new Italic() { Val = false } : new Italic() { Val = true },
                Underline = !fontData.Underline ? null : new Underline() { Val = UnderlineValues.Single }
            };
            styleRunProperties.Color = new Color() { Val = color };
            return styleRunProperties;
        }

        private static Dictionary<HAlignment, JustificationValues> _hAlignmentMap = new Dictionary<HAlignment, JustificationValues>()
        {
            { HAlignment.Left, JustificationValues.Left},
            { HAlignment.Center, JustificationValues.Center},
            { HAlignment.Right, JustificationValues.Right},
        };

        private static Dictionary<VAlignment, VerticalTextAlignmentValues> _vAlignmentMap =
            new Dictionary<VAlignment, VerticalTextAlignmentValues>()
            {
                {VAlignment.Top, VerticalTextAlignmentValues.Top},
                {VAlignment.Middle, VerticalTextAlignmentValues.Center},
                {VAlignment.Bottom, VerticalTextAlignmentValues.Bottom},
            };

        /// <summary>
        /// Indent is applied directly only for non-list styles. List styles get their indentation
        /// on the numbering level instead, in SetNumberingProperties.
        /// </summary>
        private void SetParagraphProperties(StyleParagraphProperties pProperties, FontSetStyle fontSetStyle)
        {

            ParaInfo paraInfo = fontSetStyle.Paragraph;

            SetSpacing(pProperties, paraInfo.Spacing);
            if (fontSetStyle.ListStyle == null) SetIndent(pProperties, paraInfo.Indent);

            pProperties.Justification = new Justification()
            {
                Val = _hAlignmentMap[paraInfo.HorizontalAlign]
            };
            // Any vertical text alignment already present on the style is removed.
            if (pProperties.TextAlignment != null) pProperties.TextAlignment.Remove();
            // The map-title-continued style always breaks to a new page. Every other style takes
            // its PageBreakBefore flag from the font set.
            pProperties.PageBreakBefore = new PageBreakBefore()
            {
                Val = fontSetStyle.Name == StyleNames.MapTitleContinued.Name
                    ? OnOffValue.FromBoolean(true)
                    : OnOffValue.FromBoolean(fontSetStyle.Paragraph.PageBreakBefore)
            };
        }

        private void SetNumberingProperties(StyleParagraphProperties pProperties, FontSetStyle fontSetStyle)
        {
            // Numbering is changed only when the Word style already references a numbering id. The
            // font set never attaches numbering to a style itself.
            if (fontSetStyle.ListStyle == null || pProperties.NumberingProperties == null ||
                pProperties.NumberingProperties.NumberingId == null) return;

            // The level reference defaults to 0 when the style omits it. A null result from the
            // controller means no level to edit.
            var formatting = _styleController.GetNumberingLevel(
                (int)pProperties.NumberingProperties.NumberingId.Val,
                pProperties.NumberingProperties.NumberingLevelReference != null
                    ? (int)pProperties.NumberingProperties.NumberingLevelReference.Val
                    : 0);

            if (formatting == null) return;

            if (formatting.PreviousParagraphProperties == null)
            {
                formatting.PreviousParagraphProperties = new PreviousParagraphProperties();
            }

            var indent = fontSetStyle.Paragraph.Indent;
            var x = GetIntInAbsoluteUnits(indent.HangingBy);

            // Word's hanging indent pulls the first line back from Left, so the hang is added to
            // Left. Left 36pt (720) with HangingBy 18pt (360) gives Left 1080 and Hanging 360.
            formatting.PreviousParagraphProperties.Indentation = new Indentation()
            {
                Left = (GetIntInAbsoluteUnits(indent.Left) + x).ToString(),
                Hanging = x.ToString()
            };

            ListStyle fsListStyle = fontSetStyle.ListStyle;
            formatting.PreviousParagraphProperties.Tabs = new Tabs(new OpenXmlElement[]
            {
                new TabStop()
                {
                    Position = (GetIntInAbsoluteUnits(fsListStyle.TabSpaceAfter)+x),
                    Val = TabStopValues.Number
                }
            });

            if (formatting.NumberingSymbolRunProperties == null)
            {
                formatting.NumberingSymbolRunProperties = new NumberingSymbolRunProperties();
            }

            // For a bullet symbol, the level text becomes the character for its code point, which
            // may be a surrogate pair above U+FFFF, shown in the symbol's font.
            if (fsListStyle.Symbol != null)
            {
                formatting.LevelText = new LevelText()
                {
                    Val = Char.ConvertFromUtf32(fsListStyle.Symbol.CharacterCode)
                };
                formatting.NumberingSymbolRunProperties.RunFonts = new RunFonts()
                {
                    Ascii = fsListStyle.Symbol.Font,
                    HighAnsi = fsListStyle.Symbol.Font,
                    Hint = FontTypeHintValues.Default,
                };
            }

            if (fsListStyle.ListFontColor != null && fsListStyle.ListFontColor.UseCustomColor)
            {
                formatting.NumberingSymbolRunProperties.Color = new Color()
                {
                    Val = fsListStyle.ListFontColor.ColorRGB
                };
            }

            // The number tab stop sits at the same position as the text start: 720 + 360 = 1080 in
            // the example above.
            formatting.PreviousParagraphProperties.Tabs = new Tabs(new OpenXmlElement[]
            {
                new TabStop()
                {
                    Position = GetIntInAbsoluteUnits(indent.Left) + x,
                    Val = TabStopValues.Number
                }
            });

            // Zero means no explicit symbol size, so an existing size is removed and the symbol
            // follows the paragraph's size. A non-zero 9 becomes "18" half-points.
            if (fsListStyle.FontSize != 0)
            {
                formatting.NumberingSymbolRunProperties.FontSize = new FontSize()
                {
                    Val = (fsListStyle.FontSize * 2).ToString()
                };
            }
            else if (formatting.NumberingSymbolRunProperties.FontSize != null)
            {
                formatting.NumberingSymbolRunProperties.FontSize = null;
            }

            // Ordered lists overwrite any symbol-based LevelText set above.
            if (fsListStyle.IsOrdered)
            {
                formatting.NumberingFormat = new NumberingFormat()
                {
                    Val = _numberStyleMap[fsListStyle.NumberType]
                };

                // Placeholders shift up one level; "%1.%2" becomes "%2.%3". The replacements run
                // from %3 down, so each placeholder moves once. Starting with %1 would cascade %1
                // to %4.
                formatting.LevelText = new LevelText()
                {
                    Val = fsListStyle.NumberFormat.Replace("%3", "%4").Replace("%2", "%3").Replace("%1", "%2")
                };
            }
        }

        private void SetBorders(StyleParagraphProperties pProperties, FontSetStyle fsStyle)
        {
            // All four sides are always rewritten. A side that is not set becomes null and is
            // dropped.
            pProperties.ParagraphBorders = new ParagraphBorders()
            {
                TopBorder = this.GetBorder<TopBorder>(fsStyle.TopBorder),
                LeftBorder = this.GetBorder<LeftBorder>(fsStyle.LeftBorder),
                BottomBorder = this.GetBorder<BottomBorder>(fsStyle.BottomBorder),
                RightBorder = this.GetBorder<RightBorder>(fsStyle.RightBorder)
            };
        }

        private T GetBorder<T>(BorderInfo borderInfo) where T : BorderType, new()
        {
            // default(T) is null for these border element classes, so an unset side produces no
            // element.
            if (!borderInfo.IsSet) return default(T);
            // Size is in eighths of a point (1.5pt gives 12). Colour drops the first character of
            // ColorRGB, such as a '#' prefix, and upper-cases the rest.
            var border = new T()
            {
                Val = _borderStyleMap[borderInfo.Style],
                Size = Convert.ToUInt32(borderInfo.Width * 8),
                Color = borderInfo.ColorRGB.Substring(1).ToUpper()
            };
            return border;
        }

        private static Dictionary<BorderStyle, BorderValues> _borderStyleMap = new Dictionary<BorderStyle, BorderValues>()
        {
            {BorderStyle.Solid, BorderValues.Single},
            {BorderStyle.Dashed, BorderValues.DashSmallGap},
            {BorderStyle.Dotted, BorderValues.Dotted}
        };

        private static Dictionary<NumberType, NumberFormatValues> _numberStyleMap = new Dictionary<NumberType, NumberFormatValues>()
        {
            {NumberType.NotSet, NumberFormatValues.None},
            {NumberType.Number, NumberFormatValues.Decimal},
            {NumberType.Letter, NumberFormatValues.UpperLetter},
            {NumberType.LetterLowercase, NumberFormatValues.LowerLetter},
            {NumberType.Roman, NumberFormatValues.UpperRoman},
            {NumberType.RomanLowercase, NumberFormatValues.LowerRoman},
            {NumberType.NumberAsWord, NumberFormatValues.CardinalText},
            {NumberType.Ordinal, NumberFormatValues.Ordinal},
            {NumberType.OrdinalAbbreviated, NumberFormatValues.OrdinalText},
        };

        private void SetIndent(StyleParagraphProperties pProperties, Indent fsIndent)
        {
            if (fsIndent == null) return;
            pProperties.Indentation = new Indentation()
            {
                Left = GetStringInAbsoluteUnits(fsIndent.Left),
                Right = GetStringInAbsoluteUnits(fsIndent.Right),
                FirstLine = GetStringInAbsoluteUnits(fsIndent.HangingBy),
            };
        }

        private void SetSpacing(StyleParagraphProperties pProperties, Spacing fsSpacing)
        {
            if (fsSpacing == null) return;

            // With the Auto rule, Line is in 240ths of a line: 1.0 gives 240 (single) and 1.5
            // gives 360.
            pProperties.SpacingBetweenLines = new SpacingBetweenLines()
            {
                Before = GetStringInAbsoluteUnits(fsSpacing.Before), //space before points * 20
                After = GetStringInAbsoluteUnits(fsSpacing.After), //space after points *20

                LineRule = LineSpacingRuleValues.Auto,
                Line = Convert.ToInt32((fsSpacing.LineSpacing) * 240).ToString(),
            };
        }

        /// <summary>
        /// Points times 20 gives twentieths of a point: 12.5pt gives 250. Convert.ToInt32 rounds
        /// halves to even.
        /// </summary>
        private int GetIntInAbsoluteUnits(Store.MeasureSize size)
        {
            return Convert.ToInt32(size.ValueInUnit(MeasureUnit.Points) * 20);
        }

        private string GetStringInAbsoluteUnits(Store.MeasureSize size)
        {
            return Convert.ToInt32(size.ValueInUnit(MeasureUnit.Points) * 20).ToString();
        }
    }
}
