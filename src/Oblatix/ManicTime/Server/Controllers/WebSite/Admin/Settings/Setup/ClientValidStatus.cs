namespace Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Settings.Setup;

/// <summary>
/// Whether the user that a client is set up with can sign in.
/// </summary>
public enum ClientValidStatus
{
    Invalid,
    Successful,
    Locked
}
