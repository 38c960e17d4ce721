using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Server.Data;

namespace Oblatix.ManicTime.Server.Plugins.TagCombinationsStore;

/// <summary>
/// The tag combination lists of each tenant.
/// </summary>
public class TagCombinationListDatabase(ServerDatabase database, TenantContext tenantContext)
{
    public Task DeleteAllForTenantAsync(CancellationToken cancellationToken)
    {
        database.Execute("DELETE FROM TagCombinationLists WHERE TenantId = @tenantId", ("@tenantId", tenantContext.TenantId));
        return Task.CompletedTask;
    }
}
