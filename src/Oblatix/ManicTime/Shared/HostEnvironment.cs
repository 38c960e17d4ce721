using System;

namespace Oblatix.ManicTime.Shared;

public static class HostEnvironment
{
    /// <summary>"WindowsService" when run by the Windows service manager, else "Console".</summary>
    public static string Type => OperatingSystem.IsWindows() && !Environment.UserInteractive ? "WindowsService" : "Console";
}
