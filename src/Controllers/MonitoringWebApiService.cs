/*
 * Exposes the monitoring web API as a thin layer over five injected providers: authentication,
 * monitoring structure, settings, collected workstation info and stored problems. Most methods
 * pass their arguments straight through and keep no state of their own. The one method with its
 * own logic builds the browser's problem list. It decodes a JSON filter, fetches matching
 * problems, and turns each one into a display row with a localized text, a server name and a
 * formatted local time.
 */
using MiroNex.Common;
using MiroNex.ProblemsDetector;
using MiroNex.Settings;
using MiroNex.WebJson;
using Newtonsoft.Json;

namespace MiroNex.Controllers
{
    internal class MonitoringWebApiService : IMonitoringWebApiService
    {
        private readonly IMonitoringStructureProvider _monitoringStructureProvider;
        private readonly IProblemsProvider _problemsProvider;
        private readonly ISettingsProvider _settingsProvider;
        private readonly ITotalMonitoringInfoProvider _totalMonitoringInfoProvider;
        private readonly IAuthProvider _authProvider;

        public MonitoringWebApiService(IMonitoringStructureProvider monitoringStructureProvider, IProblemsProvider problemsProvider,
            ISettingsProvider settingsProvider, ITotalMonitoringInfoProvider totalMonitoringInfoProvider, IAuthProvider authProvider)
        {
            _settingsProvider = settingsProvider;
            _totalMonitoringInfoProvider = totalMonitoringInfoProvider;
            _authProvider = authProvider;
            _monitoringStructureProvider = monitoringStructureProvider;
            _problemsProvider = problemsProvider;
        }

        /// <summary>
        /// Returns exactly what the auth provider's user check returns; debugInfo is only forwarded
        /// to that check.
        /// </summary>
        public bool CheckAuthInfo(string login, string pass, string debugInfo)
        {
            if (!_authProvider.IsUserExists(login, pass, debugInfo))
                return false;

            return true;
        }

        public void DetachServer(Guid serverId)
        {
            _monitoringStructureProvider.DetachServer(serverId);
        }

        public void ChangeLanguage(string newLanguage)
        {
            _settingsProvider.SetLanguage(newLanguage);
        }

        public string GetLanguage()
        {
            return _settingsProvider.GetLanguage();
        }

        public void SaveMonitoringInfo(WorkstationInfo monitoringInfo)
        {
            _totalMonitoringInfoProvider.SaveServerMonitoringInfo(monitoringInfo);
        }
        
        public TotalMonitoringInfo GetAllInfo()
        {
            return _totalMonitoringInfoProvider.GetTotalMonitoringInfo();
        }

        public void SaveMonitoringServers(MonitoringStructureInfo monitoringStructureInfo)
        {
            _monitoringStructureProvider.SaveMonitoringServers(monitoringStructureInfo);
        }

        public EmailSettings GetEmailSettings()
        {
            return _settingsProvider.GetEmailSettings();
        }

        public void SetEmailSettings(EmailSettings emailSettings)
        {
            _settingsProvider.SetEmailSettings(emailSettings);
        }

        public void SetAuth(string newLogin, string newPass)
        {
            _authProvider.SaveAuthInfo(newLogin, newPass);
        }

        /// <summary>
        /// The JSON must decode to a ProblemFilterInfo, whose LanguageLocale picks the description
        /// language for every row.
        /// </summary>
        public async Task<List<BrowserProblems>> GetWithFilterBrowserProblemsAsync(string jsonData)
        {
            var filter = JsonConvert.DeserializeObject<ProblemFilterInfo>(jsonData);
            var problems = await _problemsProvider.GetFilteredProblems(filter);
            // This ascending sort by TimeUtc only fixes the order in which rows are built; the
            // sort at the end decides the returned order.
            problems = problems.OrderBy(problem => problem.TimeUtc).ToList();

            var allBrowserNotification = new List<BrowserProblems>();

            foreach (var problem in problems)
            {
                // The localized description is followed by a tab character, which stays in the row
                // text.
                var result = $"{problem.GetLocalizedDescription(filter.LanguageLocale)}\t";
                var serverName = _monitoringStructureProvider.GetServerNameById(problem.ServerId);

                // The UTC time is converted to the machine's local zone before formatting, so
                // 12:00:05 UTC shows as "…12:00:05" plus three hours on a UTC+3 machine, i.e.
                // 15:00:05; the raw TimeUtc is passed along for sorting.
                allBrowserNotification.Add(new BrowserProblems(problem.Id, result, problem.TimeUtc.ToLocalTime().ToString("dd.MM.yyyy HH:mm:ss"), serverName, problem.AutoIncId, problem.TimeUtc));
            }

            // Returned order is highest Index first, and among equal Index values the newest
            // TimeUtc first.
            allBrowserNotification = allBrowserNotification
                .OrderByDescending(notification => notification.Index)
                .ThenByDescending(notification => notification.TimeUtc)
                .ToList();

            return allBrowserNotification;
        }
    }
}
