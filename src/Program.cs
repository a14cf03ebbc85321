/*
 * Entry point with two paths. With any command-line argument, it hands the arguments to
 * ServiceTools.ServiceCommandRunner and exits without starting the web host. With no arguments, it
 * runs the ASP.NET Core host, using Autofac as the container and Startup for setup.
 */
using System.IO;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;

namespace MiroNex
{
    public class Program
    {
        private const string ServiceName = "MiroNex";

        public static void Main(string[] args)
        {
            if (args.Length > 0)
            {
                var svc = new ServiceTools.ServiceCommandRunner(ServiceName);
                svc.Run(args);
                return;
            }
            var port = MonitoringGlobals.WebAppPort;
            // On Windows, a TCP firewall rule named MONITORING_8889 is added before the host
            // starts listening.
            if (MonitoringGlobals.IsWindows)
                ServiceTools.FirewallRules.AddPortRule(port, "MONITORING_" + port, "TCP");

            CreateHostBuilder(port).Build().Run();
        }

        private static IHostBuilder CreateHostBuilder(int port)
        {
            // The * host makes Kestrel listen on every network interface at this port.
            var httpPrefix = $"http://*:{port}/";
            var builder = Host.CreateDefaultBuilder()
                .UseServiceProviderFactory(new Autofac.Extensions.DependencyInjection.AutofacServiceProviderFactory())
                .ConfigureWebHostDefaults(
                opts => opts.UseKestrel().UseContentRoot(Path.GetDirectoryName(typeof(Program).Assembly.Location)).UseUrls(httpPrefix).UseStartup<Startup>());

#pragma warning disable CA1416 // Проверка совместимости платформы
            if (MonitoringGlobals.IsWindows)
                builder.UseWindowsService();
            else
                builder.UseSystemd();
#pragma warning restore CA1416 // Проверка совместимости платформы

            return builder;
        }
    }
}
