using System;
using System.Collections.Generic;
using System.Linq;
using Oblatix.ManicTime.Server.Security.ServerRoles;

namespace Oblatix.ManicTime.Server.Security;

/// <summary>
/// The operations a user holds.
/// </summary>
public class AuthorizationToken(IEnumerable<Operation> operations)
{
    private readonly HashSet<Operation> _operations = operations.ToHashSet();

    public static readonly AuthorizationToken NotSet = new([]);

    /// <summary>The operations of the given server roles; the Administrator role holds all.</summary>
    public static AuthorizationToken ForRoles(IEnumerable<string> roles)
    {
        return roles.Contains(ServerRoleDatabase.Administrator) ? new AuthorizationToken(Enum.GetValues<Operation>()) : NotSet;
    }

    public bool IsAuthorized(Operation operation) => _operations.Contains(operation);

    /// <summary>Throws an <see cref="UnauthorizedAccessException"/>, which the web host answers with 403.</summary>
    public void AssertAuthorized(Operation operation)
    {
        if (!IsAuthorized(operation))
            throw new UnauthorizedAccessException($"Operation {operation} is not authorized.");
    }
}
