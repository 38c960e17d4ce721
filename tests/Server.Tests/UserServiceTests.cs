using Oblatix.ManicTime.Server.Data;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Server.Security.ServerRoles;
using Oblatix.ManicTime.Server.Users;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Teams;
using Oblatix.ManicTime.Shared.Users;

namespace Server.Tests;

public class UserServiceTests
{
    /// <summary>
    /// Reads straight from the user database, not through the service under test.
    /// </summary>
    private static async Task<ServerUser> Stored(Composition c, int userId) =>
        (await c.Get<IUserDatabase>().GetAsync(UserDatabaseQuery.All.WithUserId(userId), default)).Single();

    /// <summary>
    /// Create then unlock with the matching lock secret gives an active user with a password.
    /// </summary>
    internal static async Task<ServerUser> CreateActiveUser(Composition c, string username, string password = "pass")
    {
        var service = c.Get<UserService>();
        await service.CreateUserAsync(service.CreateUserSource(username, lockSecret: "lock"), default);
        return await service.UnlockUserAsync(service.CreateUserSource(username, null, password, "token", "cookie", "lock"), default);
    }

    [Fact]
    public async Task CreateUser_StoresLockedArchivedUser_WithNoLicence_RefusesInvalidArguments_SaveReturnsStoredId()
    {
        using var c = new Composition();
        var service = c.Get<UserService>();

        var user = await service.CreateUserAsync(service.CreateUserSource("Ann@example.com", "Ann", lockSecret: "lock"), default);

        // UserKey is the username in lower case.
        Assert.Equal("ann@example.com", user.UserKey);
        // The lock secret is stored encrypted.
        Assert.Equal("lock", TripleDesCipher.Decrypt(user.LockSecret!));
        // A new user is stored archived until unlocked.
        Assert.Equal(ServerUser.ArchivedState, (await Stored(c, user.UserId)).State);
        // With no license, the user count is never below the limit.
        Assert.False(await service.IsUserCountBelowLicenseLimitAsync());
        // The username must be an email address.
        await Assert.ThrowsAsync<ArgumentException>(() => service.CreateUserAsync(service.CreateUserSource("not-an-email", lockSecret: "lock"), default));
        // Creating a user without a lock secret is refused.
        await Assert.ThrowsAsync<ArgumentException>(() => service.CreateUserAsync(service.CreateUserSource("bob@example.com"), default));

        var saved = await service.SaveAsync(new ManicTimeUser("cat@example.com", "Cat"), default);
        // SaveAsync returns the id the user is stored under.
        Assert.Equal((await service.GetAsync(service.CreateUserSource("cat@example.com"), default))!.UserId, saved.UserId);
    }

    [Fact]
    public async Task UnlockUser_WithRightLockSecret_SetsPassword_WrongOneGivesNull()
    {
        using var c = new Composition();
        var service = c.Get<UserService>();
        await service.CreateUserAsync(service.CreateUserSource("ann@example.com", lockSecret: "lock"), default);

        // A wrong lock secret gives null and does not spend the secret; the right one still
        // unlocks after it.
        Assert.Null(await service.UnlockUserAsync(service.CreateUserSource("ann@example.com", null, "pass", "t", "c", "wrong"), default));
        var user = await service.UnlockUserAsync(service.CreateUserSource("ann@example.com", null, "pass", "t", "c", "lock"), default);

        // Unlocking clears the lock secret. The password is stored hashed and the token encrypted.
        Assert.Null(user.LockSecret);
        Assert.True(c.Get<PasswordHasher>().Verify((await Stored(c, user.UserId)).Password!, "pass"));
        Assert.Equal("t", TripleDesCipher.Decrypt(user.Token!));
    }

    [Fact]
    public async Task ChangeUserEmail_OfManicTimeUser_RenamesAndRenewsTokens()
    {
        using var c = new Composition();
        var user = await CreateActiveUser(c, "ann@example.com");

        // The new username keeps its case, but lookup ignores case. The password stays the same
        // and the token is renewed.
        await c.Get<UserService>().ChangeUserEmailAsync(user.UserId, "Anna.Smith@Example.com", default);

        var changed = await Stored(c, user.UserId);
        Assert.Equal("Anna.Smith@Example.com", changed.Username);
        Assert.Equal(user.UserId, (await c.Get<UserService>().GetAsync(c.Get<UserService>().CreateUserSource("anna.smith@example.com"), default))!.UserId);
        Assert.Equal(user.Password, changed.Password);
        Assert.NotEqual(user.Token, changed.Token);
        // An unknown user id gives NotFoundException.
        await Assert.ThrowsAsync<Oblatix.ManicTime.Server.NotFoundException>(() => c.Get<UserService>().ChangeUserEmailAsync(999, "x@example.com", default));
    }

    [Fact]
    public async Task ForgetAndResetPassword_NeedTheRightSecret_ResetHardNeedsNone()
    {
        using var c = new Composition();
        var service = c.Get<UserService>();
        var hasher = c.Get<PasswordHasher>();
        var user = await CreateActiveUser(c, "ann@example.com");

        // The reset date is set one hour ahead. Without a date, as on the next line, the request
        // is refused.
        var forgotten = await service.ForgetPasswordAsync(new ManicTimeUser("ann@example.com", passwordResetSecret: "reset") { PasswordResetDate = DateTime.UtcNow.AddHours(1) }, default);
        Assert.Equal("reset", TripleDesCipher.Decrypt(forgotten!.PasswordResetSecret!));
        await Assert.ThrowsAsync<ArgumentException>(() => service.ForgetPasswordAsync(new ManicTimeUser("ann@example.com", passwordResetSecret: "reset"), default));

        // A wrong reset secret gives null; the right one sets the new password and clears the
        // secret.
        Assert.Null(await service.ResetPasswordAsync(new ManicTimeUser("ann@example.com", null, "new", "t", "c", passwordResetSecret: "wrong"), default));
        var reset = await service.ResetPasswordAsync(new ManicTimeUser("ann@example.com", null, "new", "t", "c", passwordResetSecret: "reset"), default);
        Assert.Null(reset!.PasswordResetSecret);
        Assert.True(hasher.Verify((await Stored(c, user.UserId)).Password!, "new"));

        // A hard reset needs no secret, and for an unknown user it gives null.
        await service.ResetPasswordHardAsync(new ManicTimeUser("ann@example.com", null, "hard", "t", "c"), default);
        Assert.True(hasher.Verify((await Stored(c, user.UserId)).Password!, "hard"));
        Assert.Null(await service.ResetPasswordHardAsync(new ManicTimeUser("nobody@example.com", null, "hard", "t", "c"), default));
    }

    [Fact]
    public async Task DeactivateAndSetPrimaryTeam_ChangeTheStoredUser()
    {
        using var c = new Composition();
        var service = c.Get<UserService>();
        var user = await CreateActiveUser(c, "ann@example.com");

        await service.DeactivateAsync(user, default);
        await service.SetPrimaryTeamAsync(user.UserId, 7, default);

        var stored = await Stored(c, user.UserId);
        Assert.Equal(ServerUser.DeactivatedState, stored.State);
        Assert.Equal(7, stored.PrimaryTeamId);
        // Team id 7 is never created here. An unknown user gives null.
        Assert.Null(await service.SetPrimaryTeamAsync(999, 7, default));
    }

    [Fact]
    public async Task SetMailError_OnlyForExistingLockedManicTimeUser()
    {
        using var c = new Composition();
        var service = c.Get<UserService>();
        var locked = await service.CreateUserAsync(service.CreateUserSource("ann@example.com", lockSecret: "lock"), default);
        var active = await CreateActiveUser(c, "bob@example.com");
        // A Windows-authenticated user, for whom a mail error is not allowed.
        var windows = await c.Get<IUserDatabase>().SaveAsync(ServerUser.CreateNew("Windows", "S-1-5-21", "DOMAIN\\eve", "Eve", null, null, null, null, "lock", 1), default);

        await service.SetMailErrorAsync(locked.UserId, "bounced", default);

        Assert.Equal("bounced", (await Stored(c, locked.UserId)).MailError);
        // An unknown id gives ArgumentException. An existing user who is not a locked ManicTime
        // user gives InvalidOperationException.
        await Assert.ThrowsAsync<ArgumentException>(() => service.SetMailErrorAsync(999, "bounced", default));
        await Assert.ThrowsAsync<InvalidOperationException>(() => service.SetMailErrorAsync(windows.UserId, "bounced", default));
        await Assert.ThrowsAsync<InvalidOperationException>(() => service.SetMailErrorAsync(active.UserId, "bounced", default));
    }

    [Fact]
    public async Task RenameDuplicateUsernames_KeepsFirstAndRenamesOthers()
    {
        using var c = new Composition();
        var users = c.Get<IUserDatabase>();
        var first = await users.SaveAsync(ServerUser.CreateNew("ManicTime", "k1", "ann@example.com", "Ann", null, null, null, null, null, 1), default);
        var second = await users.SaveAsync(ServerUser.CreateNew("ManicTime", "k2", "ANN@example.com", "Ann", null, null, null, null, null, 1), default);
        var third = await users.SaveAsync(ServerUser.CreateNew("ManicTime", "k3", "Ann@Example.com", "Ann", null, null, null, null, null, 1), default);

        // Usernames are compared without case. The first saved keeps its name; later ones get
        // "_old", then "_old1".
        await c.Get<UserService>().RenameDuplicateUsernames(default);

        Assert.Equal("ann@example.com", (await Stored(c, first.UserId)).Username);
        Assert.Equal("ANN@example.com_old", (await Stored(c, second.UserId)).Username);
        Assert.Equal("Ann@Example.com_old1", (await Stored(c, third.UserId)).Username);
    }

    [Fact]
    public async Task RemoveAllExpiredPasswordResets_ClearsOnlyPassedOnes()
    {
        using var c = new Composition();
        var users = c.Get<IUserDatabase>();
        // One reset date has passed by an hour and one is an hour ahead, so only the first is
        // cleared.
        var expired = await users.SaveAsync(ServerUser.CreateNew("ManicTime", "a", "a", "A", null, null, null, null, null, 1).ForgetPassword("s", DateTime.UtcNow.AddHours(-1)), default);
        var pending = await users.SaveAsync(ServerUser.CreateNew("ManicTime", "b", "b", "B", null, null, null, null, null, 1).ForgetPassword("s", DateTime.UtcNow.AddHours(1)), default);

        await c.Get<UserService>().RemoveAllExpiredPasswordResetsAsync(default);

        Assert.Null((await Stored(c, expired.UserId)).PasswordResetSecret);
        Assert.Equal("s", (await Stored(c, pending.UserId)).PasswordResetSecret);
    }

    [Fact]
    public async Task Delete_RemovesEveryReferenceAndTheUser_SecondDeleteDoesNothing()
    {
        using var c = new Composition();
        var user = await CreateActiveUser(c, "ann@example.com");
        var other = await CreateActiveUser(c, "bob@example.com");
        var id = user.UserId;
        var database = c.Get<ServerDatabase>();
        await c.Get<ServerRoleDatabase>().AddUserToServerRoleAsync(ServerRoleDatabase.Administrator, id, default);
        await c.Get<TeamDatabase>().SaveAsync(new Team(0, "Team", [new TeamMember(id, true), new TeamMember(other.UserId, false)]), default);
        // Each table gets a row for both users, so the checks below show that only the deleted
        // user's rows go.
        foreach (var table in new[] { "Leaves", "Notifications" })
            database.Execute($"INSERT INTO {table} (UserId) VALUES (@id), (@other)", ("@id", id), ("@other", other.UserId));
        foreach (var table in new[] { "AnnualLeaves", "Assignments" })
            database.Execute($"INSERT INTO {table} (TenantId, UserId) VALUES (0, @id), (0, @other)", ("@id", id), ("@other", other.UserId));
        database.Execute("INSERT INTO Timelines (TimelineKey, OwnerId, GroupUserId, SchemaName) VALUES ('t1', @id, @id, 'ManicTime/Tags'), ('t2', @other, @other, 'ManicTime/Tags')", ("@id", id), ("@other", other.UserId));
        using (var global = await c.Settings.GetUpdaterForGlobalScopeAsync())
        {
            // Work time entries for both users; only the other's should remain.
            global.SetWorkTimeCustomWorkTime([new CustomWorkTime(id), new CustomWorkTime(other.UserId)]);
            await global.CommitAsync();
        }

        using (var userScope = await c.Settings.GetUpdaterAsync(SettingsScopes.User(id), default))
        {
            userScope.Set("Color", "red");
            await userScope.CommitAsync();
        }

        // The screenshots folder named by user id should be removed with the user.
        var screenshots = Directory.CreateDirectory(Path.Combine(c.DataDir, "Screenshots", id.ToString())).FullName;

        await c.Get<UserService>().Delete(id, default);
        // Deleting a user that is already gone does nothing and does not throw.
        await c.Get<UserService>().Delete(id, default);

        int Count(string table) => database.Query($"SELECT COUNT(*) FROM {table} WHERE UserId = @id", r => r.GetInt32(0), ("@id", id)).Single();
        foreach (var table in new[] { "Users", "ServerRoleUsers", "TeamMembers", "Leaves", "Notifications", "AnnualLeaves", "Assignments" })
            Assert.True(Count(table) == 0, table);
        // The other user's Assignments row survives, so deletion is filtered by user.
        Assert.Equal(1, database.Query("SELECT COUNT(*) FROM Assignments", r => r.GetInt32(0)).Single());
        Assert.Equal(new[] { "t2" }, database.Query("SELECT TimelineKey FROM Timelines", r => r.GetString(0)));
        using (var global = await c.Settings.GetUpdaterForGlobalScopeAsync())
            Assert.Equal(new[] { other.UserId }, global.GetWorkTimeCustomWorkTime().Select(w => w.UserId));
        using (var userScope = await c.Settings.GetUpdaterAsync(SettingsScopes.User(id), default))
            Assert.Empty(userScope.GetAllRootKeys());
        Assert.False(Directory.Exists(screenshots));
        // The team survives with its other member.
        Assert.Equal(new[] { other.UserId }, (await c.Get<TeamDatabase>().GetAllAsync(default)).Single().Members.Select(m => m.UserId));
    }

    [Fact]
    public async Task AllowedOperations_NotOnOneself_PasswordOnesForManicTimeAuth_ActivateBelowLimit()
    {
        using var c = new Composition();
        var service = c.Get<IUserService>();
        var me = await CreateActiveUser(c, "me@example.com");
        var other = await CreateActiveUser(c, "other@example.com");

        // On oneself only ChangeEmail and ResetPassword are offered. On another user, Deactivate
        // and Delete are offered as well.
        Assert.Equal(new[] { ServerUserOperation.ChangeEmail, ServerUserOperation.ResetPassword }, (await service.GetAllowedOperationsAsync(me, me.UserId)).Order());
        Assert.Equal(new[] { ServerUserOperation.ChangeEmail, ServerUserOperation.ResetPassword, ServerUserOperation.Deactivate, ServerUserOperation.Delete },
            (await service.GetAllowedOperationsAsync(other, me.UserId)).Order());
        // Activate is not offered with no license, since the user count is not below the limit.
        Assert.DoesNotContain(ServerUserOperation.Activate, await service.GetAllowedOperationsAsync(other.Archive(), me.UserId));
        // A deleted user offers no operations.
        Assert.Empty(await service.GetAllowedOperationsAsync(other.Delete(), me.UserId));

        // With the count below the limit (true), a deactivated user can be activated.
        Assert.Contains(ServerUserOperation.Activate, new UserAllowedOperationsBuilder("ManicTime", me.UserId, true).Build(other.Deactivate()));
        // Users under Windows authentication get no password or email operations.
        Assert.Equal(new[] { ServerUserOperation.Deactivate, ServerUserOperation.Delete }, new UserAllowedOperationsBuilder("Windows", me.UserId, false).Build(other).Order());
    }
}
