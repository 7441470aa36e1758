using System;
using System.Collections.Generic;
using System.Linq;
using TorlaRio.FSPro.Enums;
using TorlaRio.Core.Helpers;
using static TorlaRio.FSPro.Store.FontSet;
using System.Globalization;

namespace TorlaRio.FSPro.Domain
{
    /// <summary>
    /// Defines all the styles used for generation
    /// </summary>
    public static class StyleNames
    {
        /// <summary>
        /// Built-in styles are compared by name, so each instance must keep a unique Name or
        /// GetStyle's SingleOrDefault throws on a duplicate.
        /// </summary>
        public static readonly StyleName Normal = new StyleName("Normal");

        /// <summary>
        /// The first argument is the Word style name and the second the alias used in font sets;
        /// StyleGroups keys heading styles by AliasName.
        /// </summary>
        public static readonly StyleName BlockLabel = new StyleName("Heading 5", "Block Label");

        public static readonly StyleName BlockLine = new StyleName("Block Line");

        public static readonly StyleName BlockText = new StyleName("Block Text");

        public static readonly StyleName BulletText1 = new StyleName("Bullet Text 1");
        public static readonly StyleName BulletText2 = new StyleName("Bullet Text 2");
        public static readonly StyleName BulletText3 = new StyleName("Bullet Text 3");
        public static readonly StyleName NumberedList1 = new StyleName("Numbered List 1");
        public static readonly StyleName NumberedList2 = new StyleName("Numbered List 2");
        public static readonly StyleName NumberedList3 = new StyleName("Numbered List 3");

        public static readonly StyleName ChapterTitle = new StyleName("Heading 2", "Chapter Title");

        public static readonly StyleName BlockLabelContinued = new StyleName("Continued Block Label");

        /// <summary>
        /// Kept as its own style next to ContinuedTableLabel; both are listed in
        /// AllTableLabelContinued, so either spelling is matched.
        /// </summary>
        public static readonly StyleName ContinuedTableLabe = new StyleName("Continued Table Labe");

        public static readonly StyleName ContinuedTableLabel = new StyleName("Continued Table Label");
        public static readonly StyleName Footer = new StyleName("Footer");
        public static readonly StyleName Header = new StyleName("Header");

        public static readonly StyleName MapTitle = new StyleName("Heading 4", "Map Title");
        /// <summary>
        /// Built anew on every read, so the value depends on the culture current at that moment,
        /// and references are never equal between reads.
        /// </summary>
        public static StyleName MapTitleContinued
        {
            get
            {
                // When the list separator is "." the name has no space after the dot; otherwise it
                // matches the "Map Title. Continued" key used in Aliases and StyleGroups.
                if (System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator == ".") return new StyleName("Map Title.Continued");
                else return new StyleName("Map Title. Continued");
            }

        }

        public static readonly StyleName MemoLine = new StyleName("Memo Line");
        public static readonly StyleName NoteText = new StyleName("Note Text");

        public static readonly StyleName PartTitle = new StyleName("Heading 1", "Part Title");

        public static readonly StyleName PublicationTitle = new StyleName("Publication Title");

        public static readonly StyleName SectionTitle = new StyleName("Heading 3", "Section Title");
        public static readonly StyleName SubLabel = new StyleName("Heading 6", "Sub Label");
        public static readonly StyleName TableHeaderText = new StyleName("Table Header Text");
        public static readonly StyleName TableText = new StyleName("Table Text");

        public static readonly StyleName TOCTitle = new StyleName("TOC Title");

        public static readonly StyleName TableOfFigures = new StyleName("Table of Figures");
        public static readonly StyleName Caption = new StyleName("Caption");
        public static readonly StyleName Hyperlink = new StyleName("Hyperlink");

        public static readonly StyleName TableSubHeader = new StyleName("Table SubHeader");

        public static readonly StyleName TOC1 = new StyleName("TOC 1");

        public static readonly StyleName TOC2 = new StyleName("TOC 2");

        public static readonly StyleName TOC3 = new StyleName("TOC 3");

        public static readonly StyleName TOC4 = new StyleName("TOC 4");

        public static readonly StyleName TOC5 = new StyleName("TOC 5");

        public static readonly string TableStyle = "Table Style";

        public static readonly string BlockTableStyle = "Block Table Style";

        /// <summary>
        /// System name only.
        /// </summary>
        public static readonly StyleName BlockLineContinued = new StyleName("Continued Block Line");

        /// <summary>
        /// The list of all fixed styles in the solution
        /// </summary>
        public static readonly StyleName[] All = new StyleName[]
        {
            BlockLabel,
            BlockLine,

            BlockLineContinued,

            BlockText,
            BulletText1,
            BulletText2,
            BulletText3,
            ChapterTitle,

            BlockLabelContinued,

            Footer,
            Header,
            MapTitleContinued,
            MapTitle,
            MemoLine,
            NoteText,
            NumberedList1,
            NumberedList2,
            NumberedList3,
            PartTitle,
            PublicationTitle,
            SectionTitle,
            SubLabel,
            TableHeaderText,
            TableText,
            TOCTitle,
            TableSubHeader,
            Normal,

            TOC1,
            TOC2,
            TOC3,
            TOC4,
            TOC5,
            Caption
        };

        /// <summary>
        /// Hierarchy order is not kept here; use TopLevelHeadings or ScopeLimits when rank matters.
        /// </summary>
        public static readonly StyleName[] AllHeadings = new StyleName[]
        {
            BlockLabel, //Not so much a heading anymore since it also makes blocks. Wait maybe not, BlockLabel still needs to behave so for re-ordering.
            ChapterTitle,
            MapTitle,
            PartTitle,
            PublicationTitle,
            SectionTitle,
            MapTitleContinued
        };

        //needed for linked table topics, there are no headings between a table title and the table itself
        public static readonly StyleName[] DontIgnoreIfNotEmpty = new StyleName[]
        {
            BlockLabel, //Not so much a heading anymore since it also makes blocks. Wait maybe not, BlockLabel still needs to behave so for re-ordering.
            ChapterTitle,
            MapTitle,
            PartTitle,
            PublicationTitle,
            SectionTitle,
            MapTitleContinued,
            TableHeaderText
        };

        //Needed for tables that span multiple pages. (see FixTablesSplitOverPages())
        public static readonly StyleName[] AllHeadingsOrBlockLine = new StyleName[]
        {
            BlockLabel, //Not so much a heading anymore since it also makes blocks. Wait maybe not, BlockLabel still needs to behave so for re-ordering.
            ChapterTitle,
            MapTitle,
            PartTitle,
            PublicationTitle,
            SectionTitle,
            MapTitleContinued,
            BlockLine,
            BlockLineContinued
        };


        // used to determine when a new MAP should be generated in standard generation
        public static readonly StyleName[] AllHeadingsAboveMap = new StyleName[]
        {
            ChapterTitle,
            PartTitle,
            PublicationTitle,
            SectionTitle
        };

        // used to determine the number of continued labels
        public static readonly StyleName[] AllHeadingsAboveBlock = new StyleName[]
        {
            ChapterTitle,
            MapTitle,
            PartTitle,
            PublicationTitle,
            SectionTitle,
            MapTitleContinued
        };

        /// <summary>
        /// Lists both the label and its continued form so a check against this array treats them
        /// alike.
        /// </summary>
        public static readonly StyleName[] AllBlockLabels = new StyleName[]
        {
            BlockLabel,
            BlockLabelContinued
        };

        /// <summary>
        /// Ordered and unordered
        /// </summary>
        public static readonly StyleName[] AllLists = new StyleName[]
        {
            BulletText1,
            BulletText2,
            BulletText3,
            NumberedList1,
            NumberedList2,
            NumberedList3,
        };

        /// <summary>
        /// Keep these two arrays in step with AllLists, which holds their union.
        /// </summary>
        public static readonly StyleName[] AllUnorderedLists = new StyleName[]
        {
            BulletText1,
            BulletText2,
            BulletText3,
        };

        public static readonly StyleName[] AllOrderedLists = new StyleName[]
        {
            NumberedList1,
            NumberedList2,
            NumberedList3,
        };

        /// <summary>
        /// Used in the topics to distinguish a lesser heading from a higher one (Part to be promoted to be a Publication or a Publication to demote to a Part)
        /// </summary>
        public static readonly StyleName[] TopLevelHeadings = new StyleName[]
        {
            PublicationTitle,
            PartTitle,
            ChapterTitle,
            SectionTitle,
            MapTitle
        };

        /// <summary>
        /// Possible labels to Continued tables overrides
        /// </summary>
        public static readonly StyleName[] AllTableLabelContinued = new StyleName[]
        {
            ContinuedTableLabe,
            ContinuedTableLabel,
        };

        /// <summary>
        /// Styles that may open the first map of a document.
        /// </summary>
        public static readonly StyleName[] FirstMapStyles = new StyleName[]
        {
            BlockLabel,
            MapTitle,
            BlockLine
        };

        /// <summary>
        /// Get all multi-word style names containing a comma.
        /// We'll need this to mange the crash in PowerPoint where a comma in Chapter titles
        /// causes problems for PP.
        /// </summary>
        public static StyleName[] AllWithComma { get; private set; }

        /// <summary>
        /// Gets or sets the current fontsets custom styles.
        /// </summary>
        /// <value>The current fontsets custom styles.</value>
        public static Func<StyleName[]> CurrentFontsetsCustomStyles { get; set; }

        /// <summary>
        /// All is initialised before this runs, because field initialisers precede the static
        /// constructor body. The result is fixed at type load, so later culture changes that alter
        /// MapTitleContinued's name are not reflected.
        /// </summary>
        static StyleNames()
        {
            // Currently no fixed name has a comma, so this is empty unless a comma-bearing style
            // is added to All.
            AllWithComma = All.Where(x => x.Name.Contains(",")).ToArray();
        }

        /// <summary>
        /// List of aliases for some styles
        /// </summary>
        private static readonly Dictionary<string, StyleName> Aliases =
            new Dictionary<string, StyleName>()
            .Append("h1 Part Title", PartTitle)
            .Append("h2 Chapter Title", ChapterTitle)
            .Append("h3 Section Title", SectionTitle)
            .Append("h4 Map Title", MapTitle)
            .Append("Block Label", BlockLabel)
            .Append("Sub Label", SubLabel)
            .Append("Block Text", BlockText)
            .Append("Bullet Text 1", BulletText1)
            .Append("Continued Block Label", BlockLabelContinued)
            .Append("Map Title. Continued", MapTitleContinued);

        /// <summary>
        /// Keyed by font set names, aliases such as "h1 Part Title", not by Word style names;
        /// lookups by "Part Title" return null.
        /// </summary>
        private static readonly Dictionary<string, string> CssSelectors =
            new Dictionary<string, string>()
            .Append("Publication Title", ".publication")
            .Append("h1 Part Title", ".part")
            .Append("h2 Chapter Title", ".chapter")
            .Append("h3 Section Title", ".section")
            .Append("h4 Map Title", ".map")
            .Append("Block Label", ".blocklabel h6")
            .Append("Block Text", ".blocktext p")
            .Append("Sub Label", ".sublabel")
            .Append("Note Text", ".note");

        /// <summary>
        /// For each heading, the higher-ranked styles that end its scope. Example: a SectionTitle
        /// section runs until the next ChapterTitle, PartTitle or PublicationTitle. BlockLabel
        /// stops at MapTitle and at PublicationTitle. PublicationTitle has no entry, so
        /// LimitsFor throws KeyNotFoundException for it.
        /// </summary>
        private static readonly Dictionary<Headings, StyleName[]> ScopeLimits
            = new Dictionary<Headings, StyleName[]>()
            .Append(Headings.BlockLabel,
                MapTitle,
                SectionTitle,
                ChapterTitle,
                PartTitle,
                PublicationTitle)
            .Append(Headings.MapTitle,
                SectionTitle,
                ChapterTitle,
                PartTitle,
                PublicationTitle)
            .Append(Headings.MapTitleContinued,
                SectionTitle,
                ChapterTitle,
                PartTitle,
                PublicationTitle)
            .Append(Headings.SectionTitle,
                ChapterTitle,
                PartTitle,
                PublicationTitle)
            .Append(Headings.ChapterTitle,
                PartTitle,
                PublicationTitle)
            .Append(Headings.PartTitle,
                PublicationTitle);

        /// <summary>
        /// Only heading styles are keys; GetHeading throws for any other style.
        /// </summary>
        private static readonly Dictionary<StyleName, Headings> MapHeadings
            = new Dictionary<StyleName, Headings>()
            .Append(PublicationTitle, Headings.PublicationTitle)
            .Append(PartTitle, Headings.PartTitle)
            .Append(ChapterTitle, Headings.ChapterTitle)
            .Append(SectionTitle, Headings.SectionTitle)
            .Append(MapTitle, Headings.MapTitle)
            .Append(BlockLabel, Headings.BlockLabel)
            .Append(MapTitleContinued, Headings.MapTitleContinued);

        /// <summary>
        /// The dictionary holding the target styles of bullets one level down
        /// </summary>
        public static Dictionary<StyleName, StyleName> DemoteBullets { get; private set; }
            = new Dictionary<StyleName, StyleName>()
            .Append(BulletText1, BulletText2)
            .Append(BulletText2, BulletText3)
            .Append(NumberedList1, NumberedList2)
            .Append(NumberedList2, NumberedList3);

        /// <summary>
        /// The dictionary holding the target styles of bullets one level up
        /// </summary>
        public static Dictionary<StyleName, StyleName> PromoteBullets { get; private set; }
            = new Dictionary<StyleName, StyleName>()
            .Append(BulletText3, BulletText2)
            .Append(BulletText2, BulletText1)
            .Append(NumberedList3, NumberedList2)
            .Append(NumberedList2, NumberedList1);

        /// <summary>
        /// Like DemoteBullets, but it also steps headings down from Part to Map. MapTitle,
        /// BulletText3 and NumberedList3 have no entry because they are the lowest level.
        /// </summary>
        public static Dictionary<StyleName, StyleName> DemoteBulletsLV { get; private set; }
            = new Dictionary<StyleName, StyleName>()
            .Append(PartTitle, ChapterTitle)
            .Append(ChapterTitle, SectionTitle)
            .Append(SectionTitle, MapTitle)
            .Append(BulletText1, BulletText2)
            .Append(BulletText2, BulletText3)
            .Append(NumberedList1, NumberedList2)
            .Append(NumberedList2, NumberedList3);

        /// <summary>
        /// Inverse of DemoteBulletsLV; PartTitle has no entry, so headings never promote to
        /// PublicationTitle here.
        /// </summary>
        public static Dictionary<StyleName, StyleName> PromoteBulletsLV { get; private set; }
            = new Dictionary<StyleName, StyleName>()
            .Append(MapTitle, SectionTitle)
            .Append(SectionTitle, ChapterTitle)
            .Append(ChapterTitle, PartTitle)
            .Append(BulletText3, BulletText2)
            .Append(BulletText2, BulletText1)
            .Append(NumberedList3, NumberedList2)
            .Append(NumberedList2, NumberedList1);

        /// <summary>
        /// Heading styles are keyed by alias and other styles by Name, so GroupOf must get the font
        /// set name. Example: "Part Title" gives Others while "h1 Part Title" gives Heading. A
        /// duplicate key throws at type load.
        /// </summary>
        private static Dictionary<string, TypeGroup> StyleGroups = new Dictionary<string, TypeGroup>
        {
            {PublicationTitle.Name,TypeGroup.Heading},
            {PartTitle.AliasName,TypeGroup.Heading},
            {ChapterTitle.AliasName,TypeGroup.Heading},
            {SectionTitle.AliasName,TypeGroup.Heading},
            {MapTitle.AliasName,TypeGroup.Heading},
            {"Block Label",TypeGroup.Heading},
            {"Sub Label",TypeGroup.Heading},
            { BlockText.Name, TypeGroup.Body },
            { NoteText.Name, TypeGroup.Body },
            { BulletText1.Name, TypeGroup.List },
            { BulletText2.Name, TypeGroup.List },
            { BulletText3.Name, TypeGroup.List },
            { NumberedList1.Name, TypeGroup.List },
            { NumberedList2.Name, TypeGroup.List },
            { NumberedList3.Name, TypeGroup.List },
            { TableHeaderText.Name, TypeGroup.Table },
            { TableText.Name, TypeGroup.Table },
            { BlockLine.Name, TypeGroup.Lines },
            { MemoLine.Name, TypeGroup.Lines },
            { TOCTitle.Name, TypeGroup.TOC },
            { BlockLabelContinued.Name, TypeGroup.Continued},
            {"Map Title. Continued",TypeGroup.Continued},
            { BlockLineContinued.Name, TypeGroup.Body},
            {Header.Name,TypeGroup.Header},
            {Footer.Name,TypeGroup.Footer },
            {ContinuedTableLabel.Name,TypeGroup.Invisible },
            {TableOfFigures.Name,TypeGroup.Invisible },
            {TableSubHeader.Name,TypeGroup.Table},
            {Normal.Name,TypeGroup.Body },
            {TOC1.Name,TypeGroup.TOC },
            {TOC2.Name,TypeGroup.TOC },
            {TOC3.Name,TypeGroup.TOC },
            {TOC4.Name,TypeGroup.TOC },
            {TOC5.Name,TypeGroup.TOC },
            { Caption.Name,TypeGroup.Body },
            {Hyperlink.Name,TypeGroup.Body }
        };


        /// <summary>
        /// Returns the first alias mapped to n, in insertion order, or n's own name if it has none.
        /// </summary>
        public static string GetAliasof(StyleName n)
        {
            // ContainsValue scans every value; StyleName equality decides the match.
            if (!Aliases.ContainsValue(n)) return n.Name;

            return Aliases.First(x => x.Value == n).Key;
        }

        /// <summary>
        /// Gets the name of the local defined in <see cref="TorlaRio.FSPro.Domain.StyleNames.Aliases"/>.
        /// </summary>
        /// <param name="aliasOrName">Name or Alias of the CSS selector searched</param>
        /// <returns>FSPro defined style name or <paramref name="aliasOrName"/> if no local definition exists</returns>
        public static string GetLocalNameFor(string aliasOrName)
        {
            // Unknown names pass through unchanged, so the result is never null unless the input
            // is null.
            return Aliases.ContainsKey(aliasOrName) ? Aliases[aliasOrName].Name : aliasOrName;
        }
        /// <summary>
        /// Gets the CSS class for a font set style.
        /// </summary>
        /// <param name="fontsetStyleName">Name of the style in the font set - <seealso cref="FontSet.CurrentFontSet()"/></param>
        /// <returns>The CSS class or null if not found</returns>
        public static string GetCssClassFor(string fontsetStyleName)
        {
            // Returns null rather than throwing, so callers must check the result.
            return CssSelectors.ContainsKey(fontsetStyleName) ? CssSelectors[fontsetStyleName] : null;
        }

        /// <summary>
        /// Determines whether [is built-in] [the specified style].
        /// </summary>
        /// <param name="style">The style.</param>
        /// <returns><c>true</c> if [is built-in] [the specified style]; otherwise, <c>false</c>.</returns>
        public static bool IsBuiltin(string style)
        {
            // Compares a string against StyleName, which relies on StyleName's equality with
            // string.
            return All.Any(x => style == x);
        }

        /// <summary>
        /// Throws KeyNotFoundException for headings with no scope entry, such as PublicationTitle.
        /// </summary>
        public static StyleName[] LimitsFor(Headings h)
        {
            return ScopeLimits[h];
        }

        /// <summary>
        /// Unknown or null-free names fall into Others instead of throwing.
        /// </summary>
        public static TypeGroup GroupOf(string name)
        {
            return StyleGroups.TryGetValue(name, out TypeGroup group) ? group : TypeGroup.Custom;
        }

        /// <summary>
        /// Built-in styles win over font set styles with the same name. CurrentFontsetsCustomStyles
        /// must be set before the first miss, or the call throws a NullReferenceException.
        /// </summary>
        public static StyleName GetStyle(string style)
        {
            // SingleOrDefault throws if two entries share the name.
            var s = All.SingleOrDefault(f => f.Name.Equals(style));
            if (s != null) return s;
            return CurrentFontsetsCustomStyles().SingleOrDefault(f => f.Name.Equals(style));
        }

        /// <summary>
        /// Same lookup order as GetStyle, but matched on InvariantName.
        /// </summary>
        public static StyleName GetStyleFromInvariantName(string style)
        {
            var s = All.SingleOrDefault(f => f.InvariantName.Equals(style));
            if (s != null) return s;
            return CurrentFontsetsCustomStyles().SingleOrDefault(f => f.InvariantName.Equals(style));
        }

        /// <summary>
        /// Gets the heading type of a title style.
        /// </summary>
        /// <param name="style">The style.</param>
        /// <returns></returns>
        public static Headings GetHeading(StyleName style)
        {
            // Throws KeyNotFoundException for non-heading styles.
            return MapHeadings[style];
        }

        /// <summary>
        /// The params overload lets ScopeLimits list its styles inline; Add throws on a duplicate
        /// heading.
        /// </summary>
        private static Dictionary<Headings, StyleName[]> Append(this Dictionary<Headings, StyleName[]> dict, Headings h, params StyleName[] styles)
        {
            dict.Add(h, styles);
            return dict;
        }

        /// <summary>
        /// Fluent Add; a duplicate key throws ArgumentException while the static fields initialise,
        /// which fails the whole type.
        /// </summary>
        private static Dictionary<TK, TV> Append<TK, TV>(this Dictionary<TK, TV> dict, TK key, TV val)
        {
            dict.Add(key, val);
            return dict;
        }

    }
}
