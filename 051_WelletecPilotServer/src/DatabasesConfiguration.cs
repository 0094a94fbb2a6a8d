/*
 * Keeps the server's database configuration and edits it in memory. It adds and removes databases
 * and their file archives, changes a database's state, version, ids or name, picks the writable
 * archive, and sets or clears the RabbitMQ connection. Every edit works on the Configuration
 * object passed to the constructor. Persisting is left to the caller-supplied save action, which
 * Save runs; methods with a save flag skip it when the flag is false, so several edits can be
 * batched and saved once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.RabbitMqConnector;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server
{
    public class DatabasesConfiguration : DatabaseConfigurationData, IDatabasesConfiguration
    {
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(DatabasesConfiguration));

        private readonly Action _saveAction;
        private readonly string _journalPath;

        /// <summary>
        /// A null journalPath is allowed and is what GetAdminJournalPath then returns.
        /// </summary>
        public DatabasesConfiguration(Action saveAction, Configuration config, string journalPath = null)
        {
            _saveAction = saveAction;
            _journalPath = journalPath;
            PipeName = "pilot_server_admin";
            Configuration = config;
            RealIpHeaderName = config.RealIpHeaderName;
        }

        public async Task AddDatabaseAsync(string name, string connectionData, List<FileArchiveRecord> fileArchives, IServerStorageFactory storageFactory, string indexPath = null, bool save = true)
        {
            var database = GetDatabaseParams(connectionData, name, storageFactory, indexPath);
            database.Name = name;

            // Id of the archive the database's own storage marks as writable. It stays null if
            // none is marked or if reading the storage throws, because the error is only logged
            // and adding carries on.
            Guid? writableFileArchiveId = null;
            try
            {
                using (var serverStorage = storageFactory.GetStoragePool(database.DatabaseConnectionData))
                {
                    var archives = await serverStorage.Reader.GetFileArchivesAsync();
                    foreach (var fa in archives)
                    {
                        // Item4 is the writable flag and Item1 the archive id; the loop stops at
                        // the first writable archive.
                        if (fa.Item4)
                        {
                            writableFileArchiveId = fa.Item1;
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
            var fileArchiveFolders = new List<IFileArchiveParameter>();
            for (int i = 0; i < fileArchives.Count; i++)
            {
                var archiveRecord = fileArchives[i];
                var fileArchiveId = await ExtractIdAsync(archiveRecord);
                // Example: with three records and no writable archive found in storage, only index
                // 0 becomes writable. If storage named one, only the record whose extracted id
                // equals it is writable, which may be none of them.
                var isWritable = writableFileArchiveId == null ? i == 0 : writableFileArchiveId.Value == fileArchiveId;
                var fileArchiveParameters = FileArchiveParameters.FileArchiveParameterFromRecord(archiveRecord, fileArchiveId, isWritable);
                fileArchiveFolders.Add(fileArchiveParameters);
            }

            database.FileArchiveFolders = new FileArchivesList(fileArchiveFolders);
            // No check is made for an existing database with the same name before adding.
            Configuration.Databases.Add(database);
            if (save)
                Save();
        }

        public void DeleteDatabase(string databaseName, bool save = true)
        {
            var database = GetDatabaseItem(databaseName);
            if (database != null)
                Configuration.Databases.Remove(database);
            if (save)
                Save();
        }

        /// <summary>
        /// This setter and the three after it have no save flag and always persist.
        /// </summary>
        public void SetDatabaseState(string databaseName, DatabaseState state)
        {
            var database = GetDatabaseItem(databaseName);
            database.State = state;
            Save();
        }

        public void SetDatabaseVersion(string databaseName, long version)
        {
            var database = GetDatabaseItem(databaseName);
            database.Version = version;
            Save();
        }

        public void SetDatabaseId(string databaseName, Guid id)
        {
            var database = GetDatabaseItem(databaseName);
            database.Id = id;
            Save();
        }

        public void SetSessionId(string databaseName, Guid sessionId)
        {
            var database = GetDatabaseItem(databaseName);
            database.SessionId = sessionId;
            Save();
        }

        public void RenameDatabase(string oldName, string newName, bool save = true)
        {
            var database = GetDatabaseItem(oldName);
            database.Name = newName;
            if (save)
                Save();
        }

        public async Task AddFileArchiveAsync(string databaseName, Guid faId, FileArchiveRecord fileArchiveRecord, bool save = true)
        {
            // New archives always start non-writable; SetFileArchiveWritable is the way to make
            // one writable.
            var fileArchiveParameters = FileArchiveParameters.FileArchiveParameterFromRecord(fileArchiveRecord, faId, isWritable: false);

            // S3 validation runs before the archive is added, so if it throws, the database's
            // archive list is left unchanged.
            if (fileArchiveRecord.IsS3)
                await FileArchives.S3FileHelper.ValidateS3FileArchivePathAsync(fileArchiveRecord);

            GetDatabaseItem(databaseName).FileArchiveFolders.Add(fileArchiveParameters);

            if (save)
                Save();
        }

        public void DeleteFileArchive(string databaseName, Guid faId, bool save = true)
        {
            var database = GetDatabaseItem(databaseName);
            var fileArchiveDeleting = database.FileArchiveFolders.FirstOrDefault(faf => faf.Id == faId);
            database.FileArchiveFolders.Remove(fileArchiveDeleting);
            if (save)
                Save();
        }

        public void SetFileArchiveWritable(string databaseName, Guid faId, bool save = true)
        {
            DatabaseParameters database = GetDatabaseItem(databaseName);
            // Every archive is reassigned, so the matching one becomes writable and all others are
            // cleared. If faId matches none, every archive ends up non-writable.
            foreach (var archive in database.FileArchiveFolders)
                archive.IsWritable = archive.Id == faId;

            if (save)
                Save();
        }

        public void SetRabbitMq(string hostname, int port, string username, string password, bool save = true)
        {
            // The asynchronous connection check is waited on synchronously. If it throws, the
            // existing RabbitMQ settings stay as they were.
            RabbitMqUtils.ValidateRabbitMqConnectionAsync(hostname, port, username, password).GetAwaiter().GetResult();
            // Only the AES-encrypted form of the password is kept in the configuration.
            Configuration.RabbitMqConfig = new RabbitConfig
            {
                HostName = hostname,
                Port = port,
                UserName = username,
                EncryptedPassword = password.EncryptAes()
            };

            if(save)
                Save();
        }

        public void DeleteRabbitMq(bool save = true)
        {
            Configuration.RabbitMqConfig = null;
            if (save)
                Save();
        }

        public void Save()
        {
            // Runs the action given to the constructor.
            _saveAction.Invoke();
        }

        public string GetAdminJournalPath()
        {
            return _journalPath;
        }

        public void Dispose()
        {
            //nothing
        }
    }
}
