namespace Oblatix.ManicTime.Server.ClientSettings.Dto;

public class ClientSettingsLicensingDto
{
    /// <summary>
    /// DeploymentFileUtil.Save replaces the whole licensing part, not only this value.
    /// </summary>
    public string? License { get; set; }
}
