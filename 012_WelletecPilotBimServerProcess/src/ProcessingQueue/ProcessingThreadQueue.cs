/*
 * Runs queued operations on worker threads that share one lock. Enqueue adds an operation to a
 * shared list and wakes every worker. Each worker waits until NextOperation finds a queued
 * operation whose group has nothing running, moves it to the running table, and runs its action
 * outside the lock with that operation's own cancellation token. Afterwards the worker removes it
 * and wakes the others, so the next operation of that group can start. Dequeue,
 * HasQueuedOrRunningOperation and Dispose use the same lock and tokens. A failure is logged and,
 * if the operations manager still shows the operation as not complete, ended there with the error;
 * a cancellation is only logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Welletec.Pilot.BimConverters.Core.ServerOperations;
using Welletec.Pilot.BimServer.Process.BimServerManager;
using log4net;

namespace Welletec.Pilot.BimServer.Process.ProcessingQueue
{
    /// <summary>
    /// Runs queued operations on a fixed number of worker threads. Operations of one group (a
    /// project, a model file, a journal) run one after another in the order they came; different
    /// groups run side by side. A count of zero uses one thread a processor.
    /// </summary>
    internal class ProcessingThreadQueue : IProcessingQueue, IDisposable
    {
        /// <summary>
        /// Written only by the workers: an info line for each cancelled operation and an error line
        /// for each failed one.
        /// </summary>
        private readonly ILog _logger;
        /// <summary>
        /// Used for cancellation requests and for ending failed operations; it is called outside
        /// the lock.
        /// </summary>
        private readonly IServerOperationsManager _operationsManager;
        /// <summary>
        /// Guards _queued, _running and _disposed, and is the monitor that workers wait on and that
        /// every change pulses.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Kept in arrival order, so NextOperation's first match is the oldest operation that may
        /// start.
        /// </summary>
        private readonly List<QueuedOperation> _queued = new List<QueuedOperation>();
        private readonly Dictionary<Guid, QueuedOperation> _running = new Dictionary<Guid, QueuedOperation>();
        /// <summary>
        /// Filled once by the constructor; Dispose neither joins nor reads these threads.
        /// </summary>
        private readonly List<Thread> _threads = new List<Thread>();
        private bool _disposed;

        public ProcessingThreadQueue(int threadCount, ILog logger, IServerOperationsManager operationsManager)
        {
            _logger = logger;
            _operationsManager = operationsManager;
            // Zero or a negative count falls back to the processor count, so 0 on an 8-processor
            // machine starts 8 workers.
            ThreadCount = threadCount <= 0 ? Environment.ProcessorCount : threadCount;
            for (var i = 0; i < ThreadCount; i++)
            {
                // Background threads do not keep the process alive, so a worker still running an
                // action does not block process exit.
                var thread = new Thread(Work) { IsBackground = true, Name = "BIM processing " + i };
                _threads.Add(thread);
                thread.Start();
            }
        }

        public int ThreadCount { get; }

        public void Enqueue(Guid groupId, Guid itemId, Guid operationId, ProcessType processType, Action<CancellationToken> action, DateTime sourceTimestamp = default)
        {
            lock (_lock)
            {
                // Once disposed the queue takes nothing, because no worker would ever run it.
                if (_disposed)
                    throw new ObjectDisposedException(nameof(ProcessingThreadQueue));
                _queued.Add(new QueuedOperation(groupId, itemId, operationId, processType, action, sourceTimestamp));
                // PulseAll rather than Pulse, because a single woken worker might be one that
                // cannot take this operation while every other one could.
                Monitor.PulseAll(_lock);
            }
        }

        /// <summary>
        /// A queued operation leaves the queue; a running one has its token cancelled. Either way
        /// the journal records the cancellation.
        /// </summary>
        public void Dequeue(Guid operationId)
        {
            lock (_lock)
            {
                // A queued operation is removed before any worker sees it, so its action never
                // runs.
                var queued = _queued.FirstOrDefault(x => x.OperationId == operationId);
                // A running operation cannot be stopped here; cancelling its token only tells the
                // action, which must watch the token itself. A worker disposes a token source only
                // under the lock and only when it removes the entry from _running, so a source
                // found here is never disposed yet.
                if (queued != null)
                    _queued.Remove(queued);
                else if (_running.TryGetValue(operationId, out var running))
                    running.Cancellation.Cancel();
            }
            // Called outside the lock and whatever was found, even when the id was neither queued
            // nor running.
            _operationsManager.RequestCancelOperation(operationId);
        }

        public bool HasQueuedOrRunningOperation(Guid groupId, Guid itemId, ProcessType? processType = null, DateTime? sourceTimestamp = null)
        {
            lock (_lock)
            {
                // A null processType or sourceTimestamp matches any value. An operation enqueued
                // without a timestamp holds default(DateTime), and only an equal filter matches
                // it.
                return _queued.Concat(_running.Values).Any(x => x.GroupId == groupId && x.ItemId == itemId
                    && (processType == null || x.ProcessType == processType)
                    && (sourceTimestamp == null || x.SourceTimestamp == sourceTimestamp));
            }
        }

        private void Work()
        {
            while (true)
            {
                QueuedOperation operation = null;
                lock (_lock)
                {
                    // The condition is checked again after every wake-up, because all workers wake
                    // and only one can take a given operation. Example: with group A running, A2
                    // queued before B1 is skipped and B1 is chosen.
                    while (!_disposed && (operation = NextOperation()) == null)
                        Monitor.Wait(_lock);
                    // Dispose empties the queue, so a disposed queue ends its workers here, before
                    // they run anything further.
                    if (_disposed)
                        return;
                    _queued.Remove(operation);
                    // Adding it to _running under the same lock is what stops another worker from
                    // starting a second operation of this group.
                    _running[operation.OperationId] = operation;
                }

                try
                {
                    // Runs without the lock, so enqueueing, dequeueing and other groups'
                    // operations go on while it works.
                    operation.Action(operation.Cancellation.Token);
                }
                catch (OperationCanceledException)
                {
                    // An action that throws on a cancelled token ends here and is not recorded as
                    // an error.
                    _logger.Info($"Operation {operation.OperationId} is canceled");
                }
                catch (Exception ex)
                {
                    _logger.Error($"Operation {operation.OperationId} failed", ex);
                    // Logging happens first, so the error is in the log even when recording it in
                    // the operations manager fails.
                    EndWithError(operation.OperationId, ex);
                }
                finally
                {
                    lock (_lock)
                    {
                        _running.Remove(operation.OperationId);
                        // The source is disposed in the same locked step that removes it from
                        // _running, so Dequeue and Dispose never cancel a disposed source.
                        operation.Cancellation.Dispose();
                        // Ending an operation may unblock a queued operation of the same group, so
                        // every waiting worker checks again.
                        Monitor.PulseAll(_lock);
                    }
                }
            }
        }

        /// <summary>
        /// An operation that failed without recording it is ended with the error here.
        /// </summary>
        private void EndWithError(Guid operationId, Exception ex)
        {
            try
            {
                // The comparison with false skips an operation the manager does not know (null).
                // An operation the action already completed is skipped too. A wrapped exception
                // reports its inner message.
                if (_operationsManager.GetOperation(operationId)?.Status.IsCompleteStatus() == false)
                    _operationsManager.EndOperationWithError(operationId, (ex.InnerException ?? ex).Message);
            }
            catch (Exception e)
            {
                _logger.Error($"Operation {operationId}: the error is not recorded", e);
            }
        }

        /// <summary>
        /// The first queued operation whose group has nothing running.
        /// </summary>
        private QueuedOperation NextOperation()
        {
            // Scans every running operation for each queued one. An empty running table lets the
            // first queued operation through; an empty queue returns null, and the worker waits.
            return _queued.FirstOrDefault(x => _running.Values.All(r => r.GroupId != x.GroupId));
        }

        public void Dispose()
        {
            lock (_lock)
            {
                if (_disposed)
                    return;
                // Set under the lock, so no Enqueue can slip in between this flag and the clearing
                // of the queue.
                _disposed = true;
                // Only signals running actions; Dispose returns without waiting for them to stop.
                foreach (var running in _running.Values)
                    running.Cancellation.Cancel();
                // Dropped operations are not reported to the operations manager, unlike those
                // removed through Dequeue.
                _queued.Clear();
                // Wakes every idle worker so it sees _disposed and leaves its loop.
                Monitor.PulseAll(_lock);
            }
        }

        private class QueuedOperation
        {
            public QueuedOperation(Guid groupId, Guid itemId, Guid operationId, ProcessType processType, Action<CancellationToken> action, DateTime sourceTimestamp)
            {
                GroupId = groupId;
                ItemId = itemId;
                OperationId = operationId;
                ProcessType = processType;
                Action = action;
                SourceTimestamp = sourceTimestamp;
            }

            public Guid GroupId { get; }
            public Guid ItemId { get; }
            public Guid OperationId { get; }
            public ProcessType ProcessType { get; }
            public Action<CancellationToken> Action { get; }
            public DateTime SourceTimestamp { get; }
            /// <summary>
            /// Each operation owns its own source from creation, so cancelling one never touches
            /// another.
            /// </summary>
            public CancellationTokenSource Cancellation { get; } = new CancellationTokenSource();
        }
    }
}
