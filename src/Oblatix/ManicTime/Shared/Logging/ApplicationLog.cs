using System;
using Oblatix.ManicTime.Shared.Logging.LogEntries;

namespace Oblatix.ManicTime.Shared.Logging;

/// <summary>
/// The application log: writes into the log file of the program's <see cref="FileLoggerWriter"/>.
/// </summary>
public static class ApplicationLog
{
    /// <summary>Set once at start; before that entries are dropped.</summary>
    public static FileLoggerWriter? Writer { get; set; }

    public static void WriteInfo(string message) => Writer?.Write("INFO", message);

    public static void WriteInfo(string format, params object[] args) => WriteInfo(string.Format(format, args));

    public static void WriteInfo(ApplicationStopLogEntry entry) => WriteInfo(entry.ToString());

    public static void WriteError(Exception exception) => Writer?.Write("ERROR", exception.ToString());
}
