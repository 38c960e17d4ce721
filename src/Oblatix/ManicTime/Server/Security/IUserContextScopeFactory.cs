using System;

namespace Oblatix.ManicTime.Server.Security;

public interface IUserContextScopeFactory
{
    /// <summary>Makes the context the current one until the result is disposed.</summary>
    IDisposable Create(UserContext userContext);
}
