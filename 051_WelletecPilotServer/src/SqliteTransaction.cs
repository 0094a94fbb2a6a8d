using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Server
{
    /// <summary>
    /// Thin wrapper over an SQLite transaction. Disposing it without a commit rolls the work back,
    /// as SQLiteTransaction does.
    /// </summary>
    public class SqliteTransaction : ITransaction
    {
        private readonly SQLiteTransaction _transaction;

        public SqliteTransaction(SQLiteTransaction transaction)
        {
            _transaction = transaction;
        }

        public void Dispose()
        {
            _transaction.Dispose();
        }

        public void Commit()
        {
            _transaction.Commit();
        }

        public Task CommitAsync()
        {
            return _transaction.CommitAsync();
        }

        public void Rollback()
        {
            _transaction.Rollback();
        }

        public Task RollbackAsync()
        {
            return _transaction.RollbackAsync();
        }
    }
}
