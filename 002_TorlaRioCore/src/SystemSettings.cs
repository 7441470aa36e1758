using System;
using System.Collections.Generic;

namespace TorlaRio.Core
{
    /// <summary>
    /// Manages system-wide operations, such as system versions and custom settings.
    /// </summary>
    public class SystemSettings
    {
        /// <summary>
        /// Version 2013 of the system.
        /// </summary>
        public const string Version2013 = "2013";

        /// <summary>
        /// The version of the system.
        /// </summary>
        public const string Version = "2020";

        private Dictionary<string, string> _settingsMap = new Dictionary<string, string>();
        private static SystemSettings _instance;

        /// <summary>
        /// Gets the singleton instance.
        /// </summary>
        /// <value>
        /// The singleton instance.
        /// </value>
        public static SystemSettings Instance
        {
            get
            {
                // Created on first access; every later caller shares this same object and its
                // settings.
                if (_instance == null) _instance = new SystemSettings();
                return _instance;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="SystemSettings"/> is instantiated.
        /// </summary>
        /// <value>
        ///   <c>true</c> if instantiated; otherwise, <c>false</c>.
        /// </value>
        public bool Instantiated { get; set; }

        /**
         * To make sure the singleton is created once.
         */
        private SystemSettings()
        {
        }

        /// <summary>
        /// Adds the setting.
        /// </summary>
        /// <param name="settingName">Name of the setting.</param>
        /// <param name="value">The value.</param>
        public void AddSetting(string settingName, string value)
        {
            // Overwrites an existing name instead of calling Add, which would throw on a duplicate
            // key. Names are matched case-sensitively, and a null name throws.
            if (_settingsMap.ContainsKey(settingName)) _settingsMap[settingName] = value;
            else _settingsMap.Add(settingName, value);
        }

        /// <summary>
        /// Gets the setting.
        /// </summary>
        /// <param name="settingName">Name of the setting.</param>
        /// <returns></returns>
        public string GetSetting(string settingName)
        {
            // A missing name gives null rather than a KeyNotFoundException from the indexer.
            if (_settingsMap.ContainsKey(settingName)) return _settingsMap[settingName];
            return null;
        }

        /// <summary>
        /// Gets the setting flag.
        /// </summary>
        /// <param name="settingName">Name of the setting.</param>
        /// <returns></returns>
        public bool GetSettingFlag(string settingName)
        {
            // Only "true" in any letter case counts as set; a missing setting (null), "1", "yes"
            // or " true" with padding all give false.
            if (string.Equals("true", GetSetting(settingName), StringComparison.InvariantCultureIgnoreCase)) return true;
            return false;
        }
    }
}
