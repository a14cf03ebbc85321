/*
 * Serves a POST endpoint that returns the monitoring snapshot narrowed to the requested servers
 * and channels. Credentials come from the query string and the filter lists from the JSON body.
 * The GetAllMonitoringInfo permission is checked before any data is read, and exceptions are
 * logged and rethrown.
 */
using MiroNex.WebJson;
using Microsoft.AspNetCore.Mvc;
using static MiroNex.MonitoringLogger;

namespace MiroNex.Controllers.FilteredInfo
{
    /// <summary>
    /// A null list leaves that dimension unfiltered, while an empty array matches nothing.
    /// </summary>
    public record FilteredInfoRequestParams
    {
        public Guid[]? AvailableServers { get; init; }
        public Guid[]? AvailableChannels { get; init; }
    }

    [Route("api/GetFilteredInfo")]
    [ApiController]
    public class FilteredInfoController : ControllerBase
    {
        private readonly IMonitoringWebApiService _monitoringWebApiService;

        public FilteredInfoController(IMonitoringWebApiService monitoringWebApiService)
        {
            _monitoringWebApiService = monitoringWebApiService;
        }

        [HttpPost]
        public async Task<IActionResult> GetFilteredInfo(string login, string pass, [FromBody] FilteredInfoRequestParams filteredInfoRequestParams)
        {
            try
            {
                if (!_monitoringWebApiService.CheckAuthInfo(login, pass, "GetAllMonitoringInfo"))
                    return Unauthorized();

                var allMonitoringInfo = GetFilteredMonitoringInfo(filteredInfoRequestParams);
                return Ok(allMonitoringInfo);
            }
            catch (Exception ex)
            {
                ErrorLogger.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// If both lists are null, the snapshot is returned as is. Servers are kept by ServerId,
        /// and IntersectBy yields distinct keys, so repeated ids collapse. Channel filtering
        /// replaces camera lists on the server objects themselves, and results holds those same
        /// objects, so the change shows in the response.
        /// </summary>
        private TotalMonitoringInfo GetFilteredMonitoringInfo(FilteredInfoRequestParams filteredInfoRequestParams)
        {
            var allInfo = _monitoringWebApiService.GetAllInfo();

            if ((filteredInfoRequestParams.AvailableServers == null) && (filteredInfoRequestParams.AvailableChannels == null))
                return allInfo;

            var newServers = filteredInfoRequestParams.AvailableServers != null
                ? allInfo.Servers.IntersectBy(
                    filteredInfoRequestParams.AvailableServers,
                    static server => server.ServerId).ToList()
                : allInfo.Servers;

            var results = new TotalMonitoringInfo(newServers);

            if (filteredInfoRequestParams.AvailableChannels == null)
                return results;

            var availableChannels = filteredInfoRequestParams.AvailableChannels;

            // Iterates every server, including ones the server filter dropped.
            foreach (var server in allInfo.Servers)
            {
                // A null ServerInfo is skipped, while Cameras on the server itself is filtered
                // unconditionally.
                if (server.ServerInfo != null)
                    server.ServerInfo.Cameras = server.ServerInfo.Cameras.IntersectBy(
                        availableChannels,
                        static channel => channel.Id).ToList();
                server.Cameras = server.Cameras.IntersectBy(
                    availableChannels,
                    static channel => channel.Id).ToList();
            }

            return results;
        }
    }
}
