using System;
using System.Linq;
using System.Reflection;
using Autofac;
using Autofac.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Logging;

namespace Oblatix.ManicTime.Server.Web;

/// <summary>
/// Kestrel on the configured Urls; its ASP.NET services live in a child scope of the container.
/// </summary>
public class KestrelWebHost(IContainer container, GlobalAppSettings globalAppSettings) : IWebHost
{
    private IHost? _host;

    public string Url { get; private set; } = "";

    /// <summary>
    /// TStartup needs a constructor that takes the container and the assembly array, since it is
    /// created through Activator with those two arguments.
    /// </summary>
    public void Initialize<TStartup>(Assembly[] additionalControllerAssemblies, FileLoggerWriter fileLoggerWriter) where TStartup : class
    {
        var configuration = globalAppSettings.GetSnapshotForGlobalScope().Configuration;
        // ASP.NET registrations go into a child lifetime scope of the container. Without a Urls
        // setting the host listens on port 8080 of the loopback address.
        _host = new HostBuilder()
            .UseServiceProviderFactory(new AutofacChildLifetimeScopeServiceProviderFactory(container.BeginLifetimeScope))
            .ConfigureAppConfiguration(builder => builder.AddConfiguration(configuration))
            .ConfigureLogging(logging => logging.AddConfiguration(configuration.GetSection("Logging")).AddProvider(fileLoggerWriter))
            .ConfigureWebHost(web => web
                .UseKestrel()
                .UseUrls(configuration["Urls"] ?? "http://127.0.0.1:8080")
                .UseStartup(_ => (TStartup)Activator.CreateInstance(typeof(TStartup), container, additionalControllerAssemblies)!))
            .Build();
    }

    public bool Start()
    {
        // Throws NullReferenceException if Initialize was not called first.
        _host!.Start();
        // Read after Start, so this is the address Kestrel actually bound. With several addresses
        // only the first is kept.
        Url = _host.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
        return true;
    }

    public void Stop(string reason)
    {
        ApplicationLog.WriteInfo("Stopping server (" + reason + ")...");
        // Blocks until the host has stopped. Without Initialize it does nothing.
        _host?.StopAsync().GetAwaiter().GetResult();
    }

    public void Dispose() => _host?.Dispose();
}
