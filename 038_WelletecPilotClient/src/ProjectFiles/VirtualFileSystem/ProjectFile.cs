/*
 * Represents one file in the virtual project drive, with its local content and revisions held in
 * an ObjectStream that this item creates and shares with every stream it hands out. The
 * constructor subscribes this item to repository updates for its object id and builds the stream
 * before calling Initialized. Open and close calls are paired as reference counting on the stream.
 * The visible state is derived in CalculateState from the commit-queue flag, the stream's edit
 * flag, the stored synchronization state and the server file snapshots. Revert, GetLatestVersion,
 * GetVersionByFileId and Discard either act or, when they may not proceed unforced, return a
 * result carrying this item.
 */
using System;
using System.IO;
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
    public class ProjectFile : StoredProjectItem, IFileItem, IItem, IObjectStreamListener, IOpenedFileMonitorVisible
    {
        /// <summary>
        /// Download only enqueues this item here; the queue decides when the content is fetched.
        /// </summary>
        private readonly IDownloadQueue _downloadQueue;
        private readonly ObjectStream _stream;
        /// <summary>
        /// UTC time of the last OnWriteActivity call; stays at DateTime.MinValue until the first
        /// write.
        /// </summary>
        private DateTime _lastWriteActivity;
        private bool _isInCommitQueue;

        public ProjectFile(IObject storageItem, IVDriveProjectionsRepository repository, IFileStorage fileStorage,
            IPilotStorage storage, IShellHelper shellHelper, IDownloadQueue downloadQueue)
            : base(storageItem, repository, storage, shellHelper)
        {
            _downloadQueue = downloadQueue;
            repository.Subscribe(new[] { storageItem.Id }, this);
            // This item is passed to the stream as its listener.
            _stream = new ObjectStream(StorageItem, fileStorage, this);
            // Runs after _stream is assigned, because CalculateState reads the stream and treats a
            // null stream as Empty.
            Initialized();
        }

        public override void OnOpened()
        {
            base.OnOpened();
            // Each open adds a stream reference, which OnClosed releases.
            _stream.AddRef();
        }

        public override void OnClosed()
        {
            base.OnClosed();
            _stream.RemoveRef();
        }

        public bool IsInCommitQueue
        {
            get { return _isInCommitQueue; }
            set
            {
                _isInCommitQueue = value;
                // The flag outranks every other check in CalculateState, so the state must be
                // recomputed whenever it changes.
                InvalidateState();
            }
        }

        public Stream GetStream()
        {
            // Each caller gets its own ObjectStreamRef over the shared stream, rewound to the
            // start, which matters because ReplaceFileWith copies from the current position.
            var stream = new ObjectStreamRef(_stream);
            stream.Seek(0, SeekOrigin.Begin);
            return stream;
        }

        public long Size
        {
            get { return _stream.Length; }
        }

        public override bool IsDirectory { get { return false; } }

        public override void ReplaceWith(ProjectItem item)
        {
            this.ReplaceFileWith((IFileItem) item);
        }

        /// <summary>
        /// Unforced, nothing is discarded and the result carries this item; forced, local changes
        /// are dropped and listeners are notified.
        /// </summary>
        public override FileOperationResult Revert(bool forcibly)
        {
            if (!forcibly)
            {
                return new FileOperationResult(this);
            }
            DeleteChanges();
            NotifyItemChanged();
            return new FileOperationResult();
        }

        private void DeleteChanges()
        {
            _stream.DeleteChanges(IsInCommitQueue);
        }

        public override void Download()
        {
            // ставим в очередь на загрузку
            _downloadQueue.Enqueue(this);
        }

        public override DateTime CreationTime { get { return StorageItem.Created; } }
        public override DateTime LastAccessTime { get { return CreationTime; } }
        public override DateTime LastWriteTime { get { return _stream.LastWriteTime; } }

        public DateTime LastWriteActivity
        {
            get { return _lastWriteActivity; }
        }

        /// <summary>
        /// Был ли файл хотя бы раз отправлен на сервер
        /// </summary>
        public bool IsCommited
        {
            get { return StorageItem.Files.Any(); }
        }

        /// <summary>
        /// True only when the stream's stored file id appears in one of the storage item's file
        /// snapshots; with no stored id it is false.
        /// </summary>
        public bool IsCurrentFileOutdated
        {
            get
            {
                if (_stream.StoredFileId == null)
                {
                    return false;
                }

                var allRelevantFileIds = StorageItem.FilesSnapshots.SelectMany(f => f.Files.Select(x => x.Id));
                return allRelevantFileIds.Contains(_stream.StoredFileId.Value);
            }
        }

        public Guid FreezeCurrentRevision()
        {
            return _stream.FreezeCurrentRevision();
        }

        /// <summary>
        /// Creation and access times are fixed to the object's creation date, so these setters
        /// ignore their input.
        /// </summary>
        public override void SetCreationTime(DateTime creation) { }
        public override void SetLastAccessTime(DateTime accessed) { }

        public override void SetLastWriteTime(DateTime modifed)
        {
            _stream.LastWriteTime = modifed;
        }

        public override FileOperationResult GetLatestVersion(bool forcibly)
        {
            // With no server files there is nothing to fetch, so an empty result is returned
            // before the open-handle check.
            if (StorageItem.Files.Count == 0) return new FileOperationResult();
            if (!CanGetVersion(forcibly)) return new FileOperationResult(this);

            // A missing project body file leaves the content unchanged but still yields an empty
            // result.
            var file = StorageItem.Files.GetProjectBodyFile();
            if (file != null)
            {
                UpdateToFile(file);
            }
            return new FileOperationResult();
        }

        public override FileOperationResult GetVersionByFileId(Guid fileId, bool forcibly)
        {
            if (!CanGetVersion(forcibly)) return new FileOperationResult(this);

            var projectBodyFile = StorageItem.Files.GetProjectBodyFile();
            // A match with the current body file goes through GetLatestVersion; the snapshot
            // search below then runs as well.
            if (projectBodyFile.Id == fileId)
            {
                GetLatestVersion(forcibly);
            }

            var oldFile = StorageItem.FilesSnapshots.FirstOrDefault(x => x.Files.GetProjectBodyFile().Id == fileId);
            if (oldFile != null)
            {
                UpdateToFile(oldFile.Files.GetProjectBodyFile());
            }
            return new FileOperationResult();
        }

        /// <summary>
        /// Allowed only while no handle is open (Handle 0); a modified file additionally needs
        /// forcibly, e.g. Handle 0, Modifed, forcibly false gives false.
        /// </summary>
        private bool CanGetVersion(bool forcibly)
        {
            if (Handle == 0)
            {
                if (State == ProjectFileState.Modifed) return forcibly;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Order matters: local changes are dropped before the stream is pointed at the new file
        /// id, and only then is the download queued.
        /// </summary>
        private void UpdateToFile(NFile file)
        {
            DeleteChanges();
            SetFile(file);
            Download();
            InvalidateState(); // так как состояние может не измениться
            NotifyItemChanged();
        }

        /// <summary>
        /// Acts only in AwaitingForRestore; the repository is asked to discard the object's Source,
        /// and without forcibly the result carries this item instead.
        /// </summary>
        public override FileOperationResult Discard(bool forcibly)
        {
            if (State == ProjectFileState.AwaitingForRestore)
            {
                if (!forcibly)
                {
                    return new FileOperationResult(this);
                }
                _repository.Discard(new[] { StorageItem.Source });
                NotifyItemChanged();
            }
            return new FileOperationResult();
        }

        public override void Delete()
        {
            base.Delete();
            // Local changes are removed after the base deletion has run.
            DeleteChanges();
        }

        protected override void Invalidate()
        {
            base.Invalidate();
            // Also drops the stream's cached file so it is re-evaluated.
            _stream.InvalidateFile();
        }

        public void SetFile(NFile file)
        {
            _stream.SetFileIdForcibly(file.Id);
        }

        /// <summary>
        /// Precedence: commit queue, local edits, server-edited sync state (Conflicted),
        /// local-edited sync state, outdated snapshot, then None or Empty; e.g. a file both queued
        /// and edited reports AwaitingForCommit.
        /// </summary>
        protected override ProjectFileState CalculateState()
        {
            //код жрёт много ресурсов, так что порядок проверок важен

            if (_stream == null)
            {
                return ProjectFileState.Empty;
            }
            if (IsInCommitQueue)
            {
                return ProjectFileState.AwaitingForCommit;
            }
            if (_stream.IsEdited)
            {
                return ProjectFileState.Modifed;
            }

            var localState = StorageItem.SynchronizationState;

            if (localState == SynchronizationState.ServerEdited)
            {
                return ProjectFileState.Conflicted;
            }
            if (localState == SynchronizationState.LocalEdited)
            {
                return ProjectFileState.AwaitingForRestore;
            }
            if (IsCurrentFileOutdated)
            {
                return ProjectFileState.Outdated;
            }
            // None needs at least one server file and a fully present local stream; otherwise the
            // file is Empty.
            if (IsCommited && _stream.IsFull) // потому что последним могут быть файлы только с клиента и мы уже не можем узнать какой именно из них был отправлен
                return ProjectFileState.None;

            return ProjectFileState.Empty;
        }

        public void InvalidateItem()
        {
            NotifyItemChanged();
        }

        public void OnWriteActivity()
        {
            _lastWriteActivity = DateTime.UtcNow;
        }

        public override void Dispose()
        {
            base.Dispose();
            // Dispose also releases a stream reference through OnClosed.
            OnClosed();
        }

        public Guid? FileId
        {
            get { return _stream.FileId; }
        }

        /// <summary>
        /// An unedited stream first gets a new revision so there is one to freeze; the frozen
        /// revision's id is returned.
        /// </summary>
        public Guid PrepareForCommit()
        {
            if (!_stream.IsEdited)
            {
                _stream.CreateRevision();
            }
            return _stream.FreezeCurrentRevision();
        }
    }
}
