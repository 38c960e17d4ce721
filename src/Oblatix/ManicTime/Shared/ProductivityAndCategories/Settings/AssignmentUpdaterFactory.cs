using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Server.Data;

namespace Oblatix.ManicTime.Shared.ProductivityAndCategories.Settings;

public record Assignment(int Id, int UserId);

/// <summary>
/// Opens updaters of the assignments of the current tenant.
/// </summary>
public class AssignmentUpdaterFactory(ServerDatabase database, TenantContext tenantContext)
{
    public Task<AssignmentUpdater> CreateAsync(CancellationToken cancellationToken)
    {
        // Only the current tenant's rows are loaded, so an updater from this factory deletes only
        // that tenant's assignments.
        var assignments = database.Query("SELECT Id, UserId FROM Assignments WHERE TenantId = @tenantId", r => new Assignment(r.GetInt32(0), r.GetInt32(1)), ("@tenantId", tenantContext.TenantId));
        return Task.FromResult(new AssignmentUpdater(database, assignments));
    }
}

/// <summary>
/// Removes assignments; nothing is written before CommitAsync.
/// </summary>
public class AssignmentUpdater(ServerDatabase database, List<Assignment> assignments) : IDisposable
{
    private readonly List<Assignment> _deleted = new();

    public void DeleteAll() => DeleteRange(_ => true);

    public void DeleteRange(Func<Assignment, bool> predicate)
    {
        // Matches are recorded before they leave the list; the predicate runs twice per
        // assignment, so it must answer the same both times.
        _deleted.AddRange(assignments.Where(predicate));
        assignments.RemoveAll(a => predicate(a));
    }

    public Task CommitAsync(CancellationToken cancellationToken)
    {
        // If a delete throws, _deleted is not cleared, so a repeated commit runs every delete
        // again.
        foreach (var assignment in _deleted)
            database.Execute("DELETE FROM Assignments WHERE Id = @id", ("@id", assignment.Id));
        // After this, a second commit writes nothing unless more deletes follow.
        _deleted.Clear();
        return Task.CompletedTask;
    }

    public void Dispose()
    {
    }
}
