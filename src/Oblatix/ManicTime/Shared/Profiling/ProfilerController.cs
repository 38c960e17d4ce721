using System;
using System.Linq;
using Oblatix.ManicTime.Shared.Logging;

namespace Oblatix.ManicTime.Shared.Profiling;

public static class ProfilerController
{
    /// <summary>Writes the totals of the timed tasks to the application log.</summary>
    public static void Stop(Func<TimeSpan> appTime)
    {
        ApplicationLog.WriteInfo("Profiler: application time {0}", appTime());
        foreach (var (name, total) in Profiler.Totals.OrderBy(x => x.Key))
            ApplicationLog.WriteInfo("Profiler: {0} x{1}, {2} ms", name, total.Count, (long)total.Total.TotalMilliseconds);
    }
}
