using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Send;
using Welletec.Pilot.Server.UpdateScripts;
using Welletec.Pilot.Server.Messages.UpdateScripts;
using log4net;

namespace Welletec.Pilot.Server
{
    /// <summary>
    /// Owns the main connection from construction onward, while the message and journal connections
    /// are opened and disposed inside Update; Dispose closes whatever is still referenced.
    /// </summary>
    internal class DatabaseUpdater : IDisposable
    {
        // Database schema
        //  main
        //    objects     -> implements storage for Objects and Attributes table
        //    changesets  -> used for journal
        //    metadata    -> meta info. Obsolete.
        //    checkins    -> table of binary objects, like files
        //    people      -> user info (password, login, etc)
        //
        //  files
        //    blobs     -> table of binary objects, like files
        //
        //  attributes
        //    data      -> table of attribute's values 
        //
        //  changes
        //    data      -> table of attribute's values changes. Obsolete.
        //
        //  databaseid
        //    data      -> stores database guid
        //
        //      
        //  messages
        //    messages  -> All messages from chats.
        //    chats     -> Chats.
        //    members   -> All chat members.
        //                 When we create chat we'll add persons in @members table with ChatMemberState.Invited state.
        //                 All persons will receive info about new chat, and all persons can have different states.
        //                 When person decline invitation the state changes to ChatMemberState.Declined.
        //    recipients-> Recipients of message in chat. Logically depends on @messages table.
        //                 Each time when we add new message we'll create recipient entry for each person in chat(except for sender)
        //          
        //  journal
        //    events        -> table for server events(like CreateObject, DeleteObject, NewAttributes, NewAttributeValues)
        //    changesets    -> like in main database but only for exchange with new changes. It allow to make journal working fast.
        //    changeset_ids -> table containing changeset ids(to make table "changesets" in journal database as small as possible)    
        //    
        //  snapshot  
        //    snapshot         -> table containing last state for every changed object  
        //    snapshot_removal -> table containing snapshot for deleted object

        // Version rules
        // First element separates main scheme from auxiliary ones
        // and is only dropped when the main scheme changes radically. (Or +=10)
        // The second is when some data management functions are changed +=100
        // It is from this change that the versions of the database should be determined.
        // Second and Other elements of version are the date of change

        public const int SESSION_START_VERSION = 20180821;

        /// <summary>
        /// Named logger "UpdateScriptLog" in the calling assembly's repository; the start, success
        /// and failure of every update script is logged here.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(Assembly.GetCallingAssembly(), "UpdateScriptLog");

        private readonly string _databaseFileName;
        private readonly List<FileArchiveParameters> _faContainer;
        private readonly SQLiteConnection _connection;
        private SQLiteConnection _messageConnection;
        private SQLiteConnection _journalConnection;
        /// <summary>
        /// Upper bound on the version: UpdateDatabase stops as soon as the current version equals
        /// it, and the Recreate methods stop on the same value; the default int.MaxValue puts no
        /// practical cap on the run.
        /// </summary>
        private int _maxVersion;
        /// <summary>
        /// True when the main file had at least one table when Update started; GetUpdateSchema
        /// passes it to S20170615_, so any call before Update sees false.
        /// </summary>
        private bool _hadSchemaBeforeUpgrading;
        /// <summary>
        /// The main file's user_version, read by Update and CheckDatabase and replaced by the
        /// version UpdateDatabase reaches; FindTotalVersionIndex locates the next script from it.
        /// </summary>
        private long _totalVersion;
        /// <summary>
        /// Values that GetCorrected maps by integer division: 201406191 / 10 = 20140619, plus 1
        /// gives 20140620; any value not listed passes through unchanged.
        /// </summary>
        private readonly long[] CorrectingVersions = {201406191, 201412131, 201412131, 201506152 };

        public DatabaseUpdater(string databaseFileName, List<FileArchiveParameters> faContainer = null )
        {
            _databaseFileName = databaseFileName;
            _faContainer = faContainer;
            // The main connection opens here, so a file that can't be opened fails at construction
            // rather than in Update.
            _connection = new DatabaseConnector().Connect(_databaseFileName);
        }

        /// <summary>
        /// Base tables, created only when the main file has no tables at all; every later structure
        /// comes from the update scripts.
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

        private string GetDirectoryName()
        {
            // Takes the first ';'-separated segment of the connection string and keeps what
            // follows its first '=', with quotes trimmed; for `Data Source="base.db";Version=3`
            // that is base.db, so the data source has to be the first key.
            var connstr = _connection.ConnectionString.Split(';')[0];
            var dbPath = connstr.Substring(connstr.IndexOf('=') + 1).Trim('"');
            // The path goes through DatabaseSettings.GetDatabaseFilename before the directory is
            // taken; UpdateDatabase creates its snapshot backup folder under that directory.
            return Path.GetDirectoryName(Core.DatabaseSettings.GetDatabaseFilename(dbPath));
        }

        public void Update(Guid sessionId, int maxVersion = int.MaxValue)
        {
            // Read before any change so that the companion-file thresholds below reflect the
            // version on disk, not the one after updating.
            _totalVersion = DatabaseVersion(_connection);
            SetJournalMode(_connection);
            _maxVersion = maxVersion;
            bool createMessageFile = false;
            bool createJournalFile = false;

            var messageDbFilename = Core.DatabaseSettings.GetMessagesDatabaseFilename(_databaseFileName);
            var journalDbFilename = Core.DatabaseSettings.GetJournalDatabaseFilename(_databaseFileName);

            // A journal file that is missing or has zero length is created and flagged, so that it
            // can be rebuilt further down.
            if (!File.Exists(journalDbFilename) || new FileInfo(journalDbFilename).Length == 0)
            {
                SQLiteConnection.CreateFile(journalDbFilename);
                createJournalFile = true;
            }

            // FileInfo.Length throws FileNotFoundException when the file is absent, so the message
            // file must exist already; an empty one counts as newly created.
            createMessageFile = new FileInfo(messageDbFilename).Length == 0;

            // Both companion connections are disposed when this block ends, so every step that
            // uses them, including UpdateDatabase's backups and transactions, has to run inside
            // it.
            using (_messageConnection = new DatabaseConnector().Connect(messageDbFilename))
            using (_journalConnection = new DatabaseConnector().Connect(journalDbFilename))
            {
                // Captured before ApplySchema runs, because afterwards HasSchema(connection) would
                // always be true; GetUpdateSchema relies on the original state.
                _hadSchemaBeforeUpgrading = HasSchema(_connection);
                if (!_hadSchemaBeforeUpgrading)
                {
                    ApplySchema(CreateDatabaseScript, _connection);
                }

                // A new empty message file next to a main file already at or past 20180810 would
                // get no message-side changes from UpdateDatabase, because those scripts lie
                // behind the current version; RecreateMessageDatabase replays them. For example, a
                // main file at 20190314 replays from 20180810 up to 20190314.
                if (createMessageFile && _totalVersion >= 20180810)
                {
                    RecreateMessageDatabase(_totalVersion);
                }

                // Same as the message file, but for the journal, whose scripts start at 20190227.
                if (createJournalFile && _totalVersion >= 20190227)
                {
                    RecreateJournalDatabase(_totalVersion);
                }

                // The result is the version actually reached, and the thresholds below are checked
                // against it rather than against the starting version.
                _totalVersion = UpdateDatabase();
                // The id is made to exist in the main file first, so that the same value can be
                // copied into the companion files.
                var databaseId = CreateDatabaseId(_connection);
                // Companion ids are written only from the version at which each file is part of
                // the schema: 20180810 for messages and 20190227 for the journal.
                if (_totalVersion >= 20180810)
                {
                    SetDatabaseId(_messageConnection, databaseId);
                }

                if (_totalVersion >= 20190227)
                {
                    SetDatabaseId(_journalConnection, databaseId);
                }

                // The threshold equals SESSION_START_VERSION; the same session id is written to
                // all three connections, matched by database id.
                if (_totalVersion >= 20180821)
                {
                    UpdateSessionId(_connection, _messageConnection, _journalConnection, sessionId, databaseId);
                }
            }
        }

        private void SetJournalMode(SQLiteConnection connection)
        {
            // Only the main connection is switched to write-ahead logging here.
            using (var pragma = new SQLiteCommand(connection) {CommandText = "PRAGMA journal_mode = WAL;"})
            {
                pragma.ExecuteNonQuery();
            }
        }

        private int FindTotalVersionIndex()
        {
            // Version 0 means the file has never been stamped, so the chain starts at the first
            // script.
            if (_totalVersion == 0)
                return 0;
            var schema = GetUpdateSchema(HasSchema());
            for (int i = schema.Length - 1; i > 1; i--)
            {
                if (schema[i].PragmaToVersion == _totalVersion)
                    return i + 1;
            }

            // A version that is not in the chain logs a fatal entry and throws; because
            // UpdateDatabase calls this before any backup or transaction, such a file is left
            // untouched.
            Logger.Fatal("Неизвестная версия базы данных " + _connection.DataSource + " " + _totalVersion.ToString(System.Globalization.CultureInfo.InvariantCulture) + ".");
            throw new Exception("Unknown database version " + _totalVersion);
        }

        /// <summary>
        /// At version 20180810 or later a missing message file throws PilotServerException; below
        /// that an empty file is created, which Update then sees as newly created because its
        /// length is zero.
        /// </summary>
        public void CheckDatabase()
        {
            _totalVersion = DatabaseVersion(_connection);
            var messageDbFilename = Core.DatabaseSettings.GetMessagesDatabaseFilename(_databaseFileName);
            if (!File.Exists(messageDbFilename))
            {
                if (_totalVersion >= 20180810)
                {
                    throw new Welletec.Pilot.DataClasses.PilotServerException("The database file [" + messageDbFilename + "] doesn't exist.");
                }

                SQLiteConnection.CreateFile(messageDbFilename);
            }
        }

        private void UpdateSessionId(SQLiteConnection connection,
                                     SQLiteConnection messageConnection,
                                     SQLiteConnection journalConnection, Guid sessionId, Guid databaseId)
        {
            UpdateSessionId(connection, sessionId, databaseId);
            UpdateSessionId(messageConnection, sessionId, databaseId);
            UpdateSessionId(journalConnection, sessionId, databaseId);
        }

        /// <summary>
        /// Only rows whose [data] equals databaseId get the session id; a file without a matching
        /// row is left unchanged, and the result of ExecuteScalar is ignored.
        /// </summary>
        private static void UpdateSessionId(SQLiteConnection connection, Guid sessionId, Guid databaseId)
        {
            using (var cmd = new SQLiteCommand("update [databaseid] set [session_id] = ? where [data] = ?", connection))
            {
                cmd.Parameters.Add(new SQLiteParameter(DbType.Guid, sessionId));
                cmd.Parameters.Add(new SQLiteParameter(DbType.Guid, databaseId));
                cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// An existing id is reused; only when GetDatabaseId returns Guid.Empty is a new Guid
        /// generated and stored, so once written the id stays the same across runs.
        /// </summary>
        private Guid CreateDatabaseId(SQLiteConnection connection)
        {
            var currentGuid = GetDatabaseId(connection);
            if (currentGuid == Guid.Empty)
            {
                currentGuid = Guid.NewGuid();
                SetDatabaseId(connection, currentGuid);
            }
            return currentGuid;
        }

        private void SetDatabaseId(SQLiteConnection connection, Guid dbId)
        {
            using (var dbIdUpdater = new DatabaseIdUpdater(connection))
            {
                dbIdUpdater.Update(dbId);
            }
        }

        private Guid GetDatabaseId(SQLiteConnection connection)
        {
            // The selector works through the AsConnectionPool wrapper around this single
            // connection.
            using (var dbIdSelector = new DatabaseIdSelector(connection.AsConnectionPool()))
            {
                return dbIdSelector.GetId();
            }
        }

        private void ApplySchema(string databaseScript, SQLiteConnection connection)
        {
            using (var command = new SQLiteCommand(databaseScript, connection))
            {
                command.CommandType = CommandType.Text;
                command.ExecuteNonQuery();
            }
        }

        private void BackupDatabase(SQLiteConnection connection, string backupFilePath)
        {
            var toBackupConnectionStringBuilder = Core.DatabaseSettings.GetConnectionStringBuilder(backupFilePath);
            using (var secondary = new SQLiteConnection(toBackupConnectionStringBuilder.ConnectionString))
            {
                secondary.Open();
                // System.Data.SQLite online backup copies the source's "main" database into the
                // destination's "main"; a page count of -1 copies every page in one step, with no
                // progress callback.
                connection.BackupDatabase(secondary, "main", "main", -1, null, -1);
                secondary.Close();
            }
        }

        private long DatabaseVersion(SQLiteConnection connection)
        {
            using (var command = new SQLiteCommand("PRAGMA user_version", connection))
            {
                // SQLite reports user_version as 0 for a file that has never been stamped;
                // System.Data.SQLite returns it as Int64, hence the cast to long.
                return (long)command.ExecuteScalar();
            }
        }
        private bool HasSchema(SQLiteConnection connection)
        {
            using (var schema = connection.GetSchema("Tables"))
            {
                // Any table at all counts, whatever its name.
                return schema.Rows.Count > 0;
            }
        }

        private bool HasSchema()
        {
            return _hadSchemaBeforeUpgrading;
        }

        private long UpdateDatabase()
        {
            // Read again here, after ApplySchema and the Recreate steps, so the loop starts from
            // the file's current stamp.
            var dbVersion = DatabaseVersion(_connection);
            var schema = GetUpdateSchema(HasSchema());
            var index = FindTotalVersionIndex();
            if (index == schema.Length)
                return _totalVersion;
            // Backups are taken only for a file that already has a version below the cap; each of
            // the three files is written to the snapshot folder under the same version number
            // before any transaction starts.
            if (dbVersion != 0 && dbVersion < _maxVersion)
            {
                var backupPath = Path.Combine(GetDirectoryName(), "snapshot");
                Directory.CreateDirectory(backupPath);
                Backup(_connection, backupPath, dbVersion);
                Backup(_messageConnection, backupPath, dbVersion);
                Backup(_journalConnection, backupPath, dbVersion);
            }
            // There is one transaction per file. If a script throws, the rethrow leaves these
            // using blocks without a commit, so the transactions are disposed and their work
            // rolled back; the commits run one after another only once every script has finished.
            using (var transaction = _connection.BeginTransaction())
            using (var transactionMessage = _messageConnection.BeginTransaction())
            using (var transactionJournal = _journalConnection.BeginTransaction())
            {
                for (int i = index; i < schema.Length; i++)
                {
                    // The cap stops the chain exactly at _maxVersion, even if later scripts
                    // follow.
                    if (dbVersion == _maxVersion)
                        break;
                    if ((i == 0 && dbVersion == 0) || (i > 0 && schema[i - 1].PragmaToVersion == dbVersion))
                    {
                        var script = schema[i];
                        Logger.Info("Запущен скрипт обновления базы " + _connection.DataSource + " до версии " + script.PragmaToVersion.ToString(System.Globalization.CultureInfo.InvariantCulture));
                        try
                        {
                            script.UpdateMain(_connection);
                            script.UpdateMessages(_connection, _messageConnection);
                            script.UpdateJournal(_journalConnection);
                            script.UpdatePragma(_connection);
                            dbVersion = script.PragmaToVersion;
                            Logger.Info("База " + _connection.DataSource + " успешно обновлена до версии " + script.PragmaToVersion.ToString(System.Globalization.CultureInfo.InvariantCulture));
                        }
                        catch (Exception ex)
                        {
                            Logger.Fatal("При обновлении базы " + _connection.DataSource + " до версии " + script.PragmaToVersion.ToString(System.Globalization.CultureInfo.InvariantCulture) + " произошла ошибка.", ex);
                            throw;
                        }
                    }
                }
                transaction.Commit();
                transactionMessage.Commit();
                transactionJournal.Commit();
            }
            // Returns the last version applied, or the version read at the start when no script
            // ran.
            return dbVersion;
        }

        private void RecreateJournalDatabase(long totalVersion)
        {
            var schema = GetUpdateSchema(HasSchema());
            var currentTotalVersion = 0L;
            var scripts = schema.SkipWhile(x => x.PragmaToVersion != 20190227);
            foreach (var script in scripts)
            {
                // The check runs before each script, so the script whose version equals the main
                // file's version is still applied and the loop stops on the next one. With the
                // main file at 20190228, 20190227 and 20190228 are applied.
                if (currentTotalVersion == totalVersion || currentTotalVersion == _maxVersion)
                    break;
                
                Logger.Info("Запущен скрипт обновления базы " + _journalConnection.DataSource + " до версии " + script.PragmaToVersion.ToString(System.Globalization.CultureInfo.InvariantCulture));
                try
                {
                    // Each script commits in its own transaction, so earlier scripts stay applied
                    // if a later one throws.
                    using (var transactionJournal = _journalConnection.BeginTransaction())
                    {
                        script.UpdateJournal(_journalConnection);
                        transactionJournal.Commit();
                    }

                    currentTotalVersion = script.PragmaToVersion;
                    Logger.Info("База " + _journalConnection.DataSource + " успешно обновлена до версии " + script.PragmaToVersion.ToString(System.Globalization.CultureInfo.InvariantCulture));
                }
                catch (Exception ex)
                {
                    Logger.Fatal("При обновлении базы " + _journalConnection.DataSource + " до версии " + script.PragmaToVersion.ToString(System.Globalization.CultureInfo.InvariantCulture) + " произошла ошибка.", ex);
                    throw;
                }
            }
        }

        private void RecreateMessageDatabase(long totalVersion)
        {
            var schema = GetUpdateSchema(HasSchema());
            var currentTotalVersion = 0L;
            var scripts = schema.SkipWhile(x => x.PragmaToVersion != 20180810);
            foreach (var script in scripts)
            {
                if (currentTotalVersion == totalVersion || currentTotalVersion == _maxVersion)
                    break;

                Logger.Info("Запущен скрипт обновления базы " + _messageConnection.DataSource + " до версии " + script.PragmaToVersion.ToString(System.Globalization.CultureInfo.InvariantCulture));
                try
                {
                    using (var transactionMessage = _messageConnection.BeginTransaction())
                    {
                        script.UpdateMessages(_connection, _messageConnection);
                        transactionMessage.Commit();
                    }

                    currentTotalVersion = script.PragmaToVersion;
                    Logger.Info("База " + _messageConnection.DataSource + " успешно обновлена до версии " + script.PragmaToVersion.ToString(System.Globalization.CultureInfo.InvariantCulture));
                }
                catch (Exception ex)
                {
                    Logger.Fatal("При обновлении базы " + _messageConnection.DataSource + " до версии " + script.PragmaToVersion.ToString(System.Globalization.CultureInfo.InvariantCulture) + " произошла ошибка.", ex);
                    throw;
                }
            }
        }

        private void Backup(SQLiteConnection connection, string backupFolder, long totalVersion)
        {
            // The file name is DataSource + ".backup" + version; a DataSource "base" at version
            // 20190314 gives base.backup20190314 inside the snapshot folder.
            var backupFileName = Path.Combine(backupFolder, connection.DataSource + ".backup" + totalVersion.ToString(System.Globalization.CultureInfo.InvariantCulture));
            Logger.Info("Запущено создание резервной копии базы: " + backupFileName);

            BackupDatabase(connection, backupFileName);
        }

        private long GetCorrected(long totalVersion)
        {
            // A listed nine-digit version becomes the version after its eight-digit counterpart,
            // for example 201412131 becomes 20141214; other versions are returned unchanged.
            if (CorrectingVersions.Contains(totalVersion))
                return (totalVersion / 10) + 1;
            else
                return totalVersion;
        }

        internal DatabaseUpdateScript[] GetUpdateSchema(bool hasSchema)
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
                new S20150330(),
                new S20150610(),
                new S20150615(),
                new S201506152(),
                new S20150731(),
                new S20150814(),
                new S20150817(),
                new S20150828(),
                new S20150909(),
                new S20150929(),
                new S20151006(),
                new S20151123(),
                new S20160125(),
                new S20160513(),
                new S20160527(),
                new S20160711(),
                new S20160722(),
                new S20160916(),
                new S20160920(),
                new S20161213(),
                new S20170323(),
                new S20170401(),
                new S20170407(),
                new S20170420(),
                new S20170518(),
                new S20170519(),
                new S20170520(),
                new S20170530(),
                new S20170615_(hasSchema),
                new S20170620(),
                new S20170725(),
                new S20171010(),
                new S20171117(),
                new S20171211(),
                new S20180222(),
                new S20180416(),
                new S20180717(),
                new S20180810(),
                new S20180811(),
                new S20180821(),
                new S20180911(),
                new S20181011(),
                new S20181024(),
                new S20190111(),
                new S20181102(),
                new S20190114(),
                new S20190122(),
                new S20190227(),
                new S20190228(),
                new S20190314(),
                new S20190514(),
                new S20190524(),
                new S20190712(),
                new S20190715(),
                new S20190828(),
                new S20191028(),
                new S20200128(),
                new S20200204(),
                new S20200205(),
                new S20200217(),
                new S20200605(),
                new S20200723(),
                new S20200727(),
                new S20200820(),
                new S20200923(),
                new S20201215(),
                new S20210324(),
                new s20210405(),
                new S20210806(),
                new S20210920(),
                new S20210921(),
                new S20211005(),
                new S20211125(),
                new S20220210(),
                new S20220315(_faContainer == null ? null : new FileArchive(_faContainer.First().Folder, _faContainer.First().Id)),
                new S20220805(),
                new S20220815(),
                new S20221003(),
                new S20221006(),
                new S20221021(),
                new S20221101(_faContainer),
                new S20221128(),
                new S20221222_BimModelRemarksFiltersCommonSettings(),
                new S20230116_FileAndFolderAttrName(),
                new S20230401()
            };
        }

        public void Dispose()
        {
            // The companion connections are null unless Update ran, which the null-conditional
            // calls allow for.
            _connection?.Dispose();
            _messageConnection?.Dispose();
            _journalConnection?.Dispose();
        }
    }
}
