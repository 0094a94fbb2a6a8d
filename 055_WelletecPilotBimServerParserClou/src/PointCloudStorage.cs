/*
 * Keeps position (V3f) and color (C4b) buffers by string key in an Aardvark point cloud store
 * opened on a file, with an LRU cache in front of it. Reads check the cache first and otherwise
 * decode the stored byte array with Codec. Some reads keep the decoded list in the cache, and
 * others remove the entry they hit. Writes go only into the cache, with a callback that writes the
 * values to the store under the same key. Dispose closes the store and deletes its file, so
 * nothing outlives the object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aardvark.Base;
using Aardvark.Data.Points;
using Aardvark.Geometry.Points;
using Welletec.Pilot.BimUtils;

namespace Welletec.Pilot.BimServer.ParserCloudPoints {
    public class PointCloudStorage : IDisposable {
        private readonly string _storePath;
        public readonly Storage Storage;
        public readonly IPointCloudStorage DataBase;
        public int dataIndex;
        public int pointSize;
        public bool hasColors;

        /// <summary>
        /// cacheSize limits the LRU cache in the same units that AddToCache charges, which is item
        /// count times item size. The empty local callback is what OpenStore receives as its
        /// action.
        /// </summary>
        public PointCloudStorage(string storePath, long cacheSize, IPointCloudStorage dataBase) {
            void action(string[] list) { }
            _storePath = storePath;
            Storage = PointCloud.OpenStore(_storePath, new LruDictionary<string, object>(cacheSize), action, false);
            DataBase = dataBase;
        }

        public string StorePath => _storePath;

        public void Dispose() {
            Storage.Dispose();
            // The store is closed before its file is deleted.
            System.IO.File.Delete(_storePath);
        }
        #region GetList & GetArray & Enumerable

        public List<V3f> GetV3fList(string key, bool addToCache = true) {
            // The cast below needs the cached object to be a List<V3f>, which is what the List
            // overload of AddToCache stores.
            if (Storage.HasCache && Storage.Cache.TryGetValue(key, out var cachedV3f)) {
                if (!addToCache) {
                    // With addToCache false, a cache hit removes the entry and hands the list to
                    // the caller, so later reads fall back to the store.
                    Storage.Cache.Remove(key, false);
                }

                return (List<V3f>)cachedV3f;
            }

            var bytes = Storage.GetByteArray(key);
            if (bytes == null)
                return null;
            var result = Codec.BufferToV3fArray(bytes).ToList();
            if (addToCache) {
                AddToCache(key, result);
            }
            return result;
        }

        public List<C4b> GetC4bList(string key, bool addToCache = true) {
            if (Storage.HasCache && Storage.Cache.TryGetValue(key, out var cachedC4b)) {
                if (!addToCache) {
                    Storage.Cache.Remove(key, false);
                }

                return (List<C4b>)cachedC4b;
            }

            var bytes = Storage.GetByteArray(key);
            if (bytes == null)
                return null;
            var result = Codec.BufferToC4bArray(bytes).ToList();
            if (addToCache) {
                AddToCache(key, result);
            }

            return result;
        }

        /// <summary>
        /// The Fast readers never add to the cache, and a cached entry must be an array to pass the
        /// cast.
        /// </summary>
        public V3f[] GetV3fArrayFast(string key) {
            if (Storage.HasCache && Storage.Cache.TryGetValue(key, out var cachedV3f)) {
                return (V3f[])cachedV3f;
            }

            var bytes = Storage.GetByteArray(key);
            if (bytes == null)
                return null;
            var result = Codec.BufferToV3fArray(bytes);
            return result;
        }

        public C4b[] GetC4bArrayFast(string key) {
            if (Storage.HasCache && Storage.Cache.TryGetValue(key, out var cachedC4b)) {
                return (C4b[])cachedC4b;
            }

            var bytes = Storage.GetByteArray(key);
            if (bytes == null)
                return null;
            var result = Codec.BufferToC4bArray(bytes);
            return result;
        }

        public IEnumerable<V3f> GetV3fEnumerable(string key) {
            if (Storage.HasCache && Storage.Cache.TryGetValue(key, out var cachedV3f)) {
                // The enumerable readers always remove the entry they hit.
                Storage.Cache.Remove(key, false);
                return (IEnumerable<V3f>)cachedV3f;
            }

            var bytes = Storage.GetByteArray(key);
            if (bytes == null)
                return null;
            var result = Codec.BufferToV3fArray(bytes);
            return result;
        }

        public IEnumerable<C4b> GetC4bEnumerable(string key) {
            if (Storage.HasCache && Storage.Cache.TryGetValue(key, out var cachedC4b)) {
                Storage.Cache.Remove(key, false);
                return (IEnumerable<C4b>)cachedC4b;
            }

            var bytes = Storage.GetByteArray(key);
            if (bytes == null)
                return null;
            return Codec.BufferToC4bArray(bytes);
        }

        #endregion

        #region AddToCache
        public void AddToCache(string key, IEnumerable<V3f> value) {
            AddToCache(key, value, BimPointCloudParser.PositionSize);
        }
        public void AddToCache(string key, IEnumerable<C4b> value) {
            AddToCache(key, value, BimPointCloudParser.ColorSize);
        }
        public void AddToCache<T>(string key, IEnumerable<T> value, int itemSize) {
            if (Storage.HasCache) {
                // The callback ignores its parameters and writes the captured value, converted to
                // an array, under the captured key.
                void Action(string k, object v, long size) { Storage.Add(key, value.ToArray()); }

                // The size charged is Count() times itemSize, so 1000 positions at an itemSize of
                // 12 charge 12000. A lazy sequence is enumerated here and enumerated again when
                // the callback runs.
                Storage.Cache.Add(key, value, (long)value.Count() * itemSize, Action);
            }
            else
                throw new Exception("Unsupported Storage: Storage without a cache.");
        }
        /// <summary>
        /// For List arguments these overloads are chosen over the IEnumerable ones, so the List
        /// object itself goes into the cache, as the casts in GetV3fList and GetC4bList expect.
        /// </summary>
        public void AddToCache(string key, List<V3f> value) {
            AddToCache(key, value, BimPointCloudParser.PositionSize);
        }
        public void AddToCache(string key, List<C4b> value) {
            AddToCache(key, value, BimPointCloudParser.ColorSize);
        }
        public void AddToCache<T>(string key, List<T> value, int itemSize) {
            if (Storage.HasCache) {
                void Action(string k, object v, long size) { Storage.Add(key, value.ToArray()); }

                // Capacity counts reserved slots as well as items, so a list holding 1000 items
                // with a capacity of 1024 at an itemSize of 12 charges 12288.
                Storage.Cache.Add(key, value, (long)value.Capacity * itemSize, Action);
            }
            else
                throw new Exception("Unsupported storage: storage without a cache.");
        }
        #endregion
    }
}
