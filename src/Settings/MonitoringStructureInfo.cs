/*
 * Groups the servers of one system under a SystemId; two structures are equal when they have the
 * same SystemId and the same servers, matched by ServerId in any order.
 */
using System;
using System.Collections.Generic;

namespace MiroNex.Settings
{
    [Serializable]
    public class MonitoringStructureInfo : IEquatable<MonitoringStructureInfo>
    {
        public MonitoringStructureInfo(Guid systemId, List<MonitoringServerInfo> servers)
        {
            SystemId = systemId;
            // A null list becomes an empty one, so Servers is never null after construction.
            Servers = servers ?? new List<MonitoringServerInfo>();
        }

        public Guid SystemId { get; }
        public List<MonitoringServerInfo> Servers { get; }

        public bool Equals(MonitoringStructureInfo other)
        {
            if (other == null) return false;
            if (SystemId != other.SystemId)
                return false;

            // Equality checks the count, then containment in both directions; with duplicates,
            // e.g. [A, A, B] and [A, B, B], the lists still compare equal.
            if (Servers.Count != other.Servers.Count)
                return false;

            foreach (var server in Servers)
                if (!other.Servers.Contains(server))
                    return false;

            foreach (var server in other.Servers)
                if (!Servers.Contains(server))
                    return false;

            return true;
        }
    }
}
