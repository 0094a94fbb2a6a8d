/*
 * Keeps one drive folder in step with its Pilot object: the object's children that pass the type
 * filter become child items, built as folders, files or hidden items depending on the object, and
 * those that leave the object are removed and disposed. Loading is asynchronous, so ReloadChildren
 * asks the objects loader and OnChildrenLoaded adds what arrives later, skipping ids already
 * present. Two collections are kept together: _children holds every item by name, temporary files
 * included, and _storedChildren indexes the stored ones by object id, which is what reloads
 * compare against. Folder-wide operations fan out to a snapshot of the children and join their
 * results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VirtualFileSystem.GroupOperations;
using Welletec.Pilot.VirtualFileSystem.Queues;
using Welletec.Pilot.VirtualFileSystem.Settings;

namespace Welletec.Pilot.VirtualFileSystem.ProjectItems
{
    /// <summary>
    /// A project or project folder on the drive. Its children are its objects of the drive's types
    /// (folders, files, other objects kept as hidden secret items) and its temporary files; they
    /// are loaded when the folder is made and again when its object changes.
    /// </summary>
    public class ProjectFolder : StoredProjectItem, IFolderItem
    {
        private readonly IObjectsLoader _objectsLoader;

        private readonly ICommitQueue _commitQueue;

        private readonly ILoadedWatchdog _loadedWatchdog;

        private readonly ITempFileStorage _tempFileStorage;

        private readonly IDownloadQueue _downloadQueue;

        private readonly ITypeFilter _typeFilter;

        /// <summary>
        /// Holds every child by its name, stored and temporary alike; name lookups and renames are
        /// resolved here, not in _storedChildren.
        /// </summary>
        private readonly ProjectItemCollection _children = new ProjectItemCollection(new AddIndexStrategy());

        /// <summary>
        /// Stored children by object id, shown or hidden.
        /// </summary>
        private readonly Dictionary<Guid, StoredProjectItem> _storedChildren = new Dictionary<Guid, StoredProjectItem>();

        /// <summary>
        /// Set only by OnListed and never cleared; the folder only exposes it through WasListed.
        /// </summary>
        private bool _wasListed;

        public ProjectFolder(IObject storageItem, IVDriveProjectionsRepository repository, IFileStorage fileStorage,
            IObjectsLoader objectsLoader, ICommitQueue commitQueue, ILoadedWatchdog loadedWatchdog,
            IProjectItemStateChangedNotifier itemStateChangedNotifier, ITempFileStorage tempFileStorage,
            IDownloadQueue downloadQueue, ITypeFilter typeFilter, IStorageSettings settings,
            IContextThreadDispatcher storageDispatcher)
            : base(storageItem, repository, itemStateChangedNotifier, settings, fileStorage, storageDispatcher)
        {
            _objectsLoader = objectsLoader;
            _commitQueue = commitQueue;
            _loadedWatchdog = loadedWatchdog;
            _tempFileStorage = tempFileStorage;
            _downloadQueue = downloadQueue;
            _typeFilter = typeFilter;

            // Temporary files already kept for this folder join before any stored child, with
            // notifications suppressed since the folder is still being built.
            foreach (var tempFile in tempFileStorage.GetTempFiles(this))
            {
                tempFile.Parent = this;
                _children.Add(tempFile, NotificationTrigger.Loading, NotificationMode.Suppress);
            }
            // The repository gets this folder as subscriber for its own object id; Dispose removes
            // the same subscription.
            repository.Subscribe(new[] { storageItem.Id }, this);
            ReloadChildren(NotificationTrigger.Loading);
        }

        public bool IsRoot => false;

        public override bool IsDirectory => true;

        public override bool IsProject => Parent?.IsRoot == true;

        public override bool IsMountable => true;

        public bool WasListed => _wasListed;

        /// <summary>
        /// A copy, so callers may add or remove children while walking it without breaking the
        /// enumeration.
        /// </summary>
        public IEnumerable<ProjectItem> Children => _children.All().ToList();

        public bool IsEmpty => !_children.All().Any();

        /// <summary>
        /// All three times come from the object's creation time; the setters below ignore whatever
        /// the file system asks to set.
        /// </summary>
        public override DateTime LastAccessTime => StorageItem.Created;

        public override DateTime LastWriteTime => StorageItem.Created;

        public override DateTime CreationTime => StorageItem.Created;

        public void OnListed()
        {
            _wasListed = true;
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

        public void AddChild(ProjectItem child, NotificationMode notificationMode)
        {
            // Registering the id here keeps a later reload from loading the same object a second
            // time, for example a file just created through the controller.
            if (child is StoredProjectItem stored)
                _storedChildren[stored.StorageItem.Id] = stored;
            _children.Add(child, NotificationTrigger.Update, notificationMode);
            InvalidateState(NotificationTrigger.Update);
        }

        public void RemoveChild(ProjectItem child, NotificationMode notificationMode)
        {
            if (child is StoredProjectItem stored)
                _storedChildren.Remove(stored.StorageItem.Id);
            _children.Remove(child, notificationMode);
            InvalidateState(NotificationTrigger.Update);
        }

        /// <summary>
        /// A hidden child stays in _storedChildren, so reloads still count its id as present and do
        /// not load it again.
        /// </summary>
        public void HideChild(ProjectItem child, NotificationMode notificationMode)
        {
            _children.Hide(child, notificationMode);
            InvalidateState(NotificationTrigger.Update);
        }

        public void OnChildClosed(ProjectItem projectItem)
        {
            _children.OnClosed(projectItem);
        }

        /// <summary>
        /// The secret item leaves, and its object is loaded again, maybe as a folder or a file now.
        /// </summary>
        public void ReloadSecretItem(SecretItem secretItem)
        {
            // Removing it also drops its id from _storedChildren, so the reload below sees the id
            // as new and loads it again, and CreateChild may then build a folder or file for it.
            RemoveChild(secretItem, NotificationMode.Notify);
            secretItem.Dispose();
            ReloadChildren(NotificationTrigger.Update);
        }

        public bool CanUnmount(IEnumerable<Guid> ids)
        {
            // Only a project, whose parent is the root, can be unmounted, and the root decides;
            // any deeper folder answers false and Unmount does nothing.
            return IsProject && Parent.CanUnmount(ids);
        }

        public void Unmount(IEnumerable<Guid> ids)
        {
            if (IsProject)
                Parent.Unmount(ids);
        }

        /// <summary>
        /// After the base reacts to the object's change, the child list is compared with the
        /// object's children again.
        /// </summary>
        protected override void Invalidate()
        {
            base.Invalidate();
            ReloadChildren(NotificationTrigger.Update);
        }

        /// <summary>
        /// New children of the drive's types are loaded (asynchronously), children gone from the
        /// object are removed.
        /// </summary>
        private void ReloadChildren(NotificationTrigger trigger)
        {
            // Example: with stored ids {A, B} and matching children {B, C}, A is removed and
            // disposed now and C is loaded; B is left alone.
            var actualIds = StorageItem.Children.Where(x => _typeFilter.Matches(x.TypeId)).Select(x => x.ObjectId).ToList();
            var newIds = actualIds.Except(_storedChildren.Keys).ToList();
            // The keys are copied with ToList because RemoveChild deletes from _storedChildren,
            // and changing a dictionary while enumerating its keys throws.
            foreach (var removedId in _storedChildren.Keys.Except(actualIds).ToList())
            {
                var removed = _storedChildren[removedId];
                RemoveChild(removed, NotificationMode.Notify);
                removed.Dispose();
            }
            // The trigger is captured in the callback, so items from the constructor's load still
            // report Loading when they arrive.
            if (newIds.Any())
                _objectsLoader.Load(newIds, loaded => OnChildrenLoaded(loaded, trigger));
        }

        private void OnChildrenLoaded(IEnumerable<IObject> loaded, NotificationTrigger trigger)
        {
            var added = false;
            // Several loads of one id may finish; the first makes the item.
            foreach (var obj in loaded.Where(x => !_storedChildren.ContainsKey(x.Id)))
            {
                // The item is built from the repository's object for that id rather than from the
                // loaded instance.
                var child = CreateChild(_repository.GetObject(obj.Id));
                child.Parent = this;
                _storedChildren[obj.Id] = child;
                _children.Add(child, trigger, NotificationMode.Notify);
                _loadedWatchdog.OnItemLoaded(obj.Id);
                // A file left waiting for commit (by a session before) is queued again, its write
                // activity marked before, as for a file made on the drive.
                if (child is ProjectFile file && _fileStorage.IsAwaitingForCommit(obj.Id))
                {
                    file.OnWriteActivity();
                    _commitQueue.Enqueue(file);
                }
                added = true;
            }
            // State is recalculated once for the whole batch, and only when something was added.
            if (added)
                InvalidateState(trigger);
        }

        private StoredProjectItem CreateChild(IObject obj)
        {
            // The checks run in this order, so an object answering both would become a folder.
            if (obj.IsProjectFolder())
                return new ProjectFolder(obj, _repository, _fileStorage, _objectsLoader, _commitQueue, _loadedWatchdog,
                    _itemStateChangedNotifier, _tempFileStorage, _downloadQueue, _typeFilter, _settings, _storageDispatcher);
            if (obj.IsProjectFile())
                return new ProjectFile(obj, _repository, _fileStorage, _commitQueue, _downloadQueue, _itemStateChangedNotifier, _settings, _storageDispatcher);
            // Other objects keep their name taken but are never shown.
            return new SecretItem(obj, _repository, _itemStateChangedNotifier, _settings, _fileStorage, _storageDispatcher);
        }

        /// <summary>
        /// The folder shows the states its files have (edited, not sent, conflicted, ...) joined.
        /// </summary>
        protected override ProjectFileState CalculateChildrenState()
        {
            var state = ProjectFileState.None;
            // Temporary files are left out. Each child adds its own flags and, through
            // ChildrenState, those of everything under it; for example a child with flags X and a
            // subfolder whose file has Y give this folder X|Y.
            foreach (var child in _children.All().Where(x => !(x is TempFile)))
                state |= child.State | child.ChildrenState;
            return state;
        }

        public override void ReplaceWith(ProjectItem item)
        {
            throw new NotSupportedException();
        }

        public override FileOperationResult Revert(bool forcibly)
        {
            // Revert, Discard, GetLatestVersion and GetVersionBySnapshotDateTime all fan out
            // through ProcessChildren with the same forcibly flag.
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

        public override FileOperationResult GetVersionByFileId(Guid fileId, bool forcibly)
        {
            return new FileOperationResult();
        }

        public override FileOperationResult GetVersionBySnapshotDateTime(DateTime snapshotCreatedDateTime, bool forcibly)
        {
            return ProcessChildren((item, f) => item.GetVersionBySnapshotDateTime(snapshotCreatedDateTime, f), forcibly);
        }

        private FileOperationResult ProcessChildren(Func<ProjectItem, bool, FileOperationResult> action, bool forcibly)
        {
            var result = new FileOperationResult();
            // Children is a snapshot, so an action that changes the child list does not break the
            // loop; each child's result is joined into the one returned.
            foreach (var child in Children)
                result.JoinWith(action(child, forcibly));
            return result;
        }

        public override void Download()
        {
            // Each child downloads itself, so a subfolder passes the call on to its own children.
            foreach (var child in Children)
                child.Download();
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

        public override void NotifyChanged(NotificationTrigger trigger)
        {
            _itemStateChangedNotifier.DirectoryStateChanged(StorageItem.Id, FullPath, State, trigger, Shown);
        }

        public override void NotifyAdded(NotificationTrigger trigger)
        {
            _itemStateChangedNotifier.DirectoryAdded(StorageItem.Id, FullPath, State, trigger, Shown);
        }

        public override void NotifyRemoved(NotificationTrigger trigger)
        {
            _itemStateChangedNotifier.DirectoryRemoved(StorageItem.Id, FullPath, trigger, Shown);
        }

        public override void Dispose()
        {
            // The subscription is removed first, then every stored child, hidden ones included,
            // and only then the base.
            _repository.Unsubscribe(new[] { StorageItem.Id }, this);
            foreach (var child in _storedChildren.Values)
                child.Dispose();
            base.Dispose();
        }
    }
}
