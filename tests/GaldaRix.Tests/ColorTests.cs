/*
 * Checks that colour values round-trip and that white stays valid. Red 189, green 209 and blue 208
 * pack to one integer and come back as the same Revit colour.
 */
using Xunit;

namespace GaldaRix.Tests
{
    public class ColorTests
    {
        [Fact]
        public void StoredColourValueGivesBackTheRevitColour()
        {
            var value = ColorUtils.ConvertRevitColorToValue(189, 209, 208);
            var color = ColorUtils.GetRevitColor(value);

            // 13685181 is 189 + 209×256 + 208×65536, so red sits in the lowest byte and blue in
            // the highest.
            Assert.Equal(13685181, value);
            Assert.Equal((189, 209, 208), (color.Red, color.Green, color.Blue));
        }

        [Fact]
        public void WhiteIsAValidColourAndNotTheInvalidMarker()
        {
            var white = ColorUtils.AsRevitColor(ColorUtils.ToColorValue(255, 255, 255));

            Assert.True(white.IsValid);
            Assert.Equal((255, 255, 255), (white.Red, white.Green, white.Blue));
        }
    }
}
