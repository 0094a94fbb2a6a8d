/*
 * Opens a local SQLite database, creates its schema when the file has no tables, and upgrades it
 * step by step through versioned scripts. Connect records the file path and version cap, opens the
 * connection and sets synchronous mode. It then runs the create script on a table-less file and
 * calls the subclass's UpdateDatabase override, which can pass a script map to the protected
 * UpdateDatabase loop. The three small command classes each keep one prepared SQLiteCommand on a
 * connection they borrow. They reuse their parameters across calls and dispose only the command.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.LocalStorage.UpdateScripts;
using log4net;

namespace Welletec.Pilot.LocalStorage
{
    /// <summary>
    /// Empties not_applied_changesets with one reusable command; disposing it releases the command
    /// but leaves the borrowed connection open.
    /// </summary>
    internal class NotAppliedChangesetAllDeletor : IDisposable
    {
        private readonly SQLiteCommand _command;
        public NotAppliedChangesetAllDeletor(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection)
            {
                CommandText = "DELETE FROM [not_applied_changesets]",
            };
        }

        public void Delete()
        {
            _command.ExecuteNonQuery();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }

    /// <summary>
    /// REPLACE INTO removes any row that collides on a unique key before inserting, so repeated
    /// calls for the same key overwrite instead of failing.
    /// </summary>
    internal class FileUpdater : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramFileId, _paramObjectId, _paramTypeId;

        public FileUpdater(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection)
            {
                CommandText = "REPLACE INTO [files] ([file_id], [object_id], [type_id]) " +
                              "VALUES (@fileId, @objectId, @typeId)",
            };

            _paramFileId = new SQLiteParameter {DbType = DbType.Guid, ParameterName = "@fileId"};
            _paramObjectId = new SQLiteParameter {DbType = DbType.Guid, ParameterName = "@objectId"};
            _paramTypeId = new SQLiteParameter {DbType = DbType.Int32, ParameterName = "@typeId"};

            _command.Parameters.Add(_paramFileId);
            _command.Parameters.Add(_paramObjectId);
            _command.Parameters.Add(_paramTypeId);
        }

        /// <summary>
        /// The three parameters are shared fields that each call overwrites, so calls on one
        /// instance must not overlap.
        /// </summary>
        public void Update(Guid fileId, Guid objectId, int typeId)
        {
            _paramFileId.Value = fileId;
            _paramObjectId.Value = objectId;
            _paramTypeId.Value = typeId;

            _command.ExecuteNonQuery();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }

    internal class AllFileIdsExcludeTypeSelector : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _excludeTypeIdParam;

        public AllFileIdsExcludeTypeSelector(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection)
            {
                CommandText = "SELECT file_id FROM [files] WHERE type_id != ?",
            };

            // Positional "?" parameter, so it needs no name and binds by order.
            _excludeTypeIdParam = new SQLiteParameter {DbType = DbType.Int32};
            _command.Parameters.Add(_excludeTypeIdParam);
        }

        /// <summary>
        /// As an iterator, this sets the parameter and runs the query only when enumeration starts;
        /// the reader closes when enumeration ends or the enumerator is disposed. With the default
        /// -1, every id is returned except rows whose type_id is -1, and rows with NULL type_id are
        /// never returned because NULL != value is not true.
        /// </summary>
        public IEnumerable<Guid> Select(int typeToExclude = -1)
        {
            _excludeTypeIdParam.Value = typeToExclude;

            using (var reader = _command.ExecuteReader())
            {
                while (reader.Read())
                    yield return reader.GetGuid(0);
            }
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }

    public class DatabaseConnectionException : Common.PilotException
    {
        public DatabaseConnectionException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Connect sets _connection, _filePath and _maxVersion, which the protected UpdateDatabase
    /// reads, so that loop can only run after Connect has stored them.
    /// </summary>
    internal abstract class DatabaseConnector
    {
        private SQLiteConnection _connection;
        private int _maxVersion;
        private string _filePath;
        /// <summary>
        /// Captured before the create script runs, so subclasses can tell a newly created file from
        /// an existing one.
        /// </summary>
        protected bool _hadSchemaBeforeUpgrading;

        private static readonly ILog Logger = LogManager.GetLogger(Assembly.GetExecutingAssembly(), "UpdateScriptLog");

        protected abstract string CreateDatabaseScript { get; }
        protected abstract void UpdateDatabase();

        /// <summary>
        /// The caller receives the open connection. Any failure is logged, the connection is
        /// disposed, and only the message is carried into DatabaseConnectionException.
        /// </summary>
        public SQLiteConnection Connect(string filePath, int maxVersion = int.MaxValue)
        {
            _filePath = filePath;
            _maxVersion = maxVersion;
            try
            {
                _connection = new SQLiteConnection();
                var connectionStringBuilder = DatabaseSettings.GetConnectionStringBuilder(filePath);
                _connection.ConnectionString = connectionStringBuilder.ConnectionString;
                _connection.Open();

                using (var pragmaSyncCmd = new SQLiteCommand(_connection))
                {
                    // NORMAL syncs to disk less often than FULL, trading some durability on power
                    // loss for write speed.
                    pragmaSyncCmd.CommandText = "PRAGMA synchronous = NORMAL;";
                    pragmaSyncCmd.ExecuteNonQuery();
                }

                _hadSchemaBeforeUpgrading = HasSchema(_connection);

                if (!_hadSchemaBeforeUpgrading)
                    ApplySchema(CreateDatabaseScript, _connection);

                UpdateDatabase();

                return _connection;
            }
            catch (Exception ex)
            {
                Logger.Fatal("Connect", ex);
                _connection.Dispose();
                throw new DatabaseConnectionException(ex.Message);
            }
        }

        protected void ApplySchema(string databaseScript, SQLiteConnection connection)
        {
            using (var sqlCommand = new SQLiteCommand(databaseScript, connection))
            {
                sqlCommand.CommandType = System.Data.CommandType.Text;
                sqlCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Any table at all counts, so a file holding even one table skips the create script.
        /// </summary>
        private static bool HasSchema(SQLiteConnection connection)
        {
            using (var schema = connection.GetSchema("Tables"))
            {
                return schema.Rows.Count > 0;
            }
        }

        /// <summary>
        /// Returns the flag captured in Connect, not a fresh check, so it stays false after Connect
        /// has just created the schema.
        /// </summary>
        protected bool HasSchema()
        {
            return _hadSchemaBeforeUpgrading;
        }

        protected static void BackupDatabase(SQLiteConnection connection, string backupFilePath)
        {
            var destConnectionStringBuilder = DatabaseSettings.GetConnectionStringBuilder(backupFilePath);

            using (var connectionBackup = new SQLiteConnection(destConnectionStringBuilder.ConnectionString))
            {
                connectionBackup.Open();
                // Uses SQLite's online backup of the "main" database; -1 pages copies everything
                // in one step into the destination file.
                connection.BackupDatabase(connectionBackup, "main", "main", -1, null, -1);
                connectionBackup.Close();
            }
        }

        protected static long DatabaseVersion(SQLiteConnection connection)
        {
            using (var command = new SQLiteCommand("PRAGMA user_version", connection))
            {
                return (long)command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Keys are the version a script starts from, and each script must raise user_version
        /// itself, because the loop rereads it after commit and otherwise selects the same key
        /// again.
        /// </summary>
        protected void UpdateDatabase(Dictionary<long, UpdateDatabaseScript> updateSchema)
        {
            bool needBackup = false;

            long currentVersion = DatabaseVersion(_connection);
            // Version 0 skips both the known-version check and the backup; any other version must
            // match some script's Version property, not its key, or an InvalidOperationException
            // is thrown.
            if (currentVersion != 0)
            {
                var knownVersions = new HashSet<long>(updateSchema.Select(x => x.Value.Version));
                if (!knownVersions.Contains(currentVersion))
                    throw new InvalidOperationException(string.Format("Unknown version {0}", currentVersion));

                needBackup = true;
            }

            // Example: user_version 3, keys {3, 4}, scripts moving to 4 and 5, default cap: this
            // runs 3→4, then 4→5, and stops because 5 is not a key. With maxVersion 4 it stops
            // after the first step.
            while (updateSchema.ContainsKey(currentVersion) && currentVersion < _maxVersion)
            {
                Logger.Info(string.Format("Запущен скрипт обновления базы {0} до версии {1}", _connection.DataSource, currentVersion.ToString(CultureInfo.InvariantCulture)));
                try
                {
                    if (needBackup)
                    {
                        var backupDir = Path.Combine(Path.GetDirectoryName(_filePath), "backup");
                        Directory.CreateDirectory(backupDir);

                        // Named from the connection's DataSource plus ".backup" and the version
                        // being upgraded from, and stored in a "backup" folder beside the database
                        // file.
                        var backupFilePath = Path.Combine(backupDir, string.Format("{0}.backup{1}", _connection.DataSource, currentVersion.ToString(CultureInfo.InvariantCulture)));
                        Logger.Info(string.Format("Запущено создание резервной копии базы: {0}", backupFilePath));

                        BackupDatabase(_connection, backupFilePath);
                        // Only one backup is taken per call, before the first script runs.
                        needBackup = false;
                    }

                    var updateScript = updateSchema[currentVersion];
                    // PreUpdate, the script and PostUpdate share one transaction, so if any of
                    // them throws, disposing the uncommitted transaction rolls all three back.
                    using (var transaction = _connection.BeginTransaction())
                    {
                        updateScript.PreUpdate(_connection);
                        ApplySchema(updateScript.UpdateScript, _connection);
                        updateScript.PostUpdate(_connection);
                        transaction.Commit();
                    }

                    currentVersion = DatabaseVersion(_connection);
                    Logger.Info(string.Format("База {0} успешно обновлена до версии {1}", _connection.DataSource, currentVersion.ToString(CultureInfo.InvariantCulture)));
                }
                catch (Exception e)
                {
                    Logger.Fatal(string.Format("При обновлении базы {0} до версии {1} произошла ошибка.", _connection.DataSource, currentVersion.ToString(CultureInfo.InvariantCulture)), e);
                    // Rethrows with the original stack; Connect then logs it again and wraps it.
                    throw;
                }
            }
        }
    }
}
