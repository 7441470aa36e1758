/*
 * Schedule period units, each tagged with a translation key for display.
 */
using TorlaRio.Core.I18n;

namespace TorlaRio.Core
{
	public enum DayUnit
	{
		[TKey("SchedTypeDay")]
		Day = 0,

		[TKey("SchedTypeWeek")]
		Week = 1,

		[TKey("SchedTypeMonth")]
		Month = 2,

		[TKey("SchedTypeYear")]
		Year = 3
	}
}
