using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Server.Data;

namespace Oblatix.ManicTime.Server.LeaveOfAbsence.AllowedLeaves;

public record AnnualLeave(int Id, int UserId);

/// <summary>
/// The annual leaves allowed to the users of each tenant.
/// </summary>
public class AnnualLeaveDatabase(ServerDatabase database, TenantContext tenantContext)
{
    public Task<AnnualLeave[]> GetAllAsync(CancellationToken cancellationToken)
    {
        // The tenant is read on each call, so with multitenancy only the current user's leaves are
        // returned.
        return Task.FromResult(database.Query("SELECT Id, UserId FROM AnnualLeaves WHERE TenantId = @tenantId", r => new AnnualLeave(r.GetInt32(0), r.GetInt32(1)), ("@tenantId", tenantContext.TenantId)).ToArray());
    }

    public Task DeleteAsync(int id, CancellationToken cancellationToken)
    {
        database.Execute("DELETE FROM AnnualLeaves WHERE Id = @id", ("@id", id));
        return Task.CompletedTask;
    }
}
