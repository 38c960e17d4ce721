namespace Oblatix.ManicTime.Shared.Users;

/// <summary>
/// Which users to read; deleted users are included.
/// </summary>
public record UserDatabaseQuery(int[]? UserIds = null, string? UserType = null, string? UserKey = null, string? Upn = null)
{
    /// <summary>
    /// No filters: every user, deleted ones too.
    /// </summary>
    public static readonly UserDatabaseQuery All = new();

    /// <summary>
    /// Replaces any earlier ids rather than adding to them.
    /// </summary>
    public UserDatabaseQuery WithUserIds(params int[] userIds) => this with { UserIds = userIds };

    public UserDatabaseQuery WithUserId(int userId) => WithUserIds(userId);

    public UserDatabaseQuery WithUserTypeAndKey(string userType, string userKey) => this with { UserType = userType, UserKey = userKey };

    public UserDatabaseQuery WithUserMatchingUpn(string upn) => this with { Upn = upn };
}
