using System;
using System.Collections.Generic;
using System.Linq;
using Aardvark.Base;
using Aardvark.Data.Points;
using Aardvark.Geometry.Points;
using Welletec.Pilot.BimServer.ParserCloudPoints.PointAdapters;

namespace Welletec.Pilot.BimServer.ParserCloudPoints;

/// <summary>
/// Keeps point chunks in the storage's LRU cache and spills evicted chunks to disk; every read is
/// get-once, removing the chunk from cache, the evicted map or disk.
/// </summary>
internal class AardvarkPointCloudStore<T> {
  // Holds an evicted chunk until it has been written to disk.
  private sealed class EvictedValue(object value) {
    public object Value { get; } = value;
  }

  private Storage _storage;

  private readonly object _sync = new();
  private readonly PointDataAdapterBase<T> _pointDataAdapter;

  private readonly Dictionary<string, EvictedValue> _evicted = new Dictionary<string, EvictedValue>();
  private readonly List<Action> _pendingWrites = new List<Action>();

  private readonly V3fAdapter _v3fAdapter = new V3fAdapter();

  /// <summary>
  /// Requires a cache because every write first goes through Storage.Cache.
  /// </summary>
  public AardvarkPointCloudStore(Storage storage, PointDataAdapterBase<T> adapter) {
    if (!storage.HasCache) {
      throw new Exception("Unsupported storage: storage without a cache.");
    }

    _pointDataAdapter = adapter;
    _storage = storage;
  }

  public void Remove(string key, bool callOnRemove = false) {
    lock (_sync) {
      _storage.Cache.Remove(key, callOnRemove);
    }
  }

  public IEnumerable<V3f> GetEnumerablePositions(string key) {
    return GetEnumerable(key, _v3fAdapter);
  }

  public List<V3f> GetListPositions(string key) {
    return GetList(key, _v3fAdapter);
  }

  public void SetEnumerablePositions(string key, IEnumerable<V3f> value) {
    SetEnumerable(key, value, _v3fAdapter);
  }

  public IEnumerable<T> GetEnumerableColors(string key) {
    return GetEnumerable(key, _pointDataAdapter);
  }

  public List<T> GetListColors(string key) {
    return GetList(key, _pointDataAdapter);
  }

  public void SetEnumerableColors(string key, IEnumerable<T> value) {
    SetEnumerable(key, value, _pointDataAdapter);
  }

  private IEnumerable<K> GetEnumerable<K>(string key, PointDataAdapterBase<K> adapter) {
    lock (_sync) {
      if (_storage.HasCache) {
        if (_storage.Cache.TryGetValue(key, out var v)) {
          // get once: remove after get
          _storage.Cache.Remove(key, false);
          return (IEnumerable<K>)v;
        }
      }

      // An evicted chunk whose write has not finished yet is served from memory; removing it here
      // makes the pending WriteEvicted skip its disk write.
      if (_evicted.Remove(key, out EvictedValue evicted)) {
        return (IEnumerable<K>)evicted.Value;
      }
    }

    // not cached - read byte[], remove from storage, and return from adapter
    var data = _storage.GetByteArray(key);
    if (data == null) {
      return null;
    }

    lock (_sync) {
      // Disk copies are removed after reading, keeping reads get-once like the cache path.
      _storage.f_remove(key);
    }

    return adapter.FromByteArray(data);
  }

  private void SetEnumerable<K>(string key, IEnumerable<K> value, PointDataAdapterBase<K> adapter) {
    // Long multiplication so large counts cannot overflow int; for example 10,000,000 points at 16
    // bytes give 160,000,000 bytes.
    var size = value.Count() * (long)adapter.PointDataSize;
    if (size > _storage.Cache.MaxSize) {
      // too large to be cached - serialize directly to storage, replacing any stale copies
      var data = adapter.ToByteArray(value);
      lock (_sync) {
        // Drops any evicted copy so a later read cannot return the older chunk instead of the one
        // just stored.
        _evicted.Remove(key);
        _storage.Add(key, data);
      }
      return;
    }

    Action[] writes = null;
    lock (_sync) {
      // The eviction callback runs inside this lock, so it only queues work; the serialisation
      // runs after the lock is released.
      _storage.Cache.Add(key, value, size, (k, v, _) => {
        // the enumerable got evicted from cache: serialise it off the lock so other threads
        // can keep adding chunks meanwhile. GetEnumerable can be served from _evicted until
        // the write completes.
        if (v is IEnumerable<K> src) {
          _evicted[k] = new EvictedValue(src);
          _pendingWrites.Add(() => WriteEvicted(k, adapter));
        }
      });

      // The queue is copied and cleared under the lock so that each queued write runs exactly
      // once, on the thread that caused the eviction.
      if (_pendingWrites.Count > 0) {
        writes = _pendingWrites.ToArray();
        _pendingWrites.Clear();
      }
    }

    // run the disk writes after the lock is released
    if (writes != null) {
      foreach (var write in writes) {
        write();
      }
    }
  }

  private void WriteEvicted<K>(string key, PointDataAdapterBase<K> adapter) {
    // serialise outside the lock
    EvictedValue evicted;
    lock (_sync) {
      if (!_evicted.TryGetValue(key, out evicted)) {
        return;
      }
    }

    var data = adapter.ToByteArray((IEnumerable<K>)evicted.Value);

    lock (_sync) {
      // Stores only if the same EvictedValue instance is still registered; a read or a newer
      // eviction of this key in the meantime makes the serialised data stale.
      if (_evicted.TryGetValue(key, out var current) && ReferenceEquals(current, evicted)) {
        _storage.Add(key, data);
        _evicted.Remove(key);
        // otherwise the entry was taken or replaced meanwhile - skip the write
      }
    }
  }

  private List<K> GetList<K>(string key, PointDataAdapterBase<K> adapter) {
    var enumerable = GetEnumerable(key, adapter);
    if (enumerable == null) {
      return null;
    }

    // ToList allocates a new list
    return enumerable as List<K> ?? enumerable.ToList();
  }
}
