/*
 * Runs a caller-supplied handler over id ranges so callers can await until every id up to a given
 * value is processed, with at most one handler call running at a time. ProcessAsync records a
 * waiter and raises the target, and a caller that finds no worker running starts one on the thread
 * pool. The worker handles the span from the processed marker (exclusive) to the current target
 * (inclusive), advances the marker and releases every waiter at or below it, repeating until it
 * catches up. One lock guards all shared state, and the listener is invoked under that lock
 * whenever either marker moves.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    /// <summary>
    /// Processes ranges starting from the specified id.
    /// <remarks>It is expected to be used in callbacks to get new journal, redaction_journal or attach_journal entries. Ensures there is no concurrent processing of ranges.</remarks>
    /// </summary>
    class CatchUpProcessor
    {
        private readonly CatchUpProcessorHandler _handler;
        private readonly Action _listener;
        private readonly object _sync = new object();

        // monotonic markers
        private long _processedUpTo; // up to which processing is complete (inclusive)
        private long _targetUpTo;    // discovered maximum (inclusive)

        /// <summary>
        /// True from the moment a worker is scheduled until it exits under the lock; this flag
        /// keeps a second worker from starting.
        /// </summary>
        private bool _workerRunning;

        // ordered map: "up to which id" -> awaiters that should be completed when processed reaches this id
        private readonly SortedDictionary<long, List<TaskCompletionSource<bool>>> _waiters
            = new SortedDictionary<long, List<TaskCompletionSource<bool>>>();

        public CatchUpProcessor(long processedUpTo, CatchUpProcessorHandler handler, Action listener)
        {
            _processedUpTo = processedUpTo;
            _handler = handler;
            _listener = listener;
        }

        public long TargetUpTo => Volatile.Read(ref _targetUpTo);
        public long ProcessedUpTo => Volatile.Read(ref _processedUpTo);

        /// <summary>
        /// Processes range with the newest items up to the newId inclusive.
        /// </summary>
        public Task ProcessAsync(long newId)
        {
            TaskCompletionSource<bool> tcs;
            bool shouldStartWorker = false;

            lock (_sync)
            {
                // Already covered.
                if (newId <= _processedUpTo)
                    return Task.CompletedTask;

                // Continuations run asynchronously, so completing waiters inside the lock does not
                // run the awaiting code on the worker thread while it holds the lock.
                tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

                // Register awaiter for exactly newId
                if (!_waiters.TryGetValue(newId, out var list))
                {
                    list = new List<TaskCompletionSource<bool>>();
                    _waiters.Add(newId, list);
                }
                list.Add(tcs);

                // An id below the current target only adds a waiter, because the worker will pass
                // that id anyway.
                if (newId > _targetUpTo)
                {
                    _targetUpTo = newId;
                    _listener.Invoke();
                }

                if (!_workerRunning)
                {
                    _workerRunning = true;
                    shouldStartWorker = true;
                }
            }

            // Started outside the lock; the worker checks the markers again under the lock before
            // doing anything.
            if (shouldStartWorker)
                _ = Task.Run(WorkerLoopAsync);

            return tcs.Task;
        }


        private async Task WorkerLoopAsync()
        {
            while (true)
            {
                long fromExclusive;
                long toInclusive;

                lock (_sync)
                {
                    if (_targetUpTo <= _processedUpTo)
                    {
                        _workerRunning = false;
                        return;
                    }

                    fromExclusive = _processedUpTo;
                    // Everything found so far is handled in one batch: with processed at 10 and
                    // the target raised to 15 and then 20 before the worker looks, one handler
                    // call covers (10, 20].
                    toInclusive = _targetUpTo;
                }

                try
                {
                    // If ProcessAsync raises the target during this await, the next loop iteration
                    // handles the new tail, for example (20, 25].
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
                        // A failed range fails every pending waiter, including those for ids
                        // beyond that range. The processed marker stays where it was, so the next
                        // ProcessAsync call retries from the same starting id.
                        FailAllWaiters_NoThrow(ex);

                        _workerRunning = false;
                        return;
                    }
                }
            }
        }

        private void CompleteWaiters_NoThrow(long processedUpTo)
        {
            // SortedDictionary enumerates keys in ascending order, so the first entry holds the
            // smallest threshold. Waiters are released until a threshold above the processed
            // marker is reached: with waiters at 12, 15 and 30 and processed at 20, the first two
            // complete and 30 stays.
            while (_waiters.Count > 0)
            {
                using var enumerator = _waiters.GetEnumerator();
                enumerator.MoveNext();
                var first = enumerator.Current;

                var threshold = first.Key;
                if (threshold > processedUpTo) break;

                var list = first.Value;
                _waiters.Remove(threshold);

                foreach (var t in list)
                    t.TrySetResult(true);
            }
        }

        private void FailAllWaiters_NoThrow(Exception ex)
        {
            // Fail awaiters still waiting for unprocessed range.
            foreach (var kv in _waiters)
            {
                foreach (var t in kv.Value)
                    t.TrySetException(ex);
            }
            _waiters.Clear();
        }
    }
}
