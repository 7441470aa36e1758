/*
 * Defines a font set: a serializable collection of paragraph, character and table styles, with
 * nested types for fonts, paragraphs, borders, list bullets and colours. A style's name drives its
 * behaviour. Setting Name runs ProcessSetName, which defaults a page break for heading names in
 * paragraph styles and picks the group for table styles. The group then feeds SortName, which Sort
 * orders by. Colours and images are held as runtime objects, with string proxy properties that
 * XmlSerializer reads and writes. ReplaceContinued regenerates the continued styles from the
 * map-title and block-label styles.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using System.Drawing;
using TorlaRio.Core;
using TorlaRio.Core.Helpers;
using TorlaRio.Core.Store;
using TorlaRio.FSPro.Enums;
using TorlaRio.FSPro.Domain;
using TorlaRio.Core.I18n;

namespace TorlaRio.FSPro.Store
{
    /// <summary>
    /// FileName, FilePath, FromRemote, IsDefault and IsDocument are runtime state marked XmlIgnore,
    /// so they are not written when the set is saved. IsBuiltin is written as an attribute.
    /// </summary>
    [Serializable]
    public class FontSet : NamedItemBase, ILoadedFile
    {
        public FontSet()
        {
            Styles = new List<StyleBase>();
            CustomStyles = new List<StyleBase>();
            TableStyles = new List<TableStyle>();
        }

        [XmlIgnore]
        public string FileName { get; set; }

        [XmlIgnore]
        public string FilePath { get; set; }

        [XmlAttribute]
        public bool IsBuiltin { get; set; }

        [XmlIgnore]
        public bool FromRemote { get; set; }

        [XmlIgnore]
        public bool IsDefault { get; set; }

        [XmlIgnore]
        public bool IsDocument { get; set; }

        /// <summary>
        /// Editable only when the set came from a file and is not built in. A new set with no
        /// FileName is not editable.
        /// </summary>
        [XmlIgnore]
        public bool IsEditable => FileName != null && !IsBuiltin;

        [XmlArrayItem(Type = typeof(Style))]
        [XmlArrayItem(Type = typeof(CharacterStyle))]
        public List<StyleBase> Styles { get; set; }

        [XmlArrayItem(Type = typeof(Style))]
        [XmlArrayItem(Type = typeof(CharacterStyle))]
        public List<StyleBase> CustomStyles { get; set; }

        public List<TableStyle> TableStyles { get; set; }

        /// <summary>
        /// Orders by SortName, which is a group-number prefix plus a name, so styles cluster by
        /// TypeGroup. The comparison is culture-sensitive, and List.Sort does not keep the order of
        /// equal keys.
        /// </summary>
        public static void Sort<T>(List<T> list) where T : StyleBase
        {
            list.Sort((x, y) => x.SortName.CompareTo(y.SortName));
        }

        /// <summary>
        /// Fixed order of the heading styles within the Heading group. SortName uses each name's
        /// index in this list instead of alphabetical order.
        /// </summary>
        private static readonly List<string> SortedHeadings = new List<string>
                                                                  {
                                                                      "Publication Title",
                                                                      "h1 Part Title",
                                                                      "h2 Chapter Title",
                                                                      "h3 Section Title",
                                                                      "h4 Map Title",
                                                                      "Block Label",
                                                                      "Sub Label"
                                                                  };

        /// <summary>
        /// Rebuilds the map-title and block-label continued styles as copies of their base styles,
        /// so they match the base formatting as it is at the time of the call.
        /// </summary>
        public void ReplaceContinued()
        {
            // Old continued styles are removed first, matched case-insensitively, so repeated
            // calls do not pile up duplicates. They are collected with ToList first because Styles
            // cannot be changed while it is being enumerated.
            var continued = Styles.Where(s => string.Compare(s.Name, Domain.StyleNames.MapTitleContinued.Name, true) == 0 ||
                                                string.Compare(s.Name, Domain.StyleNames.BlockLabelContinued.Name, true) == 0).ToList();
            foreach (var s in continued) {
                Styles.Remove(s);
            }

            // The base style is found by its alias name. The cast requires the match to be a
            // Style, so a CharacterStyle with that name would throw InvalidCastException. If there
            // is no match, no continued style is created.
            Style style = (Style)Styles.Where(s => string.Compare(s.Name, Domain.StyleNames.MapTitle.AliasName, true) == 0).FirstOrDefault();
            if (style != null) {
                // Unlike StyleBase.Clone, this does not reset IsBuiltin. Renaming the copy runs
                // ProcessSetName on the copy's paragraph, which sets the page break only if that
                // paragraph has no value yet.
                var styleContinued = IOHelper.Clone(style);
                styleContinued.Name = Domain.StyleNames.MapTitleContinued.Name;
                Styles.Add(styleContinued);
            }

            style = (Style)Styles.Where(s => string.Compare(s.Name, Domain.StyleNames.BlockLabel.AliasName, true) == 0).FirstOrDefault();
            if (style != null) {
                var styleContinued = IOHelper.Clone(style);
                styleContinued.Name = Domain.StyleNames.BlockLabelContinued.Name;
                Styles.Add(styleContinued);
            }
        }

        /// <summary>
        /// Common base of all styles. The name determines the group and, in derived classes, also
        /// sets name-dependent defaults.
        /// </summary>
        [Serializable]
        public class StyleBase
        {
            private string _name;

            /// <summary>
            /// Cached group. Null means Group still has to look it up from the name. Derived
            /// classes set it to override that lookup.
            /// </summary>
            [XmlIgnore]
            protected TypeGroup? MyTypeGroup { get; set; }

            /// <summary>
            /// Every assignment, including one made by the XML reader, calls ProcessSetName so that
            /// derived styles can react to the new name.
            /// </summary>
            [ReadOnly(true)]
            [XmlAttribute]
            public string Name {
                get {
                    return _name;
                }
                set {
                    _name = value;
                    ProcessSetName(_name);
                }
            }

            [ReadOnly(true)]
            [XmlAttribute]
            public bool IsBuiltin { get; set; }

            /// <summary>
            /// Computed from the name on first read and then cached in MyTypeGroup. In the base
            /// class, changing Name afterwards does not clear the cache, which is why Clone clears
            /// it.
            /// </summary>
            [XmlIgnore]
            public TypeGroup Group => MyTypeGroup ?? (MyTypeGroup = StyleNames.GroupOf(Name)).Value;

            public string GroupName => EnumTranslator.GetEnumText(Group);

            /// <summary>
            /// Two-digit group number followed by the name, or, for headings, by the name's
            /// position in SortedHeadings. Example: Heading is 1 and "h2 Chapter Title" is at index
            /// 2, giving "012". A Body style named "Normal" gives "02Normal". A heading missing
            /// from the list gives "01-1".
            /// </summary>
            public string SortName => string.Format("{0:00}{1}", (int)Group, Group == TypeGroup.Heading ? SortedHeadings.IndexOf(Name).ToString() : Name);

            /// <summary>
            /// Static, so one value is shared by every style; GroupSuffix only returns it.
            /// </summary>
            public static string GroupSuffixXlated { get; set; }

            public string GroupSuffix => GroupSuffixXlated;

            protected virtual void ProcessSetName(string name)
            {
            }

            /// <summary>
            /// Returns a copy made by IOHelper.Clone, marked as not built in and renamed; the
            /// parameter variable is reassigned to the copy. The group cache is cleared before the
            /// rename so the copy's group follows the new name. This order matters because the Name
            /// setter may set the cache again, as TableStyle does.
            /// </summary>
            public static T Clone<T>(T style, string newName) where T : StyleBase
            {
                style = IOHelper.Clone(style);
                style.MyTypeGroup = null;
                style.IsBuiltin = false;
                style.Name = newName;
                return style;
            }
        }

        [Serializable]
        public class CharacterStyle : StyleBase
        {
            public CharacterStyle()
            {
                // The default font is the generic serif family at 12 points, stored as plain
                // FontData so that it can be serialized.
                Font = new FontData(new Font(FontFamily.GenericSerif, 12));
            }

            [Browsable(false)]
            public FontData Font { get; set; }

            [XmlIgnore]
            [Category("Basic")]
            public System.Drawing.Color Color { get; set; }

            /// <summary>
            /// String proxy for Color, written as a Color element. Color itself is XmlIgnore, so
            /// this property is the only way the colour reaches the file.
            /// </summary>
            [ReadOnly(true)]
            [Category("Basic")]
            [XmlElement("Color")]
            public string ColorRGB {
                get {
                    return ColorExtensions.ToHex(Color);
                }
                set {
                    Color = ColorExtensions.FromHex(value);
                }
            }
        }

        [Serializable]
        public class Style : CharacterStyle
        {
            private ParaInfo _paragraph;

            public Style()
            {
                _paragraph = new ParaInfo();
                TopBorder = new BorderInfo();
                BottomBorder = new BorderInfo();
                LeftBorder = new BorderInfo();
                RightBorder = new BorderInfo();
            }

            [Category("Meta")]
            public string BaseStyle { get; set; }

            [Category("Meta")]
            public string NextParaStyle { get; set; }

            [Category("Meta")]
            public int BuiltInLevel { get; set; }

            /// <summary>
            /// Forwards the name to the paragraph so that heading styles default to a page break
            /// before. It acts on whatever Paragraph holds at that moment.
            /// </summary>
            protected override void ProcessSetName(string name)
            {
                Paragraph.ProcessSetName(name);
            }

            [TypeConverter(typeof(ExpandableObjectConverter))]
            public ParaInfo Paragraph {
                get {
                    return _paragraph;
                }
                set {
                    // If the incoming paragraph has no page-break flag of its own, it inherits the
                    // current paragraph's flag, so a default derived from the name survives the
                    // replacement. A null value throws here.
                    value.TakeDefaultValues(_paragraph);
                    _paragraph = value;
                }
            }

            [TypeConverter(typeof(ExpandableObjectConverter))]
            public BorderInfo TopBorder { get; set; }

            [TypeConverter(typeof(ExpandableObjectConverter))]
            public BorderInfo BottomBorder { get; set; }

            [TypeConverter(typeof(ExpandableObjectConverter))]
            public BorderInfo LeftBorder { get; set; }

            [TypeConverter(typeof(ExpandableObjectConverter))]
            public BorderInfo RightBorder { get; set; }

            [TypeConverter(typeof(ExpandableObjectConverter))]
            public ListStyle ListStyle { get; set; }
        }

        [Serializable]
        public class ListStyle
        {
            [XmlAttribute]
            public bool IsOrdered { get; set; }

            [XmlAttribute]
            public int Level { get; set; }

            public MeasureSize BulletIndent { get; set; }

            public ListFontColor ListFontColor { get; set; }

            public float FontSize { get; set; }

            public MeasureSize TabSpaceAfter { get; set; }

            public MeasureSize HangingBy { get; set; }

            public Symbol Symbol { get; set; }

            [XmlIgnore]
            public System.Drawing.Image Picture { get; set; }

            /// <summary>
            /// The image is stored as a string element through ImgHelper, because Picture itself is
            /// XmlIgnore.
            /// </summary>
            [XmlElement(ElementName = "Picture")]
            public string PictureData {
                get {
                    return ImgHelper.GetData(Picture);
                }
                set {
                    Picture = ImgHelper.ReadImage(value);
                }
            }

            [XmlAttribute]
            public NumberType NumberType { get; set; }

            [XmlAttribute]
            public string NumberFormat { get; set; }
        }

        [Serializable]
        public class FontData
        {
            /// <summary>
            /// Keeps the family name, the size and the bold, italic and underline flags. Other
            /// FontStyle flags, such as strikeout, are not kept.
            /// </summary>
            public FontData(Font font)
            {
                Name = font.Name;
                Size = font.Size;
                Bold = (font.Style & FontStyle.Bold) == FontStyle.Bold;
                Italic = (font.Style & FontStyle.Italic) == FontStyle.Italic;
                Underline = (font.Style & FontStyle.Underline) == FontStyle.Underline;
            }

            public FontData()
            {
            }

            [XmlAttribute]
            public String Name { get; set; }

            [XmlAttribute]
            public float Size { get; set; }

            [XmlAttribute]
            public bool Bold { get; set; }

            [XmlAttribute]
            public bool Italic { get; set; }

            [XmlAttribute]
            public bool Underline { get; set; }

            /// <summary>
            /// Rebuilds a Font by OR-ing the stored flags onto Regular; for example, Bold and
            /// Italic give FontStyle.Bold | FontStyle.Italic. Font is IDisposable, and the returned
            /// instance belongs to the caller.
            /// </summary>
            public Font ToFont()
            {
                FontStyle style = FontStyle.Regular;
                if (Bold) {
                    style |= FontStyle.Bold;
                }
                if (Italic) {
                    style |= FontStyle.Italic;
                }
                if (Underline) {
                    style |= FontStyle.Underline;
                }
                return new Font(Name, Size, style);
            }
        }

        [Serializable]
        public class ParaInfo
        {
            /// <summary>
            /// Null means the flag was never set explicitly. The getter reports that as false, but
            /// the null state lets name defaults and TakeDefaultValues fill it in.
            /// </summary>
            private bool? _pageBreakBefore;

            /// <summary>
            /// Turns on the page break for the names in _headerNames, but only if no value was set
            /// before. An explicit false stays false.
            /// </summary>
            public void ProcessSetName(string name)
            {
                if (!_pageBreakBefore.HasValue && _headerNames.Contains(name))
                    _pageBreakBefore = true;
            }

            /// <summary>
            /// Copies the source's flag, including null, only when this paragraph has no value yet.
            /// </summary>
            public void TakeDefaultValues(ParaInfo sourcePara)
            {
                if (!_pageBreakBefore.HasValue)
                    _pageBreakBefore = sourcePara._pageBreakBefore;
            }

            /// <summary>
            /// Names that get a page break by default. The list mixes alias and invariant names,
            /// and HashSet matching is exact and case-sensitive.
            /// </summary>
            private static HashSet<string> _headerNames = new HashSet<string>
                                                              {
                                                                  StyleNames.PublicationTitle.InvariantName,
                                                                  StyleNames.PartTitle.AliasName,
                                                                  StyleNames.SectionTitle.AliasName,
                                                                  StyleNames.ChapterTitle.AliasName,
                                                                  StyleNames.MapTitle.AliasName,
                                                                  StyleNames.MapTitleContinued.InvariantName
                                                              };

            [XmlAttribute]
            public HAlignment HorizontalAlign { get; set; }

            [XmlAttribute]
            public VAlignment VerticalAlign { get; set; }

            /// <summary>
            /// Any assignment, including false from the XML reader, makes the value explicit, so
            /// name defaults no longer apply.
            /// </summary>
            [XmlAttribute]
            public bool PageBreakBefore {
                get {
                    return _pageBreakBefore ?? false;
                }
                set {
                    _pageBreakBefore = value;
                }
            }

            [TypeConverter(typeof(ExpandableObjectConverter))]
            public Indent Indent { get; set; }

            [TypeConverter(typeof(ExpandableObjectConverter))]
            public Spacing Spacing { get; set; }

            public MeasureSize Width { get; set; }
        }

        [Serializable]
        public class Indent
        {
            public MeasureSize Left { get; set; }

            public MeasureSize Right { get; set; }

            [XmlAttribute]
            public bool IsHanging { get; set; }

            public MeasureSize HangingBy { get; set; }
        }

        [Serializable]
        public class Spacing
        {
            public MeasureSize Before { get; set; }

            public MeasureSize After { get; set; }

            [XmlAttribute]
            public float LineSpacing { get; set; }
        }

        public enum BorderStyle
        {
            Solid,
            Dashed,
            Dotted
        }

        /// <summary>
        /// XmlSerializer stores enum values by member name, so renaming members of this or the
        /// other enums here breaks reading saved sets. The Description text is only the display
        /// label.
        /// </summary>
        public enum PointType
        {
            [Description("\u00BC pt")]
            Pt1_4,
            [Description("\u00BD pt")]
            Pt1_2,
            [Description("\u00BE pt")]
            Pt3_4,
            [Description("1 pt")]
            Pt1,
            [Description("1\u00BD pt")]
            Pt1_1_2,
            [Description("2\u00BC pt")]
            Pt2_1_4,
            [Description("3 pt")]
            Pt3,
            [Description("4\u00BD pt")]
            Pt4_1_2,
            [Description("6 pt")]
            Pt6
        }

        /// <summary>
        /// Settings for one border side. Color is saved through the ColorRGB proxy as the Color
        /// attribute.
        /// </summary>
        [Serializable]
        public class BorderInfo
        {
            [XmlAttribute]
            public bool IsSet { get; set; }

            [XmlAttribute]
            public BorderStyle Style { get; set; }

            [XmlIgnore]
            public System.Drawing.Color Color { get; set; }

            [ReadOnly(true)]
            [XmlAttribute(AttributeName = "Color")]
            public string ColorRGB {
                get {
                    return ColorExtensions.ToHex(Color);
                }
                set {
                    Color = ColorExtensions.FromHex(value);
                }
            }

            [XmlAttribute]
            public float Width { get; set; }

            [XmlAttribute]
            public PointType PointType { get; set; }
        }

        [Serializable]
        public class Symbol
        {
            /// <summary>
            /// The 224 one-character strings for codes 0x20 to 0xFF. A string's index plus 32 is
            /// its character code.
            /// </summary>
            public static readonly List<String> Characters = ListOfCharacters();

            /// <summary>
            /// Указанный символ должен быть зарегистрирован в таблице <see cref="Characters"/>. Если же необходимо указать символ, отсутствующий в перечне <see cref="Characters"/>, то следует воспользоваться другим конструктором <see cref="Symbol.Symbol(String,int)"/>.
            /// </summary>
            /// <param name="font">Название шрифта.</param>
            /// <param name="symbol">Символ.</param>
            public Symbol(String font, String symbol)
            {
                Font = font;
                Character = symbol;
                // Example: "A" is at index 33, giving code 65. A string not in Characters has
                // index -1 and gets code 31.
                CharacterCode = 32 + Characters.IndexOf(symbol);
            }

            public Symbol()
            {
            }

            public Symbol(String font, int chr)
            {
                Font = font;
                CharacterCode = chr;
                // Derives Character from the code, so the two fields agree.
                AfterRead(this);
            }

            [XmlAttribute]
            public string Character { get; set; }

            [XmlAttribute]
            public string Font { get; set; }

            [XmlAttribute(AttributeName = "Code")]
            public int CharacterCode { get; set; }

            /// <summary>
            /// Rebuilds Character from CharacterCode; for example, code 65 gives "A". Null is
            /// ignored, and a code outside 0 to 65535 makes Convert.ToChar throw OverflowException.
            /// </summary>
            public static void AfterRead(Symbol s)
            {
                if (s != null)
                    s.Character = Convert.ToChar(s.CharacterCode).ToString();
            }

            private static List<string> ListOfCharacters()
            {
                return Enumerable.Range(0x20, 224).Select(x => Convert.ToChar(x).ToString()).ToList();
            }
        }

        public enum NumberType
        {
            NotSet,
            Number,
            Letter,
            LetterLowercase,
            Roman,
            RomanLowercase,
            NumberAsWord,
            Ordinal,
            OrdinalAbbreviated,
            ChineseLegal
        }

        [Serializable]
        public class ListFontColor
        {
            /// <summary>
            /// Defaults to true, so a file without the ApplyCustomColor attribute keeps the custom
            /// colour switched on.
            /// </summary>
            private bool _useCustomColor = true;

            public ListFontColor()
            {
            }

            public ListFontColor(System.Drawing.Color color)
            {
                FontColor = color;
            }

            public ListFontColor(string color)
            {
                FontColor = ColorExtensions.FromHex(color);
            }

            [ReadOnly(true)]
            [XmlAttribute(AttributeName = "Color")]
            public string ColorRGB {
                // Returns null when no colour is set or the colour is Color.Empty, so the Color
                // attribute is left out of the file.
                get {
                    if (FontColor.HasValue && FontColor.Value != System.Drawing.Color.Empty)
                        return ColorExtensions.ToHex(FontColor.Value);
                    return null;
                }
                // Blank text clears the colour. Malformed text is logged and leaves FontColor at
                // its previous value instead of failing the whole read.
                set {
                    if (string.IsNullOrWhiteSpace(value))
                    {
                        FontColor = null;
                        return;
                    }

                    try
                    {
                        FontColor = ColorExtensions.FromHex(value);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error("Wrong color format", ex, true);
                    }
                }
            }

            [XmlAttribute(AttributeName = "ApplyCustomColor")]
            public bool UseCustomColor {
                get {
                    return _useCustomColor;
                }
                set {
                    _useCustomColor = value;
                }
            }

            [XmlIgnore]
            public System.Drawing.Color? FontColor { get; set; }
        }

        /// <summary>
        /// Table style whose group is set by the constructor and again on each name assignment, so
        /// Group does not look it up in StyleNames.
        /// </summary>
        [Serializable]
        public class TableStyle : Style
        {
            public TableStyle()
            {
                MyTypeGroup = TypeGroup.TableStyles;
            }

            /// <summary>
            /// The block table style colours the label column of each block, its sidebar.
            /// </summary>
            protected override void ProcessSetName(string name)
            {
                // Keeps the paragraph page-break handling from Style before choosing the group.
                base.ProcessSetName(name);
                MyTypeGroup = name == StyleNames.BlockTableStyle ? TypeGroup.SidebarBackground : TypeGroup.TableStyles;
            }

            [TypeConverter(typeof(ExpandableObjectConverter))]
            public TableBackgroundColor HeaderBackgroundColor { get; set; }

            [TypeConverter(typeof(ExpandableObjectConverter))]
            public TableBackgroundColor RowHeaderBackgroundColor { get; set; }

            [TypeConverter(typeof(ExpandableObjectConverter))]
            public TableBackgroundColor ContentBackgroundColor { get; set; }

            [TypeConverter(typeof(ExpandableObjectConverter))]
            public TableBackgroundColor SubHeaderBackgroundColor { get; set; }

            [TypeConverter(typeof(ExpandableObjectConverter))]
            public BorderInfo InnerBorder { get; set; }

            [TypeConverter(typeof(ExpandableObjectConverter))]
            public BorderInfo OuterBorder { get; set; }
        }

        /// <summary>
        /// Background colour for one table area: Color and ColorAuto plus the IsAuto flag, each
        /// saved as an attribute, with the colours written through hex string proxies.
        /// </summary>
        [Serializable]
        public class TableBackgroundColor
        {
            private bool _isAuto;

            public TableBackgroundColor()
            {
            }

            public TableBackgroundColor(System.Drawing.Color color, System.Drawing.Color colorAuto, bool isAuto)
            {
                Color = color;
                ColorAuto = colorAuto;
                _isAuto = isAuto;
            }

            public TableBackgroundColor(string color, string colorAuto, bool isAuto)
            {
                Color = ColorExtensions.FromHex(color);
                ColorAuto = ColorExtensions.FromHex(colorAuto);
                _isAuto = isAuto;
            }

            [ReadOnly(true)]
            [XmlAttribute(AttributeName = "Color")]
            public string ColorRGB {
                get {
                    return ColorExtensions.ToHex(Color);
                }
                set {
                    Color = ColorExtensions.FromHex(value);
                }
            }

            [ReadOnly(true)]
            [XmlAttribute(AttributeName = "ColorAuto")]
            public string ColorRGBAuto {
                get {
                    return ColorExtensions.ToHex(ColorAuto);
                }
                set {
                    ColorAuto = ColorExtensions.FromHex(value);
                }
            }

            [XmlAttribute(AttributeName = "IsAuto")]
            public bool IsAuto {
                get {
                    return _isAuto;
                }
                set {
                    _isAuto = value;
                }
            }

            [XmlIgnore]
            public System.Drawing.Color Color { get; set; }
            [XmlIgnore]
            public System.Drawing.Color ColorAuto { get; set; }
        }

        /// <summary>
        /// Each member's numeric value becomes the two-digit prefix of SortName, so reordering the
        /// members changes how styles sort.
        /// </summary>
        public enum TypeGroup
        {
            NotSet,
            Heading,
            Body,
            List,
            Table,
            Lines,
            Continued,
            HeaderAndFooter,
            TOC,
            Custom,
            TableStyles,
            Invisible,
            AdditionalFormatting,
            Boilerplate,
            Contents,
            FrontMatter,
            Miscellaneous,
            Note,
            Paragraph,
            SidebarBackground,
            Specialty,
            TableContents,
            TableParagraph,
            Header,
            Footer
        }

        public enum StyleType
        {
            Paragraph,
            Character,
            Table,
            List,
            Linked
        }
    }
}
