/*
 * Tracks one kind of archive failure for one server and turns it into a stored Problem.
 * CheckArchiveProblemsAsync is given the server's problem state and its latest monitoring data. An
 * archive error block that is missing or reports nothing releases a raised error. Otherwise
 * nothing happens until the server has been out of error for more than Delay ms, and then
 * CheckErrorTypeAsync raises the error when this type's flag is set. The raised state lives in the
 * ProblemInfo base, so a failure is saved once until it is released.
 */
using System;
using System.Threading.Tasks;
using MiroNex.Common;
using MiroNex.Settings;
using MiroNex.WebJson;

namespace MiroNex.ProblemsDetector
{

    internal class ArchiveProblemInfo : ProblemInfo
    {
        private readonly IMonitoringStructureProvider _monitoringStructureProvider;
        private readonly IProblemsProvider _problemsProvider;

        public ArchiveProblemInfoType Type { get; }
        /// <summary>
        /// Instance field, 3000 ms longer than the static ComputerProblemInfo.Delay; e.g. a 10500
        /// ms computer delay gives 13500 ms here.
        /// </summary>
        public readonly int Delay = ComputerProblemInfo.Delay + 3000;

        public ArchiveProblemInfo(ArchiveProblemInfoType type,
            IMonitoringStructureProvider monitoringStructureProvider,
            IProblemsProvider problemsProvider)
        {
            Type = type;
            _monitoringStructureProvider = monitoringStructureProvider;
            _problemsProvider = problemsProvider;
        }

        public async Task CheckArchiveProblemsAsync(ServerProblemInfo serverProblemInfo, ServerMonitoringInfo actualMonitoringInfo)
        {
            // A raised error is released only here, when the whole archive block is missing or
            // reports nothing; if this type's flag clears while other flags stay set, the status
            // stays raised.
            if (actualMonitoringInfo.Problems?.ArchiveErrors == null || !actualMonitoringInfo.Problems.ArchiveErrors.IsAny)
            {
                if (IsErrorStatus)
                {
                    MonitoringLogger.ProblemsLogger.Info($"Release ARCHIVE error: {serverProblemInfo.ServerId}, type: {Type}");
                    UpdateErrorStatus(false);
                }

                return;
            }
            
            var timeDiffMs = serverProblemInfo.LastUpdatedStatusLocalTime.GetMillisecondsTo(DateTime.Now);
            // DateTime.MaxValue means the server's status time was never set, and then no archive
            // error is raised.
            var problemInfoWasUpdated = serverProblemInfo.LastUpdatedStatusLocalTime != DateTime.MaxValue;
            var serverIsWorking = problemInfoWasUpdated && timeDiffMs > Delay && !serverProblemInfo.IsErrorStatus;
            
            if (!serverIsWorking)
                return;

            await CheckErrorTypeAsync(serverProblemInfo.ServerId, Type, actualMonitoringInfo);
        }

        private async Task CheckErrorTypeAsync(Guid serverId, ArchiveProblemInfoType type, ServerMonitoringInfo monitoringInfo)
        {
            // Reads the flag for this type; a null flag counts as no error.
            var isErrorInMonitoring = ArchiveProblemInfoTypeHelper.IsTypeErrorInList(type, monitoringInfo.Problems.ArchiveErrors);
            if (!IsErrorStatus && Type == type && isErrorInMonitoring)
            {
                var serverName = _monitoringStructureProvider.GetServerNameById(serverId);
                var serverIp = _monitoringStructureProvider.GetServerIpById(serverId);
                MonitoringLogger.ProblemsLogger.Info($"Generate ARCHIVE error \n\tserverId = {serverId}, \n\ttype = {type}, \n\tserverName = {serverName}, \n\tserverIp = {serverIp}");

                // Single argument for the description's format string, the server name, as {0}.
                var notLocalizedArgs = new object[]
                {
                    _monitoringStructureProvider.GetServerNameById(serverId)
                };

                var errorId = ArchiveProblemInfoTypeHelper.GetErrorId(type);
                // Guid.Empty as the camera id, because the problem belongs to the server as a
                // whole.
                var problem = new Problem(errorId, notLocalizedArgs, serverId, DateTime.UtcNow, Guid.NewGuid(), Guid.Empty);
                await _problemsProvider.SaveProblemAsync(problem);

                // Set only after the save completes, so a later pass with the flag still set
                // raises nothing new.
                UpdateErrorStatus(true);
            }
        }
    }
}
