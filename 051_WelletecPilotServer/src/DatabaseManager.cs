/*
 * Manages the lifecycle of every configured database: a state storage holds each database's state,
 * a pool builds the live database objects, and per-name background queues run updates and
 * removals. Startup subscribes to Redis events and then walks the configured names. InitDatabase
 * prepares a database, marks it Updating, and queues the update; the queued work records its id,
 * session and version and then marks it Launched. Public accessors require Launched or
 * AdminLaunched through CheckState. Redis connection loss and restore share one lock with
 * SetDatabaseState and track the databases set Broken by a lost connection.
 */
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.PostgresConnector;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.RedisConnector.Dto;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Core.gRPC;
using Welletec.Pilot.Server.Notifications;
using Welletec.Pilot.Server.ServerNotifications;
using log4net;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    internal partial class DatabaseManager : IDatabaseManager, IDatabaseProvider, Welletec.Pilot.Server.Core.gRPC.IStartupInitializable, IDisposable, IDatabaseListener,
        IRedisDatabaseChangedListener, IRedisDatabaseStateListener, IRedisConnectionListener
    {
        private readonly IDatabaseRemoveNotifier _databaseRemoveNotifier;
        private readonly IMetricsEventsInvoker _metricsEvents;
        private readonly IServerApiFactoryRegistry _serverApiFactoryRegistry;
        private readonly IDomainInfoProvider _domainInfoProvider;
        private readonly FileArchivesFactory _fileArchivesFactory;
        /// <summary>
        /// Work is queued by database name; RemoveQueue drops a name's queue once that database is
        /// removed or renamed.
        /// </summary>
        private readonly DatabaseTaskQueue _backgroundWorker;
        private readonly IDatabasesConfiguration _databasesConfiguration;
        /// <summary>
        /// Built in the constructor from configuration, listener, metrics and Redis manager rather
        /// than injected; it is the source of truth for the state checks in this class.
        /// </summary>
        private readonly IDatabaseStateStorage _databaseStateStorage;
        private readonly IDatabasePool _databasePool;
        private readonly IDatabaseListener _databaseListener;
        private IDisposable _redisDatabaseChangedSubscription;
        private IDisposable _redisDatabaseStateSubscription;
        private readonly IRedisEventsManager _redisEventsManager;
        /// <summary>
        /// Names this manager set Broken because the Redis connection dropped; read and changed
        /// only under _redisConnectionStateLocker, and drained when the connection is restored.
        /// </summary>
        private readonly HashSet<string> _connectionLostDatabases = new();
        /// <summary>
        /// One lock for the connection-lost and connection-restored handlers and SetDatabaseState,
        /// so a manual state change and a reconnect cannot interleave over
        /// _connectionLostDatabases.
        /// </summary>
        private readonly object _redisConnectionStateLocker = new object();
        private readonly IRedisConnectionStateProvider _redisConnectionStateProvider;
        private readonly IRedisDatabaseManagerFactory _redisDatabaseManagerFactory;
        private readonly IServerStorageFactory _storageFactory;
        private static readonly ILog Logger = LogManager.GetLogger(typeof(DatabaseManager));

        /// <summary>
        /// Makes Dispose run its releases once; later calls return at once.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Constructor chosen by dependency injection. It builds a DatabaseFactory from the Redis
        /// manager factory and a background queue that creates TaskQueue instances. Redis-related
        /// arguments may be null, and every use of them below is null-conditional.
        /// </summary>
        [ActivatorUtilitiesConstructor]
        public DatabaseManager(
            IDatabasesConfiguration databasesConfiguration,
            IDatabaseListener databaseListener,
            IDomainInfoProvider domainProvider,
            IDatabaseRemoveNotifier databaseRemoveNotifier,
            IMetricsEventsInvoker metricsEvents,
            IServerApiFactoryRegistry serverApiFactoryRegistry,
            IServerStorageFactory serverStorageFactory,
            IRedisEventsManager redisEventsManager = null,
            INotificationClasses notificationClasses = null,
            IRedisDatabaseManagerFactory redisDatabaseManagerFactory = null
            ) : this(databasesConfiguration, databaseListener, new DatabaseFactory(redisDatabaseManagerFactory),
                domainProvider, new DatabaseTaskQueue(() => new TaskQueue()), databaseRemoveNotifier,
                metricsEvents, serverApiFactoryRegistry, serverStorageFactory, redisEventsManager, notificationClasses, redisDatabaseManagerFactory)
        {
        }

        /// <summary>
        /// State storage, pool and file-archive factory are created here from the configuration.
        /// The manager subscribes for Redis connection changes only when notification classes
        /// supply a state provider.
        /// </summary>
        public DatabaseManager(
            IDatabasesConfiguration databasesConfiguration,
            IDatabaseListener databaseListener,
            IDatabaseFactory factory,
            IDomainInfoProvider domainInfoProvider,
            DatabaseTaskQueue backgroundWorker,
            IDatabaseRemoveNotifier databaseRemoveNotifier,
            IMetricsEventsInvoker metricsEvents,
            IServerApiFactoryRegistry serverApiFactoryRegistry,
            IServerStorageFactory serverStorageFactory,
            IRedisEventsManager redisEventsManager = null,
            INotificationClasses notificationClasses = null,
            Welletec.Pilot.RedisConnector.IRedisDatabaseManagerFactory redisDatabaseManagerFactory = null)
        {
            _redisDatabaseManagerFactory = redisDatabaseManagerFactory;
            _databasesConfiguration = databasesConfiguration;
            _backgroundWorker = backgroundWorker;
            _databaseStateStorage = new DatabaseStateStorage(databasesConfiguration, databaseListener,
                metricsEvents, redisEventsManager);
            _redisConnectionStateProvider = notificationClasses?.RedisConnectionStateProvider;
            _redisConnectionStateProvider?.Subscribe(this);
            _storageFactory = serverStorageFactory;
            _databasePool = new DatabasePool(factory, databasesConfiguration, _storageFactory, notificationClasses);
            _fileArchivesFactory = new FileArchivesFactory(databasesConfiguration);
            _databaseListener = databaseListener;
            _domainInfoProvider = domainInfoProvider;
            _databaseRemoveNotifier = databaseRemoveNotifier;
            _metricsEvents = metricsEvents;
            _serverApiFactoryRegistry = serverApiFactoryRegistry;
            _redisEventsManager = redisEventsManager;
        }

        /// <summary>
        /// The Redis subscriptions are in place before InitDatabases runs. The returned task is
        /// already complete, since InitDatabases only queues each database's update and does not
        /// wait for it.
        /// </summary>
        public Task InitializeAsync()
        {
            if (_redisEventsManager != null)
            {
                _redisDatabaseChangedSubscription = _redisEventsManager.Subscribe((IRedisDatabaseChangedListener)this);
                _redisDatabaseStateSubscription = _redisEventsManager.Subscribe((IRedisDatabaseStateListener)this);
            }

            InitDatabases();
            return Task.CompletedTask;
        }

        public IEnumerable<string> GetDatabaseNames()
        {
            return _databaseStateStorage.GetDatabaseNames();
        }

        public IDatabaseStateValueReadOnly GetDatabaseState(string databaseName)
        {
            return _databaseStateStorage.GetDatabaseState(databaseName);
        }

        /// <summary>
        /// Reads the configuration, not the state storage, so it answers for a database in any
        /// state; an unknown name throws.
        /// </summary>
        public bool GetDatabaseIsClustered(string databaseName)
        {
            var dbConfigData = _databasesConfiguration.GetDatabaseItem(databaseName);
            if (dbConfigData == null) throw new PilotServerException("Database [" + databaseName + "] not found");
            return dbConfigData.DatabaseConnectionData.IsClustered;
        }

        /// <summary>
        /// Returns the stored connection data, a file path for file databases, and only for a live
        /// database.
        /// </summary>
        public string GetDatabasePath(string databaseName)
        {
            CheckState(databaseName);
            return _databaseStateStorage.GetDatabaseConnectionData(databaseName).ConnectionData;
        }

        /// <summary>
        /// A new dictionary is filled from the storage's states, so the caller can change the
        /// result without touching the storage.
        /// </summary>
        public Dictionary<string, DatabaseState> GetDatabaseStates()
        {
            var result = new Dictionary<string, DatabaseState>();

            var states = _databaseStateStorage.GetDatabaseStates();
            foreach (var state in states)
            {
                result.Add(state.Key, state.Value);
            }

            return result;
        }

        /// <summary>
        /// Public entry point guarded by CheckState; internal code during start-up calls
        /// GetDatabaseCore directly, because the state is then still OfflineMaintenance.
        /// </summary>
        public IDatabase GetDatabase(string databaseName)
        {
            CheckState(databaseName);
            return GetDatabaseCore(databaseName);
        }

        private IDatabase GetDatabaseCore(string databaseName)
        {
            // The pool returns a pair for the name: Item1 is the database, Item2 the message
            // database used by GetMessageDatabase.
            var database = _databasePool.GetDatabase(databaseName, _domainInfoProvider, _databaseStateStorage,
                _databaseListener, _fileArchivesFactory, _metricsEvents, _serverApiFactoryRegistry).Item1;
            return database;
        }

        public IMessageDatabase GetMessageDatabase(string databaseName)
        {
            CheckState(databaseName);

            var database = _databasePool.GetDatabase(databaseName, _domainInfoProvider, _databaseStateStorage,
                _databaseListener, _fileArchivesFactory, _metricsEvents, _serverApiFactoryRegistry).Item2;
            return database;
        }

        public IFileArchiveConfiguration GetFileArchiveConfiguration()
        {
            return _fileArchivesFactory;
        }

        public IDatabasesConfiguration GetConfiguration()
        {
            return _databasesConfiguration;
        }

        /// <summary>
        /// An unknown name gives PilotServerException; a known database in any state other than
        /// Launched or AdminLaunched gives PilotServerOfflineException, e.g. "Database [X] is
        /// unavailable. State is Updating".
        /// </summary>
        private void CheckState(string databaseName)
        {
            var exists = _databaseStateStorage.Exists(databaseName);

            if (!exists) throw new PilotServerException("Database [" + databaseName + "] not found");

            var state = GetDatabaseState(databaseName).Value;
            if (state != DatabaseState.Launched && state != DatabaseState.AdminLaunched)
                throw new PilotServerOfflineException($"Database [{databaseName}] is unavailable. State is {state}");
        }

        /// <summary>
        /// Only databases marked Launched in the configuration are initialised; others just get
        /// their stored state. A failure marks that one database Broken and the loop
        /// continues, and the listener is notified for every name.
        /// </summary>
        public void InitDatabases()
        {
            var nameList = _databasesConfiguration.GetDatabaseNameList();

            foreach (var databaseName in nameList)
            {
                try
                {
                    var state = _databasesConfiguration.GetDatabaseState(databaseName);
                    if (state == DatabaseState.Launched)
                    {
                        InitDatabase(databaseName);
                    }
                    else _databaseStateStorage.SetDatabaseState(databaseName, state, true);
                }
                catch (Exception e)
                {
                    Logger.Error("InitAsync database " + databaseName + " failed.", e);
                    _databaseStateStorage.SetDatabaseState(databaseName, DatabaseState.Broken, true, e.Message);
                }

                _databaseListener.NotifyChanged(databaseName);
            }
        }

        /// <summary>
        /// A live database is stopped before the rename. Only one that was Launched is started
        /// again under the new name; one that was AdminLaunched ends Stopped under it.
        /// </summary>
        public void RenameDatabase(string oldDatabaseName, string newDatabaseName)
        {
            var oldState = GetDatabaseState(oldDatabaseName).Value;
            if (oldState == DatabaseState.Launched || oldState == DatabaseState.AdminLaunched)
                SetDatabaseState(oldDatabaseName, DatabaseState.Stopped);
            
            // save database params for other nodes
            RenameDatabaseInternal(oldDatabaseName, newDatabaseName);

            if (oldState == DatabaseState.Launched)
            {
                // The rename is announced to other nodes from the afterUpdate callback, after the
                // update and the id, session and version writes succeed; if InitDatabase's queued
                // work fails first, no announcement is sent.
                InitDatabase(newDatabaseName, () => { _redisEventsManager?.NotifyDatabaseRenamed(oldDatabaseName, newDatabaseName);});
            }
            else
                _redisEventsManager?.NotifyDatabaseRenamed(oldDatabaseName, newDatabaseName);
        }

        /// <summary>
        /// Stops the database, runs SQLite VACUUM on the main, messages and journal files in that
        /// order, then starts it again. If any VACUUM throws, StartDatabase is not reached.
        /// </summary>
        public void CompressDatabase(string databaseName)
        {
            StopDatabase(databaseName);

            const string expression = "VACUUM";
            var dbData = _databaseStateStorage.GetDatabaseConnectionData(databaseName);
            var databaseFilename = dbData.ConnectionData;

            using (var dbConnection = new DatabaseConnector().Connect(databaseFilename))
            {
                using (var cmd = new SQLiteCommand(expression, dbConnection))
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.ExecuteNonQuery();
                }
            }

            // The messages and journal file names are derived from the main file name by
            // DatabaseSettings.
            var messagesDatabaseFilename = DatabaseSettings.GetMessagesDatabaseFilename(databaseFilename);
            using (var dbConnection = new DatabaseConnector().Connect(messagesDatabaseFilename))
            {
                using (var cmd = new SQLiteCommand(expression, dbConnection))
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.ExecuteNonQuery();
                }
            }

            var journalDatabaseFilename = DatabaseSettings.GetJournalDatabaseFilename(databaseFilename);
            using (var dbConnection = new DatabaseConnector().Connect(journalDatabaseFilename))
            {
                using (var cmd = new SQLiteCommand(expression, dbConnection))
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.ExecuteNonQuery();
                }
            }

            StartDatabase(databaseName);
        }

        /// <summary>
        /// Only Stopped and Launched trigger work here, and both run inside the Redis connection
        /// lock.
        /// </summary>
        public void SetDatabaseState(string databaseName, DatabaseState state)
        {
            lock (_redisConnectionStateLocker)
            {
                if (state == DatabaseState.Stopped)
                {
                    StopDatabase(databaseName);
                }

                if (state == DatabaseState.Launched)
                {
                    StartDatabase(databaseName);
                }

                // After a manual change the database is no longer marked as lost, so a restored
                // connection will not relaunch it. States other than Stopped and Launched only
                // clear this mark.
                _connectionLostDatabases.Remove(databaseName);
            }
        }

        /// <summary>
        /// A Resetted database is left as it is without error. Any failure sets the state to Broken
        /// with the message and rethrows to the caller.
        /// </summary>
        public void StartDatabase(string databaseName)
        {
            var oldState = GetDatabaseState(databaseName).Value;
            if (oldState == DatabaseState.Resetted) return;
            try
            {
                var config = _databaseStateStorage.GetDatabaseConnectionData(databaseName);

                // Connection data that is not PgConnectionData is treated as a file path, which
                // must exist before read-only flags are cleared.
                if (config is not PgConnectionData)
                {
                    if (!File.Exists(config.ConnectionData))
                        throw new PilotServerException($"The database file [{config}] doesn't exist.");
                    RemoveReadOnlyFlagFromDatabaseFile(databaseName);
                }
                else
                {
                    // A Postgres database already in Updating returns here, so no second
                    // InitDatabase is started for it.
                    if (oldState == DatabaseState.Updating)
                        return;
                }

                InitDatabase(databaseName);
            }
            catch (Exception e)
            {
                Logger.Error("SetDatabaseLaunchedState", e);
                _databaseStateStorage.SetDatabaseState(databaseName, DatabaseState.Broken, true, e.Message);
                throw;
            }
        }

        /// <summary>
        /// Queued on the database's own queue; the queue itself is removed as the last step of that
        /// work, after the removal notice is sent.
        /// </summary>
        private void RemoveDatabase(string databaseName)
        {
            _backgroundWorker.EnqueueAsync(databaseName, () =>
            {
                _databasePool.RemoveDatabase(databaseName);
                _fileArchivesFactory.DeleteDatabase(databaseName);
                _databaseRemoveNotifier.NotifyDatabaseRemoved(databaseName);
                _backgroundWorker.RemoveQueue(databaseName);
            }).GetAwaiter().GetResult(); // block until finished
        }

        /// <summary>
        /// Throws with the caller's reason appended, e.g. "Database X is Broken and can not be
        /// renamed".
        /// </summary>
        private void CheckDatabaseState(string databaseName, DatabaseState[] allowedStates, string exceptionMessage)
        {
            var state = GetDatabaseState(databaseName).Value;
            if (!allowedStates.Contains(state))
                throw new PilotServerException($"Database {databaseName} is {state} and {exceptionMessage}");
        }

        /// <summary>
        /// Uses GetDatabaseCore, so no CheckState is made before reindexing.
        /// </summary>
        public void ReindexDatabase(string databaseName)
        {
            var database = GetDatabaseCore(databaseName);
            database.ServerSearchIndexUpdater.ReindexObjects();
        }

        /// <summary>
        /// Existence is checked on the caller's thread; the state check and the rename run on the
        /// old name's queue. With save false, as used for renames coming from Redis, the new name
        /// is initialised here; with save true, RenameDatabase starts it itself.
        /// </summary>
        private void RenameDatabaseInternal(string oldDatabaseName, string newDatabaseName, bool save = true)
        {
            if (!_databaseStateStorage.Exists(oldDatabaseName))
                throw new PilotServerException("Database [" + oldDatabaseName + "] does not exist");
            if (_databaseStateStorage.Exists(newDatabaseName))
                throw new PilotServerException("Database [" + newDatabaseName + "] already exists");

            _backgroundWorker.EnqueueAsync(oldDatabaseName, () =>
            {
                // Checked inside the queued work, so the state seen is the one left by work queued
                // earlier for this name.
                CheckDatabaseState(oldDatabaseName, new[] { DatabaseState.Launched, DatabaseState.Stopped }, "can not be renamed");

                //remove database with old name from pool
                _databasePool.RemoveDatabase(oldDatabaseName);
                _fileArchivesFactory.DeleteDatabase(oldDatabaseName);

                _databaseStateStorage.Rename(oldDatabaseName, newDatabaseName, save);
                if (!save)
                    InitDatabase(newDatabaseName);

                // The old name's queue is dropped from inside its own work, after the storage
                // already holds the new name.
                _backgroundWorker.RemoveQueue(oldDatabaseName);
            }).GetAwaiter().GetResult(); // block until finished
        }

        /// <summary>
        /// Writes an empty Guid as the database id through a writer from a storage pool that the
        /// using block disposes.
        /// </summary>
        private async Task ResetDatabaseIdSafeAsync(string databaseName)
        {
            try
            {
                var config = _databaseStateStorage.GetDatabaseConnectionData(databaseName);
                using (var serverStorage = _storageFactory.GetStoragePool(config))
                {
                    await serverStorage.UseWriterAsync(async writer =>
                    {
                        await writer.UpdateDatabaseIdAsync(Guid.Empty);
                    });
                }
            }
            catch (Exception ex)
            {
                // On failure the database becomes Broken and only the message is kept in the
                // rethrown exception.
                _databaseStateStorage.SetDatabaseState(databaseName, DatabaseState.Broken, true, ex.Message);
                throw new PilotServerException(ex.Message);
            }
        }

        /// <summary>
        /// Runs the reset on the database's queue and completes when that queued work completes,
        /// carrying its exception.
        /// </summary>
        public async Task ResetDatabaseIdAsync(string databaseName)
        {
            await _backgroundWorker.EnqueueAsync(databaseName, async () => { await ResetDatabaseIdSafeAsync(databaseName); });
        }

        /// <summary>
        /// The background queue is disposed first, then the pool, then the Redis subscriptions.
        /// </summary>
        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;

            _backgroundWorker.Dispose();
            _databasePool.Dispose();
            _redisDatabaseChangedSubscription?.Dispose();
            if (_redisConnectionStateProvider != null) _redisConnectionStateProvider.Unsubscribe(this);
            _redisDatabaseStateSubscription?.Dispose();
        }

        /// <summary>
        /// Blocks until the configuration has the database, with a blank index path stored as null,
        /// then starts it and announces it to other nodes. The announcement carries the index path
        /// as given and is sent once the update is queued, not once it finishes.
        /// </summary>
        public void AddDatabase(string databaseName, string databaseFullPath, List<FileArchiveRecord> fileArchives,
            string indexPath = null)
        {
            _databasesConfiguration.AddDatabaseAsync(databaseName, databaseFullPath, fileArchives, _storageFactory,
                    string.IsNullOrWhiteSpace(indexPath) ? null : indexPath)
                .GetAwaiter()
                .GetResult();

            InitDatabase(databaseName);

            _redisEventsManager?.NotifyDatabaseAdded(databaseName, databaseFullPath, fileArchives, indexPath);
        }

        /// <summary>
        /// Clears read-only flags on all files in the database file's folder. A missing file or no
        /// folder returns without change; a failure is logged at info level and ignored.
        /// </summary>
        private void RemoveReadOnlyFlagFromDatabaseFile(string databaseName)
        {
            var dbData = _databaseStateStorage.GetDatabaseConnectionData(databaseName);
            if (!File.Exists(dbData.ConnectionData)) return;
            var folder = Path.GetDirectoryName(dbData.ConnectionData);
            if (folder == null) return;
            try
            {
                DirectoryHelper.RemoveReadOnlyFlagFromFilesInDirectory(folder);
            }
            catch (Exception ex)
            {
                Logger.Info(nameof(RemoveReadOnlyFlagFromDatabaseFile), ex);
            }
        }

        /// <summary>
        /// afterUpdate runs on the background queue after a successful update and the info writes,
        /// before the state is moved to Launched.
        /// </summary>
        private void InitDatabase(string databaseName, Action afterUpdate = null)
        {
            var config = _databaseStateStorage.GetDatabaseConnectionData(databaseName);
            var archives = _databasesConfiguration.GetFileArchives(databaseName);

            // The updater is given this node's Redis id, or null when Redis is off.
            var updater = ServerStorageFactory.GetDatabaseUpdater(config, archives, _redisEventsManager?.NodeId,
                _redisDatabaseManagerFactory);

            // A transient NpgsqlException is taken as a failed lock and PrepareDatabase is retried
            // until it succeeds. Any other exception leaves the loop and reaches the caller before
            // the state becomes Updating.
            var lockError = true;
            while (lockError)
            {
                try
                {
                    updater.PrepareDatabase();
                    // Updating is set only after PrepareDatabase succeeds, so a failed lock
                    // attempt leaves the previous state.
                    _databaseStateStorage.SetDatabaseState(databaseName, DatabaseState.Updating, true);
                    lockError = false;
                }
                catch (NpgsqlException e) when (e.IsTransient)
                {
                    Logger.InfoFormat("Failed to lock database: {0}", databaseName);
                }
            }
            // The update runs on this database's own queue and the returned task is not awaited.
            // InitDatabase therefore returns once the work is queued, and callers see a failure
            // only through the Broken state set inside.
            _backgroundWorker.EnqueueAsync(databaseName, () =>
            {
                // A fresh session id for each initialisation; it is written to the configuration
                // only after the database info is read.
                var sessionId = Guid.NewGuid();
                try
                {
                    try
                    {

                        Logger.InfoFormat("UpdateDatabases: {0} is updating", databaseName);
                        updater.Update(sessionId);
                    }
                    catch (Exception e)
                    {
                        Logger.Error(nameof(InitDatabase), e);
                        _databaseStateStorage.SetDatabaseState(databaseName, DatabaseState.Broken, true,
                            e.Message);
                        throw new PilotServerException(e.Message);
                    }
                }
                finally
                {
                    // The updater is disposed whether the update succeeds or fails. On failure the
                    // exception leaves before ForgetStoragePool and the later state changes.
                    updater.Dispose();
                }

                // The update may have renamed the schema that a pool built before it searches.
                _storageFactory.ForgetStoragePool(config);

                // OfflineMaintenance covers the time while the database object is built and its
                // info read, so CheckState still rejects callers.
                _databaseStateStorage.SetDatabaseState(databaseName, DatabaseState.OfflineMaintenance, true);

                try
                {
                    // For Postgres the id is read straight from storage and saved before the
                    // database object is built; it is saved again below from the database info.
                    if (config is PgConnectionData)
                        _databasesConfiguration.SetDatabaseId(databaseName, ReadDatabaseId(config));

                    var database = GetDatabaseCore(databaseName);
                    
                    var dbInfo = database.GetDatabaseInfoAsync().GetAwaiter().GetResult();
                    _databasesConfiguration.SetDatabaseId(databaseName, dbInfo.DatabaseId);
                    _databasesConfiguration.SetSessionId(databaseName, sessionId);
                    _databasesConfiguration.SetDatabaseVersion(databaseName, dbInfo.DatabaseVersion);
                    _databaseListener.NotifyChanged(databaseName);
                }
                catch (Exception e)
                {
                    Logger.Error(nameof(InitDatabase), e);
                    _databaseStateStorage.SetDatabaseState(databaseName, DatabaseState.Broken, true, e.Message);
                    throw new PilotServerException(e.Message);
                }

                afterUpdate?.Invoke();
                // A rebuild of the search indexes started by GetDatabaseCore moves the database to
                // Launched when it ends.
                if (_databaseStateStorage.GetDatabaseState(databaseName).Value != DatabaseState.Indexing)
                    _databaseStateStorage.SetDatabaseState(databaseName, DatabaseState.Launched, true);
                // The launched message is logged even when the state was left as Indexing.
                Logger.InfoFormat("UpdateDatabases: {0} is launched", databaseName);
            });
        }

        /// <summary>
        /// Reads the id synchronously and disposes the storage pool it opened.
        /// </summary>
        private Guid ReadDatabaseId(IDatabaseConnectionData config)
        {
            using (var serverStorage = _storageFactory.GetStoragePool(config))
            {
                return serverStorage.Reader.GetDatabaseIdAsync().GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Any failure reading the id from the file is logged and rethrown as PilotServerException
        /// carrying only the message.
        /// </summary>
        public static Guid GetDatabaseId(string databaseFullPath)
        {
            try
            {
                return DatabaseIdSelector.ReadFromFile(databaseFullPath);
            }
            catch (Exception ex)
            {
                Logger.Error(nameof(GetDatabaseId), ex);
                throw new PilotServerException(ex.Message);
            }
        }

        /// <summary>
        /// A database that went Stopped or Broken is removed from the pool and its archives.
        /// The call blocks until the queued removal finishes.
        /// </summary>
        public void NotifyChanged(string databaseName)
        {
            var state = _databaseStateStorage.GetDatabaseState(databaseName);
            if (state.Value == DatabaseState.Broken || state.Value == DatabaseState.Stopped)
                RemoveDatabase(databaseName);
        }

        public void NotifyIndexingStateChanged(string databaseName, ushort percent)
        {
        }

        /// <summary>
        /// A rename from another node: the storage is renamed without saving and the new name is
        /// initialised here before local listeners are told.
        /// </summary>
        public void OnDatabaseRenamed(string oldName, string newName)
        {
            RenameDatabaseInternal(oldName, newName, false);
            _databaseListener.NotifyChanged(newName);
        }

        /// <summary>
        /// Blocks until the detach work on the database's queue ends. Unlike RemoveDatabase, it
        /// also deletes the configuration entry and does not drop the name's queue.
        /// </summary>
        public void OnDatabaseDetached(string dbName)
        {
            _backgroundWorker.EnqueueAsync(dbName, () =>
            {
                _databasePool.RemoveDatabase(dbName);

                // В сценарии "Смена сервера": копирование базы -> смена id -> запуск сервера без детача.
                // Данные об архивах базы, по имени которой была синхронизация, надо сохранить.
                _databasesConfiguration.DeleteDatabase(dbName, false);

                _fileArchivesFactory.DeleteDatabase(dbName);
                _databaseRemoveNotifier.NotifyDatabaseRemoved(dbName);
            }).GetAwaiter().GetResult();
        }

        /// <summary>
        /// A database added on another node: the false argument tells AddDatabaseAsync to treat
        /// this as a remote addition, and no Redis notice is sent back.
        /// </summary>
        public void OnDatabaseAdded(string dbName, string connectionData, List<FileArchiveRecord> fileArchives,
            string indexPath)
        {
            _databasesConfiguration.AddDatabaseAsync(dbName, connectionData, fileArchives, _storageFactory,
                    string.IsNullOrWhiteSpace(indexPath) ? null : indexPath, false)
                .GetAwaiter()
                .GetResult();

            InitDatabase(dbName);
        }

        /// <summary>
        /// If the local state is not blocking, the remote state is applied to the storage. If the
        /// local state is blocking but the remote one is not, the database is initialised again
        /// here. When both are blocking nothing happens.
        /// </summary>
        public void OnDatabaseStateChanged(RedisDatabaseStateData data)
        {
            var state = _databaseStateStorage.GetDatabaseState(data.DatabaseName);

            if (!DatabaseStateMachine.BlockingStates.Contains(state.Value))
            {
                _databaseStateStorage.OnGlobalDatabaseStateChanged(data);
                return;
            }

            if (!DatabaseStateMachine.BlockingStates.Contains(data.State))
                InitDatabase(data.DatabaseName);
        }

        /// <summary>
        /// Only databases in a non-blocking state are set Broken and remembered; those already
        /// blocking keep their state and are not relaunched on restore.
        /// </summary>
        void IRedisConnectionListener.OnConnectionLost()
        {
            lock (_redisConnectionStateLocker)
            {
                var states = _databaseStateStorage.GetDatabaseStates();
                foreach (var state in states)
                {
                    if (!DatabaseStateMachine.BlockingStates.Contains(state.Value))
                    {
                        _connectionLostDatabases.Add(state.Key);
                        _databaseStateStorage.SetDatabaseState(state.Key, DatabaseState.Broken, true,
                            "Redis connection lost");
                    }
                }
            }
        }

        /// <summary>
        /// Iterates a copy because entries are removed during the loop; a name cleared meanwhile by
        /// SetDatabaseState is not relaunched.
        /// </summary>
        void IRedisConnectionListener.OnConnectionRestored()
        {
            lock (_redisConnectionStateLocker)
            {
                var stateList = _connectionLostDatabases.ToList();
                foreach (var databaseName in stateList)
                {
                    if (_connectionLostDatabases.Remove(databaseName))
                        InitDatabase(databaseName);
                }
            }
        }
    }
}
