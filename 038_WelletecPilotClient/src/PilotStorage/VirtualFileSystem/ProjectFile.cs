/*
 * A single stored file in the virtual drive, built from a repository object plus one ObjectStream
 * that holds its local content, edits, chosen file id and stored file. CalculateState derives the
 * state from lock owner, queue flags, synchronization state, snapshot history and stream edits.
 * Queue flags and version switches call InvalidateState so the state is recomputed and observers
 * are told through the item-state notifier. The latest-version, by-file-id and by-snapshot-time
 * operations share one path: CanGetVersion, then UpdateToFile. Open and close add and remove
 * stream references and must be paired.
 */
using System;
using System.IO;
using System.Linq;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Client.PilotStorage.Queues;
using Welletec.Pilot.Client.PilotStorage.Tools.GroupOperationResult;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.Client.PilotStorage.VirtualFileSystem
{
    public class ProjectFile : StoredProjectItem, IFileItem
    {
        private readonly IFileStorage _fileStorage;
        private readonly IDownloadQueue _downloadQueue;
        private readonly ObjectStream _stream;
        /// <summary>
        /// Set when an older version is chosen on purpose. While it is true, OnStateChanged will
        /// not auto-update an Outdated file; GetLatestVersion clears it.
        /// </summary>
        private bool _keepOutdated;

        public ProjectFile(IObject storageItem, IVDriveProjectionsRepository repository, IFileStorage fileStorage, IPilotStorage storage, IProjectItemStateChangedNotifier itemStateChangedNotifier, IDownloadQueue downloadQueue, IStorageSettings settings)
            : base(storageItem, repository, storage, itemStateChangedNotifier, settings, fileStorage)
        {
            _fileStorage = fileStorage;
            _downloadQueue = downloadQueue;
            // Registers this item with the repository as the subscriber for changes to its own
            // object id.
            repository.Subscribe(new[] { storageItem.Id }, this);
            _stream = new ObjectStream(StorageItem, fileStorage, this);
            _stream.InvalidateFile();
            Initialized();
        }

        // Надо построить stream сразу. А иначе следующий за этим вызов ProjectView.AddOrUpdate(item) привёдет потом к вызову ProjectFile.Notify() (из конструктора StoredProjectItem),
        // которая в свою очередь попытается по вызоыу _object.Tag получить item. Это приведёт к рекурсии вызовов и перерасходу памяти, т.к. первый ProjectView.AddOrUpdate(item)
        // ещё не успеет поместить item в tag

        public override void OnOpened()
        {
            // Each open adds a stream reference and each close removes one, so the calls must
            // pair. Dispose also runs OnClosed and so releases one reference as well.
            base.OnOpened();
            _stream.AddRef();
        }

        public override void OnClosed()
        {
            base.OnClosed();
            _stream.RemoveRef();
        }

        private bool _isInCommitQueue;
        public bool IsInCommitQueue
        {
            get { return _isInCommitQueue; }
            // Setting either queue flag recalculates the state at once. In CalculateState the
            // download-queue flag outranks the sync, conflict and commit checks.
            set
            {
                _isInCommitQueue = value;
                InvalidateState();
            }
        }

        private bool _isInDownloadQueue;
        public bool IsInDownloadQueue
        {
            get { return _isInDownloadQueue; }
            set
            {
                _isInDownloadQueue = value;
                InvalidateState();
            }
        }

        public Stream GetStream()
        {
            // A new ObjectStreamRef over the shared stream is made on each call and rewound to
            // offset 0 before it is returned.
            var streamRef = new ObjectStreamRef(_stream);
            streamRef.Seek(0, SeekOrigin.Begin);
            return streamRef;
        }

        public long Size
        {
            get { return _stream.Length; }
        }

        public override bool IsDirectory
        {
            get { return false; }
        }

        public override void ReplaceWith(ProjectItem item)
        {
            this.ReplaceFileWith((IFileItem)item);
        }

        public override FileOperationResult Revert(bool forcibly)
        {
            // Without forcibly, nothing is touched and the result carries this item, the same
            // shape the other refused operations here return.
            if (!forcibly)
                return new FileOperationResult(this);
            // The id is read before DeleteChanges because FileId comes from the stream that
            // DeleteChanges operates on. The stored file is then deleted only when an id existed.
            var oldFileId = Guid.Empty;
            if (FileId.HasValue)
                oldFileId = FileId.Value;
            DeleteChanges();
            if (oldFileId != Guid.Empty)
                _fileStorage.DeleteFile(oldFileId, forcibly: true);
            NotifyItemChanged(NotificationTrigger.External);
            return new FileOperationResult();
        }

        private void DeleteChanges()
        {
            _stream.DeleteChanges(IsInCommitQueue);
        }

        public override void Download()
        {
            // If there is no stored file there is nothing to fetch; otherwise the item is queued
            // with an empty completion callback.
            var file = _stream.GetStoredFile();
            if (file == null)
                return;
            _downloadQueue.Enqueue(this, file, () => {});
        }

        public override DateTime CreationTime
        {
            get { return StorageItem.Created; }
        }

        /// <summary>
        /// Creation and access times both report the object's creation time, and their setters
        /// below ignore input. Only the write time is kept, and it is kept in the stream.
        /// </summary>
        public override DateTime LastAccessTime
        {
            get { return CreationTime; }
        }

        public override DateTime LastWriteTime
        {
            get { return _stream.LastWriteTime; }
        }

        public DateTime LastWriteActivity
        {
            get { return _lastWriteActivity; }
        }

        public bool IsCommited
        {
            get { return StorageItem.ActualFileSnapshot.Files.Any(); }
        }

        public bool IsCurrentFileOutdated
        {
            get
            {
                // Outdated means the stream's stored file id appears in an earlier snapshot; with
                // no stored file, the item is never outdated.
                if (_stream.StoredFileId == null)
                    return false;
                return StorageItem.PreviousFileSnapshots.SelectMany(f => f.Files.Select(x => x.Id)).Contains(_stream.StoredFileId.Value);
            } 
        }

        public bool IsLocked
        {
            get
            {
                // Counts as locked only when held by someone else. A lock taken by the current
                // person returns false, which keeps IsReadOnly false for them.
                if (StorageItem.StateInfo.GetLockState() == LockState.None)
                    return false;
                var currentPerson = _repository.CurrentPerson();
                return StorageItem.StateInfo.PersonId != currentPerson.Id;
            }
        }

        public override bool IsReadOnly
        {
            get { return IsLocked || base.IsReadOnly; }
        }

        public override void SetCreationTime(DateTime creation)
        {
        }

        public override void SetLastAccessTime(DateTime accessed)
        {
        }

        public override void SetLastWriteTime(DateTime modifed)
        {
            _stream.LastWriteTime = modifed;
        }

        public override FileOperationResult GetLatestVersion(bool forcibly)
        {
            // There is nothing to do unless the state carries Outdated or ConflictOutdated and the
            // actual snapshot has files; both of these early exits count as success.
            if ((State & (ProjectFileState.Outdated | ProjectFileState.ConflictOutdated)) == 0)
                return new FileOperationResult();
            if (StorageItem.ActualFileSnapshot.Files.Count == 0)
                return new FileOperationResult();

            if (!CanGetVersion(forcibly))
                return new FileOperationResult(this);

            // The body file is picked from the actual snapshot. Clearing _keepOutdated lets
            // auto-update apply again.
            var actualFile = ProjectFileSelector.GetProjectBodyFile(StorageItem.ActualFileSnapshot.Files);
            if (actualFile != null)
                UpdateToFile(actualFile);
            _keepOutdated = false;
            return new FileOperationResult();
        }

        public override FileOperationResult GetVersionByFileId(Guid fileId, bool forcibly)
        {
            if (!CanGetVersion(forcibly))
                return new FileOperationResult(this);

            var actualBodyFile = ProjectFileSelector.GetProjectBodyFile(StorageItem.ActualFileSnapshot.Files);
            // A match on the actual body file goes through GetLatestVersion, but the earlier
            // snapshots are still searched afterwards.
            if (actualBodyFile != null && actualBodyFile.Id == fileId)
                GetLatestVersion(forcibly);

            var fileSnapshot = StorageItem.PreviousFileSnapshots.FirstOrDefault(x => ProjectFileSelector.GetProjectBodyFile(x.Files).Id == fileId);
            if (fileSnapshot != null)
            {
                // Choosing an older file on purpose sets _keepOutdated, so OnStateChanged does not
                // pull the latest version back.
                _keepOutdated = true;
                UpdateToFile(ProjectFileSelector.GetProjectBodyFile(fileSnapshot.Files));
            }
            return new FileOperationResult();
        }

        public override FileOperationResult GetVersionBySnapshotDateTime(DateTime snapshotCreatedDateTime, bool forcibly)
        {
            if (!CanGetVersion(forcibly))
                return new FileOperationResult(this);
            // Same flow as GetVersionByFileId, but matched on the snapshot's Created time: the
            // actual snapshot is checked first, then earlier ones.
            if (StorageItem.ActualFileSnapshot.Created.Equals(snapshotCreatedDateTime))
                GetLatestVersion(forcibly);

            var fileSnapshot = StorageItem.PreviousFileSnapshots.FirstOrDefault(s => s.Created.Equals(snapshotCreatedDateTime));
            if (fileSnapshot != null)
            {
                _keepOutdated = true;
                UpdateToFile(ProjectFileSelector.GetProjectBodyFile(fileSnapshot.Files));
            }
            return new FileOperationResult();
        }

        private bool CanGetVersion(bool forcibly)
        {
            // Handle must be zero; forcibly only overrides the Changed and ConflictOutdated
            // checks. Example: with State Changed and Handle 0, this gives false without forcibly
            // and true with it; with Handle 3 it gives false either way.
            return Handle == 0 && ((State & (ProjectFileState.Changed | ProjectFileState.ConflictOutdated)) == 0 || forcibly);
        }

        private void UpdateToFile(INFile file)
        {
            // Local changes are dropped before the stream is pointed at the new file id. The
            // download is queued and the state recomputed before observers are told.
            DeleteChanges();
            SetFile(file);
            Download();
            InvalidateState();
            NotifyItemChanged(NotificationTrigger.External);
        }

        public override FileOperationResult Discard(bool forcibly)
        {
            // Only a file that is currently downloading is affected, and forcibly discarding asks
            // the repository to discard its source. Any other state returns success without
            // changes.
            if ((State & ProjectFileState.Downloading) != 0)
            {
                if (!forcibly)
                    return new FileOperationResult(this);

                _repository.Discard(new[] { StorageItem.Source });
                NotifyItemChanged(NotificationTrigger.External);
            }
            return new FileOperationResult();
        }

        public override void Delete()
        {
            base.Delete();
            DeleteChanges();
        }

        protected override void Invalidate()
        {
            base.Invalidate();
            _stream.InvalidateFile();
        }

        private bool _unlockAfterCommit;
        /// <summary>
        /// A plain flag: unlike the queue flags, setting it does not recalculate state.
        /// </summary>
        public bool UnlockAfterCommit
        {
            get { return _unlockAfterCommit; }
            set { _unlockAfterCommit = value; }
        }

        public Guid? FileId { get { return _stream.FileId; } }
        public Guid? BaseFileId { get { return _stream.GetBaseFileId(); } }

        public void SetFile(INFile file)
        {
            _stream.SetFileIdForcibly(file.Id);
        }

        protected override ProjectFileState CalculateState()
        {
            // Checks run in precedence order and the first match wins. The Locked bit is kept with
            // DownloadPending, Commiting, Downloading, Commited and Empty, but ConflictOutdated,
            // Outdated and Changed are returned alone. Example: locked by another person and
            // outdated gives just Outdated; locked and in the download queue gives
            // Locked|DownloadPending.
            ProjectFileState result = 0;
            if (IsLocked)
                result |= ProjectFileState.Locked;

            if (_isInDownloadQueue)
                return result | ProjectFileState.DownloadPending;
            switch (StorageItem.SynchronizationState)
            {
                case SynchronizationState.None:
                    break;
                case SynchronizationState.Sending:
                    return result | ProjectFileState.Commiting;
                case SynchronizationState.Receiving:
                    return result | ProjectFileState.Downloading;
            }

            if (IsConflicted())
                    return ProjectFileState.ConflictOutdated;

            if (IsCurrentFileOutdated)
                return ProjectFileState.Outdated;

            // Changed needs both local edits and a committed version. An edited file that was
            // never committed falls through to Commiting or Empty.
            if (_stream.IsEdited && IsCommited)
                return ProjectFileState.Changed;

            if (IsInCommitQueue)
                return result | ProjectFileState.Commiting;

            // Commited also needs the stream to be full; a committed file without full local
            // content reports Empty.
            if (IsCommited && _stream.IsFull)
                return result | ProjectFileState.Commited;

            return result | ProjectFileState.Empty;
        }

        private bool IsConflicted()
        {
            // A conflict needs local edits whose base file appears in an earlier snapshot, meaning
            // the edits were made on top of a version that is no longer the actual one.
            if (!_stream.IsEdited)
                return false;
            var baseFileId = _stream.GetBaseFileId();
            return baseFileId != null && StorageItem.PreviousFileSnapshots.SelectMany(f => f.Files.Select(x => x.Id)).Contains(baseFileId.Value);
        }

        protected override ProjectFileState CalculateChildrenState()
        {
            // A file has no children, so its children state is always None.
            return ProjectFileState.None;
        }

        public void InvalidateState()
        {
            InvalidateState(NotificationTrigger.External);
        }

        public void InvalidateItem()
        {
            NotifyItemChanged(NotificationTrigger.External);
        }

        protected override void OnStateChanged()
        {
            base.OnStateChanged();

            // Auto-update runs only for a plain Outdated state, when no older version was chosen
            // on purpose and the setting is on. GetLatestVersion(false) still refuses if
            // CanGetVersion fails, for example when Handle is non-zero or there are local changes.
            if (State == ProjectFileState.Outdated && !_keepOutdated && _settings.IsAutoUpdateEnabled)
                GetLatestVersion(false);
        }

        private DateTime _lastWriteActivity;
        public void OnWriteActivity()
        {
            // Records the UTC time of the latest write and raises a FileEdited notification with
            // the External trigger.
            _lastWriteActivity = DateTime.UtcNow;
            NotifyOnWriteActivity();
        }

        public override void Dispose()
        {
            base.Dispose();
            OnClosed();
        }

        public Guid PrepareForCommit()
        {
            // An unedited stream gets a new revision before freezing; the frozen revision's id is
            // what the caller receives.
            if (!_stream.IsEdited)
                _stream.CreateRevision();
            return _stream.FreezeCurrentRevision();
        }

        protected internal override void NotifyAdded(NotificationTrigger trigger)
        {
            // These overrides forward the object id, full path, trigger and Shown to the
            // item-state notifier; only removal leaves out the current state.
            _itemStateChangedNotifier.FileAdded(StorageItem.Id, FullPath, State, trigger, Shown);
        }

        protected internal override void NotifyRemoved(NotificationTrigger trigger)
        {
            _itemStateChangedNotifier.FileRemoved(StorageItem.Id, FullPath, trigger, Shown);
        }

        protected internal override void NotifyChanged(NotificationTrigger trigger)
        {
            _itemStateChangedNotifier.FileStateChanged(StorageItem.Id, FullPath, State, trigger, Shown);
        }

        protected override void NotifyOnWriteActivity()
        {
            _itemStateChangedNotifier.FileEdited(StorageItem.Id, FullPath, State, NotificationTrigger.External, Shown);
        }
    }
}
