/*
 * Builds the read-only top folder whose children are the mounted projects, kept in step with a
 * settings list of mounted ids. The constructor subscribes to that setting and loads its ids. Each
 * loaded object becomes a ProjectFolder through AddProject, sharing this root's repository,
 * storage, queues and one type filter. Settings changes are diffed against the current and pending
 * children to mount or remove projects. Object notifications remove any child found deleted or in
 * the recycle bin, and a removal also drops its id from the mounted setting. While a load is in
 * flight, its ids sit in `_idsToMount` so a settings change does not request them again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VirtualFileSystem.GroupOperations;
using Welletec.Pilot.VirtualFileSystem.Queues;
using Welletec.Pilot.VirtualFileSystem.Settings;

namespace Welletec.Pilot.VirtualFileSystem.ProjectItems
{
    public abstract class RootFolder : ProjectItem, IFolderItem, IObjectsListener, ISettingsListener
    {
        /// <summary>
        /// Holds the mounted project folders and any hidden secret items; name lookup, hiding and
        /// close tracking all go through this collection.
        /// </summary>
        protected readonly ProjectItemCollection _children = new ProjectItemCollection(new AddIndexStrategy());

        protected readonly IVDriveProjectionsRepository _repository;

        private readonly IGuidListSettings _mountedItems;

        private readonly IFileStorage _fileStorage;

        private readonly IObjectsLoader _objectsLoader;

        private readonly ICommitQueue _commitQueue;

        private readonly ITempFileStorage _tempFileStorage;

        private readonly IDownloadQueue _downloadQueue;

        private readonly ILoadedWatchdog _loadedWatchdog;

        private readonly ITypeFilter _typeFilter;

        /// <summary>
        /// Ids whose load was requested but whose callback has not yet run. The settings handler
        /// counts them as current, so they are not loaded a second time.
        /// </summary>
        private List<Guid> _idsToMount = new List<Guid>();

        public RootFolder(IVDriveProjectionsRepository repository, IGuidListSettings mountedItems, IFileStorage fileStorage,
            IObjectsLoader objectsLoader, ICommitQueue commitQueue, IProjectItemStateChangedNotifier itemStateChangedNotifier,
            ILoadedWatchdog loadedWatchdog, ITempFileStorage tempFileStorage, IDownloadQueue downloadQueue, IStorageSettings settings,
            IContextThreadDispatcher storageDispatcher) : base(itemStateChangedNotifier, settings, storageDispatcher)
        {
            _repository = repository;
            _mountedItems = mountedItems;
            _mountedItems.Subscribe(this);
            _fileStorage = fileStorage;
            _objectsLoader = objectsLoader;
            _commitQueue = commitQueue;
            _tempFileStorage = tempFileStorage;
            _downloadQueue = downloadQueue;
            _loadedWatchdog = loadedWatchdog;
            _typeFilter = new PilotStorageTypeFilter(_repository, storageDispatcher);

            ReloadMountedItems();
        }

        /// <summary>
        /// Replaces the pending list with every id in the setting, subscribes to them, and loads
        /// them. The callback adds each loaded project and then removes exactly the ids of this
        /// request from the pending list. Ids that failed to load are removed too.
        /// </summary>
        private void ReloadMountedItems()
        {
            _idsToMount = _mountedItems.GetIds().ToList();
            // Keeps a reference to this request's list. If a settings change swaps `_idsToMount`
            // for a union in the meantime, the callback still subtracts only these ids.
            var requestedIds = _idsToMount;
            _repository.Subscribe(_idsToMount, this);
            _objectsLoader.Load(_idsToMount, loaded =>
            {
                foreach (var o in loaded)
                {
                    AddProject(o.Source, NotificationTrigger.Loading);
                }
                // Removed only after the loaded projects are added, so until then they still count
                // as present in the settings handler.
                _idsToMount = _idsToMount.Except(requestedIds).ToList();
            }, null);
        }

        public bool IsRoot => true;

        public void OnChildClosed(ProjectItem projectItem)
        {
            _children.OnClosed(projectItem);
        }

        /// <summary>
        /// A snapshot copy, so callers can iterate it while projects are added or removed.
        /// </summary>
        public IEnumerable<ProjectItem> Children => _children.All().ToList();

        public bool IsEmpty => !Children.Any();

        public override string GetDesiredName()
        {
            return string.Empty;
        }

        public override bool IsDirectory => true;

        public override bool IsHidden => false;

        public override bool IsReadOnly => true;

        public bool WasListed => true;

        /// <summary>
        /// The root has no stored timestamps, so it reports the current UTC time for each read.
        /// </summary>
        public override DateTime LastAccessTime => DateTime.UtcNow;

        public override DateTime LastWriteTime => DateTime.UtcNow;

        public override DateTime CreationTime => DateTime.UtcNow;

        /// <summary>
        /// The root has no storage object, so Guid.Empty stands for its id in all three
        /// notifications.
        /// </summary>
        public override void NotifyChanged(NotificationTrigger trigger)
        {
            _itemStateChangedNotifier.DirectoryStateChanged(Guid.Empty, FullPath, State, trigger, Shown);
        }

        public override void NotifyAdded(NotificationTrigger trigger)
        {
            _itemStateChangedNotifier.DirectoryAdded(Guid.Empty, FullPath, State, trigger, Shown);
        }

        public override void NotifyRemoved(NotificationTrigger trigger)
        {
            _itemStateChangedNotifier.DirectoryRemoved(Guid.Empty, FullPath, trigger, Shown);
        }

        /// <summary>
        /// Wraps the repository's object for this id, not the loaded INObject itself, in a
        /// ProjectFolder. It subscribes to the id so deletion notifications reach Notify. The
        /// parent is set before the folder is added, and the watchdog is told only after the folder
        /// is in the collection.
        /// </summary>
        protected virtual void AddProject(INObject obj, NotificationTrigger trigger)
        {
            var projectFolder = CreateProjectFolder(_repository.GetObject(obj.Id));
            _repository.Subscribe(new[] { obj.Id }, this);
            projectFolder.Parent = this;
            _children.Add(projectFolder, trigger, NotificationMode.Notify);
            _loadedWatchdog.OnItemLoaded(projectFolder.StorageItem.Id);
        }

        /// <summary>
        /// Unsubscribes from the project, removes it from the collection, and drops its source id
        /// from the mounted setting if present. It then disposes the project, so the caller must
        /// not use it afterwards.
        /// </summary>
        private void RemoveProject(StoredProjectItem project)
        {
            _repository.Unsubscribe(new [] { project.StorageItem.Id }, this);
            _children.Remove(project, NotificationMode.Notify);
            if (_mountedItems.GetIds().Contains(project.StorageItem.Source.Id))
            {
                _mountedItems.Remove(new[] { project.StorageItem.Source.Id });
            }
            project.Dispose();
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
            _children.Add(child, NotificationTrigger.Update, notificationMode);
        }

        public void RemoveChild(ProjectItem child, NotificationMode notificationMode)
        {
            _children.Remove(child, notificationMode);
        }

        public void HideChild (ProjectItem child, NotificationMode notificationMode)
        {
            _children.Hide(child, notificationMode);
        }

        /// <summary>
        /// Removes the secret item first, then loads its id again. Whatever comes back is added as
        /// a fresh project with an Update trigger, so the visible children reflect the object's new
        /// state.
        /// </summary>
        public void ReloadSecretItem(SecretItem secretItem)
        {
            _children.Remove(secretItem, NotificationMode.Notify);
            _objectsLoader.Load(new [] { secretItem.StorageItem.Id }, loaded =>
            {
                foreach (var o in loaded)
                {
                    AddProject(o.Source, NotificationTrigger.Update);
                }
            }, null);
        }

        /// <summary>
        /// Only edits the mounted setting. The actual removal of children happens when the
        /// setting's change arrives through the settings Notify.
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

        /// <summary>
        /// The root cannot be moved, renamed, deleted, replaced, reverted or hidden. These throw,
        /// while the version and discard calls succeed with an empty result and the time setters do
        /// nothing.
        /// </summary>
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

        public override FileOperationResult Revert(bool forcibly)
        {
            throw new NotSupportedException();
        }

        public override void Download()
        {
        }

        public override void SetIsHidden(bool value)
        {
            throw new NotSupportedException();
        }

        public override FileOperationResult Discard(bool forcibly)
        {
            return new FileOperationResult();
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

        public override FileOperationResult GetLatestVersion(bool forcibly)
        {
            return new FileOperationResult();
        }

        public override FileOperationResult GetVersionByFileId(Guid fileId, bool forcibly)
        {
            return new FileOperationResult();
        }

        public override FileOperationResult GetVersionBySnapshotDateTime(DateTime snapshotCreatedDateTime, bool forcibly)
        {
            return new FileOperationResult();
        }

        /// <summary>
        /// The changed ids and notification type are ignored. Every child is rechecked, and each
        /// one whose object is deleted or in the recycle bin is removed.
        /// </summary>
        public void Notify(IEnumerable<Guid> ids, NotificationType notificationType)
        {
            foreach (var child in Children.Where(x => (x as StoredProjectItem)?.IsDeleted == true).ToList())
            {
                RemoveProject((StoredProjectItem)child);
            }
        }

        private ProjectFolder CreateProjectFolder(IObject obj)
        {
            return new ProjectFolder(obj, _repository, _fileStorage, _objectsLoader, _commitQueue, _loadedWatchdog,
                _itemStateChangedNotifier, _tempFileStorage, _downloadQueue, _typeFilter, _settings, _storageDispatcher);
        }

        /// <summary>
        /// Reacts only to the mounted-items key with a value. It compares the new id list with
        /// children plus pending ids. For example, with setting {A,B}, children {A,C} and nothing
        /// pending, C is removed and B is loaded.
        /// </summary>
        public void Notify(string key, ISettingValue settingValue)
        {
            if (key != _mountedItems.Key || settingValue == null)
                return;
            var mountedIds = GuidListSettings.Parse(settingValue);

            var currentIds = new HashSet<Guid>(_children.All().OfType<StoredProjectItem>().Select(x => x.StorageItem.Id).Union(_idsToMount));

            var idsToMount = mountedIds.Except(currentIds).ToList();
            var idsToRemove = currentIds.Except(mountedIds).ToList();

            if (idsToRemove.Any())
            {
                // Children is a snapshot, so RemoveProject may change the collection during this
                // loop.
                foreach (var project in Children.OfType<StoredProjectItem>().Where(x => idsToRemove.Contains(x.StorageItem.Id)))
                    RemoveProject(project);
            }

            if (idsToMount.Any())
            {
                // The new ids are marked pending before the load starts, so another settings
                // change arriving first will not request them again.
                _idsToMount = _idsToMount.Union(idsToMount).ToList();
                _objectsLoader.Load(idsToMount, loaded =>
                {
                    foreach (var o in loaded)
                    {
                        AddProject(o.Source, NotificationTrigger.Update);
                    }
                    _idsToMount = _idsToMount.Except(idsToMount).ToList();
                }, null);
            }
        }
    }
}
