using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.StartupServices;

namespace Oblatix.ManicTime.Shared.Screenshots;

/// <summary>
/// Prepares the screenshot storage of the provider that the screenshot settings name (LocalDisk is
/// the one known): makes the screenshots folder.
/// </summary>
public class ScreenshotStorageConfigurationService(GlobalAppSettings globalAppSettings) : IStartupService
{
    public static string DefaultProviderName { get; set; } = "LocalDisk";

    public Task StartAsync(CancellationToken cancellationToken)
    {
        var snapshot = globalAppSettings.GetSnapshotForGlobalScope();
        var settings = snapshot.GetScreenshotsSettings();
        var provider = settings.StorageProvider ?? DefaultProviderName;
        if (provider != "LocalDisk")
            throw new NotSupportedException($"Screenshot storage provider {provider} is not supported.");

        Directory.CreateDirectory(settings.GetDir(snapshot.DataDir()));
        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
}
