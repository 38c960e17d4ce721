using Oblatix.ManicTime.Shared.AppSettings;

namespace Oblatix.ManicTime.Server.Host.WindowsService;

public static class WindowsServiceHelper
{
    public static string ServiceName { get; private set; } = "ManicTimeServer";

    /// <summary>Takes the service name from the WindowsServiceName setting, when it is set.</summary>
    public static void Initialize(GlobalAppSettings appSettings)
    {
        ServiceName = appSettings.GetSnapshotForGlobalScope().Configuration["WindowsServiceName"] ?? ServiceName;
    }
}
