/*
 * Administers the configured databases: it reports their status, creates new SQLite databases,
 * attaches existing SQLite or PostgreSQL databases, and passes detach, reindex, state and rename
 * requests to the database manager. Each create or attach first runs the private checks on the
 * name, configuration uniqueness, database file or connection, and file archive records. Only when
 * all of them pass is the database registered through IDatabaseManager.AddDatabase. A failed check
 * throws PilotServerException before registration. Status reporting combines
 * IDatabasesConfiguration entries with the manager's state for each database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Utils;
using Welletec.Pilot.Server.FileArchives;
using System.Data.SQLite;
using Welletec.Pilot.PostgresConnector;
using Welletec.Pilot.Server.Core.Performance;

namespace Welletec.Pilot.Server
{
    class DatabaseAdministratorManager : IDatabaseAdministratorManager
    {
        private readonly IDatabaseManager _databaseManager;
        private readonly IDatabasesConfiguration _databasesConfiguration;

        public DatabaseAdministratorManager(IDatabaseManager databaseManager, IDatabasesConfiguration databasesConfiguration, IBackupLongRunningProcesses longRunningProcesses)
        {
            _databaseManager = databaseManager ?? throw new ArgumentNullException(nameof(databaseManager));
            _databasesConfiguration = databasesConfiguration ?? throw new ArgumentNullException(nameof(databasesConfiguration));
        }

        /// <summary>
        /// Builds one entry per configured database even when reading its details fails. The
        /// exception message is kept in InitializingError and the state becomes Error, unless a
        /// Corrupted state was already copied in before the exception, in which case it is kept.
        /// </summary>
        public List<AdminDatabaseInfo> GetDatabaseInfoList()
        {
            var result = new List<AdminDatabaseInfo>();

            foreach (var dbSettings in _databasesConfiguration.GetDatabases())
            {
                var dbInfo = new AdminDatabaseInfo();
                try
                {
                    DatabaseParameters2AdminInfo(dbSettings, dbInfo);
                }
                catch (Exception e)
                {
                    if (dbInfo.State != DatabaseState.Corrupted)
                        dbInfo.State = DatabaseState.Error;

                    dbInfo.InitializingError = e.Message;
                }

                result.Add(dbInfo);
            }

            return result;
        }

        /// <summary>
        /// Fields are filled in order. An exception from a later step (free space, file size,
        /// connection string parsing) therefore leaves the earlier ones, including State, already
        /// set for the caller's catch block.
        /// </summary>
        private void DatabaseParameters2AdminInfo(DatabaseParameters dbSettings, AdminDatabaseInfo dbInfo)
        {
            dbInfo.Id = dbSettings.Id;
            dbInfo.DatabaseLocation = dbSettings.Filename;
            dbInfo.Version = dbSettings.Version;
            dbInfo.Name = dbSettings.Name;
            var stateValue = _databaseManager.GetDatabaseState(dbSettings.Name);
            dbInfo.State = stateValue.Value;
            dbInfo.StateReason = stateValue.Reason;
            dbInfo.Language = "Russian (RU)";
            // Each archive folder is reported with its free space and as S3 or disk according to
            // its parameter type. Status starts as Verification.None.
            dbInfo.FileArchives = new List<DFileArchiveInfo>(dbSettings.FileArchiveFolders.Select(fa => new DFileArchiveInfo()
            {
                Folder = fa.Folder,
                IsWritable = fa.IsWritable,
                Id = fa.Id,
                Status = Verification.None,
                FreeSpace = FileHelper.GetFreeSpace(fa.Folder),
                FileArchiveType = fa is FileArchiveParametersS3 ? FileArchiveTypeEnum.S3 : FileArchiveTypeEnum.Disk
            }));
            // SQLite databases report the size of the main file. Other connection types expose
            // their connection string and Redis connection string instead.
            if (dbSettings.DatabaseConnectionData is SqliteConnectionData)
                dbInfo.DatabaseSize = GetDatabaseSize(dbSettings.Filename);
            else
            {
                // The connection string is parsed into key/value pairs so that the password key
                // can be removed before the string is returned to the caller.
                var connectionBuilder = new SQLiteConnectionStringBuilder(dbSettings.DatabaseConnectionData.ConnectionString);
                connectionBuilder.Remove("password");
                dbInfo.PostgresConnectionString = connectionBuilder.ConnectionString;
                dbInfo.RedisConnectionString = dbSettings.DatabaseConnectionData.RedisConfig?.ConnectionString?.ConnectionString;
            }
        }

        private long GetDatabaseSize(string filename)
        {
            var fileInfo = new FileInfo(filename);
            return fileInfo.Length;
        }

        /// <summary>
        /// All validations run before anything is written to disk. Next, directories are created
        /// for the database and for a disk file archive. Then three empty files are created: the
        /// main database and its messages and journal databases, whose names DatabaseSettings
        /// derives from the main path. Registration comes last, with a single archive record and no
        /// index path.
        /// </summary>
        public async Task CreateDatabaseAsync(string databaseName, string databaseDirectory, FileArchiveRecord faRecord)
        {
            ValidateDatabaseName(databaseName);
            ValidateConfig(databaseName);
            var databaseFullPath = Path.Combine(databaseDirectory, databaseName + SpecialDirectoryProvider.DatabaseFileExtension);
            ValidateSqlLiteDatabase(databaseFullPath);
            await ValidateFileArchiveRecordAsync(faRecord);

            // This runs after ValidateSqlLiteDatabase, which rejects only read-only or already
            // registered files, so an existing unregistered file is caught here.
            if (File.Exists(databaseFullPath))
            {
                throw new PilotServerException($"The specified database file {databaseFullPath} already exists. Please, specify a different filename.");
            }

            var databaseDir = Path.GetDirectoryName(databaseFullPath);
            if (databaseDir != null) Directory.CreateDirectory(databaseDir);

            CreateFaDirectoryIfNotExist(faRecord);

            // Dispose closes each handle at once so the new empty files are not held open.
            File.Create(databaseFullPath).Dispose();
            File.Create(DatabaseSettings.GetMessagesDatabaseFilename(databaseFullPath)).Dispose();
            File.Create(DatabaseSettings.GetJournalDatabaseFilename(databaseFullPath)).Dispose();

            _databaseManager.AddDatabase(databaseName, databaseFullPath, new List<FileArchiveRecord> { faRecord }, null);
        }

        /// <summary>
        /// Registers a SQLite path with any number of archive records, validating each record in
        /// turn. No index path is passed.
        /// </summary>
        public async Task AddDatabaseAsync(string databaseName, string databaseFullPath, List<FileArchiveRecord> faRecords)
        {
            ValidateDatabaseName(databaseName);
            ValidateConfig(databaseName);
            ValidateSqlLiteDatabase(databaseFullPath);
            foreach (var rec in faRecords)
            {
                await ValidateFileArchiveRecordAsync(rec);
            }

            _databaseManager.AddDatabase(databaseName, databaseFullPath, faRecords, null);
        }

        /// <summary>
        /// Exactly one of the SQLite or PostgreSQL parameters must be set. For PostgreSQL, the
        /// connection string itself is registered in place of a file path, together with its
        /// optional index path. A SQLite file must already exist.
        /// </summary>
        public async Task AddDatabaseAsync(AddDatabaseRequest addDatabaseRequest)
        {
            ValidateDatabaseName(addDatabaseRequest.DatabaseName);
            ValidateConfig(addDatabaseRequest.DatabaseName);
            ValidateAddDatabaseRequest(addDatabaseRequest);
            string indexPath = null;

            string databaseFullPath;

            if (addDatabaseRequest.PostgresConnectionParam != null)
            {
                databaseFullPath = addDatabaseRequest.PostgresConnectionParam.ConnectionString;
                indexPath = addDatabaseRequest.PostgresConnectionParam.IndexPath;
                ValidateIndexPath(indexPath);
                // Opens and disposes a storage pool to prove the connection works before
                // registration.
                ValidatePostgresDataBase(databaseFullPath);
            }
            else
            {
                databaseFullPath = addDatabaseRequest.SqliteConnectionParam.DatabaseFilePath;
                if (!File.Exists(databaseFullPath))
                {
                    throw new PilotServerException($"The specified database file [{databaseFullPath}]doesn't exist. Please, specify a different filename.");
                }
                ValidateSqlLiteDatabase(databaseFullPath);
            }

            foreach (var rec in addDatabaseRequest.FileArchiveRecords)
            {
                await ValidateFileArchiveRecordAsync(rec);
            }

            _databaseManager.AddDatabase(addDatabaseRequest.DatabaseName, databaseFullPath, addDatabaseRequest.FileArchiveRecords, indexPath);
        }

        public void DetachDatabase(string databaseName)
        {
            // The false and true flags are the only difference between DetachDatabase and
            // DetachAsNewDatabase.
            _databaseManager.DetachDatabase(databaseName, false);
        }

        public void DetachAsNewDatabase(string databaseName)
        {
            _databaseManager.DetachDatabase(databaseName, true);
        }

        public void IndexDatabase(string databaseName)
        {
            _databaseManager.ReindexDatabase(databaseName);
        }

        public void SetDatabaseState(string databaseName, DatabaseState state)
        {
            _databaseManager.SetDatabaseState(databaseName, state);
        }

        public string GetDatabaseFile(string databaseName)
        {
            // For a SQLite database this is the file path held in ConnectionData.
            return _databasesConfiguration.GetDatabaseConnectionData(databaseName).ConnectionData;
        }

        public void RenameDatabase(string oldName, string newName)
        {
            // Only the new name is checked against the naming rules.
            ValidateDatabaseName(newName);
            _databaseManager.RenameDatabase(oldName, newName);
        }
        
        private void ValidateConfig(string databaseName)
        {
            if (_databasesConfiguration.ExistsDatabaseName(databaseName))
            {
                throw new PilotServerException($"Database [{databaseName}] already exists");
            }
        }

        /// <summary>
        /// Example: "My Base" fails the whitespace check, and "a/b" fails the invalid-character
        /// check.
        /// </summary>
        private void ValidateDatabaseName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new PilotServerException("Database name is empty.");
            }

            if (name.IsContainWhiteSpace())
            {
                throw new PilotServerException("Database name can not contain whitespace");
            }

            if (name.IndexOfAny(Path.GetInvalidFileNameChars()) != -1)
            {
                throw new PilotServerException($"Database name can not contain these symbols: {"\\/*:?\"<>|"}");
            }
        }

        /// <summary>
        /// Any failure while building the pool, whatever its type, is rethrown as
        /// PilotServerException with the original message appended.
        /// </summary>
        private void ValidatePostgresDataBase(string databaseFullPath)
        {
            try
            {
                var connectionString = new PgConnectionString() { ConnectionString = databaseFullPath };
                
                var pgConnectionData = new PgConnectionData() { PgConnectionString = connectionString };
                var factory = new ServerStorageFactory(false);
                factory.GetStoragePool(pgConnectionData).Dispose();
            }
            catch (Exception e)
            {
                throw new PilotServerException("Can not connect to PostgreSQl database. " + e.Message);
            }
        }

        /// <summary>
        /// The checks run in this order. The path must have a directory part: a bare "base.dbp" has
        /// none and is rejected. The main file and its shm and wal side files must not be read-only
        /// when present. Neither the path nor the database ID derived from it may already be
        /// registered.
        /// </summary>
        private void ValidateSqlLiteDatabase(string databaseFullPath)
        {
            var directory = Path.GetDirectoryName(databaseFullPath);
            if (string.IsNullOrEmpty(directory))
            {
                throw new PilotServerException($"Can not locate the database folder {directory}. Please, specify a different folder.");
            }

            var fi = new FileInfo(databaseFullPath);
            if (fi.Exists && fi.IsReadOnly)
            {
                throw new PilotServerException($"Database file {databaseFullPath} is readonly. Please, remove read-only attribute.");
            }

            // Path.ChangeExtension replaces the extension, so "data\main.xyz" becomes
            // "data\main.dbp-shm".
            var shmFileInfo = new FileInfo(Path.ChangeExtension(databaseFullPath, "dbp-shm"));
            if (shmFileInfo.Exists && shmFileInfo.IsReadOnly)
            {
                throw new PilotServerException("Database shm-file is readonly. Please, remove read-only attribute.");
            }

            var walFileInfo = new FileInfo(Path.ChangeExtension(databaseFullPath, "dbp-wal"));
            if (walFileInfo.Exists && walFileInfo.IsReadOnly)
            {
                throw new PilotServerException("Database wal-file is readonly. Please, remove read-only attribute.");
            }

            if (_databasesConfiguration.ExistsDatabaseFilename(databaseFullPath))
            {
                throw new PilotServerException($"The specified database file {databaseFullPath} already exists. Please, specify a different filename.");
            }

            var id = DatabaseManager.GetDatabaseId(databaseFullPath);
            if (_databasesConfiguration.ExistsDatabaseId(id))
            {
                throw new PilotServerException($"The specified database ID {id} already exists.");
            }
        }

        /// <summary>
        /// Guarantees exactly one connection kind, which the branch in AddDatabaseAsync relies on.
        /// </summary>
        private void ValidateAddDatabaseRequest(AddDatabaseRequest addDatabaseRequest)
        {
            if (addDatabaseRequest.SqliteConnectionParam != null && addDatabaseRequest.PostgresConnectionParam != null)
            {
                throw new PilotServerException("Request contains both SQLite and PostgreSQL database parameters. Only one can be specified.");
            }

            if (addDatabaseRequest.SqliteConnectionParam == null && addDatabaseRequest.PostgresConnectionParam == null)
            {
                throw new PilotServerException("Request does not contain any databases.");
            }
        }
        /// <summary>
        /// Matching is whole-string equality, ignoring case, against every archive folder of every
        /// configured database.
        /// </summary>
        private void ValidateFileArchivePathIntersection(string faPath)
        {
            if (string.IsNullOrEmpty(faPath))
                throw new PilotServerException("Folder for a file archive is not specified. Please, specify a different file archive folder.");
            foreach (var dbSettings in _databasesConfiguration.GetDatabases())
            {
                foreach (var archiveFolder in dbSettings.FileArchiveFolders)
                {
                    if (faPath.Equals(archiveFolder.Folder, StringComparison.InvariantCultureIgnoreCase))
                        throw new PilotServerException("The specified folder for file archive [" + faPath + "] already exists. Please, specify a different file archive folder.");
                }
            }
        }

        /// <summary>
        /// An empty or blank index path is accepted as not given. Otherwise it must include a
        /// directory part.
        /// </summary>
        private void ValidateIndexPath(string indexPath)
        {
            if (string.IsNullOrWhiteSpace(indexPath)) return;
            var directory = Path.GetDirectoryName(indexPath);
            if (string.IsNullOrEmpty(directory))
            {
                throw new PilotServerException($"Can not locate the index folder {indexPath}. Please, specify a different folder.");
            }
        }

        /// <summary>
        /// S3 records are checked by S3FileHelper. Disk records must name a folder not used by any
        /// configured archive.
        /// </summary>
        private async Task ValidateFileArchiveRecordAsync(FileArchiveRecord record)
        {
            if (record.IsS3)
                await S3FileHelper.ValidateS3FileArchivePathAsync(record);
            else ValidateFileArchivePathIntersection(record.Path);
        }

        private void CreateFaDirectoryIfNotExist(FileArchiveRecord faRecord)
        {
            // Only disk archives get a folder created. S3 records are left untouched.
            if (!faRecord.IsS3 && !Directory.Exists(faRecord.Path)) DirectoryHelper.CreateDirectory(faRecord.Path, false);
        }
    }
}
