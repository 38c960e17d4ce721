using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.Timelines.Diagnostics;

namespace Oblatix.ManicTime.Shared.Timelines;

public interface ITimelineService
{
    Task<Timeline[]> GetTimelinesAsync(CancellationToken cancellationToken);

    /// <summary>Null when there is no timeline of that key.</summary>
    Task<Timeline?> GetTimelineAsync(string timelineKey, CancellationToken cancellationToken);

    /// <summary>Deletes the timeline and its tags, and logs the reason.</summary>
    Task DeleteTimelineAsync(string timelineKey, string reason, TimelineEnvironment? systemEnvironment, CancellationToken cancellationToken);
}
