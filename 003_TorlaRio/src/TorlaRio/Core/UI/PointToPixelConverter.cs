/*
 * Maps a FontSet.PointType line width to a whole number of pixels. The three smallest widths and
 * any unlisted member give 1, larger widths scale down, and a null or non-PointType input makes
 * the unboxing cast throw, which is caught and gives Binding.DoNothing.
 */
using System;
using System.Windows;
using System.Windows.Data;
using TorlaRio.FSPro.Store;

namespace TorlaRio.Core.UI
{
    public class PointToPixelConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {

                FontSet.PointType pointType = (FontSet.PointType)value;
                switch (pointType)
                {
                    case FontSet.PointType.Pt1:
                    case FontSet.PointType.Pt1_1_2:
                    case FontSet.PointType.Pt2_1_4:
                        // Pt1, Pt1_1_2 and Pt2_1_4 share the one-pixel minimum. Results come back
                        // as boxed ints, so the bound target property must accept an int or
                        // convert one.
                        return 1;
                    // From 3 points upward the factor is about two thirds, e.g. 6 points gives 4
                    // pixels.
                    case FontSet.PointType.Pt3:
                        return 2;
                    case FontSet.PointType.Pt4_1_2:
                        return 3;
                    case FontSet.PointType.Pt6:
                        return 4;
                    default:
                        // Any PointType member without its own case is drawn one pixel wide.
                        return 1;
                }
            }
            catch
            {
                return Binding.DoNothing;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
