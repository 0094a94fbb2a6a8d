/*
 * Collects IDs of files to delete and later removes them from file storage in a background job.
 * IDs wait in a blocking collection until StartFilesDeletion gives _deletionTaskQueue a job that
 * drains it.
 */
using System;
using System.Collections.Concurrent;
using Welletec.Pilot.Core;
using log4net;

namespace Welletec.Pilot.LocalStorage
{
    public interface IUnusedFilesCleaner
    {
        bool AddFileToDeletionQueue(Guid fileId);
        void StartFilesDeletion();
    }

    public class UnusedFilesCleaner : IUnusedFilesCleaner
    {
        private readonly IFileStorage _fileStorage;
        private readonly Common.IExceptionListener _exceptionListener;
        private readonly BlockingCollection<Guid> _queue = new BlockingCollection<Guid>();
        private readonly TaskQueue _deletionTaskQueue = new TaskQueue();

        public UnusedFilesCleaner(IFileStorage fileStorage, Common.IExceptionListener exceptionListener)
        {
            _fileStorage = fileStorage;
            _exceptionListener = exceptionListener;
        }

        public bool AddFileToDeletionQueue(Guid fileId)
        {
            // The collection has no bound, so this returns false only once adding has been marked
            // complete.
            return _queue.TryAdd(fileId);
        }

        public void StartFilesDeletion()
        {
            _deletionTaskQueue.EnqueueAsync(() =>
            {
                try
                {
                    // TryTake without a timeout returns false as soon as the collection is empty,
                    // so each job deletes only what is already queued.
                    while (_queue.TryTake(out Guid fileId))
                    {
                        _fileStorage.DeleteFile(fileId);
                    }
                }
                catch (Exception ex)
                {
                    // A failed deletion ends the drain, and IDs still queued wait for the next
                    // StartFilesDeletion call.
                    _exceptionListener.HandleError(ex);
                }
            });
        }
    }
}
