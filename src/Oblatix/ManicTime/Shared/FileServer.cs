using System;
using System.IO;
using Oblatix.ManicTime.Shared.AppSettings;

namespace Oblatix.ManicTime.Shared;

/// <summary>
/// The folder of static web files that the host serves when it exists: the WebRoot setting, by
/// default wwwroot beside the program.
/// </summary>
public static class FileServer
{
    public static string RootPath { get; private set; } = "";

    public static void Initialize(GlobalAppSettings appSettings)
    {
        RootPath = Path.GetFullPath(appSettings.GetSnapshotForGlobalScope().Configuration["WebRoot"] ?? "wwwroot", AppContext.BaseDirectory);
    }
}
