/*
 * Owns the SQLite connection of the admin journal and answers filtered, paged reads over the
 * admin_events table. InitializeBaseAsync opens or creates the file, then builds a pool of
 * selectors on that one connection. Subclasses must call it before use, and they may write through
 * the protected connection. Each read is handed to a pooled JournalEventsSelector.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using log4net;
using System.Data.SQLite;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.AdminJournal
{
    class AdminJournalReader : IDisposable
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(AdminJournal));
        private readonly string _fileName;
        /// <summary>
        /// Protected so that the writing subclass can bind its insert command to the same
        /// connection.
        /// </summary>
        protected SQLiteConnection _connection;
        /// <summary>
        /// The pool's factory creates each selector on the shared connection, and each selector
        /// holds its own command object.
        /// </summary>
        private ReadCommandPool<JournalEventsSelector> _selector;

        #region [SQL Scripts]
        /// <summary>
        /// The schema is run only for a newly created file. An existing file is opened as it is,
        /// without checking or altering the table.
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
        #endregion

        public AdminJournalReader(string fileName)
        {
            _fileName = fileName;
        }

        protected async Task InitializeBaseAsync()
        {
            _connection = await ConnectAsync(_fileName);
            _selector = new ReadCommandPool<JournalEventsSelector>(() => new JournalEventsSelector(_connection));
        }

        /// <summary>
        /// fromId and count give keyset paging: pass the smallest id from the previous page to get
        /// the next, older page. JournalEventsSelector holds the rules for each filter.
        /// </summary>
        public Task<List<DAdminAction>> GetAdminActionsAsync(string userName, string ip, DateTime? startDate, DateTime? endDate,
            AdminEventKind[] events, ulong? fromId, int count)
        {
            return _selector.ReadListAsync(x => x.GetAdminActionsAsync(userName, ip, startDate, endDate, events, fromId, count));
        }

        private static async Task<SQLiteConnection> ConnectAsync(string dbFilePath)
        {
            // Records whether the file was just created, because only then is the schema script
            // run.
            bool emptyDb = false;
            if (!File.Exists(dbFilePath))
            {
                SQLiteConnection.CreateFile(dbFilePath);
                emptyDb = true;
            }
            var factory = new SQLiteFactory();
            var connection = factory.CreateConnection() as SQLiteConnection;
            if (connection == null) throw new SQLiteException("Error creating SQLiteConnection");
            try
            {
                var options = DatabaseSettings.GetConnectionStringBuilder(dbFilePath);
                // The file is created above when it is absent, so with FailIfMissing a file that
                // disappears in between causes an open error instead of a new empty database.
                options.FailIfMissing = true;

                connection.ConnectionString = options.ConnectionString + ";Foreign Keys=True;";
                await connection.OpenAsync();
                using (var command = new SQLiteCommand(connection))
                {
                    command.CommandText = "PRAGMA foreign_keys = ON;";
                    await command.ExecuteNonQueryAsync();
                }
                using (var command = new SQLiteCommand(connection))
                {
                    // NORMAL synchronous mode makes fewer disk syncs per insert than FULL, at some
                    // cost in durability on power loss.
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
                // On any failure the error is logged and the connection disposed before
                // rethrowing, so the caller never receives a half-opened connection.
                Logger.Error(ex);
                connection.Dispose();
                throw;
            }
            return connection;
        }

        public virtual void Dispose()
        {
            // Disposes the selectors before the connection they run on.
            lock (_connection)
            {
                _selector.Dispose();
                _connection.Dispose();
            }
        }
    }
}
