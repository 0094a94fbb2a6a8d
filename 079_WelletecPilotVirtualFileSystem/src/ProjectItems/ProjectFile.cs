using System;
using System.IO;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VirtualFileSystem.GroupOperations;
using Welletec.Pilot.VirtualFileSystem.Queues;
using Welletec.Pilot.VirtualFileSystem.Settings;

namespace Welletec.Pilot.VirtualFileSystem.ProjectItems
{
    /// <summary>
    /// A project file on the drive: its content comes from the local file storage (see
    /// ObjectStream); edits stay local until the file is committed through the commit queue.
    /// </summary>
    public class ProjectFile : StoredProjectItem, IFileItem, IObjectStreamListener, IOpenedFileMonitorVisible
    {
        private readonly ICommitQueue _commitQueue;

        private readonly IDownloadQueue _downloadQueue;

        private readonly ObjectStream _stream;

        private DateTime _lastWriteActivity;

        private bool _isInCommitQueue;

        private bool _isInDownloadQueue;

        private DateTime _openTime;

        private DateTime _closeTime;

        public ProjectFile(IObject storageItem, IVDriveProjectionsRepository repository, IFileStorage fileStorage,
            ICommitQueue commitQueue, IDownloadQueue downloadQueue, IProjectItemStateChangedNotifier itemStateChangedNotifier,
            IStorageSettings settings, IContextThreadDispatcher storageDispatcher)
            : base(storageItem, repository, itemStateChangedNotifier, settings, fileStorage, storageDispatcher)
        {
            _commitQueue = commitQueue;
            _downloadQueue = downloadQueue;
            _stream = new ObjectStream(storageItem, fileStorage, this);
            repository.Subscribe(new[] { storageItem.Id }, this);
            InvalidateState(NotificationTrigger.Loading);
        }

        public override bool IsDirectory => false;

        public Stream GetStream()
        {
            var stream = new StreamRef(_stream);
            stream.Seek(0, SeekOrigin.Begin);
            return stream;
        }

        public long Size => _stream.Length;

        public Guid? FileId => _stream.FileId;

        public bool IsEdited => _stream.IsEdited;

        /// <summary>
        /// Locked by somebody (the state info's lock); a locked file is neither moved nor renamed.
        /// </summary>
        public bool IsLocked => StorageItem.StateInfo.GetLockState() != LockState.None;

        public DateTime LastWriteActivity => _lastWriteActivity;

        public bool IsInCommitQueue
        {
            get => _isInCommitQueue;
            set
            {
                _isInCommitQueue = value;
                InvalidateState(NotificationTrigger.Update);
            }
        }

        /// <summary>
        /// Set while the download queue holds the file; the state is taken again on each change.
        /// </summary>
        public bool IsInDownloadQueue
        {
            get => _isInDownloadQueue;
            set
            {
                _isInDownloadQueue = value;
                InvalidateState(NotificationTrigger.Update);
            }
        }

        /// <summary>
        /// The object has a body on the server (the commit queue snapshots it before a new one).
        /// </summary>
        public bool IsCommited => StorageItem.ActualFileSnapshot.Files.Any();

        /// <summary>
        /// Set by the commit queue's EnqueueWithUnlock: the lock goes once the commit is applied.
        /// </summary>
        public bool UnlockAfterCommit { get; set; }

        /// <summary>
        /// How long the file has been open since its first handle (read while IsOpened).
        /// </summary>
        public TimeSpan OpenPeriod => DateTime.UtcNow - _openTime;

        /// <summary>
        /// How long the file has been closed since its last handle (read while not IsOpened).
        /// </summary>
        public TimeSpan ClosePeriod => DateTime.UtcNow - _closeTime;

        public override DateTime CreationTime => StorageItem.Created;

        public override DateTime LastAccessTime => LastWriteTime;

        public override DateTime LastWriteTime => _stream.LastWriteTime;

        protected override void OnOpened()
        {
            base.OnOpened();
            _openTime = DateTime.UtcNow;
            _stream.AddRef();
        }

        protected override void OnClosed()
        {
            base.OnClosed();
            _closeTime = DateTime.UtcNow;
            _stream.RemoveRef();
            // An edited file goes to the server once its last handle closes.
            if (_stream.IsEdited && !_isInCommitQueue)
                _commitQueue.Enqueue(this);
        }

        /// <summary>
        /// The revision a commit sends: the edited one, frozen.
        /// </summary>
        public Guid PrepareForCommit()
        {
            return _stream.FreezeCurrentRevision();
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

        /// <summary>
        /// Takes the content of the item renamed onto this one (a save through a temporary file).
        /// </summary>
        public override void ReplaceWith(ProjectItem item)
        {
            if (!(item is IFileItem source))
                throw new NotSupportedException();
            using (var from = source.GetStream())
            using (var to = GetStream())
            {
                to.SetLength(0);
                from.CopyTo(to);
            }
            SetLastWriteTime(DateTime.UtcNow);
            // Nobody holds it open, so no close will send it.
            if (!IsOpened && _stream.IsEdited && !_isInCommitQueue)
                _commitQueue.Enqueue(this);
        }

        /// <summary>
        /// Local changes are dropped only when forced; otherwise the file is reported unresolved.
        /// </summary>
        public override FileOperationResult Revert(bool forcibly)
        {
            if (!_stream.IsEdited)
                return new FileOperationResult();
            if (!forcibly)
                return new FileOperationResult(this);
            _stream.DeleteChanges();
            return new FileOperationResult();
        }

        public override FileOperationResult Discard(bool forcibly)
        {
            return Revert(forcibly);
        }

        public override void Download()
        {
            var body = _stream.BodyFile;
            if (body != null && !_stream.IsEdited)
                _downloadQueue.Enqueue(this, body, () => InvalidateState(NotificationTrigger.Update));
        }

        public override FileOperationResult GetLatestVersion(bool forcibly)
        {
            if (IsOpened)
                return new FileOperationResult(this);
            return Revert(forcibly);
        }

        public override FileOperationResult GetVersionByFileId(Guid fileId, bool forcibly)
        {
            return new FileOperationResult(this);
        }

        public override FileOperationResult GetVersionBySnapshotDateTime(DateTime snapshotCreatedDateTime, bool forcibly)
        {
            return new FileOperationResult(this);
        }

        public override void Delete()
        {
            base.Delete();
            _stream.DeleteChanges();
        }

        protected override ProjectFileState CalculateState()
        {
            var state = ProjectFileState.None;
            if (_stream == null)
                return state;
            if (StorageItem.SynchronizationState == SynchronizationState.SynchronizationAborted)
                state |= ProjectFileState.Aborted;
            if (_isInCommitQueue || StorageItem.SynchronizationState == SynchronizationState.AwaitingForSynchronization)
                state |= ProjectFileState.NotSent;
            if (_stream.IsEdited)
                state |= ProjectFileState.Edited;
            if (IsLocked)
                state |= ProjectFileState.Locked;
            // The local edit and a newer body from the server at once.
            if (_stream.IsEdited && _fileStorage.GetActualFileId(StorageItem.Id) is Guid actual && _stream.BodyFile is INFile body &&
                _fileStorage.GetBaseFileId(actual) is Guid baseId && baseId != body.Id && !_fileStorage.IsFrozen(actual))
                state |= ProjectFileState.Conflicted;
            state |= _stream.IsFull ? ProjectFileState.Loaded : ProjectFileState.NotLoaded;
            return state;
        }

        void IObjectStreamListener.InvalidateState()
        {
            InvalidateState(NotificationTrigger.Update);
        }

        public void InvalidateItem()
        {
            NotifyItemChanged(NotificationTrigger.Update);
        }

        public void OnWriteActivity()
        {
            _lastWriteActivity = DateTime.UtcNow;
        }

        public override void NotifyChanged(NotificationTrigger trigger)
        {
            _itemStateChangedNotifier.FileStateChanged(StorageItem.Id, FullPath, State, trigger, Shown);
        }

        public override void NotifyAdded(NotificationTrigger trigger)
        {
            _itemStateChangedNotifier.FileAdded(StorageItem.Id, FullPath, State, trigger, Shown);
        }

        public override void NotifyRemoved(NotificationTrigger trigger)
        {
            _itemStateChangedNotifier.FileRemoved(StorageItem.Id, FullPath, trigger, Shown);
        }

        public override void Dispose()
        {
            _repository.Unsubscribe(new[] { StorageItem.Id }, this);
            base.Dispose();
        }
    }
}
