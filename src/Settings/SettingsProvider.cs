/*
 * Loads the settings file once, at construction, and serves the language, the e-mail settings and
 * the monitoring structure under one lock. Each setter changes the in-memory Settings and then
 * rewrites the file through SaveSettings. A failed write therefore leaves memory ahead of the
 * file, and the exception reaches the caller. The monitoring structure is copied through JSON on
 * the way in and on the way out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using MiroNex.Common;

namespace MiroNex.Settings
{
    public class SettingsProvider : ISettingsProvider
    {
        private readonly Settings _settings;
        private readonly object _objLocker = new object();

        public SettingsProvider()
        {
            lock (_objLocker)
            {
                _settings = LoadSettings();
            }
        }

        public string GetLanguage()
        {
            lock (_objLocker)
            {
                return _settings.Language;
            }
        }

        public void SetLanguage(string newLanguage)
        {
            lock (_objLocker)
            {
                MonitoringLogger.InfoLogger.Info("save language: " + newLanguage);
                _settings.SaveLanguage(newLanguage);
                SaveSettings();
            }
        }

        public EmailSettings GetEmailSettings()
        {
            lock (_objLocker)
            {
                return _settings.EmailSettings;
            }
        }

        public void SetEmailSettings(EmailSettings emailSettings)
        {
            lock (_objLocker)
            {
                MonitoringLogger.InfoLogger.Info("save email settings");
                _settings.SaveEmailSettings(emailSettings);
                SaveSettings();
            }
        }

        public void SaveMonitoringServers(List<MonitoringStructureInfo> monitoringStructure)
        {
            lock (_objLocker)
            {
                // A copy, so a save of the language or e-mail never meets the list while the
                // structure provider changes it under its own lock.
                _settings.SaveMonitoringServersInfo(JsonConverter.Copy(monitoringStructure));
                SaveSettings();
            }
        }

        public List<MonitoringStructureInfo> GetMonitoringStructureInfos()
        {
            lock (_objLocker)
            {
                // Hands out a copy; MonitoringStructureProvider changes it under its own lock and
                // hands it back through SaveMonitoringServers.
                return JsonConverter.Copy(_settings.MonitoringServersInfo);
            }
        }
       
		private Settings LoadSettings()
        {
            // Fallback for both a missing file and an unreadable one: empty e-mail settings, no
            // systems and an empty language.
            var defaultSettings = new Settings(EmailSettings.Empty, new List<MonitoringStructureInfo>(), string.Empty);

            // A missing file is not created here; it first appears on the next successful save.
            if (!File.Exists(MonitoringGlobals.SettingsFile))
            {
                MonitoringLogger.InfoLogger.Info("Settings NOT EXIST, create new: " + JsonConverter.SerializeObject(defaultSettings));
                return defaultSettings;
            }
            
            try
            {
                var data = File.ReadAllBytes(MonitoringGlobals.SettingsFile);
                // A null result throws before the assignment happens, so the catch below keeps the
                // defaults.
                defaultSettings = JsonConverter.DeserializeObject<Settings>(Encoding.UTF8.GetString(data)) ?? throw new InvalidOperationException("settings is null");
                MonitoringLogger.InfoLogger.Info("Read settings: " + JsonConverter.SerializeObject(defaultSettings.MonitoringServersInfo) + ", language: " + defaultSettings.Language);
            }
            catch (Exception ex)
            {
                // Read and parse errors are logged and swallowed, so construction goes on with the
                // defaults.
                MonitoringLogger.ErrorLogger.Error(ex, "can't read monitoring settings");
            }

            return defaultSettings;
		}

        /// <summary>
        /// Callers hold _objLocker. Write errors are logged and thrown on to the caller.
        /// </summary>
        private void SaveSettings()
        {
            try
            {
                // Serializes the whole Settings object, so every save rewrites the language,
                // e-mail settings and structure together.
                var json = JsonConverter.SerializeObject(_settings);
                FileTransactionUtils.WriteAllBytes(MonitoringGlobals.SettingsFile, Encoding.UTF8.GetBytes(json));
            }
            catch (Exception ex)
            {
                MonitoringLogger.ErrorLogger.Error(ex, "can't read monitoring settings");
                throw;
            }
        }
    }
}
