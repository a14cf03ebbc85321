using MiroNex.WebJson;

namespace MiroNex.Common
{
    /// <summary>
    /// Keeps the latest state pushed by each server's agent.
    /// </summary>
    public class TotalMonitoringInfoProvider : ITotalMonitoringInfoProvider
    {
        private readonly Dictionary<Guid, WorkstationInfo> _servers = new();
        private readonly object _locker = new object();

        /// <summary>
        /// Replaces the server's entry; LocalTime becomes the time it came to this machine.
        /// </summary>
        public void SaveServerMonitoringInfo(WorkstationInfo monitoringInfo)
        {
            lock (_locker)
            {
                monitoringInfo.LocalTime = DateTime.Now;
                _servers[monitoringInfo.ServerId] = monitoringInfo;
            }
        }

        /// <summary>
        /// Returns a deep copy, so what a caller changes reaches the store only through
        /// SaveServerMonitoringInfo.
        /// </summary>
        public TotalMonitoringInfo GetTotalMonitoringInfo()
        {
            lock (_locker)
            {
                return new TotalMonitoringInfo(JsonConverter.Copy(_servers.Values.ToList()));
            }
        }
    }
}
