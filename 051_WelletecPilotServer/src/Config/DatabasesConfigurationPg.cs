/*
 * Keeps the server configuration's list of databases and their file archive folders in memory, and
 * persists it by serializing the whole Configuration object to XML through the config database
 * connector. Each mutating method edits the entry found by GetDatabaseItem and then calls Save,
 * unless its save flag is false, so callers can batch several edits and save once. The constructor
 * resolves the connection string and keeps the database name from it. It then runs the connector's
 * Update with the given parameters. LDAP, server-administrator and AD-attribute-mapping helpers
 * are created on first request and share this object, the Redis manager and the connector.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.PostgresConnector;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.Server.AdminJournal;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.FileProvider;
using log4net;
using Npgsql;

namespace Welletec.Pilot.Server.Config
{
    public abstract class DatabasesConfigurationPg : DatabaseConfigurationData, IDatabasesConfiguration
    {
        /// <summary>
        /// Resolved connection string, handed to the connector when an admin journal is created.
        /// </summary>
        private readonly string _configConnectionString;
        protected IRedisClusterManager _redisManager;
        /// <summary>
        /// Database name read from the connection string by GetDbName.
        /// </summary>
        protected readonly string _configDbName;
        private static readonly ILog Logger = LogManager.GetLogger(typeof(DatabasesConfigurationPg));
        /// <summary>
        /// These helpers stay null until the matching Get method creates them.
        /// </summary>
        private LdapConfigurationPg _ldapConfigurationPg;
        private ServerAdminConfigurationPg _serverAdminConfigurationPg;
        private IADAttributesMappingManager _iadAttributesMappingManager;

        public IRedisClusterManager RedisManager => _redisManager;

        protected DatabasesConfigurationPg(PgConnectionString configConnectionString, IConfigDatabaseConnector configDbConnector, UpdateConfigDbParameters updateParams)
        {
            _configConnectionString = ConnectionSettings.GetConnectionString(configConnectionString);
            _configDbName = GetDbName(configConnectionString.ConnectionString);
            ConfigDbConnector = configDbConnector;
            configDbConnector.Update(updateParams);
        }

        /// <summary>
        /// The whole Configuration is serialized to XML and written as server settings; failures
        /// are logged and passed on to the caller.
        /// </summary>
        public void Save()
        {
            try
            {
                using (var stream = new MemoryStream())
                {
                    var xmlSerializer = new XmlSerializer(typeof(Core.Configuration));
                    xmlSerializer.Serialize(stream, Configuration);
                    stream.Position = 0;
                    ConfigDbConnector.WriteConfig(stream.ToArray(), SettingsKind.Server);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Builds the entry for a SQLite database file, decides which of the given archive folders
        /// is writable, appends the entry and saves.
        /// </summary>
        public async Task AddDatabaseAsync(string name, string filename, List<string> fileArchives)
        {
            var database = new DatabaseParameters()
            {
                Name = name,
                Filename = filename,
                DatabaseConnectionData = new SqliteConnectionData(filename)
            };

            Guid? writableFileArchiveId = null;
            // Reads the file's own archive list to find the first writable archive. Any failure is
            // logged and leaves the id null, so the database is still added.
            try
            {
                using (var serverStorage = new ServerStorage(filename))
                {
                    var faList = await serverStorage.GetFileArchivesAsync();
                    foreach (var faData in faList)
                    {
                        if (faData.Writable)
                        {
                            writableFileArchiveId = faData.Id;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }

            var faParametersList = new List<FileArchiveParameters>();
            for (int i = 0; i < fileArchives.Count; i++)
            {
                string faFolder = fileArchives[i];
                var faId = ExtractId(faFolder);
                // With a writable id from storage, only the folder whose extracted id matches
                // becomes writable; without one, the first folder does. E.g. folders A and B with
                // storage marking B writable give A false, B true; if reading storage failed, A
                // true, B false.
                var faParameters = new FileArchiveParameters()
                {
                    Folder = faFolder,
                    Id = faId,
                    IsWritable = !writableFileArchiveId.HasValue ? i == 0 : writableFileArchiveId.Value == faId
                };
                faParametersList.Add(faParameters);
            }

            database.FileArchiveFolders = faParametersList;

            Configuration.Databases.Add(database);
            Save();
        }
        /// <summary>
        /// A name with no entry is skipped by the null check, but Save still runs when save is
        /// true.
        /// </summary>
        public void DeleteDatabase(string databaseName, bool save = true)
        {
            var databaseItem = GetDatabaseItem(databaseName);
            if (databaseItem != null)
                Configuration.Databases.Remove(databaseItem);
            if (save)
                Save();
        }

        public void SetDatabaseState(string databaseName, DatabaseState state)
        {
            GetDatabaseItem(databaseName).State = state;
            Save();
        }

        public void SetDatabaseVersion(string databaseName, long version)
        {
            GetDatabaseItem(databaseName).Version = version;
            Save();
        }

        public void SetDatabaseId(string databaseName, Guid id) 
        {
            GetDatabaseItem(databaseName).Id = id;
            Save();
        }

        public void SetSessionId(string databaseName, Guid sessionId)
        {
           
        }

        public void RenameDatabase(string oldName, string newName, bool save = true)
        {
            GetDatabaseItem(oldName).Name = newName;
            if (save)
                Save();
        }

        public IAdminJournal CreateAdminJournal()
        {
            return ConfigDbConnector.CreateAdminJournal(_configConnectionString);
        }

        /// <summary>
        /// New folders are added as not writable; SetFileArchiveWritable chooses the writable one.
        /// </summary>
        public void AddFileArchive(string databaseName, Guid faId, string folder, bool save = true)
        {
            GetDatabaseItem(databaseName).FileArchiveFolders.Add(new FileArchiveParameters()  { Folder = folder, Id = faId, IsWritable =  false});
            if (save)
                Save();
        }

        public void DeleteFileArchive(string databaseName, Guid faId, bool save = true)
        {
            var database = GetDatabaseItem(databaseName);

            var faForRemove = database.FileArchiveFolders.FirstOrDefault((faf) => faf.Id == faId);
            
            database.FileArchiveFolders.Remove(faForRemove);
            if (save)
                Save();
        }

        /// <summary>
        /// Sets IsWritable on the folders whose id equals faId and clears it on all others, so an
        /// id that isn't listed leaves none writable; e.g. archives X and Y with faId Y give X
        /// false and Y true.
        /// </summary>
        public void SetFileArchiveWritable(string databaseName, Guid faId, bool save = true)
        {
            var database = GetDatabaseItem(databaseName);
            foreach (var item in database.FileArchiveFolders)
            {
                item.IsWritable = item.Id == faId;
            }

            if (save)
                Save();
        }

        /// <summary>
        /// Each of these three getters creates its helper on the first call and returns the same
        /// instance afterwards.
        /// </summary>
        public IServerAdminConfiguration GetServerAdminConfiguration()
        {
            return _serverAdminConfigurationPg ?? (_serverAdminConfigurationPg = new ServerAdminConfigurationPg(this, _redisManager, ConfigDbConnector));
        }

        public ILdapConfiguration GetLdapConfiguration()
        {
            return _ldapConfigurationPg ?? (_ldapConfigurationPg = new LdapConfigurationPg(this, _redisManager, ConfigDbConnector));
        }

        public IADAttributesMappingManager GetADAttributesMappingManager()
        {
            return _iadAttributesMappingManager ?? (_iadAttributesMappingManager = new ADAttributesMappingManagerPg(this, _redisManager, ConfigDbConnector));
        }

        /// <summary>
        /// Parses the text with Npgsql's connection string builder and returns its Database value.
        /// </summary>
        protected static string GetDbName(string connectionData)
        {
            return new NpgsqlConnectionStringBuilder(connectionData).Database;
        }

        /// <summary>
        /// Disposes the Redis manager and the connector, then the LDAP and server-admin helpers
        /// only if they were created.
        /// </summary>
        public void Dispose()
        {
            _redisManager.Dispose();
            ConfigDbConnector.Dispose();
            _ldapConfigurationPg?.Dispose();
            _serverAdminConfigurationPg?.Dispose();
        }
    }
}
