using System;
using System.IO;
using Microsoft.Extensions.Logging;

namespace Oblatix.ManicTime.Shared.Logging;

/// <summary>
/// Appends lines to the log file, &lt;LogsDir&gt;/Server.log; also the provider of the loggers that
/// write there.
/// </summary>
public class FileLoggerWriter : ILoggerProvider
{
    private readonly object _syncRoot = new();

    public string FilePath { get; }

    public FileLoggerWriter(string logsDir)
    {
        FilePath = Path.Combine(logsDir, "Server.log");
    }

    public void Write(string level, string message)
    {
        // Serializes appends from every logger of this writer within this process.
        lock (_syncRoot)
        {
            // Made on every write, so a deleted logs folder is recreated instead of failing the
            // write.
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
            // Times are UTC to the millisecond; a message with newlines spans several lines of the
            // file.
            File.AppendAllText(FilePath, $"{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss.fff} {level} {message}{Environment.NewLine}");
        }
    }

    public ILogger CreateLogger(string categoryName) => new FileLogger(this, categoryName);

    /// <summary>
    /// Nothing to release: each write opens and closes the file itself.
    /// </summary>
    public void Dispose()
    {
    }

    private sealed class FileLogger(FileLoggerWriter writer, string categoryName) : ILogger
    {
        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

        /// <summary>
        /// Trace and Debug are dropped; Information and above are written.
        /// </summary>
        public bool IsEnabled(LogLevel logLevel) => logLevel >= LogLevel.Information;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
        {
            if (IsEnabled(logLevel))
                writer.Write(logLevel.ToString().ToUpperInvariant(), $"{categoryName}: {formatter(state, exception)}{(exception == null ? "" : Environment.NewLine + exception)}");
        }
    }
}
