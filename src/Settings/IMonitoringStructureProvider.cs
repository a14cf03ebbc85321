/*
 * Contract for the saved monitoring structure: the known server ids, each server's cameras, names
 * and addresses looked up by id, saving a new structure and detaching a server.
 */
using System;
using System.Collections.Generic;

namespace MiroNex.Settings
{
    public interface IMonitoringStructureProvider
    {
        List<Guid> Servers { get; }
        List<Guid> GetCamerasByServerId(Guid id);
        string GetServerNameById(Guid id);
        string GetServerIpById(Guid id);
        string GetCameraNameById(Guid id);
        string GetCameraIpById(Guid id);
        void SaveMonitoringServers(MonitoringStructureInfo monitoringStructure);
        void DetachServer(Guid serverId);
    }
}
