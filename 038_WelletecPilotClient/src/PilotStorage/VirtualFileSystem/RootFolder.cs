/*
 * Acts as a top-level virtual folder whose children are project folders built from a persisted
 * list of mounted object ids. On construction it listens to that GUID-list setting, subscribes to
 * the repository for the ids and loads them through the objects loader, adding a ProjectFolder
 * child for each loaded object. Later setting changes are compared against the current children
 * plus ids still loading, so removed projects are unmounted and new ones are loaded. Repository
 * notifications remove children flagged deleted. Removing a project disposes it and starts a
 * cancellable background task that clears actual file ids and queues local cache cleanup; adding
 * the same project again cancels that task.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Client.Dialogs.OptionsDialog.CommonSettings.SettingsFeatures;
using Welletec.Pilot.Client.PilotStorage.Queues;
using Welletec.Pilot.Client.PilotStorage.Tools;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.Client.PilotStorage.VirtualFileSystem
{
    public abstract class RootFolder : ProjectItem, IFolderItem, IObjectsListener, ISettingsListener
    {
        /// <summary>
        /// Cast to IProjectionsRepository wherever subscriptions are added or dropped, so the
        /// instance passed in must implement that interface too.
        /// </summary>
        protected readonly IVDriveProjectionsRepository _repository;
        /// <summary>
        /// Persisted list that decides which projects are mounted; this folder subscribes to it and
        /// reacts in Notify(key, value).
        /// </summary>
        private readonly IGuidListSettings _mountedItems;
        private readonly IFileStorage _fileStorage;
        private readonly IPilotStorage _storage;
        private readonly IObjectsLoader _objectsLoader;
        private readonly ICommitQueue _commitQueue;
        private readonly ITempFileStorage _tempFileStorage;
        private readonly IDownloadQueue _downloadQueue;
        private readonly ILocalCacheCleanQueue _localCacheCleanQueue;
        private readonly ILoadedWatchdog _loadedWatchdog;
        protected readonly ProjectItemCollection _children = new ProjectItemCollection(new AddIndexStrategy());
        private readonly ITypeFilter _typeFilter;
        /// <summary>
        /// Ids that have been requested from the loader but whose load callback has not run yet;
        /// Notify(key, value) counts them as present so they are not requested twice.
        /// </summary>
        private List<Guid> _idsToMount = new List<Guid>();

        /// <summary>
        /// One cancellation source for each project id whose file-clearing task is still running,
        /// used by AddProject to stop clearing when a project comes back.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, CancellationTokenSource> _filesClearingTaskCancellations =
            new ConcurrentDictionary<Guid, CancellationTokenSource>();

        public RootFolder(IVDriveProjectionsRepository repository, IGuidListSettings mountedItems,
            IFileStorage fileStorage, IPilotStorage storage,
            IObjectsLoader objectsLoader, ICommitQueue commitQueue, IProjectItemStateChangedNotifier itemStateChangedNotifier, ILoadedWatchdog loadedWatchdog,
            ITempFileStorage tempFileStorage, IDownloadQueue downloadQueue, IStorageSettings settings, ILocalCacheCleanQueue localCacheCleanQueue)
            : base(itemStateChangedNotifier, settings)
        {
            _repository = repository;
            _mountedItems = mountedItems;
            // Subscribes before the initial load so later edits to the list reach Notify(key,
            // value).
            _mountedItems.Subscribe(this);
            _fileStorage = fileStorage;
            _storage = storage;
            _objectsLoader = objectsLoader;
            _commitQueue = commitQueue;
            _tempFileStorage = tempFileStorage;
            _downloadQueue = downloadQueue;
            _localCacheCleanQueue = localCacheCleanQueue;
            _loadedWatchdog = loadedWatchdog;
            _typeFilter = new PilotStorageTypeFilter(_repository);
            // AddProject is virtual, so if the loader invokes its callback synchronously, a
            // derived class's override runs before that class's constructor body.
            ReloadMountedItems();
        }

        private void ReloadMountedItems()
        {
            // If the load completes synchronously, the callback removes these ids before the
            // constructor returns.
            _idsToMount = _mountedItems.GetIds().ToList();
            // Keeps a reference to this batch so the callback removes exactly these ids. If Notify
            // added C while A and B were loading, the list becomes {A,B,C}, and the callback
            // leaves {C}.
            var requestedIds = _idsToMount;
            ((IProjectionsRepository)_repository).Subscribe(_idsToMount, this);
            _objectsLoader.Load(_idsToMount, loaded =>
            {
                foreach (var o in loaded)
                {
                    AddProject(o.Source, NotificationTrigger.None);
                }
                _idsToMount = _idsToMount.Except(requestedIds).ToList();
            });
        }

        public bool IsRoot
        {
            get { return true; }
        }

        public void OnChildClosed(ProjectItem projectItem)
        {
            _children.OnClosed(projectItem);
        }

        /// <summary>
        /// Returns a copied list, so callers such as Notify can remove children while iterating
        /// over the result.
        /// </summary>
        public IEnumerable<ProjectItem> Children
        {
            get { return _children.All().ToList(); }
        }

        /// <summary>
        /// True when the collection yields no child at all, hidden or otherwise, as far as All()
        /// reports them.
        /// </summary>
        public bool IsEmpty
        {
            get { return !_children.All().Any(); }
        }

        /// <summary>
        /// The root has no name of its own; its children's paths start directly under it.
        /// </summary>
        public override string GetDesiredName()
        {
            return string.Empty;
        }

        public override bool IsDirectory
        {
            get { return true; }
        }

        public override bool IsHidden
        {
            get { return false; }
        }

        /// <summary>
        /// Always read-only, and WasListed is always true, so the root never needs a listing pass.
        /// </summary>
        public override bool IsReadOnly
        {
            get { return true; }
        }

        public bool WasListed { get { return true; } }

        public override DateTime LastAccessTime
        {
            get { return DateTime.UtcNow; }
        }

        public override DateTime LastWriteTime
        {
            get { return DateTime.UtcNow; }
        }

        public override DateTime CreationTime
        {
            get { return DateTime.UtcNow; }
        }

        protected internal override void NotifyChanged(NotificationTrigger trigger)
        {
            // All root notifications use Guid.Empty as the id because the root has no storage
            // object.
            _itemStateChangedNotifier.DirectoryStateChanged(Guid.Empty, FullPath, State, trigger, Shown);
        }

        protected internal override void NotifyAdded(NotificationTrigger trigger)
        {
            _itemStateChangedNotifier.DirectoryAdded(Guid.Empty, FullPath, State, trigger, Shown);
        }

        protected internal override void NotifyRemoved(NotificationTrigger trigger)
        {
            _itemStateChangedNotifier.DirectoryRemoved(Guid.Empty, FullPath, trigger, Shown);
        }

        /// <summary>
        /// Any clearing task still running for this id is cancelled and forgotten first, so files
        /// of a re-added project are not cleared after it returns.
        /// </summary>
        protected virtual void AddProject(INObject obj, NotificationTrigger trigger)
        {
            CancellationTokenSource cancellationTokenSource = null;
            if (_filesClearingTaskCancellations.TryRemove(obj.Id, out cancellationTokenSource))
            {
                cancellationTokenSource.Cancel();
            }

            // The folder is built from the repository's object for the id, not from the loaded
            // INObject, and the repository subscription is added for that id.
            var projectFolder = CreateProjectFolder(_repository.GetObject(obj.Id));
            ((IProjectionsRepository)_repository).Subscribe(new[] { obj.Id }, this);
            // Parent is assigned before the child joins the collection; the watchdog is told only
            // after the folder has been added.
            projectFolder.Parent = this;
            _children.Add(projectFolder, trigger);
            _loadedWatchdog.OnItemLoaded(projectFolder.StorageItem.Id);
        }

        /// <summary>
        /// Removal runs in this order: the repository subscription is dropped, the child leaves the
        /// collection, and the project is disposed. The id is removed from the setting only if it
        /// is still listed, so a removal triggered by the setting itself makes no second edit.
        /// Finally, the files to clear are collected from the disposed folder's children.
        /// </summary>
        private void RemoveProject(StoredProjectItem project)
        {
            ((IProjectionsRepository)_repository).Unsubscribe(new[] { project.StorageItem.Id }, this);
            _children.Remove(project);
            project.Dispose();
            if (_mountedItems.GetIds().Contains(project.StorageItem.Source.Id))
            {
                _mountedItems.Remove(new[] { project.StorageItem.Source.Id });
            }

            // The cast requires every removed StoredProjectItem to be a ProjectFolder; any other
            // subtype makes it throw.
            var objectsToClear = CollectObjectsToClear((ProjectFolder) project);
            StartObjectsClearingTask(project.StorageItem.Id, objectsToClear);
        }

        /// <summary>
        /// The token is passed both as task state and as the task's cancellation token, so a cancel
        /// before the task starts skips the work entirely. The continuation, bound to the same
        /// token, drops the dictionary entry once clearing finishes.
        /// </summary>
        private void StartObjectsClearingTask(Guid projectId, Dictionary<Guid, HashSet<Guid>> objects)
        {
            var cancellationTokenSource = new CancellationTokenSource();
            _filesClearingTaskCancellations.TryAdd(projectId, cancellationTokenSource);
            var ct = cancellationTokenSource.Token;
            Task.Factory
                .StartNew(arg => ClearObjectsCore(objects, (CancellationToken) arg), ct, ct)
                .ContinueWith(arg =>
                {
                    CancellationTokenSource cts;
                    _filesClearingTaskCancellations.TryRemove(projectId, out cts);
                }, ct);
        }

        /// <summary>
        /// Cancellation is checked once for each file object; on cancel, the loop stops, but ids
        /// gathered so far are still queued. For {F1:{a,b}, F2:{c}} cancelled after F1, the queue
        /// gets [a,b] and F2 keeps its actual file id.
        /// </summary>
        private void ClearObjectsCore(Dictionary<Guid, HashSet<Guid>> objectsToClear, CancellationToken ct)
        {
            var idsToClean = new List<Guid>();
            foreach (var kvp in objectsToClear)
            {
                if (ct.IsCancellationRequested)
                {
                    break;
                }

                _fileStorage.ClearActualFileId(kvp.Key);
                idsToClean.AddRange(kvp.Value);
            }

            // The size condition accepts every size, so each collected file id is eligible for
            // cleanup.
            _localCacheCleanQueue.Enqueue(new CleanOperationItem(idsToClean, new FileSizeCondition(size => true), true));
        }

        public ProjectItem GetItemByName(string name)
        {
            return _children[name];
        }

        public string GetChildName(ProjectItem projectItem)
        {
            return _children.GetName(projectItem);
        }

        public void InvalidateName(ProjectItem projectItem, bool ignoreOpenedHandle)
        {
            _children.InvalidateName(projectItem, ignoreOpenedHandle);
        }

        /// <summary>
        /// Children added through this path always notify with the User trigger.
        /// </summary>
        public void AddChild(ProjectItem child)
        {
            _children.Add(child, NotificationTrigger.User);
        }

        public void RemoveChild(ProjectItem child)
        {
            _children.Remove(child);
        }

        public void HideChild(ProjectItem child)
        {
            _children.Hide(child);
        }

        /// <summary>
        /// Drops the item and loads its id again. The callback re-adds it through AddProject, which
        /// also cancels any pending clearing for that id.
        /// </summary>
        public void ReloadSecretItem(SecretItem secretItem)
        {
            _children.Remove(secretItem);
            _objectsLoader.Load(new[] { secretItem.StorageItem.Id }, loaded =>
            {
                foreach (var o in loaded)
                {
                    AddProject(o.Source, NotificationTrigger.User);
                }
            });
        }


        /// <summary>
        /// Only edits the setting; children are removed in Notify(key, value) when the setting
        /// reports the change, not here.
        /// </summary>
        public void Unmount(IEnumerable<Guid> ids)
        {
            _mountedItems.Remove(ids);
        }

        public void OnListed()
        {
        }

        public bool CanUnmount(IEnumerable<Guid> ids)
        {
            return _mountedItems.CanRemove(ids);
        }

        public override void Move(string newName, IFolderItem oldParent, IFolderItem newParent)
        {
            throw new NotSupportedException();
        }

        public override void Rename(string newTitle)
        {
            throw new NotSupportedException();
        }

        public override void Delete()
        {
            throw new NotSupportedException();
        }

        public override void ReplaceWith(ProjectItem item)
        {
            throw new NotSupportedException();
        }

        public override GroupOperationResult.FileOperationResult Revert(bool forcibly)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Download, the timestamp setters and the group operations below do nothing; the group
        /// operations return empty results. The root therefore accepts these calls as having no
        /// work, while structural changes such as Move or Delete throw.
        /// </summary>
        public override void Download()
        {
        }

        public override void SetIsHidden(bool value)
        {
            throw new NotSupportedException();
        }

        public override GroupOperationResult.FileOperationResult Discard(bool forcibly)
        {
            return new GroupOperationResult.FileOperationResult();
        }

        public override void SetCreationTime(DateTime creation)
        {
        }

        public override void SetLastAccessTime(DateTime accessed)
        {
        }

        public override void SetLastWriteTime(DateTime modifed)
        {
        }

        public override GroupOperationResult.FileOperationResult GetLatestVersion(bool forcibly)
        {
            return new GroupOperationResult.FileOperationResult();
        }

        public override GroupOperationResult.FileOperationResult GetVersionByFileId(Guid fileId, bool forcibly)
        {
            return new GroupOperationResult.FileOperationResult();
        }

        public override GroupOperationResult.FileOperationResult GetVersionBySnapshotDateTime(DateTime snapshotCreatedDateTime, bool forcibly)
        {
            return new GroupOperationResult.FileOperationResult();
        }

        /// <summary>
        /// Ignores which ids changed and the notification type: every call rescans all children and
        /// removes each one flagged deleted.
        /// </summary>
        public void Notify(IEnumerable<Guid> ids, NotificationType notificationType)
        {
            foreach (var item in Children.Where(x => (x is StoredProjectItem) && ((StoredProjectItem) x).IsDeleted).ToList())
            {
                RemoveProject((StoredProjectItem)item);
            }
        }

        /// <summary>
        /// Builds a map from each synchronized file object id to the file ids of its actual and
        /// previous snapshots. For a Done file X with actual {f1} and previous snapshots {f1} and
        /// {f2}, the result is X:{f1,f2}, because the HashSet drops duplicates.
        /// </summary>
        private static Dictionary<Guid, HashSet<Guid>> CollectObjectsToClear(ProjectFolder projectFolder)
        {
            var objectsToClear = new Dictionary<Guid, HashSet<Guid>>();
            CollectObjectsToClearRecursive(projectFolder, objectsToClear);
            return objectsToClear;
        }

        private static void CollectObjectsToClearRecursive(ProjectItem storedItem,
            Dictionary<Guid, HashSet<Guid>> objectsToClear)
        {
            var projectFile = storedItem as ProjectFile;
            // Only files whose synchronization is Done are collected; other files are skipped, and
            // items that are neither files nor folders add nothing.
            if (projectFile != null && projectFile.StorageItem.SynchronizationState == SynchronizationState.Done)
            {
                if (!objectsToClear.ContainsKey(projectFile.StorageItem.Id))
                {
                    objectsToClear.Add(projectFile.StorageItem.Id, new HashSet<Guid>());
                }

                objectsToClear[projectFile.StorageItem.Id].UnionWith(
                    projectFile.StorageItem.ActualFileSnapshot.Files.Select(f => f.Id));
                objectsToClear[projectFile.StorageItem.Id].UnionWith(
                  projectFile.StorageItem.PreviousFileSnapshots.SelectMany(s => s.Files).Select(f => f.Id));
                return;
            }

            var projectFolder = storedItem as ProjectFolder;
            if (projectFolder != null)
            {
                foreach (var subItem in projectFolder.Children)
                {
                    CollectObjectsToClearRecursive(subItem, objectsToClear);
                }
            }
        }

        private ProjectFolder CreateProjectFolder(IObject obj)
        {
            return new ProjectFolder(obj, _repository, _fileStorage, _storage, _objectsLoader, _commitQueue, _loadedWatchdog,_itemStateChangedNotifier,
                _tempFileStorage, _downloadQueue,_typeFilter, _settings);
        }

        /// <summary>
        /// Reacts only to the mounted-list key and ignores a null value. With children {A,B}, {C}
        /// still loading and a new value {B,C,D}, priorIds is {A,B,C}, D is loaded and A is
        /// removed.
        /// </summary>
        public void Notify(string key, ISettingValue settingValue)
        {
            if (key != _mountedItems.Key || settingValue == null)
            {
                return;
            }
            var ids = GuidListSettings.Parse(settingValue).ToList();
            var priorIds = new HashSet<Guid>(_children.All().OfType<StoredProjectItem>().Select(x => x.StorageItem.Id).Union(_idsToMount));
            var idsToLoad = ids.Except(priorIds).ToList();
            var idsToRemove = priorIds.Except(ids).ToList();

            if (idsToRemove.Any())
            {
                foreach (var item in Children.OfType<StoredProjectItem>().Where(x => idsToRemove.Contains(x.StorageItem.Id)).ToList())
                {
                    RemoveProject(item);
                }
            }

            if (idsToLoad.Any())
            {
                // The new ids are marked as loading before Load is called, so the callback's
                // Except can remove them even if the loader completes synchronously.
                _idsToMount = _idsToMount.Union(idsToLoad).ToList();
                _objectsLoader.Load(idsToLoad, loaded =>
                {
                    foreach (var o in loaded)
                    {
                        AddProject(o.Source, NotificationTrigger.User);
                    }
                    _idsToMount = _idsToMount.Except(idsToLoad).ToList();
                });
            }
        }
    }
}
