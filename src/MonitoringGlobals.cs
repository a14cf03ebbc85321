/*
 * Holds process-wide constants and paths: product name strings, the web port, the names of the
 * auth, settings, journal database and translation files, and full paths built from those names
 * under the application's base directory. The path properties call Path.Combine again on every
 * read rather than caching the result.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace MiroNex
{
    public class MonitoringGlobals
    {
        public const string Brand = "Brirarel";
        public static bool IsWindows => RuntimeInformation.IsOSPlatform(OSPlatform.Windows);

        /// <summary>
        /// Unlike the constants around it, this is static and writable; it starts at 60 000 ms, one
        /// minute.
        /// </summary>
        public static int MaxAgentPushPeriodMs = 60 * 1000;

        public const string AppName = "MiroNex";

        public const int WebAppPort = 8889;

        public const string AuthFileName = "MiroNexAuth.json";
        public const string SettingsFileName = "MiroNexSettings.json";
        public const string DbFileName = "MiroNexJournal.db";
        public const string TranslateDirectoryName = "Translate";

        public const string MonitoringTranslatingFileName = "MonitoringTranslate.json";
        public const string MonitoringSubjectTranslatingFileName = "MonitoringSubjectTranslate.json";

        public static string AppDirectory => AppDomain.CurrentDomain.BaseDirectory;

        public static string AuthFile => Path.Combine(AppDirectory, AuthFileName);
        public static string SettingsFile => Path.Combine(AppDirectory, SettingsFileName);
        public static string DbFile => Path.Combine(AppDirectory, DbFileName);

        /// <summary>
        /// Translation files sit one folder deeper, for example
        /// &lt;base&gt;/Translate/MonitoringTranslate.json.
        /// </summary>
        public static string MonitoringTranslatingFile => Path.Combine(AppDirectory, TranslateDirectoryName, MonitoringTranslatingFileName);
        public static string MonitoringSubjectTranslatingFile => Path.Combine(AppDirectory, TranslateDirectoryName, MonitoringSubjectTranslatingFileName);

        /// <summary>
        /// Set once, when the class is first used; the pattern puts '#' between date and time and
        /// '_' in place of colons, so the text has no colons or spaces and can be part of a file or
        /// folder name.
        /// </summary>
        public static string DateTimeStartApp = DateTime.Now.ToString("yyyy-MM-dd#HH_mm_ss");
    }
}
