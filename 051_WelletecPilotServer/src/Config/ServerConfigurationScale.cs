/*
 * Builds the server's runtime configuration from the configuration database and the startup
 * parameters. The constructor reads the stored configuration, applies input limits and records
 * node and cluster identity. FillConfigParams then fills Redis, pipe, node and log settings and
 * gives each database its connection data: PgConnectionData with per-database index and snapshot
 * paths, or SqliteConnectionData when a file name is set. SetDatabaseId rebuilds that data when a
 * Postgres database's actual id differs from the configured one.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.PostgresConnector;
using Welletec.Pilot.Server.Core;
using System;
using System.IO;
using log4net;
namespace Welletec.Pilot.Server.Config
{
    public class ServerConfigurationScale : DatabasesConfigurationScale, IClusterInfoProvider
    {
        private readonly Guid? _nodeId;
        private readonly string _clusterId;
        private string _indexPath;
        private string _snapshotPath;
        private static readonly ILog ScaleLogger = LogManager.GetLogger(typeof(ServerConfigurationScale));

        public ServerConfigurationScale(ServerStartupParameters param, IConfigDatabaseConnector configConnector, UpdateConfigDbParameters updateParams, Guid? nodeId = null, string clusterId = null) 
            : base (param.PgConnectionString, configConnector, updateParams)
        {
            Configuration = ConfigDbConnector.ReadConfig();
            ServerConfiguration.ApplyInputLimits(Configuration);
            ServerVersion = updateParams.Version;
            // _nodeId and _clusterId must be set before FillConfigParams, which reads them for
            // NodeId and GetClusterId.
            _nodeId = nodeId;
            _clusterId = clusterId;
            RealIpHeaderName = Configuration.RealIpHeaderName;
            FillConfigParams(param);
        }

        /// <summary>
        /// Builds its own config connector from the Postgres connection string and passes no
        /// cluster id, so the cluster id comes from _configDbName.
        /// </summary>
        public ServerConfigurationScale(ServerStartupParameters param, UpdateConfigDbParameters updateParams, Guid? nodeId = null) : this(param, new ConfigDatabaseConnector(param.PgConnectionString), updateParams, nodeId)
        {
        }

        public RedisConfig RedisConfig { get; private set; }
        public Version ServerVersion { get; }

        private void FillConfigParams(ServerStartupParameters param)
        {
            RedisConfig = new RedisConfig() { ConnectionString = Configuration.RedisConnectionString, ClusterId = GetClusterId() };
            _indexPath = param.IndexPath;
            _snapshotPath = param.SnapshotPath;
            IsReadOnlyNode = param.IsReadOnlyNode;
            Configuration.ServerParamaters = param.ServerParameters;
            // Defaults apply here: the pipe name is pilot_server_admin when none is given, and
            // NodeId is a fresh random Guid when the caller passes none.
            PipeName = string.IsNullOrEmpty(param.PipeName) ? "pilot_server_admin" : param.PipeName;
            NodeId = _nodeId ?? Guid.NewGuid();
            LogFilePath = param.LogFilePath;
            LogFileSize = param.LogFileSize;

            foreach (var db in Configuration.Databases)
            {
                // A database whose file cannot be opened exclusively is skipped and keeps whatever
                // DatabaseConnectionData it already had.
                if (!string.IsNullOrEmpty(db.Filename) && IsFileInUse(db.Filename))
                {
                    continue;
                }

                db.DatabaseConnectionData = GetDbPathConfig(db, db.Id);
            }
        }

        public override void SetDatabaseId(string databaseName, Guid id)
        {
            var db = GetDatabaseItem(databaseName);
            // Only Postgres databases are re-pointed, because their index paths and Redis database
            // id are built from the id. With configured id A and actual id B, the paths move under
            // indexPath/B.
            if (db != null && db.Id != id && db.DatabaseConnectionData is PgConnectionData)
            {
                ScaleLogger.Warn($"Database {databaseName} is configured with id {db.Id}, but the database id is {id}. Using the database id.");
                db.DatabaseConnectionData = GetDbPathConfig(db, id);
            }
            base.SetDatabaseId(databaseName, id);
        }

        private IDatabaseConnectionData GetDbPathConfig(DatabaseParameters db, Guid dbId)
        {
            // A configured size of 0 means no limit and becomes null.
            var maxRequestSize = db.MaxRequestSizeBytes != 0
                ? db.MaxRequestSizeBytes
                : (long?)null;
            return GetDbPathConfig(_indexPath, _snapshotPath, db.PgConnectionString, dbId, Configuration.RedisConnectionString, db.Filename, db.Name, maxRequestSize);
        }

        private IDatabaseConnectionData GetDbPathConfig(string indexPath, string snapshotPath, PgConnectionString pgConnectionString,
            Guid dbId, RedisConnectionString redisConnectionString, string fileName, string databaseName, long? maxRequestSize)
        {
            // An empty file name selects Postgres. For index path idx and id G, Path.Combine gives
            // root idx/G, attribute index idx/G/.attrindex and message index idx/G/.msgindex. The
            // snapshot path stays empty when none is configured.
            if (string.IsNullOrEmpty(fileName))
                return new PgConnectionData()
                {
                    PgConnectionString = pgConnectionString,
                    RootIndexPath = Path.Combine(indexPath, dbId.ToString()),
                    IndexPath = Path.Combine(indexPath, dbId.ToString(), ".attrindex"),
                    MessageIndexPath = Path.Combine(indexPath, dbId.ToString(), ".msgindex"),
                    SnapshotPath = string.IsNullOrEmpty(snapshotPath) ? string.Empty : Path.Combine(snapshotPath, dbId.ToString()),
                    RedisConfig = new RedisConfig() { ConnectionString = redisConnectionString, DatabaseId = dbId, ClusterId = GetClusterId() },
                    DatabaseName = databaseName,
                    MaxDatabaseRequestSize = maxRequestSize
                };
            return new SqliteConnectionData(fileName, databaseName);
        }

        private static bool IsFileInUse(string fileName)
        {
            var fileInfo = new FileInfo(fileName);
            try
            {
                // Opening with FileShare.None fails when another handle holds the file. Any
                // exception, including a missing file, counts as in use.
                using (fileInfo.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                { }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Falls back to _configDbName from the base class when no cluster id was given.
        /// </summary>
        private string GetClusterId() => _clusterId ?? _configDbName;
    }
}
