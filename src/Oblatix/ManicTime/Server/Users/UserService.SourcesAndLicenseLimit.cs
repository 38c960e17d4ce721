/*
 * Builds user source objects, removes expired password resets through the user database, and
 * checks the licence's user limit by loading all users and counting the active ones.
 */
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Net.NetworkInformation;
using System.Runtime.Versioning;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.Users;
using Microsoft.Extensions.Logging;

namespace Oblatix.ManicTime.Server.Users;

public partial class UserService : IUserService
{
   /// <summary>
   /// Every optional value defaults to null and is passed unchanged to the new ManicTimeUser.
   /// </summary>
   public IUserSource CreateUserSource(string username, string? displayName = null, string? password = null,
      string? token = null, string? cookieSecret = null, string? lockSecret = null,
      string? passwordResetSecret = null)
   {
      return new ManicTimeUser(username, displayName, password, token, cookieSecret, lockSecret,
         passwordResetSecret);
   }

   public Task RemoveAllExpiredPasswordResetsAsync(CancellationToken cancellationToken)
   {
      return _userDatabase.RemoveExpiredPasswordResetsAsync(cancellationToken);
   }

   /// <summary>
   /// Below the limit when a licence resolves and its user count is unlimited or above the count of
   /// active users; with no licence it is false.
   /// </summary>
   public async Task<bool> IsUserCountBelowLicenseLimitAsync(CancellationToken cancellationToken = default)
   {
      var license = _licenseReader.Resolve();
      if (license == null)
      {
         return false;
      }

      // All users are loaded and filtered in memory, so the cost grows with the total user count.
      var users = await _userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false);
      var maxUsers = license.LicenseKeyData.MaxUsers;
      // Only users in the active state count, so with MaxUsers 5 and five active users the result
      // is false; a sixth user cannot be added.
      return maxUsers == null || users.Count(u => u.State == ServerUser.ActiveState) < maxUsers;
   }
}
