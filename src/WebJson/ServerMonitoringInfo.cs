/*
 * Mutable snapshot of one server: version, edition and state strings, archive size, write speed
 * and depth, uptime, RAM, CPU and thread figures, whether it is a replication server, its
 * connected clients, camera statistics and problem flags.
 */
using System;
using System.Collections.Generic;

namespace MiroNex.WebJson;

[Serializable]
public class ServerMonitoringInfo
{
    public string ServerVersion { get; set; }
    public string ServerEdition { get; set; }
    public string ServerState { get; set; }

    public double ArchiveSizeMb { get; set; }

    public double ArchiveWriteSpeedMBps { get; set; }
    public double ArchiveDepthDays { get; set; }
    public double UptimeHours { get; set; }

    public double RamMb { get; set; }
    public double Cpu { get; set; }
    public int Threads { get; set; }

    public bool IsReplicationServer { get; set; }

    /// <summary>
    /// Clients, Cameras and Problems stay null until they are assigned.
    /// </summary>
    public List<ConnectedClientInfo> Clients { get; set; }
    public List<CameraStatistic> Cameras { get; set; }

    public ServerProblemsInfo Problems { get; set; }
}
