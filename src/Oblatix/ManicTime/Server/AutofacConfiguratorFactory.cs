using System;
using Autofac;
using Autofac.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Oblatix.ManicTime.Server.ActiveDirectory;
using Oblatix.ManicTime.Server.Authentication.ManicTime;
using Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Settings.MyTimelines;
using Oblatix.ManicTime.Server.Data;
using Oblatix.ManicTime.Server.Database.Users;
using Oblatix.ManicTime.Server.LeaveOfAbsence;
using Oblatix.ManicTime.Server.LeaveOfAbsence.AllowedLeaves;
using Oblatix.ManicTime.Server.Notifications;
using Oblatix.ManicTime.Server.Plugins.TagCombinationsStore;
using Oblatix.ManicTime.Server.Screenshots;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Server.Security.ServerRoles;
using Oblatix.ManicTime.Server.ServerTagging;
using Oblatix.ManicTime.Server.Teams;
using Oblatix.ManicTime.Server.Timelines;
using Oblatix.ManicTime.Server.Users;
using Oblatix.ManicTime.Server.Users.Filtering;
using Oblatix.ManicTime.Server.Web;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.Multitenancy;
using Oblatix.ManicTime.Shared.ProductivityAndCategories.Settings;
using Oblatix.ManicTime.Shared.Screenshots;
using Oblatix.ManicTime.Shared.StartupServices;
using Oblatix.ManicTime.Shared.Tagging;
using Oblatix.ManicTime.Shared.Teams;
using Oblatix.ManicTime.Shared.Timelines;
using Oblatix.ManicTime.Shared.Timelines.Locking;
using Oblatix.ManicTime.Shared.Users;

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
        // The container's own loggers write to the log file; the web host adds its provider itself.
        if (ApplicationLog.Writer != null)
            services.AddSingleton<ILoggerFactory>(new LoggerFactory([ApplicationLog.Writer]));

        var builder = new ContainerBuilder();
        // Populate runs first so that registrations below override the same services from it,
        // since Autofac uses the last registration.
        builder.Populate(services);

        builder.RegisterInstance(globalAppSettings);
        builder.RegisterInstance(startupArguments);
        builder.RegisterInstance(TimeProvider.System);
        // This is not a single instance, so each resolve takes a fresh snapshot of the current
        // settings.
        builder.Register(c => c.Resolve<GlobalAppSettings>().GetSnapshot()).As<IGlobalAppSettingsSnapshot>();
        // The data folder is read once here, so a later DataDir change does not move the database.
        builder.RegisterInstance(new ServerDatabase(globalAppSettings.GetSnapshotForGlobalScope().DataDir()));

        // Both start-up services resolve as IEnumerable<IStartupService>, in this registration
        // order.
        builder.RegisterType<StorageConfigurationStartupService>().As<IStartupService>();
        builder.RegisterType<ScreenshotStorageConfigurationService>().As<IStartupService>();
        builder.RegisterType<KestrelWebHost>().As<IWebHost>();
        builder.RegisterType<StartupServiceController>().SingleInstance();

        // One shared instance serves all three interfaces.
        builder.RegisterType<CurrentUserContext>().As<IUserContextScopeFactory>().As<IUserAccessor>().As<IAuthorizationTokenAccessor>().SingleInstance();
        builder.RegisterType<ServerRoleDatabase>().SingleInstance();

        builder.RegisterType<UserDatabase>().As<IUserDatabase>().SingleInstance();
        builder.RegisterType<PasswordHasher>().SingleInstance();
        builder.RegisterType<TokenGenerator>().SingleInstance();
        builder.RegisterType<WindowsUserFinder>().As<IWindowsUserFinder>().SingleInstance();
        builder.RegisterType<TeamDatabase>().SingleInstance();
        builder.RegisterType<TeamMembersChecker>();
        builder.RegisterType<MultitenancySettings>().As<IMultitenancySettings>().SingleInstance();
        builder.RegisterType<VisibleUsersChecker>();
        builder.RegisterType<ErrorHelper>();
        builder.RegisterActiveDirectory();
        builder.RegisterType<UserService>().AsSelf().As<IUserService>();
        builder.RegisterType<TenantContext>();
        builder.RegisterType<LeaveService>();
        builder.RegisterType<LeaveTypeDatabase>();
        builder.RegisterType<AnnualLeaveDatabase>();
        builder.RegisterType<NotificationService>();
        builder.RegisterType<TagCombinationListDatabase>();
        builder.RegisterType<AssignmentUpdaterFactory>();
        builder.RegisterType<ScreenshotsDiagnosticsService>();

        builder.RegisterType<TimelineService>().As<ITimelineService>().SingleInstance();
        builder.RegisterType<ServerTagTimelineService>().SingleInstance();
        builder.RegisterType<TagImportService>().SingleInstance();
        builder.RegisterType<TimelineLockService>().SingleInstance();

        builder.RegisterModule<LicenseAutofacModule>();
        builder.RegisterModule<MyTimelinesModule>();
        // This module registers FileXmlRepository, which AddAutofacDataProtection resolves from
        // this container.
        builder.RegisterModule<ManicTimeAuthenticationModule>();

        // The lambda reads container only when it is resolved, which is after Build assigns it.
        // ExternallyOwned keeps the container from disposing itself.
        IContainer container = null!;
        builder.Register(_ => container).As<IContainer>().ExternallyOwned();
        container = builder.Build();
        return new AutofacServiceProvider(container);
    }
}
