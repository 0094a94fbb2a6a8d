/*
 * Controls a virtual drive of project items. It builds a tree whose disk root holds a recycle bin,
 * a work folder and an available-for-me folder, and it maps caller paths or repository objects
 * onto items in that tree. Most operations follow one pattern: resolve the paths to items, run an
 * action once without forcing, and gather the items it could not handle. Those items go, with a
 * validation delegate, to a validation task that asks the user through dialogs. Repository edits
 * go through modifiers that are applied at the end, and file content goes through the commit and
 * download queues. Mounting can defer showing an item in Explorer until OnItemLoaded reports that
 * it has loaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Threading;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.Client.Controls.Tools;
using Welletec.Pilot.Client.Dialogs.ActionDialogs;
using Welletec.Pilot.Client.Dialogs.BusyFileDialog;
using Welletec.Pilot.Client.Dialogs.ChatForObject;
using Welletec.Pilot.Client.Dialogs.OpenFilesPanel;
using Welletec.Pilot.Client.Dialogs.TaskDialog;
using Welletec.Pilot.Client.Dialogs.TaskDialog.ProcesingTask;
using Welletec.Pilot.Client.Dialogs.VersionSelector;
using Welletec.Pilot.Client.DocumentImport;
using Welletec.Pilot.Client.ECM;
using Welletec.Pilot.Client.PilotStorage.Queues;
using Welletec.Pilot.Client.PilotStorage.Tools;
using Welletec.Pilot.Client.PilotStorage.Tools.GroupOperationResult;
using Welletec.Pilot.Client.PilotStorage.VirtualFileSystem;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Client.Services.AttachmentVerificationService;
using Welletec.Pilot.Client.SharingSettings;
using Welletec.Pilot.Client.TasksNext;
using Welletec.Pilot.Client.TasksNext.Dialogs;
using Welletec.Pilot.Client.Xps;
using Welletec.Pilot.Client.Xps.Labels;
using Welletec.Pilot.Client.Xps.MultiSelect;
using Welletec.Pilot.Client.XpsMerger;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.SDK;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.VisualElements.Dialogs;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.XpsRender.GraphicLayer;
using Welletec.Pilot.XpsRender.Tools;
using Hardcodet.Wpf.TaskbarNotification;
using log4net;
using Application = System.Windows.Application;

namespace Welletec.Pilot.Client.PilotStorage
{
    internal class ProjectItemsController : IProjectItemsController, IDisposable, ILoadedWatchdog
    {
        #region Init

        /// <summary>
        /// Supplies the file handler aggregator and the context used by chat, attachment and
        /// document processing, so it must not be null when the constructor runs.
        /// </summary>
        private readonly IViewModelContext _viewModelContext;
        private readonly IPilotStorage _storage;
        private readonly IVDriveProjectionsRepository _repository;
        private readonly IFileContext _fileContext;
        private readonly IObjectsLoader _objectsLoader;
        private readonly IDialogService _dialogService;
        private readonly IOpenedFilesMonitor _openedFilesMonitor;
        private readonly IProjectItemStateChangedNotifier _itemStateChangedNotifier;
        private readonly DiskRoot _diskRoot;
        private readonly Workfolder _workfolder;
        private readonly AvailableForMeFolder _availableForMeFolder;
        /// <summary>
        /// Set only while a balloon notification is pending. RaiseProjectFilesNotification uses a
        /// non-null value to drop repeated calls, and the timer's Elapsed handler clears it.
        /// </summary>
        private System.Timers.Timer _projectFilesNotificator;
        private readonly ICommitQueue _commitQueue;
        private readonly IDownloadQueue _downloadQueue;
        private readonly ITempFileStorage _tempFileStorage;
        private readonly IFileToXpsConverter _xpsConverter;
        private readonly ITempFileDetector _tempFileDetector;
        private readonly ITypeFilter _typeFilter;
        /// <summary>
        /// Maps the first Guid of a requested show path to that path. An entry is added when Mount
        /// cannot show the item yet and is removed by OnItemLoaded, which shows it once.
        /// </summary>
        private readonly Dictionary<Guid, AwaitedForShowing> _awaitingForShowing;
        private readonly IFileHandler _fileHandlerAggregator;
        private readonly IStorageSettings _settings;
        private readonly ILocalCacheCleanQueue _localCacheCleanQueue;

        public ProjectItemsController(IViewModelContext viewModelContext,
				      IPilotStorage storage, 
				      IVDriveProjectionsRepository repository, 
				      IFileContext fileContext, 
				      IObjectsLoader objectsLoader, 
				      IDialogService dialogService, 
				      IOpenedFilesMonitor openedFilesMonitor, 
				      IProjectItemStateChangedNotifier itemStateChangedNotifier, 
				      ICommitQueue commitQueue, 
				      IDownloadQueue downloadQueue, 
				      ITempFileStorage tempFileStorage,
                      IViewModelFactory viewModelFactory,
                      IEventAggregator eventAggregator,
                      IFileToXpsConverter xpsConverter,
                      ITempFileDetector tempFileDetector,
                      IStorageSettings settings,
                      ILocalCacheCleanQueue localCacheCleanQueue)
        {
            // Only these two arguments are null-checked, and neither is kept in a field. Every
            // other dependency is stored as passed.
            if (viewModelFactory == null)
                throw new ArgumentNullException(nameof(viewModelFactory));

            if (eventAggregator == null)
                throw new ArgumentNullException(nameof(eventAggregator));

            _viewModelContext = viewModelContext;
            _storage = storage;
            _repository = repository;
            _fileContext = fileContext;
            _objectsLoader = objectsLoader;
            _dialogService = dialogService;
            _openedFilesMonitor = openedFilesMonitor;
            _itemStateChangedNotifier = itemStateChangedNotifier;
            _commitQueue = commitQueue;
            _downloadQueue = downloadQueue;
            _tempFileStorage = tempFileStorage;
            _xpsConverter = xpsConverter;
            _tempFileDetector = tempFileDetector;
            _settings = settings;
            _localCacheCleanQueue = localCacheCleanQueue;
            _fileHandlerAggregator = _viewModelContext.FileHandlerAggregator;
            _awaitingForShowing = new Dictionary<Guid, AwaitedForShowing>();
            // The type filter is built before AvailableForMeFolder and is passed to it, so it has
            // to be created first.
            _typeFilter = new PilotStorageTypeFilter(_repository);

            // The disk root, work folder and available-for-me folder each receive the controller
            // itself as a constructor argument. Each child gets its Parent set and is added to the
            // disk root, so every later lookup and the recursive Dispose start from _diskRoot.
            _diskRoot = new DiskRoot(repository, _fileContext.GetFileStorage(), storage, objectsLoader,  commitQueue, itemStateChangedNotifier, this, tempFileStorage, _downloadQueue, settings, localCacheCleanQueue);
            var recycle = new RecycleBinFile(itemStateChangedNotifier, settings) { Parent = _diskRoot };
            _diskRoot.AddChild(recycle);
            _workfolder = new Workfolder(repository, _fileContext.GetFileStorage(), storage, objectsLoader, commitQueue, itemStateChangedNotifier, this, tempFileStorage, downloadQueue, settings, localCacheCleanQueue) { Parent = _diskRoot };
            _diskRoot.AddChild(_workfolder);
            _availableForMeFolder = new AvailableForMeFolder(repository, _fileContext.GetFileStorage(), storage, objectsLoader, commitQueue, itemStateChangedNotifier, this, tempFileStorage, downloadQueue, settings, viewModelContext.Context.GetAvailableForMeProvider(), _typeFilter) { Parent = _diskRoot };
            _diskRoot.AddChild(_availableForMeFolder);
        }

        #endregion

        #region Mounting

        /// <summary>
        /// Adds objId to the list of mounted ids for the chosen target. When a non-empty pathToShow
        /// is given, the method also arranges for the leaf to be shown in Explorer, either at once
        /// if the object is already mounted or later through OnItemLoaded.
        /// </summary>
        public void Mount(Guid objId, MountTarget mountTarget, List<Guid> pathToShow, DateTime version)
        {
            IGuidListSettings target;
            switch (mountTarget)
            {
                case MountTarget.Projects:
                    target = _repository.MountedItems;
                    break;
                case MountTarget.Workfolders:
                    target = _repository.Workfolders;
                    break;
                case MountTarget.AvailableForMe:
                    target = _availableForMeFolder;
                    break;
                default:
                    throw new NotSupportedException();
            }

            var id = objId;
            var awaiting = false;
            // pathToShow runs from the leaf at index 0 to the root at the end, which is the order
            // GetPath expects. The list passed in by the caller is changed here.
            if (pathToShow != null && pathToShow.Any())
            {
                awaiting = true;
                if (mountTarget == MountTarget.Workfolders)
                {
                    // Appending Workfolder.Id makes the last element name the work folder, so
                    // GetPath resolves the rest of the path from _workfolder rather than from the
                    // mounted projects.
                    pathToShow.Add(Workfolder.Id);
                }
                else if (mountTarget == MountTarget.AvailableForMe)
                {
                    // For this target, the already-mounted check uses the first Guid of the path,
                    // while AppendWith below still receives objId.
                    id = pathToShow.First();
                    pathToShow.Add(AvailableForMeFolder.Id);
                }
            }
            if (target.GetIds().Contains(id))
            {
                if (awaiting)
                {
                    ShowMountedObject(pathToShow, version);
                }
                return;
            }

            // The entry is keyed by the first Guid of the path, which is the id OnItemLoaded must
            // later report. A second Mount with the same key keeps the first stored path.
            if (awaiting && !_awaitingForShowing.Keys.Contains(pathToShow.First()))
                _awaitingForShowing.Add(pathToShow.First(), new AwaitedForShowing(pathToShow));
            target.AppendWith(objId);
        }

        /// <summary>
        /// Resolves the path to a tree item. A folder is opened in Explorer, and a file is selected
        /// in its folder. The version is switched only when a real date is passed:
        /// DateTime.MinValue and DateTime.MaxValue mean that no specific snapshot was asked for.
        /// </summary>
        private void ShowMountedObject(IEnumerable<Guid> pathToShow, DateTime version)
        {
            var item = GetItemToShow(pathToShow);
            var path = PathConverter.GetProjectItemAbsolutePath(item, _storage);
            if (item is IFolderItem)
                
            {
                _dialogService.OpenFolderInExplorer(path);
                return;
            }

            _dialogService.ShowAndSelectProjectFile(path);

            if (version != DateTime.MinValue && version != DateTime.MaxValue)
            {
                var relativePath = PathConverter.GetRelativePath(path, _storage);
                // The version switch goes through ProcessFiles, so a file that is open or has
                // local changes gets the usual confirmation dialogs before the snapshot replaces
                // it.
                ProcessFiles(new List<string> { relativePath }, (x, forcibly) => x.GetVersionBySnapshotDateTime(version, forcibly), ValidateFileVersionSwitch);
            }
        }

        /// <summary>
        /// When GetPath cannot resolve the chain, it returns an empty string. That splits to an
        /// empty array, so the disk root is returned instead of null.
        /// </summary>
        private ProjectItem GetItemToShow(IEnumerable<Guid> pathToShow)
        {
            var path = GetPath(pathToShow.ToList());
            // For example, a GetPath result of "\Proj\Docs\a.txt" splits into ["Proj", "Docs",
            // "a.txt"]. The empty entry from the leading separator is dropped.
            return GetProjectItemByPath(path.Split(new[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries));
        }

        public ProjectItem GetProjectItemByPath(string[] pathParts)
        {
            // An empty or null path means the root of the drive itself.
            if (pathParts == null || !pathParts.Any()){
                return _diskRoot;
            }

            return _diskRoot.GetProjectItemByPath(pathParts);
        }

        #endregion


        #region GetFrom Services


	/// <summary>
	/// Turns a list of ids, ordered from leaf to mounted root, into the FullPath of the tree item.
	/// For [fileId, docsId, projId], the method finds projId among the mounted items, descends to
	/// the child with docsId, then to the child with fileId, and returns that file's FullPath. An
	/// unknown id at any step gives an empty string.
	/// </summary>
	public string GetPath(List<Guid> path)
	{
		if (!path.Any())
			return string.Empty;
	
		var mountedId = path.Last();

		IFolderItem relativeRoot;

		if (mountedId == Workfolder.Id)
		{
			relativeRoot = _workfolder;
		}
		else if (mountedId == AvailableForMeFolder.Id)
		{
			relativeRoot = _availableForMeFolder;
		}
		else
		{
			// A mounted object can be a direct child of the disk root or of the work folder, so
			// both child lists are searched for a stored item with a matching storage id.
			relativeRoot = _diskRoot.Children
					.Union(_workfolder.Children)
					.OfType<StoredProjectItem>()
					.FirstOrDefault(x => x.StorageItem.Id == mountedId);
		}

		if (relativeRoot == null)
			return string.Empty;
	
		var firstChild = relativeRoot;

		// The walk starts one element before the root (Count - 2) and moves toward the leaf at
		// index 0. A one-element path returns the root's own FullPath.
		for (var i = path.Count - 2; i >= 0; i--)
		{
			var child = firstChild.Children
				.OfType<StoredProjectItem>()
				.FirstOrDefault(x => x.StorageItem.Id == path[i]);
	
			if (child == null)
				return string.Empty;
	
			// If a non-folder is met before index 0, its path is returned and the remaining ids
			// are ignored, because a file cannot have children.
			if (!(child is IFolderItem folder)) // последняя папка или файл
				return child.FullPath;
	
			firstChild = folder;
		}

		return firstChild.FullPath;
	}

        #endregion

        #region Notifications

        /// <summary>
        /// Debounces warnings. The first call starts a 1.2-second timer and shows its own title and
        /// message when the timer fires. Calls made while the timer is pending are dropped,
        /// together with their text.
        /// </summary>
        public void RaiseProjectFilesNotification(string title, string message)
        {
            if (_projectFilesNotificator != null)
                return;

            _projectFilesNotificator = new System.Timers.Timer() { Interval = 1200 };
            // System.Timers.Timer raises Elapsed on a thread-pool thread. The field is cleared
            // there, so the next call after the balloon can start a new timer.
            _projectFilesNotificator.Elapsed += (s, a) =>
            {
                _projectFilesNotificator.Stop();
                _projectFilesNotificator = null;
                ((IBalloonNotificationService)_dialogService).ShowBaloon(title, message, BalloonIcon.Warning);
            };
            _projectFilesNotificator.Start();
        }

        #endregion

        #region Creation

        /// <summary>
        /// Creates the folder in the repository first by applying a modifier at once. It then reads
        /// the new object back by its Guid and wraps it in a ProjectFolder. Only ProjectFolder
        /// parents are accepted; any other parent is logged with its type and name and then
        /// rejected with NotSupportedException.
        /// </summary>
        public ProjectItem CreateFolder(IFolderItem parent, string name)
        {
            if (!(parent is ProjectFolder))
            {
                var logger = LogManager.GetLogger(typeof(ProjectItemsController));
                logger.Info($"CreateFolder failure, Type: {parent?.GetType()}, Name: {name}, ParentName: {parent?.Name}");
                throw new NotSupportedException();
            }

            var parentFolder = (ProjectFolder)parent;

            var folderId = Guid.NewGuid();

            var modifier = _repository.NewModifier(MergeChangePolicy.None);
            modifier.CreateProjectFolder(folderId, parentFolder.StorageItem.Id, name);
            modifier.Apply();

            var newFolder = _repository.GetObject(folderId);
            var projectFolder = CreateProjectFolder(newFolder);

            projectFolder.Parent = parentFolder;
            parentFolder.AddChild(projectFolder);
            return projectFolder;
        }

        /// <summary>
        /// Создать файл из ссылки целевого объекта
        /// </summary>
        /// <param name="fileId"> - ссылка, на основании которой создается файл</param>
        public ProjectItem CreateUriFile(Guid fileId, string fileName)
        {
            // The item is created on its own and is not attached to any parent folder in the tree.
            return new UriFileItem(fileId, fileName, this._fileContext.GetFileStorage(), this._itemStateChangedNotifier, this._settings);
        }

        private ProjectFolder CreateProjectFolder(IObject obj)
        {
            return new ProjectFolder(obj, _repository, _fileContext.GetFileStorage(), _storage, _objectsLoader, _commitQueue, this, _itemStateChangedNotifier, _tempFileStorage, _downloadQueue, _typeFilter, _settings);
        }

        /// <summary>
        /// Names recognised as temporary files go to the temp file storage and never reach the
        /// repository. All other names become repository project files. In both cases only the file
        /// name part of filename is used.
        /// </summary>
        public ProjectItem CreateFile(IFolderItem parent, string filename)
        {
            var storedItem = parent as ProjectFolder;
            if (storedItem == null)
                throw new NotSupportedException();

            return _tempFileDetector.IsTempFile(filename)
                ? _tempFileStorage.Create(Path.GetFileName(filename), storedItem)
                : CreateProjectFile(storedItem, Path.GetFileName(filename));
        }

        /// <summary>
        /// The object is created and applied in the repository, and the wrapper is marked as
        /// written to. It is then attached to the parent and queued for commit, so the new file is
        /// uploaded without an explicit commit call.
        /// </summary>
        private ProjectFile CreateProjectFile(ProjectFolder parent, string filename)
        {
            var fileId = Guid.NewGuid();

            var modifier = _repository.NewModifier(MergeChangePolicy.None);
            modifier.CreateProjectFile(fileId, parent.StorageItem.Id, filename);
            modifier.Apply();

            var storageFile = new ProjectFile(_repository.GetObject(fileId), _repository, _fileContext.GetFileStorage(), _storage, _itemStateChangedNotifier, _downloadQueue, _settings);
            storageFile.OnWriteActivity();
            storageFile.Parent = parent;
            parent.AddChild(storageFile);
            _commitQueue.Enqueue(storageFile);
            return storageFile;
        }

        #endregion

        #region Update

        /// <summary>
        /// Walks only the children whose State has the Modified flag and recurses into folders. It
        /// returns the files that CommitFile refused, so every unresolved item in the result is a
        /// ProjectFile.
        /// </summary>
        private FileOperationResult CommitFolder(ProjectFolder projectFolder, bool forcibly)
        {
            var invalidFiles = new FileOperationResult();

            foreach (var child in projectFolder.Children.Where(child => (child.State & ProjectFileState.Modified) != 0))
            {
                var result = child.IsDirectory
                    ? CommitFolder((ProjectFolder)child, forcibly)
                    : CommitFile((ProjectFile)child, forcibly);
                if (result.HasUnresolved)
                    invalidFiles.AddUnresolved(result.Unresolved);
            }
            return invalidFiles;
        }

        /// <summary>
        /// A file is queued unless its current server version is newer than the one it was based
        /// on. Forcing queues it even then. With unlockAfter, the queue entry also releases the
        /// lock once the commit is done. A file that is not queued is returned as unresolved.
        /// </summary>
        private FileOperationResult CommitFile(ProjectFile projectFile, bool forcibly, bool unlockAfter = false)
        {
            var invalidFiles = new FileOperationResult();
            if (!projectFile.IsCurrentFileOutdated | forcibly)
            {
	            if (unlockAfter)
	            {
		            _commitQueue.EnqueueWithUnlock(projectFile);
	            }
	            else
	            {
		            _commitQueue.Enqueue(projectFile);
	            }
            }
            else
            {
                invalidFiles.AddUnresolved(projectFile);
            }
            return invalidFiles;
        }

        /// <summary>
        /// Combines the checks for modified content, the parent's unmount rule and open handles
        /// inside the folder, which together decide whether a mounted folder may be detached.
        /// </summary>
        private bool CanUnmount(ProjectFolder folderToUnmount, bool forcibly)
        {
            return !HasModifiedFiles(folderToUnmount) 
                && IsUnmountAllowed(folderToUnmount) 
                && !HasOpenFilesInside(folderToUnmount) 
                | forcibly;
        }

        #endregion

        #region PublicInterfaceMethods

        /// <summary>
        /// Files are committed directly and folders are committed through their modified children.
        /// Items of any other type give an empty result, so they never reach validation. Outdated
        /// files are passed to ValidateFileCommit, which asks before replacing the server version.
        /// </summary>
        public void CommitEditedFiles(IEnumerable<string> filenames)
        {
            Func<ProjectItem, bool, FileOperationResult> commitAction = (x, forcibly) =>
            {
                var fileResult = new FileOperationResult();
                var projectFile = x as ProjectFile;

                if (projectFile != null)
                {
                    fileResult = CommitFile(projectFile, forcibly);
                }

                var projectFolder = x as ProjectFolder;
                if (projectFolder != null)
                {
                    fileResult = CommitFolder(projectFolder, forcibly);
                }

                return fileResult;
            };
            ProcessFiles(filenames, (x, forcibly) => commitAction(x, forcibly), ValidateFileCommit);
        }

        /// <summary>
        /// Collects every mounted item in the disk root or work folder whose storage item, or any
        /// ancestor along its Parent chain, has parentId. Those items are then unmounted. When none
        /// match, the token is accepted at once, so the waiting operation can go on.
        /// </summary>
        public void UnmountChildren(Guid parentId, IValidationCompleteToken unmountCompleteToken)
        {
            var filesToUnmount = new List<string>();
            var offices = new IFolderItem[] { _diskRoot, _workfolder }.SelectMany(x => x.Children);

            foreach (var child in offices.OfType<StoredProjectItem>())
            {
                for (var directParent = child.StorageItem; directParent != null; directParent = directParent.Parent)
                {
                    if (directParent.Id != parentId)
                        continue;
                    filesToUnmount.Add(child.FullPath);
                    break;
                }
            }

            if (filesToUnmount.Any())
                UnmountObjectsCore(filesToUnmount, unmountCompleteToken);
            else
                unmountCompleteToken.RaiseValidationCompleted(TaskValidationAction.Accept);
        }

        public void Unmount(IEnumerable<string> fileNames)
        {
            UnmountObjectsCore(fileNames);
        }

        /// <summary>
        /// Revert and discard share the same validation: open files are refused, and the user
        /// confirms that local changes will be lost.
        /// </summary>
        public void RevertEditedFiles(IEnumerable<string> filenames)
        {
            ProcessFiles(filenames, (x, forcibly) => x.Revert(forcibly), ValidateLocalChangesDrop);
        }

        public void DiscardFiles(IEnumerable<string> filenames)
        {
            ProcessFiles(filenames, (x, forcibly) => x.Discard(forcibly), ValidateLocalChangesDrop);
        }

        /// <summary>
        /// Files flagged Remote are skipped. DownloadFile always returns an empty result, so the
        /// validation delegate, which would skip each item, has nothing to act on in practice.
        /// </summary>
        public void DownloadFiles(IEnumerable<string> filenames)
        {
            Func<ProjectItem, bool, FileOperationResult> downloadAction = (x, forcibly) =>
            {
                var fileResult = new FileOperationResult();
                var projectFile = x as ProjectFile;
                if (projectFile != null && (projectFile.State & ProjectFileState.Remote) == 0)
                {
                    fileResult = DownloadFile(projectFile);
                }

                var projectFolder = x as ProjectFolder;
                if (projectFolder != null)
                {
                    fileResult = DownloadFolder(projectFolder);
                }

                return fileResult;
            };
            ProcessFiles(filenames, (x, forcibly) => downloadAction(x, forcibly),
                (x, vt) => vt.RaiseValidationCompleted(TaskValidationAction.SkipItem));
        }

        /// <summary>
        /// Paths that do not resolve, and items that are not stored items, are dropped. The result
        /// is a materialised list of the underlying repository objects.
        /// </summary>
        public IEnumerable<IObject> GetObjectByPath(IEnumerable<string> fileNames)
        {
            return fileNames
                .Select(x => this.GetProjectItemByPath(x))
                .Where(p => p != null)
                .OfType<StoredProjectItem>()
                .Select(p=>p.StorageItem)
                .ToList();
        }

        public void GetLatestVersion(IEnumerable<string> filenames)
        {
            ProcessFiles(filenames, (x, forcibly) => x.GetLatestVersion(forcibly), ValidateFileVersionSwitch);
        }

        public void ShowSharingSettingsDialog(IEnumerable<IObject> filesObjects)
        {
            _dialogService.OnUiThreadAsync(() =>
            {
                // An existing sharing window is brought to front only if it shows the same object
                // ids in the same order, because SequenceEqual compares order.
                if (_dialogService.ActivateIfExists((window) => window.DataContext is SharingSettingsViewModel viewModel && filesObjects.Select(x => x.Id).SequenceEqual(viewModel.SelectedObjects.Select(x => x.Id))))
                    return;

                SharingSettingsViewModel.ShowSharingSettingsDialog(_repository, filesObjects.ToList(), _dialogService, true, DialogOptions.DefaultDialogOptions);
            });
            
        }

        public void ShowPropertiesDialog(IEnumerable<IObject> objects)
        {
	        // The properties dialog is shown only for exactly one object. Any other count returns
	        // without a dialog.
	        var objectsArray = objects.ToArray();
	        if (objectsArray.Length != 1) return;
            _dialogService.OnUiThreadAsync(() =>
             {
                 _dialogService.ShowObjectPropertiesDialog(objectsArray.First(), false);
             });
        }

        public void ShowChatDialog(IEnumerable<IObject> fileIds)
        {
            var objectsArray = fileIds.ToArray();
            if (objectsArray.Length != 1) return;
            this._dialogService.OnUiThreadAsync(() =>
            {
                var vm = new StorageObjectChatsViewModel(objectsArray.First().Source, this._viewModelContext);
                // The chat view model is disposed in the close callback, so it lives only as long
                // as its window.
                _dialogService.ShowStandaloneDialog(vm, DialogOptions.PureWindowDialogOptions, () =>
                {
                    vm.Dispose();
                });
            });
        }

        public void ShowHistoryDialog(IEnumerable<string> filenames)
        {
            // Only the first path is used. Nothing is shown for a path that is not a file or for a
            // file without previous snapshots.
            var filename = filenames.FirstOrDefault();

            var file = GetProjectItemByPath(filename) as ProjectFile;
            if (file == null || !file.StorageItem.PreviousFileSnapshots.Any())
                return;

            _dialogService.OnUiThreadAsync(() =>
            {
                if (_dialogService.ActivateIfExists((window) => window.DataContext is VersionSelectorViewModel viewModel && viewModel.ObjectId == file.StorageItem.Id))
                {
                    return;
                }
                // Choosing a version switches the file through OnFileVersionSelected, and "save
                // as" downloads it through OnFileSaveAsSelected.
                var versionSelector = new VersionSelectorViewModel(_repository, _fileContext.GetFileLoadOperationFactory(), file, _dialogService, _storage);
                versionSelector.VersionSelected += OnFileVersionSelected;
                versionSelector.VersionSaveAsSelected += OnFileSaveAsSelected;
                _dialogService.ShowStandaloneDialog(versionSelector, DialogOptions.FixedSizeDialogOptions, null);
            });
        }

        /// <summary>
        /// All subscriptions go into one modifier. Objects the current user already follows are
        /// skipped, and Apply is called even when nothing was added.
        /// </summary>
        public void Subscribe(IEnumerable<IObject> filesObjects)
        {
            var modifier = _repository.NewModifier();

            var currentUserId = _repository.CurrentPerson().Id;
            foreach (var path in filesObjects)
            {
                if (!path.Subscribers.Contains(currentUserId))
                    modifier.EditObject(path.Id).AddSubscriber(currentUserId);
            }

            modifier.Apply();
        }

        public void Unsubscribe(IEnumerable<IObject> filesObjects)
        {
            var modifier = _repository.NewModifier();

            var currentUserId = _repository.CurrentPerson().Id;
            foreach (var path in filesObjects)
            {
                if (path.Subscribers.Contains(currentUserId))
                    modifier.EditObject(path.Id).RemoveSubscriber(currentUserId);
            }

            modifier.Apply();
        }

        /// <summary>
        /// The path overload passes autoCommit as true, so a modified file locked by the current
        /// user is committed with a trailing unlock instead of being unlocked at once.
        /// </summary>
        public void UnlockFiles(IEnumerable<string> filenames, UnlockPermition unlockPermition)
        {
            ProcessFiles(
                filenames,
                (itemToProcess, forcibly) => UnlockCore(itemToProcess, true, forcibly),
                (projectItem, completeToken) =>
                {
                    ValidateUnlock(projectItem, completeToken, unlockPermition);
                });
        }

        /// <summary>
        /// The object overload has no commit path. It only unlocks, and objects locked by other
        /// users go to the confirmation step.
        /// </summary>
        public void UnlockFiles(IEnumerable<IObject> objects, UnlockPermition unlockPermition)
        {
            ProcessFiles(
                objects,
                (itemToProcess, forcibly) => UnlockCore(itemToProcess, forcibly),
                (item, completeToken) =>
                {
                    ValidateUnlock(item, completeToken, unlockPermition);
                });
        }

        /// <summary>
        /// Only unlocked objects are locked. The modifier is applied only if at least one lock was
        /// added.
        /// </summary>
        public void LockFiles(IEnumerable<IObject> objects)
        {
            var modifier = _repository.NewModifier();

            var hasChanges = false;

            foreach (var item in objects)
            {
                if (item.StateInfo.GetLockState() == LockState.Unlocked)
                {
                    modifier.EditObject(item.Id).Lock();
                    hasChanges = true;
                }
            }

            if (hasChanges)
            {
                modifier.Apply();
            }
        }

        public void AttachToTaskFromTemplate(Template template, IEnumerable<string> fileNames)
        {
            _dialogService.OnUiThreadAsync(() =>
            {
                // Relative drive paths are turned into absolute paths inside the UI callback,
                // which runs at Background priority. A null fileNames gives a null attachment
                // list.
                var paths = fileNames?.Select(f => PathConverter.GetAbsolutePath(f, _storage)).ToList();
                ObjectsViewModel.AttachToTemplate(this._viewModelContext, template.Value, null, paths?.ToList());
            }, DispatcherPriority.Background);
        }

        public bool IsSubscribed(IObject objectForCheck)
        {
            int currentUserId = _repository.CurrentPerson().Id;
            return objectForCheck.Subscribers.Contains(currentUserId);
        }

        public void AttachToSimpleTask(INType type, IEnumerable<string> paths)
        {
            _dialogService.OnUiThreadAsync(() =>
            {
                var dialog = new CreateNextTaskDialogViewModel(type, null,this._viewModelContext);
                var attachments = paths.Select(f => PathConverter.GetAbsolutePath(f, _storage)).ToList();
                dialog.AttachmentsManager.AddFileAttachments(attachments);
                _dialogService.ShowStandaloneDialog(dialog, DialogOptions.PureWindowDialogOptions);
            }, DispatcherPriority.Background);
        }

        public void AttachToWorkflow(INType type, IEnumerable<string> paths)
        {
            _dialogService.OnUiThreadAsync(() =>
            {
                var dialog = new WorkflowDialogViewModel(type, null, this._viewModelContext);
                var attachments = paths.Select(f => PathConverter.GetAbsolutePath(f, _storage)).ToList();
                dialog.SetAttachments(attachments);
                _dialogService.ShowStandaloneDialog(dialog, DialogOptions.PureWindowDialogOptions);
            }, DispatcherPriority.Background);
        }

        /// <summary>
        /// The template dialog is shown first. Attaching happens in its close callback, and closing
        /// with no selected template does nothing. The stored attribute string is deserialized into
        /// the template value used for attaching.
        /// </summary>
        public void SelectTemplateAndAttach(TemplateFolder folder, IEnumerable<string> filenames)
        {
            _dialogService.OnUiThreadAsync(() =>
            {
                var viewModel = new TaskTemplatesManagementViewModel(this._viewModelContext, folder);
                _viewModelContext.DialogService.ShowStandaloneDialog(
                    viewModel, DialogOptions.DefaultDialogOptions,
                    () =>
                    {
                        var template = viewModel.SelectedTemplate;
                        if (template == null)
                            return;
                        TemplateValue templateValue = Welletec.Pilot.DataClasses.TaskTemplateSerializer.Deserialize((string)((IStorageItemModel)template).StorageItem.Attributes["Task_template_value_3C190DF3-3644-47F4-AF64-45C140207054"]);
                        var paths = filenames?.Select(f => PathConverter.GetAbsolutePath(f, _storage)).ToList();
                        ObjectsViewModel.AttachToTemplate(this._viewModelContext, templateValue, null, paths?.ToList());
                    });
            });
        }

        #endregion

        #region Unfair veterans

        /// <summary>
        /// Recurses like CommitFolder, but downloads every non-Remote file. It merges any
        /// unresolved results from children, although DownloadFile returns none.
        /// </summary>
        private FileOperationResult DownloadFolder(ProjectFolder projectFolder)
        {
            var result = new FileOperationResult();
            foreach (var child in projectFolder.Children)
            {
                FileOperationResult childResult = null;
                var file = child as ProjectFile;
                if (file != null && (file.State & ProjectFileState.Remote) == 0)
                {
                    childResult = DownloadFile(file);
                }

                var folder = child as ProjectFolder;
                if (folder != null)
                {
                    childResult = DownloadFolder(folder);
                }

                if (childResult != null && childResult.HasUnresolved)
                    result.AddUnresolved(childResult.Unresolved);
            }
            return result;
        }

        private FileOperationResult DownloadFile(ProjectFile projectFile)
        {
            var result = new FileOperationResult();
            projectFile.Download();
            return result;
        }

        private void OnFileSaveAsSelected(object sender, VersionSaveAsEventArgs e)
        {
            // The chosen file id is looked up among the actual and previous snapshot files. Single
            // throws unless exactly one file matches. The download callback does nothing.
            var file = e.File.StorageItem.ActualFileSnapshot.Files.Union(e.File.StorageItem.PreviousFileSnapshots.SelectMany(x => x.Files)).Single(x => x.Id == e.SelectedVerionFileId);

            _downloadQueue.Enqueue(file, e.NewPath, () =>
            {
                return;
            });
        }

        private void OnFileVersionSelected(object sender, VersionSelectedEventArgs e)
        {
            // Uses the same validation as a latest-version switch, so open or locally changed
            // files are confirmed first.
            ProcessFiles(new List<string> { e.FileName }, (x, forcibly) => x.GetVersionByFileId(e.SelectedVerionFileId, forcibly), ValidateFileVersionSwitch);
        }

        /// <summary>
        /// Returns an empty result for non-stored items. An item that is not locked by the current
        /// user is returned unresolved unless forced. A ProjectFile locked by the current user
        /// whose State equals Modified exactly, and when autoCommit is set, is committed with
        /// unlock instead. Every other case applies an unlock at once.
        /// </summary>
        private FileOperationResult UnlockCore(ProjectItem item, bool autoCommit, bool forcibly)
        {
            var result = new FileOperationResult();
            var storedItem = item as StoredProjectItem;
            if (storedItem == null)
                return result;
            var isLockedMyself = GetIsLockedMyself(storedItem.StorageItem);
            if (!isLockedMyself && !forcibly)
                return new FileOperationResult(item);
            if (autoCommit && isLockedMyself && item is ProjectFile && storedItem.State == ProjectFileState.Modified)
            {
                return CommitFile((ProjectFile)item, forcibly, true);
            }

            var modifier = _repository.NewModifier();
            modifier.EditObject(storedItem.StorageItem.Id).Unlock();
            modifier.Apply();
            return result;
        }

        private ObjectOperationResult UnlockCore(IObject item, bool forcibly)
        {
            var result = new ObjectOperationResult();

            if (!GetIsLockedMyself(item) && !forcibly)
                return new ObjectOperationResult(item);

            var modifier = _repository.NewModifier();
            modifier.EditObject(item.Id).Unlock();
            modifier.Apply();
            return result;
        }

        /// <summary>
        /// If the current user holds the lock, the item only became unresolved because its commit
        /// was refused, so the commit validation is reused. With SelfOnly, other users' locks are
        /// skipped. Otherwise a dialog names the lock owner and the lock time in local short
        /// format.
        /// </summary>
        private void ValidateUnlock(ProjectItem projectItem, IValidationCompleteToken validationCompleteToken, UnlockPermition unlockPermition)
        {
            var file = (ProjectFile)projectItem;
            if (GetIsLockedMyself(file.StorageItem))
            {
                ValidateFileCommit(file, validationCompleteToken);
                return;
            }

            if (unlockPermition == UnlockPermition.SelfOnly)
            {
                validationCompleteToken.RaiseValidationCompleted(TaskValidationAction.SkipItem);
                return;
            }

            var stateInfo = file.StorageItem.StateInfo;
            var person = _repository.GetPerson(stateInfo.PersonId);
            var subTitle = string.Format(Resources.UnlockFileWarningSubtitleFormat, person.ActualName(), stateInfo.Date.ToLocalTime().ToString("g"), projectItem.Name);
            var actionDialogInfo = new TaskDialogTitlesInfo
            {
                Title = Resources.UnlockFileContinueTitle,
                SubTitle = subTitle,
                ContinueTitle = Resources.UnlockFileContinueTitle,
                ContinueSubtitle = Resources.UnlockFileContinueSubtitle,
                SkipTitle = Resources.UnlockFileSkipTitle
            };

            var taskDialogViewModel = new TaskDialogViewModel(projectItem.FullPath, validationCompleteToken, actionDialogInfo);
            _dialogService.OnUiThreadAsync(() =>
            {
                _dialogService.ShowStandaloneDialog(taskDialogViewModel, DialogOptions.FixedSizeDialogOptions);
            });
        }

        /// <summary>
        /// Objects have no local content to commit, so only the permission check and the owner
        /// dialog remain. The dialog is titled with the object's Title rather than a path.
        /// </summary>
        private void ValidateUnlock(IObject projectItem, IValidationCompleteToken validationCompleteToken, UnlockPermition unlockPermition)
        {
            var file = projectItem;

            if (unlockPermition == UnlockPermition.SelfOnly)
            {
                validationCompleteToken.RaiseValidationCompleted(TaskValidationAction.SkipItem);
                return;
            }

            var stateInfo = file.StateInfo;
            var person = _repository.GetPerson(stateInfo.PersonId);
            var subTitle = string.Format(Resources.UnlockFileWarningSubtitleFormat, person.ActualName(), stateInfo.Date.ToLocalTime().ToString("g"), projectItem.Title) ;
            var actionDialogInfo = new TaskDialogTitlesInfo
            {
                Title = Resources.UnlockFileContinueTitle,
                SubTitle = subTitle,
                ContinueTitle = Resources.UnlockFileContinueTitle,
                ContinueSubtitle = Resources.UnlockFileContinueSubtitle,
                SkipTitle = Resources.UnlockFileSkipTitle
            };

            var taskDialogViewModel = new TaskDialogViewModel(projectItem.Title, validationCompleteToken, actionDialogInfo);
            _dialogService.OnUiThreadAsync(() =>
            {
                _dialogService.ShowStandaloneDialog(taskDialogViewModel, DialogOptions.FixedSizeDialogOptions);
            });
        }

        /// <summary>
        /// Resolves the paths and runs the unmount action once without forcing. If nothing is
        /// unresolved, completion is raised at once. Otherwise the unresolved folders go through
        /// open-file and state validation, and the action reruns per item with the user's decision.
        /// </summary>
        private void UnmountObjectsCore(IEnumerable<string> fileNames, IValidationCompleteToken unmmountCompleteToken = null)
        {
            Func<IEnumerable<ProjectItem>, bool, FileOperationResult> unmountAction = (items, forcibly) =>
            {
                var result = new FileOperationResult();
                var itemsToUnmount = new List<ProjectFolder>();
                // Only ProjectFolder items with a storage source take part. Other resolved items
                // are neither unmounted nor reported.
                foreach (var folderToUnmount in items.OfType<ProjectFolder>().Where(f => f?.StorageItem?.Source != null))
                {
                    if (!CanUnmount(folderToUnmount, forcibly))
                        result.AddUnresolved(folderToUnmount);
                    else
                        itemsToUnmount.Add(folderToUnmount);
                }

                var files = new HashSet<Guid>();
                // Folders are grouped by parent so that each parent unmounts its batch in a single
                // call. The current user's locks inside each folder are released first.
                foreach (var groupedParent in itemsToUnmount.GroupBy(p => p.Parent).Select(p=>new{ParentFolder = p.Key, Folders = p.Select(f=>f).ToList()}))
                {
                    groupedParent.Folders.ForEach(f => { UnlockFilesInside(f, files);});
                    groupedParent.ParentFolder.Unmount(groupedParent.Folders.Select(f => f.StorageItem.Id));
                }

                return result;
            };

            var filesToValidateUnmount = fileNames
                .Select(x => this.GetProjectItemByPath(x))
                .Where(p => p != null)
                .ToList();

            var result = unmountAction(filesToValidateUnmount, false);

            if (!result.HasUnresolved)
            {
                RaiseUnmountComplete(unmmountCompleteToken, new CompletedTaskEventArgs<ProjectItem>(null));
                return;
            }

            UnresolvedProjectItemsValidationTask.StartNew(result.Unresolved,
                (x, vt) => ValidateUnmountByOpenFiles(x, vt, unmmountCompleteToken),
                (x, forcibly) => unmountAction(new[] { x }, forcibly), a =>
                {
                    RaiseUnmountComplete(unmmountCompleteToken, a);
                });
        }

        /// <summary>
        /// A cancelled run, or any skipped item, makes the token abort, so the operation that
        /// waited for the unmount stops. Skipped items also trigger a warning dialog. Without a
        /// token, as in Unmount, only the warning remains.
        /// </summary>
        private void RaiseUnmountComplete(IValidationCompleteToken unmmountCompleteToken, TaskCompleteEventArgs<ProjectItem> a)
        {
            var shouldCancelNextOperations = a.IsCanceled;
            if (a.SkippedItems != null && a.SkippedItems.Any())
            {
                ShowUnunmountableObjectWarning(a.SkippedItems);
                shouldCancelNextOperations = true;
            }

            if (unmmountCompleteToken != null)
            {
                unmmountCompleteToken.RaiseValidationCompleted(shouldCancelNextOperations ? TaskValidationAction.AbortTask : TaskValidationAction.Accept);
            }
        }

        /// <summary>
        /// An unlocked object is never counted as locked by the current user. Otherwise the lock
        /// owner's id is compared with the current person's id.
        /// </summary>
        public bool GetIsLockedMyself(IObject storageItem)
        {
            if (storageItem.StateInfo.GetLockState() == LockState.Unlocked)
                return false;

            var currentUser = _repository.CurrentPerson();
            return storageItem.StateInfo.PersonId == currentUser.Id;
        }

        /// <summary>
        /// The first pass calls each action with the delegate's default forcibly value of false.
        /// Results are joined, and only the unresolved items are handed, with both delegates, to
        /// the validation task. Paths that resolve to no item are silently dropped.
        /// </summary>
        private void ProcessFiles(IEnumerable<string> paths,
            ProcessFileDelegate actionDelegate,
            ValidateFileDelegate validationDelegate)
        {
            var files = paths.Select(x => this.GetProjectItemByPath(x))
                .Where(p => p != null)
                .ToList();

            var totalResult = new FileOperationResult();
            foreach (var projectItem in files)
            {
                var result = actionDelegate(projectItem);
                totalResult.JoinWith(result);
            }

            if (totalResult.HasUnresolved)
            {
                UnresolvedProjectItemsValidationTask.StartNew(totalResult.Unresolved, validationDelegate, actionDelegate);
            }
        }

        private void ProcessFiles(IEnumerable<IObject> objects,
            ProcessObjectDelegate actionDelegate,
            ValidateObjectDelegate validationDelegate)
        {
            var totalResult = new ObjectOperationResult();
            foreach (var projectItem in objects)
            {
                var result = actionDelegate(projectItem);
                totalResult.JoinWith(result);
            }

            if (totalResult.HasUnresolved)
            {
                UnresolvedObjectValidationTask.StartNew(totalResult.Unresolved, validationDelegate, actionDelegate);
            }
        }

        private void ValidateUnmountByOpenFiles(ProjectItem itemToUnmount, IValidationCompleteToken validationCompleteToken, IValidationCompleteToken unmountCompleteToken)
        {
            // A non-null unmount token means the unmount is a step of another operation. An abort
            // in this item's validation is then forwarded to that token, and the open-files panel
            // is shown as a modal dialog instead of a standalone window.
            bool isUnmountBeforeObjectDelete = unmountCompleteToken != null;
            if (isUnmountBeforeObjectDelete)
            {
                SubscribeDeleteObjectValidation((IValidationCompleteTokenSource)validationCompleteToken, unmountCompleteToken);
            }

            if (HasOpenFilesInside((ProjectFolder)itemToUnmount))
            {
                var itemValidationCompleteToken = GetOpenFilesValidationToken(itemToUnmount, validationCompleteToken);
                var openFilesPanelModel = new MountedObectOpenFilesPanelViewModel(_openedFilesMonitor, itemToUnmount.Name, itemValidationCompleteToken);
                _dialogService.OnUiThreadAsync(() =>
                {
                    if (isUnmountBeforeObjectDelete)
                    {
                        _dialogService.ShowDialog(openFilesPanelModel);
                    }
                    else
                    {
                        _dialogService.ShowStandaloneDialog(openFilesPanelModel);
                    }
                });
            }
            else
            {
                ValidateUnmountByProjecState(itemToUnmount, validationCompleteToken);
            }
        }

        /// <summary>
        /// Runs after open files are dealt with. Passing forcibly as true keeps open handles from
        /// blocking, so the item is accepted unless it has modified, locked or created content or
        /// its parent forbids unmounting. In that case it is skipped.
        /// </summary>
        private void ValidateUnmountByProjecState(ProjectItem itemToUnmount, IValidationCompleteToken validationCompleteToken)
        {
            var folder = (ProjectFolder)itemToUnmount;
            validationCompleteToken.RaiseValidationCompleted(CanUnmount(folder, true) ? TaskValidationAction.Accept : TaskValidationAction.SkipItem);
        }

        private void SubscribeDeleteObjectValidation(IValidationCompleteTokenSource unmountValidationToken , IValidationCompleteToken deleteValidationToken)
        {
            unmountValidationToken.ValidationCompleted += (s, a) =>
            {
                if (deleteValidationToken != null && a.Result.Action == TaskValidationAction.AbortTask)
                {
                    deleteValidationToken.RaiseValidationCompleted(a.Result);
                }
            };
        }

        /// <summary>
        /// Chains two checks. When the open-files panel accepts, the state check runs and completes
        /// the outer token. Any other panel result is passed straight to the outer token.
        /// IsLastItem is copied so the panel knows whether more items follow.
        /// </summary>
        private IValidationCompleteToken GetOpenFilesValidationToken(ProjectItem itemToUnmount, IValidationCompleteToken unmountValidationCompleteToken)
        {
            var itemValidationCompleteToken = new ValidationCompleteToken();
            itemValidationCompleteToken.SetIsLastItem(unmountValidationCompleteToken.IsLastItem);
            
            itemValidationCompleteToken.ValidationCompleted += (s, a) =>
            {
                if (a.Result.Action == TaskValidationAction.Accept)
                {
                    ValidateUnmountByProjecState(itemToUnmount, unmountValidationCompleteToken);
                    return;
                }

                unmountValidationCompleteToken.RaiseValidationCompleted(a.Result);
            };

            return itemValidationCompleteToken;
        }

        /// <summary>
        /// Items blocked by configuration take priority. If any exist, the dialog lists only those.
        /// Otherwise it lists every unmountable item as blocked by its state.
        /// </summary>
        private void ShowUnunmountableObjectWarning(IReadOnlyCollection<ProjectItem> unmountableObjects)
        {
            object content;
            var objectsUnmountableDueToConfiguration = unmountableObjects.Where(x => !IsUnmountAllowed(x)).ToList();
            if (objectsUnmountableDueToConfiguration.Any())
            {
                content = new UnableToUnmountDueToCommonSettingsDialog(GetAbsolutePaths(objectsUnmountableDueToConfiguration));
            }
            else
            {
                content = new UnableToUnmountDueToStateDialog(GetAbsolutePaths(unmountableObjects));
            }

            _dialogService.OnUiThreadAsync(() =>
            {
                _dialogService.ShowStandaloneDialog(content, DialogOptions.FixedSizeDialogOptions);
            });
        }

        private IReadOnlyCollection<string> GetAbsolutePaths(IEnumerable<ProjectItem> projectItems)
        {
            return projectItems.Select(x => PathConverter.GetProjectItemAbsolutePath(x, _storage)).ToList();
        }

        /// <summary>
        /// A file counts as open when its Handle is non-zero. The direct files are checked before
        /// recursing into subfolders.
        /// </summary>
        private bool HasOpenFilesInside(ProjectFolder folder)
        {
            if (folder.Children.Any(x => !x.IsDirectory && x.Handle != 0))
                return true;

            return folder.Children
                .Where(x => x.IsDirectory).Select(x => (ProjectFolder)x)
                .Any(HasOpenFilesInside);

        }

        /// <summary>
        /// Walks the folder tree and records every file id it meets in files. It also releases,
        /// without auto-commit or forcing, each lock held by the current user.
        /// </summary>
        private void UnlockFilesInside(ProjectFolder folder, HashSet<Guid> files)
        {
            foreach (var file in folder.Children.OfType<ProjectFile>())
            {
                if (file.FileId.HasValue)
                {
                    files.Add(file.FileId.Value);
                }

                if (GetIsLockedMyself(file.StorageItem))
                {
                    UnlockCore(file, false, false);
                }
            }

            foreach (var subFolder in folder.Children.OfType<ProjectFolder>())
            {
                UnlockFilesInside(subFolder, files);
            }
        }

        /// <summary>
        /// Non-folders are never allowed. For a folder, the parent decides by the storage id.
        /// </summary>
        private static bool IsUnmountAllowed(ProjectItem projectItem)
        {
            var item = projectItem as ProjectFolder;
            return (item != null && item.Parent.CanUnmount(item.StorageItem.Id));
        }

        /// <summary>
        /// The folder's own state, the state of each direct child and, recursively, each subfolder
        /// must all be free of blocking flags.
        /// </summary>
        private bool HasModifiedFiles(ProjectFolder folder)
        {
            if (!StateSupportsUnmount(folder.State))
                return true;

            if (folder.Children.Any(x => !StateSupportsUnmount(x.State)))
                return true;

            return folder.Children
                .Where(x => x.IsDirectory).Select(x => (ProjectFolder)x)
                .Any(HasModifiedFiles);
        }

        /// <summary>
        /// An item with any of the Modified, Locked or Created flags blocks unmounting. For
        /// example, a state of Locked alone gives a non-zero mask and returns false.
        /// </summary>
        private static bool StateSupportsUnmount(ProjectFileState state)
        {
            return (state & (ProjectFileState.Modified | ProjectFileState.Locked | ProjectFileState.Created)) == 0;
        }

        /// <summary>
        /// Unlike the version-switch check, this one always shows the warning once the file is not
        /// open, whatever its state.
        /// </summary>
        private void ValidateLocalChangesDrop(ProjectItem projectItem, IValidationCompleteToken validationCompleteToken)
        {
            if (!ValidateIfFileIsOpen(projectItem, validationCompleteToken))
                return;

            ShowModifiedFileWarning(projectItem, validationCompleteToken);
        }

        /// <summary>
        /// The cast holds because the commit paths leave only files unresolved. A file that is no
        /// longer outdated is accepted without asking.
        /// </summary>
        private void ValidateFileCommit(ProjectItem file, IValidationCompleteToken validationCompleteToken)
        {
            var projectFile = (ProjectFile)file;
            if (!projectFile.IsCurrentFileOutdated)
            {
                validationCompleteToken.RaiseValidationCompleted(TaskValidationAction.Accept);
                return;
            }

            ShowOutdatedFileCommitWarning(projectFile, validationCompleteToken);
        }

        private void ShowOutdatedFileCommitWarning(ProjectFile projectFile, IValidationCompleteToken validationCompleteToken)
        {
            var actionDialogInfo = new TaskDialogTitlesInfo
            {
                Title = Resources.ReplaceOnServerWarningTitle,
                SubTitle = string.Format(Resources.ReplaceOnServerWarningSubtitleFormat, projectFile.Name),
                ContinueTitle = Resources.ReplaceOnServerContinueTitle,
                ContinueSubtitle = Resources.ReplaceOnServerContinueSubtitle,
                SkipTitle = Resources.DeleteLocalChangesSkipTitle,
                SkipSubtitle = Resources.ReplaceOnServerSkipSubtitle,
            };

            var taskDialogViewModel = new TaskDialogViewModel(projectFile.FullPath, validationCompleteToken, actionDialogInfo);
            _dialogService.OnUiThreadAsync(() =>
            {
                _dialogService.ShowStandaloneDialog(taskDialogViewModel, DialogOptions.FixedSizeDialogOptions);
            });
        }
        
        /// <summary>
        /// An open file is refused first. A file with neither the Modified nor the New flag has
        /// nothing local to lose and is accepted. Any other file needs confirmation.
        /// </summary>
        private void ValidateFileVersionSwitch(ProjectItem projectItem, IValidationCompleteToken validationCompleteToken)
        {
            if (!ValidateIfFileIsOpen(projectItem, validationCompleteToken))
                return;

            if ((projectItem.State & ProjectFileState.Modified) == 0
                && (projectItem.State & ProjectFileState.New) == 0)
            {
                validationCompleteToken.RaiseValidationCompleted(TaskValidationAction.Accept);
                return;
            }

            ShowModifiedFileWarning(projectItem, validationCompleteToken);
        }

        /// <summary>
        /// Returns true when the check passes. For a folder or a file without an open handle, the
        /// token is left alone for the caller. When false, the busy-file dialog owns the token.
        /// </summary>
        private bool ValidateIfFileIsOpen(ProjectItem projectItem, IValidationCompleteToken validationCompleteToken)
        {
            var file = projectItem as ProjectFile;
            if (file == null || file.Handle == 0)
                return true;

            ShowOpenFileWarning(file, validationCompleteToken);
            return false;
        }

        private void ShowOpenFileWarning(ProjectFile projectFile, IValidationCompleteToken validationCompleteToken)
        {
            var busyFileViewModel = new BusyFileDialogViewModel(PathConverter.GetProjectItemAbsolutePath(projectFile, _storage), validationCompleteToken);
            _dialogService.OnUiThreadAsync(() =>
            {
                _dialogService.ShowStandaloneDialog(busyFileViewModel, DialogOptions.FixedSizeDialogOptions);
            });
        }

        private void ShowModifiedFileWarning(ProjectItem projectItem, IValidationCompleteToken validationCompleteToken)
        {
            var actionDialogInfo = new TaskDialogTitlesInfo
            {
                Title = Resources.DeleteLocalChangesWarningTitle,
                SubTitle = string.Format(Resources.DeleteLocalChangesWarningSubtitleFormat, projectItem.IsDirectory ? Resources.Folder : Resources.File, projectItem.Name),
                ContinueTitle = Resources.DeleteLocalChangesContinueTitle,
                ContinueSubtitle = Resources.DeleteLocalChangesContinueSubtitle,
                SkipTitle = Resources.DeleteLocalChangesSkipTitle,
                SkipSubtitle = Resources.DeleteLocalChangesSkipSubtitle
            };

            var taskDialogViewModel = new TaskDialogViewModel(projectItem.FullPath, validationCompleteToken, actionDialogInfo);
            _dialogService.OnUiThreadAsync(() =>
            {
                _dialogService.ShowStandaloneDialog(taskDialogViewModel, DialogOptions.FixedSizeDialogOptions);
            });
        }

        #endregion

        #region Other

        /// <summary>
        /// The queues are disposed before the item tree, so no queued work starts on items that
        /// have already been disposed.
        /// </summary>
        public void Dispose()
        {
            _commitQueue.Dispose();
            _downloadQueue.Dispose();
            DisposeRecursive(_diskRoot);
        }

        private void DisposeRecursive(ProjectItem item)
        {
            item.Dispose();

            var folder = item as IFolderItem;
            if (folder == null)
                return;

            foreach (var child in folder.Children)
            {
                DisposeRecursive(child);
            }
        }

        #endregion

        #region ILoadedWatchdog impl

        /// <summary>
        /// The entry is removed before the item is shown, so each awaited path is shown at most
        /// once. MinValue means that no version switch follows.
        /// </summary>
        public void OnItemLoaded(Guid id)
        {
            AwaitedForShowing item;
            if (_awaitingForShowing.TryGetValue(id, out item))
            {
                _awaitingForShowing.Remove(id);
                ShowMountedObject(item.PathToTarget, DateTime.MinValue);
            }
        }

        #endregion

        #region Cache notifications

        /// <summary>
        /// Walks the whole tree from the disk root with an explicit stack. Each file whose FileId
        /// is in the cleared set recomputes its state and raises a change notification.
        /// </summary>
        public void NotifyFilesCleared(IEnumerable<Guid> fileIds)
        {
            var clearedIds = new HashSet<Guid>(fileIds);
            var itemsToVisit = new Stack<ProjectItem>();
            itemsToVisit.Push(_diskRoot);
            while (itemsToVisit.Any())
            {
                var item = itemsToVisit.Pop();

                var file = item as ProjectFile;
                if (file != null && file.FileId.HasValue && clearedIds.Contains(file.FileId.Value))
                {
                    file.InvalidateState();
                    file.NotifyItemChanged(NotificationTrigger.Changed);
                }

                var folder = item as IFolderItem;
                if (folder != null)
                {
                    foreach (var child in folder.Children)
                    {
                        itemsToVisit.Push(child);
                    }
                }
            }
        }

        #endregion

        #region Clipboard
        public void CopyLinkToClipboard(IEnumerable<IObject> filesObjects)
        {
            var copySourceId = GetType().FullName + "_Copy";
            var data = ClipboardCopyObjectLink.CopyObjectsToClipboard(filesObjects, copySourceId, this._viewModelContext.Context);
            // WPF clipboard access needs the UI thread, so the data object is set through a
            // synchronous Invoke on the UI dispatcher.
            this._dialogService.UiThreadDispatcher.Invoke(() => ClipboardHandler.SetDataObject(data));
        }
        #endregion

        #region CoordinationCore Methods
        public void Freeze(IEnumerable<string> filenames)
        {
            // Paths are resolved to stored items, and their repository objects are frozen by the
            // object overload.
            Freeze(filenames.Select(x => this.GetProjectItemByPath(x)).Where(p => p != null).OfType<StoredProjectItem>().Select(p => p.StorageItem).ToList());
        }

        /// <summary>
        /// Objects that are already frozen are left alone. The modifier is applied only when at
        /// least one state changed.
        /// </summary>
        public void Freeze(IEnumerable<IObject> filesObjects)
        {
            var modifier = _repository.NewModifier();

            var hasChanges = false;
            foreach (var item in filesObjects)
            {
                if (item.StateInfo.State != ObjectState.Frozen)
                {
                    modifier.EditObject(item.Id).SetState(ObjectState.Frozen);
                    hasChanges = true;
                }
            }

            if (hasChanges)
            {
                modifier.Apply();
            }
        }

        public void Unfreeze(IEnumerable<string> filenames)
        {
            Unfreeze(filenames.Select(x => this.GetProjectItemByPath(x)).Where(p => p != null).OfType<StoredProjectItem>().Select(p => p.StorageItem).ToList());
        }

        /// <summary>
        /// Only frozen objects are returned to Normal. Any other state is left unchanged.
        /// </summary>
        public void Unfreeze(IEnumerable<IObject> filesObjects)
        {
            var modifier = _repository.NewModifier();

            var hasChanges = false;
            foreach (var item in filesObjects)
            {
                if (item.StateInfo.State == ObjectState.Frozen)
                {
                    modifier.EditObject(item.Id).SetState(ObjectState.Normal);
                    hasChanges = true;
                }
            }

            if (hasChanges)
            {
                modifier.Apply();
            }
        }

        /// <summary>
        /// Runs inside a long-process dialog. For each path it finds the ECM document, starts
        /// attachment verification on the UI thread and waits for it. It then gets an XPS from a
        /// file handler or the converter and creates a new snapshot of the document, with reason,
        /// from that XPS.
        /// </summary>
        public void Publish(IEnumerable<string> filenames, string reason = null)
        {
            _dialogService.ShowLongProcessDialog(Resources.PublishingFileProcessDescription, Resources.PublishingFileProcessName, Resources.PublishExceptionSolution,
                    token =>
                    {
                        foreach (var path in filenames)
                        {
                            try
                            {
                                var parent = this.GetFirstEcmDocumentItemByPath(path);
                                // A path with no ECM document is skipped, and later paths are
                                // still published.
                                if (parent == null)
                                    continue;

                                IAttachmentsVerifier attachmentVerificator = null;
                                Task<bool> verifyTask = null;
                                attachmentVerificator = this._viewModelContext.AttachmentsVerificationFactory.GetVerifier(AttachmentVerificationType.CreateVersion);
                                // verifyTask is read on the next line, so OnUiThread must have run
                                // the lambda by the time it returns.
                                _dialogService.OnUiThread(() => verifyTask = attachmentVerificator.BeginVerify(parent.StorageItem));
                                if (!verifyTask.Result)
                                    return;

                                var file = PathConverter.GetAbsolutePath(path, _storage);

                                List<string> outputFiles;
                                // A handler that accepts the file and produces output supplies the
                                // first output file as the XPS. Otherwise the file is converted to
                                // XPS under the same cancellation token.
                                var task = _fileHandlerAggregator.Handle(file, out outputFiles, FileHandlerSource.ClientApi) && outputFiles.Any()
                                    ? Task.Factory.StartNew(() => outputFiles.First(), token)
                                    : _xpsConverter.ConvertToXps(file, token);

                                var dvObject = _storage.GetProjectItem(path) as StoredProjectItem;

                                // The async continuation returns a Task of its own, so it is
                                // unwrapped and waited on until the snapshot and label update
                                // are applied.
                                var continuation = task.ContinueWith(async t =>
                                {
                                    var xps = t.Result;

                                    MergerEngine.WriteInitialFixedDocInfo(xps, dvObject?.StorageItem.Id.ToString(), Path.GetFileName(path));

                                    var modifier = _repository.NewModifier();
                                    var documentInfo = new DocumentInfo(xps, null);
                                    // The snapshot, the imported XPS content and the barcode label
                                    // updates share one modifier, which is applied only if it
                                    // holds changes.
                                    var changeBuilder = modifier.EditObject(parent.StorageItem.Id).CreateSnapshot(reason);

                                    var documentProcessor = new XpsImportManager(this._dialogService.UiThreadDispatcher);
                                    documentProcessor.Process(documentInfo, changeBuilder, this._fileContext.GetFileStorage(), false);
                                    await new PilotBarcodeLabelsUpdater(new[] { parent.StorageItem }, this._repository, this._fileContext, this._dialogService, new ExceptionInvoker(), modifier).UpdateAsync();
                                    if (modifier.AnyChanges())
                                        modifier.Apply();
                                }, token).Unwrap();

                                // Waiting with the token turns cancellation into an
                                // OperationCanceledException. The catch below swallows it, so the
                                // loop moves on to the next path.
                                continuation.Wait(token);

                                this._dialogService?.OnUiThread(() => attachmentVerificator.EndVerify());
                            }
                            catch (OperationCanceledException)
                            {
                            }
                        }
                    });
        }

        /// <summary>
        /// Works like Publish, but merges the new XPS into the document's existing XPS instead of
        /// replacing it. The snapshot is created with an empty reason.
        /// </summary>
        public void AppendPublish(IEnumerable<string> filenames)
        {
            this._dialogService.ShowLongProcessDialog(Resources.PublishingFileProcessDescription, Resources.PublishingFileProcessName, Resources.PublishExceptionSolution,
               token =>
               {
                   foreach (var path in filenames)
                   {
                       try
                       {
                           var parent = this.GetFirstEcmDocumentItemByPath(path);
                           if (parent == null)
                               continue;

                           IAttachmentsVerifier attachmentVerificator = null;
                           Task<bool> verifyTask = null;
                           attachmentVerificator = this._viewModelContext.AttachmentsVerificationFactory.GetVerifier(AttachmentVerificationType.CreateVersion);
                           _dialogService.OnUiThread(() => verifyTask = attachmentVerificator.BeginVerify(parent.StorageItem));
                           if (!verifyTask.Result)
                               return;

                           var file = PathConverter.GetAbsolutePath(path, _storage);

                           var doc = new XpsDocumentObject(parent.StorageItem, true);

                           var downloader = new UpdatableXpsPartDownloader(doc.DObject, this._fileContext.GetFileLoadOperationFactory(),
                               this._repository, new GraphicElementContentFactory(this._dialogService.UiThreadDispatcher), this._dialogService.UiThreadDispatcher);
                           // A null body factory means there is no existing XPS to append to, and
                           // only this file is skipped.
                           var valueFactory = downloader.DownloadXpsBody(doc.Files);
                           if (valueFactory == null)
                           {
                               this._dialogService?.OnUiThread(() => attachmentVerificator.EndVerify());
                               continue;
                           }

                           // The existing XPS body is copied into a temp file first. The merge
                           // reads it from there, and the merged result is written to another temp
                           // file ending in ".xps".
                           var oldXps = SpecialDirectoryProvider.GetTempFileName();

                           using (var s = valueFactory())
                           using (var fs = System.IO.File.Create(oldXps))
                           {
                               s.CopyTo(fs);
                           }

                           List<string> outputFiles;
                           var task = _fileHandlerAggregator.Handle(file, out outputFiles, FileHandlerSource.ClientApi) && outputFiles.Any()
                               ? Task.Factory.StartNew(() => outputFiles.First(), token)
                               : _xpsConverter.ConvertToXps(file, token);

                           var dvObject = _storage.GetProjectItem(path) as StoredProjectItem;

                           var continuation = task.ContinueWith(async t =>
                           {
                               var xps = t.Result;
                               var provider = new XpsFileContentProvider(this._dialogService.UiThreadDispatcher, _repository.AsDispatching(this._dialogService.UiThreadDispatcher));
                               var merger = new MergerEngine(null, new Welletec.Pilot.XpsRender.Tools.ExceptionInvoker(), provider);

                               var newXps = SpecialDirectoryProvider.GetTempFileName() + ".xps";

                               merger.MergeTwoDocuments(oldXps, xps, newXps, dvObject?.StorageItem.Id.ToString(), Path.GetFileName(path));

                               var modifier = _repository.NewModifier();
                               var documentInfo = new DocumentInfo(newXps, null);
                                   
                               var changeBuilder = modifier.EditObject(parent.StorageItem.Id).CreateSnapshot(string.Empty);

                               var documentProcessor = new XpsImportManager(this._dialogService.UiThreadDispatcher);
                               documentProcessor.Process(documentInfo, changeBuilder, this._fileContext.GetFileStorage(), false);
                               await new PilotBarcodeLabelsUpdater(new[] {parent.StorageItem}, this._repository, this._fileContext, this._dialogService, new ExceptionInvoker(), modifier).UpdateAsync();
                               if (modifier.AnyChanges())
                                   modifier.Apply();
                           }, token).Unwrap();

                           continuation.Wait(token);

                           this._dialogService?.OnUiThread(() => attachmentVerificator.EndVerify());
                       }
                       catch (OperationCanceledException)
                       {
                       }
                   }
               });
        }

        /// <summary>
        /// Runs in a long-process dialog. For each path that resolves to an ECM document, the
        /// document processor reads the local file and updates that repository object's attributes.
        /// </summary>
        public void UpdateFilesAttributes(IEnumerable<string> filenames)
        {
            this._dialogService.ShowLongProcessDialog(Resources.UpdatingFilesAttributesProcessDescription, Resources.UpdatingFilesAttributesName, string.Empty,
                token =>
                {
                    foreach (var path in filenames)
                    {
                        try
                        {
                            var storedItem = this.GetFirstEcmDocumentItemByPath(path);
                            if (storedItem == null)
                                return;

                            var file = PathConverter.GetAbsolutePath(path, _storage);
                            this._viewModelContext.DocumentProcessor.Process(file, this._repository.GetObject(storedItem.StorageItem.Id));
                        }
                        catch (OperationCanceledException)
                        {
                        }
                    }
                });
        }

        #endregion

        #region Delegates

        /// <summary>
        /// The optional forcibly parameter lets ProcessFiles invoke the actions with one argument
        /// for the first, non-forced pass, while the validation task can pass the flag explicitly.
        /// </summary>
        public delegate FileOperationResult ProcessFileDelegate(ProjectItem itemToProcess, bool forcibly = false);
        public delegate ObjectOperationResult ProcessObjectDelegate(IObject itemToProcess, bool forcibly = false);
        public delegate void ValidateFileDelegate(ProjectItem itemToValidate, IValidationCompleteToken validationCompleteToken);
        public delegate void ValidateObjectDelegate(IObject itemToValidate, IValidationCompleteToken validationCompleteToken);

        #endregion
    }
}
