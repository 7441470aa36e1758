/*
 * Plain data holder of nullable timestamps, a failure count and a failure reason;
 * CallHomeValidator reads its last-successful, last-failed and last-checked times.
 */
using System;

namespace TorlaRio.Licenses.LicProtector
{
    public class CallHomeInfo
    {
        public DateTime? ActivatedOn { get; set; }
        public DateTime? ExpireOn { get; set; }
        public DateTime? LastSuccessfulOn { get; set; }
        public DateTime? LastFailedOn { get; set; }
        public DateTime? LastTimeCheckedFor { get; set; }
        public int NumOfFailedAttemts { get; set; }
        public string LastFailedReason { get; set; }
    }
}
