/*
 * Plain holder of a non-nullable expiry date and a company name.
 */
using System;

namespace TorlaRio.Licenses.Models
{
    public class LicenseInformation
    {
        public DateTime ExpiryDate { get; set; }
        public string CompanyName { get; set; }
    }
}
