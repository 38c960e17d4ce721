using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Server.Data;
using Oblatix.ManicTime.Server.Timelines;
using Oblatix.ManicTime.Shared.Timelines;

namespace Oblatix.ManicTime.Server.ServerTagging;

public class ServerTagTimelineService(ServerDatabase database)
{
    /// <summary>The schema of the timelines that hold a user's server tags.</summary>
    public const string SchemaName = "ServerTags";

    /// <summary>The user's timeline of the server tag schema, or null.</summary>
    public Task<Timeline?> GetServerTagTimelineAsync(int userId, CancellationToken cancellationToken)
    {
        return Task.FromResult(database.Query($"SELECT {TimelineService.Columns} FROM Timelines WHERE OwnerId = @userId AND SchemaName = @schema",
            TimelineService.Read, ("@userId", userId), ("@schema", SchemaName)).FirstOrDefault());
    }
}
