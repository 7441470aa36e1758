using System.Collections.Generic;
using System.Drawing;
using TorlaRio.FSPro.Converters;
using TorlaRio.FSPro.Store;
using TorlaRio.FSPro.UI.Admin;
using Xunit;

namespace TorlaRio.Tests.FSProUI
{
    /// <summary>
    /// The rules under the style-set and title-numbering windows that run without WPF.
    /// </summary>
    public class StyleAdminRulesTests
    {
        private static FontSet.Style NewStyle(string name)
        {
            return new FontSet.Style { Name = name, Font = new FontSet.FontData { Name = "Arial", Size = 11 } };
        }

        [Fact]
        public void MultiStyleEditColoursLinesOnlyAndListsOnlyInColourAndSize()
        {
            var blockLine = NewStyle("Block Line");
            var continued = NewStyle("Continued Block Line");
            var text = NewStyle("Block Text");
            var bullet = NewStyle("Bullet Text 1");
            bullet.ListStyle = new FontSet.ListStyle { FontSize = 9 };
            var set = new FontSet();
            set.Styles.AddRange(new FontSet.StyleBase[] { blockLine, continued, text, bullet });
            var parameters = new MultiStyleEditParameters { FontSet = set, FontColor = Color.Red, FontFamily = "Verdana", FontSize = 14 };

            new MultiStyleEditController().ChangeSelected(parameters,
                new HashSet<string> { "Block Line", MultiStyleEditController.Bullet1Name });

            // A separator line takes the colour on its top border, and so does its continuation;
            // neither takes the font.
            Assert.Equal(Color.Red, blockLine.TopBorder.Color);
            Assert.Equal(Color.Red, continued.TopBorder.Color);
            Assert.Equal("Arial", blockLine.Font.Name);
            Assert.Equal("Arial", continued.Font.Name);
            // An unselected style is left as it was.
            Assert.Equal("Arial", text.Font.Name);
            Assert.Equal(11, text.Font.Size);
            // The bullet level changes the list's own colour and size, not the style's font.
            Assert.True(bullet.ListStyle.ListFontColor.UseCustomColor);
            Assert.Equal(Color.Red, bullet.ListStyle.ListFontColor.FontColor);
            Assert.Equal(14, bullet.ListStyle.FontSize);
            Assert.Equal("Arial", bullet.Font.Name);
        }

        [Fact]
        public void TitleNumbersAreWrittenAsRomanNumeralsAndRepeatedLetters()
        {
            Assert.Equal("XIV", NumberStyleConverter.ToRomanNumeral(14));
            Assert.Equal("MCMXCIX", NumberStyleConverter.ToRomanNumeral(1999));
            Assert.Equal("z", NumberStyleConverter.GetLetterNumber(26));
            Assert.Equal("bb", NumberStyleConverter.GetLetterNumber(28));
            Assert.Equal(string.Empty, NumberStyleConverter.GetLetterNumber(0));
        }
    }
}
