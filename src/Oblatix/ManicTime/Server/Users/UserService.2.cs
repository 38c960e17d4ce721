using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Net.NetworkInformation;
using System.Runtime.Versioning;
using Oblatix.ManicTime.Server.Controllers.WebSite.Admin.System;
using Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Users;
using Oblatix.ManicTime.Server.Controllers.WebSite.Desktop;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.DbData;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.Users;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;

namespace Oblatix.ManicTime.Server.Users;

public partial class UserService(
   IConfigurationProvider configurationProvider,
   IDbDataService dbDataService,
   ISandboxNameProvider sandboxNameProvider,
   IMailService mailService,
   IUserManager userManager,
   ISystemSettingsItemProvider systemSettingsItemProvider,
   ISettingsUserConfigurationService settingsUserConfigurationService,
   IHostEnvironment hostEnvironment,
   IPrincipalProvider principalProvider,
   ISystemSettingsItemService systemSettingsItemService,
   IMainDbConnectionProvider mainDbConnectionProvider,
   IManicTimeLicenseProvider manicTimeLicenseProvider,
   ISqlConnectionService sqlConnectionService,
   IUserSourcesService userSourcesService,
   IUserConfigurationApiService userConfigurationService,
   ILogger<UserService> logger)
   : IUserService
{
   public IUserSource CreateUserSource(string username, string? displayName = null, string? password = null,
      string? token = null, string? cookieSecret = null, string? lockSecret = null,
      string? passwordResetSecret = null)
   {
      return new ManicTimeUser(username, displayName, password, token, cookieSecret, lockSecret,
         passwordResetSecret);
   }

   public async Task<ServerUser> DeactivateAsync(ServerUser serverUser, CancellationToken cancellationToken)
   {
      // The with expression saves a copy with Active cleared. The caller's instance keeps its old
      // value, so use the returned user.
      return await (serverUser with { Active = false }).SaveAsync(dbDataService, cancellationToken);
   }

   private async Task DeleteCustomWorkTimeSettingsAsync(int userId, CancellationToken cancellationToken)
   {
      await using var connection =
         await mainDbConnectionProvider.OpenConnectionAsync(cancellationToken: cancellationToken);
      await using var deleteTransaction = await connection.BeginTransaction(cancellationToken);

      try
      {
         await using var deleteCommand = deleteTransaction.CreateCommand();
         // The retry provider lets SqlClient retry the command on transient SQL faults.
         deleteCommand.RetryLogicProvider = await sqlConnectionService.GetRetryLogicProvider(cancellationToken);
         // Both tables are cleared in one command inside the transaction, so a failure on either
         // table rolls back both.
         deleteCommand.CommandText = """
                                          DELETE FROM dbo.[UserWorkTimeSetting]
                                          WHERE UserId = @UserId
                                          DELETE FROM dbo.[UserCustomWorkTimeSetting]
                                          WHERE UserId = @UserId
                                     """;

         deleteCommand.Parameters.Add("@UserId", System.Data.SqlDbType.Int).Value = userId;
         await deleteCommand.ExecuteNonQueryAsync(cancellationToken);
         await deleteTransaction.Commit(cancellationToken);
      }
      catch
      {
         // Roll back, then rethrow, so the caller still sees the original exception.
         await deleteTransaction.Rollback(cancellationToken);
         throw;
      }
   }

   private async Task DeleteUserTimelinesAsync(int userId, CancellationToken cancellationToken)
   {
      await using var connection =
         await mainDbConnectionProvider.OpenConnectionAsync(cancellationToken: cancellationToken);
      await using var deleteTransaction = await connection.BeginTransaction(cancellationToken);

      try
      {
         await using var deleteStatement = deleteTransaction.CreateCommand();
         deleteStatement.RetryLogicProvider = await sqlConnectionService.GetRetryLogicProvider(cancellationToken);
         deleteStatement.CommandText = "DELETE FROM [dbo].[Timeline] WHERE UserId = @UserId;";
         deleteStatement.Parameters.Add("@UserId", System.Data.SqlDbType.Int).Value = userId;
         await deleteStatement.ExecuteNonQueryAsync(cancellationToken);
         await deleteTransaction.Commit(cancellationToken);
      }
      catch
      {
         await deleteTransaction.Rollback(cancellationToken);
         throw;
      }
   }

   public async Task<ServerUser?> ForgetPasswordAsync(ManicTimeUser manicTimeUser, CancellationToken cancellationToken)
   {
      return await manicTimeUser.ServerUser?.ForgetPasswordAsync(dbDataService, cancellationToken)!;
   }

   public async Task<ServerUser?> ResetPasswordAsync(ManicTimeUser manicTimeUser, CancellationToken cancellationToken)
   {
      var user = await manicTimeUser.ServerUser?.ResetPasswordAsync(dbDataService, cancellationToken)!;
      return user;
   }

   public async Task<ServerUser?> ResetPasswordHardAsync(ManicTimeUser manicTimeUser,
      CancellationToken cancellationToken)
   {
      // A hash of a freshly generated string replaces the stored one. The plain string is neither
      // returned nor kept, so the previous password stops matching and nobody holds the new one.
      var hashedPassword = PasswordCrypt.CreateDefault().HashPassword(NetFlowUtils.GetRandomString());
      return await manicTimeUser.ServerUser?.SetProperties(dbDataService,
         properties: [new UserProperty(ServerUser.PasswordHashName, hashedPassword)], cancellationToken)!;
   }

   [SupportedOSPlatform("windows")]
   private async Task UpdateUserDetailsFromActiveDirectoryAsync(
      ServerUser user,
      CancellationToken cancellationToken)
   {
      WindowsUser account;
      try
      {
         using var userPrincipal = UserPrincipal.FindByIdentity(
            new PrincipalContext(ContextType.Domain), user.WindowsIdentifier);

         // The display name falls back from DisplayName to GivenName to SamAccountName, so a
         // directory entry with neither of the first two still gets a non-null name.
         account = new WindowsUser(
            SecurityIdentifier: userPrincipal.Sid.ToString(),
            Username: userPrincipal.SamAccountName,
            DisplayName: userPrincipal.DisplayName ?? userPrincipal.GivenName ?? userPrincipal.SamAccountName,
            Email: userPrincipal.EmailAddress);
      }
      catch (SystemException e)
      {
         // Only these two directory failures fall back to the stored values; any other
         // SystemException is rethrown, so the profile stays unchanged and the caller sees the
         // error.
         if (e.Message != "A referral was returned from the server" &&
             e.Message != "Unknown error (0x80005000)")
         {
            throw;
         }

         // The fallback rebuilds the account from what is already stored: the identifier is
         // derived from the saved WindowsIdentifier, and the display name falls back to the
         // username. No email is passed here, so the email branch below compares the stored
         // address against this account's value.
         account = new WindowsUser(
            SecurityIdentifier: WindowsUser.GetIdentityFromSecurityIdentifier(user.WindowsIdentifier!),
            Username: user.Username!,
            DisplayName: user.DisplayName ?? user.Username!);
      }

      var properties = new List<UserProperty>
      {
         new(ServerUser.UsernameName, account.Username),
         new(ServerUser.UserKeyUserActiveDirectoryName, account.SecurityIdentifier),
         new(ServerUser.DisplayNameName, account.DisplayName)
      };

      // The email is touched only when it differs. An invalid directory address never overwrites
      // the stored one; the admin is mailed instead, while the username, identifier and display
      // name are still saved.
      if (user.Email != account.Email)
      {
         if (IsEmailValid(account.Email))
         {
            //Mail is valid and is changed - update mail and reset mail error
            properties.Add(new UserProperty(ServerUser.EmailName, account.Email));
            properties.Add(new UserProperty(ServerUser.MailErrorName));
         }
         else
         {
            await mailService.SendErrorMailToAdminAsync(
               $"<pre>Failed to update user to {account.Email} for windows user {account.Username}/{account.SecurityIdentifier}/{account.DisplayName} for active directory</pre>",
               cancellationToken);
         }
      }

      // Every collected property is written in a single call, whether or not the email branch
      // added to the list.
      await user.SetProperties(dbDataService, properties, cancellationToken);
   }

   public async Task ChangeUserEmailAsync(int userId, string email, CancellationToken cancellationToken)
   {
      if (email is null) throw new ArgumentNullException(nameof(email));
      // Validation runs before the user is loaded, so a bad address never reaches the database.
      if (!IsEmailValid(email)) throw new ArgumentException($"Email {email} is not valid email address.");
      var user = await dbDataService.GetUserAsync(userId, cancellationToken: cancellationToken);
      // The stored mail error is cleared along with the change, because it belonged to the
      // previous address.
      await user.SetProperties(dbDataService,
         [new UserProperty(ServerUser.EmailName, email), new UserProperty(ServerUser.MailErrorName)],
         cancellationToken);
   }

   public Task RemoveAllExpiredPasswordResetsAsync(CancellationToken cancellationToken)
   {
      // Only password resets for the current sandbox are removed.
      return dbDataService.RemoveExpiredPasswordResetsAsync(sandboxName: sandboxNameProvider.GetSandboxName(),
         cancellationToken: cancellationToken);
   }

   public async Task SetMailErrorAsync(int userId, string mailError,
      CancellationToken cancellationToken)
   {
      var user = await dbDataService.GetUserAsync(userId, cancellationToken: cancellationToken);
      await user.SetProperties(dbDataService, [new UserProperty(ServerUser.MailErrorName, mailError)],
         cancellationToken: cancellationToken);
   }

   public Task<bool> IsUserCountBelowLicenseLimitAsync(CancellationToken cancellationToken = default)
   {
      return dbDataService.GetUnlicensedUserCountAsync(cancellationToken: cancellationToken);
   }

   public async Task<Dictionary<int, IReadOnlySet<ServerUserOperation>>> GetAllowedOperationsAsync(
      IEnumerable<ServerUser> users, int currentUserId, CancellationToken cancellationToken = default)
   {
      // The counts are read once and shared by every user below, so all entries are judged against
      // the same figures instead of querying once per user.
      var workers = await GetWorkers(cancellationToken);
      var activeUsersCount = (await GetActiveUsers(cancellationToken)).Count();
      var deactivatedUsersCount = (await GetDeactivatedUsers(cancellationToken)).Count();
      var lockedUsersCount = (await GetLockedUsers(cancellationToken)).Count();
      var admins = await GetAdmins(cancellationToken);
      var activeAdmins = await GetActiveAdmins(cancellationToken);


      logger.LogDebug("Workers count: {Workers}, activeUsersCount: {ActiveUsersCount}", workers, activeUsersCount);

      // ToDictionary throws if the same UserId appears twice in the list.
      return users.ToDictionary(user => user.UserId,
         user => ServerUserOperationExtensions.GetAvailableOperations(workers, activeUsersCount, deactivatedUsersCount,
            lockedUsersCount, admins, activeAdmins, currentUserId, user));
   }

   public async Task<bool> CheckAllowedOperationsAsync(ServerUser user, int currentUserId,
      ServerUserOperation serverUserOperation, CancellationToken cancellationToken = default)
   {
      // These are the same inputs as GetAllowedOperationsAsync, so a single-user check agrees with
      // the list shown to the admin.
      var workers = await GetWorkers(cancellationToken);
      var activeUsersCount = (await GetActiveUsers(cancellationToken)).Count();
      var deactivatedUsersCount = (await GetDeactivatedUsers(cancellationToken)).Count();
      var lockedUsersCount = (await GetLockedUsers(cancellationToken)).Count();
      var admins = await GetAdmins(cancellationToken);
      var activeAdmins = await GetActiveAdmins(cancellationToken);
      logger.LogDebug("Workers count: {Workers}, activeUsersCount: {ActiveUsersCount}", workers, activeUsersCount);

      return ServerUserOperationExtensions.GetAvailableOperations(workers, activeUsersCount, deactivatedUsersCount,
         lockedUsersCount, admins, activeAdmins, currentUserId, user).Contains(serverUserOperation);
   }
}
