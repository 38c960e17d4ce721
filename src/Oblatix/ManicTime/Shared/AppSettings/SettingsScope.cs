namespace Oblatix.ManicTime.Shared.AppSettings;

/// <summary>
/// Where a setting is stored: the global scope or a user's.
/// </summary>
public record SettingsScope(string Type, string Id);

public static class SettingsScopes
{
    public static readonly SettingsScope Global = new("Global", "");

    /// <summary>The scopes of a user's context, widest first.</summary>
    public static SettingsScope[] User(int userId) => [Global, new SettingsScope("User", userId.ToString())];
}
