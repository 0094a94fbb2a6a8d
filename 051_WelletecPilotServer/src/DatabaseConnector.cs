/*
 * Opens SQLite connections and keeps the most recent one in a protected field, which every Connect
 * overload overwrites. The file-path overload requires the file to exist, turns on foreign keys,
 * sets a 5000 ms busy timeout and, for writable connections, switches to WAL journaling with
 * NORMAL synchronous. The configuration overloads can run a schema updater right after opening,
 * creating the messages database file first if it is absent; without an updater the database file
 * must already exist. On any failure the error is logged as fatal, the connection is disposed and
 * the exception is rethrown.
 */
using System.Data.SQLite;
using System.IO;
using Welletec.Pilot.Core;
using Welletec.Pilot.Server.Core;
using log4net;
using System.Collections.Generic;
using System;
using System.Data.Common;

namespace Welletec.Pilot.Server
{
    public class DatabaseConnector
    {
        protected SQLiteConnection _connection;
        static readonly ILog Logger = LogManager.GetLogger(typeof(DatabaseConnector));

        #region SQLite

        public SQLiteConnection Connect(string dbFilePath, bool readOnly = false)
        {
            try
            {
                _connection = new SQLiteConnection();
                var builder = DatabaseSettings.GetConnectionStringBuilder(dbFilePath);

                // With FailIfMissing set, Open throws when the path does not exist instead of
                // creating an empty database there.
                builder.FailIfMissing = true;
                _connection.ConnectionString = builder.ConnectionString + ";Foreign Keys=True;";
                _connection.Open();

                // Включаем поддержку внешних ключей
                using (var pragmaCmd = new SQLiteCommand(_connection) { CommandText = "PRAGMA foreign_keys = ON;" })
                {
                    pragmaCmd.ExecuteNonQuery();
                }

                // Настройки для производительности и надежности при конкурентном доступе
                if (!readOnly)
                {
                    // synchronous = NORMAL для концевой надежности WAL
                    using (var syncCmd = new SQLiteCommand(_connection) { CommandText = "PRAGMA synchronous = NORMAL;" })
                    {
                        syncCmd.ExecuteNonQuery();
                    }

                    // WAL режим - критичен для конкурентного доступа и производительности
                    using (var walCmd = new SQLiteCommand(_connection) { CommandText = "PRAGMA journal_mode = WAL;" })
                    {
                        walCmd.ExecuteNonQuery();
                    }
                }

                // busy_timeout ставим для всех
                using (var busyCmd = new SQLiteCommand(_connection) { CommandText = "PRAGMA busy_timeout = 5000;" })
                {
                    // A connection that meets a locked database retries for up to 5 seconds before
                    // it reports a busy error.
                    busyCmd.ExecuteNonQuery();
                }

                // The returned object is the same instance held in _connection, so the caller and
                // this class share one connection.
                return _connection;
            }
            catch (Exception e)
            {
                Logger.Fatal("Connect", e);
                Console.Error.WriteLine($"Connect failed: {e}");
                _connection.Dispose();
                // A bare throw rethrows the original exception with its stack trace after the
                // connection has been disposed.
                throw;
            }
        }
        /// <summary>
        /// Returns the first column of the first row as a string. It returns null when the query
        /// yields no row, and a SQL NULL comes back as DBNull, which becomes an empty string.
        /// </summary>
        private static string ExecuteScalarString(SQLiteConnection connection, string sql)
        {
            using var cmd = new SQLiteCommand(connection) { CommandText = sql };
            var result = cmd.ExecuteScalar();
            return result?.ToString();
        }

        /// <summary>
        /// The using block disposes the updater once the inner Connect returns or throws, so the
        /// updater lives only for this one call.
        /// </summary>
        public SQLiteConnection Connect(IDatabaseConnectionData config, List<IFileArchiveParameter> fileArchives, int maxVersion = Int32.MaxValue)
        {
            using (var updater = new SqliteDatabaseUpdater(config, fileArchives))
                return Connect(config, fileArchives, updater, maxVersion);
        }

        public SQLiteConnection Connect(IDatabaseConnectionData config, List<IFileArchiveParameter> fileArchives, SqliteDatabaseUpdater updater, int maxVersion = Int32.MaxValue)
        {
            try
            {
                _connection = new SQLiteConnection();

                var builder = DatabaseSettings.GetConnectionStringBuilder(config.ConnectionData);
                // When there is no updater, the file must already exist. When an updater is given,
                // Open may create the main database file.
                if (updater == null)
                    builder.FailIfMissing = true;
                _connection.ConnectionString = builder.ConnectionString + ";Foreign Keys=True;";
                _connection.Open();

                if (updater != null)
                {
                    var messagesDbFilename = DatabaseSettings.GetMessagesDatabaseFilename(config.ConnectionData);
                    // The messages database sits next to the main one and is created as an empty
                    // file before Update runs.
                    if (!File.Exists(messagesDbFilename))
                        SQLiteConnection.CreateFile(messagesDbFilename);
                    // Every call passes a new Guid to Update, along with maxVersion, which
                    // defaults to Int32.MaxValue.
                    updater.Update(Guid.NewGuid(), maxVersion);
                }

                // Включаем поддержку внешних ключей
                using (var pragmaCmd = new SQLiteCommand(_connection) { CommandText = "PRAGMA foreign_keys = ON;" })
                {
                    pragmaCmd.ExecuteNonQuery();
                }

                // synchronous = NORMAL
                using (var syncCmd = new SQLiteCommand(_connection) { CommandText = "PRAGMA synchronous = NORMAL;" })
                {
                    // Unlike the file-path overload, this path sets neither WAL mode nor
                    // busy_timeout.
                    syncCmd.ExecuteNonQuery();
                }

                return _connection;
            }
            catch (Exception e)
            {
                // Unlike the file-path overload, this one writes nothing to standard error before
                // disposing and rethrowing.
                Logger.Fatal("Connect", e);
                _connection.Dispose();
                throw;
            }
        }
        #endregion
    }
}
