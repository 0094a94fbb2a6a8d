/*
 * Base class for controllers that react to documents being opened and closed. OnOpened and
 * OnClosed push files into two blocking queues. Each queue is drained by its own thread, started
 * in the constructor. An open is handled after a MinOpenPeriod timer on the prioritized queue; if
 * ProcessOpen accepts the file, its id goes into _openedIds. Only files with recorded ids have
 * their closes queued. A close is skipped if the file was reopened, re-queued after
 * MaxClosedPeriod while IsReady is false, and otherwise passed to ProcessClose, after which the id
 * is removed. Dispose completes both queues and waits for the threads.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using Welletec.Pilot.Common;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VirtualFileSystem.ProjectItems;

namespace Welletec.Pilot.VirtualFileSystem.Queues
{
    abstract class OpenCloseQueue : IOpenCloseController
    {
        private readonly IExceptionListener _exceptionListener;
        private readonly IPrioritizedQueue _prioritizedQueue;
        private readonly BlockingCollection<ProjectFile> _openQueue = new BlockingCollection<ProjectFile>();
        private readonly BlockingCollection<ProjectFile> _closeQueue = new BlockingCollection<ProjectFile>();
        private readonly Thread _openWorker;
        private readonly Thread _closeWorker;
        /// <summary>
        /// Links the open and close paths: ids are added after an accepted open and removed after a
        /// processed close.
        /// </summary>
        protected readonly ConcurrentHashSet<Guid> _openedIds = new ConcurrentHashSet<Guid>();

        public OpenCloseQueue(IExceptionListener exceptionListener, IPrioritizedQueue prioritizedQueue)
        {
            _exceptionListener = exceptionListener;
            _prioritizedQueue = prioritizedQueue;

            // Both threads start here, before a derived constructor body runs. They block on the
            // empty queues until the first callback arrives.
            _openWorker = new Thread(ProcessingOpenQueue) { Name = GetType().Name + "opening" };
            _openWorker.Start();
            _closeWorker = new Thread(ProcessingCloseQueue) { Name = GetType().Name + "closing" };
            _closeWorker.Start();
        }

        public virtual void Dispose()
        {
            // CompleteAdding lets each consuming loop finish once its queue is drained, so the
            // following Join calls can return.
            _openQueue.CompleteAdding();
            _closeQueue.CompleteAdding();
            _openWorker.Join();
            _closeWorker.Join();
        }

        /// <summary>
        /// Callback после открытия документа средствами Windows
        /// </summary>
        public void OnOpened(ProjectItem item)
        {
            if (!(item is ProjectFile projectFile))
            {
                return;
            }

            if (_openedIds.Contains(projectFile.StorageItem.Id))
            {
                //повторное открытие, когда эта логика должна быть уже запущена
                return;
            }

            EnqueueOpenOp(projectFile);
        }

        private void EnqueueOpenOp(ProjectFile projectFile)
        {
            // This check drops new opens after Dispose instead of adding them to a completed
            // collection.
            if (_openQueue.IsAddingCompleted)
            {
                return;
            }

            _openQueue.Add(projectFile);
        }

        /// <summary>
        /// Callback после закрытия документа средствами Windows
        /// </summary>
        public void OnClosed(ProjectItem item)
        {
            if (!(item is ProjectFile projectFile))
            {
                return;
            }

            if (!_openedIds.Contains(projectFile.StorageItem.Id))
            {
                return;
            }

            EnqueueCloseOp(projectFile);
        }

        private void EnqueueCloseOp(ProjectFile projectFile)
        {
            // Also drops close retries that a delayed timer re-enqueues after Dispose.
            if (_closeQueue.IsAddingCompleted)
            {
                return;
            }

            _closeQueue.Add(projectFile);
        }

        protected virtual TimeSpan MinOpenPeriod => TimeSpan.FromSeconds(5);

        protected virtual TimeSpan MaxClosedPeriod => TimeSpan.FromSeconds(5);

        private void ProcessingOpenQueue()
        {
            foreach (var item in _openQueue.GetConsumingEnumerable())
            {
                try
                {
                    // With a nonzero MinOpenPeriod, this only starts a timer, so the try block
                    // covers scheduling. The open step itself runs later from the timer's Elapsed
                    // handler.
                    ExecuteDelayed(() => { OnVirtualDriveQueue(() => { if (ProcessOpen(item)) { _openedIds.TryAdd(item.StorageItem.Id); } }); }, MinOpenPeriod);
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
                        // A file reopened before processing keeps its id, so it stays recorded and
                        // the next close is queued again.
                        if (projectFile.IsOpened)
                        {
                            return;
                        }
                        if (!IsReady(projectFile))
                        {
                            // Not ready yet, so the file is re-added to the close queue after
                            // MaxClosedPeriod. It repeats until IsReady passes or the file is
                            // reopened.
                            ExecuteDelayed(() => EnqueueCloseOp(projectFile), MaxClosedPeriod);
                            return;
                        }
                        ProcessClose(projectFile);
                        // The id is removed regardless of ProcessClose's result.
                        _openedIds.TryRemove(projectFile.StorageItem.Id);
                    });
                }
                catch (Exception ex)
                {
                    _exceptionListener.HandleError(ex);
                }
            }
        }

        /// <summary>
        /// By default, a file is ready once it has been closed longer than MaxClosedPeriod, five
        /// seconds unless overridden.
        /// </summary>
        protected virtual bool IsReady(ProjectFile projectFile) => projectFile.ClosePeriod > MaxClosedPeriod;

        protected abstract bool ProcessClose(ProjectFile projectFile);

        private void OnVirtualDriveQueue(Action action)
        {
            _prioritizedQueue.Invoke(action, 2);
        }

        private void ExecuteDelayed(Action action, TimeSpan delay)
        {
            // A zero delay runs the action inline on the calling worker thread.
            if (delay == TimeSpan.FromSeconds(0))
            {
                action();
                return;
            }
            // Each delay gets its own timer, which HandleAction stops and disposes before running
            // the action, so the action runs once.
            var timer = new System.Timers.Timer() { Interval = delay.TotalMilliseconds };
            timer.Elapsed += (sender, e) => HandleAction(sender, e, action);
            timer.Start();
        }

        private void HandleAction(object sender, System.Timers.ElapsedEventArgs e, Action action)
        {
            var timer = (System.Timers.Timer)sender;
            timer.Stop();
            timer.Dispose();
            action();
        }
    }
}
