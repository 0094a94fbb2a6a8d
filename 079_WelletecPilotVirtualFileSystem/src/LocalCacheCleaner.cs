/*
 * Deletes cached files one at a time on a background task queue and reports progress while it
 * does. AddFile puts ids into a thread-safe queue. Start schedules a pass that drains that queue,
 * deletes each file through the storage the factory returns, and counts progress. At the end the
 * pass tells the pilot storage which files were actually removed. The progress counters and the
 * disposed and in-progress flags are inherited, and AddFile, the pass and whatever clears the
 * in-progress flag all share them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.LocalStorage;

namespace Welletec.Pilot.VirtualFileSystem
{
    public class LocalCacheCleaner : ProgressSubject, ILocalCacheCleaner
    {
        private readonly Func<IFileStorage> _getFileStorage;
        private readonly IExceptionListener _exceptionListener;
        private readonly IPilotStorage _pilotStorage;
        private readonly BlockingCollection<Guid> _queue = new BlockingCollection<Guid>();
        private readonly TaskQueue _deletionTaskQueue = new TaskQueue();

        public LocalCacheCleaner(Func<IFileStorage> getFileStorage, IExceptionListener exceptionListener, IPilotStorage pilotStorage)
        {
            _getFileStorage = getFileStorage;
            _exceptionListener = exceptionListener;
            _pilotStorage = pilotStorage;
        }

        public bool AddFile(Guid fileId)
        {
            if (_isDisposed)
                return false;

            // BlockingCollection accepts duplicates, so an id added twice is taken and deleted
            // twice, and it also counts twice toward the total.
            if (!_queue.TryAdd(fileId))
                return false;

            Interlocked.Increment(ref _total);
            return true;
        }

        public override void Start()
        {
            _deletionTaskQueue.EnqueueAsync(() =>
            {
                // A pass that starts after disposal sends no notification at all, because it
                // returns before the try block.
                if (_isDisposed)
                    return;

                _inProgress = true;
                var isCompleted = false;

                var filesCleared = new List<Guid>();
                try
                {
                    _processed = 0;
                    // Total is reset to what is queued now, so 4 waiting ids give 0 of 4. Ids
                    // added during the pass still raise it through AddFile.
                    _total = _queue.Count;

                    NotifyProgress();

                    while (_queue.TryTake(out var id))
                    {
                        // Once the in-progress flag is cleared elsewhere, the remaining ids are
                        // discarded without being deleted, and the finally block reports a cancel.
                        if (!_inProgress)
                        {
                            while (_queue.TryTake(out _));
                            return;
                        }

                        var fileStorage = _getFileStorage();
                        // A null storage or a failed delete still counts the id as processed but
                        // leaves it out of the cleared list.
                        if (fileStorage != null && fileStorage.DeleteFile(id))
                            filesCleared.Add(id);


                        Interlocked.Increment(ref _processed);
                        NotifyProgress();
                    }
                    isCompleted = true;
                }
                catch (Exception e)
                {
                    _exceptionListener.HandleError(e);
                }
                finally
                {
                    _inProgress = false;
                    // Runs on success, cancel and error alike, so files deleted before a stop are
                    // still reported. The list may be empty.
                    _pilotStorage.NotifyFilesCleared(filesCleared);
                    if (isCompleted)
                    {
                        NotifyFinish();
                    }
                    else
                    {
                        NotifyCanceled();
                    }
                }
            });
        }
    }
}
