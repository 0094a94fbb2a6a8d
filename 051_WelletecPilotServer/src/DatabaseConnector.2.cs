using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.Server.Core;
using log4net;

namespace Welletec.Pilot.Server
{
    public class DatabaseConnector
    {
        /// <summary>
        /// Holds the connection from the latest Connect call; each call replaces it, and callers
        /// receive this same instance.
        /// </summary>
        protected SQLiteConnection? _connection;

        public SQLiteConnection Connect(string dbFilePath, bool readOnly = false)
        {
            try
            {
                _connection = new SQLiteConnection();
                var connectionStringBuilder = DatabaseSettings.GetConnectionStringBuilder(dbFilePath);
                // FailIfMissing makes Open throw when the file does not exist, instead of creating
                // an empty database.
                connectionStringBuilder.FailIfMissing = true;
                _connection.ConnectionString = connectionStringBuilder.ConnectionString + ";Foreign Keys=True;";
                _connection.Open();

                using (var command = new SQLiteCommand(_connection) { CommandText = "PRAGMA foreign_keys = ON;" })
                    command.ExecuteNonQuery();
                if (!readOnly)
                {
                    using (var command = new SQLiteCommand(_connection) { CommandText = "PRAGMA synchronous = NORMAL;" })
                        command.ExecuteNonQuery();
                    // WAL mode is recorded in the database file itself, so it is applied only when
                    // the caller may write.
                    using (var command = new SQLiteCommand(_connection) { CommandText = "PRAGMA journal_mode = WAL;" })
                        command.ExecuteNonQuery();
                }

                // Wait up to 5s for locks instead of failing immediately with "database is locked".
                using (var command = new SQLiteCommand(_connection) { CommandText = "PRAGMA busy_timeout = 5000;" })
                    command.ExecuteNonQuery();

                return _connection;
            }
            catch (System.Exception e)
            {
                // The failure goes to the log and to standard error before the connection is
                // disposed and the original exception is rethrown with its stack.
                Logger.Fatal(nameof(Connect), e);
                System.Console.Error.WriteLine($"Connect failed: {e}");
                _connection.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Runs one SQL statement and returns the first column of the first row as text, or null
        /// when the query yields no row.
        /// </summary>
        private static string ExecuteScalarString(SQLiteConnection connection, string sql)
        {
            using (var cmd = new SQLiteCommand(connection) { CommandText = sql })
                return cmd.ExecuteScalar()?.ToString();
        }

        /// <summary>
        /// The updater exists only for this call and is disposed once Connect returns; the returned
        /// connection stays open.
        /// </summary>
        public SQLiteConnection Connect(IDatabaseConnectionData config, List<IFileArchiveParameter> fileArchives)
        {
            using (var updater = new SqliteDatabaseUpdater(config, fileArchives))
                return Connect(config, fileArchives, updater);
        }

        public SQLiteConnection Connect(IDatabaseConnectionData config, List<IFileArchiveParameter> fileArchives,
            SqliteDatabaseUpdater updater)
        {
            try
            {
                _connection = new SQLiteConnection();
                var connectionStringBuilder = DatabaseSettings.GetConnectionStringBuilder(config.ConnectionData);
                // Without an updater the database must already exist; with one, Open may create
                // the file so the updater can build it.
                if (updater == null)
                {
                    connectionStringBuilder.FailIfMissing = true;
                }

                _connection.ConnectionString = connectionStringBuilder.ConnectionString + ";Foreign Keys=True;";

                _connection.Open();

                if (updater != null)
                {
                    // The messages database is a separate file whose path comes from the same
                    // connection data; it is created empty when absent, before the update runs.
                    var messagesDatabasePath = DatabaseSettings.GetMessagesDatabaseFilename(config.ConnectionData);
                    if (!File.Exists(messagesDatabasePath))
                    {
                        SQLiteConnection.CreateFile(messagesDatabasePath);
                    }

                    // The update runs only after the main connection is open and the messages file
                    // exists.
                    updater.Update(Guid.NewGuid(), int.MaxValue);
                }

                using (var command = new SQLiteCommand(_connection) { CommandText = "PRAGMA foreign_keys = ON;" })
                    command.ExecuteNonQuery();
                using (var command = new SQLiteCommand(_connection) { CommandText = "PRAGMA synchronous = NORMAL;" })
                    command.ExecuteNonQuery();
                return _connection;
            }
            catch (System.Exception e)
            {
                Logger.Fatal(nameof(Connect), e);
                _connection.Dispose();
                throw;
            }
        }

        private static readonly ILog Logger = LogManager.GetLogger(typeof(DatabaseConnector));
    }
}
