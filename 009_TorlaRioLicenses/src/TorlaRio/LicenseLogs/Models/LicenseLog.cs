/*
 * Serializable license record holding a serial number, keys, dates, a day count and the registered
 * customer. ExpiresOn is a DateTime that defaults to DateTime.MinValue when unset, while
 * LastActivationDate travels as a plain string.
 */
using System;
using System.Runtime.Serialization;

namespace TorlaRio.LicenseLogs.Models
{
    [DataContract]
    public class LicenseLog
    {
        [DataMember]
        public string SerialNumber { get; set; }

        [DataMember]
        public string Keys { get; set; }

        [DataMember]
        public DateTime ExpiresOn { get; set; }

        [DataMember]
        public string LastActivationDate { get; set; }

        [DataMember]
        public int NoOfDays { get; set; }

        [DataMember]
        public string RegisteredEmail { get; set; }

        [DataMember]
        public string RegisteredCustomerName { get; set; }
    }
}
