/*
 * Configures the ASP.NET Core app in three steps. ConfigureServices sets up NLog, MVC controllers,
 * the problems database context, routing and compression. ConfigureContainer registers the app's
 * providers in Autofac. Configure runs after both: it resolves three providers to start the
 * problem detector in the background, then builds the pipeline that serves the web front end's
 * files and the API controllers.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using Autofac;
using Autofac.Extensions.DependencyInjection;

using MiroNex.Common;
using MiroNex.Controllers;
using MiroNex.Middleware;
using MiroNex.ProblemsDetector;
using MiroNex.Settings;

using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.AspNetCore.Routing;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;

using System.Reflection;

namespace MiroNex
{
    public class Startup
    {
        public void Configure(IApplicationBuilder app)
        {
            // Resolving from the Autofac root returns the same single instances that controllers
            // receive, so the detector and the API share these provider objects.
            var lifetimeScope = app.ApplicationServices.GetAutofacRoot();
            var monitoringStructureProvider = lifetimeScope.Resolve<IMonitoringStructureProvider>();
            var problemsProvider = lifetimeScope.Resolve<IProblemsProvider>();
            var totalMonitoringInfoProvider = lifetimeScope.Resolve<ITotalMonitoringInfoProvider>();

            var problemDetector = new ProblemDetector(monitoringStructureProvider, problemsProvider, totalMonitoringInfoProvider);
            // The task is not awaited, so StartChecking runs on the thread pool while Configure
            // goes on building the pipeline.
            _ = Task.Run(() => problemDetector.StartChecking());

            var exePath = AppDomain.CurrentDomain.BaseDirectory;
            var monitoringWebPath = Path.Combine(exePath, "MonitoringWeb");
            // Without the web folder the front end's files are missing, but the api routes are served.
            IFileProvider fileProvider = Directory.Exists(monitoringWebPath) ? new PhysicalFileProvider(monitoringWebPath) : new NullFileProvider();
            var options = new FileServerOptions { EnableDefaultFiles = true, FileProvider = fileProvider };

            // Added first so that it wraps the responses of every later step.
            app.UseResponseCompression();

            app.UseStaticFiles(new StaticFileOptions
            {
                FileProvider = fileProvider
            });

            app.UseRouting();

            // Adds default documents, so a folder request such as / can be answered with that
            // folder's default file from the same provider.
            app.UseFileServer(options);

            app.UseEndpoints(endpoints => endpoints.MapControllers());

            // Placed last, so only requests that no file step or controller answered reach it.
            app.UseMiddleware<NotFoundMiddleware>();
        }

        public void ConfigureContainer(ContainerBuilder builder)
        {
            // Every registration is SingleInstance: one object per container, created on first
            // resolve. For example, AuthProvider reads or writes the auth file only at that point.
            builder.RegisterType<SettingsProvider>().As<ISettingsProvider>().SingleInstance();
            builder.RegisterType<MonitoringStructureProvider>().As<IMonitoringStructureProvider>().SingleInstance();

            builder.RegisterType<ProblemsDbProvider>().As<IProblemsProvider>().SingleInstance();
            builder.RegisterType<TotalMonitoringInfoProvider>().As<ITotalMonitoringInfoProvider>().SingleInstance();

            builder.RegisterType<EmailNotificationSender>().As<INotificationSender>().SingleInstance();

            builder.RegisterType<AuthProvider>().As<IAuthProvider>().SingleInstance();

            builder.RegisterType<MonitoringWebApiService>().As<IMonitoringWebApiService>().SingleInstance();
        }

        public void ConfigureServices(IServiceCollection services)
        {
            // Runs first so that the log targets exist before any service writes to them.
            MonitoringLogger.CreateLogger();

            // Получение текущей зборки
            var thisAssembly = Assembly.Load("MiroNex");

            services.AddLogging();

            // A null naming policy keeps property names as declared, such as ServerName, instead
            // of camelCase; the MiroNex assembly is added as an application part so its
            // controllers are found.
            services.AddControllers()
            .AddJsonOptions(options => options.JsonSerializerOptions.PropertyNamingPolicy = null)
            .PartManager.ApplicationParts.Add(new AssemblyPart(thisAssembly));

            // Both the context and its options are scoped, so each request scope gets its own.
            services.AddDbContext<ProblemsDbContext>(contextLifetime: ServiceLifetime.Scoped, optionsLifetime: ServiceLifetime.Scoped);

            services.AddRouting();
            services.AddResponseCompression(options =>
            {
                options.EnableForHttps = true;
            });
        }
    }
}
