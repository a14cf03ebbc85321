/*
 * Sets up NLog for the whole process: three named loggers, exposed as static fields, write to the
 * console and to separate rotating files in a folder created for each start. CreateLogger replaces
 * LogManager.Configuration, and NLog then applies it to loggers already fetched, such as these
 * fields; until it runs, messages have no target.
 */
using System;
using System.IO;

using NLog;
using NLog.Config;
using NLog.Layouts;
using NLog.Targets;

namespace MiroNex;

public static class MonitoringLogger
{
    /// <summary>
    /// Logger names matter here: each file rule in CreateLogger matches exactly one of these names.
    /// </summary>
    public static ILogger InfoLogger = LogManager.GetLogger("info");
    public static ILogger ProblemsLogger = LogManager.GetLogger("problem");
    public static ILogger ErrorLogger = LogManager.GetLogger("error");

    public static void CreateLogger()
    {
        var logFolderPrefix = "Logs_";
        var dateFormat = "yyyy-MM-dd#HH_mm_ss";
        var dateTemplate = "{0:" + dateFormat + "}";

        // On Linux, logs go under the application's base directory; elsewhere they go under the
        // common application data folder.
        var logDir = OperatingSystem.IsLinux()
            ? AppDomain.CurrentDomain.BaseDirectory
            : Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

        // Gives <logDir>/<Brand>/Logs_MiroNex/<time of this call>; DateTime.Now is read here, so
        // each start gets its own folder, at one-second resolution.
        var logPath = Path.Combine(logDir, MonitoringGlobals.Brand, logFolderPrefix + MonitoringGlobals.AppName, string.Format(dateTemplate, DateTime.Now));

        var config = new LoggingConfiguration();

        // Create targets
        var console = new ColoredConsoleTarget();
        console.Layout = "[${date:format=yyyy-MM-dd HH\\:mm\\:ss.fff} ${level}] ${message}";
        config.AddTarget("console", console);

        // Pattern * sends every logger, from Trace up, to the console in addition to any file rule
        // that matches it.
        var consoleRule = new LoggingRule("*", LogLevel.Trace, console);
        config.LoggingRules.Add(consoleRule);


        // Each file target rolls over daily or after passing 1048576 bytes (1 MiB), and at most 5
        // archived files are kept.
        var info = new FileTarget { FileName = logPath + "/InfoLog.log" };
        info.Layout = "[${date:format=yyyy-MM-dd HH\\:mm\\:ss.fff} ${level}] ${message}";
        info.ArchiveEvery = FileArchivePeriod.Day;
        info.MaxArchiveFiles = 5;
        info.ArchiveAboveSize = 1048576;
        info.Encoding = System.Text.Encoding.UTF8;
        config.AddTarget("info", info);

        // InfoLogger and ProblemsLogger write Debug and above to their files, while ErrorLogger
        // reaches Error.log only at Error level or worse, so its lower messages appear on the
        // console only.
        var infoRule = new LoggingRule("info", LogLevel.Debug, info);
        config.LoggingRules.Add(infoRule);

        var error = new FileTarget { FileName = logPath + "/Error.log" };
        // Unlike the other two files, this layout appends the full exception text after a line
        // break.
        error.Layout = "[${date:format=yyyy-MM-dd HH\\:mm\\:ss.fff} ${level}] ${message}${newline}${exception:format=tostring}${newline}";
        error.ArchiveEvery = FileArchivePeriod.Day;
        error.MaxArchiveFiles = 5;
        error.ArchiveAboveSize = 1048576;
        error.Encoding = System.Text.Encoding.UTF8;
        config.AddTarget("error", error);

        var errorRule = new LoggingRule("error", LogLevel.Error, error);
        config.LoggingRules.Add(errorRule);

        var problem = new FileTarget { FileName = logPath + "/Problems.log" };
        problem.Layout = "[${date:format=yyyy-MM-dd HH\\:mm\\:ss.fff} ${level}] ${message}";
        problem.ArchiveEvery = FileArchivePeriod.Day;
        problem.MaxArchiveFiles = 5;
        problem.ArchiveAboveSize = 1048576;
        problem.Encoding = System.Text.Encoding.UTF8;
        config.AddTarget("problem", problem);

        var problemRule = new LoggingRule("problem", LogLevel.Debug, problem);
        config.LoggingRules.Add(problemRule);

        // Activate the configuration
        LogManager.Configuration = config;
    }
}
