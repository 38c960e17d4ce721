#pragma warning disable CA1416

using System;
using System.DirectoryServices.AccountManagement;
using Autofac;

namespace Oblatix.ManicTime.Server.ActiveDirectory;

public static class ActiveDirectoryConfigurationExtensions
{
    /// <summary>
    /// Registers the Active Directory API when running on Windows.
    /// </summary>
    public static ContainerBuilder RegisterActiveDirectory(this ContainerBuilder builder)
    {
        // On other platforms no IActiveDirectoryApi is registered, so resolving it there fails
        // unless something else registers it.
        if (OperatingSystem.IsWindows())
        {
            builder.RegisterType<WindowsActiveDirectoryApi>().As<IActiveDirectoryApi>().SingleInstance();
        }
        return builder;
    }
}

/// <summary>Represents an active directory domain.</summary>
public record ActiveDirectoryDomain(string Name);

#pragma warning restore CA1416
