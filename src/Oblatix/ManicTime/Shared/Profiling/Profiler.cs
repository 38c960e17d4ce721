using System;
using System.Collections.Concurrent;
using System.Diagnostics;

namespace Oblatix.ManicTime.Shared.Profiling;

/// <summary>
/// Times named tasks and keeps their counts and totals.
/// </summary>
public static class Profiler
{
    internal static readonly ConcurrentDictionary<string, (int Count, TimeSpan Total)> Totals = new();

    public static IDisposable Task(string name) => new TimedTask(name);

    /// <summary>
    /// A null detail times under the bare name; otherwise "name.detail", e.g. "Sync.Tags".
    /// </summary>
    public static IDisposable Task(string name, string? detail) => new TimedTask(detail == null ? name : name + "." + detail);

    public static IDisposable NewTask(string name) => new TimedTask(name);

    private sealed class TimedTask(string name) : IDisposable
    {
        private readonly Stopwatch _stopwatch = Stopwatch.StartNew();

        /// <summary>
        /// Each Dispose adds one sample, so disposing twice counts the task twice.
        /// </summary>
        public void Dispose()
        {
            var elapsed = _stopwatch.Elapsed;
            // Runs of 5 ms and 7 ms under one name give (2, 12 ms); the update lambda may run more
            // than once under contention, so it must stay free of side effects.
            Totals.AddOrUpdate(name, (1, elapsed), (_, total) => (total.Count + 1, total.Total + elapsed));
        }
    }
}
