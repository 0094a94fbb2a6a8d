/*
 * Bundles the services, queues, settings and client details that virtual file system components
 * share, so they can be passed around as one object. The constructor stores each argument as
 * given, without null checks. Every property is get-only, so the set stays fixed once built.
 */
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.VirtualFileSystem.Queues;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VirtualFileSystem.ProjectItems;
using Welletec.Pilot.VirtualFileSystem.Settings;

namespace Welletec.Pilot.VirtualFileSystem
{
    internal class VirtualFileSystemContext : IVirtualFileSystemContext
    {
        /// <summary>
        /// FileTypesStorage arrives as the concrete class but is exposed only through
        /// IFileTypesStorage, so consumers depend only on the interface.
        /// </summary>
        public VirtualFileSystemContext(IProjectItemsController controller, IPrioritizedQueue queue, 
            IExceptionListener exceptionListener, IDeleteQueue deleteQueue, 
            IOpenedFilesMonitorController openedFilesMonitor, IProjectItemStateChangedNotifier stateChangedNotifier, 
            ITempFileDetector tempFileDetector, IVirtualDriveListener virtualDriveListener, 
            IStorageSettings storageSettings, 
            IEnumerable<IOpenCloseController> openCloseControllers, ISettingsProvider settingsProvider,
            IContextThreadDispatcher storageDispatcher, string localCachePath, ClientFeatures clientFeatures, 
            string clientName, FileTypesStorage fileTypesStorage)
        {
            Controller = controller;
            Queue = queue;
            ExceptionListener = exceptionListener;
            DeleteQueue = deleteQueue;
            OpenedFilesMonitor = openedFilesMonitor;
            StateChangedNotifier = stateChangedNotifier;
            TempFileDetector = tempFileDetector;
            VirtualDriveListener = virtualDriveListener;
            StorageSettings = storageSettings;
            // The controller sequence is stored as passed, not copied, so a lazily built sequence
            // would be evaluated again on each enumeration of OpenCloseControllers.
            OpenCloseControllers = openCloseControllers;
            SettingsProvider = settingsProvider;
            LocalCachePath = localCachePath;
            ClientFeatures = clientFeatures;
            ClientName = clientName;
            FileTypesStorage = fileTypesStorage;
            // The assignment order differs from the parameter order, but each property receives
            // its own argument, so the order has no effect.
            StorageDispatcher = storageDispatcher;
        }

        public IProjectItemsController Controller { get; }
        public IPrioritizedQueue Queue { get; }
        public IExceptionListener ExceptionListener { get; }
        public IDeleteQueue DeleteQueue { get; }
        public IOpenedFilesMonitorController OpenedFilesMonitor { get; }
        public IProjectItemStateChangedNotifier StateChangedNotifier { get; }
        public ITempFileDetector TempFileDetector { get; }
        public IVirtualDriveListener VirtualDriveListener { get; }
        public IStorageSettings StorageSettings { get; }        
        public IEnumerable<IOpenCloseController> OpenCloseControllers { get; }
        public ISettingsProvider SettingsProvider { get; }
        /// <summary>
        /// LocalCachePath and ClientName are plain strings stored without checks, so an empty or
        /// null value passes through unchanged.
        /// </summary>
        public string LocalCachePath { get; }
        public ClientFeatures ClientFeatures { get; }
        public string ClientName { get; }
        public IFileTypesStorage FileTypesStorage { get; }
        public IContextThreadDispatcher StorageDispatcher { get; }
    }
}
