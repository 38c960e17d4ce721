using System.Reflection;

namespace Oblatix.ManicTime.Shared.SystemInformation;

/// <summary>
/// The version is empty when the assembly has no informational version attribute.
/// </summary>
public class SystemInfo
{
    public static SystemInfo Current { get; } = new();

    /// <summary>The informational version of the server's assembly.</summary>
    public string ApplicationVersionString { get; } =
        typeof(SystemInfo).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? "";
}
