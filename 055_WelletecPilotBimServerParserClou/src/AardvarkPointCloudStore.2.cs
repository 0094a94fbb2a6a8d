/*
 * Wraps an Aardvark point store opened at a file path, plus an LRU cache, to give typed access to
 * position (V3f) and color (C4b) buffers by string key. Reads check the cache first, then fall
 * back to decoding the store's byte arrays. Writes go into the cache with a size charge and a
 * delegate that writes the value into Storage under the same key. The store file is deleted on
 * Dispose, and Node instances sharing one store use its dataIndex as a running counter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Aardvark.Base;
using Aardvark.Data.Points;
using Aardvark.Geometry.Points;
using Welletec.Pilot.BimUtils;

namespace Welletec.Pilot.BimServer.ParserCloudPoints;

public class AardvarkPointCloudStore : IDisposable
{
    private readonly string _storePath;

    public readonly Storage Storage;
    public readonly IPointCloudStorage DataBase;
    public int dataIndex, pointSize;

    public AardvarkPointCloudStore(string storePath, long cacheSize, IPointCloudStorage dataBase)
    {
        // No-op delegate handed to OpenStore as its gc argument.
        Action<string[]> gc = _ => { };
        _storePath = storePath;
        
        // The cache is bounded by cacheSize, in the same units as the itemSize charges made in
        // AddToCache.
        Storage = PointCloud.OpenStore(_storePath, new LruDictionary<string, object>(cacheSize), gc, false);
        DataBase = dataBase;
    }

    public string StorePath => _storePath;

    public void Dispose()
    {
        Storage.Dispose();
        // Deleting the file after disposing means the stored points do not outlive this object.
        File.Delete(_storePath);
    }

    /// <summary>
    /// On a cache hit with addToCache false, the entry is taken out of the cache before it is
    /// returned. On a miss, the decoded list is cached only when addToCache is true. Returns null
    /// when the key is neither cached nor stored.
    /// </summary>
    public List<V3f> GetV3fList(string key, bool addToCache = true)
    {
        if (Storage.HasCache && Storage.Cache.TryGetValue(key, out var result)) {
            if (!addToCache)
                Storage.Cache.Remove(key, false);
            return (List<V3f>)result;
        }
        
        var data = Storage.GetByteArray(key);
        if (data == null) return null;
        
        var list = Codec.BufferToV3fArray(data).ToList();
        if (addToCache)
            AddToCache(key, list);
        return list;
    }

    public List<C4b> GetC4bList(string key, bool addToCache = true)
    {
        if (Storage.HasCache && Storage.Cache.TryGetValue(key, out var result))
        {
            if (!addToCache)
                Storage.Cache.Remove(key, false);
            return (List<C4b>)result;
        }

        var data = Storage.GetByteArray(key);
        if (data == null) return null;

        var list = Codec.BufferToC4bArray(data).ToList();
        if (addToCache)
            AddToCache(key, list);
        return list;
    }

    /// <summary>
    /// Unlike the list getters, this leaves the cache untouched on both a hit and a miss.
    /// </summary>
    public V3f[] GetV3fArrayFast(string key)
    {
        if (Storage.HasCache && Storage.Cache.TryGetValue(key, out var result)) {
            return (V3f[])result;
        }

        var data = Storage.GetByteArray(key);
        if (data == null) return null;
        return Codec.BufferToV3fArray(data);
    }

    
    public C4b[] GetC4bArrayFast(string key)
    {
        if (Storage.HasCache && Storage.Cache.TryGetValue(key, out var result)) {
            return (C4b[])result;
        }

        var data = Storage.GetByteArray(key);
        if (data == null) return null;
        return Codec.BufferToC4bArray(data);
    }


    /// <summary>
    /// A cache hit removes the entry, so a later call for the same key reads Storage.GetByteArray
    /// instead. Returns null when the key is found nowhere.
    /// </summary>
    public IEnumerable<V3f> GetV3fEnumerable(string key)
    {
        if (Storage.HasCache && Storage.Cache.TryGetValue(key, out var result))
        {
            Storage.Cache.Remove(key, false);
            return (IEnumerable<V3f>)result;
        }

        var data = Storage.GetByteArray(key);
        if (data == null) return null;
        return Codec.BufferToV3fArray(data);
    }

    public IEnumerable<C4b> GetC4bEnumerable(string key)
    {
        if (Storage.HasCache && Storage.Cache.TryGetValue(key, out var result))
        {
            Storage.Cache.Remove(key, false);
            return (IEnumerable<C4b>)result;
        }

        var data = Storage.GetByteArray(key);
        if (data == null) return null;
        return Codec.BufferToC4bArray(data);
    }
        
    // заносим в кэш (добавляем) данные во временное хранилище
    // value - value is converted to array
    public void AddToCache(string key, IEnumerable<V3f> value) => AddToCache(key, value, BimPointCloudParser.PositionSize);
    
    
    // заносим в кэш (добавляем) данные во временное хранилище
    // value - value is converted to array
    public void AddToCache(string key, IEnumerable<C4b> value) => AddToCache(key, value, BimPointCloudParser.ColorSize);
    
    public void AddToCache<T>(string key, IEnumerable<T> value, int itemSize)
    {
        if (!Storage.HasCache)
            throw new Exception("Unsupported Storage: Storage without a cache.");
        
        // An incoming array is reused as it is, and any other sequence is enumerated once into a
        // new array. For the size charge, with itemSize 12, 1000 items count as 12000 against
        // cacheSize; the long cast keeps large products from overflowing int.
        var array = value as T[] ?? value.ToArray();
        Storage.Cache.Add(key, array, (long)array.Length * itemSize, (k, v, _) => Storage.Add(k, (Array)v));
    }
    
    // заносим в кэш (добавляем) данные во временное хранилище
    // value must be List 
    public void AddToCache(string key, List<V3f> value) => AddToCache(key, value, BimPointCloudParser.PositionSize);
    
    
    // заносим в кэш (добавляем) данные во временное хранилище
    // value must be List 
    public void AddToCache(string key, List<C4b> value) => AddToCache(key, value, BimPointCloudParser.ColorSize);
    
    public void AddToCache<T>(string key, List<T> value, int itemSize)
    {
        if (!Storage.HasCache)
            throw new Exception("Unsupported storage: storage without a cache.");
        // The list itself is cached, not a copy, so later changes to it show in the cache. It
        // becomes an array only when the delegate writes it to Storage.
        Storage.Cache.Add(key, value, (long)value.Count * itemSize, (k, v, _) =>
        {
            var localValue = (List<T>)v;
            Storage.Add(k, localValue.ToArray());
        });
    }
    
}
