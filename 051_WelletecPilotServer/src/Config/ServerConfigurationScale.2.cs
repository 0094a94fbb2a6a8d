/*
 * Builds the configuration for a clustered server node from the config database and the startup
 * parameters. The constructor reads the stored configuration, applies input limits and records the
 * version, node id and cluster id. It then fills in Redis settings, pipe name, node identity, log
 * settings and one connection description per database. Databases without a file name get a
 * Postgres description with per-database index, message-index and snapshot paths plus their own
 * Redis settings. Databases whose file can be opened exclusively get a SQLite description.
 */
using System;
using System.IO;
using Welletec.Pilot.Common;
using Welletec.Pilot.PostgresConnector;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server.Config
{
    public class ServerConfigurationScale : DatabasesConfigurationScale, IClusterInfoProvider
    {
        private readonly Guid? _nodeId;
        private readonly string _clusterId;
        public RedisConfig RedisConfig { get; private set; }
        public Version ServerVersion { get; }

        public ServerConfigurationScale(
            ServerStartupParameters param, 
            IConfigDatabaseConnector configConnector, 
            UpdateConfigDbParameters updateParams,
            Guid? nodeId = null, 
            string clusterId = null)
            : base(param.PgConnectionString, configConnector, updateParams)
        {
            // The cast requires the connector to also implement IConfigDatabaseReader.
            // Configuration has to be set here, before ApplyInputLimits and FillConfigParams read
            // it.
            Configuration = ((IConfigDatabaseReader)ConfigDbConnector).ReadConfig();
            ServerConfiguration.ApplyInputLimits(Configuration);

            ServerVersion = updateParams.Version;
            _nodeId = nodeId;
            _clusterId = clusterId;
            RealIpHeaderName = Configuration.RealIpHeaderName;
            FillConfigParams(param);
        }

        /// <summary>
        /// Creates its own connector from the Postgres connection string and passes no cluster id,
        /// so GetClusterId falls back to the config database name.
        /// </summary>
        public ServerConfigurationScale(
            ServerStartupParameters param, 
            UpdateConfigDbParameters updateParams,
            Guid? nodeId = null) 
            : this(param, new ConfigDatabaseConnector(param.PgConnectionString), updateParams, nodeId)
        {
        }

        private void FillConfigParams(ServerStartupParameters param)
        {
            RedisConfig = new RedisConfig
            {
                ConnectionString = Configuration.RedisConnectionString,
                ClusterId = GetClusterId()
            };
            Configuration.ServerParamaters = param.ServerParameters;
            IsReadOnlyNode = param.IsReadOnlyNode;
            // Without a supplied pipe name, the fixed admin pipe name is used.
            PipeName = string.IsNullOrEmpty(param.PipeName) ? "pilot_server_admin" : param.PipeName;
            // Without a supplied node id, every construction draws a fresh random id.
            NodeId = _nodeId ?? Guid.NewGuid();
            LogFilePath = param.LogFilePath;
            LogFileSize = param.LogFileSize;
            foreach (var db in Configuration.Databases)
            {
                // Postgres databases, which have no file name, are always filled. A file-based
                // database that cannot be opened exclusively is skipped and keeps its existing
                // connection data.
                if (string.IsNullOrEmpty(db.Filename) || !IsFileInUse(db.Filename))
                    db.DatabaseConnectionData = GetDbPathConfig(param.IndexPath, param.SnapshotPath, 
                        db.PgConnectionString, db.Id, Configuration.RedisConnectionString, db.Filename, db.Name, db.MaxRequestSizeBytes == 0 ? null : db.MaxRequestSizeBytes);
            }
        }

        private IDatabaseConnectionData GetDbPathConfig(string indexPath, string snapshotPath, 
            PgConnectionString pgConnectionString, Guid dbId, RedisConnectionString redisConnectionString,
            string fileName, string databaseName, long? maxRequestSize)
        {
            // With indexPath "/idx" and database id G, the paths become "/idx/G",
            // "/idx/G/.attrindex" and "/idx/G/.msgindex". An empty snapshotPath gives an empty
            // snapshot path.
            if (string.IsNullOrEmpty(fileName))
                return new PgConnectionData
                {
                    PgConnectionString = pgConnectionString,
                    RootIndexPath = Path.Combine(indexPath, dbId.ToString()),
                    IndexPath = Path.Combine(indexPath, dbId.ToString(), ".attrindex"),
                    MessageIndexPath = Path.Combine(indexPath, dbId.ToString(), ".msgindex"),
                    SnapshotPath = string.IsNullOrEmpty(snapshotPath) ? string.Empty : Path.Combine(snapshotPath, dbId.ToString()),
                    RedisConfig = new RedisConfig
                    {
                        ConnectionString = redisConnectionString,
                        DatabaseId = dbId,
                        ClusterId = GetClusterId()
                    },
                    DatabaseName = databaseName,
                    MaxDatabaseRequestSize = maxRequestSize
                };
            return new SqliteConnectionData(fileName, databaseName);
        }

        /// <summary>
        /// Opening with FileShare.None fails while any other handle holds the file. Any exception,
        /// including a missing file or denied access, is written to the console and counts as in
        /// use.
        /// </summary>
        private static bool IsFileInUse(string fileName)
        {
            FileInfo file = new FileInfo(fileName);
            try
            {
                using (file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    //Do nothing
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return true;
            }

            return false;
        }

        /// <summary>
        /// An explicit cluster id wins. Otherwise the config database name from the base class is
        /// used, so nodes sharing one config database share one cluster id.
        /// </summary>
        private string GetClusterId() => _clusterId ?? _configDbName;
    }
}
