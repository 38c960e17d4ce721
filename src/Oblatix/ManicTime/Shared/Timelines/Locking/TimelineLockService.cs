using System;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.AsyncHelpers;

namespace Oblatix.ManicTime.Shared.Timelines.Locking;

public class TimelineLockService
{
    private readonly AsyncLockWithKey _locks = new(false);

    /// <summary>An exclusive lock on the timeline, released on Dispose; past the timeout a TimeoutException.</summary>
    public Task<IDisposable> LockTimelineForUpdateAsync(string timelineKey, TimeSpan timeout, CancellationToken cancellationToken)
    {
        return _locks.LockAsync(timelineKey, timeout, cancellationToken);
    }
}
