/*
 * Wires the storage subsystem together and exposes it as one session object. The constructor
 * builds the projections repository, registers a data provider listener on the context and starts
 * repository initialization. When the repository raises Initialized, the handler creates the
 * queues, the ProjectItemsController, the auto-lock and auto-commit controllers and the virtual
 * drive, then hands the drive to the mounter. Most public members forward to that controller, and
 * the path-based overloads first resolve paths to objects with GetObjectByPath. Item-state
 * callbacks are relayed to subscribed listeners through the shared notifier, and Dispose tears
 * everything down once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Dialogs.TaskDialog.ProcesingTask;
using Welletec.Pilot.Client.ECM;
using Welletec.Pilot.Client.PilotStorage.Queues;
using Welletec.Pilot.Client.PilotStorage.VirtualFileSystem;
using Welletec.Pilot.Client.PilotStorage.Tools;
using Welletec.Pilot.Client.Services.ChangeProcessorService;
using Welletec.Pilot.Client.TasksNext;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ClientCore.PilotStorage;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.PluginLoader.CrossDomainObjects;
using Welletec.Pilot.PluginObjects.CrossDomainObjects;
using Welletec.Pilot.SDK;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.PilotStorage
{
    /// <summary>
    /// Acts as storage facade, storage info source, data object provider and item-state notifier at
    /// once, so the controller and drive receive this instance in several roles.
    /// </summary>
    class PilotStorageSession : IPilotStorage, IPilotStorageInfo, IStorageDataObjectProvider, IProjectItemStateChangedNotifier
    {
        private readonly IViewModelContext _viewModelContext;
        private readonly IContextWrapper _context;
        private readonly IDialogService _dialogService;
        /// <summary>
        /// Not readonly because it is only created in OnRepositoryInitialized, so it stays null
        /// until the repository has initialized.
        /// </summary>
        private IDeleteQueue _deleteQueue;
        private readonly IExceptionListener _exceptionListener;
        private readonly IChunkSizeStrategy _chunkSizeStrategy;
        private readonly IFileToXpsConverter _xpsConverter;
        protected readonly PrioritizedQueue _queue;
        private readonly IViewModelFactory _viewModelFactory;
        private readonly IEventAggregator _eventAggregator;
        private readonly OpenedFilesMonitor _openedFilesMonitor;
        /// <summary>
        /// Assigned in OnRepositoryInitialized; every forwarding member dereferences it, so calls
        /// made before initialization finishes hit a null reference.
        /// </summary>
        private ProjectItemsController _controller;
        protected VDriveProjectionsRepository _repository;
        private readonly IDispatchingConnectionListener _connectionListener;
        private readonly IDataProviderListener _dataProviderListener;
        private readonly IPfmMounter _mounter;
        /// <summary>
        /// Set by Dispose so that a second Dispose call returns immediately instead of disposing
        /// the repository and mounter again.
        /// </summary>
        private bool _isDisposed;
        /// <summary>
        /// Assigned during initialization and disposed with a null-conditional call, because it is
        /// still null if the repository never initialized.
        /// </summary>
        private IOpenCloseController _autolockController;
        private AutoCommitAndPublishController _autoCommitAndPublishController;
        private readonly ProjectItemStateChangedNotifier _projectItemStateChangedNotifier;

        /// <summary>
        /// Builds the parts that do not depend on loaded data and starts repository initialization;
        /// everything that needs repository contents is deferred to OnRepositoryInitialized.
        /// </summary>
        public PilotStorageSession(IViewModelContext viewModelContext, IContextWrapper context, IDialogService dialogService,
            IExceptionListener exceptionListener, PrioritizedQueue queue, IViewModelFactory viewModelFactory,
            IEventAggregator eventAggregator, string clientName, IChunkSizeStrategy chunkSizeStrategy, IDataProviderListenerFactory dataProviderListenerFactory,
            IFileToXpsConverter xpsConverter, ProjectItemStateChangedNotifier projectItemStateChangedNotifier)
        {
            _viewModelContext = viewModelContext;
            _context = context;
            _dialogService = dialogService;
            _exceptionListener = exceptionListener;
            _projectItemStateChangedNotifier = projectItemStateChangedNotifier;
            ClientName = clientName;
            _chunkSizeStrategy = chunkSizeStrategy;
            _xpsConverter = xpsConverter;
            // The monitor receives this session, so it is created before any other part that later
            // receives it through the OpenedFilesMonitor property.
            _openedFilesMonitor = new OpenedFilesMonitor(this);
            _queue = queue;
            _viewModelFactory = viewModelFactory;
            _eventAggregator = eventAggregator;
            // The mounter is wrapped in a thread object that reports its failures to the exception
            // listener.
            _mounter = new PfmMounterThread(new PfmMounter(clientName), exceptionListener);
            // This dispatcher adapter over the shared prioritized queue is given both to the
            // connection listener and to the data provider listener, so their callbacks are
            // dispatched through the same queue.
            var dispatcher = new ContextThreadDispatcherAdapter(_queue);
            _connectionListener = context.GetConnectionListener(dispatcher);
            var changeProcessorService = new ChangeProcessorService(_context.GetFileStorage());
            // The repository receives the same queue as every other part, so its work is ordered
            // with theirs.
            _repository = new VDriveProjectionsRepository(context.GetDataProvider(), context.GetSyncStateProvider(), 
                context.GetExtensionsService(), context.GetMessagesProvider(), changeProcessorService, _queue);
            _dataProviderListener = dataProviderListenerFactory.Create(dispatcher, _repository);
            // Registered here and unregistered in UnmountVirtualDrive; the two calls must stay
            // paired.
            context.RegisterDataProviderListener(_dataProviderListener);
            // Subscribing before Initialize is called ensures the event is not missed if
            // Initialize raises it immediately.
            _repository.Initialized += OnRepositoryInitialized;
            _repository.Initialize();
        }

        /// <summary>
        /// Runs the second setup stage once the repository has data; the objects it builds depend
        /// on each other in creation order.
        /// </summary>
        private void OnRepositoryInitialized(object sender, EventArgs args)
        {
            // Detaching first makes this stage run at most once, even if Initialized is raised
            // again.
            _repository.Initialized -= OnRepositoryInitialized;
            var fileStorage = _context.GetFileStorage();
            var loader = new ObjectsLoader(_repository, _connectionListener, new ContextThreadDispatcherAdapter(_queue));
            var thumbnailProvider = new ThumbnailProvider(this);
            var commitQueue = new CommitQueue(_repository, fileStorage, _queue, _exceptionListener, thumbnailProvider);
            // Stored in a field, unlike the other queues, so UnmountVirtualDrive can dispose it.
            _deleteQueue = new DeleteQueue(_queue);
            var downloadQueue = new DownloadQueue(fileStorage, _queue, _exceptionListener, _chunkSizeStrategy);
            var storageSettings = new StorageSettings(_context.GetSettingsProvider());
            var tempFileDetector = new TempFileDetector(_context.GetSettingsProvider());
            var tempFileStorage = new TempFileStorage(_context.GetArchiveFolder(), this, storageSettings);
            // The controller gets this session both as a storage owner and as the notifier,
            // together with the commit and download queues, so state changes it reports come back
            // through FileAdded and similar methods below.
            _controller = new ProjectItemsController(_viewModelContext, this, _repository, _context, loader, _dialogService,
                OpenedFilesMonitor, this, commitQueue, downloadQueue,
                tempFileStorage, _viewModelFactory, _eventAggregator, _xpsConverter, tempFileDetector, storageSettings, 
                _context.GetLocalCacheCleanQueue());
            _autolockController = new AutoLockController(_exceptionListener, _controller, _queue, _context.GetSettingsProvider());
            _autoCommitAndPublishController = new AutoCommitAndPublishController(_exceptionListener, this, _queue,
                _context.GetSettingsProvider());
            // The drive receives these two controllers as open/close listeners in this order.
            var controllers = new List<IOpenCloseController>
            {
                _autolockController,
                _autoCommitAndPublishController
            };
            var drive = new VirtualDrive(_controller, _deleteQueue, _openedFilesMonitor, this, 
                tempFileDetector, commitQueue, storageSettings, _context.GetLocalCachePath(), controllers, _context.GetClientFeatures());
            // The drive runs on its own thread wrapper that uses the shared queue; mounting is the
            // final step, so the drive only appears after every part it uses exists.
            var driveThread = new VirtualDriveThread(drive, _queue);
            _mounter.Mount(driveThread, _context.GetSettingsProvider(), _context.GetLocalCachePath());
        }

        /// <summary>
        /// Null while no drive is mounted; IsMounted is derived from it.
        /// </summary>
        public char? VirtualDriveLetter => _mounter.DriveLetter;

        public string ClientName { get; }

        public bool IsMounted => VirtualDriveLetter.HasValue;

        public virtual void Mount(Guid objId, MountTarget mountTarget, List<Guid> pathToShow, DateTime version)
        {
            _controller.Mount(objId, mountTarget, pathToShow, version);
        }

        public void Unmount(IEnumerable<string> fileNames)
        {
            _controller.Unmount(fileNames);
        }

        public void UnmountChildren(Guid parentId, IValidationCompleteToken deleteObjectValidationToken)
        {
            _controller.UnmountChildren(parentId, deleteObjectValidationToken);
        }

        /// <summary>
        /// Converts the absolute path to a path inside the virtual drive; a missing item or one
        /// that is not a StoredProjectItem yields AccessLevel.None.
        /// </summary>
        public AccessLevel GetObjectAccess(string absolutePath)
        {
            var virtualFilePath = ShellClientConstants.GetVirtualPath(absolutePath);
            var storedProjectItem = _controller.GetProjectItemByPath(virtualFilePath) as StoredProjectItem;
            return storedProjectItem?.AccessLevel ?? AccessLevel.None;
        }

        /// <summary>
        /// The access level is calculated by the object itself against the repository, without
        /// looking up a project item.
        /// </summary>
        public AccessLevel GetObjectAccess(IObject objectForCalc)
        {
            return objectForCalc.CalcAccess(_repository);
        }

        public void CommitEditedFiles(IEnumerable<string> fileNames)
        {
            _controller.CommitEditedFiles(fileNames);
        }

        public void RevertEditedFiles(IEnumerable<string> fileNames)
        {
            _controller.RevertEditedFiles(fileNames);
        }

        public void DownloadFiles(IEnumerable<string> fileNames)
        {
            _controller.DownloadFiles(fileNames);
        }

        public void DiscardFiles(IEnumerable<string> fileNames)
        {
            _controller.DiscardFiles(fileNames);
        }

        public void GetLatestVersion(IEnumerable<string> fileNames)
        {
            _controller.GetLatestVersion(fileNames);
        }

        /// <summary>
        /// Path overloads like this one resolve the paths to objects with GetObjectByPath, then
        /// call the same controller method as the IObject overload.
        /// </summary>
        public void ShowSharingSettingsDialog(IEnumerable<string> fileNames)
        {
            _controller.ShowSharingSettingsDialog(_controller.GetObjectByPath(fileNames));
        }

        public void ShowSharingSettingsDialog(IEnumerable<IObject> objects)
        {
            _controller.ShowSharingSettingsDialog(objects);
        }

        public void ShowHistoryDialog(IEnumerable<string> fileNames)
        {
            _controller.ShowHistoryDialog(fileNames);
        }

        public IOpenedFilesMonitor OpenedFilesMonitor => _openedFilesMonitor;

        public void Subscribe(IEnumerable<string> fileNames)
        {
            _controller.Subscribe(_controller.GetObjectByPath(fileNames));
        }

        public void Subscribe(IEnumerable<IObject> objects)
        {
            _controller.Subscribe(objects);
        }

        public void Unsubscribe(IEnumerable<string> fileNames)
        {
            _controller.Unsubscribe(_controller.GetObjectByPath(fileNames));
        }

        public void Unsubscribe(IEnumerable<IObject> objects)
        {
            _controller.Unsubscribe(objects);
        }

        public void LockFiles(IEnumerable<string> fileNames)
        {
            _controller.LockFiles(_controller.GetObjectByPath(fileNames));
        }

        public void LockFiles(IEnumerable<IObject> objects)
        {
            _controller.LockFiles(objects);
        }

        /// <summary>
        /// Both UnlockFiles overloads pass SelfAndOthers, so locks held by any person are requested
        /// to be released, not only the current user's.
        /// </summary>
        public void UnlockFiles(IEnumerable<string> fileNames)
        {
            _controller.UnlockFiles(fileNames, UnlockPermition.SelfAndOthers);
        }

        public void UnlockFiles(IEnumerable<IObject> objects)
        {
            _controller.UnlockFiles(objects, UnlockPermition.SelfAndOthers);
        }

        public void AttachToSimpleTask(INType type, IEnumerable<string> paths)
        {
            _controller.AttachToSimpleTask(type, paths);
        }

        public void SelectTemplateAndAttach(TemplateFolder folder, IEnumerable<string> fileNames)
        {
            _controller.SelectTemplateAndAttach(folder, fileNames);
        }

        public void AttachToTaskFromTemplate(Template template, IEnumerable<string> paths)
        {
            _controller.AttachToTaskFromTemplate(template, paths);
        }

        public bool IsSubscribed(IObject objectForCheck)
        {
            return _controller.IsSubscribed(objectForCheck);
        }
        
        public void AttachToWorkflow(INType type, IEnumerable<string> paths)
        {
            _controller.AttachToWorkflow(type, paths);
        }

        public void AddItemStateListener(IProjectItemStateListener listener)
        {
            _projectItemStateChangedNotifier.Subscribe(listener);
        }

        public void Publish(IEnumerable<string> fileNames)
        {
            // A null reason here is the only difference from PublishWithReason; both reach the
            // same controller method.
            _controller.Publish(fileNames, null);
        }

        public void PublishWithReason(IEnumerable<string> fileNames, string reason)
        {
            _controller.Publish(fileNames, reason);
        }

        public void AppendPublish(IEnumerable<string> fileNames)
        {
            _controller.AppendPublish(fileNames);
        }

        public void UpdateFilesAttributes(IEnumerable<string> fileNames)
        {
            _controller.UpdateFilesAttributes(fileNames);
        }

        public void ShowPropertiesDialog(IEnumerable<string> fileNames)
        {
            _controller.ShowPropertiesDialog(_controller.GetObjectByPath(fileNames));
        }

        public void ShowPropertiesDialog(IEnumerable<IObject> objects)
        {
            _controller.ShowPropertiesDialog(objects);
        }

        public void ShowChatDialog(IEnumerable<string> fileNames)
        {
            _controller.ShowChatDialog(_controller.GetObjectByPath(fileNames));
        }

        public void ShowChatDialog(IEnumerable<IObject> objects)
        {
            _controller.ShowChatDialog(objects);
        }

        /// <summary>
        /// Returns null for an unknown path and for recycle-bin files; otherwise it copies the
        /// item's display flags, then adds history, subscription, secrecy and lock details for
        /// stored items only.
        /// </summary>
        public PathInfo GetPathInfo(string relativePath)
        {
            var item = _controller.GetProjectItemByPath(relativePath);
            if (item == null || item is RecycleBinFile)
            {
                return null;
            }
            var pathInfo = new PathInfo
            {
                Path = relativePath,
                Icon = item.Icon,
                State = item.State,
                ChildrenState = item.ChildrenState,
                IsDirectory = item.IsDirectory,
                IsProject = item.IsProject,
                IsMountable = item.IsMountable,
                IsReadOnly = item.IsReadOnly,
                IsEcm = item.IsEcm
            };
            var storedProjectItem = item as StoredProjectItem;
            if (storedProjectItem != null)
            {
                // HasHistory is set only when at least one previous snapshot exists; otherwise it
                // keeps its default.
                if (storedProjectItem.StorageItem.PreviousFileSnapshots.Count > 0)
                {
                    pathInfo.HasHistory = true;
                }
                // HasSubscribers is set only when the current person's id is in the item's
                // subscriber list, not whenever the list is non-empty.
                var currentId = _repository.CurrentPerson().Id;
                if (storedProjectItem.StorageItem.Subscribers.Contains(currentId))
                {
                    pathInfo.HasSubscribers = true;
                }
                if (storedProjectItem.StorageItem.SecretInfo.IsSecret)
                {
                    pathInfo.IsSecret = true;
                }
                // Lock state and whether the lock is the user's own come from the item's state
                // info and the controller; the holder's name is filled only when the repository
                // finds a person for the state's PersonId.
                pathInfo.LockInfo.State = storedProjectItem.StorageItem.StateInfo.GetLockState();
                pathInfo.LockInfo.IsLockedMyself = _controller.GetIsLockedMyself(storedProjectItem.StorageItem);
                var pid = storedProjectItem.StorageItem.StateInfo.PersonId;
                var person = _repository.GetPerson(pid);
                if (person != null)
                {
                    pathInfo.LockInfo.PersonActualName = person.ActualName();
                }
                pathInfo.ObjectState = storedProjectItem.StorageItem.StateInfo.State;
            }

            return pathInfo;
        }

        public PathInfo GetPathInfo(List<Guid> path)
        {
            // The controller turns the chain of object ids into a relative path string, which then
            // goes through the string overload.
            var relativePath = _controller.GetPath(path);
            return GetPathInfo(relativePath);
        }

        public string GetStoragePath()
        {
            return PathConverter.GetVirtualDriveRootPath(this);
        }

        public string GetStoragePath(Guid objId)
        {
            // Each lookup step below returns null on failure: the object has no data, has no path
            // to a mounted parent, has no path info, or the drive has no root path.
            var obj = _repository.GetObject(objId);
            if (obj.DataState == DataState.NoData)
            {
                return null;
            }

            // The path is a list of ids from a mounted ancestor down to the object; an empty list
            // means no ancestor is mounted.
            var path = VirtualDrivePathsHelper.GetPathToMountedParent(obj, _context.GetSettingsProvider());
            if (!path.Any())
            {
                return null;
            }

            var pathInfo = GetPathInfo(path);
            if (pathInfo == null)
            {
                return null;
            }

            var storagePath = GetStoragePath();
            if (storagePath == null)
            {
                return null;
            }

            // The drive root is joined with the relative path; for example a root of "P:\" and a
            // path of "Project\Doc.pdf" give "P:\Project\Doc.pdf".
            return Path.Combine(storagePath, pathInfo.Path);
        }

        public ProjectItem GetProjectItem(string path)
        {
            return _controller.GetProjectItemByPath(path);
        }

        public IStorageDataObject GetStorageItem(string absolutePath)
        {
            // Starts from a NotInProject object for the path, which is returned when the drive is
            // unmounted, the item is missing or not stored, or an exception occurs.
            var defaultItem = DataObjects.Create(null, ProjectFileState.NotInProject, absolutePath);
            try
            {
                if (!IsMounted)
                {
                    return defaultItem;
                }
                var virtualFilePath = ShellClientConstants.GetVirtualPath(absolutePath);
                var storedProjectItem = _controller.GetProjectItemByPath(virtualFilePath) as StoredProjectItem;
                if (storedProjectItem == null)
                {
                    return defaultItem;
                }
                var pathInfo = GetPathInfo(virtualFilePath);
                // Unlike the other failure cases, a stored item whose path info cannot be built
                // returns null rather than the default object.
                if (pathInfo == null)
                {
                    return null;
                }
                defaultItem = DataObjects.Create(storedProjectItem.StorageItem, pathInfo.State, absolutePath);
            }
            catch (Exception)
            {
            }
            return defaultItem;
        }

        public void Dispose()
        {
            // Makes repeated Dispose calls harmless.
            if (_isDisposed)
            {
                return;
            }
            // The repository is disposed and its subscribers are dropped before the drive is
            // unmounted; the Initialized handler is also detached in case initialization never
            // finished.
            _repository.Dispose();
            _repository.Initialized -= OnRepositoryInitialized;
            _repository.UnsubscribeAll();
            if (IsMounted)
            {
                // Standalone windows are closed on the UI thread without waiting, and only when a
                // drive was mounted.
                _dialogService.OnUiThreadAsync(() => _dialogService.CloseAllStandaloneWindows());
            }
            UnmountVirtualDrive();
            _isDisposed = true;
            // The mounter is disposed last, after UnmountVirtualDrive has already asked it to
            // unmount.
            _mounter.Dispose();
        }

        /// <summary>
        /// Unmounts the drive, then releases the parts created in both setup stages; the
        /// null-conditional calls cover parts that are still null when initialization never ran.
        /// </summary>
        private void UnmountVirtualDrive()
        {
            _mounter.Unmount();
            _deleteQueue?.Dispose();           
            _openedFilesMonitor.Clear();
            _connectionListener.Dispose();
            _autolockController?.Dispose();
            _autoCommitAndPublishController?.Dispose();
            // Undoes the registration made in the constructor, so the context stops sending data
            // changes to this session's listener.
            _context.UnregisterDataProviderListener(_dataProviderListener);
            _controller?.Dispose();
        }

        /// <summary>
        /// This and the following state callbacks forward the same arguments unchanged to every
        /// listener subscribed through AddItemStateListener.
        /// </summary>
        public void FileAdded(Guid id, string path, ProjectFileState state, NotificationTrigger trigger, bool shown)
        {
            _projectItemStateChangedNotifier.Notify(x => x.FileAdded(id, path, state, trigger, shown));
        }

        public void FileRemoved(Guid id, string path, NotificationTrigger trigger, bool shown)
        {
            _projectItemStateChangedNotifier.Notify(x => x.FileRemoved(id, path, trigger, shown));
        }

        public void FileEdited(Guid id, string path, ProjectFileState state, NotificationTrigger trigger, bool shown)
        {
            _projectItemStateChangedNotifier.Notify(x => x.FileEdited(id, path, state, trigger, shown));
        }

        public void DirectoryAdded(Guid id, string path, ProjectFileState state, NotificationTrigger trigger, bool shown)
        {
            _projectItemStateChangedNotifier.Notify(x => x.DirectoryAdded(id, path, state, trigger, shown));
        }

        public void DirectoryRemoved(Guid id, string path, NotificationTrigger trigger, bool shown)
        {
            _projectItemStateChangedNotifier.Notify(x => x.DirectoryRemoved(id, path, trigger, shown));
        }

        public void FileStateChanged(Guid id, string path, ProjectFileState newState, NotificationTrigger trigger, bool shown)
        {
            _projectItemStateChangedNotifier.Notify(x => x.FileStateChanged(id, path, newState, trigger, shown));
        }

        public void DirectoryStateChanged(Guid id, string path, ProjectFileState newState, NotificationTrigger trigger, bool shown)
        {
            _projectItemStateChangedNotifier.Notify(x => x.DirectoryStateChanged(id, path, newState, trigger, shown));
        }

        public void NotifyFilesCleared(IEnumerable<Guid> fileIds)
        {
            // Unlike the other callbacks, cleared files are reported to the controller, not to the
            // item-state listeners.
            _controller.NotifyFilesCleared(fileIds);
        }

        public void CopyLinkToClipboard(IEnumerable<string> filenames)
        {
            _controller.CopyLinkToClipboard(_controller.GetObjectByPath(filenames));
        }

        public void CopyLinkToClipboard(IEnumerable<IObject> objects)
        {
            _controller.CopyLinkToClipboard(objects);
        }

        /// <summary>
        /// Freeze and Unfreeze follow the same pattern as the other overload pairs, resolving paths
        /// to objects before calling the controller.
        /// </summary>
        public void Freeze(IEnumerable<string> filenames)
        {
            _controller.Freeze(_controller.GetObjectByPath(filenames));
        }

        public void Freeze(IEnumerable<IObject> objects)
        {
            _controller.Freeze(objects);
        }

        public void Unfreeze(IEnumerable<string> filenames)
        {
            _controller.Unfreeze(_controller.GetObjectByPath(filenames));
        }

        public void Unfreeze(IEnumerable<IObject> objects)
        {
            _controller.Unfreeze(objects);
        }
    }
}
