using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Shared.Teams;

namespace Oblatix.ManicTime.Server.Teams;

public class TeamMembersChecker(TeamDatabase teamDatabase, IUserAccessor userAccessor)
{
    /// <summary>
    /// The other members of the teams that the current user manages; managers hold ViewUsers over
    /// them, and no other operation.
    /// </summary>
    public async Task<TeamMember[]> GetOtherTeamMembersCurrentUserIsAuthorizedAsync(Operation operation, CancellationToken cancellationToken)
    {
        if (operation != Operation.ViewUsers)
            return [];

        var userId = userAccessor.User.UserId;
        var teams = await teamDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false);
        return teams.Where(t => t.Members.Any(m => m.UserId == userId && m.IsManager))
            .SelectMany(t => t.Members)
            .Where(m => m.UserId != userId)
            .ToArray();
    }
}
