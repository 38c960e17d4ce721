using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.ManicTime.Shared.StartupServices;

/// <summary>
/// Starts the startup services in their order of registration and stops them in reverse.
/// </summary>
public class StartupServiceController(IEnumerable<IStartupService> services)
{
    public async Task StartAllServicesAsync(CancellationToken cancellationToken)
    {
        // One at a time: each service finishes starting before the next begins; a throw leaves
        // earlier ones running.
        foreach (var service in services)
            await service.StartAsync(cancellationToken).ConfigureAwait(false);
    }

    public async Task StopAllServicesAsync(TimeSpan timeout, CancellationToken cancellationToken)
    {
        // Either the caller's token or the timeout cancels; the timeout covers all stops together,
        // not each one.
        using var timeoutSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        timeoutSource.CancelAfter(timeout);
        foreach (var service in services.Reverse())
            await service.StopAsync(timeoutSource.Token).ConfigureAwait(false);
    }
}
