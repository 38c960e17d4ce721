/*
 * Changes a user's email, creates ManicTime-type users, deactivates users and checks whether an
 * operation on a user is allowed. Every read and write goes through _userDatabase, and lookups
 * expect at most one matching user. Both creation and the operation check ask
 * IsUserCountBelowLicenseLimitAsync whether the license still has room. Secrets are encrypted with
 * TripleDesCipher before they are stored.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Profiling;
using Oblatix.ManicTime.Shared.Users;
using Microsoft.Extensions.Logging;

namespace Oblatix.ManicTime.Server.Users;

public partial class UserService : IUserService
{
    public async Task ChangeUserEmailAsync(int userId, string email, CancellationToken cancellationToken)
    {
        using (Profiler.Task("UserService.ChangeUserEmailAsync"))
        {
            // SingleOrDefault gives null when no user matches and throws when more than one does.
            ServerUser existingUser = (await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserIds(userId), cancellationToken).ConfigureAwait(continueOnCapturedContext: false)).SingleOrDefault();
            if (existingUser == null)
            {
                throw new NotFoundException($"User with id {userId} could not be found.");
            }

            switch (existingUser.UserType)
            {
                case "ManicTime":
                    existingUser = existingUser.Update(email, existingUser.DisplayName, email.ToLowerInvariant(), null);
                    break;
                case "Windows":
                    existingUser = existingUser.Update(existingUser.Username, existingUser.DisplayName, existingUser.UserKey, email);
                    break;
                default:
                    throw new UserNotFoundException();
            }

            // Users with a password keep it, but two token values are replaced with freshly
            // generated, encrypted ones.
            if (existingUser.Password != null)
            {
                existingUser = existingUser.ResetPasswordHard(existingUser.Password, TripleDesCipher.Encrypt(_tokenGenerator.Generate()), TripleDesCipher.Encrypt(_tokenGenerator.Generate()));
            }

            // Saves with CancellationToken.None, so once the changes are built, cancelling the
            // caller's token does not stop the save.
            await _userDatabase.SaveAsync(existingUser, CancellationToken.None).ConfigureAwait(continueOnCapturedContext: false);
            _logger.LogInformation($"User updated: {existingUser.UserId},{existingUser.UserKey},{existingUser.Username}");
        }
    }

    /// <summary>
    /// Builds the set of allowed operations from the authentication type, the acting user and the
    /// license headroom, then tests whether the requested operation is in that set.
    /// </summary>
    public async Task<bool> CheckOperationAsync(int currentUserId, ServerUser user, ServerUserOperation serverUserOperation, CancellationToken cancellationToken)
    {
        string authenticationType = _globalAppSettings.GetSnapshot().AuthenticationType();
        bool isUserCountBelowLimit = await IsUserCountBelowLicenseLimitAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        UsersAllowedOperationsBuilder usersOperationBuilder = new UsersAllowedOperationsBuilder(new UserAllowedOperationsBuilder(authenticationType, currentUserId, isUserCountBelowLimit));
        return usersOperationBuilder.GetAllowedOperations(user).Contains(serverUserOperation);
    }

    public async Task<ServerUser> CreateUserAsync(IUserSource manicTimeUser, CancellationToken cancellationToken)
    {
        using (Profiler.Task("UserService.CreateUserAsync"))
        {
            // The cast throws InvalidCastException for any IUserSource that is not a
            // ManicTimeUser.
            ManicTimeUser newUser = (ManicTimeUser)manicTimeUser;
            if (string.IsNullOrEmpty(newUser.LockSecret) || string.IsNullOrEmpty(newUser.Username) || !newUser.ValidateEmail())
            {
                throw new ArgumentException("CreateUser arguments are invalid or missing.");
            }

            string lockSecret = TripleDesCipher.Encrypt(newUser.LockSecret);
            ServerUser createdUser = ServerUser.CreateNew("ManicTime", newUser.UserKey, newUser.Username, newUser.DisplayName, null, null, null, null, lockSecret, ServerUser.ActiveState);
            // When the license limit is reached, the user is still saved, but in archived state.
            if (!await IsUserCountBelowLicenseLimitAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false))
            {
                createdUser = createdUser.Archive();
            }

            return await _userDatabase.SaveAsync(createdUser, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        }
    }

    public async Task<ServerUser> DeactivateAsync(ServerUser serverUser, CancellationToken cancellationToken)
    {
        // Unlike ChangeUserEmailAsync, a missing user returns null here instead of throwing.
        ServerUser existingUser = (await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(serverUser.UserType, serverUser.UserKey), cancellationToken).ConfigureAwait(continueOnCapturedContext: false)).SingleOrDefault();
        if (existingUser == null)
        {
            return null;
        }

        ServerUser deactivatedUser = existingUser.Deactivate();
        return await _userDatabase.SaveAsync(deactivatedUser, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
    }
}
