/*
 * One monitored server: id, name and URL are fixed at construction, while local time, machine
 * figures, server details and cameras remain settable.
 */
using System;
using System.Collections.Generic;

namespace MiroNex.WebJson;

[Serializable]
public class WorkstationInfo
{
    /// <summary>
    /// The lists are stored as given, not copied as in TotalMonitoringInfo, and cameras and server
    /// info come first in the parameter order.
    /// </summary>
    public WorkstationInfo(List<MonitoringCamera> cameras, ServerMonitoringInfo serverInfo, Guid serverId, string serverName, string serverUrl, DateTime localTime, ComputerInfo computerInfo)
    {
        Cameras = cameras;
        ServerInfo = serverInfo;
        ServerId = serverId;
        ServerName = serverName;
        ServerUrl = serverUrl;
        LocalTime = localTime;
        ComputerInfo = computerInfo;
    }

    public Guid ServerId { get; private set; }

    public string ServerName { get; private set; }

    public string ServerUrl { get; private set; }

    /// <summary>
    /// Локальное время
    /// </summary>
    public DateTime LocalTime { get; set; }

    public ComputerInfo ComputerInfo { get; set; }

    public ServerMonitoringInfo ServerInfo { get; set; }

    public List<MonitoringCamera> Cameras { get; set; }
}
