/*
 * Owns the drive's item tree, a DiskRoot with an optional recycle bin and the mounted projects,
 * and serves the file system and the commands against it. Paths are resolved by walking folder
 * names from the root; Pilot changes (creating items, locking, subscribing, freezing) are gathered
 * into one repository modifier per call and applied once at the end. Newly created items are built
 * here, and the parent's AddChild registers their ids so that the folder's own reloads do not load
 * them twice. Edited files go to the commit queue, and Dispose ends the commit and download queues
 * before the tree.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Core;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VirtualFileSystem.GroupOperations;
using Welletec.Pilot.VirtualFileSystem.Queues;
using Welletec.Pilot.VirtualFileSystem.Settings;
using log4net;

namespace Welletec.Pilot.VirtualFileSystem.ProjectItems
{
    /// <summary>
    /// The drive's item tree (its DiskRoot with the mounted projects) and what the file system and
    /// the commands do on it: find items by path, create files and folders in Pilot, check the
    /// person's rights, hand edited files to the commit queue.
    /// </summary>
    public class ProjectItemsController : IProjectItemsController, ILoadedWatchdog
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(ProjectItemsController));

        private readonly IVDriveProjectionsRepository _repository;

        private readonly IFileStorage _fileStorage;

        private readonly IObjectsLoader _objectsLoader;

        private readonly IPilotStorageDialogService _dialogService;

        private readonly IProjectItemStateChangedNotifier _itemStateChangedNotifier;

        private readonly ICommitQueue _commitQueue;

        private readonly IDeleteQueue _deleteQueue;

        private readonly IDownloadQueue _downloadQueue;

        private readonly ITempFileStorage _tempFileStorage;

        private readonly ITempFileDetector _tempFileDetector;

        private readonly IStorageSettings _settings;

        private readonly IContextThreadDispatcher _storageDispatcher;

        private readonly DiskRoot _diskRoot;

        public ProjectItemsController(IVDriveProjectionsRepository repository, IFileStorage fileStorage, IObjectsLoader objectsLoader,
            IPilotStorageDialogService dialogService, IProjectItemStateChangedNotifier itemStateChangedNotifier,
            ICommitQueue commitQueue, IDeleteQueue deleteQueue, IDownloadQueue downloadQueue, ITempFileStorage tempFileStorage,
            ITempFileDetector tempFileDetector, IStorageSettings settings, IPlatformSpecifics platformSpecifics)
        {
            _repository = repository;
            _fileStorage = fileStorage;
            _objectsLoader = objectsLoader;
            _dialogService = dialogService;
            _itemStateChangedNotifier = itemStateChangedNotifier;
            _commitQueue = commitQueue;
            _deleteQueue = deleteQueue;
            _downloadQueue = downloadQueue;
            _tempFileStorage = tempFileStorage;
            _tempFileDetector = tempFileDetector;
            _settings = settings;
            // The dispatcher is taken from the repository, so every item built here shares it.
            _storageDispatcher = repository.StorageDispatcher;
            // This controller is passed as the tree's ILoadedWatchdog.
            _diskRoot = new DiskRoot(repository, fileStorage, objectsLoader, commitQueue, itemStateChangedNotifier, this,
                tempFileStorage, downloadQueue, settings, _storageDispatcher);
            // The platform may give no recycle bin; the root then starts without one.
            var recycleBin = platformSpecifics.CreateRecycleBin(itemStateChangedNotifier, settings, _storageDispatcher);
            if (recycleBin != null)
            {
                recycleBin.Parent = _diskRoot;
                _diskRoot.AddChild(recycleBin, NotificationMode.Notify);
            }
        }

        private readonly IPilotStorageInfo _storageInfo;

        private readonly ILocalCacheCleaner _localCacheCleaner;

        /// <summary>
        /// As the storage session makes it: the session is the state notifier and the storage the
        /// paths are under; the file storage is the context's.
        /// </summary>
        public ProjectItemsController(IProjectItemStateChangedNotifier itemStateChangedNotifier, IVDriveProjectionsRepository repository,
            IContextWrapper context, IObjectsLoader objectsLoader, IPilotStorageDialogService dialogService, IOpenedFilesMonitor openedFilesMonitor,
            IAvailableForMeProvider availableForMeProvider, IPilotStorageInfo storageInfo, ICommitQueue commitQueue, IDeleteQueue deleteQueue,
            IDownloadQueue downloadQueue, ITempFileStorage tempFileStorage, ITempFileDetector tempFileDetector, IStorageSettings settings,
            ILocalCacheCleaner localCacheCleaner, IPlatformSpecifics platformSpecifics, ClientFeatures clientFeatures, ISettingsProvider settingsProvider)
            : this(repository, context.GetFileStorage(), objectsLoader, dialogService, itemStateChangedNotifier, commitQueue,
                deleteQueue, downloadQueue, tempFileStorage, tempFileDetector, settings, platformSpecifics)
        {
            _storageInfo = storageInfo;
            _localCacheCleaner = localCacheCleaner;
        }

        public IFolderItem Root => _diskRoot;

        /// <summary>
        /// Mounting adds the object to the mount list of its target; the root then loads it.
        /// </summary>
        public Task MountAsync(Guid objId, MountTarget mountTarget, List<Guid> pathToShow, DateTime version)
        {
            // Example: mounting an id already in the chosen list changes nothing, so mounting
            // twice adds no second entry.
            var target = mountTarget == MountTarget.Workfolder ? _repository.Workfolders : _repository.MountedItems;
            if (!target.GetIds().Contains(objId))
                target.AppendWith(new[] { objId });
            // Nothing here waits, so a completed task is returned.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Only projects (the root's children) are unmounted; other paths are skipped.
        /// </summary>
        public void Unmount(IEnumerable<string> fileNames)
        {
            // Example: a path to a folder inside project P resolves to that folder, whose parent
            // is not the root, so P stays mounted.
            var ids = fileNames.Select(FindByPath).OfType<StoredProjectItem>()
                .Where(x => x.Parent?.IsRoot == true).Select(x => x.StorageItem.Id).ToList();
            // The root is asked first and has the last word; with no ids nothing is done.
            if (ids.Any() && _diskRoot.CanUnmount(ids))
                _diskRoot.Unmount(ids);
        }

        public void RaiseProjectFilesNotification(string title, string message)
        {
            _dialogService.ShowBaloon(title, message, BalloonIconKind.Warning);
        }

        /// <summary>
        /// No parts give the root; a missing part gives null.
        /// </summary>
        public ProjectItem GetProjectItemByPath(IReadOnlyList<string> pathParts)
        {
            // Example: for ["P", "docs", "a.txt"] the walk goes root, P, docs, a.txt; if docs were
            // a file, the third step finds no folder and returns null.
            ProjectItem item = _diskRoot;
            foreach (var part in pathParts)
            {
                if (!(item is IFolderItem folder))
                    return null;
                item = folder.GetItemByName(part);
                if (item == null)
                    return null;
            }
            return item;
        }

        /// <summary>
        /// The path of the last loaded item of a chain of ids given from the item up to its
        /// project (the last id); empty while the project is not mounted.
        /// </summary>
        public string GetPath(List<Guid> path)
        {
            // An empty chain gives an empty path rather than the root's.
            if (!path.Any())
                return string.Empty;
            // The last id names the project, so the search starts among the root's project folders
            // and walks the list backwards.
            IFolderItem folder = _diskRoot.Children.OfType<ProjectFolder>().FirstOrDefault(x => x.StorageItem.Id == path.Last());
            // The last id must match a project folder directly under the root; a deeper folder's
            // id there finds nothing.
            if (folder == null)
                return string.Empty;
            // Example: for [file, sub, project] the loop visits sub, then file, and returns the
            // file's path; if sub is not loaded yet, it stops and returns the project's path.
            for (var i = path.Count - 2; i >= 0; i--)
            {
                var child = folder.Children.OfType<StoredProjectItem>().FirstOrDefault(x => x.StorageItem.Id == path[i]);
                if (child == null)
                    break;
                // A non-folder ends the walk at once, since nothing can lie under it.
                if (!(child is IFolderItem childFolder))
                    return child.FullPath;
                folder = childFolder;
            }
            // Here the walk either ran out of ids or stopped at an unloaded one; either way the
            // deepest loaded folder's path is returned.
            return folder.FullPath;
        }

        /// <summary>
        /// A temporary name gives a temporary file; any other a new file object in Pilot, sent once
        /// it is written.
        /// </summary>
        public ProjectItem CreateFile(IFolderItem parent, string filename)
        {
            // Only a project folder can hold new files; the root and anything else are refused
            // with NotSupportedException.
            if (!(parent is ProjectFolder folder))
                throw new NotSupportedException();
            var name = Path.GetFileName(filename);
            // Only the final name part is tested, so a temporary name gets a local temporary file
            // and no Pilot object.
            if (_tempFileDetector.IsTempFile(name))
                return _tempFileStorage.Create(name, folder);

            var fileId = Guid.NewGuid();
            var modifier = _repository.NewModifier();
            // The id is made here so the new object can be fetched by it once the modifier is
            // applied.
            modifier.CreateProjectFile(fileId, folder.StorageItem.Id, name);
            modifier.Apply();
            var file = new ProjectFile(_repository.GetObject(fileId), _repository, _fileStorage, _commitQueue, _downloadQueue,
                _itemStateChangedNotifier, _settings, _storageDispatcher);
            // Write activity is marked before the file joins its folder, the same order the folder
            // uses for a file found waiting for commit.
            file.OnWriteActivity();
            file.Parent = folder;
            // AddChild registers the id, so when the folder reloads after the object change it
            // does not load a second item for it.
            folder.AddChild(file, NotificationMode.Notify);
            return file;
        }

        public ProjectItem CreateFolder(IFolderItem parent, string name)
        {
            if (!(parent is ProjectFolder folder))
            {
                // parent may be null here; the log then shows an empty type.
                _logger.Info($"CreateFolder failure, Type: {parent?.GetType()}, Name: {name}");
                throw new NotSupportedException();
            }
            var folderId = Guid.NewGuid();
            var modifier = _repository.NewModifier();
            modifier.CreateProjectFolder(folderId, folder.StorageItem.Id, name);
            modifier.Apply();
            // The new folder gets this controller as its loaded watchdog and a type filter of its
            // own.
            var created = new ProjectFolder(_repository.GetObject(folderId), _repository, _fileStorage, _objectsLoader, _commitQueue,
                this, _itemStateChangedNotifier, _tempFileStorage, _downloadQueue,
                new PilotStorageTypeFilter(_repository, _storageDispatcher), _settings, _storageDispatcher);
            created.Parent = folder;
            folder.AddChild(created, NotificationMode.Notify);
            return created;
        }

        public ProjectItem CreateUriFile(Guid fileId, string fileName)
        {
            throw new NotSupportedException("The drive holds no files by link");
        }

        public void CommitEditedFiles(IEnumerable<string> filenames)
        {
            // A folder path brings in every project file under it, at any depth; of these, only
            // edited files are queued.
            foreach (var file in GetFiles(filenames).Where(x => x.IsEdited))
                _commitQueue.Enqueue(file);
        }

        public void RevertEditedFiles(IEnumerable<string> filenames)
        {
            // Revert and Discard are forced; GetLatestVersion is not.
            ProcessItems(filenames, x => x.Revert(true));
        }

        public void DownloadFiles(IEnumerable<string> filenames)
        {
            foreach (var item in filenames.Select(FindByPath).Where(x => x != null))
                item.Download();
        }

        public void DiscardFiles(IEnumerable<string> filenames)
        {
            ProcessItems(filenames, x => x.Discard(true));
        }

        public void GetLatestVersion(IEnumerable<string> filenames)
        {
            ProcessItems(filenames, x => x.GetLatestVersion(false));
        }

        public void LockFiles(IEnumerable<IObject> filenames)
        {
            // All locks go into one modifier and are applied together.
            var modifier = _repository.NewModifier();
            foreach (var obj in filenames)
                modifier.EditObject(obj.Id).Lock();
            modifier.Apply();
        }

        public void UnlockFiles(IEnumerable<string> filenames, UnlockPermition unlockPermition)
        {
            // The person is looked up once for the whole loop and compared with the person
            // recorded in each file's state info.
            var personId = _repository.CurrentPerson().Id;
            var modifier = _repository.NewModifier();
            foreach (var file in GetFiles(filenames))
            {
                // SelfOnly leaves the locks others hold.
                if (unlockPermition == UnlockPermition.SelfOnly && file.StorageItem.StateInfo.PersonId != personId)
                    continue;
                // Unlocks, like locks, are applied together once the loop ends.
                modifier.EditObject(file.StorageItem.Id).Unlock();
            }
            modifier.Apply();
        }

        /// <summary>
        /// Temporary files are the person's own; a stored item needs the rights asked for, and
        /// writing (EditFiles) also needs the item not read-only. The root and other items allow
        /// nothing.
        /// </summary>
        public bool ValidateAccess(IItem projectItem, AccessLevel desiredAccess)
        {
            if (projectItem is TempFile)
                return true;
            // Anything not stored, the root included, is refused.
            if (!(projectItem is StoredProjectItem stored))
                return false;
            // All desired bits must be held: with desiredAccess of two flags and an item holding
            // only one, the mask keeps one flag, differs from desiredAccess, and access is
            // refused.
            if ((stored.AccessLevel & desiredAccess) != desiredAccess)
                return false;
            // Any request that includes EditFiles also fails on a read-only item, even if the
            // rights are held.
            if ((desiredAccess & AccessLevel.EditFiles) != 0 && stored.IsReadOnly)
                return false;
            return true;
        }

        /// <summary>
        /// Items move between folders of the projects; a project itself stays at the top.
        /// </summary>
        public bool ValidateMoveAccess(IItem projectItem, IItem oldParent, IItem newParent)
        {
            // A project may not move, even between otherwise valid parents.
            if (projectItem is ProjectItem item && item.IsProject)
                return false;
            // A temporary file may come from any parent but must land in a project folder; a
            // stored item needs project folders on both sides.
            return newParent is ProjectFolder && (oldParent is ProjectFolder || projectItem is TempFile);
        }

        /// <summary>
        /// A temporary file renamed to a name of the project (an editor's save) takes the place of
        /// the project file: the one deleted a moment ago at that path, else a new one; its content
        /// is the temporary file's. Other renames are left to the caller.
        /// </summary>
        public bool HandleChangeTempState(IFileItem fileItem, string targetEndName, IFolderItem newParent, Action<ProjectFile> onRestored)
        {
            // Only a temporary file renamed to a non-temporary name inside a project folder is
            // handled; otherwise false tells the caller to rename it the usual way.
            if (!(fileItem is TempFile tempFile) || _tempFileDetector.IsTempFile(targetEndName) || !(newParent is ProjectFolder folder))
                return false;
            // The path is the folder's full path with the new name, the place where the deleted
            // file stood.
            if (_deleteQueue.TryRestoreFile(Path.Combine(folder.FullPath, targetEndName), out var restored))
            {
                restored.ReplaceWith(tempFile);
                // The callback runs only for a restored file, not for a newly created one.
                onRestored(restored);
            }
            else
            {
                // The name is not temporary here, so CreateFile makes a new Pilot file object, not
                // a temporary file.
                CreateFile(folder, targetEndName).ReplaceWith(tempFile);
            }
            // The temporary file is deleted and detached only after its content has gone to the
            // project file.
            tempFile.Delete();
            tempFile.SetParent(null);
            return true;
        }

        /// <summary>
        /// The Pilot objects of the stored items at these paths; other paths are skipped.
        /// </summary>
        public IEnumerable<IObject> GetObjectByPath(IEnumerable<string> fileNames)
        {
            // Temporary files and unknown paths yield nothing, so the result may be shorter than
            // the input.
            return fileNames.Select(FindByPath).OfType<StoredProjectItem>().Select(x => x.StorageItem).ToList();
        }

        public bool GetIsLockedMyself(IObject storageItem)
        {
            // Both must hold: a lock of any kind, and the lock's person being the current one.
            return storageItem.StateInfo.GetLockState() != DataClasses.LockState.None
                   && storageItem.StateInfo.PersonId == _repository.CurrentPerson().Id;
        }

        public void UnlockFiles(IEnumerable<IObject> objects, UnlockPermition unlockPermition)
        {
            var personId = _repository.CurrentPerson().Id;
            var modifier = _repository.NewModifier();
            foreach (var obj in objects)
            {
                // Same rule as the path-based overload, applied to objects given directly.
                if (unlockPermition == UnlockPermition.SelfOnly && obj.StateInfo.PersonId != personId)
                    continue;
                modifier.EditObject(obj.Id).Unlock();
            }
            modifier.Apply();
        }

        public void Subscribe(IEnumerable<IObject> objects)
        {
            // Subscribing and unsubscribing act for the current person; Freeze and Unfreeze ignore
            // the person and only set the state.
            EditEach(objects, (change, personId) => change.AddSubscriber(personId));
        }

        public void Unsubscribe(IEnumerable<IObject> objects)
        {
            EditEach(objects, (change, personId) => change.RemoveSubscriber(personId));
        }

        public void Freeze(IEnumerable<IObject> objects)
        {
            EditEach(objects, (change, personId) => change.SetState(DataClasses.ObjectState.Frozen));
        }

        public void Unfreeze(IEnumerable<IObject> objects)
        {
            EditEach(objects, (change, personId) => change.SetState(DataClasses.ObjectState.Alive));
        }

        private void EditEach(IEnumerable<IObject> objects, Action<IObjectChangeBuilder, int> edit)
        {
            // The person is looked up once and all edits are applied in one modifier at the end.
            var personId = _repository.CurrentPerson().Id;
            var modifier = _repository.NewModifier();
            foreach (var obj in objects)
                edit(modifier.EditObject(obj.Id), personId);
            modifier.Apply();
        }

        /// <summary>
        /// The mounted projects under the object (it is about to be deleted) leave the drive.
        /// </summary>
        public void UnmountChildren(Guid parentId, IValidationCompleteToken deleteObjectValidationToken)
        {
            // Projects are chosen if the given object is the project itself or one of its
            // ancestors; for example deleting a folder that holds two mounted projects unmounts
            // both.
            var ids = _diskRoot.Children.OfType<StoredProjectItem>().Select(x => x.StorageItem)
                .Where(x => x.Id == parentId || HasAncestor(x, parentId)).Select(x => x.Id).ToList();
            if (ids.Any() && _diskRoot.CanUnmount(ids))
                _diskRoot.Unmount(ids);
        }

        private static bool HasAncestor(IObject obj, Guid ancestorId)
        {
            // The walk starts at the parent, so the object is not its own ancestor; the caller
            // checks that case separately.
            for (var parent = obj.Parent; parent != null; parent = parent.Parent)
                if (parent.Id == ancestorId)
                    return true;
            return false;
        }

        /// <summary>
        /// The local cache dropped the bodies of these files: their items show it.
        /// </summary>
        public void NotifyFilesCleared(IEnumerable<Guid> fileIds)
        {
            // A set keeps each membership test constant time while the whole tree is walked.
            var ids = new HashSet<Guid>(fileIds);
            // GetFiles walks the whole tree from the root, so every loaded project file is
            // checked.
            foreach (var file in GetFiles(_diskRoot).Where(x => ids.Contains(x.StorageItem.Id)))
                file.InvalidateState(NotificationTrigger.Update);
        }

        public void ShowSharingSettingsDialog(IEnumerable<IObject> objects)
        {
            _dialogService.ShowSharingSettingsDialog(objects.Select(x => x.Id).ToList());
        }

        public void ShowPropertiesDialog(IEnumerable<IObject> objects)
        {
            _dialogService.ShowPropertiesDialog(objects.Select(x => x.Id).ToList());
        }

        public void ShowChatDialog(IEnumerable<IObject> objects)
        {
            _dialogService.ShowChatDialog(objects.Select(x => x.Id).ToList());
        }

        public void ShowHistoryDialog(IEnumerable<string> fileNames)
        {
            // Only project files open a history dialog, one per file; folders and other paths are
            // skipped.
            foreach (var file in fileNames.Select(FindByPath).OfType<ProjectFile>())
                _dialogService.ShowHistoryDialog(file, null, null);
        }

        public void CopyLinkToClipboard(IEnumerable<IObject> objects)
        {
            _dialogService.CopyLinkToClipboard(objects);
        }

        public void AttachToSimpleTask(INType type, IEnumerable<string> paths)
        {
            _dialogService.AttachToSimpleTask(type, paths);
        }

        public void AttachToTask(DataClasses.TaskKind kind, IEnumerable<string> paths)
        {
            _dialogService.AttachToTask(kind, paths);
        }

        public void AttachToWorkflow(INType type, IEnumerable<string> paths)
        {
            _dialogService.AttachToWorkflow(type, paths);
        }

        public void SelectTemplateAndAttach(TemplateFolder folder, IEnumerable<string> fileNames)
        {
            _dialogService.SelectTemplateAndAttach(folder, fileNames);
        }

        public void AttachToTaskFromTemplate(Template template, IEnumerable<string> paths)
        {
            _dialogService.AttachToTaskFromTemplate(template, paths);
        }

        public void OnItemLoaded(Guid id)
        {
        }

        private IEnumerable<ProjectFile> GetFiles(IEnumerable<string> filenames)
        {
            // A folder path expands to every project file below it; items that are neither project
            // files nor folders, and unknown paths, yield nothing.
            foreach (var item in filenames.Select(FindByPath))
            {
                if (item is ProjectFile file)
                    yield return file;
                else if (item is IFolderItem folder)
                    foreach (var inner in GetFiles(folder))
                        yield return inner;
            }
        }

        /// <summary>
        /// Recursion follows each subfolder to any depth; it is lazy, so the tree is read as the
        /// caller consumes it.
        /// </summary>
        private static IEnumerable<ProjectFile> GetFiles(IFolderItem folder)
        {
            foreach (var child in folder.Children)
            {
                if (child is ProjectFile file)
                    yield return file;
                else if (child is IFolderItem inner)
                    foreach (var f in GetFiles(inner))
                        yield return f;
            }
        }

        private ProjectItem FindByPath(string path)
        {
            return this.GetProjectItemByPath(path);
        }

        private void ProcessItems(IEnumerable<string> filenames, Func<ProjectItem, GroupOperations.FileOperationResult> action)
        {
            // Unknown paths are skipped; each action's result is not kept.
            foreach (var item in filenames.Select(FindByPath).Where(x => x != null))
                action(item);
        }

        public void Dispose()
        {
            // The queues' workers end first (038's commit queue runs a foreground thread), as 038's
            // controller disposed them.
            _commitQueue.Dispose();
            _downloadQueue.Dispose();
            _diskRoot.Dispose();
        }
    }
}
