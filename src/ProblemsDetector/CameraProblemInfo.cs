/*
 * Watches one camera's status string in a server's monitoring data and raises or releases a camera
 * problem from it. CheckCameraProblemsAsync finds the camera by CameraId. A missing camera, a null
 * status or "Wait" changes nothing, and "Ok" releases a raised error. Any other status raises an
 * error through GenerateCameraErrorAsync, but only while the server's own problem state shows it
 * has been up for more than Delay ms. The raised state is kept in the ProblemInfo base, so each
 * failure is saved once until released.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MiroNex.Common;
using MiroNex.Settings;
using MiroNex.WebJson;

namespace MiroNex.ProblemsDetector
{
    internal class CameraProblemInfo : ProblemInfo
    {
        private readonly IMonitoringStructureProvider _monitoringStructureProvider;
        private readonly IProblemsProvider _problemsProvider;

        public Guid CameraId { get; }
        public readonly int Delay = ComputerProblemInfo.Delay + 3000;

        public CameraProblemInfo(Guid cameraId,
            IMonitoringStructureProvider monitoringStructureProvider,
            IProblemsProvider problemsProvider)
        {
            CameraId = cameraId;
            _monitoringStructureProvider = monitoringStructureProvider;
            _problemsProvider = problemsProvider;
        }

        public async Task CheckCameraProblemsAsync(ServerProblemInfo serverProblemInfo, ServerMonitoringInfo actualMonitoringInfo)
        {
            var serverId = serverProblemInfo.ServerId;
            var currentCamera = actualMonitoringInfo.Cameras.FirstOrDefault(a => a.Id == CameraId);

            // A missing camera, a null status and "Wait" all leave the current error status as it
            // is, raised or not.
            if (currentCamera?.Status == null || currentCamera.Status == "Wait")
                return;

            // Any status other than "Ok" counts, so an unknown string is treated as an error; the
            // "Wait" case has already returned above.
            var cameraStatusError = currentCamera.Status != "Wait" && currentCamera.Status != "Ok";

            if (cameraStatusError)
            {
                var timeDiffMs = serverProblemInfo.LastUpdatedStatusLocalTime.GetMillisecondsTo(DateTime.Now);
                var problemInfoWasUpdated = serverProblemInfo.LastUpdatedStatusLocalTime != DateTime.MaxValue;
                // Same rule as the archive check: the status time was set, more than Delay ms have
                // passed since then, and the server is not itself in error.
                var serverIsWorking = problemInfoWasUpdated && timeDiffMs > Delay && !serverProblemInfo.IsErrorStatus;

                if (!IsErrorStatus && serverIsWorking)
                    await GenerateCameraErrorAsync(serverId, currentCamera.Status);
            }
            else
            {
                if (IsErrorStatus)
                {
                    MonitoringLogger.ProblemsLogger.Info($"Release CAMERA error: {CameraId}");
                    UpdateErrorStatus(false);
                }
            }
        }

        private async Task GenerateCameraErrorAsync(Guid serverId, string cameraErrorStatus)
        {
            var cameraName = _monitoringStructureProvider.GetCameraNameById(CameraId);
            var cameraIp = _monitoringStructureProvider.GetCameraIpById(CameraId);
            var serverName = _monitoringStructureProvider.GetServerNameById(serverId);
            MonitoringLogger.ProblemsLogger.Info($"Generate CAMERA Error \n\tCameraId = {CameraId}, \n\tcameraName = {cameraName}, \n\tcameraIp = {cameraIp}, \n\tserver = {serverName}");

            UpdateErrorStatus(true);

            // Order matters: the description's format string takes camera name, camera IP and
            // server name as arguments 0, 1 and 2.
            var notLocalizedArgs = new object[]
            {
                cameraName,
                cameraIp,
                serverName
            };
            
            // E.g. "ErrorAlt" gives AltVideoErrorId, "ErrorSound" gives SoundErrorId, and any
            // other error status, such as "Error", falls to MainVideoErrorId.
            var problemId = (cameraErrorStatus == "ErrorAlt") ? ProblemIdentifiers.AltVideoErrorId : 
                            (cameraErrorStatus == "ErrorSound") ? ProblemIdentifiers.SoundErrorId : 
                            ProblemIdentifiers.MainVideoErrorId;
            // Unlike the server and archive problems, the camera id is stored here, which ties the
            // problem to this camera.
            var problem = new Problem(problemId, notLocalizedArgs, serverId, DateTime.UtcNow, Guid.NewGuid(), CameraId);
            await _problemsProvider.SaveProblemAsync(problem);
        }
    }
}
