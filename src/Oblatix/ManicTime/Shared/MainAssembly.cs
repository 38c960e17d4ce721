using System.Reflection;

namespace Oblatix.ManicTime.Shared;

public static class MainAssembly
{
    /// <summary>The assembly the process was started with.</summary>
    public static Assembly Current => Assembly.GetEntryAssembly() ?? typeof(MainAssembly).Assembly;
}
