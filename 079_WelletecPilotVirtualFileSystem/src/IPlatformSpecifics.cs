/*
 * Factory for platform-dependent pieces: a recycle-bin project item wired to state notifications,
 * settings and the storage dispatcher, and a thumbnail provider built from storage info.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.VirtualFileSystem.ProjectItems;
using Welletec.Pilot.VirtualFileSystem.Settings;
using Welletec.Pilot.VirtualFileSystem.Utils;

namespace Welletec.Pilot.VirtualFileSystem
{
    public interface IPlatformSpecifics
    {
        ProjectItem CreateRecycleBin(IProjectItemStateChangedNotifier itemStateChangedNotifier, IStorageSettings settings, IContextThreadDispatcher storageDispatcher);
        IThumbnailProvider CreateThumbnailProvider(IPilotStorageInfo pilotStorageInfo);
    }
}
