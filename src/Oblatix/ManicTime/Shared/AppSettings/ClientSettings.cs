using Newtonsoft.Json;
using Oblatix.ManicTime.Server.ClientSettings.Dto;

namespace Oblatix.ManicTime.Shared.AppSettings;

/// <summary>
/// The settings handed to the clients; Global is their global part as JSON text.
/// </summary>
public record ClientSettings(string? Global)
{
    public ClientSettingsGlobalDto? DeserializeGlobal()
    {
        return Global == null ? null : JsonConvert.DeserializeObject<ClientSettingsGlobalDto>(Global);
    }
}
