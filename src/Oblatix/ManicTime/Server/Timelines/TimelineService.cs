using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Oblatix.ManicTime.Server.Data;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.Timelines;
using Oblatix.ManicTime.Shared.Timelines.Diagnostics;

namespace Oblatix.ManicTime.Server.Timelines;

/// <summary>
/// The timelines and their tags in the server database.
/// </summary>
public class TimelineService(ServerDatabase database) : ITimelineService
{
    internal const string Columns = "TimelineKey, OwnerId, GroupUserId, SchemaName, DeviceName";

    internal static Timeline Read(SqliteDataReader r) =>
        new(r.GetString(0), r.GetInt32(1), r.GetInt32(2), new TimelineSchema(new TimelineType(r.GetString(3))), r.IsDBNull(4) ? null : r.GetString(4));

    public Task<Timeline[]> GetTimelinesAsync(CancellationToken cancellationToken)
    {
        return Task.FromResult(database.Query($"SELECT {Columns} FROM Timelines", Read).ToArray());
    }

    public Task<Timeline?> GetTimelineAsync(string timelineKey, CancellationToken cancellationToken)
    {
        return Task.FromResult(database.Query($"SELECT {Columns} FROM Timelines WHERE TimelineKey = @key", Read, ("@key", timelineKey)).SingleOrDefault());
    }

    public Task DeleteTimelineAsync(string timelineKey, string reason, TimelineEnvironment? systemEnvironment, CancellationToken cancellationToken)
    {
        database.Execute("DELETE FROM Tags WHERE TimelineKey = @key; DELETE FROM Timelines WHERE TimelineKey = @key", ("@key", timelineKey));
        ApplicationLog.WriteInfo("Timeline {0} deleted: {1}", timelineKey, reason);
        return Task.CompletedTask;
    }
}
