using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Messages.UpdateScripts;
using Welletec.Pilot.Server.UpdateScripts;
using log4net;
using S1 = Welletec.Pilot.Server.UpdateScripts.S1;
using s20210405 = Welletec.Pilot.Server.UpdateScripts.s20210405;

namespace Welletec.Pilot.Server
{
	public class SqliteDatabaseUpdater : DatabaseUpdater
	{
		/// <summary>
		/// Main database connection; opened on first use through Connection and kept until Dispose.
		/// </summary>
		private SQLiteConnection _connection;
		/// <summary>
		/// Opened in Update; stays null until then, so message transactions, session-id updates and
		/// backups need Update to have run.
		/// </summary>
		private SQLiteConnection _messageConnection;
		/// <summary>
		/// Opened in RecreateJournal; journal transactions, UpdateToAsync, UpdateSessionId and
		/// Backup all need that call to have happened first.
		/// </summary>
		protected SQLiteConnection _journalConnection;
		/// <summary>
		/// Set in Update and read by RecreateMessages, so RecreateMessages only sees the right path
		/// after Update.
		/// </summary>
		private string _messageFileName;

		/// <summary>
		/// Opens the main file through DatabaseConnector with the connection data and file archives
		/// on first access and hands back the same instance on every later access.
		/// </summary>
		private SQLiteConnection Connection
		{
			get { return _connection ?? (_connection = new DatabaseConnector().Connect(_connectionData, _fileArchives, null, int.MaxValue)); }
		}

		/// <summary>
		/// Caches the main file's version, then makes sure the messages file exists. At version
		/// 20180810 or later a missing file is an error. Below that, for example at 20170725, an
		/// empty file is created for later scripts to fill.
		/// </summary>
		public override void PrepareDatabase()
		{
			_totalVersion = DatabaseVersion();
			var filename = DatabaseSettings.GetMessagesDatabaseFilename(_connectionData.ConnectionData);
			if (!File.Exists(filename))
			{
				if (_totalVersion >= 20180810)
					throw new PilotServerException($"The database file [{filename}] doesn't exist.");

				SQLiteConnection.CreateFile(filename);
			}
		}

		public SqliteDatabaseUpdater(IDatabaseConnectionData connectionData, List<IFileArchiveParameter> fileArchives) : base(connectionData, fileArchives)
		{
			_connectionData = connectionData;
		}

		/// <summary>
		/// WAL is set before anything else runs on the main connection. The table check runs before
		/// base.Update, so a brand-new file gets the four base tables before any script runs.
		/// maxVersion is passed on unchanged.
		/// </summary>
		public override void Update(Guid sessionId, int maxVersion = int.MaxValue)
		{
			SetJournalMode(Connection);
			_messageFileName = DatabaseSettings.GetMessagesDatabaseFilename(_connectionData.ConnectionData);
			_messageConnection = new DatabaseConnector().Connect(_messageFileName, false);
			// Recorded before ApplySchema, so it shows what was on disk before the base tables
			// were created.
			_hadSchemaBeforeUpgrading = HasSchema(Connection);
			if (!_hadSchemaBeforeUpgrading)
				ApplySchema(CreateDatabaseScript, Connection);
			base.Update(sessionId, maxVersion);
		}

		/// <summary>
		/// A journal file that is missing or zero bytes long is created and marked for rebuild. An
		/// existing file with no tables is also marked. The rebuild only happens when the main
		/// database is at 20190227 or later. The connection is opened in every case, so later
		/// journal transactions have one.
		/// </summary>
		protected override void RecreateJournal()
		{
			string journalFileName = DatabaseSettings.GetJournalDatabaseFilename(_connectionData.ConnectionData);
			bool recreateJournal = false;
			if (!File.Exists(journalFileName) || new FileInfo(journalFileName).Length == 0)
			{
				SQLiteConnection.CreateFile(journalFileName);
				recreateJournal = true;
			}

			_journalConnection = new DatabaseConnector().Connect(journalFileName, false);
			if (!recreateJournal && !HasSchema(journalFileName))
				recreateJournal = true;
			if (recreateJournal && _totalVersion >= 20190227)
				RecreateJournalDatabase(_totalVersion, 20190227);
		}


		protected override void RecreateMessages()
		{
			// Uses the same test as the journal: missing file, zero length or no tables. A rebuild
			// only happens when the main version is at least 20180810.
			if ((!File.Exists(_messageFileName) || new FileInfo(_messageFileName).Length == 0 || !HasSchema(_messageFileName)) && _totalVersion >= 20180810)
				RecreateMessageDatabase(_totalVersion);
		}

		/// <summary>
		/// Uses a short-lived connection of its own. An SQLiteException, for example from a file
		/// that can't be opened as a database, counts as no schema. Other exceptions propagate.
		/// </summary>
		private bool HasSchema(string dbFileName)
		{
			try
			{
				using var connection = new SQLiteConnection($"Data Source={dbFileName};");
				connection.Open();
				return HasSchema(connection);
			}
			catch (SQLiteException)
			{
				return false;
			}
		}

		/// <summary>
		/// The four base tables. ApplySchema runs them in one command when the main file has no
		/// tables at all.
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
			var updateScripts = GetUpdateSchema(HasSchema());
			int lastUpdatedVersion = 0;
			int indexOfStartPosition = updateScripts.IndexOf(updateScripts.First(x => x.PragmaToVersion == journalStartVersion));
			for (int i = indexOfStartPosition; i < updateScripts.Length; i++)
			{
				if (lastUpdatedVersion == totalVersion || lastUpdatedVersion == _maxVersion)
					return;
				var updateScript = updateScripts[i];

				Logger.Info($"Запущен скрипт обновления базы {DatabaseName} до версии {updateScript.PragmaToVersion.ToString(CultureInfo.InvariantCulture)}");

				try
				{
					using (var journalTransaction = BeginJournalTransaction())
					{
						// Index i is valid here because UpdateJournal rebuilds the same list that
						// GetUpdateSchema projects, in the same order.
						UpdateJournal(i, HasSchema());
						journalTransaction.Commit();
					}

					lastUpdatedVersion = updateScript.PragmaToVersion;
					Logger.Info($"База {DatabaseName} успешно обновлена до версии {updateScript.PragmaToVersion.ToString(CultureInfo.InvariantCulture)}");
				}
				catch (Exception exception)
				{
					Logger.Fatal($"При обновлении базы {DatabaseName} до версии {updateScript.PragmaToVersion.ToString(CultureInfo.InvariantCulture)} произошла ошибка.", exception);
					throw;
				}
			}
		}

		/// <summary>
		/// Same replay pattern as the journal rebuild, starting at 20180810. Each step reads
		/// through the main connection and writes to the messages file. Only the messages
		/// connection gets a transaction. Example: totalVersion 20180811 runs S20180810 and
		/// S20180811 and stops.
		/// </summary>
		private void RecreateMessageDatabase(long totalVersion)
		{
			var updateScripts = UpdateScripts(HasSchema());
			int lastUpdatedVersion = 0;
			int indexOfStartPosition = updateScripts.IndexOf(updateScripts.First(x => x.PragmaToVersion == 20180810));
			for (int i = indexOfStartPosition; i < updateScripts.Length; i++)
			{
				if (lastUpdatedVersion == totalVersion || lastUpdatedVersion == _maxVersion)
					return;
				var updateScript = updateScripts[i];

				Logger.Info($"Запущен скрипт обновления базы {_messageConnection.DataSource} до версии {updateScript.PragmaToVersion.ToString(CultureInfo.InvariantCulture)}");

				try
				{
					using (var messageTransaction = _messageConnection.BeginTransaction())
					{
						// Blocks on the async call with GetAwaiter().GetResult(), so a failure
						// reaches the catch as the original exception and not as an
						// AggregateException.
						updateScript.UpdateMessagesAsync(Connection, _messageConnection).GetAwaiter().GetResult();
						messageTransaction.Commit();
					}

					lastUpdatedVersion = updateScript.PragmaToVersion;
					Logger.Info($"База {_messageConnection.DataSource} успешно обновлена до версии {updateScript.PragmaToVersion.ToString(CultureInfo.InvariantCulture)}");
				}
				catch (Exception exception)
				{
					Logger.Fatal($"При обновлении базы {_messageConnection.DataSource} до версии {updateScript.PragmaToVersion.ToString(CultureInfo.InvariantCulture)} произошла ошибка.", exception);
					throw;
				}
			}
		}

		private void ApplySchema(string databaseScript, SQLiteConnection connection)
		{
			// The whole multi-statement script goes through a single ExecuteNonQuery;
			// System.Data.SQLite runs the statements one after another.
			using (SQLiteCommand command = new SQLiteCommand(databaseScript, connection))
			{
				command.CommandType = CommandType.Text;
				command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Any table at all counts as a schema. A freshly created empty file returns zero rows and
		/// so false.
		/// </summary>
		private bool HasSchema(SQLiteConnection connection)
		{
			using (var dt = connection.GetSchema("Tables"))
				return dt.Rows.Count > 0;
		}

		private void SetJournalMode(SQLiteConnection connection)
		{
			// WAL mode is stored in the database file, so it stays on for later connections to the
			// same file.
			using (SQLiteCommand command = new SQLiteCommand(connection) { CommandText = "PRAGMA journal_mode = WAL;" })
				command.ExecuteNonQuery();
		}

		/// <summary>
		/// Writes to all three files, so Update and RecreateJournal must both have run before this.
		/// </summary>
		protected override void UpdateSessionId(Guid sessionId, Guid databaseId)
		{
			UpdateSessionId(Connection, databaseId, sessionId);
			UpdateSessionId(_messageConnection, databaseId, sessionId);
			UpdateSessionId(_journalConnection, databaseId, sessionId);
		}

		private void UpdateSessionId(SQLiteConnection connection, Guid databaseId, Guid sessionId)
		{
			using (SQLiteCommand command = new SQLiteCommand())
			{
				command.Connection = connection;
				// The placeholders are positional, so the parameters must be added in this order:
				// session id first, then database id. Rows whose data differs from databaseId are
				// left alone.
				command.CommandText = "update [databaseid] set [session_id] = ? where [data] = ?";
				command.Parameters.Add(new SQLiteParameter(DbType.Guid, sessionId));
				command.Parameters.Add(new SQLiteParameter(DbType.Guid, databaseId));
				command.ExecuteScalar();
			}
		}

		protected override Guid GetDatabaseId()
		{
			using (var idSelector = new DatabaseIdSelector(Connection.AsConnectionPool()))
			{
				// Blocks on the async lookup over the main connection, wrapped as a connection
				// pool.
				return idSelector.GetIdAsync().GetAwaiter().GetResult();
			}
		}

		protected override async Task SetDatabaseIdAsync(Guid dbId)
		{
			await SetDatabaseIdAsync(Connection, dbId);
			// Uses the version cached in PrepareDatabase, not the version after updating. The
			// messages file gets the id only from 20180810 and the journal only from 20190227, the
			// same thresholds at which those files are rebuilt.
			if (_totalVersion >= 20180810)
				await SetDatabaseIdAsync(_messageConnection, dbId);
			if (_totalVersion >= 20190227)
				await SetDatabaseIdAsync(_journalConnection, dbId);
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
			// The index is a position in UpdateScripts, the same list and order that
			// GetUpdateSchema exposes to the base class.
			var script = UpdateScripts(hasSchema)[index];
			await script.UpdateMainAsync(Connection);
			await script.UpdateMessagesAsync(Connection, _messageConnection);
			await script.UpdateJournalAsync(_journalConnection);
			await script.UpdatePragmaAsync(Connection);
		}

		protected override DbTransaction BeginTransaction(bool isExclusive)
		{
			return Connection.BeginTransaction();
		}

		protected override DbTransaction BeginMessageTransaction()
		{
			return _messageConnection.BeginTransaction();
		}

		protected override DbTransaction BeginJournalTransaction()
		{
			return _journalConnection.BeginTransaction();
		}

		protected override void Backup(int currentVersion)
		{
			// Version 0 is a database with nothing yet to keep, and a database already at
			// _maxVersion gets no update. Example: 20200128 with the default int.MaxValue ceiling
			// is backed up; 0 is not.
			var needsBackup = currentVersion != 0 && currentVersion < _maxVersion;

			if (needsBackup)
			{
				var dir = _connectionData.SnapshotPath;
				// Has no effect if the folder already exists. All three files are then copied with
				// the same version suffix.
				Directory.CreateDirectory(dir);

				Backup(Connection, dir, currentVersion);
				Backup(_messageConnection, dir, currentVersion);
				Backup(_journalConnection, dir, currentVersion);
			}
		}

		private void Backup(SQLiteConnection connection, string backupFolder, long totalVersion)
		{
			// The file name is the connection's DataSource plus ".backup" and the version. For
			// example, DataSource "db" at 20200128 gives "db.backup20200128" in the snapshot
			// folder.
			var backupFile = Path.Combine(backupFolder, connection.DataSource + ".backup" + totalVersion.ToString(CultureInfo.InvariantCulture));
			Logger.Info("Запущено создание резервной копии базы: " + backupFile);
			BackupDatabase(connection, backupFile);
		}

		private void BackupDatabase(SQLiteConnection connection, string backupFilePath)
		{
			var builder = DatabaseSettings.GetConnectionStringBuilder(backupFilePath);
			using (var backupConnection = new SQLiteConnection(builder.ConnectionString))
			{
				backupConnection.Open();
				// Copies the main schema into the backup's main schema. A page count of -1 copies
				// every page in one step, and no progress callback is used.
				connection.BackupDatabase(backupConnection, "main", "main", -1, null, -1);
				backupConnection.Close();
			}
		}

		protected override int DatabaseVersion()
		{
			// SQLite returns user_version as a boxed Int64. It must be unboxed to long before
			// narrowing, because casting the box straight to int throws InvalidCastException. A
			// new file reads 0.
			using (var command = new SQLiteCommand("PRAGMA user_version", Connection))
				return (int) (long) command.ExecuteScalar();
		}

		protected override void UpdateJournal(int schemaIndex, bool hasSchema)
		{
			var script = UpdateScripts(hasSchema)[schemaIndex];
			// Runs only the journal part of the script at that position. RecreateJournalDatabase
			// uses this to replay journal changes alone.
			script.UpdateJournalAsync(_journalConnection).GetAwaiter().GetResult();
		}

		public override void Dispose()
		{
			// Null-conditional calls, because the side connections may never have been opened and
			// the main field is only set once Connection has been read.
			_connection?.Dispose();
			_messageConnection?.Dispose();
			_journalConnection?.Dispose();
			base.Dispose();
		}

		public override IDatabaseUpdateScript[] GetUpdateSchema(bool hasSchema)
		{
			return UpdateScripts(hasSchema).Select(x => (IDatabaseUpdateScript) x).ToArray();
		}

		private DatabaseUpdateScript[] UpdateScripts(bool hasSchema)
		{
			return new DatabaseUpdateScript[]
			{
				new S1(),
				new S14112013(),
				new S20131126(),
				new S20131127(),
				new S20140507(),
				new STypes(),
				new S20140617(),
				new S20140618(),
				new S20140619(),
				new S201406191(),
				new S20140620(),
				new S20140623(),
				new S20140630(),
				new S20140801(),
				new S20140827(),
				new S20141110(),
				new S20141125(),
				new S20141205(),
				new S20141213(),
				new S201412131(),
				new S20141214(),
				new S20141216(),
				new S20150122(),
				new S20150330(),
				new S20150610(),
				new S20150615(),
				new S201506152(),
				new S20150731(),
				new S20150814(),
				new S20150817(),
				new S20150828(),
				new S20150909(),
				new S20150925(),
				new S20150929(),
				new S20151006(),
				new S20151007(),
				new S20151123(),
				new S20151208(),
				new S20160125(),
				new S20160310(),
				new S20160412(),
				new S20160513(),
				new S20160527(),
				new S20160711(),
				new Welletec.Pilot.Server.UpdateScripts.S20160722(),
				new S20160916(),
				new S20160920(),
				new S20161213(),
				new Welletec.Pilot.Server.UpdateScripts.S20170323(),
				new Welletec.Pilot.Server.UpdateScripts.S20170401(),
				new Welletec.Pilot.Server.UpdateScripts.S20170407(),
				new Welletec.Pilot.Server.UpdateScripts.S20170420(),
				new Welletec.Pilot.Server.UpdateScripts.S20170518(),
				new Welletec.Pilot.Server.UpdateScripts.S20170519(),
				new Welletec.Pilot.Server.UpdateScripts.S20170520(),
				new Welletec.Pilot.Server.UpdateScripts.S20170530(),
				new Welletec.Pilot.Server.UpdateScripts.S20170615_(hasSchema),
				new Welletec.Pilot.Server.UpdateScripts.S20170620(),
				new Welletec.Pilot.Server.UpdateScripts.S20170725(),
				new Welletec.Pilot.Server.UpdateScripts.S20171010(),
				new Welletec.Pilot.Server.UpdateScripts.S20171117(),
				new Welletec.Pilot.Server.UpdateScripts.S20171211(),
				new Welletec.Pilot.Server.UpdateScripts.S20180222(),
				new Welletec.Pilot.Server.UpdateScripts.S20180416(),
				new Welletec.Pilot.Server.UpdateScripts.S20180717(),
				new Welletec.Pilot.Server.Messages.UpdateScripts.S20180810(),
				new Welletec.Pilot.Server.Messages.UpdateScripts.S20180811(),
				new Welletec.Pilot.Server.UpdateScripts.S20180821(),
				new Welletec.Pilot.Server.UpdateScripts.S20180911(),
				new Welletec.Pilot.Server.UpdateScripts.S20181011(),
				new Welletec.Pilot.Server.UpdateScripts.S20181024(),
				new Welletec.Pilot.Server.UpdateScripts.S20190111(),
				new Welletec.Pilot.Server.UpdateScripts.S20181102(),
				new Welletec.Pilot.Server.UpdateScripts.S20190114(),
				new Welletec.Pilot.Server.Messages.UpdateScripts.S20190122(),
				new Welletec.Pilot.Server.UpdateScripts.S20190227(),
				new Welletec.Pilot.Server.UpdateScripts.S20190228(),
				new Welletec.Pilot.Server.UpdateScripts.S20190314(),
				new Welletec.Pilot.Server.UpdateScripts.S20190514(),
				new Welletec.Pilot.Server.UpdateScripts.S20190524(),
				new Welletec.Pilot.Server.UpdateScripts.S20190712(),
				new Welletec.Pilot.Server.UpdateScripts.S20190715(),
				new Welletec.Pilot.Server.UpdateScripts.S20190828(),
				new Welletec.Pilot.Server.UpdateScripts.S20191028(),
				new Welletec.Pilot.Server.UpdateScripts.S20200128(),
				new Welletec.Pilot.Server.UpdateScripts.S20200204(),
				new Welletec.Pilot.Server.UpdateScripts.S20200205(),
				new Welletec.Pilot.Server.UpdateScripts.S20200217(),
				new Welletec.Pilot.Server.UpdateScripts.S20200605(),
				new Welletec.Pilot.Server.UpdateScripts.S20200723(),
				new Welletec.Pilot.Server.UpdateScripts.S20200727(),
				new Welletec.Pilot.Server.UpdateScripts.S20200820(),
				new Welletec.Pilot.Server.UpdateScripts.S20200923(),
				new Welletec.Pilot.Server.UpdateScripts.S20201215(),
				new Welletec.Pilot.Server.UpdateScripts.S20210324(),
				new s20210405(),
				new Welletec.Pilot.Server.UpdateScripts.S20210806(),
				new Welletec.Pilot.Server.UpdateScripts.S20210920(),
				new Welletec.Pilot.Server.UpdateScripts.S20210921(),
				new Welletec.Pilot.Server.UpdateScripts.S20211005(),
				new Welletec.Pilot.Server.UpdateScripts.S20211125(),
				new Welletec.Pilot.Server.UpdateScripts.S20220210(),
				new Welletec.Pilot.Server.UpdateScripts.S20220315(_fileArchives),
				new Welletec.Pilot.Server.UpdateScripts.S20220805(),
				new Welletec.Pilot.Server.UpdateScripts.S20220815(),
				new Welletec.Pilot.Server.UpdateScripts.S20221003(),
				new Welletec.Pilot.Server.UpdateScripts.S20221006(),
				new Welletec.Pilot.Server.UpdateScripts.S20221021(),
				new Welletec.Pilot.Server.UpdateScripts.S20221101(_fileArchives),
				new Welletec.Pilot.Server.UpdateScripts.S20221128(),
				new Welletec.Pilot.Server.UpdateScripts.S20221222_BimModelRemarksFiltersCommonSettings(),
				new Welletec.Pilot.Server.UpdateScripts.S20230116_FileAndFolderAttrName(),
				new Welletec.Pilot.Server.UpdateScripts.S20230317_TestPg_Update(),
				new Welletec.Pilot.Server.UpdateScripts.S20230401(_fileArchives),
				new Welletec.Pilot.Server.UpdateScripts.S20230515_WebExtensions(),
				new Welletec.Pilot.Server.UpdateScripts.S20230525_PilotServerExtensionType(_fileArchives),
				new Welletec.Pilot.Server.UpdateScripts.S20230927_AddVersion(),
				new Welletec.Pilot.Server.UpdateScripts.S20231122_RemoveJournalConstraint(),
				new Welletec.Pilot.Server.UpdateScripts.S20241201(_fileArchives),
				new Welletec.Pilot.Server.UpdateScripts.S20241202_PersonAllOrgUnitsRecalc(),
				new Welletec.Pilot.Server.UpdateScripts.S20241203_BimSearchSetsAndViewPointsFolderChild(),
				new Welletec.Pilot.Server.UpdateScripts.S20241204_Subscribers(),
				new Welletec.Pilot.Server.UpdateScripts.S20241205_MoveIndexes(),
				new Welletec.Pilot.Server.UpdateScripts.S20241206_IgnoreIndex(),
				new Welletec.Pilot.Server.UpdateScripts.S20241207_BimInformationModelChecks(),
				new Welletec.Pilot.Server.UpdateScripts.S20241208_OrgUnitParentId(),
				new Welletec.Pilot.Server.UpdateScripts.S20241209_IgnoreIndex2(),
				new Welletec.Pilot.Server.UpdateScripts.S20250214_ClearDuplicatesPeopleAndAddIndexOnLogin(),
				new Welletec.Pilot.Server.UpdateScripts.S20250228_AddFigureRemarkKind(),
				new Welletec.Pilot.Server.UpdateScripts.S20250317_BimFolders(),
				new Welletec.Pilot.Server.UpdateScripts.S20250511_OrgUnit_Person_LastChange(),
				new Welletec.Pilot.Server.UpdateScripts.S20250602_UserActionsFilterIndexes(),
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
				new Welletec.Pilot.Server.UpdateScripts.S20261026_ChangesetsIdWithoutIdentity(),
				new Welletec.Pilot.Server.UpdateScripts.S20261103_MessageSequence(),
			};
		}
	}
}
