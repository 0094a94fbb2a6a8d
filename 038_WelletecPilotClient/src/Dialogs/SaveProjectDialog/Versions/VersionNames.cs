/*
 * Version choices V1 and V2, numbered 0 and 1 by default.
 */
namespace Welletec.Pilot.Client.Dialogs.SaveProjectDialog.Versions
{
    public enum VersionNames
    {
        V1,
        V2
    }
}
