/*
 * Holds the persisted settings: the language, the e-mail settings and the monitored systems.
 * SettingsProvider creates this object, serializes it to the settings file and reads it back. The
 * Save methods only replace the stored reference in memory, and writing the file is left to
 * SettingsProvider.
 */
using System;
using System.Collections.Generic;

namespace MiroNex.Settings
{
    [Serializable]
    class Settings
    {
        private string _language;
        private EmailSettings _emailSettings;
        private List<MonitoringStructureInfo> _monitoringServersInfo;

        public Settings(EmailSettings emailSettings, List<MonitoringStructureInfo> monitoringServersInfo, string language)
        {
            _emailSettings = emailSettings;
            _monitoringServersInfo = monitoringServersInfo;
            _language = language;
        }

        public string Language
        {
            get => _language;
        }

        public List<MonitoringStructureInfo> MonitoringServersInfo
        {
            get => _monitoringServersInfo;
        }

        public EmailSettings EmailSettings
        {
            get => _emailSettings;
        }

        public void SaveEmailSettings(EmailSettings emailSettings)
        {
            _emailSettings = emailSettings;
        }

        /// <summary>
        /// Stores the list itself, so later changes to that list show up here; SettingsProvider
        /// passes a copy.
        /// </summary>
        public void SaveMonitoringServersInfo(List<MonitoringStructureInfo> monitoringServersInfo)
        {
            _monitoringServersInfo = monitoringServersInfo;
        }

        public void SaveLanguage(string language)
        {
            _language = language;
        }
    }
}
