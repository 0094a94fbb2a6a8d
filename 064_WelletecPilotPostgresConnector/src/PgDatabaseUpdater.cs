/*
 * Brings a PostgreSQL database up to the running server's version and script level. Update points
 * the lazily opened connection at the database's current schema and reads the stored server
 * version. When the server is newer, it renames the schema to "dbp" plus that version; a database
 * from a newer server is refused. Control then passes to the base updater, and a file archive is
 * registered last. BeginTransaction only hands back the transaction that PrepareDatabase opened,
 * and UpdateToAsync runs scripts by their position in a fixed list.
 */
using Welletec.Pilot.Common;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.PostgresConnector.UpdateScripts;
using Welletec.Pilot.Server;
using Welletec.Pilot.Server.Core;
using log4net;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector
{
    [SuppressMessage("Maintainability", "CA1506:Избегайте чрезмерной связанности классов", Justification = "<ожидание>")]
    public class PgDatabaseUpdater : DatabaseUpdater
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(PgDatabaseUpdater));
        protected readonly Action _beforeCommitAction;
        private readonly Version _serverVersion;
        private readonly ILockDatabaseCommandFactory _lockCommandFactory;

        protected NpgsqlConnection _connection;
        /// <summary>
        /// Set only by PrepareDatabase and returned by BeginTransaction; it stays null until
        /// PrepareDatabase has run.
        /// </summary>
        private NpgsqlTransaction? _transaction;
        /// <summary>
        /// Null on the first Connection access; then holds the name SetSchema loaded, and after a
        /// version rename the new "dbp" name.
        /// </summary>
        private string? _schema;

        /// <summary>
        /// Opens one connection on first use and keeps it for the instance's lifetime. The search
        /// path comes from _schema at that moment; later schema switches go through
        /// SetSchemaCommand on the open connection, not through a reconnect.
        /// </summary>
        private NpgsqlConnection Connection
        {
            get
            {
                if (_connection is null)
                {
                    var dataSourceBuilder = new NpgsqlDataSourceBuilder(_connectionData.ConnectionString);
                    dataSourceBuilder.ConnectionStringBuilder.SearchPath = _schema;
                    using var dataSource = dataSourceBuilder.Build();
                    _connection = dataSource.CreateConnection();
                    _connection.Open();
                }
                return _connection;
            }
        }

        /// <summary>
        /// The connection data is cast to PgConnectionData, so any other IDatabaseConnectionData
        /// type makes this constructor throw InvalidCastException.
        /// </summary>
        public PgDatabaseUpdater(IDatabaseConnectionData connectionData, Action beforeCommitAction, List<IFileArchiveParameter> fileArchives, Version serverVersion,
            ILockDatabaseCommandFactory lockCommandFactory)
            : base(connectionData, fileArchives)
        {
            _beforeCommitAction = beforeCommitAction;
            _serverVersion = serverVersion;
            _lockCommandFactory = lockCommandFactory;
            //для Postgres отличается тип параметра
            _connectionData = (PgConnectionData)connectionData;
        }

        public override void Update(Guid sessionId, int maxVersion = int.MaxValue)
        {
            // The schema is applied first so that GetDatabaseId and the version lookup run against
            // the database's current schema.
            SetSchema();
            var dbId = GetDatabaseId();

            var currentDbServerVersion = GetServerVersionDb(dbId, sessionId, maxVersion);

            // Equal versions skip both branches and go straight to base.Update.
            if (ServerVersionIsHigherThenWrittenInDatabase(currentDbServerVersion))
            {
                using (var updater = new ServerVersionUpdater(Connection))
                    updater.UpdateVersionAsync(dbId, _serverVersion).GetAwaiter().GetResult();

                var renameSchemaCommand = new SchemaRenameCommand(Connection);
                var schemaBeforeRename = new LoadSchema(Connection).Load();
                var desirableSchema = "dbp" + _serverVersion.ToString();

                // The rename is skipped when the name already matches; _schema and the
                // connection's search path are set either way.
                if (schemaBeforeRename != desirableSchema)
                    renameSchemaCommand.RenameSchema(schemaBeforeRename, desirableSchema);

                _schema = desirableSchema;
                _logger.Debug("Schema = " + _schema);
                new SetSchemaCommand(Connection).ExecuteAsync(_schema).GetAwaiter().GetResult();
            }
            else if (ServerVersionIsLowerThenWrittenInDatabase(currentDbServerVersion))
            {
                // A database last written by a newer server is reported offline, and neither the
                // version write nor base.Update runs.
                throw new PilotServerOfflineException($"Database [{DatabaseName}] is unavailable");
            }

            // Archive registration follows base.Update, so it works on the schema as the update
            // left it.
            base.Update(sessionId, maxVersion);
            RegisterFileArchives();
        }

        /// <summary>
        /// A database with no file-archive entries (a fresh schema, or one attached in the old
        /// format) gets the settings' writable archive, or else the first one, as its single writable
        /// entry "File Archive 1", as S20221101 does for a SQLite database.
        /// </summary>
        private void RegisterFileArchives()
        {
            // With no configured archives there is nothing to register.
            if (_fileArchives == null || _fileArchives.Count == 0)
                return;
            using (var selector = new FAListSelector(Connection))
            {
                // Any existing archive entry leaves the list untouched, so a registration happens
                // at most once per database.
                if (selector.SelectAsync().GetAwaiter().GetResult().Count != 0)
                    return;
            }
            // Example: archives [A read-only, B writable, C writable] pick B; if none is writable,
            // A is taken.
            var archive = _fileArchives.FirstOrDefault(fa => fa.IsWritable) ?? _fileArchives.First();
            using (var inserter = new FAListEntryInserter(Connection))
                inserter.InsertAsync(archive.Id, "File Archive 1", DateTime.Now.ToUniversalTime(), true).GetAwaiter().GetResult();
            _logger.Info($"Database [{DatabaseName}]: file archive {archive.Id} ({archive.Folder}) registered as writable");
        }

        private void SetSchema()
        {
            // The name LoadSchema returns is logged and then applied to the already open
            // connection with SetSchemaCommand.
            _schema = new LoadSchema(Connection).Load();
            _logger.Debug("Schema = " + _schema);
            new SetSchemaCommand(Connection).ExecuteAsync(_schema).GetAwaiter().GetResult();
        }

        public override void PrepareDatabase()
        {
            try
            {
                // The transaction is kept in _transaction for BeginTransaction to return later,
                // and the lock command runs inside it.
                _transaction = Connection.BeginTransaction();
                using var lockDbCommand = _lockCommandFactory.CreateCommand(Connection);
                lockDbCommand.LockDatabase();
            }
            catch (Exception)
            {
                // The transaction that was begun is disposed, and throw; rethrows the original
                // exception with its stack trace.
                _transaction?.Dispose();
                throw;
            }
        }

        private bool ServerVersionIsLowerThenWrittenInDatabase(Version currentDbServerVersion) => _serverVersion.CompareTo(currentDbServerVersion) < 0;

        private bool ServerVersionIsHigherThenWrittenInDatabase(Version currentDbServerVersion) => _serverVersion.CompareTo(currentDbServerVersion) > 0;

        private Version GetServerVersionDb(Guid databaseId, Guid sessionId, int maxVersion)
        {
            Version currentDbServerVersion;
            if (ColumnVersionExists())
            {
                using var versionSelector = new ServerVersionSelector(Connection);
                // The stored text is parsed by the Version constructor, which throws for null or
                // for text that is not a version string.
                currentDbServerVersion = new Version(versionSelector.SelectAsync(databaseId).GetAwaiter().GetResult());
            }
            else
            {
                new S20230927_AddVersion().UpdateAsync(Connection).GetAwaiter().GetResult();
                return new Version("0.0.0.0");
            }
            return currentDbServerVersion;
        }

        private bool ColumnVersionExists()
        {
            var columnExists = new ColumnExists(Connection);
            return columnExists.CheckIfExists("databaseid", "server_version");
        }

        protected override void UpdateSessionId(Guid sessionId, Guid databaseId)
        {
            // A fresh command is created for each call, because UpdateSessionIdCommand.Execute
            // adds its parameters every time it runs.
            using (var updateSessionIdCommand = new UpdateSessionIdCommand(Connection))
                updateSessionIdCommand.Execute(sessionId, databaseId);
        }

        protected override Guid GetDatabaseId()
        {
            using var databaseIdCommand = new DatabaseIdSelector(Connection);
            return databaseIdCommand.GetIdAsync().GetAwaiter().GetResult();
        }

        protected override async Task SetDatabaseIdAsync(Guid dbId)
        {
            using var idUpdater = new DatabaseIdUpdater(Connection);
            await idUpdater.UpdateAsync(dbId);
        }

        public override IDatabaseUpdateScript[] GetUpdateSchema(bool hasSchema)
        {
            // Exposes the same ordered list that UpdateToAsync indexes into, cast to the interface
            // type.
            return UpdateScripts(hasSchema).Select(x => (IDatabaseUpdateScript)x).ToArray();
        }

        private DatabaseUpdateScript[] UpdateScripts(bool hasSchema)
        {
            // Scripts are addressed by position, since UpdateToAsync indexes this array. Appending
            // keeps earlier indexes stable; inserting or reordering changes which script a given
            // index runs.
            return new DatabaseUpdateScript[]
            {
                new S20230116_FileAndFolderAttrName(),
                new S20230317_TestPg_Update(),
                new S20230401_DeleteHangedFaEntries(_fileArchives),
                new S20230515_WebExtensions(),
                new S20230525_PilotServerExtensionType(),
                new S20230927_AddVersion(),
                new S20231122_RemoveJournalConstraint(),
                new S20241201_famediator_do_nothing(),
                new S20241202_PersonAllOrgUnitsRecalc(),
                new S20241203_BimSearchSetsAndViewPointsFolderChild(),
                new S20241204_Subscribers(),
                new S20241205_MoveIndexes(_connectionData.RootIndexPath),
                new S20241206_IgnoreIndex(),
                new S20241207_BimInformationModelChecks(),
                new S20241208_OrgUnitParentId(),
                new S20241209_IgnoreIndex2(),
                new S20250214_ClearDuplicatesPeopleAndAddIndexOnLogin(),
                new S20250228_AddFigureRemarkKind(),
                new S20250317_BimFolders(),
                new S20250511_OrgUnit_Person_LastChange(),
                new S20250602_UserActionsFilterIndexes(),
                new S20250912_FA_Index(),
                new S20251001_smart_recyclebin(),
                new S20251029_CreateCalendarRoot(),
                new S20260120_Markups(),
                new S20260213_Markups_For_Initiator(),
                new S20260313_CalendarFolder(),
                new S20260320_LastChange(),
                new S20260415_HistoryPostions(),
                new S20260417_LastChange0(),
                new S20260429_ExternalTasks(),
                new S20260520_BimStylesTypes(),
                new S20260525_ExternalTasksGroupId(),
                new S20260611_BimRemarksAttributes(),
                new S20260727_UserActionsDateTimeToUtc(),
                new S20260803_RemoveBimRules(),
                new S20260826_MessagesIndexes(),
                new S20261008_ExternalTaskIndex(),
                new S20261016_LastMessageColumnDelete(),
                new S20261023_MessageMentions(),
                new S20261026_ChangesetsIdWithoutIdentity(),
            };
        }

        protected override async Task UpdateToAsync(int index, bool hasSchema, IReadOnlyList<IFileArchiveParameter> fileArchives)
        {
            // The array is rebuilt on each call, so script instances carry no state between steps;
            // UpdateAsync always runs before UpdatePragmaAsync.
            var script = UpdateScripts(hasSchema)[index];
            await script.UpdateAsync(Connection);
            await script.UpdatePragmaAsync(Connection);
        }

        protected override void BeforeCommit() => _beforeCommitAction.Invoke();

        protected override DbTransaction BeginTransaction(bool isExclusive)
        {
            // For an exclusive update, the same user's other sessions on this database are
            // terminated first. The returned transaction is the one PrepareDatabase began.
            if (isExclusive)
            {
                using var dropConnections = new DropConnectionsCommand(Connection);
                dropConnections.DropConnectionsAsync(Connection.Database).GetAwaiter().GetResult();
            }
            return _transaction;
        }

        protected override void Backup(int currentVersion)
        {
            // pg_dump gets host, port, user and database but no password on its command line, and
            // the backup is skipped entirely when the connection string contains Password=.
            if (Connection.ConnectionString.Contains("Password="))
                return;

            // Version 0, versions not below _maxVersion and an empty snapshot path all skip the
            // backup. Example: database pilot at version 42 with _maxVersion 45 dumps to
            // SnapshotPath combined with pilot.backup42.
            if (currentVersion != 0 && currentVersion < _maxVersion && !String.IsNullOrEmpty(_connectionData.SnapshotPath))
            {
                // The version is formatted with the invariant culture, so the file-name digits do
                // not depend on the machine's locale.
                var path = System.IO.Path.Combine(_connectionData.SnapshotPath, $"{Connection.Database}.backup{currentVersion.ToString(System.Globalization.CultureInfo.InvariantCulture)}");
                var parameters = $"-h {Connection.Host} -p {Connection.Port} -U {Connection.UserName} -d {Connection.Database} -f \"{path}\"";
                var instance = new Process
                {
                    StartInfo = new ProcessStartInfo("pg_dump", parameters)
                    {
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true
                    },
                    EnableRaisingEvents = true
                };

                try
                {
                    instance.Start();
                    // WaitForExit blocks until pg_dump ends; a failure to start is logged and not
                    // rethrown, so the update continues without a backup.
                    instance.WaitForExit();
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
                finally
                {
                    // Close releases the process resources whether or not the start succeeded.
                    instance.Close();
                }
            }
        }

        protected override int DatabaseVersion()
        {
            using var versionCommand = new DatabaseVersionSelector(Connection);
            return versionCommand.GetVersionAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// Writes the session id into the databaseid row whose data column equals the database id.
        /// Its parameters are added on every Execute call, so each instance serves one call, as
        /// UpdateSessionId uses it.
        /// </summary>
        public class UpdateSessionIdCommand : DisposableCommandBase
        {
            public const string COMMAND = "update databaseid set session_id = @sessionId where data = @databaseId";
            public UpdateSessionIdCommand(NpgsqlConnection connection) : base(connection, COMMAND)
            {
            }

            public void Execute(Guid sessionId, Guid databaseId)
            {
                _command.Parameters.Add(new NpgsqlParameter() { ParameterName = "@sessionId", Value = sessionId, DbType = System.Data.DbType.Guid });
                _command.Parameters.Add(new NpgsqlParameter() { ParameterName = "@databaseId", DbType = System.Data.DbType.Guid, Value = databaseId });
                // ExecuteScalar runs the update and its result is discarded; a database id that
                // matches no row updates nothing.
                _command.ExecuteScalar();
            }
        }

        public override void Dispose()
        {
            // The connection is disposed only if Connection ever opened it; base.Dispose runs
            // afterwards.
            _connection?.Dispose();
            base.Dispose();
        }
    }
}
