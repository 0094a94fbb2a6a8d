/*
 * Routes changeset processing per user, giving each creator id its own task queue so that one
 * user's changesets share a queue while other users use theirs. A concurrent dictionary holds the
 * entries and is shared by enqueueing threads and a timer that removes and disposes queues idle
 * past the inactivity timeout. A per-entry lock keeps enqueueing and removal from both claiming
 * the same entry. A closed or marked entry is replaced with a fresh one on the next enqueue.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server;

public class UserChangesetQueue : IChangesetQueue, IAsyncDisposable
{
    private readonly ILog _logger;
    private readonly Func<IChannelTaskQueue> _queueFactory;
    /// <summary>
    /// The constructor overwrites this initializer, applying the same 10-minute default.
    /// </summary>
    private readonly TimeSpan _inactivityTimeout = TimeSpan.FromMinutes(10);
    private readonly Timer _cleanupTimer;
    private readonly ConcurrentDictionary<long, UserQueueEntry> _userQueues = new();
    private readonly object _cleanupLock = new();
    private bool _disposed = false;
    private IClock _clock;

    public UserChangesetQueue(
        Func<IChannelTaskQueue>? queueFactory = null,
        TimeSpan? inactivityTimeout = null,
        TimeSpan? cleanupInterval = null,
        IClock? clock = null,
        ILog? logger = null)
    {
        _logger = logger ?? LogManager.GetLogger(typeof(UserChangesetQueue)); 
        _queueFactory = queueFactory ?? (() => new ChannelTaskQueue());
        _clock = clock ?? new SystemClock();

        _inactivityTimeout = inactivityTimeout ?? TimeSpan.FromMinutes(10);
        var interval = cleanupInterval ?? TimeSpan.FromMinutes(10);
        // The first cleanup runs one interval after construction and then once per interval.
        _cleanupTimer = new Timer(CleanupInactiveQueues, null, interval, interval);
    }

    public Task EnqueueChangesetAsync(DChangesetData changesetData, Func<DChangesetData, CancellationToken, Task> processFunc, CancellationToken ct)
    {
        if (_disposed) 
            throw new ObjectDisposedException("User changeset queue");
        if (changesetData == null) 
            throw new ArgumentNullException(nameof(changesetData));
        if (processFunc == null) 
            throw new ArgumentNullException(nameof(processFunc));

        var userId = changesetData.CreatorId;

        // Each pass either enqueues, replaces an unusable entry, or loses a race and tries again
        // with whatever the dictionary now holds.
        while (true)
        {
            if (_userQueues.TryGetValue(userId, out var entry))
            {
                // TryUse fails when the entry's queue is closed or cleanup has already marked it.
                if (entry.TryUse(out var queue))
                    return queue!.EnqueueAsync(async token => await processFunc(changesetData, token), ct);

                var replacement = new UserQueueEntry(_queueFactory(), _clock);

                // TryUpdate swaps only if this exact entry is still stored; if another thread
                // replaced it first, the loop just retries.
                if (_userQueues.TryUpdate(userId, replacement, entry))
                {
                    // DateTime.MaxValue makes any last-use time old enough, so only a busy queue
                    // or an existing mark prevents disposal here; disposal then runs without being
                    // awaited.
                    if (entry.TryLockForRemoval(DateTime.MaxValue)) // IsClosed? удаляем сразу безо всяких разговоров
                        SafeDisposeQueueAsync(entry);
                }

                continue;
            }

            // If another thread added an entry first, TryAdd fails and the next pass uses that
            // entry.
            var newEntry = new UserQueueEntry(_queueFactory(), _clock);
            if (_userQueues.TryAdd(userId, newEntry))
                if (newEntry.TryUse(out var newQueue))
                    return newQueue!.EnqueueAsync(async token => await processFunc(changesetData, token), ct);
        }
    }

    /// <summary>
    /// Polls every 100 ms for up to 30 seconds, about 300 polls, for pending tasks to drain, then
    /// disposes the queue even if tasks remain. Errors are logged rather than thrown because
    /// callers do not await this.
    /// </summary>
    private async Task SafeDisposeQueueAsync(UserQueueEntry entry)
    {
        try
        {
            var timeout = TimeSpan.FromSeconds(30);
            var start = _clock.UtcNow;
            while (entry.IsProcessing && (_clock.UtcNow - start) < timeout)
                await Task.Delay(100);

            await entry.Queue.DisposeAsync();
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }
        finally
        {
            // Clearing the mark does not reopen the entry, since its queue was closed for new
            // tasks when the mark was set and the entry is no longer in the dictionary.
            entry.ClearRemovalFlag();
        }
    }

    internal bool HasQueue(long userId) => _userQueues.ContainsKey(userId);

    /// <summary>
    /// Чистит очереди. одновременно может выполняться только один поток (исполнение полгается на Timer и там все всегда по одному потоку работает).
    /// Есть вероятность двойного выполнения при вызове DisposeAsync. В этом случае сделаем вид, что этого не вызывали
    /// </summary>
    internal void CleanupInactiveQueues(object? state)
    {
        if (_disposed) 
            return;
        // Waits at most one second for the lock, which DisposeAsync also takes; a tick that cannot
        // get it skips this round.
        if (!Monitor.TryEnter(_cleanupLock, TimeSpan.FromSeconds(1)))
            return;

        try
        {
            // With a 10-minute timeout and current time T, the cutoff is T minus 10 minutes: an
            // entry last used 11 minutes ago qualifies and one used 9 minutes ago is kept.
            var cutoff = _clock.UtcNow - _inactivityTimeout;

            // ToArray snapshots the pairs so the dictionary can change during the loop.
            foreach (var kvp in _userQueues.ToArray())
            {
                var userId = kvp.Key;
                var entry = kvp.Value;

                // Fails for recently used, busy or already marked entries; on success the queue
                // has also been closed to new tasks.
                if (!entry.TryLockForRemoval(cutoff))
                    continue;

                // Removes only this exact entry; if EnqueueChangesetAsync already replaced it, the
                // mark held here still makes this pass responsible for disposing the old entry.
                _userQueues.TryRemove(new KeyValuePair<long, UserQueueEntry>(userId, entry));
                // Not awaited, so the timer thread is not held for up to 30 seconds per entry.
                SafeDisposeQueueAsync(entry);
            }
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }
        finally
        {
            Monitor.Exit(_cleanupLock);
        }
    }

    /// <summary>
    /// Only the first call does work. The timer is stopped first so no new cleanup starts, and the
    /// lock waits out a running cleanup pass; queue disposals are started but not awaited.
    /// </summary>
    public ValueTask DisposeAsync()
    {
        if (_disposed) return ValueTask.CompletedTask;
        _disposed = true;

        _cleanupTimer?.Dispose();

        lock (_cleanupLock)
        {
            foreach (var kvp in _userQueues)
            {
                kvp.Value.Queue.CloseForNewTasks();

                // при dispose не важны решения принятые CleanupInactiveQueues, дадим очередям поработать, а остальное решает GC
                _ = kvp.Value.Queue.DisposeAsync(); 
            }
        }

        _userQueues.Clear();

        return ValueTask.CompletedTask;
    }

    /// <summary>
    /// Pairs a queue with its last-use time and a removal mark. The mark is written under _syncRoot
    /// and read with Volatile, so IsMarkedForRemoval can be checked without the lock.
    /// </summary>
    private class UserQueueEntry
    {
        public IChannelTaskQueue Queue { get; }
        public DateTime LastUsed { get; private set; }
        /// <summary>
        /// Busy means either of the queue's pending counters reports work; a busy entry is never
        /// marked.
        /// </summary>
        public bool IsProcessing => Queue.HasPendingTasks || Queue.PendingTaskCount > 0;
        public bool IsClosed => Queue.IsClosed;
        public bool IsMarkedForRemoval => Volatile.Read(ref _isBeingRemoved) == 1;

        private readonly object _syncRoot = new(); // этот лок защищает от попытки удалять недавно использованую очередь.	
        private int _isBeingRemoved = 0; // сделано атомиком, чтобы CleanupInactiveQueues блокировал элемент для удаления под lock-ом, без блокировки его также для присоединения задач
        private IClock _clock;

        // TryUse и TryLockForRemoval блокируют одинм локом - эти два метода не могут выполняться одновременно.

        public UserQueueEntry(IChannelTaskQueue queue, IClock? clock = null)
        {
            Queue = queue;
            _clock = clock ?? new SystemClock();
            // Starting LastUsed at creation keeps a brand-new entry from looking idle.
            LastUsed = _clock.UtcNow;
        }

        public bool TryUse(out IChannelTaskQueue? queue)
        {
            lock (_syncRoot)
            {
                if (IsMarkedForRemoval || IsClosed)
                {
                    queue = null;
                    return false;
                }

                // Updating LastUsed under the lock makes a later removal attempt see the fresh
                // time before it can mark the entry.
                LastUsed = _clock.UtcNow;
                queue = Queue;
                return true;
            }
        }

        public bool TryLockForRemoval(DateTime cutoffTime)
        {
            lock (_syncRoot)
            {
                // Only a time strictly older than the cutoff qualifies; an equal time keeps the
                // entry.
                if (LastUsed >= cutoffTime)
                    return false;
                if (IsProcessing) // если задачи выполняются, никому не отдавать
                    return false;
                if (IsMarkedForRemoval) // двойная работа недопустима
                    return false;

                _isBeingRemoved = 1;
                Queue.CloseForNewTasks();

                return true;
            }
        }

        public void ClearRemovalFlag()
        {
            lock (_syncRoot)
            {
                Volatile.Write(ref _isBeingRemoved, 0);
            }
        }
    }
}
