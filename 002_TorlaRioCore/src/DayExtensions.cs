/*
 * Adds a DaySpan to a DateTime according to its unit. Days and weeks go through AddDays, with a
 * week counted as seven days. Months and years use calendar arithmetic, so January 31 plus one
 * month gives February 28 or 29. Negative values subtract.
 */
using System;

namespace TorlaRio.Core {
    public static class DayExtensions {
        public static DateTime AddSpan(this DateTime what, DaySpan period) {
            switch (period.Unit) {
                case DayUnit.Day:
                    return what.AddDays(period.Value);
                case DayUnit.Week:
                    return what.AddDays(period.Value * 7);
                case DayUnit.Month:
                    return what.AddMonths(period.Value);
                case DayUnit.Year:
                    return what.AddYears(period.Value);
                default:
                    // Reached only for a DayUnit value outside the four handled cases, such as an
                    // integer cast to the enum.
                    throw new NotImplementedException("Unsupported DayUnit:" + period.Unit.ToString());
            }
        }
    }
}
