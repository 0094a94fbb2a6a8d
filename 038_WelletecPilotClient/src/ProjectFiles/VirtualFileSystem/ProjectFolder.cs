/*
 * Represents a project folder whose children are kept in a ProjectItemCollection that resolves
 * name clashes. Children are reconciled with the storage item's child ids: new ids are handed to
 * the objects loader with OnChildrenLoaded as callback, which builds a folder, file or SecretItem
 * for each object, and ids no longer present are removed. Temp files read from the temp file
 * storage are attached in the constructor alongside stored children. Batch operations are fanned
 * out to every child and their unresolved items merged, and the folder's state is aggregated from
 * the states of its non-temp children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.ProjectFiles.Queues;
using Welletec.Pilot.Client.ProjectFiles.Tools;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Core;
using Welletec.Pilot.LocalStorage;
using FileOperationResult = Welletec.Pilot.Client.ProjectFiles.Tools.GroupOperationResult.FileOperationResult;

namespace Welletec.Pilot.Client.ProjectFiles.VirtualFileSystem
{
    public class ProjectFolder : StoredProjectItem, IFolderItem, IItem
    {
        /// <summary>
        /// These dependencies are kept mainly to pass into the child folders and files built in
        /// AddChildObject.
        /// </summary>
        private readonly IFileStorage _fileStorage;
        private readonly IObjectsLoader _objectsLoader;
        private readonly ICommitQueue _commitQueue;
        private readonly IAwaitingForRestore _awaitingForRestore;
        private readonly IShellHelper _shellHelper;
        private readonly ITempFileStorage _tempFileStorage;
        private readonly IDownloadQueue _downloadQueue;
        private readonly ProjectItemCollection _children;
        /// <summary>
        /// Told about every child id added, whatever its type.
        /// </summary>
        private readonly ILoadedWatchdog _loadedWatchdog;

        public ProjectFolder(IObject storageItem, IVDriveProjectionsRepository repository, IFileStorage fileStorage, IPilotStorage storage, IObjectsLoader objectsLoader, ICommitQueue commitQueue, ILoadedWatchdog loadedWatchdog, IAwaitingForRestore awaitingForRestore, IShellHelper shellHelper, ITempFileStorage tempFileStorage, IDownloadQueue downloadQueue)
            : base(storageItem, repository, storage, shellHelper)
        {
            _fileStorage = fileStorage;
            _objectsLoader = objectsLoader;
            _commitQueue = commitQueue;
            _awaitingForRestore = awaitingForRestore;
            _shellHelper = shellHelper;
            _tempFileStorage = tempFileStorage;
            _downloadQueue = downloadQueue;
            _loadedWatchdog = loadedWatchdog;
            // Must exist before ReloadChildren, which reads its ids.
            _children = new ProjectItemCollection(new ConflictedNameStrategy());
            ReloadChildren();

            // Temp files live only on disk, not in storage, so they are read back and parented to
            // this folder here.
            IEnumerable<TempFile> tempFiles = tempFileStorage.GetTempFiles(this);
            foreach (var tempFile in tempFiles)
            {
                tempFile.Parent = this;
                _children.Add(tempFile);
            }

            repository.Subscribe(new[] { storageItem.Id }, this);
            Initialized();
        }

        public bool IsRoot { get { return false; } }
        public override bool IsDirectory { get { return true; } }
 
        public void OnChildClosed(ProjectItem projectItem)
        {
            _children.OnClosed(projectItem);
        }

        public IEnumerable<ProjectItem> Children { get { return _children.All(); } }
        /// <summary>
        /// Counts temp files too, since Children returns every item in the collection.
        /// </summary>
        public bool IsEmpty { get { return !Children.Any(); } }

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
        /// Each change to the children recomputes state because the folder's state is derived from
        /// them.
        /// </summary>
        public void AddChild(ProjectItem child)
        {
            _children.Add(child);
            InvalidateState();
        }

        public void RemoveChild(ProjectItem child)
        {
            _children.Remove(child);
            InvalidateState();
        }

        public void HideChild(ProjectItem child)
        {
            _children.Hide(child);
            InvalidateState();
        }

        /// <summary>
        /// Content replacement applies only to files.
        /// </summary>
        public override void ReplaceWith(ProjectItem item)
        {
            throw new NotSupportedException();
        }

        public override FileOperationResult Revert(bool forcibly)
        {
            return ProcessChildren((item, f) => item.Revert(f), forcibly);
        }

        public override FileOperationResult Discard(bool forcibly)
        {
            return ProcessChildren((item, f) => item.Discard(f), forcibly);
        }

        public override FileOperationResult GetLatestVersion(bool forcibly)
        {
            return ProcessChildren((item, f) => item.GetLatestVersion(f), forcibly);
        }

        /// <summary>
        /// Runs the action on every child even after one is unresolved, merging all unresolved
        /// items; with none, the result is empty.
        /// </summary>
        private FileOperationResult ProcessChildren(Func<ProjectItem, bool, FileOperationResult> action, bool forcibly)
        {
            var result = new FileOperationResult();
            foreach (var item in Children)
            {
                var childResult = action(item, forcibly);
                if (childResult.HasUnresolved)
                {
                    result.AddUnresolved(childResult.Unresolved);
                }
            }
            return result;
        }

        /// <summary>
        /// Recurses: child folders pass the call on to their own children.
        /// </summary>
        public override void Download()
        {
            foreach (var child in Children)
            {
                child.Download();
            }
        }

        /// <summary>
        /// Folders have no file versions and return null rather than a result.
        /// </summary>
        public override FileOperationResult GetVersionByFileId(Guid fileId, bool forcibly)
        {
            return null;
        }

        /// <summary>
        /// All times come from the object's creation date and the setters ignore their input.
        /// </summary>
        public override DateTime LastAccessTime { get { return StorageItem.Created; } }
        public override DateTime LastWriteTime { get { return StorageItem.Created; } }
        public override DateTime CreationTime { get { return StorageItem.Created; } }
        public override void SetCreationTime(DateTime creation) { }
        public override void SetLastAccessTime(DateTime accessed) { }
        public override void SetLastWriteTime(DateTime modifed) { }

        /// <summary>
        /// Diffs collection ids against the storage item's filtered child ids; e.g. old {A, B} and
        /// actual {B, C} loads C and removes A.
        /// </summary>
        public void ReloadChildren()
        {
            List<Guid> oldIds = _children.GetIds().ToList();
            var filter = new PilotStorageTypeFilter(() => _repository);
            List<Guid> actualIds = StorageItem.Children.Filter(filter).ToList();

            // Both lists are materialized before the collection is changed.
            IEnumerable<Guid> newIds = actualIds.Except(oldIds).ToList();
            List<Guid> deletedIds = oldIds.Except(actualIds).ToList();

            if (newIds.Any())
            {
                _objectsLoader.Load(newIds, OnChildrenLoaded);
            }
            if (deletedIds.Any())
            {
                deletedIds.ForEach(x => _children.Remove(x));
            }
        }

        /// <summary>
        /// After removal the secret item's id is absent from the old ids, so if storage still lists
        /// it, ReloadChildren loads it anew and AddChildObject picks its type again.
        /// </summary>
        public void ReloadSecretItem(SecretItem secretItem)
        {
            _children.Remove(secretItem);
            ReloadChildren();
        }

        /// <summary>
        /// Temp items are ignored; any modified child returns Modifed at once, otherwise
        /// AwaitingForCommit, Outdated, then None only when every counted child is None (true for
        /// zero children, 0 == 0); e.g. None, None, Empty gives Empty.
        /// </summary>
        protected override ProjectFileState CalculateState()
        {
            int awaitingForCommitCount = 0, outdatedCount = 0, noneCount = 0;
            SynchronizationState synchState = StorageItem.SynchronizationState;

            var children = Children;
            var listOfFileItems = children.Where(x => !x.IsTempItem).ToList();
            foreach (ProjectItem child in listOfFileItems)
            {
                if (child.State == ProjectFileState.Modifed)
                {
                    return ProjectFileState.Modifed;
                }
                if (child.State == ProjectFileState.AwaitingForCommit)
                {
                    awaitingForCommitCount++;
                }
                if (child.State == ProjectFileState.Outdated)
                {
                    outdatedCount++;
                }
                if (child.State == ProjectFileState.None)
                {
                    noneCount++;
                }
            }
            if (awaitingForCommitCount > 0)
            {
                return ProjectFileState.AwaitingForCommit;
            }

            // The folder's own server-edited sync state also reports AwaitingForCommit.
            if (synchState == SynchronizationState.ServerEdited)
            {
                return ProjectFileState.AwaitingForCommit;
            }

            if (outdatedCount > 0)
            {
                return ProjectFileState.Outdated;
            }
            if (noneCount == listOfFileItems.Count)
            {
                return ProjectFileState.None;
            }
            return ProjectFileState.Empty;
        }

        protected override void Invalidate()
        {
            base.Invalidate();
            // Invalidation also reconciles children with storage.
            ReloadChildren();
        }

        /// <summary>
        /// Objects whose id is already in the collection are skipped, and state is recomputed only
        /// when something was added.
        /// </summary>
        private void OnChildrenLoaded(IEnumerable<IObject> loadedChildren)
        {
            var processed = loadedChildren.Where(x => !_children.ContainsId(x.Id)).ToList();
            foreach (IObject child in processed)
            {
                AddChildObject(child);
            }

            if (processed.Any())
            {
                InvalidateState();
            }
        }

        /// <summary>
        /// Picks the item type from the object's type; a new ProjectFolder reconciles its own
        /// children in its constructor, so loading continues down the tree.
        /// </summary>
        private void AddChildObject(IObject obj)
        {
            if (obj.Type.IsProjectFolder())
            {
                var folder = new ProjectFolder(obj, _repository, _fileStorage, _storage, _objectsLoader, _commitQueue, _loadedWatchdog, _awaitingForRestore, _shellHelper, _tempFileStorage, _downloadQueue) { Parent = this };
                _children.Add(folder);
                _loadedWatchdog.OnItemLoaded(obj.Id);
            }
            else if (obj.Type.IsProjectFile())
            {
                var added = new ProjectFile(obj, _repository, _fileStorage, _storage, _shellHelper, _downloadQueue) { Parent = this };
                _children.Add(added);
                _loadedWatchdog.OnItemLoaded(obj.Id);

                // A file the repository lists as awaiting commit is put back into the commit queue
                // after being added.
                if (_repository.GetAllAwaitingForCommit().Contains(obj.Id))
                {
                    _commitQueue.Enqueue(added);
                }
                if (_repository.GetAllAwaitingForRestore().Contains(obj.Id))
                {
                    _awaitingForRestore.DeleteOutdated(added);
                }
            }
            else
            {
                // Objects that are neither project folders nor project files become SecretItem
                // children.
                var secretItem = new SecretItem(obj, _repository, _storage, _shellHelper) { Parent = this };
                _children.Add(secretItem);
                _loadedWatchdog.OnItemLoaded(obj.Id);
            }
        }
    }
}
