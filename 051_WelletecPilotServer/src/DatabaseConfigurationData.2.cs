using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Common.Utils;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.PostgresConnector;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.FileArchives;

namespace Welletec.Pilot.Server
{
    public abstract class DatabaseConfigurationData : IDatabaseConfigurationData
    {
        /// <summary>
        /// A rooted path is taken as an SQLite file; anything else is a PostgreSQL connection
        /// string, for which the database is opened at once to read its id.
        /// </summary>
        protected DatabaseParameters GetDatabaseParams(string connectionData, string name, IServerStorageFactory storageFactory, string indexPath = null)
        {
            var databaseParams = new DatabaseParameters();
            if (Path.IsPathRooted(connectionData))
            {
                databaseParams.DatabaseConnectionData = new SqliteConnectionData(connectingData: connectionData, name: name);
                databaseParams.Filename = connectionData;
            }
            else
            {
                PgConnectionString pgConnectionString = new PgConnectionString
                {
                    ConnectionString = connectionData
                };
                PgConnectionData pgConnectionData = new PgConnectionData
                {
                    PgConnectionString = pgConnectionString
                };
                databaseParams.DatabaseConnectionData = pgConnectionData;

                using (var storagePool = storageFactory.GetStoragePool(databaseParams.DatabaseConnectionData))
                {
                    // Blocks on the async read; this method is synchronous and runs during
                    // configuration loading.
                    Guid dbId = storagePool.Reader.GetDatabaseIdAsync().GetAwaiter().GetResult();
                    // Index folders are per database id under indexPath, e.g.
                    // indexPath/<id>/.attrindex and indexPath/<id>/.msgindex; with no indexPath
                    // all three stay null.
                    pgConnectionData.RootIndexPath = indexPath != null ? Path.Combine(indexPath, dbId.ToString()) : null;
					pgConnectionData.IndexPath = indexPath != null ? Path.Combine(indexPath, dbId.ToString(), ".attrindex") : null;
                    pgConnectionData.MessageIndexPath = indexPath != null ? Path.Combine(indexPath, dbId.ToString(), ".msgindex") : null;
                }

                databaseParams.DatabaseConnectionData = pgConnectionData;
                databaseParams.PgConnectionString = pgConnectionString;
                databaseParams.IndexPath = indexPath;
                databaseParams.WarmUp = false;
            }
            return databaseParams;
        }

        public IDatabaseConnectionData GetDatabaseConnectionData(string databaseName)
        {
            return GetDatabaseItem(databaseName).DatabaseConnectionData;
        }

        public Configuration Configuration { get; set; }

        public IList<DatabaseParameters> GetDatabases()
        {
            // Entries without connection data are ignored by every lookup below.
            return Configuration.Databases.Where(x => x.DatabaseConnectionData != null).ToList();
        }

        public Guid GetDatabaseId(string databaseName)
        {
            return GetDatabaseItem(databaseName)?.Id ?? Guid.Empty;
        }

        public bool ShouldWarmUpDatabase(string database)
        {
            return GetDatabaseItem(database)?.WarmUp ?? false;
        }

        public bool ExistsDatabaseName(string database)
        {
            return GetDatabaseItem(database) != null;
        }

        public bool ContainsDatabasesDuplicates()
        {
            var databases = GetDatabases();

            // PostgreSQL duplicates compare the connection string exactly, so strings differing
            // only in case or spacing count as distinct; SQLite duplicates compare file names the
            // same exact way.
            var doubledPg = databases.Where(x => x.PgConnectionString != null).GroupBy(parameters => parameters.PgConnectionString.ConnectionString)
                                     .Any(x => x.Count() > 1);

            if (doubledPg == true)
            {
                return true;
            }

            var doubledSqlite = databases.Where(x => string.IsNullOrEmpty(x.Filename) == false).GroupBy(x => x.Filename)
                                            .Any(g => g.Count() > 1);

            if(doubledSqlite == true)
            {
                return true;
            }
            return false;
        }

        public bool ExistsDatabaseFilename(string databaseFilename)
        {
            return GetDatabases().Any(item => string.Equals(item.Filename, databaseFilename, StringComparison.InvariantCultureIgnoreCase));
        }
        public bool ExistsDatabaseId(Guid id)
        {
            // Guid.Empty never matches, so unset ids never count as existing.
            return GetDatabases().Any(database => id != Guid.Empty && database.Id == id);
        }

        public DatabaseParameters GetDatabaseItem(string databaseName)
        {
            // Names match case-insensitively; the first match wins. Callers that read a member
            // directly get NullReferenceException for an unknown name.
            return GetDatabases().FirstOrDefault(item => string.Equals(item.Name, databaseName, StringComparison.InvariantCultureIgnoreCase));
        }

        public DatabaseParameters GetDatabaseItem(Guid dbId)
        {
            return GetDatabases().FirstOrDefault(item => item.Id == dbId);
        }


        public List<IFileArchiveParameter> GetFileArchives(string databaseName)
        {
            return GetDatabaseItem(databaseName).FileArchiveFolders;
        }

        public List<string> GetDatabaseNameList()
        {
            return GetDatabases().Select(d => d.Name).ToList();
        }

        public string DefaultPath
        {
            get { return Configuration.DatabasesDefaultFolder; }
            set { Configuration.DatabasesDefaultFolder = value; }
        }

        public bool IsAutomationLoggingEnabled => Configuration.IsAutomationLoggingEnabled;

        public bool CheckChangeCreator => Configuration.CheckChangeCreator;

        public bool IsFileReadJournalingEnabled => Configuration.IsFileReadJournalingEnabled;

        public HashSet<EventKind> IgnoreUserActionsLogging => Configuration.IgnoreUserActionsLogging;

        public HashSet<AdminEventKind> IgnoreAdminActionsLogging => Configuration.IgnoreAdminActionsLogging;

        public bool EnableCSharpScriptDebug => Configuration.EnableCSharpScriptDebug;

        public string RealIpHeaderName { get; protected set; }
        public string PipeName { get; protected set; }

        public Guid NodeId { get; protected set; }
        public string LogFilePath { get; protected set; }
        public int LogFileSize { get; protected set; }

        public bool IsReadOnlyNode { get; protected set; }

        public bool UseLicenseFile { get; set; }

        public IConfigDatabaseConnector ConfigDbConnector { get; protected set; }
        public bool AreParallelChangesDisabled => Configuration.AreParallelChangesDisabled;
        public DatabaseState GetDatabaseState(string databaseName)
        {
            return GetDatabaseItem(databaseName).State;
        }

        /// <summary>
        /// Returns the id in the folder's single .pilotfa marker, or a new random id when none
        /// exists; more than one marker or a marker without a readable id throws.
        /// </summary>
        protected static async Task<Guid> ExtractIdAsync(FileArchiveRecord faRecord)
        {
            List<string> files;
            if (faRecord.IsS3)
            {
                // S3 archives list markers under faRecord.Path in the bucket; local archives must
                // already exist as folders.
                using var s3Client = S3ClientFactory.GetS3Client(faRecord.Url, faRecord.AccessKeyId, faRecord.SecretAccessKey, faRecord.Region, faRecord.IsVirtualHostedStyle);
                var fileHelper = new S3FileHelper(s3Client, faRecord.Bucket);
                files = await fileHelper.GetFilesListAsync(faRecord.Path, ".pilotfa");
            }
            else
            {
                var directory = new DirectoryInfo(faRecord.Path);
                if (!directory.Exists)
                {
                    throw new PilotServerException($"File archive folder [{faRecord.Path}] does not exist");
                }
                files = directory.GetFiles("*.pilotfa").Select(x => x.FullName).ToList();
            }
            if (files?.Count > 1)
            {
                throw new PilotServerException("File archive folder contains more than 1 marker file");
            }
            var archiveId = Guid.NewGuid();
            if (files?.Count == 1)
            {
                var id = FaMarkerInfo.ExtractFaId(files.First());
                archiveId = id == Guid.Empty ? throw new PilotServerException($"File archive marker file [{files.First()}] has improper file name format") : id;
            }
            return archiveId;
        }

        public string GetTextSearchServerUrl(string database)
        {
            // The database argument is ignored; every database shares one text search server.
            return Configuration.TextSearchServer.Url;
        }
    }
}
