using System;
using Autofac;
using Autofac.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Oblatix.ManicTime.Server.Authentication.ManicTime;
using Oblatix.ManicTime.Server.Data;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.StartupServices;

namespace Oblatix.ManicTime.Server;

public static class AutofacConfiguratorFactory
{
    public static AutofacConfigurator Create(GlobalAppSettings globalAppSettings, ServerStartupArguments startupArguments)
    {
        return new AutofacConfigurator(globalAppSettings, startupArguments);
    }
}

/// <summary>
/// Builds the one container of the program.
/// </summary>
public class AutofacConfigurator(GlobalAppSettings globalAppSettings, ServerStartupArguments startupArguments)
{
    public IServiceProvider Configure()
    {
        var services = new ServiceCollection();
        services.AddLogging();

        var builder = new ContainerBuilder();
        builder.Populate(services);

        builder.RegisterInstance(globalAppSettings);
        builder.RegisterInstance(startupArguments);
        builder.RegisterInstance(TimeProvider.System);
        builder.Register(c => c.Resolve<GlobalAppSettings>().GetSnapshot()).As<IGlobalAppSettingsSnapshot>();
        builder.RegisterInstance(new ServerDatabase(globalAppSettings.GetSnapshotForGlobalScope().DataDir()));

        builder.RegisterType<StorageConfigurationStartupService>().As<IStartupService>();
        builder.RegisterType<StartupServiceController>().SingleInstance();

        builder.RegisterModule<LicenseAutofacModule>();
        builder.RegisterModule<ManicTimeAuthenticationModule>();

        IContainer container = null!;
        builder.Register(_ => container).As<IContainer>().ExternallyOwned();
        container = builder.Build();
        return new AutofacServiceProvider(container);
    }
}
