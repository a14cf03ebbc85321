/*
 * Decides whether a server's agent is still delivering monitoring data and records a
 * not-responding problem when it stops. CheckStatusAsync reads the total monitoring info. If the
 * server has no entry, an error is raised only when absence is seen on two passes more than Delay
 * ms apart. If it has an entry, a raised error is released once newer data arrives, and data older
 * than Delay raises one. Every pass ends by handing this object to Server for the server-level
 * checks.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MiroNex.Common;
using MiroNex.Settings;

namespace MiroNex.ProblemsDetector
{
    internal class ComputerProblemInfo : ProblemInfo
    {
        private readonly IMonitoringStructureProvider _monitoringStructureProvider;
        private readonly IProblemsProvider _problemsProvider;
        private readonly ITotalMonitoringInfoProvider _totalMonitoringInfoProvider;

        public Guid ServerId { get; }
        public ServerProblemInfo Server { get; }

		/// <summary>
		/// Static, and shared with CameraProblemInfo and ArchiveProblemInfo, whose delays add 3000
		/// ms to it; e.g. a 10000 ms push period gives 10500 ms here.
		/// </summary>
		public static readonly int Delay = MonitoringGlobals.MaxAgentPushPeriodMs + 500;

		/// <summary>
		/// Time of the last pass that found no entry for this server; DateTime.MaxValue means the
		/// server was present on the previous pass.
		/// </summary>
		private DateTime _lastEmptyDateTime = DateTime.MaxValue;
        
        public ComputerProblemInfo(ServerProblemInfo server,
            Guid serverId,
            IMonitoringStructureProvider monitoringStructureProvider,
            IProblemsProvider problemsProvider,
            ITotalMonitoringInfoProvider totalMonitoringInfoProvider)
        {
            Server = server;
            ServerId = serverId;
            _monitoringStructureProvider = monitoringStructureProvider;
            _problemsProvider = problemsProvider;
            _totalMonitoringInfoProvider = totalMonitoringInfoProvider;
        }

        public async Task CheckStatusAsync()
        {
            var monitoringInfo = _totalMonitoringInfoProvider.GetTotalMonitoringInfo();
            // Also true when Servers is empty, so no data at all counts as absence.
            if (monitoringInfo.Servers.All(a => a.ServerId != ServerId))
            {
                var timeDiff = _lastEmptyDateTime.GetMillisecondsTo(DateTime.Now);
                // The first absent pass only logs and stamps the time; a following absent pass
                // raises the error when more than Delay ms have passed since that stamp.
                if (_lastEmptyDateTime != DateTime.MaxValue && timeDiff > Delay)
                {
                    if (!IsErrorStatus)
                        await GenerateMonitoringErrorAsync();
                }
                else
                    MonitoringLogger.ProblemsLogger.Info($"UNKNOWN MONITORING STATUS: {ServerId}");

                // Restamped on every absent pass, so the gap is always measured from the previous
                // absent pass.
                _lastEmptyDateTime = DateTime.Now;
            }
            else
            {
                _lastEmptyDateTime = DateTime.MaxValue;
                Init();

                var lastTimeMonitoringCame = monitoringInfo.Servers
                    .First(a => a.ServerId == ServerId).LocalTime;

                var timeDiff = lastTimeMonitoringCame.GetMillisecondsTo(DateTime.Now);

                // Data stamped after the error status was last updated means the agent is
                // delivering again.
                if (IsErrorStatus && LastUpdatedStatusLocalTime < lastTimeMonitoringCame)
                {
                    MonitoringLogger.ProblemsLogger.Info($"Release COMPUTER Error : {ServerId}");
                    UpdateErrorStatus(false);
                }
                else if (timeDiff > Delay && !IsErrorStatus)
                    await GenerateMonitoringErrorAsync();
            }
            
            await CheckServerProblemsAsync();
        }

        private async Task GenerateMonitoringErrorAsync()
        {
            var oldMonitoringInfo = _totalMonitoringInfoProvider.GetTotalMonitoringInfo().Servers
                .FirstOrDefault(a => a.ServerId == ServerId);

            // The stored entry, when present, loses its computer and server info and is saved
            // back, so the monitoring data no longer carries the last values.
            if (oldMonitoringInfo != null)
            {
                oldMonitoringInfo.ComputerInfo = null;
                oldMonitoringInfo.ServerInfo = null;
                _totalMonitoringInfoProvider.SaveServerMonitoringInfo(oldMonitoringInfo);
            }

            UpdateErrorStatus(true);

            var serverName = _monitoringStructureProvider.GetServerNameById(ServerId);
            var serverIp = _monitoringStructureProvider.GetServerIpById(ServerId);
            MonitoringLogger.ProblemsLogger.Info($"Generate COMPUTER Error \n\tServerId = {ServerId}, \n\tserverName = {serverName}, \n\tserverIp = {serverIp}");

            var notLocalizedArgs = new object[] { serverName, serverIp };
            // Description arguments are the server name, then the IP; the camera id is Guid.Empty.
            var problem = new Problem(ProblemIdentifiers.ComputerNotResponsingId, notLocalizedArgs, ServerId, DateTime.UtcNow, Guid.NewGuid(), Guid.Empty);
            await _problemsProvider.SaveProblemAsync(problem);
        }

        private async Task CheckServerProblemsAsync()
        {
            await Server.CheckServerProblemsAsync(this);
        }
    }
}
