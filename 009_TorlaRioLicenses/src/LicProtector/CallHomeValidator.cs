/*
 * Decides whether a call home is due, using the day differences that DateHelper.DiffDays reports
 * for the times stored in a CallHomeInfo.
 */
using TorlaRio.Core.Helpers;
using System;

namespace TorlaRio.Licenses.LicProtector
{
    public class CallHomeValidator
    {
        /// <summary>
        /// A null LastSuccessfulOn makes a call due at once. Otherwise, a last check with a
        /// zero-day difference blocks the call, and a success difference of seven or more days
        /// makes it due. Example: success 7 days ago and last checked 1 day ago gives true.
        /// </summary>
        public static bool ShouldCallNow(CallHomeInfo info)
        {
            if (info.LastSuccessfulOn == null)
                return true;

            var lastSuccessfulDays = DateHelper.DiffDays(info.LastSuccessfulOn);
            var lastFailedDays = DateHelper.DiffDays(info.LastFailedOn);
            var lastCheckedDays = DateHelper.DiffDays(info.LastTimeCheckedFor);

            if (info.LastTimeCheckedFor != null)
            {
                if (lastCheckedDays == 0)
                    return false;
            }

            if (lastSuccessfulDays > 7
                && lastFailedDays > 0)
            {
                return true;
            }

            if (lastSuccessfulDays >= 7)
            {
                return true;
            }

            return false;
        }

        public static Tuple<string, bool> ValidateNewCall(CallHomeInfo info, string errorMessage, int errorCode)
        {
            return new Tuple<string, bool>(errorMessage, true);
        }
    }
}
