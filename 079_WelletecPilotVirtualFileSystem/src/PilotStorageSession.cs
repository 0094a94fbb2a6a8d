/*
 * Exposes a mounted virtual drive and the operations on its files, built from the repository, file
 * storage and client context it is given. The constructor creates the virtual file system and
 * takes the shared priority queue and storage dispatcher from the repository. Initialize then
 * builds the loaders, commit, delete and download queues, settings, temp-file handling, the
 * project items controller and the open/close controllers, and mounts the drive last. Most public
 * operations forward to the project items controller or the ECM storage controller. Path-based
 * overloads first resolve paths to objects. GetPathInfo turns a project item into display state,
 * and Dispose unmounts the drive and tears down the pieces Initialize created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VirtualFileSystem.ProjectItems;
using Welletec.Pilot.VirtualFileSystem.Queues;
using Welletec.Pilot.VirtualFileSystem.Settings;
using Welletec.Pilot.VirtualFileSystem.Utils;
using log4net;

namespace Welletec.Pilot.VirtualFileSystem
{
    /// <summary>
    /// The session acts as storage, path-info provider, mounter and item-state listener at once, so
    /// the components built in Initialize receive it through several of these roles.
    /// </summary>
    internal class PilotStorageSession : IPilotStorage, IPilotStorageInfo, IStorageObjectProvider, IProjectItemStateChangedNotifier, IProjectItemStateListener, IDisposable, IPathInfoProvider, IMounter
    {
        private readonly IVirtualFileSystem _virtualFileSystem;
        private readonly IPlatformSpecifics _platformSpecifics;
        private readonly IContextWrapper _context;
        private readonly IPilotStorageDialogService _dialogService;
        /// <summary>
        /// This field, the controller and the two open/close controllers are assigned in Initialize
        /// rather than the constructor, so they cannot be readonly; they are kept as fields so
        /// UnmountVirtualDrive can dispose them.
        /// </summary>
        private IDeleteQueue _deleteQueue;
        private readonly IExceptionListener _exceptionListener;
        private readonly IChunkSizeStrategy _chunkSizeStrategy;
        /// <summary>
        /// The queue comes from the repository, so the loader, commit, delete and download queues
        /// and the open/close controllers all schedule work on this single prioritized queue.
        /// </summary>
        protected readonly IPrioritizedQueue _queue;
        private readonly IContextThreadDispatcher _storageDispatcher;
        private readonly OpenedFilesMonitor _openedFilesMonitor;
        private ProjectItemsController _controller;
        private readonly IEcmStorageController _ecmStorageController;
        protected IVDriveProjectionsRepository _repository;
        private readonly IDisposableConnectionListener _connectionListener;
        private readonly ILog _logger = LogManager.GetLogger(typeof(PilotStorageSession));
        private bool _isDisposed;
        private IOpenCloseController _autolockController;
        private AutoCommitAndPublishController _autoCommitAndPublishController;
        private readonly ProjectItemStateChangedNotifier _projectItemStateChangedNotifier;

        public PilotStorageSession(IVirtualFileSystemFactory virtualFileSystemFactory, IPlatformSpecifics platformSpecifics,
            IContextWrapper context, IPilotStorageDialogService dialogService,
            IExceptionListener exceptionListener,
            string clientName, IChunkSizeStrategy chunkSizeStrategy,
            IEcmStorageController ecmStorageController, ProjectItemStateChangedNotifier projectItemStateChangedNotifier, IVDriveProjectionsRepository repository)
        {
            // The file system is created here but only mounted at the end of Initialize, once
            // every component its context needs exists.
            _virtualFileSystem = virtualFileSystemFactory.CreateVirtualFileSystem();
            _platformSpecifics = platformSpecifics;
            _context = context;
            _dialogService = dialogService;
            _exceptionListener = exceptionListener;
            _projectItemStateChangedNotifier = projectItemStateChangedNotifier;
            ClientName = clientName;
            _chunkSizeStrategy = chunkSizeStrategy;
            _ecmStorageController = ecmStorageController;
            // The monitor receives this session before Initialize has run, so during construction
            // it sees a session whose controller is still null.
            _openedFilesMonitor = new OpenedFilesMonitor(this);
            _repository = repository; 
            // Queue and dispatcher must be read before Initialize, which passes both to nearly
            // every component it creates.
            _queue = repository.Queue;
            _storageDispatcher = repository.StorageDispatcher;
            // The connection listener is bound to the storage dispatcher; ObjectsLoader needs it,
            // and UnmountVirtualDrive disposes it without a null check, which relies on this
            // assignment always running.
            _connectionListener = _context.GetConnectionListener(_storageDispatcher);
            // Initialize runs last because it reads every field assigned above.
            Initialize();
        }

        private void Initialize()
        {
            // The context is cast directly, so a context that is not an IFileContext makes
            // construction throw an InvalidCastException.
            var remoteDataStorage = (IFileContext)_context;
            var fileStorage = remoteDataStorage.GetFileStorage();

            // The loader sees the shared queue through a dispatcher adapter and submits its work
            // at Normal priority.
            var objectsLoader = new ObjectsLoader(_repository, _connectionListener, new ContextThreadDispatcherAdapter(_queue), OperationPriority.Normal);

            var thumbnailProvider = _platformSpecifics.CreateThumbnailProvider(this);
            var commitQueue = new CommitQueue(_repository, fileStorage, _queue, _exceptionListener, thumbnailProvider);
            _deleteQueue = new DeleteQueue(_queue);
            var downloadQueue = new DownloadQueue(fileStorage, _queue, _exceptionListener, _chunkSizeStrategy);
            // A FileTypesStorage is built here for the settings, and a separate instance is
            // created again for the file system context further down.
            var storageSettings = new StorageSettings(_context.GetSettingsProvider(), new FileTypesStorage(_repository, _logger, _storageDispatcher));
            var tempFileDetector = new TempFileDetector(_context.GetSettingsProvider());
            var tempFileStorage = new TempFileStorage(_context.GetArchiveFolder(), this, storageSettings, _storageDispatcher);
            _controller = new ProjectItemsController(this, _repository, _context, objectsLoader, _dialogService, _openedFilesMonitor,
                _context.GetAvailableForMeProvider(), this,
                commitQueue, _deleteQueue,
                downloadQueue,
                tempFileStorage, tempFileDetector, storageSettings
                , _context.GetLocalCacheCleanQueue(), _platformSpecifics, _context.GetClientFeatures(), _context.GetSettingsProvider()
                );
            // Both open/close controllers use the shared queue and settings provider, and the file
            // system context receives them as a list.
            _autolockController = new AutoLockController(_exceptionListener, _controller, _queue, _context.GetSettingsProvider());
            _autoCommitAndPublishController = new AutoCommitAndPublishController(_exceptionListener, this, _queue, _context.GetSettingsProvider());
            var openCloseControllers = new List<IOpenCloseController>
            {
                _autolockController,
                _autoCommitAndPublishController
            };
            var virtualFileSystemContext = new VirtualFileSystemContext(_controller, _queue, _exceptionListener, _deleteQueue, _openedFilesMonitor, this, tempFileDetector, commitQueue, storageSettings, openCloseControllers, _context.GetSettingsProvider(), _storageDispatcher, _context.GetLocalCachePath(), _context.GetClientFeatures(), ClientName, new FileTypesStorage(_repository, _logger, _storageDispatcher));
            // Mounting is the final step; MountPoint, and so IsMounted, is read from the file
            // system afterwards.
            _virtualFileSystem.Mount(virtualFileSystemContext);
        }

        /// <summary>
        /// The null-conditional makes MountPoint null when there is no file system.
        /// </summary>
        public string MountPoint => _virtualFileSystem?.MountPoint;
        public string ClientName { get; }
        /// <summary>
        /// A null or empty mount point counts as not mounted; GetStorageItem and Dispose both check
        /// this.
        /// </summary>
        public bool IsMounted => !string.IsNullOrEmpty(MountPoint);
        public IVDriveProjectionsRepository GetVDriveProjectionsRepository()
        {
            return _repository;
        }
        public IContextThreadDispatcher GetDispatcher()
        {
            return _storageDispatcher;
        }
        internal IVirtualFileSystem VirtualFileSystem => _virtualFileSystem;

        /// <summary>
        /// This overload does not await or return the controller's task, so it returns before
        /// mounting finishes and its errors do not reach the caller; MountAsync returns the same
        /// task for callers that need completion.
        /// </summary>
        public virtual void Mount(Guid objId, MountTarget mountTarget, List<Guid> pathToShow, DateTime version)
        {
            _controller.MountAsync(objId, mountTarget, pathToShow, version);
        }

        public virtual Task MountAsync(Guid objId, MountTarget mountTarget, List<Guid> pathToShow, DateTime version)
        {
            return _controller.MountAsync(objId, mountTarget, pathToShow, version);
        }

        public void Unmount(IEnumerable<string> fileNames)
        {
            _controller.Unmount(fileNames);
        }

        public void UnmountChildren(Guid parentId, GroupOperations.IValidationCompleteToken deleteObjectValidationToken)
        {
            _controller.UnmountChildren(parentId, deleteObjectValidationToken);
        }

        /// <summary>
        /// Any path outside this drive, and any path that is not a stored item, yields None
        /// rather than an exception.
        /// </summary>
        public AccessLevel GetObjectAccess(string absolutePath)
        {            
            _logger.Info(">>>absolute path - " + absolutePath);
            // GetRelativePath yields null for a path that does not lie under this drive, which is
            // the first way to reach None.
            var relativePath = absolutePath.GetRelativePath(this);
            _logger.Info(">>>relative path - " + relativePath);
            if (relativePath == null)
                return AccessLevel.None;

            // Only stored items carry an access level; any other kind of project item, or no item
            // at all, falls through to None.
            var projectItem = _controller.GetProjectItemByPath(relativePath) as StoredProjectItem;
            if (projectItem != null)
            {
                return projectItem.AccessLevel;
            }
            return AccessLevel.None;
        }

        /// <summary>
        /// Access for an object is worked out from the repository rather than from any mounted
        /// item, so it works for objects that are not on the drive.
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

        public void ShowSharingSettingsDialog(IEnumerable<string> fileNames)
        {
            // Each path-based overload resolves its paths to objects with GetObjectByPath and then
            // calls the same controller method as its IObject overload.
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

        public void UnlockFiles(IEnumerable<string> fileNames)
        {
            // Both unlock overloads pass SelfAndOthers, so this entry point does not restrict
            // unlocking to the caller's own locks.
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

        public void AttachToTask(DataClasses.TaskKind kind, IEnumerable<string> paths)
        {
            _controller.AttachToTask(kind, paths);
        }

        public void SelectTemplateAndAttach(TemplateFolder folder, IEnumerable<string> fileNames)
        {
            _controller.SelectTemplateAndAttach(folder, fileNames);
        }

        public void AttachToTaskFromTemplate(Template template, IEnumerable<string> paths)
        {
            _controller.AttachToTaskFromTemplate(template, paths);
        }

        public SubscriptionState GetSubscriptionState(IObject objectForCheck)
        {
            // The public overload fills in the current person's id and then applies the same
            // Self/Other/Unsubscribed rules as GetPathInfo.
            return GetSubscriptionState(objectForCheck, _repository.CurrentPerson().Id);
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
            // Publish passes a null reason; PublishWithReason passes the caller's reason to the
            // same ECM controller method.
            _ecmStorageController.Publish(fileNames, null);
        }

        public void PublishWithReason(IEnumerable<string> fileNames, string reason)
        {
            _ecmStorageController.Publish(fileNames, reason);
        }

        public void AppendPublish(IEnumerable<string> fileNames)
        {
            _ecmStorageController.AppendPublish(fileNames);
        }

        public void UpdateFilesAttributes(IEnumerable<string> fileNames)
        {
            _ecmStorageController.UpdateFilesAttributes(fileNames);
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
        /// Returns null for an unknown path or a system item. Any exception is logged and rethrown,
        /// so callers still see the failure.
        /// </summary>
        public PathInfo GetPathInfo(string relativePath)
        {
            try
            {
                
                var projectItem = _controller.GetProjectItemByPath(relativePath);
                // System items are hidden from path info and so get no icon or state on the drive.
                if ((projectItem == null) || projectItem.IsSystem)
                    return null;

                // These fields apply to every project item; the block below adds history,
                // subscription, secrecy and lock details only for stored items.
                var pathInfo = new PathInfo
                {
                    Path = relativePath, 
                    Icon = projectItem.Icon, 
                    State = projectItem.State, 
                    ChildrenState = projectItem.ChildrenState, 
                    IsDirectory = projectItem.IsDirectory,
                    IsProject = projectItem.IsProject, 
                    IsUnmountable = IsUnmountable(projectItem), 
                    IsReadOnly = projectItem.IsReadOnly,
                    IsEcm = projectItem.IsEcm
                };

                var storedProjectItem = projectItem as StoredProjectItem;
                if (storedProjectItem != null)
                {
                    // HasHistory is set only when the stored object has at least one earlier file
                    // snapshot.
                    if (storedProjectItem.StorageItem.PreviousFileSnapshots.Count > 0)
                    { 
                        pathInfo.HasHistory = true;
                    }

                    var userId = _repository.CurrentPerson().Id;
                    pathInfo.SubscriptionState = GetSubscriptionState(storedProjectItem.StorageItem, userId);

                    if (storedProjectItem.StorageItem.SecretInfo.IsSecret)
                    {
                        pathInfo.IsSecret = true;
                    }
                    // Lock state and whether the current user holds the lock come from the
                    // object's state info and the controller.
                    pathInfo.LockInfo.State = storedProjectItem.StorageItem.StateInfo.GetLockState();
                    pathInfo.LockInfo.IsLockedMyself = _controller.GetIsLockedMyself(storedProjectItem.StorageItem);

                    // The state info's person id is looked up; if the repository has no such
                    // person, PersonActualName stays unset and no error is raised.
                    var personId = storedProjectItem.StorageItem.StateInfo.PersonId;
                    var person = _repository.GetPerson(personId);
                    if (person != null)
                    {
                        pathInfo.LockInfo.PersonActualName = person.ActualName();
                    }
                    pathInfo.ObjectState = storedProjectItem.StorageItem.StateInfo.State;
                }
                return pathInfo;
            }
            catch (Exception e)
            {
                _logger.Error(e);
                // A bare throw keeps the original stack trace after logging.
                throw;
            }
        }

        /// <summary>
        /// Only a stored item with a parent can be unmountable; the parent decides, through
        /// CanUnmount, for a one-element list holding the item's id.
        /// </summary>
        private bool IsUnmountable(ProjectItem projectItem)
        {
            var storedProjectItem = projectItem as StoredProjectItem;
            if (storedProjectItem?.Parent == null)
                return false;
            return storedProjectItem.Parent.CanUnmount(new[] { storedProjectItem.StorageItem.Id });
        }

        /// <summary>
        /// Checks the object's own subscribers first, then the repository's subscribers for the
        /// object's source. For example, with userId 7, Subscribers {7} gives Self; Subscribers {3}
        /// with source subscribers {7} gives Other; neither containing 7 gives Unsubscribed.
        /// </summary>
        private SubscriptionState GetSubscriptionState(IObject obj, int userId)
        {
            if (obj.Subscribers.Contains(userId))
                return SubscriptionState.Self;

            if (_repository.GetSubscribers(obj.Source).Contains(userId))
                return SubscriptionState.Other;

            return SubscriptionState.Unsubscribed;
        }

        public PathInfo GetPathInfo(List<Guid> path)
        {
            // The controller is null until Initialize assigns it, so lookups by id path return
            // null until then.
            if (_controller == null)
                return null;
            var relativePath = _controller.GetPath(path);
            return GetPathInfo(relativePath);
        }

        public string GetStoragePath()
        {
            return PathConverter.GetVirtualDriveRootPath(this);
        }

        /// <summary>
        /// Each step can give up with null: a non-existent object, an empty path to a mounted
        /// parent, a path with no path info (unknown or system item), or a null drive root.
        /// </summary>
        public string GetStoragePath(Guid objId)
        {
            var dataObject = _repository.GetObject(objId);
            if (dataObject.DataState == DataState.NonExistent)
                return null;

            // The id path leads to the object's mounted parent, as determined with the current
            // settings provider, and is then turned into a relative path through GetPathInfo.
            var pathToBeUnmounted = dataObject.GetPathToMountedParent(_context.GetSettingsProvider());
            if (!pathToBeUnmounted.Any())
                return null;

            var pathInfo = GetPathInfo(pathToBeUnmounted);
            if (pathInfo == null)
                return null;


            var rootPath = GetStoragePath();

            // The result is the drive root joined with the relative path from the path info, so it
            // points into the mounted drive.
            return rootPath == null 
                ? null 
                : System.IO.Path.Combine(rootPath, pathInfo.Path);
        }

        public ProjectItem GetProjectItem(string path)
        {
            return _controller.GetProjectItemByPath(path);
        }

        /// <summary>
        /// A fallback built with a null object, None state and the given path is returned when the
        /// drive is not mounted, the path is outside it, the item is not stored, or an exception
        /// occurs. When path info is null, for a system item, default(T) is returned instead of the
        /// fallback.
        /// </summary>
        public T GetStorageItem<T>(string absolutePath, Func<IObject, ProjectFileState, string, T> factory)
        {
            // The factory runs once for the fallback before any checks, and a second time only
            // when a stored item with path info is found.
            var result = factory(null, ProjectFileState.None, absolutePath);
            try
            {
                if (!IsMounted)
                    return result;
                var relativePath = absolutePath.GetRelativePath(this);
                if (relativePath == null)
                    return result;

                var projectItem = _controller.GetProjectItemByPath(relativePath) as StoredProjectItem;
                if (projectItem == null)
                    return result;

                var pathInfo = GetPathInfo(relativePath);
                if (pathInfo == null)
                    return default(T);

                result = factory(projectItem.StorageItem, pathInfo.State, absolutePath);
                return result;
            }
            catch (Exception)
            {
                return result;
            }
        }

        /// <summary>
        /// Repeated calls return early. Standalone windows are closed only while the drive is
        /// mounted. The flag is set before the file system is disposed.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
                return;
            if (IsMounted)
            {
                _dialogService.CloseAllStandaloneWindows();
            }
            UnmountVirtualDrive();
            _isDisposed = true;
            _virtualFileSystem.Dispose();
        }

        /// <summary>
        /// The drive is unmounted before the queues, monitor, listener and controllers that serve
        /// it are disposed or cleared.
        /// </summary>
        private void UnmountVirtualDrive()
        {
            _virtualFileSystem.Unmount();
            _deleteQueue?.Dispose();
            _openedFilesMonitor.Clear();

            _connectionListener.Dispose();
            // The null-conditionals cover components that Initialize may not have assigned, since
            // those fields are not set in the constructor.
            _autolockController?.Dispose();
            _autoCommitAndPublishController?.Dispose();
            _controller?.Dispose();
        }

        /// <summary>
        /// Each state-change callback hands the same arguments on to every listener registered with
        /// the notifier through AddItemStateListener.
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
        /// <summary>
        /// The controller may not exist yet, so clearing notifications are silently dropped in that
        /// case.
        /// </summary>
        public void NotifyFilesCleared(IEnumerable<Guid> fileIds)
        {
            _controller?.NotifyFilesCleared(fileIds);
        }

        /// <summary>
        /// Like the other path overloads, paths are resolved to objects before the link is built
        /// from them.
        /// </summary>
        public void CopyLinkToClipboard(IEnumerable<string> filenames)
        {
            _controller.CopyLinkToClipboard(_controller.GetObjectByPath(filenames));
        }

        public void CopyLinkToClipboard(IEnumerable<IObject> objects)
        {
            _controller.CopyLinkToClipboard(objects);
        }

        /// <summary>
        /// Freeze and Unfreeze follow the same pattern: paths are resolved to objects, and the
        /// IObject overloads call the controller directly.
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
