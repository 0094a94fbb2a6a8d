/*
 * Wraps another IFileStorage and keeps three lookups in concurrent dictionaries: the actual file
 * id per object, the base file id per file, and the frozen flag per file. A read fills its
 * dictionary through GetOrAdd on the first miss. A setter writes to the wrapped storage first and
 * updates the dictionary only if that call returns. Create with a base stream and DeleteFile drop
 * entries, so the next read goes back to the wrapped storage. Once a value is cached, changes made
 * to the wrapped storage by other routes are not seen through this instance.
 */
using System;
using System.Collections.Concurrent;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage.Cache;

namespace Welletec.Pilot.LocalStorage
{
    /// <summary>
    /// Keeps the answers the file storage is asked most (an object's actual file, a revision's
    /// base, frozen) in memory; each setter writes through and replaces the kept answer.
    /// Everything else goes straight to the wrapped storage.
    /// </summary>
    public class FileStorageCached : IFileStorage
    {
        private readonly IFileStorage _fileStorage;
        /// <summary>
        /// Values are nullable, so a missing mapping is cached as null and not looked up again.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, Guid?> _actualFileIds = new ConcurrentDictionary<Guid, Guid?>();
        private readonly ConcurrentDictionary<Guid, Guid?> _baseFileIds = new ConcurrentDictionary<Guid, Guid?>();
        private readonly ConcurrentDictionary<Guid, bool> _frozen = new ConcurrentDictionary<Guid, bool>();

        public FileStorageCached(IFileStorage fileStorage)
        {
            _fileStorage = fileStorage ?? throw new ArgumentNullException(nameof(fileStorage));
        }

        public bool Exists(Guid fileId) => _fileStorage.Exists(fileId);

        public FileStorageStream Create(INFile file) => _fileStorage.Create(file);

        public FileStorageStream Create(Guid fileId, FileStorageStream baseStream)
        {
            var stream = _fileStorage.Create(fileId, baseStream);
            // The entry is dropped only after the wrapped Create returns, so the next
            // GetBaseFileId asks the wrapped storage again.
            _baseFileIds.TryRemove(fileId, out _);
            return stream;
        }

        public FileStorageStream Open(Guid fileId) => _fileStorage.Open(fileId);

        public void Freeze(Guid fileId)
        {
            _fileStorage.Freeze(fileId);
            // Set only after the wrapped Freeze returns; if that call throws, the cached flag
            // stays as it was.
            _frozen[fileId] = true;
        }

        /// <summary>
        /// The first answer is kept, false included. Under concurrency the factory may run more
        /// than once, but one value is stored for all callers.
        /// </summary>
        public bool IsFrozen(Guid fileId) => _frozen.GetOrAdd(fileId, id => _fileStorage.IsFrozen(id));

        public bool IsFull(Guid fileId) => _fileStorage.IsFull(fileId);

        public void SetIsFull(Guid fileId, bool value) => _fileStorage.SetIsFull(fileId, value);

        public Guid? GetActualFileId(Guid objId) => _actualFileIds.GetOrAdd(objId, id => _fileStorage.GetActualFileId(id));

        public void SetActualFileId(Guid objId, Guid fileId)
        {
            _fileStorage.SetActualFileId(objId, fileId);
            // Overwrites whatever was cached, including a cached null.
            _actualFileIds[objId] = fileId;
        }

        public void ClearActualFileId(Guid objId)
        {
            _fileStorage.ClearActualFileId(objId);
            // Null is stored instead of removing the entry, so later reads answer "no file"
            // without a storage call.
            _actualFileIds[objId] = null;
        }

        public Guid? GetBaseFileId(Guid fileId) => _baseFileIds.GetOrAdd(fileId, id => _fileStorage.GetBaseFileId(id));

        public void SetBaseFileId(Guid fileId, Guid baseFileId)
        {
            _fileStorage.SetBaseFileId(fileId, baseFileId);
            // Overwrites any cached value, including a null cached before a base was set.
            _baseFileIds[fileId] = baseFileId;
        }

        public DPilotStorageFileInfo GetFileInfo(Guid fileId) => _fileStorage.GetFileInfo(fileId);

        public long GetFileLength(Guid fileId) => _fileStorage.GetFileLength(fileId);

        public void SetLastWriteTime(Guid fileId, DateTime value) => _fileStorage.SetLastWriteTime(fileId, value);

        public DateTime GetLastWriteTime(Guid fileId) => _fileStorage.GetLastWriteTime(fileId);

        public bool DeleteFile(Guid fileId)
        {
            var deleted = _fileStorage.DeleteFile(fileId);
            // Actual-file entries are keyed by object id and are left alone; only this file's base
            // and frozen entries are dropped.
            _baseFileIds.TryRemove(fileId, out _);
            _frozen.TryRemove(fileId, out _);
            return deleted;
        }

        public void ClearData(Guid fileId) => _fileStorage.ClearData(fileId);

        public long GetFileSizeOnDisk(Guid fileId) => _fileStorage.GetFileSizeOnDisk(fileId);

        public byte[] GetRemoteFileChunk(Guid fileId, long pos, int count) => _fileStorage.GetRemoteFileChunk(fileId, pos, count);

        public bool IsAwaitingForCommit(Guid objId) => _fileStorage.IsAwaitingForCommit(objId);

        public void AddAwaitingForCommit(Guid objId) => _fileStorage.AddAwaitingForCommit(objId);

        public void RemoveAwaitingForCommit(Guid objId) => _fileStorage.RemoveAwaitingForCommit(objId);

        public IChunkSizeStrategy GetChunkSizeStrategy() => _fileStorage.GetChunkSizeStrategy();

        public void Dispose() => _fileStorage.Dispose();
    }
}
