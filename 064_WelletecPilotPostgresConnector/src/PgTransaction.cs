/*
 * Adapts an NpgsqlTransaction to the ITransaction interface, forwarding commit, rollback and
 * dispose one-to-one to the wrapped transaction. Once wrapped, the transaction is disposed through
 * this object.
 */
using Npgsql;
using System.Threading.Tasks;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.PostgresConnector
{
    public class PgTransaction : ITransaction
    {
        private readonly NpgsqlTransaction _transaction;

        public PgTransaction(NpgsqlTransaction transaction)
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

        /// <summary>
        /// Returns the Npgsql task directly rather than awaiting it, so the caller observes its
        /// completion and any error.
        /// </summary>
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
