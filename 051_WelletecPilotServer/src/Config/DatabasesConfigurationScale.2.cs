/*
 * Holds the scaled server's configuration in memory and stores it in a configuration database
 * through an IConfigDatabaseConnector. The constructor first reads the config database name from
 * its connection string. It then runs the connector's Update with the given parameters, before any
 * write can happen. Each mutator edits the inherited Configuration (databases, their file
 * archives, RabbitMQ settings) and then calls Save unless save is false. Save serializes the whole
 * Configuration to XML and writes the bytes as SettingsKind.Config, so callers making several
 * edits can pass save: false and call Save once at the end. Dispose releases the connector.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.DataClasses;

using Welletec.Pilot.PostgresConnector;
using log4net;
using Npgsql;

namespace Welletec.Pilot.Server.Config
{
    /// <summary>
    /// Abstract, so a concrete subclass supplies the rest; SetDatabaseId is the one member here it
    /// can override.
    /// </summary>
    public abstract class DatabasesConfigurationScale : DatabaseConfigurationData, IDatabasesConfiguration
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(DatabasesConfigurationScale));
        /// <summary>
        /// Database name taken from the config connection string by GetDbName; null if that string
        /// names no database.
        /// </summary>
        protected readonly string _configDbName;

        protected DatabasesConfigurationScale(PgConnectionString configConnectionString,
            IConfigDatabaseConnector configDbConnector, UpdateConfigDbParameters updateParams)
        {
            // If the Npgsql builder cannot parse the connection string, construction fails here,
            // before the connector is stored or updated.
            _configDbName = GetDbName(configConnectionString.ConnectionString);

            ConfigDbConnector = configDbConnector;
            // Update runs exactly once per instance, during construction, so it always precedes
            // the first Save through this connector.
            configDbConnector.Update(updateParams);
        }

        public void Save()
        {
            // Any serialization or write failure goes to the console and is rethrown to the caller;
            // the in-memory state stays changed.
            try
            {
                using (var ms = new MemoryStream())
                {
                    var writer = new XmlSerializer(typeof(Configuration));

                    writer.Serialize(ms, Configuration);
                    ms.Position = 0;

                    // Every call sends the entire serialized Configuration, not just the part that
                    // changed.
                    ConfigDbConnector.WriteConfig(ms.ToArray(), SettingsKind.Config);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw;
            }
        }

        /// <summary>
        /// connectionData serves both as Filename and as the Postgres connection string, and
        /// indexPath is set both on the connection data and on the parameters.
        /// </summary>
        public async Task AddDatabaseAsync(string name, string connectionData, List<FileArchiveRecord> fileArchives, IServerStorageFactory storageFactory, string indexPath, bool save = true)
        {
            var database = new DatabaseParameters
            {
                Name = name,
                Filename = connectionData,
                DatabaseConnectionData = new PgConnectionData
                {
                    PgConnectionString = new PgConnectionString { ConnectionString = connectionData },
                    RootIndexPath = indexPath
                },
                IndexPath = indexPath
            };

            Guid? writableFileArchiveId = null;
            // Opening the storage or listing its archives may fail; the error is only logged,
            // writableFileArchiveId stays null, and the fallback below picks the writable archive
            // instead.
            try
            {
                using (var serverStorage = storageFactory.GetStoragePool(database.DatabaseConnectionData))
                    foreach (var archive in await serverStorage.Reader.GetFileArchivesAsync())
                        if (archive.IsWritable)
                        {
                            writableFileArchiveId = archive.Id;
                            break;
                        }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }

            var fileArchiveFolders = new List<IFileArchiveParameter>();
            for (int i = 0; i < fileArchives.Count; i++)
            {
                var fileArchive = fileArchives[i];
                // Ids are resolved one record at a time, in list order, through the inherited
                // ExtractIdAsync.
                var id = await ExtractIdAsync(fileArchive);
                var defaultIsWritable = i == 0;

                // If storage reported writable archive X, only the record whose id equals X is
                // writable, possibly none of them; otherwise the first record wins, e.g. three
                // records give true, false, false.
                var isWritable = writableFileArchiveId.HasValue
                                        ? writableFileArchiveId == id
                                        : defaultIsWritable;

                var param = FileArchiveParameters.FileArchiveParameterFromRecord(fileArchive,
                                                                                    id,
                                                                    isWritable);
                fileArchiveFolders.Add(param);
            }

            database.FileArchiveFolders = new FileArchivesList(fileArchiveFolders);

            // The entry is appended as built; whether a database of the same name already exists
            // is not checked here.
            Configuration.Databases.Add(database);
            if (save)
                Save();
        }

        public void DeleteDatabase(string databaseName, bool save = true)
        {
            // An unknown name leaves the list as it was, but Save still runs when save is true.
            var item = GetDatabaseItem(databaseName);
            if (item != null)
            {
                Configuration.Databases.Remove(item);
            }
            if (save)
            {
                Save();
            }
        }

        public void SetDatabaseState(string databaseName, DatabaseState state)
        {
            // Unlike the methods with a save flag, this setter and the two after it always save at
            // once.
            GetDatabaseItem(databaseName).State = state;
            Save();
        }

        public void SetDatabaseVersion(string databaseName, long version)
        {
            GetDatabaseItem(databaseName).Version = version;
            Save();
        }

        public virtual void SetDatabaseId(string databaseName, Guid id)
        {
            GetDatabaseItem(databaseName).Id = id;
            Save();
        }

        public void SetSessionId(string databaseName, Guid sessionId)
        {
            //  Not implemented for scaled-version
        }

        public void RenameDatabase(string oldName, string newName, bool save = true)
        {
            GetDatabaseItem(oldName).Name = newName;
            if (save)
            {
                Save();
            }
        }

        public void SetRabbitMq(string hostname, int port, string username, string password, bool save = true)
        {
            // Blocks on the async check, and does so before Configuration is touched, so if the
            // check throws, the previous RabbitMqConfig stays in place.
            RabbitMqConnector.RabbitMqUtils.ValidateRabbitMqConnectionAsync(hostname, port, username, password).GetAwaiter().GetResult();
            Configuration.RabbitMqConfig = new Common.RabbitConfig
            {
                HostName = hostname,
                Port = port,
                UserName = username,
                EncryptedPassword = Common.AesEx.EncryptAes(password)
            };
            if (save)
            {
                Save();
            }
        }

        public void DeleteRabbitMq(bool save = true)
        {
            // Setting null removes the RabbitMQ section from the saved configuration.
            Configuration.RabbitMqConfig = null;
            if (save)
            {
                Save();
            }
        }

        public async Task AddFileArchiveAsync(string databaseName,
                                                Guid faId,
                                                FileArchiveRecord fileArchiveRecord,
                                                bool save = true)
        {
            // A newly added archive is never writable; SetFileArchiveWritable is the way to make
            // it so.
            var faParameter = FileArchiveParameters
                .FileArchiveParameterFromRecord(fileArchiveRecord, 
                                                    faId, false);
            
            // S3 validation runs before the database lookup and the add, so if it throws, the
            // configuration is unchanged.
            if (fileArchiveRecord.IsS3)
            {
                await FileArchives.S3FileHelper.ValidateS3FileArchivePathAsync(fileArchiveRecord);
            }

            var database = GetDatabaseItem(databaseName);
            database.FileArchiveFolders.Add(faParameter);

            if (save)
            {
                Save();
            }
        }

        public void DeleteFileArchive(string databaseName, Guid faId, bool save = true)
        {
            var database = GetDatabaseItem(databaseName);
            // Only the first archive whose Id equals faId is chosen for removal.
            var fileArchiveParams = database.FileArchiveFolders.FirstOrDefault(faf => faf.Id == faId);
            database.FileArchiveFolders.Remove(fileArchiveParams);

            if (save)
            {
                Save();
            }
        }

        public void SetFileArchiveWritable(string databaseName, Guid faId, bool save = true)
        {
            var database = GetDatabaseItem(databaseName);

            foreach (var item in database.FileArchiveFolders)
            {
                // Exactly the archives whose Id matches become writable and all others are
                // cleared, e.g. A, B with faId = B gives A false, B true; an unknown faId leaves
                // none writable.
                item.IsWritable = item.Id == faId;
            }

            if (save)
            {
                Save();
            }
        }

        protected static string GetDbName(string connectionData)
        {
            var connBuilder = new NpgsqlConnectionStringBuilder(connectionData);
            // Returns the value of the Database keyword, or null when the connection string has
            // none.
            return connBuilder.Database;
        }

        public void Dispose()
        {
            // The connector is the only resource released here.
            ConfigDbConnector.Dispose();
        }
    }
}
