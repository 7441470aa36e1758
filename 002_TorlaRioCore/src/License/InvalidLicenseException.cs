/*
 * Exception whose message is the license failure reason.
 */
using System;

namespace TorlaRio.Core.License
{
    public class InvalidLicenseException : Exception
    {
        public InvalidLicenseException(string reason)
            : base(reason)
        {
        }
    }
}
