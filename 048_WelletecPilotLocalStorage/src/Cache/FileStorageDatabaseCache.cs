/*
 * Sits in front of another IFileStorageDatabase and caches file info per file id, the actual file
 * id per object, and the set of objects awaiting commit. Reads fill the caches on the first miss.
 * Setters patch a cached entry only if one exists, then always pass the write through to the
 * wrapped database. The awaiting set is loaded once, lazily, under a lock, while the other two
 * caches are ConcurrentDictionaries used without extra locking.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.LocalStorage.Cache
{
    class FileStorageDatabaseCache : IFileStorageDatabase
    {
        private readonly IFileStorageDatabase _database;

        /// <summary>
        /// Holds private clones that are never returned directly. GetFileInfo hands out a further
        /// clone, so callers cannot change cached state.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, DPilotStorageFileInfo> _fileInfoCache = new ConcurrentDictionary<Guid, DPilotStorageFileInfo>();
        /// <summary>
        /// Null results are cached too, so an object without an actual file is looked up in the
        /// database only once.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, Guid?> _actualFileIdCache = new ConcurrentDictionary<Guid, Guid?>();
        /// <summary>
        /// Null until the first call to CheckAwaitingForCommit. Every value is false and only the
        /// keys matter, so the dictionary acts as a concurrent set.
        /// </summary>
        private ConcurrentDictionary<Guid, bool> _awaitingForCommitCache;
        private readonly object _locker = new object();

        public FileStorageDatabaseCache(IFileStorageDatabase database)
        {
            _database = database;
        }

        public DPilotStorageFileInfo GetFileInfo(Guid fileId)
        {
            return GetCachedFileInfo(fileId)?.Clone();
        }

        public bool GetIsFull(Guid fileId)
        {
            return GetCachedFileInfo(fileId)?.IsFull ?? false;
        }

        /// <summary>
        /// Only patches an entry that is already cached. If none is cached, the next read loads the
        /// freshly written value from the database.
        /// </summary>
        public void SetIsFull(Guid fileId, bool value)
        {
            var fileInfo = GetCachedFileInfo(fileId);
            if (fileInfo != null)
                fileInfo.IsFull = value;

            _database.SetIsFull(fileId, value);
        }

        public Guid GetBaseFileId(Guid fileId)
        {
            return GetCachedFileInfo(fileId)?.BaseFileId ?? Guid.Empty;
        }

        public void SetBaseFileId(Guid fileId, Guid baseFileId)
        {
            var fileInfo = GetCachedFileInfo(fileId);
            if (fileInfo != null)
                fileInfo.BaseFileId = baseFileId;

            _database.SetBaseFileId(fileId, baseFileId);
        }

        /// <summary>
        /// For example, the first call for an object with no record stores null and returns null,
        /// and later calls return null without touching the database.
        /// </summary>
        public Guid? GetActualFileId(Guid objId)
        {
            Guid? cachedValue;
            if (!_actualFileIdCache.TryGetValue(objId, out cachedValue))
            {
                cachedValue = _database.GetActualFileId(objId);
                _actualFileIdCache[objId] = cachedValue;
            }

            return cachedValue;
        }

        /// <summary>
        /// The cache is set before the database write, so readers see the new id at once.
        /// </summary>
        public void SetActualFileId(Guid objId, Guid fileId)
        {
            _actualFileIdCache[objId] = fileId;
            _database.SetActualFileId(objId, fileId);
        }

        public bool IsFrozen(Guid fileId)
        {
            return GetCachedFileInfo(fileId)?.IsFrozen ?? false;
        }

        /// <summary>
        /// Loads the set on first use. After that, both this method and IsAwaitingForCommit answer
        /// only from memory.
        /// </summary>
        public IEnumerable<Guid> GetAwaitingForCommit()
        {
            CheckAwaitingForCommit();
            return _awaitingForCommitCache.Keys;
        }

        public bool IsAwaitingForCommit(Guid objId)
        {
            CheckAwaitingForCommit();
            return _awaitingForCommitCache.ContainsKey(objId);
        }

        public void AddAwaitingForCommit(Guid objId)
        {
            CheckAwaitingForCommit();

            _awaitingForCommitCache[objId] = false;
            _database.AddAwaitingForCommit(objId);
        }

        public void RemoveAwaitingForCommit(Guid objId)
        {
            CheckAwaitingForCommit();

            _awaitingForCommitCache.TryRemove(objId, out _);
            _database.RemoveAwaitingForCommit(objId);
        }

        /// <summary>
        /// Dropping the cached entry makes the next read go back to the database.
        /// </summary>
        public void RemoveFileInfo(Guid fileId)
        {
            _fileInfoCache.TryRemove(fileId, out _);

            _database.RemoveFileInfo(fileId);
        }

        /// <summary>
        /// The unlocked null test keeps calls after the first one free of the lock, and the second
        /// test inside the lock stops two threads from both loading the set. A null result from the
        /// database becomes an empty set.
        /// </summary>
        private void CheckAwaitingForCommit()
        {
            if (_awaitingForCommitCache == null)
            {
                lock (_locker)
                {
                    if (_awaitingForCommitCache == null)
                    {
                        var filesFromDb = _database.GetAwaitingForCommit() ?? new List<Guid>();

                        _awaitingForCommitCache = new ConcurrentDictionary<Guid, bool>(filesFromDb.Select(x => new KeyValuePair<Guid, bool>(x, false)));
                    }
                }
            }
        }

        public void Freeze(Guid fileId)
        {
            var fileInfo = GetCachedFileInfo(fileId);
            if (fileInfo != null)
                fileInfo.IsFrozen = true;

            _database.Freeze(fileId);
        }

        /// <summary>
        /// Only non-null results are cached, so each lookup of an unknown file id goes to the
        /// database again.
        /// </summary>
        private DPilotStorageFileInfo GetCachedFileInfo(Guid fileId)
        {
            if (!_fileInfoCache.TryGetValue(fileId, out var fileInfo))
            {
                fileInfo = _database.GetFileInfo(fileId);
                if (fileInfo != null)
                {
                    fileInfo = fileInfo.Clone();
                    _fileInfoCache[fileId] = fileInfo;
                }
            }
            return fileInfo;
        }

        /// <summary>
        /// The wrapped database is owned by this cache and disposed with it.
        /// </summary>
        public void Dispose()
        {
            _database.Dispose();
        }
    }
}
