namespace Oblatix.ManicTime.Server.Users;

/// <summary>
/// The admin actions that UserService offers on a user.
/// </summary>
public enum ServerUserOperation
{
    ChangeEmail,
    ResetPassword,
    Deactivate,
    Delete,
    Activate
}
