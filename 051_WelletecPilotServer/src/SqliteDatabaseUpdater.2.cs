using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.UpdateScripts;
using Welletec.Pilot.Server.Messages.UpdateScripts;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Server
{
    public class SqliteDatabaseUpdater : DatabaseUpdater
    {
        /// <summary>
        /// Main database connection, created on the first read of Connection and reused until
        /// Dispose.
        /// </summary>
        private SQLiteConnection _connection;
        /// <summary>
        /// Messages database connection, opened in Update and passed to the message step of each
        /// script; it is null until Update runs.
        /// </summary>
        private SQLiteConnection _messageConnection;
        /// <summary>
        /// Journal database connection, opened in RecreateJournal; it stays null until that call.
        /// </summary>
        protected SQLiteConnection _journalConnection;
        /// <summary>
        /// Messages file path, resolved in Update and read again by RecreateMessages.
        /// </summary>
        private string _messageFileName;

        public SqliteDatabaseUpdater(IDatabaseConnectionData connectionData, List<IFileArchiveParameter> fileArchives) :
            base(connectionData, fileArchives)
        {
            _connectionData = connectionData;
        }

        private SQLiteConnection Connection
        {
            get
            {
                // Opened once on first access; every later access returns the same connection,
                // whose lifetime ends in Dispose.
                if (_connection == null)
                {
                    _connection = new DatabaseConnector().Connect(_connectionData, _fileArchives);
                }

                return _connection;
            }            
        }

        public override void PrepareDatabase()
        {
            // Read before anything else, because the thresholds below and those in
            // RecreateJournal, RecreateMessages and SetDatabaseIdAsync all compare against this
            // value.
            _totalVersion = DatabaseVersion();

            var filename = DatabaseSettings.GetMessagesDatabaseFilename(_connectionData.ConnectionData);
            if (!File.Exists(filename))
            {
	            // From version 20180810 on, the messages database must already exist, so a missing
	            // file is an error; an older database instead gets an empty file here. For
	            // example, a stored version of 20170530 creates the file, while 20190114 throws.
	            if (_totalVersion >= 20180810)
	            {
		            throw new PilotServerException("The database file [" + filename + "] doesn't exist.");
	            }

                SQLiteConnection.CreateFile(filename);
            }
        }

        public override void Update(Guid sessionId, int maxVersion = int.MaxValue)
        {
            // WAL mode is set on the main database only, before any schema or script work runs on
            // it.
            SetJournalMode(Connection);

            _messageFileName = DatabaseSettings.GetMessagesDatabaseFilename(_connectionData.ConnectionData);
            // Opened before base.Update, because the per-version steps pass this connection to
            // each script's message step.
            _messageConnection = new DatabaseConnector().Connect(_messageFileName, false);
            // Checked before the base tables are created, so the flag records whether the file
            // held any table at the start; an empty main database gets the four base tables here.
            _hadSchemaBeforeUpgrading = HasSchema(Connection);
            if (!_hadSchemaBeforeUpgrading)
            {
                ApplySchema(CreateDatabaseScript, Connection);
            }

            base.Update(sessionId, maxVersion);
        }

        protected override void RecreateJournal()
        {
            var filename = DatabaseSettings.GetJournalDatabaseFilename(_connectionData.ConnectionData);
            var needRecreate = false;
            // A missing or zero-length file is created empty and always counts as needing a
            // rebuild.
            if (!File.Exists(filename) || new FileInfo(filename).Length == 0)
            {
                SQLiteConnection.CreateFile(filename);
                needRecreate = true;
            }

            _journalConnection = new DatabaseConnector().Connect(filename, false);
            // An existing file that has no tables, or that cannot be read as SQLite, also needs a
            // rebuild.
            if (!needRecreate && !HasSchema(filename))
            {
                needRecreate = true;
            }

            // Below 20190227 nothing is replayed here; at or above it, the journal parts of the
            // scripts are replayed, starting from the script for that version.
            if (needRecreate && _totalVersion >= 20190227)
            {
                RecreateJournalDatabase(_totalVersion, 20190227);
            }
        }

        protected override void RecreateMessages()
        {
            // Relies on _messageFileName having been set by Update. An absent, empty or table-less
            // file needs rebuilding, but the message steps are only replayed once the stored
            // version is at least 20180810.
            var needRecreate = !File.Exists(_messageFileName) || new FileInfo(_messageFileName).Length == 0 ||
                               !HasSchema(_messageFileName);
            if (needRecreate && _totalVersion >= 20180810)
            {
                RecreateMessageDatabase(_totalVersion);
            }
        }

        private bool HasSchema(string dbFileName)
        {
	        // Uses a separate short-lived connection; an SQLiteException while opening or reading
	        // the schema is reported as no schema, which makes the callers rebuild.
	        try
	        {
		        using (var connection = new SQLiteConnection("Data Source=" + dbFileName + ";"))
		        {
			        connection.Open();

			        return HasSchema(connection);
		        }
	        }
	        catch (SQLiteException)
	        {
		        return false;
	        }
        }

        /// <summary>
        /// Base tables applied to a main database that has no tables at all; all later changes come
        /// from the update scripts.
        /// </summary>
        protected string CreateDatabaseScript => @"
            CREATE TABLE [objects] (
                [id] GUID PRIMARY KEY,
                [data] BLOB
            );

            CREATE TABLE [changesets] (
                [id] INTEGER PRIMARY KEY,
                [data] BLOB
            );

            CREATE TABLE [metadata] (
                [id] INTEGER PRIMARY KEY,
                [data] BLOB
            );

            CREATE TABLE [people] (
                [id] INTEGER PRIMARY KEY,
                [login] TEXT,
                [password] TEXT,
                [data] BLOB
            );";
        
        private void RecreateJournalDatabase(long totalVersion, int journalStartVersion)
        {
	        var schema = GetUpdateSchema(HasSchema());
	        var currentVersion = 0;
	        var fromIndex = schema.IndexOf(schema.First(x => x.PragmaToVersion == journalStartVersion));
	        for (var i = fromIndex; i < schema.Length; i++)
	        {
		        if (currentVersion == totalVersion || currentVersion == _maxVersion)
			        break;

		        var script = schema[i];
		        Logger.Info("Запущен скрипт обновления базы " + DatabaseName + " до версии " + (script).PragmaToVersion.ToString(CultureInfo.InvariantCulture));
		        try
		        {
			        // Each script gets its own journal transaction. On an exception the
			        // transaction is disposed uncommitted, so only that script's changes roll
			        // back, earlier scripts stay committed, and the error is logged and rethrown.
			        using (var transaction = BeginJournalTransaction())
			        {
				        UpdateJournal(i, HasSchema());
				        transaction.Commit();
			        }

			        currentVersion = script.PragmaToVersion;

			        Logger.Info("База " + DatabaseName + " успешно обновлена до версии " + (script).PragmaToVersion.ToString(CultureInfo.InvariantCulture));
		        }
		        catch (Exception e)
		        {
			        Logger.Fatal($"При обновлении базы {DatabaseName} " +
			                     $"до версии {(script).PragmaToVersion.ToString(CultureInfo.InvariantCulture)} " +
			                     "произошла ошибка.", e);
			        throw;
		        }
	        }
        }

        /// <summary>
        /// Same replay as RecreateJournalDatabase, but for the message steps: it starts at the
        /// script whose version is 20180810 and commits on the messages connection only, with the
        /// main connection passed alongside it.
        /// </summary>
        private void RecreateMessageDatabase(long totalVersion)
        {
            var schema = UpdateScripts(HasSchema());

            var currentVersion = 0;
            var fromIndex = schema.IndexOf(schema.First(x => x.PragmaToVersion == 20180810));
            for (var i = fromIndex; i < schema.Length; i++)
            {
                if (currentVersion == totalVersion || currentVersion == _maxVersion)
                    break;

                var script = schema[i];
                Logger.Info("Запущен скрипт обновления базы " + _messageConnection.DataSource + " до версии " + script.PragmaToVersion.ToString(CultureInfo.InvariantCulture));
                try
                {
                    using (var transaction = _messageConnection.BeginTransaction())
                    {
                        // Blocks on the asynchronous step; GetAwaiter().GetResult() rethrows the
                        // original exception rather than an AggregateException, so the catch below
                        // logs the real error.
                        script.UpdateMessagesAsync(Connection, _messageConnection).GetAwaiter().GetResult();
                        transaction.Commit();
                    }

                    currentVersion = script.PragmaToVersion;

                    Logger.Info("База " + _messageConnection.DataSource + " успешно обновлена до версии " + script.PragmaToVersion.ToString(CultureInfo.InvariantCulture));
                }
                catch (Exception e)
                {
	                Logger.Fatal($"При обновлении базы {_messageConnection.DataSource} " +
	                             $"до версии {script.PragmaToVersion.ToString(CultureInfo.InvariantCulture)} " +
	                             "произошла ошибка.", e);
	                throw;
                }
            }
        }

        /// <summary>
        /// Runs the whole multi-statement script text as one command on the given connection.
        /// </summary>
        private void ApplySchema(string databaseScript, SQLiteConnection connection)
        {
            using (var command = new SQLiteCommand(databaseScript, connection))
            {
                command.CommandType = CommandType.Text;
                command.ExecuteNonQuery();
            }
        }

        private bool HasSchema(SQLiteConnection connection)
        {
            // Any row in the Tables schema collection counts; table names are not checked.
            using (var schema = connection.GetSchema("Tables"))
            {
                return schema.Rows.Count > 0;
            }
        }

	    private void SetJournalMode(SQLiteConnection connection)
	    {
			using (var journalCommand = new SQLiteCommand(connection) { CommandText = "PRAGMA journal_mode = WAL;" })
			{
				journalCommand.ExecuteNonQuery();
			}
	    }

        /// <summary>
        /// Writes the session id into all three databases, so Update and RecreateJournal must
        /// already have opened the messages and journal connections.
        /// </summary>
        protected override void UpdateSessionId(Guid sessionId, Guid databaseId)
        {
            UpdateSessionId(Connection, databaseId, sessionId);
            UpdateSessionId(_messageConnection, databaseId, sessionId);
            UpdateSessionId(_journalConnection, databaseId, sessionId);
        }

        private void UpdateSessionId(SQLiteConnection connection, Guid databaseId, Guid sessionId)
        {
            // Parameters are positional and bound in the order they are added: the session id for
            // the set clause, then the database id for the where clause. If no row matches
            // databaseId, nothing changes.
            using (var sessionUpdater =
                new SQLiteCommand("update [databaseid] set [session_id] = ? where [data] = ?", connection))
            {
                sessionUpdater.Parameters.Add(new SQLiteParameter(DbType.Guid, sessionId));
                sessionUpdater.Parameters.Add(new SQLiteParameter(DbType.Guid, databaseId));
                sessionUpdater.ExecuteScalar();
            }
        }

        protected override Guid GetDatabaseId()
        {
            // Reads the id from the main database only, blocking on the asynchronous selector.
            using (var dbIdSelector = new DatabaseIdSelector(Connection.AsConnectionPool()))
            {
                return dbIdSelector.GetIdAsync().GetAwaiter().GetResult();
            }
        }

        protected override async Task SetDatabaseIdAsync(Guid dbId)
        {
            await SetDatabaseIdAsync(Connection, dbId);
            // These thresholds match the versions at which the messages and journal databases are
            // expected. At 20181011, for example, the main and messages databases get the id but
            // the journal does not.
            if (_totalVersion >= 20180810)
            {
                await SetDatabaseIdAsync(_messageConnection, dbId);
            }

            if (_totalVersion >= 20190227)
            {
                await SetDatabaseIdAsync(_journalConnection, dbId);
            }
        }

        private static async Task SetDatabaseIdAsync(SQLiteConnection connection, Guid dbId)
        {
            using (var idUpdater = new DatabaseIdUpdater(connection))
            {
                await idUpdater.UpdateAsync(dbId);
            }
        }
        
        protected override void BeforeCommit()
        {
        }

        protected override async Task UpdateToAsync(int index, bool hasSchema, IReadOnlyList<IFileArchiveParameter> fileArchives)
        {
            // A fresh script array is built on every call, so index must point to the same
            // position in the list that UpdateScripts returns.
            var script = UpdateScripts(hasSchema)[index];
            await script.UpdateMainAsync(Connection);
            await script.UpdateMessagesAsync(Connection, _messageConnection);
            await script.UpdateJournalAsync(_journalConnection);
            // The version step runs last; an exception in the main, messages or journal step stops
            // the sequence before it.
            await script.UpdatePragmaAsync(Connection);
        }

        protected override System.Data.Common.DbTransaction BeginTransaction(bool isExclusive) => Connection.BeginTransaction();

        protected override System.Data.Common.DbTransaction BeginMessageTransaction() => _messageConnection.BeginTransaction();

        protected override System.Data.Common.DbTransaction BeginJournalTransaction() => _journalConnection.BeginTransaction();
        
        protected override void Backup(int currentVersion)
        {
            // Version 0 means no script has been applied yet, so there is nothing to back up; no
            // backup is taken once the current version reaches _maxVersion either. For example,
            // 20190114 with _maxVersion at int.MaxValue backs up all three databases.
            if (currentVersion != 0 && currentVersion < _maxVersion)
            {
                var backupFolder = _connectionData.SnapshotPath;
                // CreateDirectory does nothing if the folder already exists.
                Directory.CreateDirectory(backupFolder);

                Backup(Connection, backupFolder, currentVersion);
	            Backup(_messageConnection, backupFolder, currentVersion);
                Backup(_journalConnection, backupFolder, currentVersion);
            }
        }

        private void Backup(SQLiteConnection connection, string backupFolder, long totalVersion)
        {
            // Each database gets its own file, named after the connection's data source with
            // .backup and the version appended, so one version produces three files in the same
            // folder.
            var backupFilePath =
                Path.Combine(backupFolder, connection.DataSource + ".backup" + totalVersion.ToString(CultureInfo.InvariantCulture));
            Logger.Info("Запущено создание резервной копии базы: " + backupFilePath);
            BackupDatabase(connection, backupFilePath);
        }

        private void BackupDatabase(SQLiteConnection connection, string backupFilePath)
        {
            var dataSource = DatabaseSettings.GetConnectionStringBuilder(backupFilePath).ConnectionString;
            using (var newDb = new SQLiteConnection(dataSource))
            {
                newDb.Open();

                // SQLite online backup of the main schema: a page count of -1 copies every page in
                // one step, and no progress callback is used.
                connection.BackupDatabase(newDb, "main", "main", -1, null, -1);

                newDb.Close();
            }
        }

        protected override int DatabaseVersion()
        {
            using (var versionChecker = new SQLiteCommand("PRAGMA user_version", Connection))
            {
                return (int)(long)versionChecker.ExecuteScalar();
            }
        }

        protected override void UpdateJournal(int schemaIndex, bool hasSchema)
        {
            // Runs only the journal step of the script at schemaIndex, on the journal connection,
            // and waits for it synchronously.
            UpdateScripts(hasSchema)[schemaIndex].UpdateJournalAsync(_journalConnection).GetAwaiter().GetResult();
        }

        public override void Dispose()
        {
            // The null-conditional calls cover connections that were never opened, such as the
            // main one when Connection was never read, or the journal one before RecreateJournal.
            _connection?.Dispose();
            _messageConnection?.Dispose();
            _journalConnection?.Dispose();
            
            base.Dispose();
        }

        public override IDatabaseUpdateScript[] GetUpdateSchema(bool hasSchema)
        {
            
            // Same scripts in the same order, typed as the interface.
            return UpdateScripts(hasSchema).Select(x => (IDatabaseUpdateScript) x).ToArray();
        }

        /// <summary>
        /// A script's array position is the index used by UpdateToAsync and UpdateJournal, and
        /// scripts run in array order rather than by name, so inserting an entry shifts every later
        /// index. The replay loops find their start by version instead. New instances are created
        /// on each call, with hasSchema passed to one script and the file archive list to several.
        /// </summary>
        private DatabaseUpdateScript[] UpdateScripts(bool hasSchema)
        {
            return new DatabaseUpdateScript[]
            {
                new  S1(), //0
                new  S14112013(),
                new  S20131126(),
                new  S20131127(), //3
                new  S20140507(),
                new  STypes(),
                new  S20140617(),
                new  S20140618(), //7
                new  S20140619(),
                new  S201406191(),
                new  S20140620(),
                new  S20140623(), //11
                new  S20140630(),
                new  S20140801(),
                new  S20140827(),
                new  S20141110(), //15
                new  S20141125(),
                new  S20141205(),
                new  S20141213(),
                new  S201412131(), //19
                new  S20141214(),
                new  S20141216(),
                new  S20150330(),
                new  S20150610(), //23
                new  S20150615(),
                new  S201506152(),
                new  S20150731(),
                new  S20150814(), //27
                new  S20150817(),
                new  S20150828(),
                new  S20150909(),
                new  S20150929(), //31
                new  S20151006(),
                new  S20151123(),
                new  S20160125(),
                new  S20160513(), //35
                new  S20160527(),
                new  S20160711(),
                new  S20160722(),
                new  S20160916(), //39
                new  S20160920(),
                new  S20161213(), //41
                new  S20170323(),
                new  S20170401(), //43
                new  S20170407(),
                new  S20170420(),
                new  S20170518(),
                new  S20170519(), //47
                new  S20170520(),
                new  S20170530(),
				new	 S20170615_(hasSchema),
                new  S20170620(), //51
                new  S20170725(),
                new  S20171010(),
                new  S20171117(),
                new  S20171211(), //55
                new  S20180222(),
                new  S20180416(),
                new  S20180717(),
                new  Messages.UpdateScripts.S20180810(), //59
                new  Messages.UpdateScripts.S20180811(),
                new  S20180821(),
                new  S20180911(),
                new  S20181011(), //63
                new  S20181024(),
                new  S20190111(),
                new  S20181102(),
                new  S20190114(), //67
                new  Messages.UpdateScripts.S20190122(), //68
                new  UpdateScripts.S20190227(),
                new  UpdateScripts.S20190228(),
                new  UpdateScripts.S20190314(),
                new  UpdateScripts.S20190514(), //72
                new  UpdateScripts.S20190524(),
                new  UpdateScripts.S20190712(),
                new  UpdateScripts.S20190715(),
                new  UpdateScripts.S20190828(), //76
                new  UpdateScripts.S20191028(),
                new  UpdateScripts.S20200128(),
                new  UpdateScripts.S20200204(),
                new  UpdateScripts.S20200205(), //80
                new  UpdateScripts.S20200217(),
                new  UpdateScripts.S20200605(),
                new  UpdateScripts.S20200723(),
                new  UpdateScripts.S20200727(), //84
                new  UpdateScripts.S20200820(),
                new  UpdateScripts.S20200923(),
                new  UpdateScripts.S20201215(),
                new  UpdateScripts.S20210324(), //88
                new  UpdateScripts.s20210405(),
                new  UpdateScripts.S20210806(),
                new  UpdateScripts.S20210920(),
                new  UpdateScripts.S20210921(), //92
                new  UpdateScripts.S20211005(),
                new  UpdateScripts.S20211125(),
                new  UpdateScripts.S20220210(),
                new  UpdateScripts.S20220315(_fileArchives), //96
                new  UpdateScripts.S20220805(),
                new  UpdateScripts.S20220815(),
                new  UpdateScripts.S20221003(),
                new  UpdateScripts.S20221006(),//100
                new  UpdateScripts.S20221021(),
                new  UpdateScripts.S20221101(_fileArchives),
				new  UpdateScripts.S20221128(), //103
                new  UpdateScripts.S20221222_BimModelRemarksFiltersCommonSettings(), //104
                new  UpdateScripts.S20230116_FileAndFolderAttrName(),
                new  UpdateScripts.S20230317_TestPg_Update(),//106
                new  UpdateScripts.S20230401(_fileArchives),
                new  UpdateScripts.S20230515_WebExtensions(), //108
                new  UpdateScripts.S20230525_PilotServerExtensionType(_fileArchives),
                new  UpdateScripts.S20230927_AddVersion(), //110
				new  UpdateScripts.S20231122_RemoveJournalConstraint(),
                new  UpdateScripts.S20241201(_fileArchives),
                new  UpdateScripts.S20241202_PersonAllOrgUnitsRecalc(),
                new  UpdateScripts.S20241203_BimSearchSetsAndViewPointsFolderChild(), // 114
                new  UpdateScripts.S20241204_Subscribers(),
                new  UpdateScripts.S20241205_MoveIndexes(),
                new  UpdateScripts.S20241206_IgnoreIndex(),
                new  UpdateScripts.S20241207_BimInformationModelChecks(), // 118
                new  UpdateScripts.S20241208_OrgUnitParentId(),
                new  UpdateScripts.S20241209_IgnoreIndex2(),
                new  UpdateScripts.S20250214_ClearDuplicatesPeopleAndAddIndexOnLogin(),
                new Welletec.Pilot.Server.UpdateScripts.S20250228_AddFigureRemarkKind(), // 122
                new Welletec.Pilot.Server.UpdateScripts.S20250317_BimFolders(), // 123
                new Welletec.Pilot.Server.UpdateScripts.S20250511_OrgUnit_Person_LastChange(), // 124
                new Welletec.Pilot.Server.UpdateScripts.S20250602_UserActionsFilterIndexes(), // 125
                new Welletec.Pilot.Server.UpdateScripts.S20250912_FA_Index(),
                new Welletec.Pilot.Server.UpdateScripts.S20251001_smart_recyclebin(),
                new Welletec.Pilot.Server.UpdateScripts.S20251029_CreateCalendarRoot(),
                new Welletec.Pilot.Server.UpdateScripts.S20260120_Markups(),
                new Welletec.Pilot.Server.UpdateScripts.S20260213_Markups_For_Initiator(),
                new Welletec.Pilot.Server.UpdateScripts.S20260313_CalendarFolder(),
                new Welletec.Pilot.Server.UpdateScripts.S20260320_LastChange(),
                new Welletec.Pilot.Server.UpdateScripts.S20260415_HistoryPostions(),
                new Welletec.Pilot.Server.UpdateScripts.S20260417_LastChange0(),
                new Welletec.Pilot.Server.UpdateScripts.S20260429_ExternalTasks(),
                new Welletec.Pilot.Server.UpdateScripts.S20260520_BimStylesTypes(),
                new Welletec.Pilot.Server.UpdateScripts.S20260525_ExternalTasksGroupId(),
                new Welletec.Pilot.Server.UpdateScripts.S20260611_BimRemarksAttributes(),
                new Welletec.Pilot.Server.UpdateScripts.S20260727_UserActionsDateTimeToUtc(),
                new Welletec.Pilot.Server.UpdateScripts.S20260803_RemoveBimRules(),
                new Welletec.Pilot.Server.UpdateScripts.S20260826_MessagesIndexes(),
                new Welletec.Pilot.Server.UpdateScripts.S20261008_ExternalTaskIndex(),
                new Welletec.Pilot.Server.UpdateScripts.S20261016_LastMessageColumnDelete(),
                new Welletec.Pilot.Server.UpdateScripts.S20261023_MessageMentions(),
                new Welletec.Pilot.Server.UpdateScripts.S20261026_ChangesetsIdWithoutIdentity()
            };
        }
    }
}
