using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Server.Data;

namespace Oblatix.ManicTime.Server.LeaveOfAbsence;

/// <summary>
/// The leave types of each tenant.
/// </summary>
public class LeaveTypeDatabase(ServerDatabase database, TenantContext tenantContext)
{
    public Task DeleteAllForTenantAsync(CancellationToken cancellationToken)
    {
        database.Execute("DELETE FROM LeaveTypes WHERE TenantId = @tenantId", ("@tenantId", tenantContext.TenantId));
        return Task.CompletedTask;
    }
}
