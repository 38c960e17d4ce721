using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Shared.Multitenancy;

namespace Oblatix.ManicTime.Server.Data;

/// <summary>
/// The tenant of the current work: under multitenancy each user is a tenant of their own, else all
/// share tenant 0.
/// </summary>
public class TenantContext(IUserAccessor userAccessor, IMultitenancySettings multitenancySettings)
{
    public int TenantId => multitenancySettings.Enabled ? userAccessor.User.UserId : 0;
}
