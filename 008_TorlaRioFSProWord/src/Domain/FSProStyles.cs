/*
 * Applies a stored font set to the active Word document and keeps handles to the FSPro styles that
 * result. ApplyFontSet first runs ApplyFontSetOnEmptyDoc, which reads the font set, copies its
 * styles and table colours into the document and records it as ActiveFontSet. It then calls
 * FixDocument, which exports the content to an OpenXML package, restyles it with OpenXmlConvertor
 * and writes it back, keeping first-section page setup and first-table positioning. The static
 * localNamesChecked flag makes EnsureLocalNames bind the built-in styles once for all instances.
 * The nested helpers map font-set values to Word enums (Converters), index document styles by
 * their comma-style aliases (StyleController) and hold a page-setup snapshot (SectionProperties).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace TorlaRio.FSPro.Word.Domain
{
    using System.CodeDom;
    using System.CodeDom.Compiler;
    using System.Drawing;
    using System.Globalization;
    using System.Reflection;

    using TorlaRio.Core;
    using TorlaRio.Core.I18n;
    using TorlaRio.Core.Store;
    using TorlaRio.Core.UI;
    using TorlaRio.FSPro.Converters;
    using TorlaRio.FSPro.Domain;
    using TorlaRio.FSPro.Enums;
    using TorlaRio.FSPro.Store;
    using TorlaRio.Update;

    using Microsoft.Office.Interop.Word;

    using Range = Microsoft.Office.Interop.Word.Range;

    /// <summary>
    /// Wrapper class for handling FSPro Styles
    /// </summary>
    public partial class FSProStyles
    {
        /// <summary>
        /// Static, so it is shared by every instance. It becomes true only after EnsureLocalNames
        /// finishes without an exception, so a failed attempt is retried on the next call.
        /// </summary>
        private static bool localNamesChecked = false;

        /// <summary>
        /// Set by SetCurrentUnit from Word's measurement option. Millimetres and picas leave the
        /// value it already held.
        /// </summary>
        private MeasureUnit Unit;

        public static string DefaultName
        {
            get
            {
                return Translations.Default.Text;
            }
        }

        /// <summary>
        /// SetNumberStyle indexes this map directly, so a NumberType that is not listed here throws
        /// KeyNotFoundException.
        /// </summary>
        private static Dictionary<FontSet.NumberType, WdListNumberStyle> numberStyleMap = new Dictionary<FontSet.NumberType, WdListNumberStyle>()
        {
            { FontSet.NumberType.NotSet, WdListNumberStyle.wdListNumberStyleNone },
            { FontSet.NumberType.Number, WdListNumberStyle.wdListNumberStyleArabic },
            { FontSet.NumberType.Letter, WdListNumberStyle.wdListNumberStyleUppercaseLetter },
            { FontSet.NumberType.LetterLowercase, WdListNumberStyle.wdListNumberStyleLowercaseLetter },
            { FontSet.NumberType.Roman, WdListNumberStyle.wdListNumberStyleUppercaseRoman },
            { FontSet.NumberType.RomanLowercase, WdListNumberStyle.wdListNumberStyleLowercaseRoman },
            { FontSet.NumberType.ChineseLegal, WdListNumberStyle.wdListNumberStyleGBNum1 },
            { FontSet.NumberType.NumberAsWord, WdListNumberStyle.wdListNumberStyleOrdinalText },
            { FontSet.NumberType.Ordinal, WdListNumberStyle.wdListNumberStyleOrdinal },
        };

        public static Dictionary<FontSet.NumberType, WdListNumberStyle> NumberStyleMap
        {
            get
            {
                return numberStyleMap;
            }
        }

        /// <summary>
        /// Paired by position with defaultSymbolFonts: the first two characters use the Symbol font
        /// and the third uses Wingdings.
        /// </summary>
        private static List<string> defaultSymbols = new List<string>()
        {
            Convert.ToChar(183).ToString(),
            Convert.ToChar(45).ToString(),
            Convert.ToChar(167).ToString(),
        };
        private static List<string> defaultSymbolFonts = new List<string>()
        {
            "Symbol", "Symbol", "Wingdings",
        };

        private Dictionary<string, Style> Styles = new Dictionary<string, Style>();

        /// <summary>
        /// Hands StyleNames a callback that it can invoke later to get the custom style names of
        /// the current font set. This runs before the first use of FSProStyles.
        /// </summary>
        static FSProStyles()
        {
            StyleNames.CurrentFontsetsCustomStyles = GetCurrentsCustomStyles;
        }

        /// <summary>
        /// Reads through DocManager.Active without a null check. GetCurrentsCustomStyles therefore
        /// tests DocManager.Active first.
        /// </summary>
        public static FSProStyles Current
        {
            get
            {
                return DocManager.Active.Styles;
            }
        }

        public FontSet ActiveFontSet { get; private set; }
        
        /// <summary>
        /// These colours are filled by SetTableStyles. Each is null when the font set gives no
        /// background for that part, and Color.Transparent when the background is marked auto.
        /// </summary>
        public Color? TableHeaderColor { get; private set; }
        public Color? TableSubHeaderColor { get; private set; }
        public Color? TableContentColor { get; private set; }
        public Color? BlockHeaderColor { get; private set; }
        public Color? BlockContentColor { get; private set; }
        
        /// <summary>
        /// Set by SetFontset. It is an empty array, not null, when the font set has no custom
        /// styles.
        /// </summary>
        public StyleName[] CustomStyles { get; private set; }

        public Style Normal { get; private set; }

        public Style PublicationTitle { get; private set; }

        public Style PartTitle { get; private set; }

        public Style ChapterTitle { get; private set; }

        public Style SectionTitle { get; private set; }

        public Style MapTitle { get; private set; }

        public Style TOCTitle { get; private set; }

        public Style MapTitleContinued { get; private set; }

        public Style BlockLabel { get; private set; }

        public Style ContinuedBlockLabel { get; private set; }

        public Style MemoLine { get; private set; }

        public Style BlockLine { get; private set; }

        public Style ContinuedBlockLine { get; private set; }

        public Style BlockText { get; private set; }

        public Style SubLabel { get; private set; }

        public Style TableHeaderText { get; private set; }

        public Style TableText { get; private set; }

        public Style TableSubHeader { get; private set; }

        public Style Hyperlink { get; private set; }

        public Style TOC1 { get; private set; }

        public Style TOC2 { get; private set; }

        public Style TOC3 { get; private set; }

        public Style TOC4 { get; private set; }

        public Style TOC5 { get; private set; }

        public Style Caption { get; private set; }

        public Dictionary<StyleName, Style> BulletStyles { get; private set; }

        /// <summary>
        /// Builds a temporary instance, makes sure the built-in local names have been resolved,
        /// then binds that instance's style properties to the given document. The instance is
        /// neither stored nor returned, so the properties it fills are discarded when the method
        /// ends.
        /// </summary>
        public static void EnsureBuiltinStyles(Document doc)
        {
            var s = new FSProStyles();
            s.EnsureLocalNames();
            s.SetBuiltinStyles(doc.Styles);
        }

        private void SetFsproStyles(Styles styles)
        {
        }

        /// <summary>
        /// The caller's delegate does the actual copy and receives the path of Styles.dotx. Unless
        /// converting, it then re-runs SetupStyles on the active document's styles object, which
        /// need not be this instance. Failures in either step go to Globals.HandleError and do not
        /// propagate.
        /// </summary>
        public void CopyTemplateStyles(Action<string> copyStyles, bool isConverting = false)
        {
            // GetDotxPath runs outside the try block, so a failure to locate the template
            // propagates to the caller.
            var dotxPath = GetDotxPath();
            try
            {
                copyStyles(dotxPath);
                if (!isConverting)
                {
                    DocManager.Active.Styles.SetupStyles();
                }
            }
            catch (Exception ex)
            {
                Globals.HandleError("Copying FSPro Styles", ex);
            }
        }

        /// <summary>
        /// Order matters: ApplyFontSetOnEmptyDoc sets ActiveFontSet and puts the styles into the
        /// document before FixDocument restyles the existing content.
        /// </summary>
        public void ApplyFontSet(NamedItemBase fontSet)
        {
            var doc = DocManager.ActiveDocument;
            ApplyFontSetOnEmptyDoc(fontSet);
            FixDocument(doc, fontSet, DocManager.Active.GetBlockLabelWidth());
        }

        public void FixDocument(Document doc, NamedItemBase fontSet, float blockLabelWidth)
        {
            FixRange(doc.Content, fontSet);
        }

        /// <summary>
        /// When no font set is passed, it falls back to ActiveFontSet, which is still null if no
        /// font set has been applied yet.
        /// </summary>
        public void FixRange(Range range, NamedItemBase fontSet = null)
        {
            if (fontSet == null)
            {
                fontSet = ActiveFontSet;
            }

            #region Logging for debugging
            var start = DateTime.Now;
            #endregion

            var arr = TorlaRio.FSPro.Word.Helpers.OpenXmlHelper.GetWordProcessingDocumentStreamSource(range);
            bool success = false;

            // The default MemoryStream constructor creates an expandable stream, so the package
            // can grow when edited. Wrapping arr directly would fix its size.
            using (var rdStream = new MemoryStream())
            {
                rdStream.Write(arr, 0, arr.Length);
                // The package is opened editable. Disposing it at the end of this using block
                // saves the changes into rdStream, which is why rdStream.ToArray() is read only
                // after the block closes.
                using (var doc = DocumentFormat.OpenXml.Packaging.WordprocessingDocument.Open(rdStream, true))
                {
                    var convertor = new OpenXmlConvertor
                    {
                        TableTypeMapList = TableConversionHelper.GetTableTypeMapList(),
                        TableTypeMap = TableConversionHelper.GetSimpleTableTypeMapList(),
                        TagProvider = new TagProvider(DocTagger.BookmarkPrefix),
                        ContinuedTokens = TranslationHelper.GetAllTranslations(((ITranslatable)Translations.Continued).Key).First(),
                    };

                    success = convertor.ApplyStylesToDocument(doc, fontSet);
                }

                // If the conversion reports failure, the document is left untouched. The temporary
                // XML folder is still cleaned afterwards.
                if (success)
                {
                    // The first section's page setup is captured before the content is replaced
                    // and written back afterwards. This happens only when the range has more than
                    // one section.
                    SectionProperties sectionProps = null;
                    PageSetup setup = range.Sections[1].PageSetup;
                    if (range.Sections.Count > 1)
                    {
                        sectionProps = new SectionProperties
                        {
                            DifferentFirstPageHeaderFooter = setup.DifferentFirstPageHeaderFooter,
                            PaperSize = setup.PaperSize,
                            Orientation = setup.Orientation,
                            TopMargin = setup.TopMargin,
                            BottomMargin = setup.BottomMargin,
                            LeftMargin = setup.LeftMargin,
                            RightMargin = setup.RightMargin,
                        };
                    }
                    // Protected documents are not changed, and the converted stream is dropped.
                    if (range.Document.ProtectionType == WdProtectionType.wdNoProtection)
                    {
                        // Tracking is switched off so the content replacement is not recorded as
                        // revisions. It is switched back on only if it was on before.
                        var wasTrackingRevisions = range.Document.TrackRevisions;
                        range.Document.TrackRevisions = false;
                        TorlaRio.FSPro.Word.Helpers.OpenXmlHelper.ReplaceDocumentContent(range, rdStream.ToArray());
                        if (sectionProps != null)
                        {
                            // Frame restoring needs at least one frame and one table. Positioning
                            // is read from, and later written to, the Rows collection of the first
                            // table in the document.
                            var restoreFrame = range.Document.Frames.Count > 0 && range.Document.Tables.Count > 0;

                            //get 1st table itens pos
                            WdRelativeHorizontalPosition? horizontalPositionRelativeTo = null;
                            WdRelativeVerticalPosition? verticalPositionRelativeTo = null;
                            float? horizontalPosition = null;
                            float? verticalPosition = null;
                            int? wrapAroungText = null;
                            if (restoreFrame)
                            {
                                var firstRow = range.Document.Tables[1].Rows;
                                horizontalPositionRelativeTo = firstRow.RelativeHorizontalPosition;
                                verticalPositionRelativeTo = firstRow.RelativeVerticalPosition;
                                horizontalPosition = firstRow.HorizontalPosition;
                                verticalPosition = firstRow.VerticalPosition;
                                wrapAroungText = firstRow.WrapAroundText;
                                // Wrapping is turned off while the page setup is rewritten, and
                                // the saved wrap value is restored afterwards along with the
                                // positions.
                                firstRow.WrapAroundText = 0;
                            }

                            // The page setup is fetched again from the range after the
                            // replacement, rather than reusing the reference taken earlier.
                            setup = range.Sections[1].PageSetup;
                            setup.DifferentFirstPageHeaderFooter = sectionProps.DifferentFirstPageHeaderFooter;
                            setup.PaperSize = sectionProps.PaperSize;
                            setup.Orientation = sectionProps.Orientation;
                            setup.TopMargin = sectionProps.TopMargin;
                            setup.BottomMargin = sectionProps.BottomMargin;
                            setup.LeftMargin = sectionProps.LeftMargin;
                            setup.RightMargin = sectionProps.RightMargin;

                            //apply 1st table itens pos
                            if (restoreFrame)
                            {
                                var firstRow = range.Document.Tables[1].Rows;
                                firstRow.WrapAroundText = wrapAroungText.Value;
                                firstRow.RelativeHorizontalPosition = horizontalPositionRelativeTo.Value;
                                firstRow.RelativeVerticalPosition = verticalPositionRelativeTo.Value;
                                // Each position is set in its own try block, so a failed
                                // horizontal position does not stop the vertical one. Both
                                // failures are logged.
                                try
                                {
                                    firstRow.HorizontalPosition = horizontalPosition.Value;
                                }
                                catch (Exception ex)
                                {
                                    Core.Helpers.LogHelper.Error("Applying frame settings failed", ex, true);
                                }
                                try
                                {
                                    firstRow.VerticalPosition = verticalPosition.Value;
                                }
                                catch (Exception ex)
                                {
                                    Core.Helpers.LogHelper.Error("Applying frame settings failed", ex, true);
                                }
                            }
                        }
                        if (wasTrackingRevisions) range.Document.TrackRevisions = true;
                    }
                }
            }

            // This runs after both the success and failure paths, but not when an exception
            // escapes earlier in the method.
            TorlaRio.FSPro.Word.Helpers.OpenXmlHelper.CleanTemporaryXmlFolder();
        }

        private void SetBlockWidth(Document doc, float labelWidth)
        {
        }

        /// <summary>
        /// First records the list template and level at the start of the selection's first
        /// paragraph, so that numbering can be reapplied after the styles change. It then detects
        /// units, sets up styles, reads the font set from the location SettingsManager gives for
        /// its name, and copies its styles and custom styles into the document. Table colours are
        /// applied to every table, and finally this instance is registered as the active styles
        /// object.
        /// </summary>
        public void ApplyFontSetOnEmptyDoc(NamedItemBase fontSet)
        {
            var range = Globals.Application.Selection.Range;
            ListTemplate usedTemplete = null;
            int autoLevel = 0;
            // With an empty selection the template stays null, and the list restore at the end is
            // skipped.
            if (range.Paragraphs.Count > 0)
            {
                range = range.Paragraphs[1].Range;
                range.CollapseToStart();

                usedTemplete = range.ListFormat.ListTemplate;
                autoLevel = range.ListFormat.ListLevelNumber;
            }

            var doc = DocManager.ActiveDocument;

            // Attempt to detect the desired units
            SetCurrentUnit();

            SetupStyles();

            var currentFontSet = FontSetManager.ReadFontSet(SettingsManager.LocationOf<FontSet>(fontSet, fontSet.Name), fontSet.Name);
            // ActiveFontSet is set before CopyToDoc runs.
            this.ActiveFontSet = currentFontSet;

            CopyToDoc(currentFontSet.Styles, doc, fontSet.Name);
            if (currentFontSet.CustomStyles != null)
            {
                CopyToDoc(currentFontSet.CustomStyles, doc, fontSet.Name);
            }
            if(currentFontSet.TableStyles != null)
            {
                SetTableStyles(currentFontSet);
                ApplyTableStyle(doc.Tables);
            }

            // The set that was already read is passed in, so SetFontset does not read the font set
            // file a second time.
            SetFontset(fontSet, currentFontSet);

            if (usedTemplete != null)
            {
                // Numbering is removed before the template is reapplied, then the original level
                // is set, restoring the list position of the selection.
                range.ListFormat.RemoveNumbers();
                range.ListFormat.ApplyListTemplate(usedTemplete);
                range.ListFormat.ListLevelNumber = autoLevel;
            }

            // From here on, Current returns this instance.
            DocManager.Active.Styles = this;
        }

        /// <summary>
        /// Only the exact names "Table Style" and "Block Table Style" are used; entries with any
        /// other name are ignored. A later entry with the same name overwrites the colours set by
        /// an earlier one.
        /// </summary>
        private void SetTableStyles(FontSet set)
        {
            foreach (var style in set.TableStyles)
            {
                if (style.Name == "Table Style")
                {
                    TableHeaderColor = style.HeaderBackgroundColor != null ? (style.HeaderBackgroundColor.IsAuto ? Color.Transparent : style.HeaderBackgroundColor.Color) : (Color?)null;
                    TableSubHeaderColor = style.SubHeaderBackgroundColor != null ? (style.SubHeaderBackgroundColor.IsAuto ? Color.Transparent : style.SubHeaderBackgroundColor.Color) : (Color?)null;
                    TableContentColor = style.ContentBackgroundColor != null ? (style.ContentBackgroundColor.IsAuto ? Color.Transparent : style.ContentBackgroundColor.Color) : (Color?)null;                    
                }
                else if (style.Name == "Block Table Style")
                {
                    BlockHeaderColor = style.HeaderBackgroundColor != null ? (style.HeaderBackgroundColor.IsAuto ? Color.Transparent : style.HeaderBackgroundColor.Color) : (Color?)null;
                    BlockContentColor = style.ContentBackgroundColor != null ? (style.ContentBackgroundColor.IsAuto ? Color.Transparent : style.ContentBackgroundColor.Color) : (Color?)null;
                }
            }
        }

        /// <summary>
        /// Drops the last two characters and appends " List". For example, "Block Text 2" becomes
        /// "Block Text List". A name shorter than two characters throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private string GetListStyleName(string paragraphStyleName)
        {
            return paragraphStyleName.Substring(0, paragraphStyleName.Length - 2) + " List";
        }

        /// <summary>
        /// Parses the final character as the level, so "Block Text 2" gives 2. TryParse leaves 0
        /// when that character is not a digit. An empty name throws.
        /// </summary>
        private int GetListLevel(string paragraphStyleName)
        {
            var result = 0;
            int.TryParse(paragraphStyleName.Trim().Substring(paragraphStyleName.Length - 1), out result);
            return result;
        }

        /// <summary>
        /// Reads the font set only when none is supplied. Every custom style is exposed as a
        /// StyleName flagged true. When the set has no table styles, the colours from the previous
        /// font set are kept.
        /// </summary>
        public void SetFontset(NamedItemBase fontSet, FontSet set = null)
        {
            if (set == null)
            {
                set = FontSetManager.ReadFontSet(SettingsManager.LocationOf<FontSet>(fontSet, fontSet.Name), fontSet.Name);
            }
            this.ActiveFontSet = set;
            CustomStyles = set.CustomStyles != null ? set.CustomStyles.Select(x => new StyleName(x.Name, true)).ToArray() : new StyleName[0];
            SetupStyles();

            if (set.TableStyles != null)
                SetTableStyles(set);
        }

        /// <summary>
        /// The second argument describes the expected file for StoreRegistry.
        /// </summary>
        private static string GetDotxPath()
        {
            return StoreRegistry.ProgFilesFile("Data\\Styles.dotx", "Expected Word Template file");
        }

        /// <summary>
        /// Never returns null. Short-circuit evaluation stops before Current is read when there is
        /// no active document. The custom styles are returned only when the AllowCustomStyles
        /// setting equals "true", ignoring case.
        /// </summary>
        private static StyleName[] GetCurrentsCustomStyles()
        {
            return DocManager.Active != null && Current != null && Current.CustomStyles != null &&
                   string.Compare(SystemSettings.Instance.GetSetting("AllowCustomStyles"), "true", true) == 0
                       ? Current.CustomStyles
                       : new StyleName[0];
        }

        /// <summary>
        /// Binds each property to a Word built-in style together with its FSPro name. Header and
        /// Footer are looked up but not stored, and Normal is bound twice.
        /// </summary>
        private void SetBuiltinStyles(Styles styles)
        {
            try
            {
                this.Normal = this.GetBuiltinStyle(styles, WdBuiltinStyle.wdStyleNormal, StyleNames.Normal);
                this.PartTitle = this.GetBuiltinStyle(styles, WdBuiltinStyle.wdStyleHeading1, StyleNames.PartTitle);
                this.ChapterTitle = this.GetBuiltinStyle(styles, WdBuiltinStyle.wdStyleHeading2, StyleNames.ChapterTitle);
                this.SectionTitle = this.GetBuiltinStyle(styles, WdBuiltinStyle.wdStyleHeading3, StyleNames.SectionTitle);
                this.MapTitle = this.GetBuiltinStyle(styles, WdBuiltinStyle.wdStyleHeading4, StyleNames.MapTitle);
                this.BlockLabel = this.GetBuiltinStyle(styles, WdBuiltinStyle.wdStyleHeading5, StyleNames.BlockLabel);
                this.SubLabel = this.GetBuiltinStyle(styles, WdBuiltinStyle.wdStyleHeading6, StyleNames.SubLabel);
                this.BlockText = this.GetBuiltinStyle(styles, WdBuiltinStyle.wdStyleBlockQuotation, StyleNames.BlockText);
                this.GetBuiltinStyle(styles, WdBuiltinStyle.wdStyleHeader, StyleNames.Header);
                this.GetBuiltinStyle(styles, WdBuiltinStyle.wdStyleFooter, StyleNames.Footer);
                this.Hyperlink = this.GetBuiltinStyle(styles, WdBuiltinStyle.wdStyleHyperlink, StyleNames.Hyperlink);
                this.Normal = this.GetBuiltinStyle(styles, WdBuiltinStyle.wdStyleNormal, StyleNames.Normal);
                this.TOC1 = this.GetBuiltinStyle(styles, WdBuiltinStyle.wdStyleTOC1, StyleNames.TOC1);
                this.TOC2 = this.GetBuiltinStyle(styles, WdBuiltinStyle.wdStyleTOC2, StyleNames.TOC2);
                this.TOC3 = this.GetBuiltinStyle(styles, WdBuiltinStyle.wdStyleTOC3, StyleNames.TOC3);
                this.TOC4 = this.GetBuiltinStyle(styles, WdBuiltinStyle.wdStyleTOC4, StyleNames.TOC4);
                this.TOC5 = this.GetBuiltinStyle(styles, WdBuiltinStyle.wdStyleTOC5, StyleNames.TOC5);
                this.Caption = this.GetBuiltinStyle(styles, WdBuiltinStyle.wdStyleCaption, StyleNames.Caption);
            }
            catch (Exception e)
            {
                // An exception is swallowed when there is no active document or the document is
                // protected, and rethrown otherwise. When it is swallowed, properties after the
                // failing call keep their previous values.
                if (Globals.GetActiveDocument() != null &&
                    Globals.GetActiveDocument().ProtectionType == WdProtectionType.wdNoProtection)
                {
                    throw e;
                }
            }
        }

        private void SetCurrentUnit()
        {
            try
            {
                // Reading the option can throw, and the catch block then falls back to points.
                switch (Globals.Application.Options.MeasurementUnit)
                {
                    case WdMeasurementUnits.wdCentimeters:
                        this.Unit = MeasureUnit.Centimeters;
                        break;
                    case WdMeasurementUnits.wdInches:
                        this.Unit = MeasureUnit.Inches;
                        break;
                    case WdMeasurementUnits.wdMillimeters:
                        break;
                    case WdMeasurementUnits.wdPicas:
                        break;
                    case WdMeasurementUnits.wdPoints:
                        this.Unit = MeasureUnit.Points;
                        break;
                    default:
                        this.Unit = MeasureUnit.Points;
                        break;
                }
            }
            catch
            {
                this.Unit = MeasureUnit.Points;
            }
        }

        /// <summary>
        /// Any Word style type not listed here, and any future value, is treated as Paragraph.
        /// </summary>
        public FontSet.StyleType GetStyleType(WdStyleType wdStyleType)
        {
            switch (wdStyleType)
            {
                case WdStyleType.wdStyleTypeCharacter:
                    return FontSet.StyleType.Character;
                case WdStyleType.wdStyleTypeParagraph:
                    return FontSet.StyleType.Paragraph;
                case WdStyleType.wdStyleTypeList:
                    return FontSet.StyleType.List;
                case WdStyleType.wdStyleTypeTable:
                    return FontSet.StyleType.Table;
                case WdStyleType.wdStyleTypeLinked:
                    return FontSet.StyleType.Linked;
                default:
                    return FontSet.StyleType.Paragraph;
            }
        }

        /// <summary>
        /// A linear, case-sensitive search on NameLocal over the active document's styles. It
        /// returns null when no style matches.
        /// </summary>
        private Style GetListStyle(string name)
        {
            foreach (Style item in DocManager.ActiveDocument.Styles)
            {
                if (item.NameLocal == name)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Numbering is Arabic with an empty format, so the level shows no number text. The number
        /// sits at the left indent and the text at left plus hanging. For example, left 18pt and
        /// hanging 18pt give NumberPosition 18 and TextPosition 36.
        /// </summary>
        private void SetNumberStyleForBlockLine(ListLevel level, FontSet.Style blockLineFontSet)
        {
            level.NumberStyle = WdListNumberStyle.wdListNumberStyleArabic;
            level.NumberFormat = string.Empty;

            float left = blockLineFontSet.Paragraph.Indent.Left.ValueInUnit(MeasureUnit.Points);
            float hangingBy = blockLineFontSet.Paragraph.Indent.HangingBy.ValueInUnit(MeasureUnit.Points);

            level.NumberPosition = left;
            level.TextPosition = left + hangingBy;

            try
            {
                level.LinkedStyle = blockLineFontSet.Name;
            }
            catch (Exception)
            {
                // Ignore errors, fixing will apply family programmatically
                // This might happen when the style doesn't exist
            }
        }

        /// <summary>
        /// A non-empty format has its placeholders shifted up one level. The replacements run from
        /// %3 down to %1 so that no placeholder is shifted twice. For example, "%1.%2" becomes
        /// "%2.%3"; if %1 were replaced first it would end up as %3. Placeholders above %3 are not
        /// shifted. An empty format leaves the level's existing format.
        /// </summary>
        private void SetNumberStyle(ListLevel level, FontSet.ListStyle fontSetListStyle)
        {
            level.NumberStyle = numberStyleMap[fontSetListStyle.NumberType];

            if (!string.IsNullOrEmpty(fontSetListStyle.NumberFormat))
                level.NumberFormat = fontSetListStyle.NumberFormat.Replace("%3", "%4").Replace("%2", "%3").Replace("%1", "%2");

            // Roman and Chinese legal numbers are right-aligned; every other type is left-aligned.
            level.Alignment = fontSetListStyle.NumberType == FontSet.NumberType.Roman ||
                              fontSetListStyle.NumberType == FontSet.NumberType.RomanLowercase ||
                              fontSetListStyle.NumberType == FontSet.NumberType.ChineseLegal
                                  ? WdListLevelAlignment.wdListLevelAlignRight
                                  : WdListLevelAlignment.wdListLevelAlignLeft;
        }

        private List<string> GetStyleNames(Styles styles)
        {
            return styles.Cast<Style>().Select(x => x.NameLocal).ToList();
        }

        /// <summary>
        /// Returns the names from StyleNames.All that have no exact match in the given list.
        /// </summary>
        private List<string> GetMissing(List<string> availableStyles)
        {
            return StyleNames.All.Where(x => !availableStyles.Contains(x.Name)).Select(x => x.Name).ToList();
        }

        /// <summary>
        /// The font edits are bracketed by BeforeChangeDoc and AfterChangeDoc. Word's interop takes
        /// int flags for bold and italic, so true becomes 1, and underline true becomes 1 cast to
        /// WdUnderline.
        /// </summary>
        private void CopyFont(Microsoft.Office.Interop.Word.Font font, FontSet.CharacterStyle item)
        {
            Globals.BeforeChangeDoc();
            var itemFont = item.Font;
            font.Bold = itemFont.Bold ? 1 : 0;
            font.Underline = (WdUnderline)(itemFont.Underline ? 1 : 0);
            font.Italic = itemFont.Italic ? 1 : 0;
            font.Name = item.Font.Name;
            font.Size = item.Font.Size;
            font.Color = (WdColor)item.Color.ToHexInt();
            Globals.AfterChangeDoc();
        }

        /// <summary>
        /// Alignment and spacing are always copied. Indents are copied only when the font set has
        /// them, the style is not BlockLine, and either the new number styles are off or the style
        /// has no ListStyle. BlockLine positions are set through its list level in
        /// SetNumberStyleForBlockLine.
        /// </summary>
        private void CopyPara(Microsoft.Office.Interop.Word.ParagraphFormat para, FontSet.Style item)
        {
            var copyItem = item.Paragraph;
            para.Alignment = Converters.GetAlignment(copyItem.HorizontalAlign);
            if (copyItem.Indent != null && item.Name != StyleNames.BlockLine)
            {
                // Use numbering styles
                if (!Globals.UseNewNumberStyles || item.ListStyle == null)
                {
                    float hanging = copyItem.Indent.HangingBy.ValueInUnit(MeasureUnit.Points);
                    // The hanging value is written to FirstLineIndent as it is.
                    para.FirstLineIndent = hanging;
                    para.LeftIndent = copyItem.Indent.Left.ValueInUnit(MeasureUnit.Points);
                    para.RightIndent = copyItem.Indent.Right.ValueInUnit(MeasureUnit.Points);
                }
            }
            para.SpaceAfter = copyItem.Spacing.After.ValueInUnit(MeasureUnit.Points);
            para.SpaceBefore = copyItem.Spacing.Before.ValueInUnit(MeasureUnit.Points);
            // Line spacing depends on the font size, because non-standard multiples become an
            // exact point value.
            Converters.SetLineSpacing(para, copyItem.Spacing.LineSpacing, item.Font.Size);
        }

        /// <summary>
        /// A null source leaves the target unchanged. The paragraph format is copied field by
        /// field, while the font and borders are assigned as whole objects.
        /// </summary>
        private void Copy(Style target, Style source)
        {
            if (source == null)
            {
                return;
            }

            Copy(target.ParagraphFormat, source.ParagraphFormat);
            target.Font = source.Font;
            target.Borders = source.Borders;
        }

        private void Copy(ParagraphFormat target, ParagraphFormat source)
        {
            if (source == null)
            {
                return;
            }

            target.Alignment = source.Alignment;
            target.FirstLineIndent = source.FirstLineIndent;
            target.LeftIndent = source.LeftIndent;
            target.RightIndent = source.RightIndent;
            target.SpaceAfter = source.SpaceAfter;
            target.SpaceBefore = source.SpaceBefore;
            target.LineSpacingRule = source.LineSpacingRule;
            target.LineSpacing = source.LineSpacing;
        }

        /// <summary>
        /// Each side is taken from the BorderInfo of the same side.
        /// </summary>
        private void CopyBorders(Borders borders, FontSet.Style item)
        {
            this.SetBorderStyle(borders[WdBorderType.wdBorderTop], item.TopBorder);
            this.SetBorderStyle(borders[WdBorderType.wdBorderBottom], item.BottomBorder);
            this.SetBorderStyle(borders[WdBorderType.wdBorderRight], item.RightBorder);
            this.SetBorderStyle(borders[WdBorderType.wdBorderLeft], item.LeftBorder);
        }

        private void SetBorderStyle(Border border, FontSet.BorderInfo borderInfo)
        {
            if (border == null)
            {
                return;
            }

            // An unset border, or one thinner than 0.25, clears the border only when it currently
            // has a line. Errors while doing so are ignored.
            if (!borderInfo.IsSet || borderInfo.Width < 0.25)
            {
                try
                {
                    if (border.LineStyle != WdLineStyle.wdLineStyleNone)
                    {
                        border.LineStyle = WdLineStyle.wdLineStyleNone;
                    }
                }
                catch
                {
                }
            }
            else
            {
                border.LineStyle = Converters.GetBorderLineStyle(borderInfo.Style);
                // .Value throws when GetLineWidth returns null, which happens when the rounded
                // width divided by 0.125 truncates to 0.
                border.LineWidth = Converters.GetLineWidth(borderInfo.Width).Value;
                border.Color = (WdColor)borderInfo.Color.ToHexInt();
            }
        }

        /// <summary>
        /// ActivatingTempDoc stays true for the whole lookup and is cleared in finally, even on
        /// failure. With programmed styles the active document is used. Otherwise Styles.dotx is
        /// opened read-only and hidden, used as the source, and closed without saving.
        /// </summary>
        private void EnsureLocalNames()
        {
            if (localNamesChecked)
            {
                return;
            }

            try
            {
                DocManager.ActivatingTempDoc = true;
                if (Globals.UseProgrammedStyles)
                {
                    SetBuiltinStyles(DocManager.ActiveDocument.Styles);
                }
                else
                {
                    var dotxPath = GetDotxPath();
                    var tmpDoc = Globals.Application.Documents.Open(dotxPath, ReadOnly: true, Visible: false);
                    SetBuiltinStyles(tmpDoc.Styles);
                    object saveChanges = Microsoft.Office.Interop.Word.WdSaveOptions.wdDoNotSaveChanges;
                    object originalFormat = Type.Missing;
                    object routeDocument = Type.Missing;
                    ((_Document)tmpDoc).Close(ref saveChanges, ref originalFormat, ref routeDocument);
                }
                localNamesChecked = true;
            }
            finally
            {
                DocManager.ActivatingTempDoc = false;
            }
        }

        public static class Converters
        {
            /// <summary>
            /// Word's line width values count eighths of a point, so the rounded width is divided
            /// by 0.125. For example, 1.5 gives 12 (wdLineWidth150pt) and 0.5 gives 4. A result of
            /// 0 returns null.
            /// </summary>
            public static WdLineWidth? GetLineWidth(float val)
            {
                // Set linewidth with the Word value closer to the one set in the fontset             
                val = UnitConverters.RoundToNearestLineWidth(val);
                int lineWidth = (int)(val / 0.125);
                return lineWidth == 0 ? null : (WdLineWidth?)lineWidth;
            }

            /// <summary>
            /// Unknown alignments fall back to left.
            /// </summary>
            public static WdParagraphAlignment GetAlignment(HAlignment align)
            {
                switch (align)
                {
                    case HAlignment.Left:
                        return WdParagraphAlignment.wdAlignParagraphLeft;
                    case HAlignment.Center:
                        return WdParagraphAlignment.wdAlignParagraphCenter;
                    case HAlignment.Right:
                        return WdParagraphAlignment.wdAlignParagraphRight;
                    default:
                        return WdParagraphAlignment.wdAlignParagraphLeft;
                }
            }

            /// <summary>
            /// Solid and any unknown style map to a single line.
            /// </summary>
            public static WdLineStyle GetBorderLineStyle(FontSet.BorderStyle borderStyle)
            {
                switch (borderStyle)
                {
                    case FontSet.BorderStyle.Dashed:
                        return WdLineStyle.wdLineStyleDashSmallGap;
                    case FontSet.BorderStyle.Dotted:
                        return WdLineStyle.wdLineStyleDot;
                    case FontSet.BorderStyle.Solid:
                        return WdLineStyle.wdLineStyleSingle;
                    default:
                        return WdLineStyle.wdLineStyleSingle;
                }
            }

            /// <summary>
            /// The spacing value is a multiple of the line height. Exactly 1, or anything under
            /// 0.5, becomes single spacing, and 1.5 and 2 use Word's own rules. Any other value
            /// becomes exact points: 1.15 at 11pt gives LineSpaceExactly with 12.65pt.
            /// </summary>
            public static void SetLineSpacing(ParagraphFormat para, float spacing, float fontSize)
            {
                if (spacing == 1f || spacing < 0.5)
                {
                    para.LineSpacingRule = WdLineSpacing.wdLineSpaceSingle;
                }
                else if (spacing == 1.5)
                {
                    para.LineSpacingRule = WdLineSpacing.wdLineSpace1pt5;
                }
                else if (spacing == 2.0f)
                {
                    para.LineSpacingRule = WdLineSpacing.wdLineSpaceDouble;
                }
                else
                {
                    para.LineSpacingRule = WdLineSpacing.wdLineSpaceExactly;
                    para.LineSpacing = spacing * fontSize;
                }
            }
        }

        /// <summary>
        /// Indexes the active document's styles three ways. styleMap uses the full NameLocal.
        /// baseStyleMap uses the first alias. aliasStyleMap maps each alias to every style that
        /// carries it. Aliases are split on the first character of the current culture's list
        /// separator, for example a comma under en-US. The constructor reads
        /// DocManager.ActiveDocument.Styles; the collection passed in is only stored in Styles.
        /// </summary>
        private class StyleController
        {
            private Dictionary<string, Style> baseStyleMap;
            private Dictionary<string, List<Style>> aliasStyleMap;
            private Dictionary<string, Style> styleMap;

            protected Microsoft.Office.Interop.Word.Styles Styles { get; private set; }

            public StyleController(Microsoft.Office.Interop.Word.Styles styles)
            {
                Styles = styles;
                baseStyleMap = new Dictionary<string, Style>();
                aliasStyleMap = new Dictionary<string, List<Style>>();
                styleMap = new Dictionary<string, Style>();
                foreach (Style style in DocManager.ActiveDocument.Styles)
                {
                    var aliases = style.NameLocal.Split(new[] { CultureInfo.CurrentCulture.TextInfo.ListSeparator[0] });
                    foreach (var alias in aliases)
                    {
                        if (aliasStyleMap.ContainsKey(alias))
                            aliasStyleMap[alias].Add(style);
                        else
                            aliasStyleMap.Add(alias, new List<Style>() { style });
                    }
                    // Both additions share one try block. A duplicate base alias therefore also
                    // skips the styleMap entry for that style, and the style stays reachable only
                    // through aliasStyleMap.
                    try
                    {
                        baseStyleMap.Add(aliases[0], style);
                        styleMap.Add(style.NameLocal, style);
                    }
                    catch
                    {
                    }
                }
            }

            /// <summary>
            /// Frees an alias for a new style by renaming the styles that use it to the lowest free
            /// "name N". For example, if "Note" is taken and "Note 1" is free, "Note,Hint" becomes
            /// "Note 1,Hint". string.Replace changes every occurrence of the name inside NameLocal.
            /// </summary>
            private void RenameExistingStyles(string name)
            {
                if (!aliasStyleMap.ContainsKey(name))
                {
                    return;
                }

                int index = 1;
                string newName;
                while (aliasStyleMap.ContainsKey(newName = name + ' ' + index))
                {
                    index++;
                }

                foreach (Style style in aliasStyleMap[name])
                {
                    styleMap.Remove(style.NameLocal);
                    string localName = style.NameLocal.Replace(name, newName);
                    style.NameLocal = localName;
                    styleMap.Add(localName, style);
                }
                // The style list moves to the new key so that aliasStyleMap matches the renamed
                // styles.
                aliasStyleMap.Add(newName, aliasStyleMap[name]);
                aliasStyleMap.Remove(name);
            }

            /// <summary>
            /// Keeps only the first alias, so "Note,Hint" becomes "Note". It writes NameLocal only
            /// when the name actually changes.
            /// </summary>
            public void CleanStyleAlias(Style style)
            {
                var aliases = style.NameLocal.Split(new[] { CultureInfo.CurrentCulture.TextInfo.ListSeparator[0] });
                if (style.NameLocal != aliases[0])
                {
                    style.NameLocal = aliases[0];
                }
            }

            /// <summary>
            /// Looks up only the exact full NameLocal, not aliases, and returns null when there is
            /// no match.
            /// </summary>
            public Style GetCustomStyle(StyleName styleName)
            {
                Style style;
                return styleMap.TryGetValue(styleName.Name, out style) ? style : null;
            }

            /// <summary>
            /// Resolves a name in three steps. An exact full-name match is returned as is. A style
            /// whose first alias matches is stripped of its other aliases: each alias key is
            /// removed when this is its only style, otherwise the style leaves that alias's list.
            /// The style is then re-keyed in styleMap under its cleaned name. Otherwise any style
            /// using the name as an alias is renamed, and a new style of the given type is added to
            /// the active document.
            /// </summary>
            public Style GetOrCreateCustomStyle(StyleName styleName, WdStyleType wdStyleType)
            {
                if (styleMap.ContainsKey(styleName.Name))
                {
                    return styleMap[styleName.Name];
                }

                if (baseStyleMap.ContainsKey(styleName.Name))
                {
                    var style = baseStyleMap[styleName.Name];
                    styleMap.Remove(style.NameLocal);
                    var aliases = style.NameLocal.Split(new[] { CultureInfo.CurrentCulture.TextInfo.ListSeparator[0] });
                    for (int i = 1; i < aliases.Length; i++)
                    {
                        var alias = aliases[i];
                        var aliasStyles = aliasStyleMap[alias];
                        if (aliasStyles.Count == 1)
                            aliasStyleMap.Remove(alias);
                        else
                            aliasStyles.Remove(style);
                    }
                    CleanStyleAlias(style);
                    styleMap.Add(style.NameLocal, style);
                    return style;
                }

                RenameExistingStyles(styleName.Name);
                // Styles.Add takes the type as a ref object, so the enum is boxed first.
                object styleType = wdStyleType;
                return DocManager.ActiveDocument.Styles.Add(styleName.Name, ref styleType);
            }
        }

        /// <summary>
        /// Holds the first section's page setup values that FixRange captures before replacing the
        /// content and writes back afterwards.
        /// </summary>
        private class SectionProperties
        {
            public int DifferentFirstPageHeaderFooter { get; set; }

            public WdOrientation Orientation { get; set; }

            public WdPaperSize PaperSize { get; set; }

            public float TopMargin { get; set; }

            public float BottomMargin { get; set; }

            public float LeftMargin { get; set; }

            public float RightMargin { get; set; }
        }
    }
}
