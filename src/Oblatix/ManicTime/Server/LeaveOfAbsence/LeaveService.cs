using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Server.Data;

namespace Oblatix.ManicTime.Server.LeaveOfAbsence;

/// <summary>
/// The users' leaves.
/// </summary>
public class LeaveService(ServerDatabase database)
{
    public Task DeleteAllForUserAsync(int userId, CancellationToken cancellationToken)
    {
        database.Execute("DELETE FROM Leaves WHERE UserId = @userId", ("@userId", userId));
        return Task.CompletedTask;
    }
}
