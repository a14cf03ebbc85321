// Stand-in for the maker's ServiceTools library (not served by any registry): installs and drives
// the program as a service through systemd on Linux or sc.exe on Windows; the service managers
// themselves are the host's.
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace ServiceTools
{
    public class ServiceCommandRunner
    {
        private readonly string _serviceName;

        public ServiceCommandRunner(string serviceName)
        {
            _serviceName = serviceName;
        }

        private static bool IsWindows => RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
        private string UnitFile => $"/etc/systemd/system/{_serviceName}.service";

        public void Run(string[] args)
        {
            var command = args[0];
            switch (command)
            {
                case "install":
                    Install();
                    break;
                case "uninstall":
                    Uninstall();
                    break;
                case "start":
                case "stop":
                    RunServiceManager(command);
                    break;
                case "status":
                    RunServiceManager(IsWindows ? "query" : "status");
                    break;
                default:
                    Console.WriteLine($"Usage: {_serviceName} install|uninstall|start|stop|status");
                    break;
            }
        }

        private void Install()
        {
            var programPath = Environment.ProcessPath;
            if (IsWindows)
            {
                ProcessRunner.Run("sc.exe", $"create {_serviceName} binPath= \"{programPath}\" start= auto");
                return;
            }

            File.WriteAllText(UnitFile, $"""
                [Unit]
                Description={_serviceName}

                [Service]
                Type=notify
                ExecStart={programPath}
                WorkingDirectory={Path.GetDirectoryName(programPath)}
                Restart=on-failure

                [Install]
                WantedBy=multi-user.target

                """);
            Console.WriteLine("written " + UnitFile);
            ProcessRunner.Run("systemctl", "daemon-reload");
            ProcessRunner.Run("systemctl", "enable " + _serviceName);
        }

        private void Uninstall()
        {
            if (IsWindows)
            {
                ProcessRunner.Run("sc.exe", "delete " + _serviceName);
                return;
            }

            ProcessRunner.Run("systemctl", "disable " + _serviceName);
            File.Delete(UnitFile);
            Console.WriteLine("deleted " + UnitFile);
            ProcessRunner.Run("systemctl", "daemon-reload");
        }

        private void RunServiceManager(string command)
        {
            if (IsWindows)
                ProcessRunner.Run("sc.exe", $"{command} {_serviceName}");
            else
                ProcessRunner.Run("systemctl", $"{command} {_serviceName}");
        }
    }

    internal static class ProcessRunner
    {
        /// <summary>
        /// Shows what the command prints; a failure is printed with its exit code, never thrown.
        /// </summary>
        public static void Run(string fileName, string arguments)
        {
            try
            {
                var startInfo = new ProcessStartInfo(fileName, arguments)
                {
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                };
                using (var process = Process.Start(startInfo))
                {
                    // Both pipes are drained at once, so a full error pipe can't stall the command.
                    var error = process.StandardError.ReadToEndAsync();
                    Console.Write(process.StandardOutput.ReadToEnd());
                    Console.Write(error.Result);
                    process.WaitForExit();
                    if (process.ExitCode != 0)
                        Console.WriteLine($"{fileName} {arguments} failed with exit code {process.ExitCode}");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"{fileName} {arguments} failed: {ex.Message}");
            }
        }
    }
}
