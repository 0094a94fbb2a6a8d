using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VirtualFileSystem.Queues;
using Welletec.Pilot.VirtualFileSystem.Settings;

namespace Welletec.Pilot.VirtualFileSystem.ProjectItems
{
    /// <summary>
    /// The drive's top folder: the projects mounted in the repository's mount list (and the
    /// platform's recycle bin where it has one).
    /// </summary>
    public class DiskRoot : RootFolder
    {
        public DiskRoot(IVDriveProjectionsRepository repository, IFileStorage fileStorage, IObjectsLoader objectsLoader,
            ICommitQueue commitQueue, IProjectItemStateChangedNotifier itemStateChangedNotifier, ILoadedWatchdog loadedWatchdog,
            ITempFileStorage tempFileStorage, IDownloadQueue downloadQueue, IStorageSettings settings,
            IContextThreadDispatcher storageDispatcher)
            : base(repository, repository.MountedItems, fileStorage, objectsLoader, commitQueue, itemStateChangedNotifier,
                loadedWatchdog, tempFileStorage, downloadQueue, settings, storageDispatcher)
        {
        }
    }
}
