/*
 * Picks SQLite or PostgreSQL implementations of the server's storage pieces from the connection
 * settings. A config of type SqliteConnectionData gets file-based classes. Any other config gets
 * Postgres classes that share a cached NpgsqlDataSource per connection string. GetPgDataSource
 * fills that cache on first use, ForgetStoragePool removes single entries, and Dispose releases
 * all of them. GetDatabaseUpdater is static and does not use the cache.
 */
using System;
using System.IO;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Welletec.Pilot.Server.Core;
using Npgsql;
using Welletec.Pilot.Common;
using Welletec.Pilot.PostgresConnector;
using Welletec.Pilot.Server.Journal.DAL;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.Server.Utils;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Server
{
    internal class ServerStorageFactory : IServerStorageFactory, IDisposable
    {
        /// <summary>
        /// Decides whether GetChangesetQueue returns ChangesetQueue or UserChangesetQueue.
        /// </summary>
        private readonly bool _areParallelChangesDisabled;
        /// <summary>
        /// Keyed by connection string. Each entry is disposed when it is removed or when the
        /// factory is disposed.
        /// </summary>
        private readonly ConcurrentDictionary<string, NpgsqlDataSource> PgDataSources = new ConcurrentDictionary<string, NpgsqlDataSource>();

        public ServerStorageFactory(bool areParallelChangesDisabled = false)
        {
            _areParallelChangesDisabled = areParallelChangesDisabled;
        }

        public static DatabaseUpdater GetDatabaseUpdater(IDatabaseConnectionData config, List<IFileArchiveParameter> fileArchives, Guid? nodeId = null, IRedisDatabaseManagerFactory redisDatabaseManagerFactory = null )
        {
            if (config is SqliteConnectionData)
                return new SqliteDatabaseUpdater(config, fileArchives);

            var version = ServerAssemblyFileVersion.Current;

            // Checked before the updater is built, so nodeId.Value in the callback below has a
            // value whenever RedisConfig is set.
            if (config.RedisConfig != null && nodeId == null)
                throw new ArgumentException("Node id must be specified");

            // The callback clears the Redis keys for this node, using the supplied factory or a
            // new RedisDatabaseManagerFactory when none was passed. With no RedisConfig it does
            // nothing.
            return new PgDatabaseUpdater(config, () =>
            {
                if (config.RedisConfig != null)
                {
                    ClearRedis(config.RedisConfig, nodeId.Value, redisDatabaseManagerFactory is null ? new RedisDatabaseManagerFactory() : redisDatabaseManagerFactory);
                }

            }, fileArchives, version, new LockDatabaseCommandFactory());
        }

        public IServerStoragePool GetStoragePool(IDatabaseConnectionData config)
        {
            var serverInheritableAccessApplier = new ServerInheritableAccessApplier();

            if (config is SqliteConnectionData)
            {
                // For SQLite the connection data is the database file name, and the journal file
                // name is derived from it.
                return new ServerStoragePool(config.ConnectionData, new JournalStorage(DatabaseSettings.GetJournalDatabaseFilename(config.ConnectionData)), serverInheritableAccessApplier, config.WriteLockTimeoutSeconds);
            }
            var dataSource = GetPgDataSource(config.ConnectionString);
            return new ServerStoragePoolPg(dataSource, serverInheritableAccessApplier, config.MaxDatabaseRequestSize, config.WriteLockTimeoutSeconds);
        }

        public IMessagesStoragePool GetMessageStoragePool(IDatabaseConnectionData config)
        {
            if (config is SqliteConnectionData)
            {
                // Built from the same derived journal file name as in GetStoragePool, alongside a
                // separate messages database file.
                var journalStorage = new JournalStorage(DatabaseSettings.GetJournalDatabaseFilename(config.ConnectionData));
                return new MessagesStoragePool(DatabaseSettings.GetMessagesDatabaseFilename(config.ConnectionData), journalStorage, config.WriteLockTimeoutSeconds);
            }
            var dataSource = GetPgDataSource(config.ConnectionString);
            return new MessagesStoragePoolPg(dataSource);
        }

        public IChangesetQueue GetChangesetQueue(IServerStoragePool storagePool, IDatabaseConnectionData config)
        {
            // storagePool and config are not used; only the flag decides.
            if (_areParallelChangesDisabled)
                return new ChangesetQueue();
            return new UserChangesetQueue();
        }

        public void ForgetStoragePool(IDatabaseConnectionData config)
        {
            // The null check keeps a null key out of TryRemove, which ConcurrentDictionary rejects
            // with an exception.
            if (config.ConnectionString != null && PgDataSources.TryRemove(config.ConnectionString, out var dataSource))
                dataSource.Dispose();
        }

        private static void ClearRedis(RedisConfig redisConfig, Guid nodeId, IRedisDatabaseManagerFactory redisDatabaseManagerFactory)
        {
            if (redisConfig == null)
                return;
            // The manager is created for this node and disposed as soon as its keys are deleted.
            using (var redis = redisDatabaseManagerFactory.Create(nodeId, redisConfig, null))
            {
                redis.DeleteKeys();
            }
        }

        private NpgsqlDataSource GetPgDataSource(string connectionString)
        {
            // On first use of a connection string, a short-lived connection is opened to load the
            // schema search path, and the data source is built with that SearchPath. Under
            // concurrent first calls, GetOrAdd may run this factory more than once but stores only
            // one result.
            return PgDataSources.GetOrAdd(connectionString, c =>
            {
                using (var connection = new NpgsqlConnection(connectionString))
                {
                    connection.Open();
                    var searchPath = new LoadSchema(connection).Load();

                    var dataSourceBuilder = new NpgsqlDataSourceBuilder(connectionString);
                    dataSourceBuilder.ConnectionStringBuilder.SearchPath = searchPath;
                    return dataSourceBuilder.Build();
                }
            });
        }

        public void Dispose()
        {
            foreach (var source in PgDataSources)
            {
                source.Value.Dispose();
            }
        }
    }
}
