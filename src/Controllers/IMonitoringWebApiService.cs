/*
 * Contract for the operations behind the web API: checking a login and password, detaching a
 * server, reading and changing the language, e-mail settings and credentials, storing an agent's
 * pushed state, saving the server structure and reading problems through a JSON filter string.
 */
using MiroNex.Settings;
using MiroNex.WebJson;

namespace MiroNex.Controllers
{
    public interface IMonitoringWebApiService
    {
        bool CheckAuthInfo(string login, string pass, string debugInfo);
        void DetachServer(Guid serverId);
        void ChangeLanguage(string newLanguage);
        string GetLanguage();
        void SaveMonitoringInfo(WorkstationInfo monitoringInfo);
        TotalMonitoringInfo GetAllInfo();
        void SaveMonitoringServers(MonitoringStructureInfo monitoringStructureInfo);
        EmailSettings GetEmailSettings();
        void SetEmailSettings(EmailSettings emailSettings);
        void SetAuth(string newLogin, string newPass);
        Task<List<BrowserProblems>> GetWithFilterBrowserProblemsAsync(string jsonData);
    }
}
