using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Security;

/// <summary>
/// Who a piece of work runs for: the user, their operations and their settings scopes.
/// </summary>
public record UserContext(ServerUser User, AuthorizationToken Token, SettingsScope[] Scopes);
