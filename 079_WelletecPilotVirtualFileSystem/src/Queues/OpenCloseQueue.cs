using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VirtualFileSystem.ProjectItems;

namespace Welletec.Pilot.VirtualFileSystem.Queues
{
    /// <summary>
    /// Feeds the opens and closes the file system reports into two blocking queues, each drained
    /// by its own thread; the work runs on the drive's prioritized queue. An open is processed
    /// after MinOpenPeriod if the file is still open; a close once the file has stayed closed
    /// longer than MaxClosedPeriod. The drive's items hold no open times, so they are kept here.
    /// </summary>
    public abstract class OpenCloseQueue : IOpenCloseController
    {
        private readonly IExceptionListener _exceptionListener;
        private readonly IPrioritizedQueue _prioritizedQueue;
        private readonly BlockingCollection<ProjectFile> _openQueue = new BlockingCollection<ProjectFile>();
        private readonly BlockingCollection<ProjectFile> _closeQueue = new BlockingCollection<ProjectFile>();
        private readonly ConcurrentDictionary<Guid, DateTime> _openedAt = new ConcurrentDictionary<Guid, DateTime>();
        private readonly ConcurrentDictionary<Guid, DateTime> _closedAt = new ConcurrentDictionary<Guid, DateTime>();
        private readonly Thread _openWorker;
        private readonly Thread _closeWorker;

        /// <summary>
        /// The files whose ProcessOpen returned true; only these get close handling.
        /// </summary>
        protected readonly ConcurrentDictionary<Guid, bool> _openedIds = new ConcurrentDictionary<Guid, bool>();

        protected OpenCloseQueue(IExceptionListener exceptionListener, IPrioritizedQueue prioritizedQueue)
        {
            _exceptionListener = exceptionListener;
            _prioritizedQueue = prioritizedQueue;
            _openWorker = new Thread(ProcessingOpenQueue) { Name = GetType().Name + "opening", IsBackground = true };
            _openWorker.Start();
            _closeWorker = new Thread(ProcessingCloseQueue) { Name = GetType().Name + "closing", IsBackground = true };
            _closeWorker.Start();
        }

        public virtual void Dispose()
        {
            _openQueue.CompleteAdding();
            _closeQueue.CompleteAdding();
            _openWorker.Join();
            _closeWorker.Join();
        }

        public void OnOpened(ProjectItem item)
        {
            if (!(item is ProjectFile projectFile))
                return;
            var id = projectFile.StorageItem.Id;
            _openedAt.TryAdd(id, DateTime.UtcNow);
            _closedAt.TryRemove(id, out _);
            // A file opened again while its logic runs is not queued twice.
            if (_openedIds.ContainsKey(id))
                return;
            if (!_openQueue.IsAddingCompleted)
                _openQueue.Add(projectFile);
        }

        public void OnClosed(ProjectItem item)
        {
            if (!(item is ProjectFile projectFile))
                return;
            var id = projectFile.StorageItem.Id;
            _openedAt.TryRemove(id, out _);
            _closedAt[id] = DateTime.UtcNow;
            // Closes of files never accepted on open are ignored.
            if (_openedIds.ContainsKey(id))
                EnqueueCloseOp(projectFile);
        }

        private void EnqueueCloseOp(ProjectFile projectFile)
        {
            if (!_closeQueue.IsAddingCompleted)
                _closeQueue.Add(projectFile);
        }

        protected virtual TimeSpan MinOpenPeriod => TimeSpan.FromSeconds(5);

        protected virtual TimeSpan MaxClosedPeriod => TimeSpan.FromSeconds(5);

        /// <summary>
        /// How long the file has been open; zero when it is closed.
        /// </summary>
        protected TimeSpan OpenPeriod(ProjectFile file)
        {
            return _openedAt.TryGetValue(file.StorageItem.Id, out var openedAt) ? DateTime.UtcNow - openedAt : TimeSpan.Zero;
        }

        /// <summary>
        /// How long the file has been closed; zero while it is open.
        /// </summary>
        protected TimeSpan ClosePeriod(ProjectFile file)
        {
            return _closedAt.TryGetValue(file.StorageItem.Id, out var closedAt) ? DateTime.UtcNow - closedAt : TimeSpan.Zero;
        }

        private void ProcessingOpenQueue()
        {
            foreach (var item in _openQueue.GetConsumingEnumerable())
            {
                try
                {
                    ExecuteDelayed(() => OnVirtualDriveQueue(() =>
                    {
                        if (ProcessOpen(item))
                            _openedIds.TryAdd(item.StorageItem.Id, true);
                    }), MinOpenPeriod);
                }
                catch (Exception ex)
                {
                    _exceptionListener.HandleError(ex);
                }
            }
        }

        protected abstract bool ProcessOpen(ProjectFile item);

        private void ProcessingCloseQueue()
        {
            foreach (var projectFile in _closeQueue.GetConsumingEnumerable())
            {
                try
                {
                    OnVirtualDriveQueue(() =>
                    {
                        // Opened again: the close is dropped, the next close is handled.
                        if (projectFile.IsOpened)
                            return;
                        if (!IsReady(projectFile))
                        {
                            ExecuteDelayed(() => EnqueueCloseOp(projectFile), MaxClosedPeriod);
                            return;
                        }
                        ProcessClose(projectFile);
                        _openedIds.TryRemove(projectFile.StorageItem.Id, out _);
                    });
                }
                catch (Exception ex)
                {
                    _exceptionListener.HandleError(ex);
                }
            }
        }

        protected virtual bool IsReady(ProjectFile projectFile) => ClosePeriod(projectFile) > MaxClosedPeriod;

        protected abstract bool ProcessClose(ProjectFile projectFile);

        private void OnVirtualDriveQueue(Action action)
        {
            _prioritizedQueue.Invoke(action, VirtualDriveQueuePriority.COMMIT_PRIORITY);
        }

        private static void ExecuteDelayed(Action action, TimeSpan delay)
        {
            if (delay == TimeSpan.Zero)
            {
                action();
                return;
            }
            // Task.Delay's timer stays referenced until it fires (an unreferenced timer object may
            // be collected before it does).
            Task.Delay(delay).ContinueWith(_ => action());
        }
    }
}
