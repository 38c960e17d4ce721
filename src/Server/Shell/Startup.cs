using System.IO;
using System.Reflection;
using Autofac;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Oblatix.ManicTime.Server.AppInsights;
using Oblatix.ManicTime.Server.Ui;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;

namespace Server.Shell
{
    /// <summary>
    /// The web host's services and request pipeline.
    /// </summary>
    public class Startup(IContainer container, Assembly[] additionalControllerAssemblies)
    {
        public void ConfigureServices(IServiceCollection services)
        {
            var configuration = container.Resolve<GlobalAppSettings>().GetSnapshotForGlobalScope().Configuration;
            // Controllers are found only in this assembly and in each extra one given to the
            // constructor. A controller outside them gets no route from MapControllers.
            var mvc = services.AddControllers().AddNewtonsoftJson().AddApplicationPart(typeof(Startup).Assembly);
            foreach (var assembly in additionalControllerAssemblies)
                mvc.AddApplicationPart(assembly);
            services.AddAuthorization();
            // Telemetry is collected only where a connection string names its destination; else the
            // sampling settings act on a configuration that sends nothing.
            if (configuration["ApplicationInsights:ConnectionString"] != null)
                services.AddApplicationInsightsTelemetry();
            else
                services.AddSingleton(new TelemetryConfiguration());
            // Bound whether or not telemetry is sent. ConfigureAppInsights in Configure applies
            // these sampling settings to the TelemetryConfiguration registered above.
            services.Configure<AppInsightsSamplingSettings>(configuration.GetSection("AppInsightsSampling"));
            services.AddAutofacDataProtection(container);
        }

        public void Configure(IApplicationBuilder app)
        {
            app.ConfigureAppInsights();
            // PhysicalFileProvider throws when its root folder is missing, so static files are
            // served only when the folder exists.
            if (Directory.Exists(FileServer.RootPath))
                app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(FileServer.RootPath) });
            app.UseRouting();
            app.UseUi();
            // UseAuthorization must sit between UseRouting and UseEndpoints. There it sees the
            // matched endpoint's authorization metadata before the endpoint runs.
            app.UseAuthorization();
            app.UseEndpoints(endpoints => endpoints.MapControllers());
        }
    }
}
