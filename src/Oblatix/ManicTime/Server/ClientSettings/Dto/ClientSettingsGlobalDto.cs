namespace Oblatix.ManicTime.Server.ClientSettings.Dto;

public class ClientSettingsGlobalDto
{
    public ClientSettingsLicensingDto? Licensing { get; set; }
}
