using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.AppSettings;

namespace Oblatix.ManicTime.Server.Screenshots;

public class ScreenshotsDiagnosticsService(GlobalAppSettings globalAppSettings)
{
    /// <summary>Deletes the user's folder of screenshots, &lt;screenshots dir&gt;/&lt;userId&gt;.</summary>
    public Task DeleteScreenshotsForUserAsync(string userId, CancellationToken cancellationToken)
    {
        var snapshot = globalAppSettings.GetSnapshotForGlobalScope();
        var dir = Path.Combine(snapshot.GetScreenshotsSettings().GetDir(snapshot.DataDir()), userId);
        if (Directory.Exists(dir))
            Directory.Delete(dir, true);
        return Task.CompletedTask;
    }
}
