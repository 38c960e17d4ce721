using System;
using System.Net.Mail;

namespace Oblatix.ManicTime.Shared.Users;

/// <summary>
/// A user of the server's own accounts; the username is an email address.
/// </summary>
public class ManicTimeUser(string username, string? displayName = null, string? password = null, string? token = null,
    string? cookieSecret = null, string? lockSecret = null, string? passwordResetSecret = null) : IUserSource
{
    public string UserType => "ManicTime";
    /// <summary>
    /// Lowercased with the invariant culture, so "ABC" and "abc" give one key.
    /// </summary>
    public string UserKey => Username.ToLowerInvariant();
    public string Upn => Username;
    public string Username { get; } = username;
    public string? DisplayName { get; } = displayName;
    public string? Password { get; } = password;
    public string? Token { get; } = token;
    public string? CookieSecret { get; } = cookieSecret;
    public string? LockSecret { get; } = lockSecret;
    public string? PasswordResetSecret { get; } = passwordResetSecret;
    public DateTime? PasswordResetDate { get; set; }

    /// <summary>
    /// Rejects the "Name &lt;address&gt;" form: it parses, but its Address differs from the whole
    /// string.
    /// </summary>
    public bool ValidateEmail() => MailAddress.TryCreate(Username, out var address) && address.Address == Username;

    /// <summary>
    /// Email is the username and the state is always active; PasswordResetDate is read at the time
    /// of the call.
    /// </summary>
    public ServerUser ToServerUser(int userId, DateTime? lastSeen) =>
        ServerUser.CreateNew(UserType, UserKey, Username, DisplayName, Username, Password, Token, CookieSecret, LockSecret, ServerUser.ActiveState)
            with { UserId = userId, LastSeen = lastSeen, PasswordResetSecret = PasswordResetSecret, PasswordResetDate = PasswordResetDate };
}
