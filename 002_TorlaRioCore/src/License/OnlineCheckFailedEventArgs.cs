using System;

namespace TorlaRio.Core.License
{
    /// <summary>
    /// Raised when an online license check fails.
    /// </summary>
    public class OnlineCheckFailedEventArgs : EventArgs
    {
        public string ErrorMessage { get; set; }

        //Critical to abort current session
        public bool IsCritical { get; set; }
    }
}
