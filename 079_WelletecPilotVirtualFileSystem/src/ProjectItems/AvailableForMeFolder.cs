using System;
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
        /// <summary>
        /// The fixed id the folder is mounted and named by.
        /// </summary>
        public static readonly Guid Id = new Guid("7939a9c6-3779-44b3-bbea-ce56910f946e");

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
