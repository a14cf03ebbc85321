/*
 * Contract for keeping each server's latest pushed state and reading all of it.
 */
using MiroNex.WebJson;

namespace MiroNex.Common
{
    public interface ITotalMonitoringInfoProvider
    {
        void SaveServerMonitoringInfo(WorkstationInfo monitoringInfo);
        TotalMonitoringInfo GetTotalMonitoringInfo();
    }
}
