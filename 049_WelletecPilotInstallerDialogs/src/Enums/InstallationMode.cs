/*
 * Enumerates installer modes; Undefined is first, so it is the default value zero.
 */
namespace Welletec.Pilot.Installer.Dialogs.Enums
{
    public enum InstallationMode
    {
        Undefined,
        Install,
        Uninstall,
        Repair,
        Update,
        Downgrade,
        Failure,
        Cancel,
        RestartRequired
    }
}
