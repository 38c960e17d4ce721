namespace Oblatix.ManicTime.Shared.AppSettings;

/// <summary>A user's own work time.</summary>
public record CustomWorkTime(int UserId);

/// <summary>An email report that is sent to a user.</summary>
public record EmailReport(int UserId);
