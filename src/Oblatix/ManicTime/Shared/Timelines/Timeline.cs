using Oblatix.ManicTime.Shared.Timelines.Diagnostics;

namespace Oblatix.ManicTime.Shared.Timelines;

/// <summary>
/// A timeline of a user. GroupUserId is the user whose timelines it is grouped under.
/// </summary>
public record Timeline(string TimelineKey, int OwnerId, int GroupUserId, TimelineSchema Schema, string? DeviceName)
{
    public string? GetDeviceDisplayName(TimelineEnvironment? environment) => environment?.DeviceName ?? DeviceName;
}

public record TimelineSchema(TimelineType Type);

public record TimelineType(string Name);
