using Oblatix.ManicTime.Shared.AppSettings;

namespace Oblatix.ManicTime.Server;

public static class AuthenticationSettingsExtensions
{
    /// <summary>"ManicTime" (the default), "Windows" or "OpenIdConnect".</summary>
    public static string AuthenticationType(this IGlobalAppSettingsSnapshot snapshot)
    {
        // A missing setting falls back to ManicTime, and the value is not checked here.
        return snapshot.Configuration["AuthenticationType"] ?? "ManicTime";
    }
}
