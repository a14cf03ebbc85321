/*
 * Keeps the monitored systems, their servers and their cameras in memory, answers lookups by id
 * and writes changes back through the settings provider. Lookups scan every system under _locker
 * and return an empty list or string when nothing matches. SaveMonitoringServers first removes the
 * new structure's servers from every stored system, so each server id stays under one system. It
 * then drops systems left empty and replaces the stored entry for that SystemId. DetachServer
 * removes one server everywhere, and both methods rebuild _servers and log the structure through
 * FillServersInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MiroNex.Settings
{
    public class MonitoringStructureProvider : IMonitoringStructureProvider
    {
        private readonly ISettingsProvider _settingsProvider;

        /// <summary>
        /// Returns a copy taken under the lock, so callers can enumerate it while the structure
        /// changes.
        /// </summary>
        public List<Guid> Servers { 
            get
            {
                lock (_locker)
                {
                    return _servers.ToList();
                }
            }
        }

        private readonly object _locker = new object();
      
        private readonly List<MonitoringStructureInfo> _monitoringServersInfo;
        /// <summary>
        /// Flat list of all server ids across systems, rebuilt by FillServersInfo after each
        /// change.
        /// </summary>
        private readonly List<Guid> _servers = new List<Guid>();

        public MonitoringStructureProvider(ISettingsProvider settingsProvider)
        {
            _settingsProvider = settingsProvider;
            // A copy of the settings' list; every change here reaches the file through
            // SaveMonitoringServers.
            _monitoringServersInfo = _settingsProvider.GetMonitoringStructureInfos();

            FillServersInfo();
        }

        public List<Guid> GetCamerasByServerId(Guid id)
        {
            var server = GetServer(id);
            if (server == null)
                return new List<Guid>();

            var list = new List<Guid>();
            foreach (var camera in server.CameraInfos)
            {
                list.Add(camera.CameraId);
            }
            
            return list;
        }

        public string GetServerNameById(Guid id)
        {
            var server = GetServer(id);

            // Empty string when the id is unknown; problem descriptions then show an empty name.
            return server != null ? server.ServerName : string.Empty;
        }

        public string GetServerIpById(Guid id)
        {
            var server = GetServer(id);

            return server != null ? server.ServerIp : string.Empty;
        }

        public string GetCameraNameById(Guid id)
        {
            var camera = GetCamera(id);

            return camera != null ? camera.CameraName : string.Empty;
        }

        public string GetCameraIpById(Guid id)
        {
            var camera = GetCamera(id);

            return camera != null ? camera.CameraIp : string.Empty;
        }

        public void SaveMonitoringServers(MonitoringStructureInfo monitoringStructure)
        {
            lock (_locker)
            {
                // HashSet of MonitoringServerInfo matches by ServerId only, so a server counts as
                // the same even when its name, IP or cameras changed.
                var newServers = new HashSet<MonitoringServerInfo>(monitoringStructure.Servers);

                var emptyStructures = new HashSet<MonitoringStructureInfo>();

                foreach (var info in _monitoringServersInfo)
                {
                    var oldServers = new HashSet<MonitoringServerInfo>(info.Servers);
                    // The new structure's servers are removed from every stored system, including
                    // the one with the same SystemId; e.g. a server moved from system A to system
                    // B leaves A.
                    var intersectedServers = newServers.Intersect(oldServers);
                    foreach (var server in intersectedServers)
                    {
                        info.Servers.Remove(server);
                    }

                    // Systems with no servers left are collected and removed after the loop,
                    // because a List cannot be changed while it is being enumerated.
                    if (info.Servers.Count == 0)
                        emptyStructures.Add(info);
                }

                foreach (var emptyStructure in emptyStructures)
                {
                    _monitoringServersInfo.Remove(emptyStructure);
                }

                if (_monitoringServersInfo.Any(a => a.SystemId == monitoringStructure.SystemId))
                {
                    var oldStructure = _monitoringServersInfo.First(a => a.SystemId == monitoringStructure.SystemId);
                    // Equal means the same SystemId and the same server ids; in that case nothing
                    // is saved and _servers is not rebuilt.
                    if (oldStructure.Equals(monitoringStructure))
                        return;
                        
                    _monitoringServersInfo.Remove(oldStructure);
                }

                _monitoringServersInfo.Add(monitoringStructure);
                SaveMonitoringServersInternal(monitoringStructure);

                // Rebuilt after the save so the flat id list matches the structure just written.
                FillServersInfo();
            }
        }

        public void DetachServer(Guid serverId)
        {
            lock (_locker)
            {
                var emptyInfos = new List<MonitoringStructureInfo>();
                foreach (var monitoringServerInfo in _monitoringServersInfo)
                {
                    // Removes the first match in each system; any system that ends up empty is
                    // dropped below.
                    var server = monitoringServerInfo.Servers.FirstOrDefault(server => server.ServerId == serverId);
                    if (server != null)
                        monitoringServerInfo.Servers.Remove(server);

                    if (monitoringServerInfo.Servers.Count == 0)
                        emptyInfos.Add(monitoringServerInfo);
                }

                foreach (var emptyInfo in emptyInfos)
                {
                    _monitoringServersInfo.Remove(emptyInfo);
                }

                FillServersInfo();
                // Unlike SaveMonitoringServers, this writes the list even when no server matched.
                _settingsProvider.SaveMonitoringServers(_monitoringServersInfo);
            }
        }

        /// <summary>
        /// Callers hold _locker, except the constructor, which runs before any other code can reach
        /// this instance.
        /// </summary>
        private void FillServersInfo()
        {
	        _servers.Clear();
			foreach (var structure in _monitoringServersInfo)
			{
				foreach (var server in structure.Servers)
					_servers.Add(server.ServerId);
			}

			// Builds one log entry that lists every system, numbered from 1, with its servers and
			// cameras.
			var str = "Servers list: ";

			var systemNum = 1;
			foreach (var structure in _monitoringServersInfo)
			{
				str += $"\n\tsystem: {systemNum}";
				foreach (var server in structure.Servers)
				{
					str += $"\n\t\tserver name: {server.ServerName}, id: {server.ServerId}, ip: {server.ServerIp}";
					foreach (var camera in server.CameraInfos)
					{
						str += $"\n\t\t\tcamera name: {camera.CameraName}, id: {camera.CameraId}, ip: {camera.CameraIp}";
					}
				}

				systemNum++;
			}

			MonitoringLogger.InfoLogger.Info(str);
        }

        /// <summary>
        /// Returns the first server with this id across all systems, or null.
        /// </summary>
        private MonitoringServerInfo GetServer(Guid id)
        {
            lock (_locker)
            {
                foreach (var monitoringStructure in _monitoringServersInfo)
                {
                    foreach (var server in monitoringStructure.Servers)
                    {
                        if (server.ServerId == id)
                            return server;
                    }
                }
            }

            return null;
        }

        private MonitoringCameraInfo GetCamera(Guid id)
        {
            lock (_locker)
            {
                foreach (var monitoringStructure in _monitoringServersInfo)
                {
                    foreach (var server in monitoringStructure.Servers)
                    {
                        foreach (var camera in server.CameraInfos)
                        {
                            if (camera.CameraId == id)
                                return camera;
                        }
                    }
                }
            }

            return null;
        }

        private void SaveMonitoringServersInternal(MonitoringStructureInfo monitoringStructure)
        {
            if (_monitoringServersInfo.Any(a => a.SystemId == monitoringStructure.SystemId))
            {
                var oldStructure = _monitoringServersInfo.First(a => a.SystemId == monitoringStructure.SystemId);
                _monitoringServersInfo.Remove(oldStructure);
            }

            _monitoringServersInfo.Add(monitoringStructure);
            // Writes the whole list of systems through the settings provider, not just the one
            // passed in.
            _settingsProvider.SaveMonitoringServers(_monitoringServersInfo);
        }
    }
}
