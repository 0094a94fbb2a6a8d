/*
 * Three null-object wrappers let the file archive, file storage and settings upload services be
 * wired up before the real implementations exist. Each holds an Instance property and forwards
 * every call to it through the null-conditional operator. While Instance is null, void calls are
 * ignored and value-returning calls yield a fixed fallback such as null, false, zero, an empty
 * array or DateTime.MinValue. The fallbacks differ from method to method, so a caller checking
 * results has to know which one applies. Instance can be reassigned at any time with no locking,
 * and each call uses whatever value it reads.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.LocalStorage
{
    internal class NullableFileArchiveApi : IFileArchiveApi
    {
        private IFileArchiveApi _instance;

        /// <summary>
        /// Public get and set with no validation; assigning null turns every method back into a
        /// no-op or a fallback.
        /// </summary>
        public IFileArchiveApi Instance
        {
            get { return _instance; }
            set { _instance = value; }
        }

        #region Implementation of IFileArchiveApi

        public byte[] GetFileChunk(Guid id, long pos, int count)
        {
            // Returns null, not an empty array, when no archive is attached; GetRemoteFileChunk in
            // NullableFileStorage falls back to an empty array instead.
            return _instance?.GetFileChunk(id, pos, count);
        }

        public void PutFileChunk(Guid id, byte[] buffer, long pos)
        {
            _instance?.PutFileChunk(id, buffer, pos);
        }

        public void PutFileChunk(Guid id, byte[] buffer, long pos, bool isLast)
        {
            _instance?.PutFileChunk(id, buffer, pos, isLast);
        }

        public long GetFilePosition(Guid id)
        {
            // A missing archive reports position 0, which looks the same as a file whose upload
            // has not started.
            return _instance?.GetFilePosition(id) ?? 0;
        }

        [Obsolete("Файл будет зафиксирован в файловом архиве при применении изменений.", false)]
        public void PutFileInArchive(DFileBody fileBody)
        {
            _instance?.PutFileInArchive(fileBody);
        }

        public (Guid, int) PrepareFileList()
        {
            // Without an archive the result is (Guid.Empty, 0), an empty list id with zero
            // entries; EnumerateFileList for that id then returns null.
            return _instance?.PrepareFileList() ?? (Guid.Empty, 0);
        }

        public IEnumerable<(Guid Id, Guid FileId)> EnumerateFileList(Guid listId, int offset, int count)
        {
            // Falls back to null, not an empty sequence, so a foreach over the result throws
            // NullReferenceException when no archive is set.
            return _instance?.EnumerateFileList(listId, offset, count);
        }

        public void CloseFileList(Guid listId)
        {
            _instance?.CloseFileList(listId);
        }

        #endregion
    }

    internal class NullableFileStorage : IFileStorage
    {
        private IFileStorage _instance;

        public IFileStorage Instance
        {
            get => _instance;
            set => _instance = value;
        }

        #region Implementation of IDisposable

        public void Dispose()
        {
            // Disposes the wrapped storage but keeps the reference, so Instance still returns it
            // afterwards.
            _instance?.Dispose();
        }

        #endregion

        #region Implementation of IFileStorage

        public bool Exists(Guid fileId)
        {
            return _instance?.Exists(fileId) ?? false;
        }

        public FileStorageStream Create(INFile file)
        {
            return _instance?.Create(file);
        }

        public FileStorageStream Create(Guid fileId, FileStorageStream baseStream)
        {
            return _instance?.Create(fileId, baseStream);
        }

        public FileStorageStream Open(Guid fileId)
        {
            return _instance?.Open(fileId);
        }

        public void Freeze(Guid fileId)
        {
            _instance?.Freeze(fileId);
        }

        public bool IsFrozen(Guid fileId)
        {
            return _instance?.IsFrozen(fileId) ?? false;
        }

        public bool IsFull(Guid fileId)
        {
            return _instance?.IsFull(fileId) ?? false;
        }

        public void SetIsFull(Guid fileId, bool value)
        {
            _instance?.SetIsFull(fileId, value);
        }

        public Guid? GetActualFileId(Guid objId)
        {
            return _instance?.GetActualFileId(objId);
        }

        public void SetActualFileId(Guid objId, Guid fileId)
        {
            _instance?.SetActualFileId(objId, fileId);
        }

        public void ClearActualFileId(Guid objId)
        {
            _instance?.ClearActualFileId(objId);
        }

        public Guid? GetBaseFileId(Guid fileId)
        {
            return _instance?.GetBaseFileId(fileId);
        }

        public void SetBaseFileId(Guid fileId, Guid baseFileId)
        {
            _instance?.SetBaseFileId(fileId, baseFileId);
        }

        public long GetFileLength(Guid fileId)
        {
            return _instance?.GetFileLength(fileId) ?? 0;
        }

        public void SetLastWriteTime(Guid fileId, DateTime value)
        {
            _instance?.SetLastWriteTime(fileId, value);
        }

        public DateTime GetLastWriteTime(Guid fileId)
        {
            // No storage gives DateTime.MinValue, a sentinel that sorts before any real timestamp.
            return _instance?.GetLastWriteTime(fileId) ?? DateTime.MinValue;
        }

        public bool DeleteFile(Guid fileId)
        {
            return _instance?.DeleteFile(fileId) ?? false;
        }

        public void ClearData(Guid fileId)
        {
            _instance?.ClearData(fileId);
        }

        public Cache.DPilotStorageFileInfo GetFileInfo(Guid fileId)
        {
            return _instance?.GetFileInfo(fileId);
        }

        public long GetFileSizeOnDisk(Guid fileId)
        {
            return _instance?.GetFileSizeOnDisk(fileId) ?? 0;
        }

        public byte[] GetRemoteFileChunk(Guid fileId, long pos, int count)
        {
            // Falls back to a zero-length array, so length checks on the result work without a
            // null test.
            return _instance?.GetRemoteFileChunk(fileId, pos, count) ?? new byte[0];
        }

        public bool IsAwaitingForCommit(Guid objId)
        {
            return _instance?.IsAwaitingForCommit(objId) ?? false;
        }

        public void AddAwaitingForCommit(Guid objId)
        {
            _instance?.AddAwaitingForCommit(objId);
        }

        public void RemoveAwaitingForCommit(Guid objId)
        {
            _instance?.RemoveAwaitingForCommit(objId);
        }

        public IChunkSizeStrategy GetChunkSizeStrategy()
        {
            // Yields null when no storage is attached; a caller that uses the result without a
            // check would throw.
            return _instance?.GetChunkSizeStrategy();
        }
            
        #endregion
    }

    internal class NullableSettingsUploadQueue : ISettingsUploadQueue
    {
        private ISettingsUploadQueue _instance;

        public ISettingsUploadQueue Instance
        {
            get { return _instance; }
            set { _instance = value; }
        }

        #region Implementation of ISettingsUploadQueue

        public void Enqueue(INSettingsChange change)
        {
            // With no queue attached, settings changes are discarded, not held for a later
            // Instance.
            _instance?.Enqueue(change);
        }

        public void Remove(INSettingsChange change)
        {
            _instance?.Remove(change);
        }

        public void Stop()
        {
            _instance?.Stop();
        }

        #endregion
    }
}
