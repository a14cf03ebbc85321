/*
 * Holds the list of all monitored workstations.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MiroNex.WebJson;

[Serializable]
public class TotalMonitoringInfo
{
    public List<WorkstationInfo> Servers { get; }

    public TotalMonitoringInfo(List<WorkstationInfo> servers)
    {
        // ToList copies the list, so later changes to the caller's list don't reach Servers; a
        // null argument throws ArgumentNullException.
        Servers = servers.ToList();
    }
}
