/*
 * Represents a Windows account as a user source, keyed by its security id, with an optional
 * delegate used to fetch display name and email by that id under a time limit.
 */
using System;
using System.Runtime.Versioning;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Users;

[SupportedOSPlatform("windows")]
public class WindowsUser : IUserSource
{
    /// <summary>
    /// Null means details can never be fetched, and GetUserDetailsAsync then returns null.
    /// </summary>
    private readonly Func<string, CancellationToken, Task<UserDetails>>? _getUserDetailsBySidAsync;

    public string UserType => "Windows";
    public string UserKey { get; }

    public string Username { get; }

    public WindowsUser(string securityId, string username, Func<string, CancellationToken, Task<UserDetails>>? getUserDetailsBySidAsync = null)
    {
        UserKey = securityId;
        Username = username;
        _getUserDetailsBySidAsync = getUserDetailsBySidAsync;
    }

    public static WindowsUser Create(WindowsIdentity windowsIdentity, Func<string, CancellationToken, Task<UserDetails>>? getUserDetailsBySidAsync = null)
    {
        if (windowsIdentity is null) throw new ArgumentNullException(nameof(windowsIdentity));
        // A WindowsIdentity with no user SID, such as an anonymous one, is rejected because the
        // SID becomes UserKey.
        if (windowsIdentity.User == null) throw new ArgumentException("Cannot create anonymous windows user.", nameof(windowsIdentity));
        return new WindowsUser(windowsIdentity.User.ToString(), windowsIdentity.Name, getUserDetailsBySidAsync);
    }

    public async Task<UserDetails?> GetUserDetailsAsync(TimeSpan timeout, CancellationToken cancellationToken)
    {
        using var cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        var getUserDetailsTask = _getUserDetailsBySidAsync?.Invoke(UserKey, cancellationTokenSource.Token);
        var delayTask = Task.Delay(timeout, cancellationTokenSource.Token);
        // With no delegate, Task.CompletedTask stands in; it can never equal the null lookup task,
        // so the result is null.
        var completedTask = await Task.WhenAny(getUserDetailsTask ?? Task.CompletedTask, delayTask).ConfigureAwait(false);
        // Cancelling the linked source stops whichever task lost, the delay or the lookup, without
        // cancelling the caller's token.
        cancellationTokenSource.Cancel();
        // Example: a 30-second timeout with a lookup taking 40 seconds returns null. If the lookup
        // wins but faulted, Result throws an AggregateException.
        return completedTask == getUserDetailsTask ? getUserDetailsTask.Result : null;
    }
}
