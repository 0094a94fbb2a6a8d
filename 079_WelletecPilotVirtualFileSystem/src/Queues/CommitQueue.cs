using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VirtualFileSystem.ProjectItems;
using Welletec.Pilot.VirtualFileSystem.Utils;

namespace Welletec.Pilot.VirtualFileSystem.Queues
{
    /// <summary>
    /// Sends edited project files to Pilot on a worker of its own: once nothing was written to a
    /// file for a second, its revision is frozen and added to its object in a new snapshot
    /// through the repository, whose upload sends the content.
    /// </summary>
    public class CommitQueue : ICommitQueue, IVirtualDriveListener
    {
        public static readonly TimeSpan CommitTimeout = TimeSpan.FromSeconds(1);

        private readonly IVDriveProjectionsRepository _repository;

        private readonly IFileStorage _fileStorage;

        private readonly IPrioritizedQueue _prioritizedQueue;

        private readonly IExceptionListener _exceptionListener;

        private readonly IThumbnailProvider _thumbnailProvider;

        private readonly BlockingCollection<(ProjectFile File, bool Unlock)> _queue = new BlockingCollection<(ProjectFile, bool)>();

        private readonly ConcurrentDictionary<Guid, bool> _committing = new ConcurrentDictionary<Guid, bool>();

        private readonly Thread _worker;

        private DateTime _lastDriveWrite = DateTime.MinValue;

        public CommitQueue(IVDriveProjectionsRepository repository, IFileStorage fileStorage, IPrioritizedQueue prioritizedQueue,
            IExceptionListener exceptionListener, IThumbnailProvider thumbnailProvider)
        {
            _repository = repository;
            _fileStorage = fileStorage;
            _prioritizedQueue = prioritizedQueue;
            _exceptionListener = exceptionListener;
            _thumbnailProvider = thumbnailProvider;
            _worker = new Thread(Processing) { IsBackground = true, Name = GetType().Name };
            _worker.Start();
        }

        public void Enqueue(ProjectFile projectFile)
        {
            Enqueue(projectFile, false);
        }

        public void EnqueueWithUnlock(ProjectFile projectFile)
        {
            Enqueue(projectFile, true);
        }

        /// <summary>
        /// A file already waiting is not queued twice.
        /// </summary>
        private void Enqueue(ProjectFile projectFile, bool unlock)
        {
            if (projectFile == null)
                throw new ArgumentNullException(nameof(projectFile));
            if (!_committing.TryAdd(projectFile.StorageItem.Id, unlock))
                return;
            _fileStorage.AddAwaitingForCommit(projectFile.StorageItem.Id);
            projectFile.IsInCommitQueue = true;
            if (!_queue.IsAddingCompleted)
                _queue.Add((projectFile, unlock));
        }

        private void Processing()
        {
            foreach (var (file, unlock) in _queue.GetConsumingEnumerable())
            {
                // Waits while the file is being written.
                while (!_queue.IsAddingCompleted && (DateTime.UtcNow - file.LastWriteActivity < CommitTimeout || DateTime.UtcNow - _lastDriveWrite < CommitTimeout))
                    Thread.Sleep(CommitTimeout);
                try
                {
                    _prioritizedQueue.Invoke(() => DoCommit(file, unlock), VirtualDriveQueuePriority.COMMIT_PRIORITY);
                }
                catch (Exception e)
                {
                    _exceptionListener.HandleError(e);
                }
                finally
                {
                    _committing.TryRemove(file.StorageItem.Id, out _);
                    _prioritizedQueue.BeginInvoke(() => file.IsInCommitQueue = false, VirtualDriveQueuePriority.MAX_PRIORITY);
                }
            }
        }

        private void DoCommit(ProjectFile file, bool unlock)
        {
            var fileId = file.PrepareForCommit();
            var modifier = _repository.NewModifier();
            var change = modifier.EditObject(file.StorageItem.Id);
            // The revision goes into a new, time-stamped actual snapshot; a file without a body yet
            // has an undated empty one, which the server takes for no snapshot at all.
            change.CreateSnapshot(string.Empty);
            change.AddLocalFile(fileId, file.Name, file.CreationTime, file.LastAccessTime, file.LastWriteTime, new FileStorageProvider(_fileStorage));
            if (unlock)
                change.Unlock();
            modifier.Apply();
            _fileStorage.RemoveAwaitingForCommit(file.StorageItem.Id);
        }

        /// <summary>
        /// The drive reports a write: commits wait until it has been quiet for CommitTimeout.
        /// </summary>
        public void OnWrite()
        {
            _lastDriveWrite = DateTime.UtcNow;
        }

        public void Dispose()
        {
            _queue.CompleteAdding();
        }
    }
}
