using System;
using System.Threading;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Security;

/// <summary>
/// Holds the current user context for the running flow of work (async-local).
/// </summary>
public class CurrentUserContext : IUserContextScopeFactory, IUserAccessor, IAuthorizationTokenAccessor
{
    private static readonly AsyncLocal<UserContext?> Current = new();

    public static UserContext? Value => Current.Value;

    public ServerUser User => Current.Value?.User!;

    public AuthorizationToken Token => Current.Value?.Token ?? AuthorizationToken.NotSet;

    public IDisposable Create(UserContext userContext)
    {
        var previous = Current.Value;
        Current.Value = userContext;
        return new Scope(previous);
    }

    private sealed class Scope(UserContext? previous) : IDisposable
    {
        public void Dispose() => Current.Value = previous;
    }
}
