using Oblatix.ManicTime.Server;
using Oblatix.ManicTime.Server.Data;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Server.Security.ServerRoles;
using Oblatix.ManicTime.Server.Users.Filtering;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Teams;
using Oblatix.ManicTime.Shared.Users;

namespace Server.Tests;

public class UserTests
{
    internal static async Task<ServerUser> AddUser(Composition c, string username) =>
        await c.Get<IUserDatabase>().SaveAsync(new ManicTimeUser(username, username.Split('@')[0]).ToServerUser(ServerUser.NoId, null), default);

    internal static IDisposable SignIn(Composition c, ServerUser user, AuthorizationToken token) =>
        c.Get<IUserContextScopeFactory>().Create(new UserContext(user, token, SettingsScopes.User(user.UserId)));

    [Fact]
    public async Task UserDatabase_SavesFindsByEachQuery_KeepsDeletedInAll_DeleteRemovesRow()
    {
        using var c = new Composition();
        var users = c.Get<IUserDatabase>();
        var ann = await AddUser(c, "Ann@example.com");
        var bob = await AddUser(c, "bob@example.com");
        // Bob is only marked deleted here, so the row stays.
        await users.SaveAsync(bob.Delete(), default);

        Assert.NotEqual(ServerUser.NoId, ann.UserId);
        Assert.Equal(ann, Assert.Single(await users.GetAsync(UserDatabaseQuery.All.WithUserId(ann.UserId), default)));
        // Id 999 has no user and is dropped from the result without an error.
        Assert.Equal(ann, Assert.Single(await users.GetAsync(UserDatabaseQuery.All.WithUserIds(ann.UserId, 999), default)));
        Assert.Equal(ann, Assert.Single(await users.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey("ManicTime", "ann@example.com"), default)));
        Assert.Equal(ann, Assert.Single(await users.GetAsync(UserDatabaseQuery.All.WithUserMatchingUpn("ANN@example.com"), default)));
        // Query All still counts the user marked deleted, while GetAllUsersAsync leaves it out.
        Assert.Equal(2, (await users.GetAsync(UserDatabaseQuery.All, default)).Length);
        Assert.Equal(new[] { ann }, await users.GetAllUsersAsync(default));

        // Unlike Delete(), this removes the row, so no query finds it any more.
        await users.DeleteAsync(bob.UserId, default);

        Assert.Empty(await users.GetAsync(UserDatabaseQuery.All.WithUserId(bob.UserId), default));
    }

    [Fact]
    public void PasswordHasher_VerifiesRightPassword_RefusesWrong_SaltsEachHash()
    {
        var hasher = new PasswordHasher();
        var hash = hasher.HashPassword("secret");

        Assert.True(hasher.Verify(hash, "secret"));
        Assert.False(hasher.Verify(hash, "Secret"));
        // Hashing the same password twice gives different hashes, so each hash carries its own
        // salt.
        Assert.NotEqual(hash, hasher.HashPassword("secret"));
    }

    [Fact]
    public async Task VisibleUsers_FollowViewUsersTeamsAndOneself()
    {
        using var c = new Composition();
        var me = await AddUser(c, "me@example.com");
        var member = await AddUser(c, "member@example.com");
        var stranger = await AddUser(c, "stranger@example.com");
        // Both users are in one team, "me" with the flag set and "member" without it. "stranger"
        // is in no team.
        await c.Get<TeamDatabase>().SaveAsync(new Team(0, "Team", [new TeamMember(me.UserId, true), new TeamMember(member.UserId, false)]), default);
        var checker = c.Get<VisibleUsersChecker>();
        int[] Ids(ServerUser[] users) => users.Select(u => u.UserId).ToArray();
        var all = new[] { me.UserId, member.UserId, stranger.UserId };

        using (SignIn(c, me, AuthorizationToken.NotSet))
        {
            // No ids in gives no users out.
            Assert.Empty(await checker.GetUsersVisibleToCurrentUserAsync([]));
            Assert.Equal(new[] { me.UserId }, Ids(await checker.GetUsersVisibleToCurrentUserAsync([me.UserId])));
            Assert.Equal(new[] { me.UserId, member.UserId }, Ids(await checker.GetAllUsersVisibleToCurrentUserAsync()));
        }

        using (SignIn(c, stranger, AuthorizationToken.NotSet))
            Assert.Equal(new[] { stranger.UserId }, Ids(await checker.GetUsersVisibleToCurrentUserAsync(all)));

        using (SignIn(c, stranger, AuthorizationToken.ForRoles([ServerRoleDatabase.Administrator])))
            Assert.Equal(all, Ids(await checker.GetUsersVisibleToCurrentUserAsync(all.Append(999).ToArray())));
    }

    [Fact]
    public async Task VisibleUsers_UnderMultitenancy_OnlyOneself()
    {
        using var c = new Composition("--MultitenancyEnabled=true");
        var me = await AddUser(c, "me@example.com");
        var other = await AddUser(c, "other@example.com");

        using (SignIn(c, me, AuthorizationToken.ForRoles([ServerRoleDatabase.Administrator])))
        {
            // Under multitenancy even an administrator sees only themself.
            Assert.Equal(new[] { me }, await c.Get<VisibleUsersChecker>().GetAllUsersVisibleToCurrentUserAsync());
            Assert.Empty(await c.Get<VisibleUsersChecker>().GetUsersVisibleToCurrentUserAsync([other.UserId]));
        }
    }

    [Fact]
    public async Task ErrorHelper_NamesKnownTimelineAndUnknownOne()
    {
        using var c = new Composition();
        var owner = await AddUser(c, "owner@example.com");
        // The timeline row is inserted directly so the helper has owner, device and schema to
        // report.
        c.Get<ServerDatabase>().Execute("INSERT INTO Timelines (TimelineKey, OwnerId, GroupUserId, SchemaName, DeviceName) VALUES ('t1', @owner, @owner, 'ManicTime/Tags', 'laptop')", ("@owner", owner.UserId));
        var helper = c.Get<ErrorHelper>();
        var error = new InvalidOperationException("boom");

        // The order is key, owner display name, device, schema, then the exception text.
        Assert.StartsWith("Error on timeline t1, owner, laptop, ManicTime/Tags. System.InvalidOperationException: boom", await helper.CreateTimelineErrorMessageAsync(error, "t1", default));
        // An unknown key gives only the key in the message.
        Assert.StartsWith("Error on timeline t2. System.InvalidOperationException: boom", await helper.CreateTimelineErrorMessageAsync(error, "t2", default));
    }
}
