/*
 * Owns one session of the virtual project drive. The constructor wires the repository and the
 * connection and data-provider listeners to the shared prioritized queue, then starts repository
 * initialization. Only when the repository raises Initialized does OnRepositoryInitialized build
 * the ProjectItemsController and mount the drive. Most public members pass straight through to
 * that controller, so they need initialization to have finished, while GetState, HasHistory and
 * HasSubscribers first check IsMounted and fall back to Unknown or false. Subscription changes are
 * batched through one repository modifier per call, and Dispose tears the session down once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Common;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.Client.Dialogs.TaskDialog.ProcesingTask;
using Welletec.Pilot.Client.ProjectFiles.Queues;
using Welletec.Pilot.Client.ProjectFiles.VirtualFileSystem;
using Welletec.Pilot.Client.Tools;
using Welletec.Pilot.Controls;
using Welletec.Pilot.Core;
using Welletec.Pilot.ShellExtensions;


namespace Welletec.Pilot.Client.ProjectFiles
{
    class PilotStorageSession : IPilotStorage, IPilotStorageInfo, IDisposable
    {
        private readonly IContextWrapper _context;
        private readonly IDialogService _dialogService;
        private readonly IShellHelper _shellHelper;
        private readonly IExceptionListener _exceptionListener;
        private readonly string _clientName;
        protected readonly PrioritizedQueue _queue;
        private readonly OpenedFilesMonitor _openedFilesMonitor;
        private ProjectItemsController _controller;
        protected VDriveProjectionsRepository _repository;
        private readonly IDispatchingConnectionListener _connectionListener;
        private readonly IDataProviderListener _dataProviderListener;
        private readonly IPfmMounter _mounter;
        private bool _isDisposed;

        public PilotStorageSession(IContextWrapper context, IDialogService dialogService, IShellHelper shellHelper, ITrayController trayController, IExceptionListener exceptionListener, PrioritizedQueue queue, string clientName)
        {
            _context = context;
            _dialogService = dialogService;
            _shellHelper = shellHelper;
            _exceptionListener = exceptionListener;
            _clientName = clientName;
            // The monitor turns its entries into file names through this session's IsMounted and
            // VirtualDriveLetter.
            _openedFilesMonitor = new OpenedFilesMonitor(this);
            _queue = queue;
            // The mounter is wrapped together with the exception listener; its DriveLetter backs
            // VirtualDriveLetter and IsMounted.
            _mounter = new PfmMounterThread(new PfmMounter(clientName), exceptionListener);

            // One adapter over the shared queue is handed to both the connection listener and the
            // data-provider listener, so both receive the same queue wrapped as a dispatcher.
            var queueAdapter = new ContextThreadDispatcherAdapter(_queue);
            _connectionListener = context.GetConnectionListener(queueAdapter);
            _repository = new VDriveProjectionsRepository(context.GetDataProvider(), trayController);
            _dataProviderListener = new DispatchingDataProviderListener(queueAdapter, _repository);
            context.RegisterDataProviderListener(_dataProviderListener);
            // The handler is attached before Initialize is called, so an Initialized event raised
            // from inside Initialize is not missed.
            _repository.Initialized += OnRepositoryInitialized;
            _repository.Initialize();
        }

        private void OnRepositoryInitialized(object sender, EventArgs args)
        {
            // The controller is created only here; until this runs, _controller is null, and every
            // pass-through method below depends on it.
            _controller = CreateProjectItemsController(_repository, _context.GetFileStorage(),
                _context.GetFileLoadOperationFactory(), _connectionListener,
                _context.GetArchiveFolder(), this, _dialogService, OpenedFilesMonitor, _shellHelper);
            // Wrapping the drive logic in VirtualDriveThread makes each file-system callback run
            // through the shared queue; mounting also takes the context's settings provider.
            var virtualDrive = new VirtualDriveThread(new VirtualDrive(_controller, _openedFilesMonitor), _queue);
            _mounter.Mount(virtualDrive, _context.GetSettingsProvider());
        }

        public char? VirtualDriveLetter { get { return _mounter.DriveLetter; } }
        public string ClientName { get { return _clientName; } }
        /// <summary>
        /// True once the mounter reports a drive letter. The state queries below and the helpers in
        /// PathConverter check it.
        /// </summary>
        public bool IsMounted { get { return VirtualDriveLetter != null; } }

        public virtual void MountObject(NObject obj)
        {
            _controller.MountObject(obj, null);
        }

        /// <summary>
        /// pathToShow is passed on as the child path to reveal; MountObject passes null instead.
        /// </summary>
        public void MountObjectAndShowChild(NObject obj, List<Guid> pathToShow)
        {
            _controller.MountObject(obj, pathToShow);
        }

        public void UnmountProjectFiles(IEnumerable<string> filenames)
        {
            _controller.UnmountProjectFiles(filenames);
        }

        public void UnmountObject(NObject objToUnmount, IValidationCompleteToken deleteObjectValidationToken)
        {
            _controller.UnmountObject(objToUnmount, deleteObjectValidationToken);
        }

        public Guid GetObjectId(string absolutePath)
        {
            // The shell supplies an absolute path on the drive, which is turned into the virtual
            // path the controller looks up. Anything that does not resolve to a StoredProjectItem
            // yields Guid.Empty.
            var relativePath = ShellClientConstants.GetVirtualPath(absolutePath);
            var item = _controller.GetProjectItemByPath(relativePath) as StoredProjectItem;
            if (item != null)
            {
                return item.StorageItem.Id;
            }
            return Guid.Empty;
        }

        public AccessLevel GetObjectAccess(string absolutePath)
        {
            // Uses the same lookup as GetObjectId and returns AccessLevel.None when the path does
            // not resolve to a StoredProjectItem.
            var relativePath = ShellClientConstants.GetVirtualPath(absolutePath);
            var item = _controller.GetProjectItemByPath(relativePath) as StoredProjectItem;
            if (item != null)
            {
                return item.AccessLevel;
            }
            return AccessLevel.None;
        }

        public void CommitEditedFiles(IEnumerable<string> filenames)
        {
            _controller.CommitEditedFiles(filenames);
        }

        public void RevertEditedFiles(IEnumerable<string> filenames)
        {
            _controller.RevertEditedFiles(filenames);
        }

        public void DownloadFiles(IEnumerable<string> filenames)
        {
            _controller.DownloadFiles(filenames);
        }

        public void DiscardFiles(IEnumerable<string> filenames)
        {
            _controller.DiscardFiles(filenames);
        }

        public void GetLatestVersion(IEnumerable<string> filenames)
        {
            _controller.GetLatestVersion(filenames);
        }

        public void ShowSharingSettingsDialog(IEnumerable<string> filenames)
        {
            _controller.ShowSharingSettingsDialog(filenames);
        }

        public void ShowHistoryDialog(IEnumerable<string> filenames)
        {
            _controller.ShowHistoryDialog(filenames);
        }

        public ProjectFileState GetState(string filePath)
        {
            if (!IsMounted)
            {
                return ProjectFileState.Unknown;
            }

            // Unlike GetObjectId, the path goes to the controller as given, with no GetVirtualPath
            // conversion.
            var item = _controller.GetProjectItemByPath(filePath);
            if (item == null)
            {
                return ProjectFileState.Unknown;
            }

            return item.State;
        }

        public bool HasHistory(string filePath)
        {
            if (!IsMounted)
            {
                return false;
            }

            var item = _controller.GetProjectItemByPath(filePath) as StoredProjectItem;
            if (item == null)
            {
                return false;
            }
            // An item has history when it has at least one files snapshot.
            return item.StorageItem.FilesSnapshots.Count > 0;
        }

        public bool HasSubscribers(string[] fileNames)
        {
            if (!IsMounted)
            {
                return false;
            }

            // Names that do not resolve to a StoredProjectItem are dropped by OfType, and All over
            // an empty sequence is true. For example, two names that resolve to nothing give true,
            // and so does one unresolved name plus one item whose subscribers include the current
            // person.
            int loggedPersonId = _repository.CurrentPerson().Id;
            return fileNames.Select(fileName => _controller.GetProjectItemByPath(fileName))
                .OfType<StoredProjectItem>()
                .All(item => item.StorageItem.Subscribers.Contains(loggedPersonId));
        }

        public IOpenedFilesMonitor OpenedFilesMonitor
        {
            get { return _openedFilesMonitor; }
        }

        public void Subscribe(IEnumerable<string> fileNames)
        {
            // All edits collect in one modifier and are applied together. Items that already list
            // the current person are skipped, so no duplicate subscriber edit is made.
            var modifier = _repository.NewModifier();
            var loggedPersonId = _repository.CurrentPerson().Id;
            foreach (var fileName in fileNames)
            {
                var storedProjectItem = _controller.GetProjectItemByPath(fileName) as StoredProjectItem;
                if(storedProjectItem != null && !storedProjectItem.StorageItem.Subscribers.Contains(loggedPersonId))
                    modifier.EditObject(storedProjectItem.StorageItem.Id).AddSubscriber(loggedPersonId);
            }
            // Apply runs even when no item needed a change.
            modifier.Apply();
        }

        public void Unsubscribe(IEnumerable<string> fileNames)
        {
            // Mirrors Subscribe: only items that currently list the person get a RemoveSubscriber
            // edit.
            var modifier = _repository.NewModifier();
            var loggedPersonId = _repository.CurrentPerson().Id;
            foreach (var fileName in fileNames)
            {
                var storedProjectItem = _controller.GetProjectItemByPath(fileName) as StoredProjectItem;
                if (storedProjectItem != null && storedProjectItem.StorageItem.Subscribers.Contains(loggedPersonId))
                    modifier.EditObject(storedProjectItem.StorageItem.Id).RemoveSubscriber(loggedPersonId);
            }
            modifier.Apply();
        }

        /// <summary>
        /// A subclass can override this to supply its own controller. The default builds the
        /// objects loader and the commit, restore and download queues, all over the same shared
        /// prioritized queue, and builds the archive storage with the session's _shellHelper field.
        /// </summary>
        protected virtual ProjectItemsController CreateProjectItemsController(IVDriveProjectionsRepository repository, IFileStorage fileStorage,
            IFileLoadOperationFactory fileLoadOperationFactory, IConnectionListener connectionListener, string archiveFolder, IPilotStorage storage, 
            IDialogService dialogService, IOpenedFilesMonitor openedFilesMonitor, IShellHelper shellHelper)
        {
            var objectsLoader = new ObjectsLoader(repository, connectionListener, new ContextThreadDispatcherAdapter(_queue));
            var commitQueue = new CommitQueue(repository, fileStorage, _queue, _exceptionListener);
            var restoreQueue = new AwaitingForRestore(repository, _queue);
            var downloadQueue = new DownloadQueue(_queue);
            var archiveManager = new TempFileStorage(archiveFolder, _shellHelper);
            return new ProjectItemsController(storage, repository, fileStorage, fileLoadOperationFactory, objectsLoader, dialogService, 
                openedFilesMonitor, shellHelper, commitQueue, restoreQueue, downloadQueue, archiveManager);
        }

        public void Dispose()
        {
            // This guard makes repeated Dispose calls do nothing.
            if(_isDisposed) return;
            // Removing the handler first means that if initialization finishes after disposal, no
            // controller is built and nothing is mounted.
            _repository.Initialized -= OnRepositoryInitialized;
            if (IsMounted)
            {
                // The call is queued to the UI thread and not awaited, so the windows may close
                // after Dispose has returned.
                _dialogService.OnUiThreadAsync(() => _dialogService.CloseAllStandaloneWindows());
            }
            UnmountVirtualDrive();
            _isDisposed = true;
        }

        private void UnmountVirtualDrive()
        {
            // The drive is unmounted first. Only then are the monitor cleared, the listeners
            // detached and the controller disposed.
            _mounter.Unmount();
            _openedFilesMonitor.Clear();
            _connectionListener.Dispose();
            _context.UnregisterDataProviderListener(_dataProviderListener);
            // The controller exists only if initialization completed, hence the null check.
            if(_controller != null)
                _controller.Dispose();
            // The shell helper passed to the constructor is disposed here as well.
            _shellHelper.Dispose();
        }
    }
}
