/*
 * Error code strings that the provider compares against server replies with exact, case-sensitive
 * matching.
 */
namespace TorlaRio.Licenses.LicProtector
{
    internal class ErrorCodes
    {
        public const string NotAuthorized = "NotAuthorized";
        public const string NoMoreTrialsAvailable = "NoMoreTrialsAvailable";
        public const string NoLicenceCanTrial = "NoLicenceCanTrial";
        public const string NoLicense = "NoLicense";
        public const string MaximumSystemsReached = "MaximumSystemsReached";
        public const string ConnectionError = "ConnectionError";
        public const string ConnectionFailed = "ConnectionFailed";
    }
}
