/*
 * Contract for stored settings: the interface language, the e-mail settings and the list of
 * monitoring structures, each read and written through its own pair of methods.
 */
using System.Collections.Generic;

namespace MiroNex.Settings
{
    public interface ISettingsProvider
    {
        string GetLanguage();
        void SetLanguage(string newLanguage);
        EmailSettings GetEmailSettings();
        void SetEmailSettings(EmailSettings emailSettings);
        void SaveMonitoringServers(List<MonitoringStructureInfo> monitoringStructure);
        List<MonitoringStructureInfo> GetMonitoringStructureInfos();
    }
}
