/*
 * Commits project files to the repository on one dedicated worker thread. Enqueue marks the file
 * as awaiting commit and records its id in _committing, so repeated requests are dropped until the
 * worker's finally releases it, then adds the file to a blocking queue. The worker waits until
 * OnWrite has been quiet for IsReadyCheckTimeout, then checks readiness on the prioritized queue.
 * An unready file goes back into the queue after a short one-shot timer. A ready file is turned
 * into a repository change (snapshot, local file, thumbnail), applied on the prioritized queue
 * and, if asked, unlocked. Dispose pushes a null item to wake the worker and then joins it.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using Welletec.Pilot.VirtualFileSystem.ProjectItems;
using Welletec.Pilot.VirtualFileSystem.Utils;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ClientCore.Extensions;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.LocalStorage;

namespace Welletec.Pilot.VirtualFileSystem.Queues
{   
    internal class CommitQueue : ICommitQueue, IVirtualDriveListener
    {
        /// <summary>
        /// A first commit needs more than CommitTimeout since the file's last write activity. An
        /// opened file must have been open at least MinOpenPeriod. IsReadyCheckTimeout is both the
        /// quiet window after drive writes and the delay before an unready file is retried.
        /// </summary>
        public static readonly TimeSpan CommitTimeout = TimeSpan.FromSeconds(1);
        public static readonly TimeSpan MinOpenPeriod = TimeSpan.FromSeconds(5);
        public static readonly TimeSpan IsReadyCheckTimeout = TimeSpan.FromMilliseconds(300);

        private readonly IVDriveProjectionsRepository _repository;
        private readonly IFileStorage _fileStorage;
        private readonly IPrioritizedQueue _prioritizedQueue;
        private readonly IExceptionListener _exceptionListener;
        private readonly IThumbnailProvider _thumbnailProvider;
        private readonly Thread _worker;
       
        private readonly BlockingCollection<ProjectFile> _queue = new BlockingCollection<ProjectFile>();
        /// <summary>
        /// Holds each id from Enqueue until the worker's finally, including while the file waits
        /// for a retry, so the same file is never in the queue twice.
        /// </summary>
        private readonly ConcurrentHashSet<Guid> _committing = new ConcurrentHashSet<Guid>();

        private volatile bool _stopped;
        /// <summary>
        /// Written by OnWrite and read by the worker's wait loop without a lock; the starting
        /// MinValue lets the first wait end at once.
        /// </summary>
        private DateTime _lastWriteTime = DateTime.MinValue;
        
        public CommitQueue(IVDriveProjectionsRepository repository, IFileStorage fileStorage, IPrioritizedQueue prioritizedQueue, IExceptionListener exceptionListener, IThumbnailProvider thumbnailProvider)
        {
            _repository = repository;
            _fileStorage = fileStorage;
            _prioritizedQueue = prioritizedQueue;
            _exceptionListener = exceptionListener;
            _thumbnailProvider = thumbnailProvider;

            _worker = new Thread(Processing) {Name = GetType().Name};
            _worker.Start();
        }

        public void Enqueue(ProjectFile projectFile)
        {
            if (projectFile == null)
            {
                throw new ArgumentNullException(nameof(projectFile));
            }

            // A present id means the file is queued, waiting for a retry or being committed. The
            // call is dropped, but an UnlockAfterCommit flag set by EnqueueWithUnlock stays on the
            // object and is honoured by that pending commit.
            if (_committing.Contains(projectFile.StorageItem.Id))
            {
                return;
            }

            var id = projectFile.StorageItem.Id;
            _fileStorage.AddAwaitingForCommit(id);

            // The flag and the id are set before Add, so the worker's finally clears both even when
            // it commits the file at once.
            projectFile.IsInCommitQueue = true;
            _committing.TryAdd(projectFile.StorageItem.Id);        
            EnqueueCore(projectFile);
        }

        public void EnqueueWithUnlock(ProjectFile projectFile)
        {            
            // The flag is set before Enqueue, so a commit that starts at once sees the unlock
            // request.
            projectFile.UnlockAfterCommit = true;
            Enqueue(projectFile);
        }

        private void Processing()
        {
            while (true)
            {
                var file = _queue.Take();
                // Dispose adds a null item to wake a blocked Take. The _stopped check also drops
                // any real file taken after stop, without clearing its flags.
                if (file == null || _stopped)
                {
                    return;
                }              

                WaitForEndOfWriteActivity();

                // Readiness reads file state, so it runs on the prioritized queue while this
                // thread waits for the result.
                var isReady = OnVirtualDriveQueue(() => IsReadyForCommit(file));
                if (!isReady)
                {
                    // The file keeps its id in _committing and IsInCommitQueue stays set. Example:
                    // a file last written 0.8 s ago fails the 1 s rule, is requeued 300 ms later
                    // and passes at about 1.1 s.
                    ExecuteDelayed(()=> EnqueueCore(file),IsReadyCheckTimeout);
                }
                else
                {
                    try
                    {
                        DoCommit(file);
                    }
                    catch (Exception e)
                    {
                        _exceptionListener.HandleError(e);
                    }
                    finally
                    {
                        _committing.TryRemove(file.StorageItem.Id);
                        // The flag is cleared through the prioritized queue at priority 1, after
                        // the commit or its error, so a failed commit can also be requested again.
                        OnVirtualDriveQueue(()=> file.IsInCommitQueue = false, 1);
                    }             
                }                             
            }
        }

        private void WaitForEndOfWriteActivity()
        {
            // Example: a write 100 ms ago gives one 300 ms sleep, then the loop ends. Steady
            // writes keep the worker here until they stop or the queue is disposed.
            while (DateTime.UtcNow - _lastWriteTime < IsReadyCheckTimeout && !_stopped)
            {                
                Thread.Sleep(IsReadyCheckTimeout);
            }
        }

        private void ExecuteDelayed(Action action, TimeSpan delay)
        {
            Timer timer = null;
            // The timer is captured in its own callback so it can dispose itself. The due time is
            // the delay and the period of -1 fires it only once, on a thread-pool thread.
            timer = new Timer(state =>
            {
                timer.Dispose();
                action.Invoke();
            }, null, (int)delay.TotalMilliseconds, -1);
        }

        private void EnqueueCore(ProjectFile projectFile)
        {
            // After stop, adds are ignored, so retry timers that fire after Dispose put nothing
            // back.
            if (_stopped)
            {
                return;
            }

            _queue.Add(projectFile);
        }

        private void DoCommit(ProjectFile projectFile)
        {
            // PrepareForCommit runs on the prioritized queue and yields the local file id that is
            // committed below.
            var fileId = OnVirtualDriveQueue(() => projectFile.PrepareForCommit());
            var modifier = _repository.NewModifier();
            var change = modifier.EditObject(projectFile.StorageItem.Id);

            // For a file already committed, the current state is saved as a snapshot before the
            // new local file is added. First the base file's thumbnail is added if the state has
            // none.
            if (projectFile.IsCommited)
            {
                AddThumbnailIfNotExist(change, _fileStorage.GetBaseFileId(fileId));
                change.CreateSnapshot(string.Empty);
            }

            change.AddLocalFile(fileId, projectFile.Name, projectFile.CreationTime, projectFile.LastAccessTime, projectFile.LastWriteTime, _fileStorage);

            if (projectFile.IsCommited)
            {
                // Both thumbnail calls stop when any thumbnail-like file exists, so this one adds
                // a thumbnail only if the earlier call did not.
                AddThumbnailIfNotExist(change, fileId);
            }           

            // Applying the change and removing the awaiting mark happen in one prioritized-queue
            // action. The unlock uses a second modifier only after the commit has been applied,
            // and clearing the flag first keeps it to one unlock per request.
            OnVirtualDriveQueue(() =>
            {
                modifier.Apply();
                _fileStorage.RemoveAwaitingForCommit(projectFile.StorageItem.Id);

                if (projectFile.UnlockAfterCommit)
                {
                    projectFile.UnlockAfterCommit = false;
                    var unlockModifier = _repository.NewModifier(MergeChangePolicy.OriginFirst);
                    unlockModifier.EditObject(projectFile.StorageItem.Id).Unlock();
                    unlockModifier.Apply();
                }
            });
        }

        private void AddThumbnailIfNotExist(IObjectChangeBuilder change, Guid? fileId)
        {
            if (fileId == null)
            {
                return;
            }

            // One thumbnail per state: nothing is generated if a thumbnail-like file is already in
            // the actual snapshot.
            if (change.Change.New.ActualFileSnapshot.Files.Any(x => FileExtensionHelper.IsThumbnailAlike(x.Name)))
            {
                return;
            }

            var actualFile = change.Change.New.ActualFileSnapshot.Files.FirstOrDefault(x => x.Id == fileId);
            if (actualFile == null)
            {
                return;
            }

            // A null provider, a file id missing from the snapshot or a null thumbnail all leave
            // the change unchanged.
            var thumbnail = _thumbnailProvider?.GetThumbnail(actualFile.Id, Path.GetExtension(actualFile.Name));
            if (thumbnail != null)
            {
                change.AddOrReplaceFile(thumbnail, thumbnail.Name, _fileStorage);
            }
        }

        private bool IsReadyForCommit(ProjectFile file)
        {
            // Committed files are ready after the quiet-write wait alone; only a first commit has
            // the extra checks below.
            return file.IsCommited || IsReadyForFirstCommit(file);
        }

        private bool IsReadyForFirstCommit(ProjectFile file)
        {
            // A default LastWriteActivity means no write has been seen yet, so the file keeps
            // being retried.
            if (file.LastWriteActivity == default(DateTime))
            {
                return false;
            }

            if (file.IsOpened && file.OpenPeriod < MinOpenPeriod)
            {
                return false;
            }

            // Empty files are committed only when CanBeEmpty allows their name.
            if (file.Size == 0 && !CanBeEmpty(file.Name))
            {
                return false;
            }


            return DateTime.UtcNow - file.LastWriteActivity > CommitTimeout;
        }

        private bool CanBeEmpty(string fileName)
        {
            // Names flagged by this third-party check are never committed while their size is 0.
            if (ThirdPartyTools.IsKompas3DFile(fileName))
            {
                return false;
            }

            return true;
        }

        private void OnVirtualDriveQueue(Action action, int priority = 2)
        {
            _prioritizedQueue.Invoke(action, priority);
        }

        private T OnVirtualDriveQueue<T>(Func<T> func, int priority = 2)
        {
            T result = default(T);
            // The result is set inside the delegate, so this relies on Invoke running it before it
            // returns.
            _prioritizedQueue.Invoke(() => result = func(), priority);
            return result;
        }

        public void Dispose()
        {
            // The null is added before _stopped is set, because EnqueueCore drops every add once
            // stopped.
            EnqueueCore(null);
            _stopped = true;
            _worker.Join();
        }

        public void OnWrite()
        {
            _lastWriteTime = DateTime.UtcNow;
        }
    }
}
