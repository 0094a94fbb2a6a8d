/*
 * Provides the writable journal store on top of the read side. It opens the journal file through
 * the base class with write access and builds one UserActionWriter on that same inherited
 * connection. Inserts and transaction starts are serialized through a private lock object. Backup
 * and disposal lock the connection object itself, which is the same lock the base class takes when
 * disposing.
 */
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server.Journal.DAL
{
    public class JournalStorage : JournalStorageReader, IJournalStorage
    {
        private readonly UserActionWriter _userActionWriter;
        private readonly object _writeLock = new object();

        public JournalStorage(string fileName)
            : base(fileName, readOnly: false)
        {
            // The writer uses the connection opened by the base constructor, so reads and writes
            // go through one SQLite handle; the base constructor has already run when this line
            // executes.
            _userActionWriter = new UserActionWriter(_connection);
        }

        public Task AddUserActionAsync(DUserAction userAction)
        {
            lock (_writeLock)
                _userActionWriter.InsertUserAction(userAction);
            return Task.CompletedTask;
        }

        public ITransaction BeginTransaction()
        {
            lock (_writeLock)
                return new SqliteTransaction(_connection.BeginTransaction(IsolationLevel.ReadCommitted));
        }

        public Task<ITransaction> BeginTransactionAsync()
        {
            lock (_writeLock)
                return Task.FromResult<ITransaction>(new SqliteTransaction(_connection.BeginTransaction(IsolationLevel.ReadCommitted)));
        }

        public void BackupDatabase(string backupname)
        {
            lock (_connection)
            {
                using (var backupFile = new SQLiteConnection(DatabaseSettings.GetConnectionStringBuilder(backupname).ConnectionString))
                {
                    backupFile.Open();
                    // The arguments copy the whole "main" database into the backup's "main" in a
                    // single step (-1 pages), with no progress callback.
                    _connection.BackupDatabase(backupFile, "main", "main", -1, null, -1);
                    backupFile.Close();
                }
            }
        }

        public override void Dispose()
        {
            // The writer is disposed first, while the base class still holds the connection open;
            // base.Dispose then closes it.
            _userActionWriter.Dispose();
            base.Dispose();
        }
    }
}
