/*
 * Enumerates installation states from initializing through applying to applied or failed, plus
 * update.
 */
namespace Welletec.Pilot.Installer.Dialogs.Enums
{
    public enum BurnInstallationState
    {
        Initializing,
        Present,
        NotPresent,
        Newer,
        Applying,
        Applied,
        Failed,
        Update
    }
}
