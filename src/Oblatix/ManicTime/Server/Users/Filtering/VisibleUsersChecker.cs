/*
 * Works out which server users the current user may see. A null id list means all users, and an
 * empty list means none. With multitenancy enabled only the current user is ever visible.
 * Otherwise users are loaded from the user database and either returned in full for holders of the
 * ViewUsers operation, or narrowed to the current user plus team members the current user is
 * authorized to view.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Server.Teams;
using Oblatix.ManicTime.Shared.Multitenancy;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Users.Filtering;

public class VisibleUsersChecker
{
    private readonly IUserAccessor _userAccessor;
    private readonly IUserDatabase _userDatabase;
    private readonly IMultitenancySettings _multitenancySettings;
    private readonly TeamMembersChecker _teamMembersChecker;
    private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;

    public VisibleUsersChecker(
        IAuthorizationTokenAccessor authorizationTokenAccessor,
        IUserAccessor userAccessor, IUserDatabase userDatabase, IMultitenancySettings multitenancySettings, TeamMembersChecker teamMembersChecker)
    {
        _authorizationTokenAccessor = authorizationTokenAccessor;
        _userAccessor = userAccessor;
        _userDatabase = userDatabase;
        _multitenancySettings = multitenancySettings;
        _teamMembersChecker = teamMembersChecker;
    }

    /// <summary>
    /// Passes null, which downstream means no id filter, so every user is loaded before the
    /// permission checks run.
    /// </summary>
    public async Task<ServerUser[]> GetAllUsersVisibleToCurrentUserAsync(CancellationToken cancellationToken = default)
    {
        return await GetUsersVisibleToCurrentUserAsync(null, cancellationToken).ConfigureAwait(false);
    }

    public async Task<ServerUser[]> GetUsersVisibleToCurrentUserAsync(int[]? userIdsToCheck, CancellationToken cancellationToken = default)
    {
        // Matches only a non-null, empty array; null falls through and means all users.
        if (userIdsToCheck?.Length == 0)
        {
            return Array.Empty<ServerUser>();
        }

        // In multitenant mode the database is never queried, and the result holds only the current
        // user or nothing.
        if (_multitenancySettings.Enabled)
        {
            return userIdsToCheck is null || userIdsToCheck.Contains(_userAccessor.User.UserId) ?
                new[] { _userAccessor.User } : Array.Empty<ServerUser>();
        }
        // Shortcut: asking only about yourself returns the current user without a database or
        // permission lookup.
        if (userIdsToCheck?.Length == 1 && userIdsToCheck[0] == _userAccessor.User.UserId)
        {
            return new[] { _userAccessor.User };
        }
        // The loaded list may hold fewer users than requested if some ids do not exist.
        var users = userIdsToCheck is null ? await _userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false)
            : await _userDatabase.GetUsersAsync(cancellationToken, userIdsToCheck).ConfigureAwait(false);
        // Users with the global ViewUsers operation see every loaded user unfiltered.
        if (_authorizationTokenAccessor.Token.IsAuthorized(Operation.ViewUsers))
        {
            return users;
        }
        var teamMembers = await _teamMembersChecker.GetOtherTeamMembersCurrentUserIsAuthorizedAsync(Operation.ViewUsers, cancellationToken).ConfigureAwait(false);
        // Example: ids [5, 7, 9], current user 5, authorized team member 7, gives users 5 and 7,
        // if both were found in the database.
        var returnUserIds = teamMembers.Select(a => a.UserId).Append(_userAccessor.User.UserId).ToHashSet();
        return users.Where(a => returnUserIds.Contains(a.UserId)).ToArray();
    }
}
