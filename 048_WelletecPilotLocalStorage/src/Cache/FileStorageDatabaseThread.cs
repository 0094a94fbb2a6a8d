/*
 * Forwards every IFileStorageDatabase call to the wrapped database. Setters and removals run
 * through the base class's Write helper and queries through its Read helper. The transaction
 * database and two timer constants are passed to the base class, which decides how they are used.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.LocalStorage.Cache
{
    class FileStorageDatabaseThread : TransactionDatabaseThread, IFileStorageDatabase
    {
        /// <summary>
        /// Passed to the base constructor as its period and timeout arguments.
        /// </summary>
        private const int TRANSACTION_TIMER_PERIOD = 500;
        private const int TRANSACTION_TIMER_TIMEOUT = 1000;

        private readonly IFileStorageDatabase _database;

        public FileStorageDatabaseThread(IFileStorageDatabase database, ITransactionDatabase transactionDatabase) :
            base(transactionDatabase, TRANSACTION_TIMER_PERIOD, TRANSACTION_TIMER_TIMEOUT)
        {
            _database = database;
        }

        public bool GetIsFull(Guid fileId)
        {
            // GetIsFull and GetBaseFileId pass false as Read's second argument, while the other
            // queries use the one-argument form.
            return Read(() => _database.GetIsFull(fileId), false);
        }

        public void SetIsFull(Guid fileId, bool value)
        {
            Write(() => _database.SetIsFull(fileId, value));
        }

        public Guid GetBaseFileId(Guid fileId)
        {
            return Read(() => _database.GetBaseFileId(fileId), false);
        }

        public void SetBaseFileId(Guid fileId, Guid baseFileId)
        {
            Write(() => _database.SetBaseFileId(fileId, baseFileId));
        }

        public Guid? GetActualFileId(Guid objId)
        {
            return Read(() => _database.GetActualFileId(objId));
        }

        public void SetActualFileId(Guid objId, Guid fileId)
        {
            Write(() => _database.SetActualFileId(objId, fileId));
        }

        public bool IsFrozen(Guid fileId)
        {
            return Read(() => _database.IsFrozen(fileId));
        }

        public IEnumerable<Guid> GetAwaitingForCommit()
        {
            return Read(() => _database.GetAwaitingForCommit());
        }

        public bool IsAwaitingForCommit(Guid objId)
        {
            return Read(() => _database.IsAwaitingForCommit(objId));
        }

        public void AddAwaitingForCommit(Guid objId)
        {
            Write(() => _database.AddAwaitingForCommit(objId));
        }

        public void RemoveAwaitingForCommit(Guid objId)
        {
            Write(() => _database.RemoveAwaitingForCommit(objId));
        }

        /// <summary>
        /// The value passed as objId here is forwarded as the file id of RemoveFileInfo.
        /// </summary>
        public void RemoveFileInfo(Guid objId)
        {
            Write(() => _database.RemoveFileInfo(objId));
        }

        public void Freeze(Guid fileId)
        {
            Write(() => _database.Freeze(fileId));
        }

        public DPilotStorageFileInfo GetFileInfo(Guid fileId)
        {
            return Read(() => _database.GetFileInfo(fileId));
        }
    }
}
