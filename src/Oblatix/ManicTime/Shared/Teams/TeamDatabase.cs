using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Server.Data;

namespace Oblatix.ManicTime.Shared.Teams;

/// <summary>
/// The teams and their members in the server database.
/// </summary>
public class TeamDatabase(ServerDatabase database)
{
    public Task<Team[]> GetAllAsync(CancellationToken cancellationToken)
    {
        // Members are read in one query and grouped by team; a team without members gets an empty
        // array from the lookup.
        var members = database.Query("SELECT TeamId, UserId, IsManager FROM TeamMembers", r => (TeamId: r.GetInt32(0), Member: new TeamMember(r.GetInt32(1), r.GetBoolean(2))))
            .ToLookup(m => m.TeamId, m => m.Member);
        // Teams come in id order; members in the order the database returns them.
        return Task.FromResult(database.Query("SELECT TeamId, Name FROM Teams ORDER BY TeamId", r => new Team(r.GetInt32(0), r.GetString(1), members[r.GetInt32(0)].ToArray())).ToArray());
    }

    /// <summary>Inserts a team with id 0; returns the saved team with its id.</summary>
    public Task<Team> SaveAsync(Team team, CancellationToken cancellationToken)
    {
        using var connection = database.Open();
        using var transaction = connection.BeginTransaction();
        var teamId = team.TeamId;
        // Id 0 means a new team; its id comes back through RETURNING.
        if (teamId == 0)
        {
            using var insert = ServerDatabase.CreateCommand(connection, "INSERT INTO Teams (Name) VALUES (@name) RETURNING TeamId", ("@name", team.Name));
            teamId = Convert.ToInt32(insert.ExecuteScalar());
        }
        else
        {
            // All members of an existing team are deleted and re-inserted, so Members must be the
            // complete new list.
            using var update = ServerDatabase.CreateCommand(connection, "UPDATE Teams SET Name = @name WHERE TeamId = @teamId; DELETE FROM TeamMembers WHERE TeamId = @teamId", ("@name", team.Name), ("@teamId", teamId));
            update.ExecuteNonQuery();
        }

        foreach (var member in team.Members)
        {
            using var insertMember = ServerDatabase.CreateCommand(connection, "INSERT INTO TeamMembers (TeamId, UserId, IsManager) VALUES (@teamId, @userId, @isManager)",
                ("@teamId", teamId), ("@userId", member.UserId), ("@isManager", member.IsManager));
            insertMember.ExecuteNonQuery();
        }

        // Committed only after every member row is written.
        transaction.Commit();
        return Task.FromResult(team with { TeamId = teamId });
    }
}
