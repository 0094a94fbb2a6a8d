/*
 * Admin journal stored in PostgreSQL. InitializeAsync builds a data source and runs
 * AdminJournalCreator.CreateAsync on a first connection. Every later call takes a new connection
 * from that source, opens it and disposes it when done. Reads go through AdminJournalLoader. Each
 * Log method writes one row through an AdminJournalWriter with the event kind fixed by that
 * method, serializing any extra details with JournalLimits.SerializeAdminDetails. InitializeAsync
 * must run before any other member, because _dataSource is only set there.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.PostgresConnector;
using Welletec.Pilot.Server.Core.gRPC;
using Welletec.Pilot.Server.Core.Security;
using Npgsql;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Security.Authentication;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.AdminJournal
{
    public class AdminJournalPg : IAdminJournal, IStartupInitializable, IDisposable
    {
        /// <summary>
        /// Null until InitializeAsync runs; every query, every log call and Dispose use it.
        /// </summary>
        private NpgsqlDataSource _dataSource;
        private readonly Server.Core.PgConnectionString _connectionString;

        public AdminJournalPg(Server.Core.PgConnectionString connectionString)
        {
            _connectionString = connectionString;
        }

        public async Task InitializeAsync()
        {
            string connectionString = ConnectionSettings.GetConnectionString(_connectionString);
            // Kept for the object's lifetime and released in Dispose; every connection below comes
            // from it.
            _dataSource = new NpgsqlDataSourceBuilder(connectionString).Build();
            using (NpgsqlConnection connection = _dataSource.CreateConnection())
            {
                await connection.OpenAsync();
                using (var creator = new AdminJournalCreator(connection))
                {
                    await creator.CreateAsync();
                }
            }
        }

        /// <summary>
        /// The loader runs synchronously once the connection is open. The whole list is read before
        /// the connection is disposed, so it stays usable after the using blocks close.
        /// </summary>
        public async Task<List<DAdminAction>> GetAdminActionsAsync(string userName, string ip, DateTime? startDate, DateTime? endDate, AdminEventKind[] events, ulong? fromId, int count)
        {
            using (NpgsqlConnection connection = _dataSource.CreateConnection())
            {
                await connection.OpenAsync();
                using (var loader = new AdminJournalLoader(connection))
                {
                    return loader.GetAdminActions(userName, ip, startDate, endDate, events, fromId, count);
                }
            }

        }

        /// <summary>
        /// Writes an event with no additional data, which the writer stores as NULL.
        /// </summary>
        public Task LogEventAsync(AdminEventKind kind, string userName, string ip, DateTime dateTime)
        {
            return UseConnectionAsync(async (connection) =>
            {
                using (var writer = new PostgresConnector.AdminJournalWriter(connection))
                {
                    await writer.ExecuteAsync(kind, userName, ip, dateTime, null);
                }
            });

        }

        /// <summary>
        /// The exception message is wrapped in a DFailedAdminActionAdditional and serialized before
        /// the connection is opened. The row is recorded with the FailedLogin kind.
        /// </summary>
        public Task LogFailedLoginAsync(string userName, string ip, DateTime dateTime, string exceptionMessage)
        {
            var additional = new DFailedAdminActionAdditional
            {
                ExceptionMessage = exceptionMessage
            };
            return UseConnectionAsync(async connection =>
            {
                using (var writer = new PostgresConnector.AdminJournalWriter(connection))
                {
                    await writer.ExecuteAsync(AdminEventKind.FailedLogin, userName, ip, dateTime, SerializeAdditionalData(additional));
                }
            });
        }

        /// <summary>
        /// This method and the next two differ only in the kind they record (AdminAdded,
        /// AdminRemoved, AdminChanged). Each stores the serialized change details.
        /// </summary>
        public Task LogAdminAddedAsync(string creatorUserName, string creatorIp, DateTime dateTime, DAdminChangedAdditional dAdminChangedAdditional)
        {
            return UseConnectionAsync(async connection =>
            {
                using (var writer = new PostgresConnector.AdminJournalWriter(connection))
                {
                    await writer.ExecuteAsync(AdminEventKind.AdminAdded, creatorUserName, creatorIp, dateTime, SerializeAdditionalData(dAdminChangedAdditional));
                }
            });
        }

        public Task LogAdminDeletedAsync(string creatorUserName, string creatorIp, DateTime dateTime, DAdminChangedAdditional dAdminChangedAdditional)
        {
            return UseConnectionAsync(async connection =>
            {
                using (var writer = new PostgresConnector.AdminJournalWriter(connection))
                {
                    await writer.ExecuteAsync(AdminEventKind.AdminRemoved, creatorUserName, creatorIp, dateTime, SerializeAdditionalData(dAdminChangedAdditional));
                }
            });
        }

        public Task LogAdminChangedAsync(string creatorUserName, string creatorIp, DateTime dateTime, DAdminChangedAdditional dAdminChangedAdditional)
        {
            return UseConnectionAsync(async connection =>
            {
                using (var writer = new PostgresConnector.AdminJournalWriter(connection))
                {
                    await writer.ExecuteAsync(AdminEventKind.AdminChanged, creatorUserName, creatorIp, dateTime, SerializeAdditionalData(dAdminChangedAdditional));
                }
            });
        }

        /// <summary>
        /// Opens a new connection for each action and disposes it after the action's task
        /// completes, including when the action throws.
        /// </summary>
        private async Task UseConnectionAsync(Func<NpgsqlConnection, Task> action)
        {
            using (NpgsqlConnection connection = _dataSource.CreateConnection())
            {
                await connection.OpenAsync();
                await action(connection);
            }
        }

        /// <summary>
        /// Sends every payload type through the same JournalLimits serializer.
        /// </summary>
        private static byte[] SerializeAdditionalData<T>(T additionalInfo)
        {
            return JournalLimits.SerializeAdminDetails(additionalInfo);
        }

        public void Dispose()
        {
            _dataSource.Dispose();
        }
    }
}
