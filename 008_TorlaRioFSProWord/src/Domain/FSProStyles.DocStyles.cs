using System.Collections.Generic;
using System.Linq;

namespace TorlaRio.FSPro.Word.Domain
{
    using System.Drawing;
    using System.Globalization;

    using TorlaRio.Core;
    using TorlaRio.FSPro.Domain;
    using TorlaRio.FSPro.Store;

    using Microsoft.Office.Interop.Word;

    /// <summary>
    /// The part of FSProStyles that reads the document's styles into the set and writes a font
    /// set's styles into the document.
    /// </summary>
    public partial class FSProStyles
    {
        /// <summary>
        /// Takes the active document's styles into this set: all of them by name, the fixed FS
        /// Pro styles into their properties and the bullet and numbered list styles into
        /// BulletStyles. A style the document lacks leaves its property null.
        /// </summary>
        public void SetupStyles()
        {
            var docStyles = DocManager.ActiveDocument.Styles;
            SetCurrentUnit();
            SetBuiltinStyles(docStyles);
            Styles.Clear();
            foreach (Style style in docStyles)
                Styles[style.NameLocal] = style;

            PublicationTitle = GetStyle(StyleNames.PublicationTitle);
            TOCTitle = GetStyle(StyleNames.TOCTitle);
            MapTitleContinued = GetStyle(StyleNames.MapTitleContinued);
            ContinuedBlockLabel = GetStyle(StyleNames.BlockLabelContinued);
            MemoLine = GetStyle(StyleNames.MemoLine);
            BlockLine = GetStyle(StyleNames.BlockLine);
            ContinuedBlockLine = GetStyle(StyleNames.BlockLineContinued);
            TableHeaderText = GetStyle(StyleNames.TableHeaderText);
            TableText = GetStyle(StyleNames.TableText);
            TableSubHeader = GetStyle(StyleNames.TableSubHeader);
            BulletStyles = StyleNames.AllLists.ToDictionary(x => x, GetStyle);
        }

        private Style GetStyle(StyleName name)
        {
            Style style;
            return Styles.TryGetValue(name.Name, out style) ? style : null;
        }

        /// <summary>
        /// The document's style for one of Word's built-in styles: the one under the FS Pro name,
        /// else the one under the first part of it (e.g. "Heading 5" of "Heading 5,Block Label"),
        /// which is then given the FS Pro name, aliases included. Null when the document has
        /// neither.
        /// </summary>
        private Style GetBuiltinStyle(Styles styles, WdBuiltinStyle builtinStyle, StyleName name)
        {
            var separator = CultureInfo.CurrentCulture.TextInfo.ListSeparator[0];
            var builtinName = name.InvariantName.Split(separator)[0];
            Style found = null;
            foreach (Style style in styles)
            {
                if (style.NameLocal == name.Name)
                    return style;
                if (found == null && style.NameLocal.Split(separator)[0] == builtinName)
                    found = style;
            }
            if (found != null)
                found.NameLocal = name.Name;
            return found;
        }

        /// <summary>
        /// The document's map title style starts a new page as the element creation settings
        /// say.
        /// </summary>
        public static void EnsureNewPageProperties(Document doc)
        {
            var pageBreakBefore = Globals.ElementCreationSettings.Map.StartsOnNewPage ? -1 : 0;
            foreach (Style style in doc.Styles)
            {
                if (style.NameLocal == StyleNames.MapTitle)
                    style.ParagraphFormat.PageBreakBefore = pageBreakBefore;
            }
        }

        /// <summary>
        /// Adds the fixed FS Pro styles that the active document lacks, as paragraph styles, and
        /// takes the document's styles into this set.
        /// </summary>
        public void AttachStylesToDoc()
        {
            var docStyles = DocManager.ActiveDocument.Styles;
            SetBuiltinStyles(docStyles);
            foreach (var name in GetMissing(GetStyleNames(docStyles)))
                docStyles.Add(name, WdStyleType.wdStyleTypeParagraph);
            SetupStyles();
        }

        /// <summary>
        /// Gives the document's styles the formatting of the font set's styles (font set names
        /// such as "h1 Part Title" stand for the document's "Heading 1,Part Title"): font and
        /// colour, and for paragraph styles also the paragraph format and borders. A style the
        /// document lacks is added.
        /// </summary>
        public void CopyToDoc(List<FontSet.StyleBase> styles, Document doc, string fontSetName)
        {
            var controller = new StyleController(doc.Styles);
            foreach (var item in styles.OfType<FontSet.CharacterStyle>())
            {
                var paragraphStyle = item as FontSet.Style;
                var name = new StyleName(StyleNames.GetLocalNameFor(item.Name));
                var style = controller.GetOrCreateCustomStyle(name, paragraphStyle == null ? WdStyleType.wdStyleTypeCharacter : WdStyleType.wdStyleTypeParagraph);
                CopyFont(style.Font, item);
                if (paragraphStyle != null)
                {
                    CopyPara(style.ParagraphFormat, paragraphStyle);
                    CopyBorders(style.Borders, paragraphStyle);
                }
                Styles[style.NameLocal] = style;
            }
        }

        /// <summary>
        /// Formats the paragraph as the font set's style for the paragraph's style says; a
        /// paragraph whose style the font set lacks stays as it is.
        /// </summary>
        public void UpdateParagraph(Paragraph para, List<FontSet.StyleBase> styleList, Document doc, string fontSetName)
        {
            var styleName = para.GetStyleName();
            var item = styleList.OfType<FontSet.Style>().FirstOrDefault(x => StyleNames.GetLocalNameFor(x.Name) == styleName);
            if (item == null)
                return;
            CopyFont(para.Range.Font, item);
            CopyPara(para.Format, item);
        }

        /// <summary>
        /// Paragraphs on one of the fixed FS Pro styles take their style again, so they lose the
        /// formatting of the style set before.
        /// </summary>
        public void CorrectParagraphStyles()
        {
            foreach (Paragraph para in DocManager.ActiveDocument.Paragraphs)
            {
                Style style;
                if (Styles.TryGetValue(para.GetStyleName(), out style) && StyleNames.IsBuiltin(style.NameLocal))
                    para.SetStyle(style);
            }
        }

        /// <summary>
        /// Shades the block tables and the content tables in them with this set's table colours:
        /// the block label and header cells, subheader cells and the other cells each their own.
        /// </summary>
        private void ApplyTableStyle(Tables tables)
        {
            foreach (Table table in tables)
            {
                if (table.IsBlockTable())
                {
                    foreach (Cell cell in table.Range.Cells)
                        cell.Shading.BackgroundPatternColor = ToWdColor(cell.RowIndex == 1 && cell.ColumnIndex == 1 ? BlockHeaderColor : BlockContentColor);
                }
                foreach (Table contentTable in table.Tables)
                {
                    foreach (Cell cell in contentTable.Range.Cells)
                    {
                        var range = cell.Range.Paragraphs[1].Range;
                        cell.Shading.BackgroundPatternColor = ToWdColor(range.IsOfStyle(StyleNames.TableHeaderText) ? TableHeaderColor
                            : range.IsOfStyle(StyleNames.TableSubHeader) ? TableSubHeaderColor : TableContentColor);
                    }
                }
            }
        }

        internal static WdColor ToWdColor(Color? color)
        {
            return color.HasValue ? (WdColor)color.Value.ToHexInt() : WdColor.wdColorAutomatic;
        }
    }
}
