/*
 * Looks up a server user by user type and key, records a password-reset request on that user, and
 * works out which security operations the current user may perform on each user in a set. The
 * first two methods query the user database the same way and expect at most one match.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.Users;
using Oblatix.ManicTime.Shared.Profiling;

using System.Collections.Generic;

namespace Oblatix.ManicTime.Server.Users;

public partial class UserService : IUserService
{
    public async Task<ServerUser?> GetAsync(IUserSource userSource,
        CancellationToken cancellationToken)
    {
        using var task = Profiler.Task("UserService.GetAsync");

        var query = UserDatabaseQuery.All
            .WithUserTypeAndKey(userSource.UserType, userSource.UserKey);

        var users = await _userDatabase.GetAsync(query, cancellationToken)
            .ConfigureAwait(false);

        // SingleOrDefault returns null when no user matches and throws when more than one does.
        return users.SingleOrDefault();
    }

    public async Task<ServerUser?> ForgetPasswordAsync(ManicTimeUser manicTimeUser,
        CancellationToken cancellationToken)
    {
        using var task = Profiler.Task("UserService.ForgetPasswordAsync");

        // An empty reset secret counts as missing, the same as a null one.
        if (string.IsNullOrEmpty(manicTimeUser.PasswordResetSecret) || manicTimeUser.PasswordResetDate is null)
        {
            throw new ArgumentException("ForgetPassword arguments are missing.");
        }

        var users = await _userDatabase.GetAsync(
            UserDatabaseQuery.All.WithUserTypeAndKey(
                manicTimeUser.UserType, manicTimeUser.UserKey),
            cancellationToken).ConfigureAwait(false);

        var currentUser = users.SingleOrDefault();
        // A user whose lock secret is set is left unchanged and gets null, the same as an unknown
        // user.
        if (currentUser is null || !string.IsNullOrEmpty(currentUser.LockSecret))
        {
            return null;
        }

        // Only the encrypted form of the reset secret goes into the user record.
        var forgotPasswordUser = currentUser.ForgetPassword(TripleDesCipher.Encrypt(manicTimeUser.PasswordResetSecret),
            manicTimeUser.PasswordResetDate.Value);

        return await _userDatabase.SaveAsync(forgotPasswordUser, cancellationToken).ConfigureAwait(false);
    }

    public async Task<Dictionary<int, IReadOnlySet<ServerUserOperation>>> GetSecurityOperationsAsync(
        int currentUserId, IEnumerable<ServerUser> users, CancellationToken cancellationToken)
    {
        var authenticationType = _globalAppSettings.GetSnapshot().AuthenticationType();

        // The license check runs once, and its result is shared by every user's operation set.
        var isUserCountBelowLimit = await IsUserCountBelowLicenseLimitAsync(cancellationToken)
            .ConfigureAwait(false);

        var usersOperationBuilder = new UsersAllowedOperationsBuilder(new UserAllowedOperationsBuilder(
            authenticationType, currentUserId, isUserCountBelowLimit));

        // ToDictionary throws if two users share a UserId.
        return users.ToDictionary(a => a.UserId, usersOperationBuilder.GetAllowedOperations);
    }
}
