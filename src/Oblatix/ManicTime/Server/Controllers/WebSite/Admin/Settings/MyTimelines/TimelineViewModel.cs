/*
 * Timeline data for the settings page. The non-nullable strings start as null until they are
 * assigned, and two flags tell whether delete and merge are offered.
 */
using System;

namespace Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Settings.MyTimelines;

public class TimelineViewModel
{
    public string Username { get; set; } = null!;
    public string TimelineKey { get; set; } = null!;
    public string? SchemaName { get; set; }
    public string DisplayName { get; set; } = null!;
    public DateTime UpdatedUtcTime { get; set; }
    public int CurrentChangeId { get; set; }
    public string Version { get; set; } = null!;
    public string? DeviceDisplayName { get; set; }
    public bool CanDelete { get; set; }
    public bool CanMerge { get; set; }
}
