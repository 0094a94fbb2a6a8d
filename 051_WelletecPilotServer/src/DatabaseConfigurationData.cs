/*
 * Holds the server's loaded Configuration and answers queries about the databases it lists: lookup
 * by name or id, existence checks, duplicate detection, and passthrough settings. Every lookup
 * goes through GetDatabases, which skips entries without connection data, so such entries are
 * invisible to all queries. GetDatabaseParams builds a DatabaseParameters from a raw connection
 * value, treating a rooted path as a SQLite file and anything else as a Postgres connection
 * string. ExtractIdAsync determines a file archive's id from its marker file on local disk or S3.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.FileArchives;
using Welletec.Pilot.PostgresConnector;

namespace Welletec.Pilot.Server
{
    public abstract partial class DatabaseConfigurationData : IDatabaseConfigurationData
    {
        /// <summary>
        /// For Postgres it opens a storage pool to read the database id and disposes it before
        /// returning; the call blocks until that read finishes.
        /// </summary>
        protected DatabaseParameters GetDatabaseParams(string connectionData, string name, 
            IServerStorageFactory storageFactory,
            string indexPath = null)
        {
            var databaseParams = new DatabaseParameters();
            // A rooted path such as a full file path selects SQLite; a relative value is taken as
            // a Postgres connection string.
            if (Path.IsPathRooted(connectionData))
            {
                // SQLITE
                databaseParams.DatabaseConnectionData = new SqliteConnectionData(connectionData, name);
                databaseParams.Filename = connectionData;
            }
            else
            {
                // POSTGRES
                var pgConnectionString = new Core.PgConnectionString()
                {
                    ConnectionString = connectionData
                };
                
                var pgConnectionData = new PgConnectionData()
                {
                    PgConnectionString = pgConnectionString
                };
                databaseParams.DatabaseConnectionData = pgConnectionData;

                using (var storagePool = storageFactory.GetStoragePool(databaseParams.DatabaseConnectionData))
                {
                    var databaseId = storagePool.Reader.GetDatabaseIdAsync().GetAwaiter().GetResult();
                    // Index folders live under a per-database subfolder: indexPath "/idx" and id G
                    // give "/idx/G", "/idx/G/.attrindex" and "/idx/G/.msgindex"; a null indexPath
                    // leaves all three null.
                    pgConnectionData.RootIndexPath = indexPath != null ? (Path.Combine(indexPath, databaseId.ToString())) : null;
                    pgConnectionData.IndexPath = indexPath != null ? (Path.Combine(indexPath, databaseId.ToString(), ".attrindex")) : null;
                    pgConnectionData.MessageIndexPath = indexPath != null ? (Path.Combine(indexPath, databaseId.ToString(), ".msgindex")) : null;
                }
                

                databaseParams.DatabaseConnectionData = pgConnectionData;
                databaseParams.PgConnectionString = pgConnectionString;
                databaseParams.IndexPath = indexPath;
                databaseParams.WarmUp = false;
            }

            return databaseParams;
        }

        /// <summary>
        /// The name must be configured: an unknown name makes GetDatabaseItem return null and the
        /// property access throws NullReferenceException.
        /// </summary>
        public IDatabaseConnectionData GetDatabaseConnectionData(string databaseName)
        {
            var databaseItem = GetDatabaseItem(databaseName);
            return databaseItem.DatabaseConnectionData;
        }

        public Configuration Configuration { get; set; }

        public IList<DatabaseParameters> GetDatabases()
        {
            // Builds a new list on each call, so callers may modify it without affecting
            // Configuration.
            return Configuration.Databases.Where(x => x.DatabaseConnectionData != null).ToList();
        }

        public Guid GetDatabaseId(string databaseName)
        {
            var databaseItem = GetDatabaseItem(databaseName);
            // Returns Guid.Empty when no database has that name.
            return databaseItem?.Id ?? Guid.Empty;
        }

        public bool ShouldWarmUpDatabase(string database)
        {
            var databaseItem = GetDatabaseItem(database);
            return databaseItem?.WarmUp ?? false;
        }

        public bool ExistsDatabaseName(string database)
        {
            var databaseItem = GetDatabaseItem(database);
            return databaseItem!= null;
        }

        public bool ContainsDatabasesDuplicates()
        {
            var databasesList = GetDatabases();

            // Postgres entries are compared by exact, case-sensitive connection string, so strings
            // that differ only in letter case or parameter order do not count as duplicates.
            var pgConnectionStringDuplicates = databasesList
                .Where(x => x.PgConnectionString != null)
                .GroupBy(parameters => parameters.PgConnectionString.ConnectionString)
                .Any(x => x.Count() > 1);
            if (pgConnectionStringDuplicates)
                return true;

            // Entries without a filename, such as Postgres ones, are excluded before grouping
            // SQLite files.
            var sqliteFilenameDuplicates = databasesList
                .Where(x => !string.IsNullOrEmpty(x.Filename))
                .GroupBy(x => x.Filename)
                .Any(g => g.Count() > 1);
            if (sqliteFilenameDuplicates)
                return true;

            return false;
        }

        public bool ExistsDatabaseFilename(string databaseFilename)
        {
            // Unlike the duplicate check, filenames here match case-insensitively.
            return GetDatabases().Any(item => string.Equals(item.Filename, databaseFilename, StringComparison.InvariantCultureIgnoreCase));
        }

        public bool ExistsDatabaseId(Guid id)
        {
            // Guid.Empty never matches, even if an entry carries an empty id.
            return GetDatabases().Any(database => id != Guid.Empty && database.Id == id);
        }

        public DatabaseParameters GetDatabaseItem(string databaseName)
        {
            // Names match case-insensitively, and the first match wins if several share a name.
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

        public List<string> GetDatabaseNameList() => GetDatabases().Select(d => d.Name).ToList();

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

        public bool UseLicenseFile { get; set; }

        public IConfigDatabaseConnector ConfigDbConnector { get; protected set; }

        public bool AreParallelChangesDisabled => Configuration.AreParallelChangesDisabled;

        public DatabaseState GetDatabaseState(string databaseName)
        {
            return GetDatabaseItem(databaseName).State;
        }

        /// <summary>
        /// Looks for files ending in .pilotfa in the archive folder; more than one marker, or a
        /// marker whose name yields Guid.Empty, throws, one valid marker supplies the id, and no
        /// marker gives a freshly generated id.
        /// </summary>
        protected static async System.Threading.Tasks.Task<Guid> ExtractIdAsync(FileArchiveRecord faRecord)
        {
            List<string> markerFiles;
            if (faRecord.IsS3)
            {
                using var s3Client = S3ClientFactory.GetS3Client(faRecord.Url, faRecord.AccessKeyId, faRecord.SecretAccessKey, faRecord.Region, faRecord.IsVirtualHostedStyle);
                var fileHelper = new S3FileHelper(s3Client, faRecord.Bucket);
                markerFiles = await fileHelper.GetFilesListAsync(faRecord.Path, ".pilotfa");
            }
            else
            {
                var faFolderInfo = new DirectoryInfo(faRecord.Path);
                // A local archive folder must already exist; an S3 prefix has no such check.
                if (!faFolderInfo.Exists)
                    throw new PilotServerException($"File archive folder [{faRecord.Path}] does not exist");

                var faMarkers = faFolderInfo.GetFiles("*.pilotfa");
                markerFiles = faMarkers.Select(x => x.FullName).ToList();
            }

            // A null list compares false in both checks, so it falls through to the new id.
            if (markerFiles?.Count > 1)
                throw new PilotServerException("File archive folder contains more than 1 marker file");

            var faId = Guid.NewGuid();
            if (markerFiles?.Count == 1)
            {
                var faMarkerId = Common.Utils.FaMarkerInfo.ExtractFaId(markerFiles[0]);
                if (faMarkerId != Guid.Empty)
                    return faMarkerId;

                throw new PilotServerException($"File archive marker file [{markerFiles[0]}] has improper file name format");
            }

            return faId;
        }

        /// <summary>
        /// The database argument is not used; every database gets the same text search server URL.
        /// </summary>
        public string GetTextSearchServerUrl(string database)
        {
            var server = Configuration.TextSearchServer;
            return server.Url;
        }
    }
}
