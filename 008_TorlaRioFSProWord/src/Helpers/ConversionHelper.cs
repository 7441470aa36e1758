using System;

namespace TorlaRio.FSPro.Word.Helpers
{
    /// <summary>
    /// Lengths to pixels at 96 pixels per inch, the resolution the published HTML assumes.
    /// </summary>
    public static class ConversionHelper
    {
        private const double PixelsPerInch = 96;
        private const double PointsPerInch = 72;

        public static double InchesToPixels(double inches, bool round)
        {
            var pixels = inches * PixelsPerInch;
            return round ? Math.Round(pixels) : pixels;
        }

        public static double PointsToPixels(double points, bool round)
        {
            return InchesToPixels(points / PointsPerInch, round);
        }
    }
}
