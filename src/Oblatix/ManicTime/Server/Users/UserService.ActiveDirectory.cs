/*
 * Refreshes stored users' username, display name and email from Active Directory when Windows
 * authentication is configured. Each user is resolved to a Windows account by its security id in
 * UserKey, its details are fetched with a 30-second limit, and the user is saved only when
 * something changed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.Profiling;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Users;

public partial class UserService : IUserService
{
    /// <summary>
    /// Users are processed one after another, each lookup and save awaited before the next begins.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public async Task UpdateNamesFromActiveDirectory(IEnumerable<ServerUser> users, CancellationToken cancellationToken)
    {
        using var p = Profiler.Task(nameof(UserService) + "." + nameof(UpdateNamesFromActiveDirectory));
        foreach (var user in users)
        {
            await UpdateUserDetailsFromActiveDirectoryAsync(user, cancellationToken).ConfigureAwait(false);
        }
    }

    [SupportedOSPlatform("windows")]
    private async Task UpdateUserDetailsFromActiveDirectoryAsync(ServerUser user, CancellationToken cancellationToken)
    {
        using var p = Profiler.Task(nameof(UserService) + ".UpdateNameFromActiveDirectory");
        // Under any other authentication type, or when no Windows account matches the key, the
        // user is left untouched.
        var windowsUser = _globalAppSettings.GetSnapshot().AuthenticationType() == "Windows" ?
            _windowsUserFinder.FindBySecurityId(user.UserKey) : null;
        if (windowsUser is not null)
        {
            // Null comes back on timeout or when the lookup finds nothing; either way, nothing is
            // saved.
            var userDataFromActiveDirectory = await windowsUser.GetUserDetailsAsync(TimeSpan.FromSeconds(30), cancellationToken);
            // A null directory name or email never counts as a change. A username differing from
            // the Windows account name does count, even when name and email match.
            if (userDataFromActiveDirectory is not null &&
                ((userDataFromActiveDirectory.Name is not null && user.DisplayName != userDataFromActiveDirectory.Name)
                 || user.Username != windowsUser.Username
                 || (user.Email != userDataFromActiveDirectory.Email && userDataFromActiveDirectory.Email is not null)))
            {
                // Null directory values keep the existing display name and email; the user key is
                // saved unchanged.
                await _userDatabase.SaveAsync(
                    user.Update(
                        username: windowsUser.Username,
                        displayName: userDataFromActiveDirectory.Name ?? user.DisplayName,
                        userKey: user.UserKey,
                        email: userDataFromActiveDirectory.Email ?? user.Email),
                    cancellationToken).ConfigureAwait(false);
            }
        }
    }
}
