/*
 * Writable journal store over SQLite that adds inserts, transactions and backup to the reader's
 * connection. It opens the file through the reader base in writable mode and builds a
 * UserActionWriter on that same connection. Inserts and transaction starts are serialized through
 * one lock object. Backup instead locks the connection object itself, which is the object the base
 * Dispose also locks.
 */
using System.Data;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Core.Security;
using Welletec.Pilot.ServerExtensions.SDK;

namespace Welletec.Pilot.Server.Journal.DAL
{
    public class JournalStorage : JournalStorageReader, IJournalStorage
    {
        /// <summary>
        /// Built on the base connection, so it must be disposed before that connection; Dispose
        /// keeps that order.
        /// </summary>
        private readonly UserActionWriter _userActionWriter;
        private readonly object _writeLock = new object();

        public JournalStorage(string fileName)
            : base(fileName, false)
        {
            _userActionWriter = new UserActionWriter(_connection);
        }

        public Task AddUserActionAsync(DUserAction userAction)
        {
            lock (_writeLock)
            {
                _userActionWriter.InsertUserAction(userAction);
            }

            // The insert runs synchronously under the lock, so the returned task is already
            // complete.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Запускает синхронную транзакцию с определенным уровнем изоляции.
        /// </summary>
        /// <returns>транзакция</returns>
        public ITransaction BeginTransaction()
        {
            lock (_writeLock)
            {
                return new SqliteTransaction(_connection.BeginTransaction(IsolationLevel.ReadCommitted));
            }
        }

        /// <summary>
        /// Запускает асинхронную транзакцию 
        /// </summary>
        /// <returns>транзакция</returns>
        public Task<ITransaction> BeginTransactionAsync()
        {
            lock (_writeLock)
            {
                SqliteTransaction transaction = new SqliteTransaction(_connection.BeginTransaction(IsolationLevel.ReadCommitted));
                return Task.FromResult<ITransaction>(transaction);
            }
        }

        /// <summary>
        /// Ручное резервирование БД
        /// </summary>
        /// <param name="backupname">Полный путь и название файла резервной копии</param>
        public void BackupDatabase(string backupname)
        {
            lock (_connection)
            {
                var connectionStringBuilder = DatabaseSettings.GetConnectionStringBuilder(backupname);

               
                    using (var dbConnection = new System.Data.SQLite.SQLiteConnection(connectionStringBuilder.ConnectionString))
                    {
                        dbConnection.Open();
                        // Copies the source "main" database into the target's "main". The -1 page
                        // count copies everything in one step, with no progress callback.
                        _connection.BackupDatabase(dbConnection, "main", "main", -1, null, -1);
                        dbConnection.Close();
                    }

            }
        }
        public override void Dispose()
        {
            // The writer is disposed first, then the base, which disposes the connection the
            // writer uses.
            _userActionWriter.Dispose();
            base.Dispose();
        }
    }
}
