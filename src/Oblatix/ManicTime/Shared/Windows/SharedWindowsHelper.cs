using System;

namespace Oblatix.ManicTime.Shared.Windows;

public static class SharedWindowsHelper
{
    /// <summary>The NetBIOS name of the domain this machine signs in to.</summary>
    public static string GetMachineNetBiosDomain() => Environment.UserDomainName;
}
