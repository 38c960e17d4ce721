using System.DirectoryServices.ActiveDirectory;
using System.Linq;
using System.Runtime.Versioning;

namespace Oblatix.ManicTime.Server.ActiveDirectory;

/// <summary>
/// The domains of the current forest (Windows only).
/// </summary>
[SupportedOSPlatform("windows")]
public class WindowsActiveDirectoryApi : IActiveDirectoryApi
{
    public ActiveDirectoryDomain[] GetDomains()
    {
        using var forest = Forest.GetCurrentForest();
        return forest.Domains.Cast<Domain>().Select(d => new ActiveDirectoryDomain(d.Name)).ToArray();
    }
}
