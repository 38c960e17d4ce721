namespace Oblatix.ManicTime.Server.Security;

public enum Operation
{
    EditSettings,
    CreateSetup,
    EditScreenshotsSettings,
    EditTimelines,
    ViewUsers
}
