/*
 * Writes journal user actions to PostgreSQL, adding inserts to the read operations inherited from
 * JournalStorageReader and using the same data source. Each insert opens its own connection, and
 * both transaction requests throw.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using System;
using System.Threading.Tasks;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector.Journal
{
    public class JournalStorage : JournalStorageReader, IJournalStorage
    {
        public JournalStorage(NpgsqlDataSource dataSource)
            : base(dataSource)
        {
        }

        public async Task AddUserActionAsync(DUserAction userAction)
        {
            using (var connection = _dataSource.CreateConnection())
            {
                // A new connection is opened and disposed for each action, so separate inserts do
                // not share a session.
                await connection.OpenAsync();
                using (var writer = new UserActionWriter(connection))
                {
                    await writer.InsertUserActionAsync(userAction);
                }
            }
        }
        
        /// <summary>
        /// Both transaction methods throw NotSupportedException when called, and the async one
        /// throws immediately instead of returning a faulted task.
        /// </summary>
        public Pilot.Core.ITransaction BeginTransaction() => 
            throw new NotSupportedException("Pg journal does not support transactions");

        public Task<Pilot.Core.ITransaction> BeginTransactionAsync() => 
            throw new NotSupportedException("Pg journal does not support transactions");
    }
}
