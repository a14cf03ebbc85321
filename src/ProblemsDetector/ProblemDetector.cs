/*
 * Watches every monitored server for problems in an endless cycle with a one-second pause. Each
 * server gets one ComputerProblemInfo, built around a ServerProblemInfo and its CameraProblemInfo
 * list. These objects are kept across cycles so their error flags and status times carry over.
 * StartChecking must be called to begin; each cycle checks servers one after another, and the next
 * cycle starts only after the previous one has finished and the pause has passed.
 */
using MiroNex.Common;
using MiroNex.Settings;

namespace MiroNex.ProblemsDetector
{
    internal class ProblemDetector
    {
        private readonly int _cycleTimeInMilliseconds = 1000;
        private readonly IMonitoringStructureProvider _monitoringStructureProvider;
        private readonly IProblemsProvider _problemsProvider;
        /// <summary>
        /// One entry per server id; entries are added for new servers but never removed, so a
        /// detached server's entry stays and is simply no longer visited.
        /// </summary>
        private readonly List<ComputerProblemInfo> _problemInfos = new();
        private readonly ITotalMonitoringInfoProvider _totalMonitoringInfoProvider;

        public ProblemDetector(IMonitoringStructureProvider monitoringStructureProvider, IProblemsProvider problemsProvider, ITotalMonitoringInfoProvider totalMonitoringInfoProvider)
        {
            _monitoringStructureProvider = monitoringStructureProvider;
            _problemsProvider = problemsProvider;
            _totalMonitoringInfoProvider = totalMonitoringInfoProvider;
            InitSystemProblemInfo();
        }

        private void InitSystemProblemInfo()
        {
            var monitoringServers = _monitoringStructureProvider.Servers;
            foreach (var server in monitoringServers)
            {
                var info = GetProblemInfo(server);
                _problemInfos.Add(info);
            }
        }

        public async Task StartChecking()
        {
            while (true)
            {
                await CheckProblemsAsync().ConfigureAwait(false);
                // The pause is counted from the end of a cycle, so a slow cycle lengthens the
                // period instead of overlapping the next one.
                await Task.Delay(_cycleTimeInMilliseconds).ConfigureAwait(false);
            }
        }

        private Task CheckProblemsAsync()
        {
            // The outer task's result is the async lambda's own task, so Unwrap is needed;
            // awaiting the outer task alone would finish at the lambda's first await. Exceptions
            // are logged here so the endless loop keeps running.
            var task = new Task<Task>(async () =>
            {
                try
                {
                    await CheckMonitoringProblemsAsync();
                }
                catch (Exception ex)
                {
                    MonitoringLogger.ErrorLogger.Error(ex, "Unforeseen error when receiving server data.");
                }
            }, TaskCreationOptions.LongRunning);

            task.Start();

            return task.Unwrap();
        }

        private async Task CheckMonitoringProblemsAsync()
        {
            var serverIds = _monitoringStructureProvider.Servers;

            foreach (var serverId in serverIds)
            {
                var problemInfo = _problemInfos.FirstOrDefault(info => info.ServerId == serverId);

                if (problemInfo == null)
                {
                    problemInfo = GetProblemInfo(serverId);
                    _problemInfos.Add(problemInfo);
                }

                await problemInfo.CheckStatusAsync();
            }
        }

        /// <summary>
        /// Cameras are read at build time; cameras added later are picked up by ServerProblemInfo
        /// during its checks.
        /// </summary>
        private ComputerProblemInfo GetProblemInfo(Guid serverId)
        {
            var cameraIds = _monitoringStructureProvider.GetCamerasByServerId(serverId);

            var cameras = cameraIds
                .Select(cameraId => new CameraProblemInfo(cameraId, _monitoringStructureProvider, _problemsProvider))
                .ToList();

            var serverProblemInfo = new ServerProblemInfo(cameras, serverId, _monitoringStructureProvider, _problemsProvider, _totalMonitoringInfoProvider);
            return new ComputerProblemInfo(serverProblemInfo, serverId, _monitoringStructureProvider, _problemsProvider, _totalMonitoringInfoProvider);
        }
    }
}
