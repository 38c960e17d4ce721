using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Oblatix.ManicTime.Server.Data;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Database.Users;

/// <summary>
/// The users in the server database.
/// </summary>
public class UserDatabase(ServerDatabase database, TimeProvider timeProvider) : IUserDatabase
{
    /// <summary>
    /// This order sets the column list, the parameter names and the insert values. A new column
    /// needs an entry here and in Read. UserId is left out because it is the key.
    /// </summary>
    private static readonly (string Name, Func<ServerUser, object?> Value)[] Fields =
    [
        ("UserType", u => u.UserType), ("UserKey", u => u.UserKey), ("Username", u => u.Username), ("DisplayName", u => u.DisplayName),
        ("Email", u => u.Email), ("Password", u => u.Password), ("Token", u => u.Token), ("CookieSecret", u => u.CookieSecret),
        ("LockSecret", u => u.LockSecret), ("PasswordResetSecret", u => u.PasswordResetSecret), ("PasswordResetDate", u => u.PasswordResetDate),
        ("MailError", u => u.MailError), ("PrimaryTeamId", u => u.PrimaryTeamId), ("State", u => u.State), ("Deleted", u => u.Deleted),
        ("LastSeen", u => u.LastSeen)
    ];

    /// <summary>
    /// UserId comes first so that Read can take it at ordinal 0.
    /// </summary>
    private static readonly string Columns = "UserId, " + string.Join(", ", Fields.Select(f => f.Name));

    private static ServerUser Read(SqliteDataReader r)
    {
        string? Text(string name) => r.IsDBNull(r.GetOrdinal(name)) ? null : r.GetString(r.GetOrdinal(name));
        DateTime? Date(string name) => r.IsDBNull(r.GetOrdinal(name)) ? null : r.GetDateTime(r.GetOrdinal(name));
        return new ServerUser
        {
            UserId = r.GetInt32(0), UserType = Text("UserType")!, UserKey = Text("UserKey")!, Username = Text("Username"),
            DisplayName = Text("DisplayName"), Email = Text("Email"), Password = Text("Password"), Token = Text("Token"),
            CookieSecret = Text("CookieSecret"), LockSecret = Text("LockSecret"), PasswordResetSecret = Text("PasswordResetSecret"),
            PasswordResetDate = Date("PasswordResetDate"), MailError = Text("MailError"),
            PrimaryTeamId = r.IsDBNull(r.GetOrdinal("PrimaryTeamId")) ? null : r.GetInt32(r.GetOrdinal("PrimaryTeamId")),
            State = r.GetInt32(r.GetOrdinal("State")), Deleted = r.GetBoolean(r.GetOrdinal("Deleted")), LastSeen = Date("LastSeen")
        };
    }

    public Task<ServerUser[]> GetAsync(UserDatabaseQuery query, CancellationToken cancellationToken)
    {
        var conditions = new List<string>();
        var parameters = new List<(string, object?)>();
        if (query.UserIds != null)
        {
            // Each id gets its own parameter, so ids 5 and 9 give "UserId IN (@id0, @id1)". A null
            // UserIds adds no filter.
            conditions.Add("UserId IN (" + string.Join(", ", query.UserIds.Select((_, i) => "@id" + i)) + ")");
            parameters.AddRange(query.UserIds.Select((id, i) => ("@id" + i, (object?)id)));
        }

        if (query.UserType != null)
        {
            // A null UserKey is still bound, and "UserKey = NULL" is never true, so such a query
            // matches no row.
            conditions.Add("UserType = @type AND UserKey = @key");
            parameters.Add(("@type", query.UserType));
            parameters.Add(("@key", query.UserKey));
        }

        if (query.Upn != null)
        {
            // NOCASE folds only ASCII letters.
            conditions.Add("Username = @upn COLLATE NOCASE");
            parameters.Add(("@upn", query.Upn));
        }

        // The conditions are joined with AND. With no conditions, every row returns, deleted users
        // included.
        var where = conditions.Count == 0 ? "" : " WHERE " + string.Join(" AND ", conditions);
        return Task.FromResult(database.Query($"SELECT {Columns} FROM Users{where} ORDER BY UserId", Read, parameters.ToArray()).ToArray());
    }

    public Task<ServerUser> SaveAsync(ServerUser updatedUser, CancellationToken cancellationToken)
    {
        // One parameter set serves both branches. The insert simply leaves @UserId unused.
        var parameters = Fields.Select(f => ("@" + f.Name, f.Value(updatedUser))).Append(("@UserId", updatedUser.UserId)).ToArray();
        if (updatedUser.UserId != ServerUser.NoId)
        {
            // If UserId matches no row, nothing changes and the user is still returned.
            database.Execute($"UPDATE Users SET {string.Join(", ", Fields.Select(f => f.Name + " = @" + f.Name))} WHERE UserId = @UserId", parameters);
            return Task.FromResult(updatedUser);
        }

        var userId = database.Query($"INSERT INTO Users ({string.Join(", ", Fields.Select(f => f.Name))}) VALUES ({string.Join(", ", Fields.Select(f => "@" + f.Name))}) RETURNING UserId",
            r => r.GetInt32(0), parameters).Single();
        // The with-expression returns a copy carrying the new id, while the passed record keeps
        // NoId.
        return Task.FromResult(updatedUser with { UserId = userId });
    }

    public async Task<ServerUser[]> GetAllUsersAsync(CancellationToken cancellationToken)
    {
        // Deleted users are dropped in memory after the query.
        return (await GetAsync(UserDatabaseQuery.All, cancellationToken).ConfigureAwait(false)).Where(u => !u.Deleted).ToArray();
    }

    public async Task<ServerUser[]> GetUsersAsync(CancellationToken cancellationToken, params int[] userIds)
    {
        return (await GetAsync(UserDatabaseQuery.All.WithUserIds(userIds), cancellationToken).ConfigureAwait(false)).Where(u => !u.Deleted).ToArray();
    }

    public Task DeleteAsync(int userId, CancellationToken cancellationToken)
    {
        database.Execute("DELETE FROM Users WHERE UserId = @userId", ("@userId", userId));
        return Task.CompletedTask;
    }

    public Task RemoveExpiredPasswordResetsAsync(CancellationToken cancellationToken)
    {
        // Rows with a null PasswordResetDate stay untouched, because comparing NULL is never true.
        database.Execute("UPDATE Users SET PasswordResetSecret = NULL, PasswordResetDate = NULL WHERE PasswordResetDate < @now", ("@now", timeProvider.GetUtcNow().UtcDateTime));
        return Task.CompletedTask;
    }
}
