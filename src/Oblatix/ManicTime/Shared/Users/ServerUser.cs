using System;

namespace Oblatix.ManicTime.Shared.Users;

/// <summary>
/// A user of the server. Each change returns a changed copy.
/// </summary>
public record ServerUser
{
    /// <summary>
    /// A user with NoId is not saved yet; SaveAsync inserts it.
    /// </summary>
    public const int NoId = 0;
    public const int ActiveState = 1;
    public const int ArchivedState = 2;
    public const int DeactivatedState = 3;

    public int UserId { get; init; } = NoId;
    public string UserType { get; init; } = null!;
    public string UserKey { get; init; } = null!;
    public string? Username { get; init; }
    public string? DisplayName { get; init; }
    public string? Email { get; init; }
    /// <summary>The password hash.</summary>
    public string? Password { get; init; }
    public string? Token { get; init; }
    public string? CookieSecret { get; init; }
    public string? LockSecret { get; init; }
    public string? PasswordResetSecret { get; init; }
    public DateTime? PasswordResetDate { get; init; }
    public string? MailError { get; init; }
    public int? PrimaryTeamId { get; init; }
    public int State { get; init; } = ActiveState;
    public bool Deleted { get; init; }
    public DateTime? LastSeen { get; init; }

    /// <summary>
    /// UserId stays NoId, so the result is a new, unsaved user.
    /// </summary>
    public static ServerUser CreateNew(string userType, string userKey, string? username, string? displayName, string? email,
        string? password, string? token, string? cookieSecret, string? lockSecret, int state)
    {
        return new ServerUser
        {
            UserType = userType, UserKey = userKey, Username = username, DisplayName = displayName, Email = email,
            Password = password, Token = token, CookieSecret = cookieSecret, LockSecret = lockSecret, State = state
        };
    }

    /// <summary>
    /// Archived and deactivated are states; Deleted is a separate flag, so a user can be both.
    /// </summary>
    public ServerUser Archive() => this with { State = ArchivedState };

    public ServerUser Deactivate() => this with { State = DeactivatedState };

    /// <summary>
    /// UserKey changes with the username, so the key can follow a renamed account.
    /// </summary>
    public ServerUser Update(string? username, string? displayName, string userKey) => this with { Username = username, DisplayName = displayName, UserKey = userKey };

    /// <summary>
    /// Same as the three-field update, then Email is set; the other overload leaves Email as it is.
    /// </summary>
    public ServerUser Update(string? username, string? displayName, string userKey, string? email) => Update(username, displayName, userKey) with { Email = email };

    /// <summary>
    /// Only the flag changes; id and data stay.
    /// </summary>
    public ServerUser Delete() => this with { Deleted = true };

    public ServerUser ForgetPassword(string passwordResetSecret, DateTime passwordResetDate) => this with { PasswordResetSecret = passwordResetSecret, PasswordResetDate = passwordResetDate };

    /// <summary>
    /// Also clears the pending reset; ResetPasswordHard keeps it.
    /// </summary>
    public ServerUser ResetPassword(string password, string token, string cookieSecret) => ResetPasswordHard(password, token, cookieSecret) with { PasswordResetSecret = null, PasswordResetDate = null };

    /// <summary>
    /// Keeps LockSecret and any pending reset.
    /// </summary>
    public ServerUser ResetPasswordHard(string password, string token, string cookieSecret) => this with { Password = password, Token = token, CookieSecret = cookieSecret };

    /// <summary>
    /// Clears LockSecret; a pending reset stays.
    /// </summary>
    public ServerUser Unlock(string password, string token, string cookieSecret) => ResetPasswordHard(password, token, cookieSecret) with { LockSecret = null };

    public ServerUser SetPrimaryTeamId(int? primaryTeamId) => this with { PrimaryTeamId = primaryTeamId };

    public ServerUser SetMailError(string? mailError) => this with { MailError = mailError };
}
