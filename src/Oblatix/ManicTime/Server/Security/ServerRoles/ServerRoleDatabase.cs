using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Server.Data;

namespace Oblatix.ManicTime.Server.Security.ServerRoles;

/// <summary>
/// The server roles of the users.
/// </summary>
public class ServerRoleDatabase(ServerDatabase database)
{
    /// <summary>The built-in role that holds every operation.</summary>
    public const string Administrator = "Administrator";

    public Task AddUserToServerRoleAsync(string role, int userId, CancellationToken cancellationToken)
    {
        database.Execute("INSERT OR IGNORE INTO ServerRoleUsers (Role, UserId) VALUES (@role, @userId)", ("@role", role), ("@userId", userId));
        return Task.CompletedTask;
    }

    public Task<string[]> GetServerRolesForUserAsync(int userId, CancellationToken cancellationToken)
    {
        return Task.FromResult(database.Query("SELECT Role FROM ServerRoleUsers WHERE UserId = @userId", r => r.GetString(0), ("@userId", userId)).ToArray());
    }

    public Task RemoveUserFromAllServerRolesAsync(int userId, CancellationToken cancellationToken)
    {
        database.Execute("DELETE FROM ServerRoleUsers WHERE UserId = @userId", ("@userId", userId));
        return Task.CompletedTask;
    }
}
