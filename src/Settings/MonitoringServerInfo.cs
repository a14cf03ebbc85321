/*
 * Describes one monitored server by its name, IP and cameras, with equality and hashing based on
 * ServerId alone.
 */
using System;
using System.Collections.Generic;

namespace MiroNex.Settings
{
    [Serializable]
    public class MonitoringServerInfo : IEquatable<MonitoringServerInfo>
    {
        public MonitoringServerInfo(string serverName, string serverIp, Guid serverId, List<MonitoringCameraInfo> cameraInfos)
        {
            ServerId = serverId;
            CameraInfos = cameraInfos;
            ServerName = serverName;
            ServerIp = serverIp;
        }

        public Guid ServerId { get; }
        public string ServerName { get; }
        public string ServerIp { get; }
        public List<MonitoringCameraInfo> CameraInfos { get; }

        /// <summary>
        /// Name, IP and camera list are ignored, so two entries for the same server with different
        /// cameras are equal, in HashSet lookups and in MonitoringStructureInfo.Equals alike.
        /// </summary>
        public bool Equals(MonitoringServerInfo other)
        {
            if (other == null)
                return false;

            if (ServerId != other.ServerId)
                return false;

            return true;
        }

        public override bool Equals(object other)
        {
            var otherItem = other as MonitoringServerInfo;
            if (otherItem == null) return false;

            return Equals(otherItem);
        }

        public override int GetHashCode()
        {
            return ServerId.GetHashCode();
        }
    }
}
