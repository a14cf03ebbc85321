/*
 * Checks one server per call and raises a server-not-responding problem when its data stops
 * arriving. The server's entry is looked up in the collected monitoring info. Without ServerInfo a
 * problem may be saved; with it, any earlier server error is cleared and the camera checks, then
 * the five archive checks, run against that data. The inherited error flag keeps the problem from
 * being raised again on every cycle until data returns.
 */
using MiroNex.Common;
using MiroNex.Settings;
using MiroNex.WebJson;

namespace MiroNex.ProblemsDetector
{
    internal class ServerProblemInfo : ProblemInfo
    {
        private readonly IMonitoringStructureProvider _monitoringStructureProvider;
        private readonly IProblemsProvider _problemsProvider;
        private readonly ITotalMonitoringInfoProvider _totalMonitoringInfoProvider;
        /// <summary>
        /// Grace period before the server counts as silent, set to twice the longest agent push
        /// period.
        /// </summary>
        public readonly int Delay = MonitoringGlobals.MaxAgentPushPeriodMs * 2;

        public Guid ServerId { get; }
        public List<CameraProblemInfo> Cameras { get; }
        public List<ArchiveProblemInfo> ArchiveProblemInfos { get;  }

        public ServerProblemInfo(List<CameraProblemInfo> cameras, Guid serverId, IMonitoringStructureProvider monitoringStructureProvider, IProblemsProvider problemsProvider, ITotalMonitoringInfoProvider totalMonitoringInfoProvider)
        {
            _monitoringStructureProvider = monitoringStructureProvider;
            _problemsProvider = problemsProvider;
            _totalMonitoringInfoProvider = totalMonitoringInfoProvider;

            Cameras = cameras;
            ServerId = serverId;

            // One tracker per archive problem kind, always these five, checked in this order.
            ArchiveProblemInfos = new List<ArchiveProblemInfo>()
            {
                new (ArchiveProblemInfoType.ErrorAllDrives, monitoringStructureProvider, _problemsProvider),
                new (ArchiveProblemInfoType.ErrorDb, monitoringStructureProvider, _problemsProvider),
                new (ArchiveProblemInfoType.ErrorFrameSaving, monitoringStructureProvider, _problemsProvider),
                new (ArchiveProblemInfoType.ErrorFramesShrinked, monitoringStructureProvider, _problemsProvider),
                new (ArchiveProblemInfoType.BadSmartStatus, monitoringStructureProvider, _problemsProvider),
            };
        }

        public async Task CheckServerProblemsAsync(ComputerProblemInfo computerProblemInfo)
        {
            var monitoringInfo = _totalMonitoringInfoProvider.GetTotalMonitoringInfo();
            // The lookup uses the ComputerProblemInfo's id, while the unknown-server log line
            // prints this object's ServerId.
            var currentServer = monitoringInfo.Servers.FirstOrDefault(server => server.ServerId == computerProblemInfo.ServerId);

            if (currentServer == null)
            {
                MonitoringLogger.ProblemsLogger.Info($"UNKNOWN SERVER STATUS: {ServerId}");
                return;
            }
            
            if (currentServer.ServerInfo == null)
            {
                var timeDiffMs = computerProblemInfo.LastUpdatedStatusLocalTime.GetMillisecondsTo(DateTime.Now);
                // wasUpdated keeps the never-set MaxValue case out of the time test.
                bool wasUpdated = computerProblemInfo.LastUpdatedStatusLocalTime != DateTime.MaxValue;
                bool noErrorStatuses = !IsErrorStatus && !computerProblemInfo.IsErrorStatus;

                // Raised only when neither this server nor its computer is already in error, the
                // computer has a recorded status time, and more than Delay ms have passed. For
                // example, with a Delay of 10000 and a last update 12000 ms ago, the problem is
                // saved.
                if (noErrorStatuses && wasUpdated && timeDiffMs > Delay)
                    await GenerateServerErrorAsync(currentServer, ProblemIdentifiers.ServerNotResponsingId);
                
                return;
            }

            // Marks the server as known the first time its data arrives; later calls leave the
            // time alone.
            Init();

            // Data is back, so a pending not-responding error is released and logged before the
            // detailed checks.
            if (IsErrorStatus)
            {
                MonitoringLogger.ProblemsLogger.Info($"Release SERVER Error : {currentServer.ServerId}");
                UpdateErrorStatus(false);
            }

            await CheckCameraProblemsAsync(this, currentServer.ServerInfo);
            await CheckArchiveServerProblemsAsync(currentServer.ServerInfo);
        }
        
        private async Task GenerateServerErrorAsync(WorkstationInfo currentWorkstation, Guid problemId)
        {
            var serverName = _monitoringStructureProvider.GetServerNameById(currentWorkstation.ServerId);
            var serverIp = _monitoringStructureProvider.GetServerIpById(currentWorkstation.ServerId);

            MonitoringLogger.ProblemsLogger.Info($"Generate SERVER Error \n\tServerId = {currentWorkstation.ServerId}, \n\tserverName = {serverName}, \n\tserverIp = {serverIp}");

            UpdateErrorStatus(true);

            // Server name and IP become the problem's arguments; each problem gets a fresh Guid
            // and UtcNow as its time.
            var problem = new Problem(problemId, new object[]{ serverName, serverIp }, currentWorkstation.ServerId, DateTime.UtcNow , Guid.NewGuid(), Guid.Empty);

            await _problemsProvider.SaveProblemAsync(problem);
        }

        private async Task CheckArchiveServerProblemsAsync(ServerMonitoringInfo monitoringInfo)
        {
            foreach (var archiveProblemInfo in ArchiveProblemInfos)
                await archiveProblemInfo.CheckArchiveProblemsAsync(this, monitoringInfo);
        }

        private async Task CheckCameraProblemsAsync(ServerProblemInfo serverProblemInfo, ServerMonitoringInfo monitoringInfo)
        {
            // The camera list is re-read on every check, so new cameras get a tracker when first
            // seen; trackers of removed cameras stay in Cameras but are skipped.
            var camerasForMonitoring = _monitoringStructureProvider.GetCamerasByServerId(serverProblemInfo.ServerId);

            foreach (var cameraId in camerasForMonitoring)
            {
                var camera = serverProblemInfo.Cameras.FirstOrDefault(cameraInfo => cameraInfo.CameraId == cameraId);

                if (camera == null)
                {
                    camera = new CameraProblemInfo(cameraId, _monitoringStructureProvider, _problemsProvider);
                    Cameras.Add(camera);
                }

                await camera.CheckCameraProblemsAsync(this, monitoringInfo);
            }
        }
    }
}
