/*
 * Keeps each object's access records in memory, keyed by object Guid, and serves them through the
 * asynchronous IInheritableAccessDataStorage interface as already-completed tasks. WithCache can
 * wrap any such storage in a read-only decorator. The decorator checks an AccessProviderCache
 * before asking the wrapped storage and records each loaded result in that cache, whether or not
 * records were found. The caller passes the cache in. Writes are made on the unwrapped storage,
 * because the decorator rejects SetValue and Remove.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    public class InheritableAccessDataStorage : IInheritableAccessDataStorage
    {
        /// <summary>
        /// Each object id maps to its whole record list, and SetValue replaces that list rather
        /// than merging into it.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, IReadOnlyList<AccessRecord>> _recordsByObject;

        public InheritableAccessDataStorage() : this(() => new ConcurrentDictionary<Guid, IReadOnlyList<AccessRecord>>())
        {
        }

        /// <summary>
        /// The factory lets the caller supply the backing dictionary, for example one already
        /// filled. The parameterless constructor passes a factory that creates an empty one.
        /// </summary>
        public InheritableAccessDataStorage(Func<ConcurrentDictionary<Guid, IReadOnlyList<AccessRecord>>> initRecordsFunc)
        {
            _recordsByObject = initRecordsFunc.Invoke();
        }

        public Task<(bool Exists, IReadOnlyList<AccessRecord> Records)> TryGetValueAsync(Guid objId)
        {
            // On a miss TryGetValue leaves records null, so the result is (false, null).
            var value = _recordsByObject.TryGetValue(objId, out var records);

            return Task.FromResult((value, records));
        }

        /// <summary>
        /// Gives null when no records are stored for the object.
        /// </summary>
        public Task<IReadOnlyList<AccessRecord>> LoadAsync(Guid objId)
        {
            _recordsByObject.TryGetValue(objId, out var records);
            return Task.FromResult(records);
        }

        public Task<IReadOnlyDictionary<Guid, IReadOnlyList<AccessRecord>>> LoadAsync(IEnumerable<Guid> objIds)
        {
            var result = new Dictionary<Guid, IReadOnlyList<AccessRecord>>();

            // Ids with no stored records are left out of the result rather than mapped to null. An
            // id that appears twice and is found makes Dictionary.Add throw ArgumentException.
            foreach (var objId in objIds)
            {
                if (_recordsByObject.TryGetValue(objId, out var records))
                    result.Add(objId, records);
            }

            return Task.FromResult((IReadOnlyDictionary<Guid, IReadOnlyList<AccessRecord>>) result);
        }

        public void SetValue(Guid objId, List<AccessRecord> value)
        {
            // Indexer assignment adds or overwrites, so a second call for the same id replaces the
            // earlier list.
            _recordsByObject[objId] = value;
        }

        public void Remove(Guid obj)
        {
            // An id that is not present is ignored.
            _recordsByObject.TryRemove(obj, out _);
        }
    }

    public class AccessProviderCache
    {
        private readonly Dictionary<Guid, (bool Exists, IReadOnlyList<AccessRecord> Records)> _cache = new Dictionary<Guid, (bool Exists, IReadOnlyList<AccessRecord> Records)>();

        /// <summary>
        /// Returns true only for entries stored with exists set to true. An entry stored as missing
        /// reports false, just like an id that was never set.
        /// </summary>
        public bool TryGet(Guid objId, out IReadOnlyList<AccessRecord> records)
        {
            if (_cache.TryGetValue(objId, out var data))
            {
                records = data.Records;
                return data.Exists;
            }

            records = null;
            return false;
        }

        public void Set(Guid objId, bool exists, IReadOnlyList<AccessRecord> records)
        {
            _cache[objId] = (exists, records);
        }
    }

    public static class InheritableAccessDataStorageExtensions
    {
        public static IInheritableAccessDataStorage WithCache(this IInheritableAccessDataStorage storage, AccessProviderCache cache)
        {
            // A null cache means no caching, so the storage is returned unchanged.
            return cache == null
                ? storage
                : new CachedInheritableAccessDataStorage(storage, cache);
        }

        private class CachedInheritableAccessDataStorage : IInheritableAccessDataStorage
        {
            private readonly IInheritableAccessDataStorage _storage;
            private readonly AccessProviderCache _cache;

            public CachedInheritableAccessDataStorage(IInheritableAccessDataStorage storage, AccessProviderCache cache)
            {
                _storage = storage ?? throw new ArgumentNullException(nameof(storage));
                _cache = cache ?? throw new ArgumentNullException(nameof(cache));
            }

            public async Task<(bool Exists, IReadOnlyList<AccessRecord> Records)> TryGetValueAsync(Guid objId)
            {
                // A cache hit returns (true, records). Because TryGet reports false for entries
                // saved as missing, such objects go to the wrapped storage again on every call.
                if (_cache.TryGet(objId, out var value))
                    return (true, value);

                // Loads through LoadAsync and treats a null list as meaning the object has no
                // records.
                var records = await _storage.LoadAsync(objId);
                var result = (Exists: records != null, Records: records);

                _cache.Set(objId, result.Exists, result.Records);

                return result;
            }

            public async Task<IReadOnlyList<AccessRecord>> LoadAsync(Guid objId)
            {
                if (_cache.TryGet(objId, out var value))
                    return value;

                var records = await _storage.LoadAsync(objId);
                _cache.Set(objId, records != null, records);
                return records;
            }

            public async Task<IReadOnlyDictionary<Guid, IReadOnlyList<AccessRecord>>> LoadAsync(IEnumerable<Guid> objIds)
            {
                var result = new Dictionary<Guid, IReadOnlyList<AccessRecord>>();
                var toLoad = new List<Guid>();

                foreach (var objId in objIds)
                {
                    // Cached ids go straight into the result, and the rest are gathered for
                    // loading.
                    if (_cache.TryGet(objId, out var cachedRecords))
                        result.Add(objId, cachedRecords);
                    else
                        toLoad.Add(objId);
                }

                if (toLoad.Any())
                {
                    // Misses are loaded one at a time, each awaited before the next. Missing
                    // objects stay out of the result but are still cached as non-existent.
                    foreach (var objId in toLoad)
                    {
                        var loadedRecordsByObject = await _storage.LoadAsync(objId);
                        var exists = loadedRecordsByObject != null;

                        if (exists)
                            result[objId] = loadedRecordsByObject;

                        _cache.Set(objId, exists, loadedRecordsByObject);
                    }
                }

                return result;
            }

            public void SetValue(Guid objId, List<AccessRecord> value)
            {
                // The decorator is read-only, so changes have to be made on the wrapped storage.
                throw new NotSupportedException();
            }

            public void Remove(Guid obj)
            {
                throw new NotSupportedException();
            }
        }
    }
}
