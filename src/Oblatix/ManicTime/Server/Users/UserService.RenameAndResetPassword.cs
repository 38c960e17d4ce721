/*
 * Renames users whose usernames collide ignoring case, so that one user keeps each name, and
 * resets a user's password once a reset secret matches. Both methods read users through
 * _userDatabase and write changed records back with SaveAsync. Stored secrets pass through
 * TripleDesCipher before comparison or storage.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.Profiling;
using Oblatix.ManicTime.Shared.Users;
using Microsoft.Extensions.Logging;

namespace Oblatix.ManicTime.Server.Users
{
    public partial class UserService : IUserService
    {
        public async Task RenameDuplicateUsernames(CancellationToken cancellationToken)
        {
            using var profiler = Profiler.Task("UserService.RenameDuplicateUsernames");

            var allUsers = await _userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false);

            // Blank names are skipped and only groups with more than one user remain, so "Ann" and
            // "ann" form one group while a lone "Bob" is left alone.
            var duplicateUsers = allUsers
                .Where(u => !string.IsNullOrWhiteSpace(u.Username))
                .GroupBy(u => u.Username, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(u => u.Key, u => u.ToArray())
                .Where(u => u.Value.Length > 1);

            foreach (var (username, users) in duplicateUsers)
            {
                // Under Windows authentication, the account found for the username decides which
                // user keeps the name. Otherwise, or when no user in the group matches that
                // account, the first user in the group keeps it.
                var windowsUser = _globalAppSettings.GetSnapshot().AuthenticationType() == "Windows" ? _windowsUserFinder.Find(username) : null;
                var activeUser = windowsUser != null ? users.SingleOrDefault(u => u.UserType==windowsUser.UserType && u.UserKey==windowsUser.UserKey) ?? users[0] : users[0];

                var index = 0;
                foreach (var user in users.Where(m=>m!=activeUser))
                {
                    // The first extra user gets "_old", the next "_old1", then "_old2". For
                    // example, three "ann" users become ann, ann_old and ann_old1.
                    var newUsername = user.Username + "_old" + (index == 0 ? "" : index.ToString());
                    
                    await _userDatabase.SaveAsync(user.Update(newUsername, user.DisplayName, user.UserKey), cancellationToken).ConfigureAwait(false);
                    
                    ApplicationLog.WriteInfo($"User with id {user.UserId} renamed from {user.Username} to {newUsername}.");

                    index++;
                }
            }
        }

        public async Task<ServerUser?> ResetPasswordAsync(ManicTimeUser manicTimeUser, CancellationToken cancellationToken)
        {
            using var profiler = Profiler.Task("UserService.ResetPasswordAsync");

            // Any null or empty value throws before the database is read.
            if (string.IsNullOrEmpty(manicTimeUser.PasswordResetSecret) ||
                string.IsNullOrEmpty(manicTimeUser.Password) ||
                string.IsNullOrEmpty(manicTimeUser.Token) ||
                string.IsNullOrEmpty(manicTimeUser.CookieSecret))
            {
                throw new ArgumentException("ResetPassword arguments are missing.");
            }

            var serverUsers = await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(manicTimeUser.UserType, manicTimeUser.UserKey), cancellationToken).ConfigureAwait(false);
            var serverUser = serverUsers.SingleOrDefault();
            // Returns null when no user matches, when no reset secret is stored, or when the
            // decrypted secret differs. SingleOrDefault throws if the query returns more than one
            // user.
            if (serverUser?.PasswordResetSecret == null || !SecretsEqual(TripleDesCipher.Decrypt(serverUser.PasswordResetSecret), manicTimeUser.PasswordResetSecret))
            {
                return null;
            }

            var hashedPassword = _passwordHasher.HashPassword(manicTimeUser.Password);

            // The password is saved only as a hash, while the token and cookie secret are saved
            // encrypted.
            var token = TripleDesCipher.Encrypt(manicTimeUser.Token);
            var cookieSecret = TripleDesCipher.Encrypt(manicTimeUser.CookieSecret);

            var newServerUser = serverUser.ResetPassword(hashedPassword, token, cookieSecret);

            return await _userDatabase.SaveAsync(newServerUser, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Two nulls compare equal and a single null does not. Otherwise the UTF-8 bytes are
        /// compared with FixedTimeEquals, whose timing does not depend on where the contents
        /// differ.
        /// </summary>
        private static bool SecretsEqual(string? a, string? b)
        {
            if (a == null || b == null)
                return a == b;
            return CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(a), Encoding.UTF8.GetBytes(b));
        }
    }
}
