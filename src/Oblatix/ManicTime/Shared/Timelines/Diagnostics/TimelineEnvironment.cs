namespace Oblatix.ManicTime.Shared.Timelines.Diagnostics;

/// <summary>
/// The device a timeline is read or changed from.
/// </summary>
public record TimelineEnvironment(string? DeviceName);
