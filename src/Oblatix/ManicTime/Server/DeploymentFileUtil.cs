using System.IO;
using Newtonsoft.Json;
using Oblatix.ManicTime.Server.ClientSettings.Dto;

namespace Oblatix.ManicTime.Server;

/// <summary>
/// Reads and writes the deployment file, &lt;DataDir&gt;/ManicTimeTrackerSettings.json.
/// </summary>
public static class DeploymentFileUtil
{
    public const string FileName = "ManicTimeTrackerSettings.json";

    /// <summary>Set once the settings know the data folder.</summary>
    public static string DataDir { get; set; } = "";

    public static DeploymentFileDto? Read(string dataDir)
    {
        var path = Path.Combine(dataDir, FileName);
        return File.Exists(path) ? JsonConvert.DeserializeObject<DeploymentFileDto>(File.ReadAllText(path)) : null;
    }

    /// <summary>Writes the licensing part of the file; a null one leaves the file as it is.</summary>
    public static void Save(ClientSettingsLicensingDto? licensing)
    {
        if (licensing == null)
            return;

        var file = Read(DataDir) ?? new DeploymentFileDto();
        file.Licensing = licensing;
        Directory.CreateDirectory(DataDir);
        File.WriteAllText(Path.Combine(DataDir, FileName), JsonConvert.SerializeObject(file, Formatting.Indented));
    }

    /// <summary>Fills a missing server part and, when asked, clears the password.</summary>
    public static void Normalize(DeploymentFileDto? file, bool hidePassword)
    {
        if (file == null)
            return;

        file.Server ??= new ClientSettingsServerDto();
        if (hidePassword)
            file.Server.Password = null;
    }
}
