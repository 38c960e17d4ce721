using System;
using System.IO;

namespace Oblatix.ManicTime.Shared.Logging;

/// <summary>
/// Appends lines to the log file, &lt;LogsDir&gt;/Server.log.
/// </summary>
public class FileLoggerWriter
{
    private readonly object _syncRoot = new();

    public string FilePath { get; }

    public FileLoggerWriter(string logsDir)
    {
        FilePath = Path.Combine(logsDir, "Server.log");
    }

    public void Write(string level, string message)
    {
        lock (_syncRoot)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
            File.AppendAllText(FilePath, $"{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss.fff} {level} {message}{Environment.NewLine}");
        }
    }
}
