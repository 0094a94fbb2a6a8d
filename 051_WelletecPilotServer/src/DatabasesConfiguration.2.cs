/*
 * Keeps the server's database entries, their file archive folders and the RabbitMQ settings in a
 * shared Configuration object, and persists changes through a save callback supplied by the
 * caller. Most mutating methods look up a database entry by name, change it in place, then call
 * Save; those with a save flag skip saving when it is false, so callers can batch several edits
 * and save once. AddDatabaseAsync first asks the database's storage which archive is already
 * writable, then builds the archive parameters around that answer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.RabbitMqConnector;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.FileArchives;
using log4net;
 
namespace Welletec.Pilot.Server
{
    public class DatabasesConfiguration : DatabaseConfigurationData, IDatabasesConfiguration
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(DatabasesConfiguration));
        private readonly Action _saveAction;
        private readonly string _journalPath;
 
        /// <summary>
        /// saveAction is the only persistence path used by Save; journalPath may be null and is
        /// handed back unchanged by GetAdminJournalPath.
        /// </summary>
        public DatabasesConfiguration(Action saveAction, Configuration config, string journalPath = null)
        {
            _saveAction = saveAction;
            _journalPath = journalPath;
            PipeName = "pilot_server_admin";
            Configuration = config;
            RealIpHeaderName = config.RealIpHeaderName;
        }
        
        public async Task AddDatabaseAsync(string name, string connectionData, List<FileArchiveRecord> fileArchives, IServerStorageFactory storageFactory, string indexPath = null)
        {
            
            var database = GetDatabaseParams(connectionData, name, storageFactory, indexPath);
            database.Name = name;
            Guid? writableFileArchiveId = null;
            // If opening or reading the storage throws, the error is only logged and
            // writableFileArchiveId stays null, so the first record below becomes writable.
            try
            {
                using (var serverStorage = storageFactory.GetStoragePool(database.DatabaseConnectionData))
                {
                    // Only the first archive reported as writable counts; the loop stops there.
                    foreach ((Guid faId, string path, DateTime lastWriteTime, bool isWritable) in await serverStorage.Reader.GetFileArchivesAsync())
                    {
                        if (isWritable)
                        {
                            writableFileArchiveId = faId;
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
            for (var i = 0; i < fileArchives.Count; ++i)
            {
                var archiveRecord = fileArchives[i];
                var nextFileArchiveId = await ExtractIdAsync(archiveRecord);
                // With storage reporting B writable and records [A, B], A gets false and B true;
                // with no answer from storage, A gets true and B false. If storage names an id
                // none of the records yields, no archive is marked writable.
                var isNewFileArchiveWritable = writableFileArchiveId is null
                    ? i == 0
                    : writableFileArchiveId.Value == nextFileArchiveId;

                var newFileArchiveParameters = FileArchiveParameters.FileArchiveParameterFromRecord(
                    archiveRecord,
                    nextFileArchiveId,
                    isNewFileArchiveWritable);
                fileArchiveFolders.Add(newFileArchiveParameters);
            }

            database.FileArchiveFolders = new FileArchivesList(fileArchiveFolders);
            // The entry is added only after every archive id has been extracted, so an exception
            // from ExtractIdAsync leaves the database list unchanged.
            Configuration.Databases.Add(database);
            Save();
        }
 
        public void DeleteDatabase(string databaseName, bool save = true)
        {
            // An unknown name removes nothing, yet Save still runs when save is true.
            var databaseParams = GetDatabaseItem(databaseName);
            if (databaseParams != null)
                Configuration.Databases.Remove(databaseParams);
            if (save)
                Save();
        }
 
        public void SetDatabaseState(string databaseName, DatabaseState state)
        {
            var databaseParams = GetDatabaseItem(databaseName);
            databaseParams.State = state;
            Save();
        }
 
        public void SetDatabaseVersion(string databaseName, long version)
        {
            var databaseParams = GetDatabaseItem(databaseName);
            databaseParams.Version = version;
            Save();
        }
 
        public void SetDatabaseId(string databaseName, Guid id)
        {
            var databaseParams = GetDatabaseItem(databaseName);
            databaseParams.Id = id;
            Save();
        }
 
        public void SetSessionId(string databaseName, Guid sessionId)
        {
            var databaseParams = GetDatabaseItem(databaseName);
            databaseParams.SessionId = sessionId;
            Save();
        }
 
        public void RenameDatabase(string oldName, string newName, bool save = true)
        {
            var databaseParams = GetDatabaseItem(oldName);
            databaseParams.Name = newName;
            if (save)
                Save();
        }
 
        public async Task AddFileArchiveAsync(string databaseName, Guid faId, FileArchiveRecord fileArchiveRecord, bool save = true)
        {
            // New archives always start as not writable; SetFileArchiveWritable changes that.
            var fileArchiveParameters = FileArchiveParameters.FileArchiveParameterFromRecord(fileArchiveRecord, faId, false);
            // If S3 validation throws, the archive is never added to the database entry.
            if (fileArchiveRecord.IsS3)
                await S3FileHelper.ValidateS3FileArchivePathAsync(fileArchiveRecord);
            GetDatabaseItem(databaseName).FileArchiveFolders.Add(fileArchiveParameters);
            if (save)
                Save();
        }
 
        public void DeleteFileArchive(string databaseName, Guid faId, bool save = true)
        {
            var dbItem = GetDatabaseItem(databaseName);
            var fileArchiveFolder = dbItem.FileArchiveFolders.FirstOrDefault(faf => faf.Id == faId);
            dbItem.FileArchiveFolders.Remove(fileArchiveFolder);
            if (save)
                Save();
        }
 
        public void SetFileArchiveWritable(string databaseName, Guid faId, bool save = true)
        {
            var databaseItem = GetDatabaseItem(databaseName);
            // Each archive's flag is overwritten, so only the matching archive ends up writable;
            // an id matching none clears all of them.
            foreach (var fileArchive in databaseItem.FileArchiveFolders)
                fileArchive.IsWritable = fileArchive.Id == faId;
            if (save)
                Save();
        }
 
        public void SetRabbitMq(string hostname, int port, string username, string password, bool save = true)
        {
            // Blocks on the asynchronous connection check; if it throws, the existing RabbitMQ
            // settings are kept.
            RabbitMqUtils.ValidateRabbitMqConnectionAsync(hostname, port, username, password).GetAwaiter().GetResult();
            
            // Replaces the whole settings object; only the AES-encrypted form of the password is
            // stored.
            Configuration.RabbitMqConfig = new RabbitConfig
            {
                HostName = hostname,
                Port = port,
                UserName = username,
                EncryptedPassword = AesEx.EncryptAes(password)
            };
            if (save)
                Save();
        }

        public void DeleteRabbitMq(bool save = true)
        {
            // Removing the settings object entirely leaves the server with no RabbitMQ
            // configuration.
            Configuration.RabbitMqConfig = null;
            if (save)
                Save();
        }

        /// <summary>
        /// Every saving method, including those with a save flag, ends here, so the callback
        /// decides where and how the configuration is written.
        /// </summary>
        public void Save() => _saveAction.Invoke();

        public string GetAdminJournalPath()
        {
            return _journalPath;
        }

        /// <summary>
        /// Holds no resources of its own, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
