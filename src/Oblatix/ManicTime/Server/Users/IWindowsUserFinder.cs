using System.Runtime.Versioning;

namespace Oblatix.ManicTime.Server.Users;

public interface IWindowsUserFinder
{
    [SupportedOSPlatform("windows")]
    WindowsUser? Find(string username);

    [SupportedOSPlatform("windows")]
    WindowsUser? FindBySecurityId(string securityIdentifier);
}
