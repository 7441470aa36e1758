/*
 * Renders and caches preview pictures for the styles of a font set, for display in Word. GetImage
 * resolves the set by name, with null meaning "Default", and on first use renders every style of
 * that set through GetImages. Each picture shows a sample alphabet in the style's font and colour
 * above the style's name, and the pictures are kept per set in the single shared instance. A
 * requested style string may be a list of names, which is matched against the set's style names
 * and remembered in a per-set name map. Anything that cannot be resolved gets the base font-set
 * picture.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Globalization;
using System.Linq;
using TorlaRio.FSPro.Domain;
using TorlaRio.FSPro.Store;
using TorlaRio.FSPro.Word.Properties;

namespace TorlaRio.FSPro.Word
{
    public class FontsSetImageController
    {
        private static FontsSetImageController _instance;
        /// <summary>
        /// Lazily creates the one instance on first access, so both caches are shared by all
        /// callers and last for the process.
        /// </summary>
        public static FontsSetImageController Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new FontsSetImageController();
                return _instance;
            }
        }

        //"FontSetName", "ImageDictionary"
        private Dictionary<string, Dictionary<string, stdole.IPictureDisp>>
            _imageCache = new Dictionary<string, Dictionary<string, stdole.IPictureDisp>>();

        //styleName, imageName
        private Dictionary<string, Dictionary<string, string>>
            _nameMap = new Dictionary<string, Dictionary<string, string>>();

        private FontsSetImageController()
        {
        }

        public stdole.IPictureDisp GetImage(string fontSetName, string styleName)
        {
            // A null style returns the base picture before any font-set lookup happens.
            if (styleName == null)
                return ImageHelper.GetImage(Resources.FontsetBase);

            fontSetName = fontSetName ?? "Default";

            // The first request for a set renders all of its styles at once and creates an empty
            // name map beside them; an unknown set caches nothing, so later calls look it up
            // again.
            if (!_imageCache.ContainsKey(fontSetName))
            {
                var fontSet = new FontSetManager().FontSets.FirstOrDefault(x => x.Name == fontSetName);
                if (fontSet == null)
                    return ImageHelper.GetImage(Resources.FontsetBase);

                _imageCache.Add(fontSetName, GetImages(fontSet));
                _nameMap.Add(fontSetName, new Dictionary<string, string>());
            }

            var nameMap = _nameMap[fontSetName];
            var images = _imageCache[fontSetName];
            if (nameMap.ContainsKey(styleName))
                return images[nameMap[styleName]];

            // Splits on the first character of the current culture's list separator, e.g. with ","
            // the string "Heading 1,H1" tries "Heading 1" then "H1", and the first known name is
            // recorded so the same string later hits the map directly; misses are not recorded and
            // are split again on each call.
            var listStyles = styleName.Split(CultureInfo.CurrentCulture.TextInfo.ListSeparator[0]);
            foreach (var listStyleName in listStyles)
            {
                if (images.ContainsKey(listStyleName))
                {
                    nameMap.Add(styleName, listStyleName);
                    return images[listStyleName];
                }
            }

            return ImageHelper.GetImage(Resources.FontsetBase);
        }

        private Dictionary<string, stdole.IPictureDisp> GetImages(FontSet fs)
        {
            var images = new Dictionary<string, stdole.IPictureDisp>();

            var smallFont = new Font(new FontFamily("Arial"), 10);

            var numberChars = new char[]
            {
                '-',
                '-',
                '-'
            };

            foreach (var style in fs.Styles.OfType<FontSet.Style>())
            {
                if (style.ListStyle != null && style.ListStyle.IsOrdered)
                {
                    // Level is one-based, so level 1 fills slot 0; ordered list styles replace the
                    // '-' placeholder for their level.
                    numberChars[style.ListStyle.Level - 1] = GetNumberChar(style.ListStyle.NumberType);
                }
            }

            var count = 0;

            foreach (var style in fs.Styles.OfType<FontSet.Style>())
            {
                var f = style.Font;
                var style2 = FontStyle.Regular;
                if (f.Bold)
                    style2 |= FontStyle.Bold;
                if (f.Italic)
                    style2 |= FontStyle.Italic;

                // Only bold and italic are carried over from the style's font; size is used as
                // given.
                var font = new Font(f.Name, f.Size, style2);

                var pen = new Pen(style.Color);
                var brush = new SolidBrush(style.Color);

                // The half-scale transform below makes everything draw at half size, so a
                // normal-size font sample fits the 96x48 picture; the clip bounds are read after
                // the transform is set.
                Image image = new Bitmap(96, 48);

                var graphics = Graphics.FromImage(image);

                graphics.ScaleTransform(0.5f, 0.5f);
                graphics.FillRectangle(Brushes.White, graphics.VisibleClipBounds);
                // The upper half holds the sample alphabet, kept on one line by NoWrap and cut off
                // at the right edge.
                RectangleF rect = new RectangleF(graphics.VisibleClipBounds.Location,
                    new SizeF(graphics.VisibleClipBounds.Width, graphics.VisibleClipBounds.Height / 2));
                var dv = new StringFormat()
                {
                    Alignment = StringAlignment.Near,
                    LineAlignment = StringAlignment.Center,
                    FormatFlags = StringFormatFlags.NoWrap
                };
                graphics.DrawString("AaBbCcDdEeFfGgHhIiJjKkLlMmNnOoPp", font, brush, rect, dv);

                // Shifts the same-size rectangle down by its height, into the lower half, where
                // the name sits at the bottom edge.
                rect = new RectangleF(new PointF(rect.X, rect.Height), rect.Size);

                var size2 = graphics.MeasureString(style.Name, smallFont);
                // A name wider than the area is left-aligned so its beginning stays visible,
                // rather than being centred and cut on both sides.
                var direction = size2.Width > rect.Width ? StringAlignment.Near : StringAlignment.Center;
                var dv2 = new StringFormat()
                {
                    Alignment = direction,
                    LineAlignment = StringAlignment.Far,
                    FormatFlags = StringFormatFlags.NoWrap
                };

                graphics.DrawString(style.Name, smallFont, Brushes.Black, rect, dv2);

                // Pictures are keyed by style name, so a set with two styles of the same name
                // throws here.
                images.Add(style.Name, ImageHelper.GetImage(image));

                count++;
            }

            return images;
        }

        private RectangleF DrawSymbol(Graphics g, FontSet.ListStyle listStyle, char[] numberChars, Font font, Color fontColor, float fontSize)
        {
            var symbol = string.Empty;
            var font2 = font;
            if (listStyle.IsOrdered)
            {
                symbol =
                    string.Format(
                        listStyle.NumberFormat.Replace("%1", "{0}").Replace("%2", "{1}").Replace("%3", "{2}"),
                        numberChars[0], listStyle.Level > 1 ? new string(numberChars[1], 1) : string.Empty,
                        listStyle.Level > 2 ? new string(numberChars[2], 1) : string.Empty);

                if (listStyle.FontSize != 0)
                {
                    var style3 = FontStyle.Regular;
                    if (font2.Bold)
                        style3 |= FontStyle.Bold;
                    if (font2.Italic)
                        style3 |= FontStyle.Italic;
                }
            }

            return new RectangleF();
        }

        /// <summary>
        /// Maps a numbering type to the first symbol of that sequence; any type not listed here
        /// falls back to '1'.
        /// </summary>
        private char GetNumberChar(FontSet.NumberType numberType)
        {
            switch (numberType)
            {
                case FontSet.NumberType.Number:
                    return '1';

                case FontSet.NumberType.Letter:
                    return 'A';
                case FontSet.NumberType.LetterLowercase:
                    return 'a';

                case FontSet.NumberType.Roman:
                    return 'I';
                case FontSet.NumberType.RomanLowercase:
                    return 'i';
            }

            return '1';
        }
    }
}
