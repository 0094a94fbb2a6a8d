/*
 * Keeps the server's configuration in memory and stores it as XML through a config database
 * connector. Database, file archive and RabbitMQ settings are changed on Configuration first, and
 * Save then serializes the whole object and writes it as SettingsKind.Configuration. Most mutators
 * take a save flag, so callers can batch several edits and save once, while the state, version and
 * id setters always save. The constructor reads the database name from the connection string and
 * runs the connector's Update before the object is used. Dispose releases the connector passed to
 * the constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.PostgresConnector;
using Welletec.Pilot.Server.FileArchives;
using log4net;
using Npgsql;

namespace Welletec.Pilot.Server.Config
{
    /// <summary>
    /// Base for the scale setup: it combines the inherited Configuration with the config database
    /// connector that persists it.
    /// </summary>
    public abstract class DatabasesConfigurationScale : DatabaseConfigurationData, IDatabasesConfiguration
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(DatabasesConfigurationScale));
        /// <summary>
        /// Holds the Database keyword of the config connection string, as read by GetDbName.
        /// </summary>
        protected readonly string _configDbName;

        protected DatabasesConfigurationScale(
            PgConnectionString configConnectionString,
            IConfigDatabaseConnector configDbConnector,
            UpdateConfigDbParameters updateParams)
        {
            _configDbName = GetDbName(configConnectionString.ConnectionString);
            ConfigDbConnector = configDbConnector;
            // Runs while the object is being built, so an exception here means no instance is
            // created.
            configDbConnector.Update(updateParams);
        }

        /// <summary>
        /// Serializes the entire Configuration to XML and stores it as SettingsKind.Configuration.
        /// Any exception is logged and rethrown, so callers learn that a save failed.
        /// </summary>
        public void Save()
        {
            try
            {
                using var memoryStream = new MemoryStream();
                var serializer = new XmlSerializer(typeof(Core.Configuration));
                // Serializes the declared Core.Configuration type, so only what XmlSerializer can
                // see on that type is stored.
                serializer.Serialize(memoryStream, Configuration);
                memoryStream.Position = 0;
                ConfigDbConnector.WriteConfig(memoryStream.ToArray(), SettingsKind.Configuration);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Builds the database entry, marks one of its file archives writable, appends the entry to
        /// Configuration.Databases and saves unless save is false. The connection string is stored
        /// both in DatabaseConnectionData and in PgConnectionString, and WarmUp starts as false.
        /// </summary>
        public async Task AddDatabaseAsync(string name, string connectionData, List<FileArchiveRecord> fileArchives, IServerStorageFactory storageFactory, string indexPath, bool save = true)
        {
            var database = new DatabaseParameters
            {
                Name = name,
                DatabaseConnectionData = new PgConnectionData
                {
                    PgConnectionString = new PgConnectionString
                    {
                        ConnectionString = connectionData
                    },
                    RootIndexPath = indexPath
                },
                PgConnectionString = new PgConnectionString
                {
                    ConnectionString = connectionData
                },
                IndexPath = indexPath,
                WarmUp = false,
            };

            // Asks the database itself which archive is writable and takes the first one reported.
            // Any failure is only logged, which leaves the id null and lets the fallback below
            // apply.
            Guid? writableFileArchiveId = null;
            try
            {
                using var serverStorage = storageFactory.GetStoragePool(database.DatabaseConnectionData);
                foreach (var fa in await serverStorage.Reader.GetFileArchivesAsync())
                {
                    if (fa.Writable)
                    {
                        writableFileArchiveId = fa.Id;
                        break;
                    }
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
                var fileArchiveId = await ExtractIdAsync(fileArchive);
                var isFirstFa = i == 0;
                // The database's answer wins over position. For records [A, B] where the database
                // reports B as writable, only B is marked writable. If nothing was reported, only
                // A, the first record, is marked. If an id was reported but matches no record, no
                // archive is marked writable.
                var isWritable = writableFileArchiveId.HasValue ? writableFileArchiveId == fileArchiveId : isFirstFa;
                var fileArchiveParameters = FileArchiveParameters.FileArchiveParameterFromRecord(fileArchive, fileArchiveId, isWritable);
                fileArchiveFolders.Add(fileArchiveParameters);
            }

            database.FileArchiveFolders = new FileArchivesList(fileArchiveFolders);

            // The entry is appended without checking whether the name is already used.
            Configuration.Databases.Add(database);
            if (save)
            {
                Save();
            }
        }

        /// <summary>
        /// An unknown name removes nothing, but the configuration is still saved when save is true.
        /// </summary>
        public void DeleteDatabase(string databaseName, bool save = true)
        {
            var database = GetDatabaseItem(databaseName);
            if (database != null)
            {
                Configuration.Databases.Remove(database);
            }
            if (save)
            {
                Save();
            }
        }

        /// <summary>
        /// Saves at once, since this method has no save flag. The same holds for the version and id
        /// setters below.
        /// </summary>
        public void SetDatabaseState(string databaseName, DatabaseState state)
        {
            var db = GetDatabaseItem(databaseName);
            db.State = state;
            Save();
        }

        public void SetDatabaseVersion(string databaseName, long version)
        {
            var db = GetDatabaseItem(databaseName);
            db.Version = version;
            Save();
        }

        public virtual void SetDatabaseId(string databaseName, Guid id)
        {
            var db = GetDatabaseItem(databaseName);
            db.Id = id;
            Save();
        }

        /// <summary>
        /// Does not touch Configuration and never saves.
        /// </summary>
        public void SetSessionId(string databaseName, Guid sessionId)
        {
            //Database session Id ia always a Postgres DB settings item
        }

        /// <summary>
        /// Changes only the Name on the entry found under oldName.
        /// </summary>
        public void RenameDatabase(string oldName, string newName, bool save = true)
        {
            var database = GetDatabaseItem(oldName);
            database.Name = newName;
            if (save)
            {
                Save();
            }
        }

        public void SetRabbitMq(string hostname, int port, string username, string password, bool save = true)
        {
            // Blocks until the connection test finishes. If the test throws, the stored RabbitMQ
            // settings stay as they were.
            RabbitMqConnector.RabbitMqUtils.ValidateRabbitMqConnectionAsync(hostname, port, username, password).GetAwaiter().GetResult();
            Configuration.RabbitMqConfig = new Common.RabbitConfig()
            {
                HostName = hostname,
                Port = port,
                UserName = username,
                EncryptedPassword = Common.AesEx.EncryptAes(password),
            };
            if (save)
            {
                Save();
            }
        }

        public void DeleteRabbitMq(bool save = true)
        {
            // A null RabbitMqConfig stands for no RabbitMQ settings at all.
            Configuration.RabbitMqConfig = null;
            if (save)
            {
                Save();
            }
        }

        /// <summary>
        /// New archives are always added as not writable. Use SetFileArchiveWritable to change
        /// that.
        /// </summary>
        public async Task AddFileArchiveAsync(string databaseName, Guid faId, FileArchiveRecord fileArchiveRecord, bool save = true)
        {
            var faParameter = FileArchiveParameters.FileArchiveParameterFromRecord(fileArchiveRecord, faId, false);
            // S3 archives are validated before they are attached, so a failed check leaves the
            // database's archive list unchanged.
            if(fileArchiveRecord.IsS3)
                await S3FileHelper.ValidateS3FileArchivePathAsync(fileArchiveRecord);
            GetDatabaseItem(databaseName).FileArchiveFolders.Add(faParameter);
            if (save)
            {
                Save();
            }
        }

        public void DeleteFileArchive(string databaseName, Guid faId, bool save = true)
        {
            var database = GetDatabaseItem(databaseName);
            // Finds the first archive whose Id equals faId.
            var fa = database.FileArchiveFolders.FirstOrDefault(faf => faf.Id == faId);
            database.FileArchiveFolders.Remove(fa);
            if (save)
            {
                Save();
            }
        }

        public void SetFileArchiveWritable(string databaseName, Guid faId, bool save = true)
        {
            var db = GetDatabaseItem(databaseName);
            // Sets IsWritable to true only where the Id equals faId and to false everywhere else.
            // With archives A, B and C and faId B, only B ends up writable. An id that is not in
            // the list leaves none of them writable.
            foreach (var faf in db.FileArchiveFolders)
                faf.IsWritable = (faf.Id == faId);

            if (save)
            {
                Save();
            }
        }

        
        /// <summary>
        /// Parses the string with NpgsqlConnectionStringBuilder and returns its Database keyword,
        /// so "Host=h;Database=pilot" yields "pilot". A malformed string makes the builder throw.
        /// </summary>
        protected static string GetDbName(string connectionData)
        {
            var connectionString = new NpgsqlConnectionStringBuilder(connectionData);
            return connectionString.Database;
        }

        public void Dispose()
        {
            // Disposes the connector that was handed to the constructor, so this object owns it.
            ConfigDbConnector.Dispose();
        }
    }
}
