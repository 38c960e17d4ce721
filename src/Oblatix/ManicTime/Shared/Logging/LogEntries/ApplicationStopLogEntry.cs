namespace Oblatix.ManicTime.Shared.Logging.LogEntries;

/// <summary>
/// The entry written when the server shuts down.
/// </summary>
public record ApplicationStopLogEntry
{
    public override string ToString() => "Application stopped.";
}
