/*
 * Opens the admin-journal SQLite file, creating it and its schema on first use, and serves
 * filtered reads of admin events. InitializeBaseAsync must run first. It sets the connection and a
 * ReadCommandPool whose factory builds JournalEventsSelector objects on that same connection.
 * GetAdminActionsAsync hands each query to that pool.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using log4net;

namespace Welletec.Pilot.Server.AdminJournal
{
    class AdminJournalReader : IDisposable
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(AdminJournal));
        private readonly string _fileName;
        protected SQLiteConnection _connection;
        private ReadCommandPool<JournalEventsSelector> _selector;

        /// <summary>
        /// id is an INTEGER PRIMARY KEY, so SQLite assigns it as the rowid, normally one above the
        /// current largest. The newest-first paging in JournalEventsSelector depends on that order.
        /// The date index serves the start and end date filters.
        /// </summary>
        private const string CREATE_TABLE_SCRIPT = @"CREATE TABLE [admin_events](
	[id] INTEGER PRIMARY KEY,
	[username] NVARCHAR[150] NOT NULL,
	[ip] NVARCHAR[40] NOT NULL,
	[server_date_time_utc] DATETIME NOT NULL,
	[event_kind] INTEGER NOT NULL,
	[additional_info] BLOB NULL
	);

CREATE INDEX [ix_user_actions_date] ON [admin_events] (server_date_time_utc);

";

        public AdminJournalReader(string fileName)
        {
            _fileName = fileName;
        }

        protected async Task InitializeBaseAsync()
        {
            _connection = await ConnectAsync(_fileName);
            _selector = new ReadCommandPool<JournalEventsSelector>(() => new JournalEventsSelector(_connection));
        }

        public Task<List<DAdminAction>> GetAdminActionsAsync(string userName, string ip, DateTime? startDate, DateTime? endDate,
            AdminEventKind[] events, ulong? fromId, int count)
        {
            return _selector.ReadListAsync(x => x.GetAdminActionsAsync(userName, ip, startDate, endDate, events, fromId, count));
        }

        /// <summary>
        /// Creates the file when it is missing and remembers that, so the schema script runs only
        /// on a brand-new file. FailIfMissing is set afterwards, so a file that vanished in between
        /// makes the open fail instead of producing a database without the table.
        /// </summary>
        private static async Task<SQLiteConnection> ConnectAsync(string dbFilePath)
        {
            var emptyDb = false;
            if (!File.Exists(dbFilePath))
            {
                SQLiteConnection.CreateFile(dbFilePath);
                emptyDb = true;
            }
            var factory = new SQLiteFactory();
            var connection = (SQLiteConnection)factory.CreateConnection();
            if (connection == null)
            {
                throw new SQLiteException("Error creating SQLiteConnection");
            }

            try
            {
                var connectionString = DatabaseSettings.GetConnectionStringBuilder(dbFilePath);
                connectionString.FailIfMissing = true;
                connection.ConnectionString = connectionString.ConnectionString + ";Foreign Keys=True;";
                await connection.OpenAsync();

                using (var command = new SQLiteCommand(connection))
                {
                    // Turns on foreign-key enforcement for this connection, in addition to the
                    // connection-string flag. synchronous NORMAL then makes SQLite sync to disk
                    // less often than FULL.
                    command.CommandText = "PRAGMA foreign_keys = ON;";
                    await command.ExecuteNonQueryAsync();
                }

                using (var command = new SQLiteCommand(connection))
                {
                    command.CommandText = "PRAGMA synchronous = NORMAL;";
                    await command.ExecuteNonQueryAsync();
                }

                if (emptyDb)
                {
                    using (var command = new SQLiteCommand(connection))
                    {
                        command.CommandText = CREATE_TABLE_SCRIPT;
                        await command.ExecuteNonQueryAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                // On any failure the error is logged, the connection is disposed and the exception
                // is rethrown, so callers never receive a half-configured connection.
                Logger.Error(ex);
                connection.Dispose();
                throw;
            }

            return connection;
        }

        /// <summary>
        /// Assumes InitializeBaseAsync has run. It disposes the pooled selectors before the
        /// connection they share.
        /// </summary>
        public virtual void Dispose()
        {
            lock (_connection)
            {
                _selector.Dispose();
                _connection.Dispose();
            }
        }
    }
}
