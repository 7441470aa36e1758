/*
 * Holds the choices for building a technical issue report: which logs, configuration data, system
 * information and current file to include, plus a free-text number and comments. Each property
 * setter stores its value and then raises PropertyChanged with the property's name, so any bound
 * view sees the new value when it re-reads it. The only shared state is the backing fields and the
 * single event, and no call order is required.
 */
using System.ComponentModel;

namespace TorlaRio.Core {
    public class LogTechIssueSettings : INotifyPropertyChanged
    {
        #region Properties

        /// <summary>
        /// Defaults to true, so a new instance includes the latest log until a caller turns it off.
        /// </summary>
        private bool _includeLatestLog = true;
        public bool IncludeLatestLog
        {
            get { return _includeLatestLog; }
            set
            {
                _includeLatestLog = value;
                // Raised on every assignment, even when the value is unchanged. The literal name
                // must match the property exactly, or listeners that bind by name will not
                // refresh. The null-conditional call makes setting a no-op for notification when
                // nothing is subscribed.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IncludeLatestLog"));
            }
        }
        /// <summary>
        /// The three log flags are independent. Setting one never clears the others, so
        /// IncludeLatestLog, Include10LatestLogs and IncludeAllLogs can all be true at once, and
        /// any precedence is left to the code that reads them.
        /// </summary>
        private bool _include10LatestLogs = false;

        public bool Include10LatestLogs
        {
            get { return _include10LatestLogs; }
            set
            {
                _include10LatestLogs = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Include10LatestLogs"));
            }
        }

        private bool _includeAllLogs = false;

        public bool IncludeAllLogs
        {
            get { return _includeAllLogs; }
            set
            {
                _includeAllLogs = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IncludeAllLogs"));
            }
        }

        private bool _includeUserConfigurationData = false;

        public bool IncludeUserConfigurationData
        {
            get { return _includeUserConfigurationData; }
            set
            {
                _includeUserConfigurationData = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IncludeUserConfigurationData"));
            }
        }

        private bool _includeSystemConfigurationData = false;

        public bool IncludeSystemConfigurationData
        {
            get { return _includeSystemConfigurationData; }
            set
            {
                _includeSystemConfigurationData = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IncludeSystemConfigurationData"));
            }
        }

        /// <summary>
        /// Along with IncludeLatestLog and HasTicketNumber, one of the three flags that start as
        /// true. All the other flags start as false.
        /// </summary>
        private bool _includeSystemInfo = true;

        public bool IncludeSystemInfo
        {
            get { return _includeSystemInfo; }
            set
            {
                _includeSystemInfo = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IncludeSystemInfo"));
            }
        }

        private bool _extendedConfigurationReport = false;

        public bool ExtendedConfigurationReport
        {
            get { return _extendedConfigurationReport; }
            set
            {
                _extendedConfigurationReport = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ExtendedConfigurationReport"));
            }
        }

        private bool _includeReusableItemsFromRibbon = false;

        public bool IncludeReusableItemsFromRibbon
        {
            get { return _includeReusableItemsFromRibbon; }
            set
            {
                _includeReusableItemsFromRibbon = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IncludeReusableItemsFromRibbon"));
            }
        }

        private bool _copyCurrentFile = false;

        public bool CopyCurrentFile
        {
            get { return _copyCurrentFile; }
            set
            {
                _copyCurrentFile = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CopyCurrentFile"));
            }
        }

        /// <summary>
        /// Starts true while TicketNumber starts null. Neither setter touches the other, so a
        /// reader should not assume a non-null number whenever this flag is true.
        /// </summary>
        private bool _hasTicketNumber = true;

        public bool HasTicketNumber
        {
            get { return _hasTicketNumber; }
            set
            {
                _hasTicketNumber = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("HasTicketNumber"));
            }
        }

        private string _ticketNumber;

        public string TicketNumber
        {
            get { return _ticketNumber; }
            set
            {
                _ticketNumber = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("TicketNumber"));
            }
        }

        /// <summary>
        /// Null until assigned. The setter stores the text as given, without trimming or checking
        /// it.
        /// </summary>
        private string _comments;

        public string Comments
        {
            get { return _comments; }
            set
            {
                _comments = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Comments"));
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// The single event shared by every property. Handlers receive this instance as the sender
        /// and the changed property's name in the event arguments.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
