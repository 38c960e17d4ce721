using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.ManicTime.Shared.StartupServices;

/// <summary>
/// A service that runs when the server starts, before the web host, and stops with it.
/// </summary>
public interface IStartupService
{
    Task StartAsync(CancellationToken cancellationToken);

    Task StopAsync(CancellationToken cancellationToken);
}
