using System;

namespace TorlaRio.Core.Helpers
{
	public static class DateHelper
	{
		/// <summary>
		/// Whole calendar days from the date to today; a missing date counts as long ago.
		/// </summary>
		public static int DiffDays(DateTime? date)
		{
			return (int)(DateTime.Today - (date ?? DateTime.MinValue).Date).TotalDays;
		}
	}
}
