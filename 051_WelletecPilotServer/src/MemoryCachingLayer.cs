using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server
{
    /// <summary>
    /// In-process cache of stored objects and their inheritable access over one storage reader.
    /// Objects are cached as they are read and replaced by the new versions a changeset writes;
    /// objects changed by changesets the cache did not see (other nodes, other writers) are
    /// evicted when InvalidateToLastChangesetAsync finds them. Inheritable access depends on the
    /// ancestors, so any change clears that part of the cache.
    /// </summary>
    internal class MemoryCachingLayer : ICachingLayer
    {
        private readonly IServerStorageReader _reader;
        private readonly ConcurrentDictionary<Guid, DObject> _objects = new ConcurrentDictionary<Guid, DObject>();
        private readonly ConcurrentDictionary<Guid, IReadOnlyList<AccessRecord>> _inheritableAccess = new ConcurrentDictionary<Guid, IReadOnlyList<AccessRecord>>();
        private readonly SemaphoreSlim _invalidateLock = new SemaphoreSlim(1, 1);
        // -1 until the cache has learned the last stored changeset.
        private long _lastKnownChangesetId = -1;

        public MemoryCachingLayer(IServerStorageReader reader)
        {
            _reader = reader ?? throw new ArgumentNullException(nameof(reader));
        }

        public IServerStorageReader RawReader => _reader;

        public async Task<DObject?> GetObjectAsync(Guid objId)
        {
            if (_objects.TryGetValue(objId, out var cached))
                return cached;

            var obj = await _reader.LoadObjectAsync(objId);
            if (obj != null)
                _objects.TryAdd(objId, obj);
            return obj;
        }

        public Task<IReadOnlyList<DChangeset>> GetChangesetsAsync(long first, long last)
        {
            return _reader.LoadChangesetsAsync(first, last);
        }

        public async Task<IReadOnlyList<AccessRecord>> GetInheritableAccessAsync(Guid objId)
        {
            if (_inheritableAccess.TryGetValue(objId, out var cached))
                return cached;

            var records = await _reader.LoadInheritableAccessAsync(objId);
            if (records != null)
                _inheritableAccess.TryAdd(objId, records);
            return records;
        }

        public bool TryGetCachedInheritableAccess(Guid objId, out IReadOnlyList<AccessRecord>? records)
        {
            return _inheritableAccess.TryGetValue(objId, out records);
        }

        public Task AddChangesetToCacheAsync(DChangeset changeset, IReadOnlyCollection<DChange> changes)
        {
            if (changeset == null)
                throw new ArgumentNullException(nameof(changeset));

            var written = new HashSet<Guid>();
            if (changes != null)
            {
                foreach (var change in changes)
                {
                    if (change?.New == null)
                        continue;
                    _objects[change.New.Id] = change.New;
                    written.Add(change.New.Id);
                }
            }

            // Objects the changeset names but whose new version is not at hand are read again
            // on next use.
            if (changeset.Changed != null)
            {
                foreach (var id in changeset.Changed)
                {
                    if (!written.Contains(id))
                        _objects.TryRemove(id, out _);
                }
            }

            _inheritableAccess.Clear();
            RaiseLastKnown(changeset.Id);
            return Task.CompletedTask;
        }

        public async Task<long> InvalidateToLastChangesetAsync()
        {
            await _invalidateLock.WaitAsync();
            try
            {
                var lastId = await _reader.GetLastChangesetIdAsync();
                var known = Interlocked.Read(ref _lastKnownChangesetId);
                if (known < 0)
                {
                    // Nothing is known of what the cache holds: start over from storage.
                    _objects.Clear();
                    _inheritableAccess.Clear();
                }
                else if (lastId > known)
                {
                    var missed = await _reader.LoadChangesetsAsync(known + 1, lastId);
                    foreach (var changeset in missed)
                    {
                        if (changeset.Changed == null)
                            continue;
                        foreach (var id in changeset.Changed)
                            _objects.TryRemove(id, out _);
                    }
                    _inheritableAccess.Clear();
                }

                RaiseLastKnown(lastId);
                return lastId;
            }
            finally
            {
                _invalidateLock.Release();
            }
        }

        private void RaiseLastKnown(long changesetId)
        {
            long current;
            do
            {
                current = Interlocked.Read(ref _lastKnownChangesetId);
                if (changesetId <= current)
                    return;
            } while (Interlocked.CompareExchange(ref _lastKnownChangesetId, changesetId, current) != current);
        }
    }
}
