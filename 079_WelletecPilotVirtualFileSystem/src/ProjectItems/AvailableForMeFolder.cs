using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VirtualFileSystem.Queues;
using Welletec.Pilot.VirtualFileSystem.Settings;

namespace Welletec.Pilot.VirtualFileSystem.ProjectItems
{
    /// <summary>
    /// Root of the objects shared with the person (MountTarget.AvailableForMeFolder), over the list
    /// its creator gives. The context menu offers no commands on it.
    /// </summary>
    public class AvailableForMeFolder : RootFolder
    {
        public AvailableForMeFolder(IVDriveProjectionsRepository repository, IGuidListSettings items, IFileStorage fileStorage,
            IObjectsLoader objectsLoader, ICommitQueue commitQueue, IProjectItemStateChangedNotifier itemStateChangedNotifier,
            ILoadedWatchdog loadedWatchdog, ITempFileStorage tempFileStorage, IDownloadQueue downloadQueue, IStorageSettings settings,
            IContextThreadDispatcher storageDispatcher)
            : base(repository, items, fileStorage, objectsLoader, commitQueue, itemStateChangedNotifier,
                loadedWatchdog, tempFileStorage, downloadQueue, settings, storageDispatcher)
        {
        }
    }
}
