using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Server.Data;
using Oblatix.ManicTime.Shared.Timelines;

namespace Oblatix.ManicTime.Shared.Tagging;

public class TagImportService(ServerDatabase database)
{
    /// <summary>Copies the source timeline's tags into the target timeline.</summary>
    public Task ImportFromTimelineAsync(Timeline target, Timeline source, TagMode mode, CancellationToken cancellationToken)
    {
        // Copies every source tag with its times unchanged; the source keeps its own tags.
        database.Execute("INSERT INTO Tags (TimelineKey, StartTime, EndTime, Tag) SELECT @target, StartTime, EndTime, Tag FROM Tags WHERE TimelineKey = @source",
            ("@target", target.TimelineKey), ("@source", source.TimelineKey));
        return Task.CompletedTask;
    }
}
