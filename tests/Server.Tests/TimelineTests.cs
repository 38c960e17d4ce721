using Oblatix.ManicTime.Server;
using Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Settings.MyTimelines;
using Oblatix.ManicTime.Server.Data;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Server.Security.ServerRoles;
using Oblatix.ManicTime.Server.ServerTagging;
using Oblatix.ManicTime.Shared.Timelines.Locking;
using Oblatix.ManicTime.Shared.Users;

namespace Server.Tests;

public class TimelineTests
{
    /// <summary>
    /// UserId 1 matches the OwnerId of the rows that AddTimeline inserts.
    /// </summary>
    private static readonly ServerUser User = ServerUser.CreateNew("ManicTime", "a@b.c", "a@b.c", "A", null, null, null, null, null, 1) with { UserId = 1 };

    private static void AddTimeline(Composition c, string key, string schema, params string[] tags)
    {
        var database = c.Get<ServerDatabase>();
        database.Execute("INSERT INTO Timelines (TimelineKey, OwnerId, GroupUserId, SchemaName, DeviceName) VALUES (@key, 1, 1, @schema, 'pc')", ("@key", key), ("@schema", schema));
        // Rows are inserted directly, bypassing the services, so each test controls the exact
        // tags.
        foreach (var tag in tags)
            database.Execute("INSERT INTO Tags (TimelineKey, StartTime, EndTime, Tag) VALUES (@key, '2026-01-01T08:00', '2026-01-01T09:00', @tag)", ("@key", key), ("@tag", tag));
    }

    private static string[] Tags(Composition c, string key) =>
        c.Get<ServerDatabase>().Query("SELECT Tag FROM Tags WHERE TimelineKey = @key ORDER BY Tag", r => r.GetString(0), ("@key", key)).ToArray();

    /// <summary>
    /// The returned scope sets the user and token accessors until it is disposed, as
    /// UserContextScope_SetsAccessorsUntilDisposed shows.
    /// </summary>
    private static IDisposable SignIn(Composition c, AuthorizationToken token) => UserTests.SignIn(c, User, token);

    private static readonly AuthorizationToken Admin = AuthorizationToken.ForRoles([ServerRoleDatabase.Administrator]);

    [Fact]
    public async Task Merge_CopiesTagsIntoServerTagTimeline_AndDeletesSource()
    {
        using var c = new Composition();
        AddTimeline(c, "server", ServerTagTimelineService.SchemaName, "own");
        AddTimeline(c, "source", "ManicTime/Tags", "imported");

        using (SignIn(c, Admin))
            await c.Get<MyTimelinesControllerService>().MergeTimelineIntoServerTagTimelineAsync("source", CancellationToken.None);

        // The source tags are copied next to the server timeline's own; rows are ordered by Tag.
        Assert.Equal(new[] { "imported", "own" }, Tags(c, "server"));
        Assert.Empty(Tags(c, "source"));
        // Only the server tag timeline remains after the merge.
        Assert.Equal(new[] { "server" }, (await c.Get<Oblatix.ManicTime.Shared.Timelines.ITimelineService>().GetTimelinesAsync(default)).Select(t => t.TimelineKey));
    }

    [Fact]
    public async Task Merge_RefusedOrInvalid_ThrowsAndDeletesNothing()
    {
        using var c = new Composition();
        AddTimeline(c, "source", "ManicTime/Tags", "imported");
        var service = c.Get<MyTimelinesControllerService>();

        // A token with no roles is refused before the key is looked up.
        using (SignIn(c, AuthorizationToken.NotSet))
            await Assert.ThrowsAsync<UnauthorizedAccessException>(() => service.MergeTimelineIntoServerTagTimelineAsync("source", default));

        using (SignIn(c, Admin))
        {
            // An unknown key gives NotFoundException.
            await Assert.ThrowsAsync<NotFoundException>(() => service.MergeTimelineIntoServerTagTimelineAsync("missing", default));
            // The merge is refused while no server tag timeline exists yet.
            await Assert.ThrowsAsync<OperationValidationException>(() => service.MergeTimelineIntoServerTagTimelineAsync("source", default));
            AddTimeline(c, "server", ServerTagTimelineService.SchemaName, "own");
            // Merging the server tag timeline into itself is refused too.
            await Assert.ThrowsAsync<OperationValidationException>(() => service.MergeTimelineIntoServerTagTimelineAsync("server", default));
        }

        // None of the refused merges changed either timeline.
        Assert.Equal(new[] { "imported" }, Tags(c, "source"));
        Assert.Equal(new[] { "own" }, Tags(c, "server"));
    }

    [Fact]
    public async Task HeldTimelineLock_MakesSecondLockWaitAndTimeOut()
    {
        using var c = new Composition();
        var locks = c.Get<TimelineLockService>();

        // While the lock on "t" is held, a second lock on "t" waits out its 50 ms and throws
        // TimeoutException. A lock on another key is not blocked, and after release "t" locks at
        // once.
        using (await locks.LockTimelineForUpdateAsync("t", TimeSpan.FromSeconds(1), default))
        {
            await Assert.ThrowsAsync<TimeoutException>(() => locks.LockTimelineForUpdateAsync("t", TimeSpan.FromMilliseconds(50), default));
            (await locks.LockTimelineForUpdateAsync("other", TimeSpan.FromMilliseconds(50), default)).Dispose();
        }

        (await locks.LockTimelineForUpdateAsync("t", TimeSpan.FromMilliseconds(50), default)).Dispose();
    }

    [Fact]
    public void UserContextScope_SetsAccessorsUntilDisposed()
    {
        using var c = new Composition();

        using (SignIn(c, Admin))
        {
            Assert.Same(User, c.Get<IUserAccessor>().User);
            Assert.Same(Admin, c.Get<IAuthorizationTokenAccessor>().Token);
        }

        // Disposing the scope resets the user to null and the token to NotSet.
        Assert.Null(c.Get<IUserAccessor>().User);
        Assert.Same(AuthorizationToken.NotSet, c.Get<IAuthorizationTokenAccessor>().Token);
    }

    [Fact]
    public async Task AdministratorHoldsEveryOperation_UserWithoutRolesNone()
    {
        using var c = new Composition();
        var roles = c.Get<ServerRoleDatabase>();
        await roles.AddUserToServerRoleAsync(ServerRoleDatabase.Administrator, 1, default);

        var admin = AuthorizationToken.ForRoles(await roles.GetServerRolesForUserAsync(1, default));
        // User 2 has no roles, so the token built for it grants nothing.
        var other = AuthorizationToken.ForRoles(await roles.GetServerRolesForUserAsync(2, default));

        Assert.All(Enum.GetValues<Operation>(), op => Assert.True(admin.IsAuthorized(op)));
        Assert.All(Enum.GetValues<Operation>(), op => Assert.False(other.IsAuthorized(op)));
        Assert.Throws<UnauthorizedAccessException>(() => other.AssertAuthorized(Operation.ViewUsers));
    }
}
