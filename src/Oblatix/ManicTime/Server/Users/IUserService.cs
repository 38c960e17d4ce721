using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Users;

public interface IUserService
{
    /// <summary>The admin actions that the current user may take on each of the users.</summary>
    Task<Dictionary<int, IReadOnlySet<ServerUserOperation>>> GetSecurityOperationsAsync(int currentUserId, IEnumerable<ServerUser> users, CancellationToken cancellationToken);
}
