/*
 * Picks storage implementations by connection type. A SqliteConnectionData config yields the
 * file-based SQLite pools and updater; any other config yields the PostgreSQL variants built on a
 * shared NpgsqlDataSource. Data sources are cached per connection string in PgDataSources and live
 * until the factory is disposed. The changeset queue is chosen only by the parallel-changes flag
 * given to the constructor.
 */
using System;
using Welletec.Pilot.Core;
using Welletec.Pilot.PostgresConnector;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Journal.DAL;
using Welletec.Pilot.Server.Utils;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Npgsql;
using Welletec.Pilot.Common;
using Welletec.Pilot.RedisConnector;

namespace Welletec.Pilot.Server;

class ServerStorageFactory : IServerStorageFactory, IDisposable
{
    private readonly bool _areParallelChangesDisabled;

    private readonly ConcurrentDictionary<string, NpgsqlDataSource> PgDataSources = new();

    public ServerStorageFactory(bool areParallelChangesDisabled = false)
    {
        _areParallelChangesDisabled = areParallelChangesDisabled;
    }

    /// <summary>
    /// For PostgreSQL, a Redis config requires nodeId. The callback handed to PgDatabaseUpdater
    /// clears that node's Redis keys when invoked and does nothing when no Redis config is set.
    /// </summary>
    public static DatabaseUpdater GetDatabaseUpdater(IDatabaseConnectionData config, List<IFileArchiveParameter> fileArchives, Guid? nodeId = null)
    {
        if (config is SqliteConnectionData)
            return new SqliteDatabaseUpdater(config, fileArchives);

        var serverVersion = ServerAssemblyFileVersion.Current;
        //без указания redis можно использовать только старый локальный режим
        if (config.RedisConfig != null && !nodeId.HasValue)
            throw new ArgumentException("Node id must be specified");

        return new PgDatabaseUpdater(config,
            () =>
            {
                // nodeId has a value whenever this branch runs, because a non-null RedisConfig
                // without nodeId already threw ArgumentException above.
                if (config.RedisConfig != null)
                    ClearRedis(config.RedisConfig, nodeId.Value);
            }, fileArchives, serverVersion, new LockDatabaseCommandFactory());
    }

    /// <summary>
    /// The SQLite branch builds a new JournalStorage on the journal file derived from the
    /// connection data, plus a pool on the main file with the configured write-lock timeout. The
    /// PostgreSQL branch reuses the cached data source and passes the maximum request size.
    /// </summary>
    public IServerStoragePool GetStoragePool(IDatabaseConnectionData config)
    {
        var inheritableAccessApplier = new ServerInheritableAccessApplier();
        if (config is SqliteConnectionData)
        {
            var journalStorage = new JournalStorage(DatabaseSettings.GetJournalDatabaseFilename(config.ConnectionData));
            return new ServerStoragePool(config.ConnectionData,
                journalStorage,
                inheritableAccessApplier,
                config.WriteLockTimeoutSeconds);
        }

        return new ServerStoragePoolPg(GetPgDataSource(config.ConnectionString),
            inheritableAccessApplier, config.MaxDatabaseRequestSize);
    }
    /// <summary>
    /// As in GetStoragePool, the SQLite branch constructs its own JournalStorage, so the message
    /// pool and the storage pool hold separate journal instances.
    /// </summary>
    public IMessagesStoragePool GetMessageStoragePool(IDatabaseConnectionData config)
    {
        if (config is SqliteConnectionData)
        {
            var journalStorage = new JournalStorage(DatabaseSettings.GetJournalDatabaseFilename(config.ConnectionData));
            return new MessagesStoragePool(DatabaseSettings.GetMessagesDatabaseFilename(config.ConnectionData), journalStorage, config.WriteLockTimeoutSeconds);
        }

        return new MessagesStoragePoolPg(GetPgDataSource(config.ConnectionString));
    }

    /// <summary>
    /// Both parameters are ignored. Only the constructor flag decides between ChangesetQueue and
    /// UserChangesetQueue.
    /// </summary>
    public IChangesetQueue GetChangesetQueue(IServerStoragePool storagePool, IDatabaseConnectionData config)
    {
        if (_areParallelChangesDisabled)
            return new ChangesetQueue();

        return new UserChangesetQueue();
    }

    private static void ClearRedis(RedisConfig redisConfig, Guid nodeId)
    {
        if (redisConfig == null)
            return;
        using var manager = RedisManagerFactory.GetDatabaseManager(nodeId, redisConfig, RedisLogger.GetLogger());
        manager.DeleteKeys();
    }

    private NpgsqlDataSource GetPgDataSource(string connectionString)
    {
        // The value factory opens a short-lived connection to load the schema name and sets that
        // name as SearchPath on the builder. Every connection from the resulting data source
        // therefore resolves unqualified names in that schema.
        return PgDataSources.GetOrAdd(connectionString, _ =>
        {
            using var connection = new NpgsqlConnection(connectionString);
            connection.Open();
            var newSchemaName = new LoadSchema(connection).Load();
            var builder = new NpgsqlDataSourceBuilder(connectionString)
            {
                ConnectionStringBuilder = { SearchPath = newSchemaName }
            };
            return builder.Build();
        });
    }

    /// <summary>
    /// Disposes only the cached PostgreSQL data sources; pools returned by the other methods are
    /// not tracked here.
    /// </summary>
    public void Dispose()
    {
        foreach (var dataSource in PgDataSources)
            dataSource.Value.Dispose();
    }
}
