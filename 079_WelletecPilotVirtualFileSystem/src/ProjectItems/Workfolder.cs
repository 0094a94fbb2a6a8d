using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VirtualFileSystem.Queues;
using Welletec.Pilot.VirtualFileSystem.Settings;

namespace Welletec.Pilot.VirtualFileSystem.ProjectItems
{
    /// <summary>
    /// Root of the work folder (MountTarget.Workfolder): the projects of the repository's work
    /// folder list. The context menu offers no commands on it.
    /// </summary>
    public class Workfolder : RootFolder
    {
        public Workfolder(IVDriveProjectionsRepository repository, IFileStorage fileStorage, IObjectsLoader objectsLoader,
            ICommitQueue commitQueue, IProjectItemStateChangedNotifier itemStateChangedNotifier, ILoadedWatchdog loadedWatchdog,
            ITempFileStorage tempFileStorage, IDownloadQueue downloadQueue, IStorageSettings settings,
            IContextThreadDispatcher storageDispatcher)
            : base(repository, repository.Workfolders, fileStorage, objectsLoader, commitQueue, itemStateChangedNotifier,
                loadedWatchdog, tempFileStorage, downloadQueue, settings, storageDispatcher)
        {
        }
    }
}
