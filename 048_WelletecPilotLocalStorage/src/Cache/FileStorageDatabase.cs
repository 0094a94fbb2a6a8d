/*
 * Keeps file and object metadata in a SQLite database and mirrors it into an in-memory copy that a
 * full backup fills at construction. Reads of file and object info go only to the in-memory copy.
 * Writes and deletes go to both, disk first and then memory, which keeps the two in step. The
 * awaiting-for-commit list lives only on the disk connection. Each operation is a small selector,
 * updater or deletor object bound to one connection, and BeginTransaction opens a transaction on
 * both connections and hands them together to TransactionCommitOnDisposeWrapper.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using Welletec.Pilot.Core;
using Welletec.Pilot.Server;

namespace Welletec.Pilot.LocalStorage.Cache
{
    class FileStorageDatabase : IFileStorageDatabase, ITransactionDatabase
    {
        private readonly FileInfoSelector _fileInfoSelector;
        private readonly FileInfoUpdater _fileInfoUpdater;
        /// <summary>
        /// The in-memory twin of _fileInfoUpdater. UpdateFileInfo calls both so that later reads
        /// from memory see each write.
        /// </summary>
        private readonly FileInfoUpdater _fileInfoUpdaterInMemory;
        private readonly FileInfoDeletor _fileInfoDeletor;
        private readonly FileInfoDeletor _fileInfoDeletorInMemory;

        private readonly ObjectInfoSelector _objInfoSelector;
        private readonly ObjectInfoUpdater _objInfoUpdater;
        private readonly ObjectInfoUpdater _objInfoUpdaterInMemory;

        private readonly AwaitingForCommitSelector _awaitingForCommitSelector;
        private readonly AwaitingForCommitUpdater _awaitingForCommitUpdater;
        private readonly AwaitingForCommitDeletor _awaitingForCommitDeletor;

        private readonly SQLiteConnection _connection;
        private readonly SQLiteConnection _inMemoryConnection;

        /// <summary>
        /// Opens the file through FileStorageDatabaseConnector and passes the connection to the
        /// other constructor. This object then owns the connection and disposes it in Dispose.
        /// </summary>
        public FileStorageDatabase(string fileStorageDatabaseFileName) : this(new FileStorageDatabaseConnector().Connect(fileStorageDatabaseFileName, int.MaxValue))
        {

        }

        public FileStorageDatabase(SQLiteConnection connection)
        {
            _connection = connection;

            // The in-memory database has to be open before the backup can copy into it.
            _inMemoryConnection = new SQLiteConnection("Data Source=:memory:");
            _inMemoryConnection.Open();
            // Copies the whole main database from disk into memory. A page count of -1 copies all
            // pages in one step, so reads through the in-memory selectors start with the same
            // contents as the file.
            _connection.BackupDatabase(_inMemoryConnection, "main", "main", -1, null, 0);

            // Selectors use only the in-memory connection. Updaters and deletors come in pairs,
            // one per connection.
            _fileInfoSelector = new FileInfoSelector(_inMemoryConnection);
            _fileInfoUpdater = new FileInfoUpdater(_connection);
            _fileInfoUpdaterInMemory = new FileInfoUpdater(_inMemoryConnection);
            _fileInfoDeletor = new FileInfoDeletor(_connection);
            _fileInfoDeletorInMemory = new FileInfoDeletor(_inMemoryConnection);

            _objInfoSelector = new ObjectInfoSelector(_inMemoryConnection);
            _objInfoUpdater = new ObjectInfoUpdater(_connection);
            _objInfoUpdaterInMemory = new ObjectInfoUpdater(_inMemoryConnection);

            // All three awaiting-for-commit helpers use the disk connection, so that list is never
            // mirrored in memory.
            _awaitingForCommitSelector = new AwaitingForCommitSelector(_connection);
            _awaitingForCommitUpdater = new AwaitingForCommitUpdater(_connection);
            _awaitingForCommitDeletor = new AwaitingForCommitDeletor(_connection);
        }

        /// <summary>
        /// A missing record reads as false.
        /// </summary>
        public bool GetIsFull(Guid fileId)
        {
            var storageFileInfo = GetFileInfo(fileId);
            return storageFileInfo != null && storageFileInfo.IsFull;
        }

        /// <summary>
        /// Read-modify-write. It skips the write when the stored flag already matches. Otherwise it
        /// updates the existing record, keeping BaseFileId and IsFrozen, or a new record with
        /// defaults. For example, no record and a value of false still writes a new record with
        /// IsFull false, because only an existing matching record returns early.
        /// </summary>
        public void SetIsFull(Guid fileId, bool value)
        {
            var storageFileInfo = _fileInfoSelector.Select(fileId);
            if (storageFileInfo != null && storageFileInfo.IsFull == value)
                return;

            if (storageFileInfo == null)
            {
                storageFileInfo = new DPilotStorageFileInfo();
            }

            storageFileInfo.IsFull = value;

            UpdateFileInfo(storageFileInfo, fileId);
        }

        /// <summary>
        /// Returns Guid.Empty when the file has no record.
        /// </summary>
        public Guid GetBaseFileId(Guid fileId)
        {
            var storageFileInfo = GetFileInfo(fileId);
            return storageFileInfo != null ? storageFileInfo.BaseFileId : Guid.Empty;
        }

        /// <summary>
        /// A stored Guid.Empty and a missing record both give null.
        /// </summary>
        public Guid? GetActualFileId(Guid objId)
        {
            var storageObjectInfo = _objInfoSelector.Select(objId);
            if (storageObjectInfo == null || storageObjectInfo.ActualFileId == Guid.Empty)
                return null;
            return storageObjectInfo.ActualFileId;
        }

        /// <summary>
        /// Skips the write when the same file id is already stored. For a new record, the
        /// initializer and the assignment below set the same value.
        /// </summary>
        public void SetActualFileId(Guid objId, Guid fileId)
        {
            var storageObjectInfo = _objInfoSelector.Select(objId);
            if (storageObjectInfo != null && storageObjectInfo.ActualFileId == fileId)
                return;

            if (storageObjectInfo == null)
            {
                storageObjectInfo = new DPilotStorageObjectInfo
                {
                    ActualFileId = fileId,
                };
            }
            storageObjectInfo.ActualFileId = fileId;

            UpdateObjectInfo(storageObjectInfo, objId);
        }

        /// <summary>
        /// Same pattern as SetIsFull: an existing record keeps IsFull and IsFrozen and only
        /// BaseFileId changes.
        /// </summary>
        public void SetBaseFileId(Guid fileId, Guid baseFileId)
        {
            var storageFileInfo = _fileInfoSelector.Select(fileId);
            if (storageFileInfo != null && storageFileInfo.BaseFileId == baseFileId)
                return;

            if (storageFileInfo == null)
            {
                storageFileInfo = new DPilotStorageFileInfo();
            }

            storageFileInfo.BaseFileId = baseFileId;

            UpdateFileInfo(storageFileInfo, fileId);
        }

        /// <summary>
        /// Freezing only ever sets IsFrozen to true, and it returns early if the flag is already
        /// set.
        /// </summary>
        public void Freeze(Guid fileId)
        {
            var storageFileInfo = _fileInfoSelector.Select(fileId);
            if (storageFileInfo != null && storageFileInfo.IsFrozen)
                return;

            if (storageFileInfo == null)
            {
                storageFileInfo = new DPilotStorageFileInfo();
            }

            storageFileInfo.IsFrozen = true;

            UpdateFileInfo(storageFileInfo, fileId);
        }

        /// <summary>
        /// An unknown file id is reported as not frozen.
        /// </summary>
        public bool IsFrozen(Guid fileId)
        {
            var storageFileInfo = _fileInfoSelector.Select(fileId);
            if (storageFileInfo == null)
                return false;
            return storageFileInfo.IsFrozen;
        }

        /// <summary>
        /// Always throws. FileStorageDatabaseCache answers this question from its own set, which it
        /// builds from GetAwaitingForCommit.
        /// </summary>
        public bool IsAwaitingForCommit(Guid objId)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns the selector's lazy sequence, so the query runs when the caller enumerates it
        /// and not here.
        /// </summary>
        public IEnumerable<Guid> GetAwaitingForCommit()
        {
            return _awaitingForCommitSelector.Select();
        }

        public void AddAwaitingForCommit(Guid objId)
        {
            _awaitingForCommitUpdater.Update(objId);
        }

        public void RemoveAwaitingForCommit(Guid objId)
        {
            _awaitingForCommitDeletor.Delete(objId);
        }

        /// <summary>
        /// Deletes on disk first and then in memory, so later reads through the in-memory selector
        /// also miss.
        /// </summary>
        public void RemoveFileInfo(Guid fileId)
        {
            _fileInfoDeletor.Delete(fileId);
            _fileInfoDeletorInMemory.Delete(fileId);
        }

        public DPilotStorageFileInfo GetFileInfo(Guid fileId)
        {
            return _fileInfoSelector.Select(fileId);
        }

        /// <summary>
        /// Opens the disk transaction first and then the in-memory one, each wrapped in
        /// SqliteTransaction.
        /// </summary>
        public IDisposable BeginTransaction()
        {
            return new TransactionCommitOnDisposeWrapper(
                new SqliteTransaction(_connection.BeginTransaction()),
                new SqliteTransaction(_inMemoryConnection.BeginTransaction())
            );
        }

        /// <summary>
        /// Disk is written first. If that write throws, the in-memory copy is left unchanged.
        /// </summary>
        private void UpdateFileInfo(DPilotStorageFileInfo obj, Guid fileId)
        {
            _fileInfoUpdater.Update(obj, fileId);
            _fileInfoUpdaterInMemory.Update(obj, fileId);
        }

        private void UpdateObjectInfo(DPilotStorageObjectInfo obj, Guid objId)
        {
            _objInfoUpdater.Update(obj, objId);
            _objInfoUpdaterInMemory.Update(obj, objId);
        }

        /// <summary>
        /// Every command helper is disposed before the connection it runs on: the disk helpers (and
        /// the in-memory selectors), then the disk connection, then the remaining in-memory
        /// helpers, then the in-memory connection.
        /// </summary>
        public void Dispose()
        {
            _fileInfoSelector.Dispose();
            _fileInfoUpdater.Dispose();
            _fileInfoDeletor.Dispose();

            _objInfoUpdater.Dispose();
            _objInfoSelector.Dispose();

            _awaitingForCommitSelector.Dispose();
            _awaitingForCommitUpdater.Dispose();
            _awaitingForCommitDeletor.Dispose();

            _connection.Dispose();

            _fileInfoUpdaterInMemory.Dispose();
            _fileInfoDeletorInMemory.Dispose();
            _objInfoUpdaterInMemory.Dispose();
            _inMemoryConnection.Dispose();
        }
    }
}
