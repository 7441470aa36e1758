/*
 * Applies one batch of optional font, color, size and alignment edits to many styles of a font set
 * at once, either to every style or to a chosen set of names. ChangeAll and ChangeSelected walk
 * the set's Styles and CustomStyles lists and pass each match to one of two Change overloads,
 * which copy only the non-null parameters. Selected list entries such as "Bullet 1" are routed to
 * the list settings of a mapped style before name matching runs. Block and memo lines take only
 * the color, on their top border.
 */
using System.Collections.Generic;
using System.Linq;
using TorlaRio.FSPro.Domain;
using TorlaRio.FSPro.Store;
using static TorlaRio.FSPro.Store.FontSet;

namespace TorlaRio.FSPro.UI.Admin
{
    public class MultiStyleEditController
    {
        /// <summary>
        /// Selection keys for bullet and numbered list entries, mapped to style names in
        /// ChangeSelectedBulletAndNumber rather than matched against style names directly.
        /// </summary>
        public static readonly string Bullet1Name = "Bullet 1";
        public static readonly string Bullet2Name = "Bullet 2";
        public static readonly string Bullet3Name = "Bullet 3";
        public static readonly string Number1Name = "Number 1";
        public static readonly string Number2Name = "Number 2";
        public static readonly string Number3Name = "Number 3";

        public void ChangeAll(MultiStyleEditParameters parameters)
        {
            ChangeAll(parameters, parameters.FontSet.Styles);
            ChangeAll(parameters, parameters.FontSet.CustomStyles);
        }

        private void ChangeAll(MultiStyleEditParameters parameters,
                                     List<StyleBase> styles)
        {
            // A style that is not a CharacterStyle becomes null under the cast and is skipped by
            // Change, so it is left untouched.
            foreach (var style in styles)
                Change(parameters, style as CharacterStyle);
        }

        public void ChangeSelected(MultiStyleEditParameters parameters, HashSet<string> selected)
        {
            // List entries run first and separately from name matching, so selecting "Bullet 1"
            // edits the mapped style's list settings even when that style itself is not selected.
            ChangeSelectedBulletAndNumber(parameters, parameters.FontSet.Styles, selected);
            ChangeSelected(parameters, parameters.FontSet.Styles, selected);
            ChangeSelected(parameters, parameters.FontSet.CustomStyles, selected);
        }

        private void ChangeSelected(MultiStyleEditParameters parameters,
                                    List<StyleBase> styles,
                                    HashSet<string> selected)
        {
            foreach (var style in styles)
                if (selected.Contains(style.Name))
                {
                    // For block and memo lines only the color is used, and it goes to the top
                    // border; font, size and alignment edits are ignored for them.
                    if (style.Name == StyleNames.BlockLine)
                    {
                        if (parameters.FontColor != null)
                        {
                            ((Style)style).TopBorder.Color = parameters.FontColor.Value;
                            // Recoloring the block line also recolors the continued style's border
                            // so the two match; if no continued style exists it is skipped.
                            Style blockLineContinued = styles
                                .Where(s => s.Name == StyleNames.BlockLineContinued.Name)
                                .FirstOrDefault() as Style;
                            if (blockLineContinued != null)
                            {
                                blockLineContinued.TopBorder.Color = parameters.FontColor.Value;
                            }
                        }
                    }
                    else if (style.Name == StyleNames.MemoLine)
                    {
                        if (parameters.FontColor != null)
                            ((Style)style).TopBorder.Color = parameters.FontColor.Value;
                    }
                    else
                    {
                        // Selecting the continued block line also runs the full Change on the
                        // block line and memo line styles (text color, font, alignment, not
                        // borders); a missing one yields null and is skipped.
                        if (style.Name == StyleNames.BlockLineContinued)
                        {
                            var blockLine = styles.Where(s => s.Name == StyleNames.BlockLine.Name)
                                .FirstOrDefault();
                            Change(parameters, blockLine as CharacterStyle);
                            var memoLine = styles.Where(s => s.Name == StyleNames.MemoLine.Name)
                                .FirstOrDefault();
                            Change(parameters, memoLine as CharacterStyle);
                        }
                        Change(parameters, style as CharacterStyle);
                    }
                }
        }

        private void ChangeSelectedBulletAndNumber(MultiStyleEditParameters parameters, 
                                                   List<StyleBase> styles, 
                                                   HashSet<string> selected)
        {
            // Each key maps to one fixed style; for example "Number 2" edits the list settings of
            // NumberedList2.
            if (selected.Contains(Bullet1Name))
                ChangeListStyle(parameters, styles, StyleNames.BulletText1.Name);
            if (selected.Contains(Bullet2Name))
                ChangeListStyle(parameters, styles, StyleNames.BulletText2.Name);
            if (selected.Contains(Bullet3Name))
                ChangeListStyle(parameters, styles, StyleNames.BulletText3.Name);
            if (selected.Contains(Number1Name))
                ChangeListStyle(parameters, styles, StyleNames.NumberedList1.Name);
            if (selected.Contains(Number2Name))
                ChangeListStyle(parameters, styles, StyleNames.NumberedList2.Name);
            if (selected.Contains(Number3Name))
                ChangeListStyle(parameters, styles, StyleNames.NumberedList3.Name);
        }

        private void ChangeListStyle(MultiStyleEditParameters parameters, List<StyleBase> styles, string styleName)
        {
            // First throws when no style has this name, so each mapped list style must exist in
            // Styles.
            StyleBase styleBase = styles.First(s => s.Name == styleName);
            ListStyle listStyle = ((Style)styleBase).ListStyle;
            Change(parameters, listStyle);
        }

        private void Change(MultiStyleEditParameters parameters,
                            CharacterStyle charStyle)
        {
            // Null arrives from the as casts when a style is not a CharacterStyle or a looked-up
            // style is absent.
            if (charStyle == null) return;

            // A null parameter leaves its setting as it was; with only FontSize set to 12, size
            // alone changes.
            if (parameters.FontColor != null) charStyle.Color = parameters.FontColor.Value;

            FontData font = charStyle.Font;
            if (parameters.FontFamily != null) font.Name = parameters.FontFamily;
            if (parameters.FontSize != null) font.Size = parameters.FontSize.Value;
            if (parameters.Bold != null) font.Bold = parameters.Bold.Value;
            if (parameters.Italic != null) font.Italic = parameters.Italic.Value;
            if (parameters.Underline != null) font.Underline = parameters.Underline.Value;

            // Alignment lives on the paragraph of the full Style, hence the cast.
            if (parameters.HAlignment != null)
                ((Style)charStyle).Paragraph.HorizontalAlign = parameters.HAlignment.Value;
        }

        private void Change(MultiStyleEditParameters parameters,
                            ListStyle style)
        {
            // List styles take only color and size; family, weight, italic, underline and
            // alignment are not applied.
            if (parameters.FontColor != null)
            {
                if (style.ListFontColor == null)
                {
                    // Black is a placeholder for a missing color record; the next line overwrites
                    // it at once.
                    style.ListFontColor = new ListFontColor(System.Drawing.Color.Black);
                }
                style.ListFontColor.FontColor = parameters.FontColor.Value;
                // The flag is turned on whenever a color is given, even if it was off before.
                style.ListFontColor.UseCustomColor = true;
            }

            if (parameters.FontSize != null) style.FontSize = parameters.FontSize.Value;
        }
    }
}
