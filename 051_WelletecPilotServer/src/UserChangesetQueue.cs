/*
 * Routes changesets into per-user task queues: each creator id gets its own queue entry, and every
 * changeset of that user is handed to that queue. A timer periodically closes and disposes entries
 * idle longer than the inactivity timeout, and an enqueue that finds a closed or marked entry
 * swaps in a fresh one. UserQueueEntry keeps last-use time and a removal mark under one lock so an
 * entry is not handed out once cleanup has claimed it. DisposeAsync stops the timer and closes
 * every queue.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using log4net;

namespace Welletec.Pilot.Server;

public class UserChangesetQueue : IChangesetQueue, IAsyncDisposable
{
    private readonly ILog _logger;
    private readonly ConcurrentDictionary<long, UserQueueEntry> _userQueues = new();
    private readonly Func<IChannelTaskQueue> _queueFactory;
    private readonly Timer _cleanupTimer;
    private readonly TimeSpan _inactivityTimeout = TimeSpan.FromMinutes(10);
    private readonly object _cleanupLock = new();

    private IClock _clock;

    private bool _disposed;
        
    public UserChangesetQueue(
        Func<IChannelTaskQueue> queueFactory = null,
        TimeSpan? inactivityTimeout = null,
        TimeSpan? cleanupInterval = null,
        IClock clock = null,
        ILog logger = null)
    {
        _logger = logger ?? LogManager.GetLogger(typeof(UserChangesetQueue));
        _queueFactory = queueFactory ?? (() => new ChannelTaskQueue());
        _clock = clock ?? new SystemClock();
        _inactivityTimeout = inactivityTimeout ?? TimeSpan.FromMinutes(10);
        var cleanupPeriod = cleanupInterval ?? TimeSpan.FromMinutes(10);
        // The first cleanup fires one period after construction and then every period; both
        // timeout and period default to 10 minutes.
        _cleanupTimer = new Timer(CleanupInactiveQueues, null, cleanupPeriod, cleanupPeriod);
    }
    
    public Task EnqueueChangesetAsync(
        DChangesetData changesetData,
        Func<DChangesetData, CancellationToken, Task> processFunc,
        CancellationToken ct)
    {
        if (_disposed)
            throw new ObjectDisposedException("User changeset queue");
            
        if (changesetData == null)
            throw new ArgumentNullException(nameof(changesetData));
        if (processFunc == null)
            throw new ArgumentNullException(nameof(processFunc));

        // The creator id is the partition key, so all changesets of one user share one queue.
        var userId = changesetData.CreatorId;

        // The loop retries until a queue accepts the work: when TryUse, TryUpdate or TryAdd lose a
        // race with another enqueue or with cleanup, the next pass rereads the dictionary.
        while (true)
        {
            if (_userQueues.TryGetValue(userId, out var existingEntry))
            {
                // TryUse refreshes LastUsed, and TryLockForRemoval refuses entries used at or
                // after its cutoff.
                if (existingEntry.TryUse(out var queue))
                {
                    // Queue is still usable, return it
                    return queue.EnqueueAsync(async token =>
                    {
                        await processFunc(changesetData, token);
                    }, ct);
                }

                // If TryUpdate fails because another thread already changed the slot, this
                // replacement is not stored and the loop tries again.
                var newEntry = new UserQueueEntry(_queueFactory(), _clock);
                  
                // Queue was closed/unusable, create a new one
                if (_userQueues.TryUpdate(userId, newEntry, existingEntry))
                {
                    // check if it will be dispose or not
                    if (existingEntry.TryLockForRemoval(DateTime.MinValue))
                    {
                        // old entry disposed, will be created another one
                        _ = SafeDisposeQueueAsync(existingEntry);
                    }
                }
            }
            else
            {
                var newEntry = new UserQueueEntry(_queueFactory(), _clock);
                // Try to add new queue
                if (_userQueues.TryAdd(userId, newEntry))
                {
                    if (newEntry.TryUse(out var queue))
                    {
                        return queue.EnqueueAsync(async token =>
                        {
                            await processFunc(changesetData, token);
                        }, ct);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Polls every 100 ms for up to 30 seconds while the queue still has work, then disposes it
    /// anyway; errors are logged, and the removal mark is cleared in every outcome.
    /// </summary>
    private async Task SafeDisposeQueueAsync(UserQueueEntry entry)
    {
        try
        {
            // Wait a bit to let any processing complete
            var timeout = TimeSpan.FromSeconds(30);
            var start = _clock.UtcNow;

            while (entry.IsProcessing && _clock.UtcNow - start < timeout)
            {
                await Task.Delay(100);
            }

            await entry.Queue.DisposeAsync();
        }       
        catch (Exception ex)
        {
            _logger.Error(ex);
        }
        finally
        {
            entry.ClearRemovalFlag();
        }
    }
    
    internal bool HasQueue(long userId) => _userQueues.ContainsKey(userId);
    
    internal void CleanupInactiveQueues(object state)
    {
        if (_disposed) return;
        
        // A tick that cannot take the lock within one second skips this round instead of waiting
        // behind a running pass or DisposeAsync.
        if (!Monitor.TryEnter(_cleanupLock, TimeSpan.FromSeconds(1)))
            return;

        try
        {
            try
            {
                var now =  _clock.UtcNow;
                // Example: with a 10-minute timeout at 12:00, only entries last used before 11:50
                // can be claimed.
                var cutoffTime = now - _inactivityTimeout;
            
                // The snapshot lets enqueues change the dictionary while this loop runs.
                var userQueueEntries = _userQueues.ToArray();
                foreach (var (userId, entry) in userQueueEntries)
                {
                    if (entry.TryLockForRemoval(cutoffTime))
                    {
                        // Removes only this exact entry; if an enqueue already replaced it, the
                        // mark held here still makes this pass dispose the old entry.
                        _userQueues.TryRemove(new KeyValuePair<long, UserQueueEntry>(userId, entry));
                        _ = SafeDisposeQueueAsync(entry);
                    }
                } 
            }
            catch (Exception ex)
            {
                _logger.Error(ex);       
            }
        }
        finally
        {
            Monitor.Exit(_cleanupLock);
        }
    }
    
    public ValueTask DisposeAsync()
    {
        // Repeated calls return immediately.
        if (_disposed)
        {
            return default;
        }
        
        _disposed = true;
        _cleanupTimer?.Dispose();
        
        // Taking the cleanup lock waits for a running cleanup pass to finish before the queues are
        // closed.
        lock (_cleanupLock)
        {
            foreach (var kvp in _userQueues)
            {
                kvp.Value.Queue.CloseForNewTasks();
                kvp.Value.Queue.DisposeAsync();
            }
        }
        _userQueues.Clear();
        return default;
    }

    /// <summary>
    /// Pairs one queue with its last-use time and a removal mark; TryUse and TryLockForRemoval
    /// share one lock, so an entry is either handed out or claimed for removal, never both at once.
    /// </summary>
    private class UserQueueEntry
    {
        private readonly object _syncRoot = new();
        private int _isBeingRemoved;
        private IClock _clock;
            
        public IChannelTaskQueue Queue { get; }
        public DateTime LastUsed { get; private set; }

        /// <summary>
        /// The entry counts as busy if either the pending flag or the pending count says so.
        /// </summary>
        public bool IsProcessing => Queue.HasPendingTasks || Queue.PendingTaskCount > 0;
        public bool IsClosed => Queue.IsClosed;
        public bool IsMarkedForRemoval => Volatile.Read(ref _isBeingRemoved) == 1;
            
        public UserQueueEntry(IChannelTaskQueue queue, IClock clock = null)
        {
            Queue = queue;
            _clock = clock ?? new SystemClock();
            LastUsed = _clock.UtcNow;
        }
            
        public bool TryUse(out IChannelTaskQueue queue)
        {
            lock (_syncRoot)
            {
                if (IsMarkedForRemoval || IsClosed)
                {
                    queue = null;
                    return false;
                }
                    
                LastUsed = _clock.UtcNow;
                queue = Queue;
                return true;
            }
        }
            
        public bool TryLockForRemoval(DateTime cutoffTime)
        {
            lock (_syncRoot)
            {
                // An entry is refused if it was used at or after the cutoff, still has pending
                // work, or is already marked.
                if (LastUsed >= cutoffTime)
                    return false;
                    
                if (IsProcessing)
                    return false;
                    
                if (IsMarkedForRemoval)
                    return false;
                    
                _isBeingRemoved = 1;
                // Marking and closing happen together, so no new task can reach a queue that is
                // being removed.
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
