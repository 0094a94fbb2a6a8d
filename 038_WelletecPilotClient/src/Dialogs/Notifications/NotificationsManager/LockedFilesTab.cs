/*
 * Keeps a notifications tab listing files that are locked, and lets the user unlock one or all of
 * them. Search results arrive through UpdateSearchResult, which queues ids not yet being processed
 * and hands them to UpdateLocked. UpdateLocked loads the objects asynchronously, and
 * OnLoadingCompleted hides entries that are no longer locked and inserts new locked ones at the
 * top. File and directory state callbacks, lock-change messages, reconnects and tab activation all
 * lead back to a fresh search or a reload. Unlocking is enabled only while the connection is
 * online.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Dialogs.Notifications.NotificationsManager.Tabs.LockedFiles;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.Controls;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme;
using Welletec.Pilot.Client.Tools;
using Welletec.Pilot.Controls.Notifications;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.VirtualFileSystem.ProjectItems;
using Welletec.Pilot.VirtualFileSystem.Utils;
using log4net;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.VisualElements.Tools;
using System.Windows.Media;
using IEventAggregator = Welletec.Pilot.SDK.IEventAggregator;
using ConnectionStateEventArgs = Welletec.Pilot.Common.Connection.ConnectionStateEventArgs;
using Welletec.Pilot.Client.PilotStorage;
using ReconnectEventArgs = Welletec.Pilot.ThreeDStorageLinux.ClientLinux.Common.ReconnectEventArgs;

namespace Welletec.Pilot.Client.Dialogs.Notifications.NotificationsManager
{
    public partial class LockedFilesTab : NotificationsTabBase, ILockedFilesTab, IProjectItemStateListener
    {
        /// <summary>
        /// Displayed entries. New locks are inserted at index 0, so the newest stay on top.
        /// HasNotifications is true whenever this list is non-empty.
        /// </summary>
        private readonly WpfObservableRangeCollection<LockedFileViewModel> _lockedFiles;
        private readonly DelegateCommand _unlockAllCommand;
        private readonly DelegateCommand<Guid?> _unlockFileCommand;
        private readonly IProjectItemStateListener _listener;
        /// <summary>
        /// Ids whose objects have been requested but not yet processed. UpdateSearchResult adds an
        /// id before loading it, and OnLoadingCompleted removes it once it is classified, so an id
        /// is never queued twice while its load is in flight.
        /// </summary>
        private readonly ConcurrentHashSet<Guid> _currentSearchResults = new ConcurrentHashSet<Guid>();
        /// <summary>
        /// UpdateSearchResult drops any result whose search definition id differs from this value.
        /// </summary>
        private Guid _searchDefinitionId;

        public LockedFilesTab(IEventAggregator events, IContextWrapper context, IDialogService dialogService, INavigationProvider navigationProvider, 
            IPilotStorage pilotStorage, IConnectionListener connectionListener, ITrayController trayController)
            : base(events, context, dialogService, navigationProvider, pilotStorage, connectionListener, trayController)
        {
            // Both commands share CanUnlock. The per-file command ignores its argument when
            // deciding whether it can execute.
            _unlockAllCommand = new DelegateCommand(UnlockAll, CanUnlock);
            _unlockFileCommand = new DelegateCommand<Guid?>(UnlockFile, _ => CanUnlock());

            _lockedFiles = new WpfObservableRangeCollection<LockedFileViewModel>();
            
            // Connection changes flip CanUnlock, so both commands must re-query CanExecute to
            // enable or disable their buttons.
            _connectionListener.ConnectionStateChanged += OnConnectionStateChanged;
            // Before registering, the tab is wrapped in a dispatcher-based listener bound to the
            // UI thread dispatcher, filtered to files and directories. The cast below throws if
            // the storage passed in does not implement IProjectItemStateChangedNotifier.
            _listener = new ProjectItemStateListenerDispatcher(this, _dialogService.UiThreadDispatcher, ProjectItemTypeFilter.Directory | ProjectItemTypeFilter.File);
            ((IProjectItemStateChangedNotifier) pilotStorage).AddItemStateListener(_listener);

        }

        public IContextThreadDispatcher Dispatcher => _dialogService.UiThreadDispatcher;

        private void OnConnectionStateChanged(object sender, ConnectionStateEventArgs e)
        {
            _unlockAllCommand.RaiseCanExecuteChanged();
            _unlockFileCommand.RaiseCanExecuteChanged();
        }

        private bool CanUnlock()
        {
            return _connectionListener.IsOnline;
        }

        public WpfObservableRangeCollection<LockedFileViewModel> LockedFiles => _lockedFiles;

        public ICommand UnlockAllCommand => _unlockAllCommand;

        public DelegateCommand<Guid?> UnlockFileCommand => _unlockFileCommand;

        /// <summary>
        /// A lock-state change does not edit the list directly. It only schedules a new search on
        /// the UI thread, and that search decides what to add or hide.
        /// </summary>
        public void Handle(LockStateChangedEventArgs message)
        {
            _dialogService.OnUiThreadAsync(StartSearch);
        }

        public override void Dispose()
        {
            base.Dispose();
            _events.Unsubscribe(this);
        }

        public override string Name => Resources.MyLockedFilesTabName;
        public override Brush Brush => Icons.Instance.LockedFileBrush;
        public override bool HasNotifications => _lockedFiles.Any();

        /// <summary>
        /// Removes the first entry with a matching Id and raises a Remove change. An unknown id
        /// does nothing and raises no event.
        /// </summary>
        public override void HideNotification(Guid id)
        {
            var item = _lockedFiles.FirstOrDefault(x => x.Id == id);
            if (item == null)
            {
                return;
            }

            _lockedFiles.Remove(item);
            RaiseNotificationsListChanged(CollectionChangeAction.Remove);
        }

        /// <summary>
        /// A search runs only when the tab becomes active, not when it is deactivated.
        /// </summary>
        protected override void OnIsActiveChanged()
        {
            base.OnIsActiveChanged();
            if (IsActive)
            {
                StartSearch();
            }
        }

        private void UnlockAll()
        {
            UnlockFilesCore(_lockedFiles);
        }

        private void UnlockFile(Guid? lockFileItemId)
        {
            if (lockFileItemId == null)
            {
                return;
            }

            // If the id is not in the list, the array holds a single null. UnlockFilesCore filters
            // the null out, ends up with no ids and returns.
            UnlockFilesCore(new[] { _lockedFiles.FirstOrDefault(x => x.Id == lockFileItemId) });
        }

        private void UnlockFilesCore(IEnumerable<LockedFileViewModel> lockedFileViewModel)
        {
            // Null entries and entries in the Unwatchable state are skipped. For example,
            // selecting three files where one is Unwatchable yields two ids. The ids are
            // materialised before the asynchronous load starts.
            var ids = lockedFileViewModel
                .Where(x => x != null && x.State != ProjectFileState.Unwatchable)
                .Select(x => x.ObjId).ToList();
            if (!ids.Any())
            {
                return;
            }
            var loader = new ObjectsLoader(_context.GetRepository(), _connectionListener, _dialogService.UiThreadDispatcher,
                OperationPriority.Min);

            // The loaded objects are split by their mounted parent path. Objects with an empty
            // path are unlocked through the repository, and the rest through the pilot storage by
            // path.
            loader.Load(ids, lockedFileObjects =>
            {
                var filesInfo = lockedFileObjects
                    .Select(fileObject => new
                    {
                        FileId = fileObject.Id,
                        ParentPath = VirtualDrivePathsHelper.GetPathToMountedParent(fileObject,
                            _context.GetSettingsProvider())
                    })
                    .ToList();

                // An empty parent path means the file has no mounted parent in the virtual drive.
                // All such files are unlocked in one modifier and committed with a single Apply.
                var filesNotInWorkspaceToUnlock = filesInfo.Where(parentPath => !parentPath.ParentPath.Any())
                    .Select(parentPath => parentPath.FileId)
                    .ToList();
                if (filesNotInWorkspaceToUnlock.Any())
                {
                    var modifier = _repository.NewModifier(MergeChangePolicy.Intersect);
                    foreach (var id in filesNotInWorkspaceToUnlock)
                    {
                        modifier.EditObject(id).Unlock();
                    }
                    modifier.Apply();
                }

                // Paths that the pilot storage cannot resolve return null and are silently dropped
                // from the unlock request.
                var itemsPathToUnlock = filesInfo.Where(parentPath => parentPath.ParentPath.Any())
                    .Select(parentPath => parentPath.ParentPath);
                var itemsNameToUnlock = itemsPathToUnlock
                    .Select(fileParentPath => _pilotStorage.GetPathInfo(fileParentPath))
                    .Where(x => x != null)
                    .Select(pathInfo => pathInfo.Path).ToList();

                // This call is made even when the list is empty, for example when every file was
                // unlocked through the repository.
                _pilotStorage.UnlockFiles(itemsNameToUnlock);
            });
        }

        private void OnRepositoryInitialized(object sender, EventArgs e)
        {
            // The handler detaches itself before searching, so each subscription triggers exactly
            // one search.
            _context.GetRepository().Initialized -= OnRepositoryInitialized;
            StartSearch();
        }

        public void UpdateSearchResult(Guid searchDefinitionId, IEnumerable<Guid> found, long totalResults,
            SearchResultKind searchResultsKind)
        {
            // Results from any other search definition are stale and ignored.
            if (_searchDefinitionId != searchDefinitionId)
            {
                return;
            }

            var founded = found.ToHashSet();
            // An empty result re-checks the files already listed. Only ids not already pending are
            // reloaded. For example, if the list holds A and B and A is pending, only B is loaded.
            // OnLoadingCompleted then hides B if it is no longer locked.
            if (!founded.Any())
            {
                var itemsIds = _lockedFiles.Select(x => x.ObjId).ToList();
                if (!itemsIds.Any())
                {
                    return;
                }

                var foundToUpdate = itemsIds.Except(_currentSearchResults).ToList();
                if (!foundToUpdate.Any())
                {
                    return;
                }
                
                foundToUpdate.ForEach(x => _currentSearchResults.TryAdd(x));
                UpdateLocked(foundToUpdate);
                return;
            }

            // For a non-empty result, only ids not already pending are marked as in flight and
            // loaded.
            var newItems = new List<Guid>();
            foreach (var item in founded)
            {
                if (!_currentSearchResults.Contains(item))
                {
                    _currentSearchResults.TryAdd(item);
                    newItems.Add(item);
                }
            }
            if (!newItems.Any())
            {
                return;
            }
            UpdateLocked(newItems);
        }


        /// <summary>
        /// Objects are loaded at minimum priority. OnLoadingCompleted receives them through the
        /// loader's callback.
        /// </summary>
        private void UpdateLocked(IReadOnlyList<Guid> objectIds)
        {
            var loader = new ObjectsLoader(_context.GetRepository(), _connectionListener, _dialogService.UiThreadDispatcher, OperationPriority.Min);
            loader.Load(objectIds, OnLoadingCompleted);
        }

        /// <summary>
        /// For objects already listed, the entry is hidden unless its state is LockRequested or
        /// LockAccepted by the current person. For objects not yet listed, only the lock state is
        /// checked, not the person. Every processed id leaves the pending set.
        /// </summary>
        private void OnLoadingCompleted(IEnumerable<IObject> objects)
        {
            var include = new List<IObject>();
            foreach (var obj in objects)
            {
                var contained = _lockedFiles.FirstOrDefault(x => x.ObjId.Equals(obj.Id));
                if (contained != null)
                {
                    var us = _repository.CurrentPerson();
                    if ((obj.StateInfo.State != ObjectState.LockRequested && obj.StateInfo.State != ObjectState.LockAccepted) ||
                        us.Id != obj.StateInfo.PersonId)
                    {
                        contained.Hide();
                    }
                    _currentSearchResults.TryRemove(obj.Id);
                    continue;
                }

                // A new object becomes an entry only if it is lock-requested or lock-accepted.
                // Otherwise its id just leaves the pending set.
                if (obj.StateInfo.State == ObjectState.LockRequested || obj.StateInfo.State == ObjectState.LockAccepted)
                {
                    include.Add(obj);
                }
                else
                {
                    _currentSearchResults.TryRemove(obj.Id);
                }
            }

            if (!include.Any())
            {
                return;
            }

            var added = new List<LockedFileViewModel>();
            foreach (var obj in include)
            {
                // The entry's file state comes from the pilot storage via the mounted parent path.
                // When no path info exists, the state falls back to the default ProjectFileState.
                var parentPath = VirtualDrivePathsHelper.GetPathToMountedParent(obj, _context.GetSettingsProvider());
                Logger.Info($"Getting locked {obj.Id.ToString()} file state by path: {string.Join(";", parentPath.Select(x => x))}");
                Logger.Info($"PilotStorage is mounted: {_pilotStorage.IsMounted.ToString()}");

                var pathInfo = _pilotStorage.GetPathInfo(parentPath);
                Logger.Info($"Locked file pathInfo: {(pathInfo == null ? "null" : pathInfo.State.ToString())}");

                var state = pathInfo?.State ?? default(ProjectFileState);
                added.Add(new LockedFileViewModel(obj.Id, obj.Title, obj.StateInfo.Date, state, this, _navigationProvider));
            }

            // The batch is sorted newest first and then inserted at index 0. A batch locked at
            // 10:05 and 10:01 therefore appears in that order, above all older entries.
            added = added.OrderByDescending(x => x.LockDate).ToList();
            if (!added.Any())
            {
                return;
            }
            _lockedFiles.InsertRange(0, added);
            // Adding entries marks the tab unread and raises an Add change.
            HasUnreadNotifications = true;
            RaiseNotificationsListChanged(CollectionChangeAction.Add);
            
            // Inserted ids are cleared from the pending set, so a later search can reload them.
            foreach (var file in added)
            {
                _currentSearchResults.TryRemove(file.ObjId);
            }
        }

        /// <summary>
        /// After a reconnect, a search runs only once the repository exists and is initialized.
        /// </summary>
        public override void Handle(ReconnectEventArgs message)
        {
            base.Handle(message);
            if (_repository != null && _repository.IsInitialized)
            {
                StartSearch();
            }
        }

        /// <summary>
        /// This only refreshes the state of a file that is already listed. It never adds entries;
        /// entries come only from search results.
        /// </summary>
        public void FileAdded(Guid id, string path, ProjectFileState state, NotificationTrigger trigger,
            bool shown)
        {
            var file = _lockedFiles.FirstOrDefault(x => x.ObjId == id);
            if (file != null)
            {
                file.State = state;
            }
        }

        /// <summary>
        /// Removals, edits and added directories do not affect this tab.
        /// </summary>
        public void FileRemoved(Guid id, string path, NotificationTrigger trigger, bool shown) { }
        public void FileEdited(Guid id, string path, ProjectFileState state, NotificationTrigger trigger, bool shown) { }
        public void DirectoryAdded(Guid id, string path, ProjectFileState state, NotificationTrigger trigger,
            bool shown) { }

        public void DirectoryRemoved(Guid id, string path, NotificationTrigger trigger, bool shown) { }

        /// <summary>
        /// The state shown is updated at once, and the object is then reloaded so
        /// OnLoadingCompleted can hide the entry if the lock is gone.
        /// </summary>
        public void FileStateChanged(Guid id, string path, ProjectFileState newState, NotificationTrigger trigger,
            bool shown)
        {
            var item = _lockedFiles.FirstOrDefault(x => x.ObjId == id);
            if (item == null)
            {
                return;
            }
            item.State = newState;
            UpdateLocked(new List<Guid>{id});
        }

        /// <summary>
        /// Same handling as FileStateChanged, applied to directory entries.
        /// </summary>
        public void DirectoryStateChanged(Guid id, string path, ProjectFileState newState, NotificationTrigger trigger,
            bool shown)
        {
            var item = _lockedFiles.FirstOrDefault(x => x.ObjId == id);
            if (item == null)
            {
                return;
            }
            item.State = newState;
            UpdateLocked(new List<Guid>{id});
        }

        protected static readonly ILog Logger = LogManager.GetLogger("LockedFilesTab");
    }
}
