using System;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Server.Data;
using Oblatix.ManicTime.Shared.AppSettings;

namespace Oblatix.ManicTime.Shared.StartupServices;

/// <summary>
/// Prepares the storage of the provider that the settings name (SQLite is the one known), and
/// stores the date of the first start.
/// </summary>
public class StorageConfigurationStartupService(GlobalAppSettings globalAppSettings, ServerDatabase database, TimeProvider timeProvider) : IStartupService
{
    public static string DefaultProviderName { get; set; } = "SQLite";

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        var snapshot = globalAppSettings.GetSnapshotForGlobalScope();
        // The StorageProvider setting, else the default; anything but SQLite stops start-up.
        var provider = snapshot.Configuration["StorageProvider"] ?? DefaultProviderName;
        if (provider != "SQLite")
            throw new NotSupportedException($"Storage provider {provider} is not supported.");

        // Runs on every start, before the first-start check below.
        database.CreateSchema();

        // Written only when missing, so it keeps the day of the first start.
        if (snapshot.Get<DateOnly?>(GlobalAppSetting.AppFirstStartupDate) == null)
        {
            using var updater = await globalAppSettings.GetUpdaterForGlobalScopeAsync(cancellationToken).ConfigureAwait(false);
            // The UTC day, so near midnight it can differ from the local date.
            updater.Set(nameof(GlobalAppSetting.AppFirstStartupDate), DateOnly.FromDateTime(timeProvider.GetUtcNow().UtcDateTime));
            await updater.CommitAsync(cancellationToken).ConfigureAwait(false);
        }
    }

    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
}
