/*
 * Bundle of dependencies handed to IVirtualFileSystem.Mount. It holds the project items
 * controller, the storage dispatcher, the work and delete queues, opened-files tracking, state
 * notification, temp-file detection and the write listener. It also holds settings, open/close
 * controllers, the cache path, client details and the prohibited-file-type check.
 */
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VirtualFileSystem.ProjectItems;
using Welletec.Pilot.VirtualFileSystem.Queues;
using Welletec.Pilot.VirtualFileSystem.Settings;

namespace Welletec.Pilot.VirtualFileSystem
{
    public interface IVirtualFileSystemContext
    {
        IProjectItemsController Controller { get; }
        IContextThreadDispatcher StorageDispatcher { get; }
        IPrioritizedQueue Queue { get; }
        IExceptionListener ExceptionListener { get; }
        IDeleteQueue DeleteQueue { get; }
        /// <summary>
        /// Declared in its controller form, so the file system can add and remove opened files,
        /// unlike IPilotStorageInfo, which exposes only the read side.
        /// </summary>
        IOpenedFilesMonitorController OpenedFilesMonitor { get; }
        IProjectItemStateChangedNotifier StateChangedNotifier { get; }
        ITempFileDetector TempFileDetector { get; }
        IVirtualDriveListener VirtualDriveListener { get; }
        IStorageSettings StorageSettings { get; }
        IEnumerable<IOpenCloseController> OpenCloseControllers { get; }
        ISettingsProvider SettingsProvider { get; }
        string LocalCachePath { get; }
        ClientFeatures ClientFeatures { get; }
        string ClientName { get; }
        IFileTypesStorage FileTypesStorage { get; }
    }
}
