/*
 * Declares the operations for requesting a license, a password reset or a trial by email, plus a
 * settable flag recording whether a trial was requested.
 */
using System.Collections.Generic;

namespace TorlaRio.Core.UI.Dialogs
{
    public interface ICloudLicenseHandler
    {
        Error RequestLicense(string email, string password);
        KeyValuePair<string, bool> RequestPasswordReset(string email);
        KeyValuePair<string, bool> RequestTrial(string email, string firstName, string lastName);
        bool TrialRequested { get; set; }
    }
}
