/*
 * Read-only facts about the storage: client name, mount state and mount point, and the
 * opened-files monitor.
 */
namespace Welletec.Pilot.VirtualFileSystem
{
    public interface IPilotStorageInfo
    {
        string ClientName { get; }

        bool IsMounted { get; }

        string MountPoint { get; }

        IOpenedFilesMonitor OpenedFilesMonitor { get; }
    }
}
