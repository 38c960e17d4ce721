namespace Oblatix.ManicTime.Server.ClientSettings.Dto;

/// <summary>
/// The settings file that the clients are deployed with.
/// </summary>
public class DeploymentFileDto
{
    public ClientSettingsServerDto? Server { get; set; }
    public ClientSettingsLicensingDto? Licensing { get; set; }
    public string? _override { get; set; }
}
