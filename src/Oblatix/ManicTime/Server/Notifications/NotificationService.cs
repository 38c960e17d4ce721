using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Server.Data;

namespace Oblatix.ManicTime.Server.Notifications;

/// <summary>
/// The users' notifications.
/// </summary>
public class NotificationService(ServerDatabase database)
{
    public Task DeleteAllForUser(int userId, CancellationToken cancellationToken)
    {
        database.Execute("DELETE FROM Notifications WHERE UserId = @userId", ("@userId", userId));
        return Task.CompletedTask;
    }
}
