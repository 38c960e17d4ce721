using Microsoft.Extensions.Configuration;

namespace Oblatix.ManicTime.Shared.AppSettings;

/// <summary>
/// The settings as they stand: the server's configuration, and the values stored in its scopes, where
/// a narrower scope's value wins over a wider one's.
/// </summary>
public interface IGlobalAppSettingsSnapshot
{
    IConfiguration Configuration { get; }

    T Get<T>(GlobalAppSetting setting);

    T Get<T>(string key);
}
