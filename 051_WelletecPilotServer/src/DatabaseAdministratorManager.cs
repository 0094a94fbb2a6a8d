/*
 * Serves administrative operations on the server's databases: listing them with state, archive and
 * size details, creating or attaching SQLite and PostgreSQL databases, and forwarding detach,
 * reindex, rename and state changes to the database manager. Each create or add path runs name,
 * configuration, storage and file-archive checks first and calls AddDatabase only afterwards, so a
 * failed check throws PilotServerException before anything is registered. The configuration
 * supplies the known databases used for duplicate checks, while the database manager holds runtime
 * state and carries out the changes.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Common.Utils;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.FileArchives;
using FileHelper = Welletec.Pilot.Common.Utils.FileHelper;

namespace Welletec.Pilot.Server
{
    internal class DatabaseAdministratorManager : IDatabaseAdministratorManager
    {
        private readonly IDatabaseManager _databaseManager;
        private readonly IDatabasesConfiguration _databasesConfiguration;

        public DatabaseAdministratorManager(IDatabaseManager databaseManager, IDatabasesConfiguration databasesConfiguration, IBackupLongRunningProcesses longRunningProcesses)
        {
            _databaseManager = databaseManager ?? throw new ArgumentNullException(nameof(databaseManager));
            _databasesConfiguration = databasesConfiguration ?? throw new ArgumentNullException(nameof(databasesConfiguration));
        }

        /// <summary>
        /// Builds one entry per configured database. A failure while filling an entry does not
        /// abort the list; that entry is marked Broken with the exception message, and the fields
        /// set before the failure stay in it.
        /// </summary>
        public List<AdminDatabaseInfo> GetDatabaseInfoList()
        {
            var returnVal = new List<AdminDatabaseInfo>();
            foreach (var db in _databasesConfiguration.GetDatabases())
            {
                var dbInfo = new AdminDatabaseInfo();
                try
                {
                    DatabaseParameters2AdminInfo(db, dbInfo);
                }
                catch (Exception ex)
                {
                    // The database is reported as Broken, whatever state was copied from the
                    // manager.
                    if (dbInfo.State != DatabaseState.Broken)
                        dbInfo.State = DatabaseState.Broken;
                    dbInfo.InitializingError = ex.Message;
                }
                returnVal.Add(dbInfo);
            }
            return returnVal;
        }

        private void DatabaseParameters2AdminInfo(DatabaseParameters dbSettings, AdminDatabaseInfo dbInfo)
        {
            dbInfo.Id = dbSettings.Id;
            dbInfo.DatabaseLocation = dbSettings.Filename;
            dbInfo.Version = dbSettings.Version;
            dbInfo.Name = dbSettings.Name;
            // Runtime state and its reason come from the database manager, while id, location,
            // version and name come from the configuration.
            var dbstate = _databaseManager.GetDatabaseState(dbSettings.Name);
            dbInfo.State = dbstate.Value;
            dbInfo.StateReason = dbstate.Reason;
            dbInfo.Language = "Russian (RU)";
            dbInfo.FileArchives = new List<DFileArchiveInfo>(dbSettings.FileArchiveFolders.Select(fa =>
            {
                var res = new DFileArchiveInfo();
                res.Folder = fa.Folder;
                res.IsWritable = fa.IsWritable;
                res.Id = fa.Id;
                // Every archive folder is reported as Valid here; only the free space is read from
                // the file system, and S3 parameters are told apart by their runtime type.
                res.Status = Verification.Valid;
                res.FreeSpace = FileHelper.GetFreeSpace(fa.Folder);
                res.FileArchiveType = fa is FileArchiveParametersS3 ? FileArchiveTypeEnum.S3 : FileArchiveTypeEnum.FileSystem;
                return res;
            }));
            // SQLite databases report the main file size. Any other connection type reports its
            // connection string with the password key removed, plus the Redis connection string
            // when a Redis configuration exists.
            if (dbSettings.DatabaseConnectionData is SqliteConnectionData)
            {
                dbInfo.DatabaseSize = GetDatabaseSize(dbSettings.Filename);
            }
            else
            {
                var cs = new SQLiteConnectionStringBuilder(dbSettings.DatabaseConnectionData.ConnectionString);
                cs.Remove("password");
                dbInfo.PostgresConnectionString = cs.ConnectionString;
                dbInfo.RedisConnectionString = dbSettings.DatabaseConnectionData.RedisConfig?.ConnectionString.ConnectionString;
            }
        }
        
        /// <summary>
        /// FileInfo.Length throws FileNotFoundException for a missing file, and GetDatabaseInfoList
        /// turns that into a Broken entry.
        /// </summary>
        private long GetDatabaseSize(string filename) => new System.IO.FileInfo(filename).Length;

        public async Task CreateDatabaseAsync(string databaseName, string databaseDirectory, FileArchiveRecord faRecord)
        {
            // The checks run in order: name syntax, name not yet configured, folder and sibling
            // files usable with path and id not already registered, then the file archive. All of
            // them run before any file is written.
            ValidateDatabaseName(databaseName);
            ValidateConfig(databaseName);
            var databaseFullPath = System.IO.Path.Combine(databaseDirectory, databaseName + SpecialDirectoryProvider.DatabaseFileExtension);
            ValidateSqlLiteDatabase(databaseFullPath);
            await ValidateFileArchiveRecordAsync(faRecord);

            // Unlike attaching, creation requires that no file exists at the target path.
            if (System.IO.File.Exists(databaseFullPath))
                throw new PilotServerException("The specified database file " + databaseFullPath + " already exists. Please, specify a different filename.");

            var databaseFolder = System.IO.Path.GetDirectoryName(databaseFullPath);

            if (databaseFolder != null)
                System.IO.Directory.CreateDirectory(databaseFolder);

            CreateFaDirectoryIfNotExist(faRecord);

            // Empty main, messages and journal database files are created, and each handle is
            // disposed at once. A local archive folder is created before them.
            System.IO.File.Create(databaseFullPath).Dispose();
            System.IO.File.Create(DatabaseSettings.GetMessagesDatabaseFilename(databaseFullPath)).Dispose();
            System.IO.File.Create(DatabaseSettings.GetJournalDatabaseFilename(databaseFullPath)).Dispose();

            // The new database is registered with a single file archive and no index path.
            _databaseManager.AddDatabase(databaseName, databaseFullPath, new List<FileArchiveRecord>() { faRecord }, null);
        }

        public async Task AddDatabaseAsync(string databaseName, string databaseFullPath, List<FileArchiveRecord> faRecords)
        {
            ValidateDatabaseName(databaseName);
            ValidateConfig(databaseName);
            ValidateSqlLiteDatabase(databaseFullPath);
            // Every archive record is validated before registration, and the first failure stops
            // the add.
            foreach (var record in faRecords) await ValidateFileArchiveRecordAsync(record);
            _databaseManager.AddDatabase(databaseName, databaseFullPath, faRecords, null);
        }

        public async Task AddDatabaseAsync(AddDatabaseRequest addDatabaseRequest)
        {
            ValidateDatabaseName(addDatabaseRequest.DatabaseName);
            ValidateConfig(addDatabaseRequest.DatabaseName);
            // Exactly one of the SQLite and PostgreSQL parameter sets must be present.
            ValidateAddDatabaseRequest(addDatabaseRequest);

            string indexPath = null;
            string databaseFullPath;

            if (addDatabaseRequest.PostgresConnectionParam != null)
            {
                // For PostgreSQL the connection string takes the place of the file path given to
                // AddDatabase, and the connection is tested by opening a storage pool; the SQLite
                // file checks are skipped.
                databaseFullPath = addDatabaseRequest.PostgresConnectionParam.ConnectionString;
                indexPath = addDatabaseRequest.PostgresConnectionParam.IndexPath;
                ValidateIndexPath(indexPath);
                ValidatePostgresDataBase(databaseFullPath);
            }
            else
            {
                databaseFullPath = addDatabaseRequest.SqliteConnectionParam.DatabaseFilePath;

                // Attaching a SQLite database requires the file to exist already, the reverse of
                // CreateDatabaseAsync.
                if (!System.IO.File.Exists(databaseFullPath))
                    throw new PilotServerException("The specified database file [" + databaseFullPath + "]doesn't exist. Please, specify a different filename.");

                ValidateSqlLiteDatabase(databaseFullPath);
            }

            foreach (var record in addDatabaseRequest.FileArchiveRecords)
                await ValidateFileArchiveRecordAsync(record);

            _databaseManager.AddDatabase(addDatabaseRequest.DatabaseName, databaseFullPath, addDatabaseRequest.FileArchiveRecords, indexPath);
        }

        public void DetachDatabase(string databaseName)
        {
            // The two detach methods differ only in the flag passed to DetachDatabase.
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
            // Returns the raw connection data, which for SqliteConnectionData is the file path.
            return _databasesConfiguration.GetDatabaseConnectionData(databaseName).ConnectionData;
        }


        public void RenameDatabase(string oldName, string newName)
        {
            // Only the new name is validated here; whether oldName exists is left to the database
            // manager.
            ValidateDatabaseName(newName);
            _databaseManager.RenameDatabase(oldName, newName);
        }

        private void ValidateConfig(string databaseName)
        {
            var exists = _databasesConfiguration.ExistsDatabaseName(databaseName);
            if (exists) throw new PilotServerException("Database [" + databaseName + "] already exists");
        }

        private void ValidateDatabaseName(string name)
        {
            if (string.IsNullOrEmpty(name))
                throw new PilotServerException("Database name is empty.");

            if (name.IsContainWhiteSpace())
                throw new PilotServerException("Database name can not contain whitespace");

            // Characters that are invalid in file names are rejected, since CreateDatabaseAsync
            // also uses the name as the database file name.
            var invalidFileChars = System.IO.Path.GetInvalidFileNameChars();

            if (name.IndexOfAny(invalidFileChars) != -1)
                throw new PilotServerException("Database name can not contain these symbols: \\/*:?\"<>|");
        }

        private void ValidatePostgresDataBase(string databaseFullPath)
        {
            try
            {
                var conbStrBuilder = new PgConnectionString
                {
                    ConnectionString = databaseFullPath
                };
                var conbData = new Welletec.Pilot.PostgresConnector.PgConnectionData() { PgConnectionString = conbStrBuilder };
                var serverStorageProvider = new ServerStorageFactory(false);
                // The pool is opened only to show the connection works and is disposed at once.
                // Any failure, including a malformed connection string, becomes a
                // PilotServerException carrying the original message.
                using (serverStorageProvider.GetStoragePool(conbData))
                {
                }
            }
            catch (Exception e)
            {
                throw new PilotServerException("Can not connect to PostgreSQl database. " + e.Message);
            }
        }

        private void ValidateSqlLiteDatabase(string databaseFullPath)
        {
            var databaseFolder = System.IO.Path.GetDirectoryName(databaseFullPath);

            // A path with no folder part is rejected.
            if (string.IsNullOrEmpty(databaseFolder))
                throw new PilotServerException("Can not locate the database folder " + databaseFolder + ". Please, specify a different folder.");

            var mainDatabaseFile = new System.IO.FileInfo(databaseFullPath);

            if (mainDatabaseFile.Exists && mainDatabaseFile.IsReadOnly)
                throw new PilotServerException("Database file " + databaseFullPath + " is readonly. Please, remove read-only attribute.");

            // The shm and wal files sit beside the main file with the extensions dbp-shm and
            // dbp-wal. Each is checked only if it already exists, so a fresh path passes.
            var dbshmFile = new System.IO.FileInfo(System.IO.Path.ChangeExtension(databaseFullPath, "dbp-shm"));

            if (dbshmFile.Exists && dbshmFile.IsReadOnly)
                throw new PilotServerException("Database shm-file is readonly. Please, remove read-only attribute.");

            var dbwalFile = new System.IO.FileInfo(System.IO.Path.ChangeExtension(databaseFullPath, "dbp-wal"));

            if (dbwalFile.Exists && dbwalFile.IsReadOnly)
                throw new PilotServerException("Database wal-file is readonly. Please, remove read-only attribute.");


            var exists = _databasesConfiguration.ExistsDatabaseFilename(databaseFullPath);
            if (exists) throw new PilotServerException("The specified database file " + databaseFullPath + " already exists. Please, specify a different filename.");

            // Besides the path, the id that DatabaseManager.GetDatabaseId returns for this path
            // must also be unused in the configuration.
            var id = DatabaseManager.GetDatabaseId(databaseFullPath);
            exists = _databasesConfiguration.ExistsDatabaseId(id);
            if (exists) throw new PilotServerException($"The specified database ID {id} already exists.");
        }

        private void ValidateAddDatabaseRequest(AddDatabaseRequest addDatabaseRequest)
        {
            if (addDatabaseRequest.SqliteConnectionParam != null && addDatabaseRequest.PostgresConnectionParam != null)
                throw new PilotServerException("Request contains both SQLite and PostgreSQL database parameters. Only one can be specified.");

            if (addDatabaseRequest.SqliteConnectionParam == null && addDatabaseRequest.PostgresConnectionParam == null)
                throw new PilotServerException("Request does not contain any databases.");
        }

        private void ValidateFileArchivePathIntersection(string faPath)
        {
            if (string.IsNullOrEmpty(faPath))
                throw new PilotServerException("Folder for a file archive is not specified. Please, specify a different file archive folder.");

            foreach (var db in _databasesConfiguration.GetDatabases())
            {
                foreach (var fa in db.FileArchiveFolders)
                {
                    // Matching is whole-string equality ignoring case, across the archive folders
                    // of all configured databases.
                    if (faPath.Equals(fa.Folder, StringComparison.InvariantCultureIgnoreCase))
                        throw new PilotServerException("The specified folder for file archive [" + faPath + "] already exists. Please, specify a different file archive folder.");
                }
            }
        }

        private void ValidateIndexPath(string indexPath)
        {
            // A blank index path is allowed; a non-blank one must contain a folder part.
            if (string.IsNullOrWhiteSpace(indexPath))
                return;

            var indexFolder = System.IO.Path.GetDirectoryName(indexPath);

            if (string.IsNullOrEmpty(indexFolder))
                throw new PilotServerException("Can not locate the index folder " + indexPath + ". Please, specify a different folder.");
        }

        private async Task ValidateFileArchiveRecordAsync(FileArchiveRecord record)
        {
            // S3 records are checked by S3FileHelper; local ones are checked only against folders
            // already in use.
            if (record.IsS3)
            {
                await S3FileHelper.ValidateS3FileArchivePathAsync(record);
            }
            else
            {
                ValidateFileArchivePathIntersection(record.Path);
            }
        }

        private void CreateFaDirectoryIfNotExist(FileArchiveRecord faRecord)
        {
            // S3 archives get no local folder, and an existing local folder is left as it is.
            if (!faRecord.IsS3 && !System.IO.Directory.Exists(faRecord.Path))
                Welletec.Pilot.Core.DirectoryHelper.CreateDirectory(faRecord.Path, false);
        }
    }
}
