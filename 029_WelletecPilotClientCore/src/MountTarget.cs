/*
 * Choices of mount location: the disk root, the work folder, or the available-for-me folder.
 */
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.ClientCore
{
    public enum MountTarget
    {
        DiskRoot,
        Workfolder,
        AvailableForMeFolder
    }
}
