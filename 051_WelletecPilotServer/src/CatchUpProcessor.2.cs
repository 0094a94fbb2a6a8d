/*
 * Catches processing up to the highest id it has been asked about, running the handler over ranges
 * of ids in batches on one background worker. ProcessAsync registers a waiter for an id, raises
 * the target and starts the worker if it is idle. The worker repeatedly hands the range
 * (processed, target] to the handler and then completes every waiter at or below the new processed
 * mark. All shared state is guarded by _sync, and the listener is invoked while that lock is held
 * whenever either mark moves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    internal class CatchUpProcessor
    {
        private readonly CatchUpProcessorHandler _handler;
        private readonly Action _listener;

        /// <summary>
        /// Only the worker advances this, and only after the handler for the range succeeds, so a
        /// failed batch is retried from the same point next time.
        /// </summary>
        private long _processedUpTo;               // inclusive
        private long _targetUpTo;                  // inclusive (best-effort, real)

        private readonly object _sync = new object();
        /// <summary>
        /// Waiters are kept sorted by id so they can be completed from the smallest id up, stopping
        /// at the first one not yet covered.
        /// </summary>
        private readonly SortedDictionary<long, List<TaskCompletionSource<bool>>> _waiters = new SortedDictionary<long, List<TaskCompletionSource<bool>>>();
        /// <summary>
        /// True while a worker loop exists. It ensures at most one worker runs and that a new call
        /// restarts it after it exits.
        /// </summary>
        private bool _workerRunning;

        public CatchUpProcessor(long processedUpTo, CatchUpProcessorHandler handler, Action listener)
        {
            _processedUpTo = processedUpTo;
            _handler = handler;
            _listener = listener;
        }

        /// <summary>
        /// Volatile.Read gives lock-free callers an untorn 64-bit value, but it may be stale by the
        /// time it is used.
        /// </summary>
        public long TargetUpTo => Volatile.Read(ref _targetUpTo);

        public long ProcessedUpTo => Volatile.Read(ref _processedUpTo);

        public Task ProcessAsync(long newId)
        {
            lock (_sync)
            {
                // Ids already covered complete at once with no waiter. For example, with
                // processed=10, ProcessAsync(7) returns a completed task.
                if (newId <= _processedUpTo)
                    return Task.CompletedTask;

                // Continuations run asynchronously so that completing the task inside the lock
                // never runs awaiting code while _sync is held.
                var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

                if (!_waiters.TryGetValue(newId, out var list))
                {
                    list = new List<TaskCompletionSource<bool>>();
                    _waiters.Add(newId, list);
                }

                list.Add(tcs);

                // The target only grows. For example, with target=15, a call for 12 adds a waiter
                // but leaves the target and the listener alone.
                if (newId > _targetUpTo)
                {
                    _targetUpTo = newId;
                    _listener.Invoke();
                }

                if (!_workerRunning)
                {
                    _workerRunning = true;
                    _ = Task.Run(WorkerLoopAsync); // fire-and-forget, без capture контекста
                }

                return tcs.Task;
            }
        }

        private async Task WorkerLoopAsync()
        {
            while (true)
            {
                long fromExclusive;
                long toInclusive;

                lock (_sync)
                {
                    // The worker clears its own flag under the same lock that ProcessAsync checks,
                    // so a request arriving just after this test starts a new worker.
                    if (_targetUpTo <= _processedUpTo)
                    {
                        _workerRunning = false;
                        return;
                    }

                    fromExclusive = _processedUpTo;
                    // Requests arriving while the handler runs only raise _targetUpTo, so they
                    // become the next batch. For example, processed=10 and target=12 give the
                    // range (10,12]. A call for 15 during that run then gives (12,15].
                    toInclusive = _targetUpTo;
                }

                try
                {
                    await _handler(fromExclusive, toInclusive).ConfigureAwait(false);

                    lock (_sync)
                    {
                        _processedUpTo = toInclusive;
                        _listener.Invoke();
                        CompleteWaiters_NoThrow(_processedUpTo);
                    }
                }
                catch (Exception ex)
                {
                    lock (_sync)
                    {
                        // One failure fails every pending waiter, including those for ids beyond
                        // the failed range. The processed mark stays where it was.
                        FailAllWaiters_NoThrow(ex);
                        _workerRunning = false;
                        return;
                    }
                }
            }
        }

        private void CompleteWaiters_NoThrow(long processedUpTo)
        {
            while (_waiters.Count > 0)
            {
                var first = _waiters.Keys.First();
                // Waiters above the processed mark stay registered for a later batch.
                if (first > processedUpTo) break;

                var list = _waiters[first];
                _waiters.Remove(first);

                foreach (var tcs in list)
                    tcs.TrySetResult(true);
            }
        }

        private void FailAllWaiters_NoThrow(Exception ex)
        {
            foreach (var kv in _waiters)
            {
                foreach (var tcs in kv.Value)
                    tcs.TrySetException(ex);
            }

            _waiters.Clear();
        }
    }
}
