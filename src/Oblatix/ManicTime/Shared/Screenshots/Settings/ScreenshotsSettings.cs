namespace Oblatix.ManicTime.Shared.Screenshots.Settings;

/// <summary>
/// Screenshot settings. A null Dir means &lt;DataDir&gt;/Screenshots, a null StorageProvider the
/// default one.
/// </summary>
public record ScreenshotsSettings(bool Enabled, string? Dir, string? StorageProvider, int? KeepDays, bool Configured)
{
    public string GetDir(string dataDir) => Dir ?? System.IO.Path.Combine(dataDir, "Screenshots");
}
