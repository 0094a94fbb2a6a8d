/*
 * Manages the lifecycle of the server's named databases. It reads the configured list, records
 * each database's state in a state storage, and opens database instances through a pool only when
 * that state is Running or ReadOnly. Initialising a database first prepares it, retrying while the
 * lock is held elsewhere, and marks it Updating. It then queues the schema update and metadata
 * read on a per-name background queue, which sets Starting. When a Redis manager is supplied,
 * Redis events drive renames, detaches and state changes from other nodes. A lost Redis connection
 * fails the affected databases and records them so they are re-initialised when the connection
 * returns.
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
using Npgsql;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
namespace Welletec.Pilot.Server
{
    internal class DatabaseManager : IDatabaseManager, IDatabaseProvider, IStartupInitializable, IDisposable, IDatabaseListener, IRedisDatabaseChangedListener, IRedisDatabaseStateListener, IRedisConnectionListener
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(DatabaseManager));

        private readonly IDatabaseRemoveNotifier _databaseRemoveNotifier;
        private readonly IMetricsEventsInvoker _metricsEvents;
        private readonly IServerApiFactoryRegistry _serverApiFactoryRegistry;

        private readonly IDomainInfoProvider _domainInfoProvider;
        private readonly FileArchivesFactory _fileArchivesFactory;
        private readonly IDatabasesConfiguration _databasesConfiguration;
        private readonly DatabaseTaskQueue _backgroundWorker;
        private readonly IDatabaseStateStorage _databaseStateStorage;
        private readonly IDatabasePool _databasePool;
        private readonly IDatabaseListener _databaseListener;
        /// <summary>
        /// Names of databases this instance set to Failed because the Redis connection dropped.
        /// OnConnectionRestored re-initialises exactly these. SetDatabaseState removes a name, so
        /// an explicit state change is not overridden by a later restore. It is read and written
        /// only under _redisConnectionStateLocker.
        /// </summary>
        private readonly HashSet<string> _connectionLostDatabases = new HashSet<string>();
        /// <summary>
        /// Serialises Redis connection-loss and restore handling with SetDatabaseState, so the lost
        /// set and the states it records change together.
        /// </summary>
        private readonly object _redisConnectionStateLocker = new object();
        /// <summary>
        /// Both subscriptions are created in InitializeAsync only when a Redis manager exists.
        /// Otherwise they stay null, which is why Dispose uses null-conditional calls.
        /// </summary>
        private IDisposable _redisDatabaseChangedSubscription;
        private IDisposable _redisDatabaseStateSubscription;
        private readonly IRedisEventsManager _redisEventsManager;
        private readonly IRedisConnectionStateProvider _redisConnectionStateProvider;
        private readonly IServerStorageFactory _storageFactory;

        /// <summary>
        /// Convenience constructor that supplies a default DatabaseFactory and a DatabaseTaskQueue
        /// whose queues come from a factory returning a fresh TaskQueue.
        /// </summary>
        public DatabaseManager(IDatabasesConfiguration databasesConfiguration,
            IDatabaseListener databaseListener,
            IDomainInfoProvider domainProvider,
            IDatabaseRemoveNotifier databaseRemoveNotifier,
            IMetricsEventsInvoker metricsEvents,
            IServerApiFactoryRegistry serverApiFactoryRegistry,
            IServerStorageFactory serverStorageFactory,
            IRedisEventsManager redisEventsManager = null,
            INotificationClasses notificationClasses = null
            )
            : this(databasesConfiguration, databaseListener, new DatabaseFactory(), domainProvider, new DatabaseTaskQueue(() => new TaskQueue()),
                 databaseRemoveNotifier, metricsEvents, serverApiFactoryRegistry, serverStorageFactory, redisEventsManager, notificationClasses)
        {
        }

        /// <summary>
        /// Redis and notification classes are optional. With null notificationClasses, no
        /// connection-state provider is subscribed, so the connection lost and restored callbacks
        /// are not received from it.
        /// </summary>
        public DatabaseManager(IDatabasesConfiguration databasesConfiguration, IDatabaseListener databaseListener, 
            IDatabaseFactory factory, IDomainInfoProvider domainInfoProvider, DatabaseTaskQueue backgroundWorker, IDatabaseRemoveNotifier databaseRemoveNotifier,
            IMetricsEventsInvoker metricsEvents, IServerApiFactoryRegistry serverApiFactoryRegistry, IServerStorageFactory serverStorageFactory,
            IRedisEventsManager redisEventsManager = null,
            INotificationClasses notificationClasses = null
            )
        {
            _databasesConfiguration = databasesConfiguration;
            _backgroundWorker = backgroundWorker;
            _databaseStateStorage = new DatabaseStateStorage(databasesConfiguration, databaseListener, metricsEvents, redisEventsManager);
            _redisConnectionStateProvider = notificationClasses?.RedisConnectionStateProvider;
            // Registers for connection lost and restored callbacks. Dispose undoes this with
            // Unsubscribe.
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
        /// Subscribes to Redis events first, then runs InitDatabases synchronously, so the returned
        /// task is already complete. When it returns, every configured database has a state, though
        /// updates for Running ones may still be queued.
        /// </summary>
        public Task InitializeAsync()
        {
            if (_redisEventsManager != null)
            {
                // The casts pick which Subscribe overload is called, because this class implements
                // both listener interfaces.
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
        /// Reads the configuration directly, with no state check, so it answers for a database in
        /// any state. An unknown name throws PilotServerException.
        /// </summary>
        public bool GetDatabaseIsClustered(string databaseName)
        {
            var db = _databasesConfiguration.GetDatabaseItem(databaseName);
            if (db == null)
            {
                throw new PilotServerException("Database [" + databaseName + "] not found");
            }
            return db.DatabaseConnectionData.IsClustered;
        }

        public string GetDatabasePath(string databaseName)
        {
            CheckState(databaseName);
            return _databaseStateStorage.GetDatabaseConnectionData(databaseName).ConnectionData;
        }

        /// <summary>
        /// Builds a new dictionary from the storage's entries, so the caller can modify the result
        /// without touching the stored states.
        /// </summary>
        public Dictionary<string, DatabaseState> GetDatabaseStates()
        {
            var states = new Dictionary<string, DatabaseState>();
            var databaseStates = _databaseStateStorage.GetDatabaseStates();
            foreach (var databaseState in databaseStates)
            {
                states.Add(databaseState.Key, databaseState.Value);
            }
            return states;
        }

        /// <summary>
        /// The public accessor enforces CheckState. GetDatabaseCore skips that check for
        /// InitDatabase, which opens the database while it is still Starting, and for
        /// ReindexDatabase.
        /// </summary>
        public IDatabase GetDatabase(string databaseName)
        {
            CheckState(databaseName);
            return GetDatabaseCore(databaseName);
        }

        private IDatabase GetDatabaseCore(string databaseName)
        {
            // The pool hands back a pair: Item1 is the main database and Item2 the message
            // database. Both accessors pass the same dependencies.
            var databasePair = _databasePool.GetDatabase(databaseName, _domainInfoProvider, _databaseStateStorage, 
                _databaseListener, _fileArchivesFactory, _metricsEvents, _serverApiFactoryRegistry);

            return databasePair.Item1;
        }

        public IMessageDatabase GetMessageDatabase(string databaseName)
        {
            CheckState(databaseName);
            var databasePair = _databasePool.GetDatabase(databaseName, _domainInfoProvider, _databaseStateStorage, 
                _databaseListener, _fileArchivesFactory, _metricsEvents, _serverApiFactoryRegistry);

            return databasePair.Item2;
        }


        public IFileArchiveConfiguration GetFileArchiveConfiguration()
        {
            // The archives factory itself serves as the file-archive configuration.
            return _fileArchivesFactory;
        }

        public IDatabasesConfiguration GetConfiguration()
        {
            return _databasesConfiguration;
        }

        /// <summary>
        /// Gatekeeper for the public accessors. An unknown name throws PilotServerException, and
        /// any state other than Running or ReadOnly throws PilotServerOfflineException. For
        /// example, a database in Updating gives "Database [X] is unavailable. State is Updating".
        /// </summary>
        private void CheckState(string databaseName)
        {
            if (!_databaseStateStorage.Exists(databaseName))
            {
                throw new PilotServerException("Database [" + databaseName + "] not found");
            }

            var dbState = GetDatabaseState(databaseName).Value;
            switch (dbState)
            {
                case DatabaseState.Running:
                case DatabaseState.ReadOnly:
                    break;
                default:
                    throw new PilotServerOfflineException($"Database [{databaseName}] is unavailable. State is {dbState}");
            }
        }

        /// <summary>
        /// For each configured name, a Running database is initialised, and any other configured
        /// state is copied into the storage as is. An exception for one database marks it Failed
        /// with the message and does not stop the loop for the others.
        /// </summary>
        public void InitDatabases()
        {
            foreach (var databaseName in _databasesConfiguration.GetDatabaseNameList())
            {
                try
                {
                    var databaseState = _databasesConfiguration.GetDatabaseState(databaseName);
                    if (databaseState == DatabaseState.Running)
                    {
                        InitDatabase(databaseName);
                    }
                    else
                    {
                        _databaseStateStorage.SetDatabaseState(databaseName, databaseState, true);
                    }
                }
                catch (Exception e)
                {
                    Logger.Error("InitAsync database " + databaseName + " failed.", e);
                    _databaseStateStorage.SetDatabaseState(databaseName, DatabaseState.Failed, true, e.Message);
                }
                // The listener is notified for every database, whether it succeeded or failed. On
                // success the update may still be queued, so the state it sees is typically
                // Updating.
                _databaseListener.NotifyChanged(databaseName);
            }
        }

        /// <summary>
        /// A Running or ReadOnly database is suspended first, because the queued rename accepts
        /// only Running or Suspended. Only a database that was Running is initialised again under
        /// the new name. In that case the Redis rename notice is deferred until the queued start
        /// finishes. In every other case the notice is sent at once and the database is not
        /// restarted.
        /// </summary>
        public void RenameDatabase(string oldDatabaseName, string newDatabaseName)
        {
            var databaseState = GetDatabaseState(oldDatabaseName).Value;
            if (databaseState == DatabaseState.Running || databaseState == DatabaseState.ReadOnly)
            {
                SetDatabaseState(oldDatabaseName, DatabaseState.Suspended);
            }
            RenameDatabaseInternal(oldDatabaseName, newDatabaseName);
            if (databaseState == DatabaseState.Running)
            {
                InitDatabase(newDatabaseName, () => _redisEventsManager?.NotifyDatabaseRenamed(oldDatabaseName, newDatabaseName));
                return;
            }

            _redisEventsManager?.NotifyDatabaseRenamed(oldDatabaseName, newDatabaseName);
        }

        /// <summary>
        /// Stops the database, runs SQLite VACUUM on the main, messages and journal files, then
        /// starts it again. The last two paths are derived from the main file path. If any VACUUM
        /// throws, StartDatabase is not reached and the database stays stopped.
        /// </summary>
        public void CompressDatabase(string databaseName)
        {
            StopDatabase(databaseName);
            var vacuumQuery = "VACUUM";
            var connectionData = _databaseStateStorage.GetDatabaseConnectionData(databaseName);
            using (var pilotDatabaseConnection = new DatabaseConnector().Connect(connectionData.ConnectionData, false))
            using (var command = new SQLiteCommand(vacuumQuery, pilotDatabaseConnection))
            {
                command.CommandType = CommandType.Text;
                command.ExecuteNonQuery();
            }
            // The messages file lives beside the main file, and its name is derived from the main
            // path.
            var messageDatabasePath = DatabaseSettings.GetMessagesDatabaseFilename(connectionData.ConnectionData);
            using (var messagesDatabaseConnection = new DatabaseConnector().Connect(messageDatabasePath, false))
            using (var command = new SQLiteCommand(vacuumQuery, messagesDatabaseConnection))
            {
                command.CommandType = CommandType.Text;
                command.ExecuteNonQuery();
            }
            var autoIncrementDatabasePath = DatabaseSettings.GetJournalDatabaseFilename(connectionData.ConnectionData);
            using (var autoIncrementDatabaseConnection = new DatabaseConnector().Connect(autoIncrementDatabasePath, false))
            using (var command = new SQLiteCommand(vacuumQuery, autoIncrementDatabaseConnection))
            {
                command.CommandType = CommandType.Text;
                command.ExecuteNonQuery();
            }
            StartDatabase(databaseName);
        }

        /// <summary>
        /// Only Suspended and Running trigger work. Any other value merely drops the name from the
        /// lost set. Holding the Redis lock keeps a concurrent restore from re-initialising a
        /// database that is being suspended here.
        /// </summary>
        public void SetDatabaseState(string databaseName, DatabaseState state)
        {
            lock (_redisConnectionStateLocker)
            {
                if (state == DatabaseState.Suspended)
                {
                    StopDatabase(databaseName);
                }
                if (state == DatabaseState.Running)
                {
                    StartDatabase(databaseName);
                }

                // Removing the name makes this explicit change win over an automatic restart in
                // OnConnectionRestored.
                _connectionLostDatabases.Remove(databaseName);
            }
        }

        /// <summary>
        /// Returns silently while the state is InProgress. A file-based database must have its file
        /// present, and read-only attributes in its directory are cleared. A Postgres database in
        /// Updating returns without re-initialising. Any failure is logged, marks the database
        /// Failed with the message, and is rethrown.
        /// </summary>
        public void StartDatabase(string databaseName)
        {
            var state = GetDatabaseState(databaseName).Value;
            if (state == DatabaseState.InProgress)
            {
                return;
            }

            try
            {
                var connectionData = _databaseStateStorage.GetDatabaseConnectionData(databaseName);
                // Only PgConnectionData is treated as a server database. Every other connection's
                // ConnectionData is treated as a file path.
                if (!(connectionData is PgConnectionData))
                {
                    if (!File.Exists(connectionData.ConnectionData))
                    {
                        throw new PilotServerException($"The database file [{connectionData}] doesn't exist.");
                    }
                    RemoveReadOnlyFlagFromDatabaseFile(databaseName);
                }
                else if (state == DatabaseState.Updating)
                {
                    return;
                }

                InitDatabase(databaseName);
            }
            catch (Exception e)
            {
                Logger.Error("SetDatabaseLaunchedState", e);
                _databaseStateStorage.SetDatabaseState(databaseName, DatabaseState.Failed, true, e.Message);
                throw;
            }
        }
        
        /// <summary>
        /// Runs on the database's own queue, so it is ordered after pending init or update work,
        /// and the caller blocks until it finishes. It drops the pool entry and the archives,
        /// notifies, then removes the queue itself. The configuration is left untouched, unlike
        /// OnDatabaseDetached.
        /// </summary>
        private void RemoveDatabase(string databaseName)
        {
            _backgroundWorker.EnqueueAsync(databaseName, () =>
            {
                _databasePool.RemoveDatabase(databaseName);
                _fileArchivesFactory.DeleteDatabase(databaseName);
                _databaseRemoveNotifier.NotifyDatabaseRemoved(databaseName);
                _backgroundWorker.RemoveQueue(databaseName);
            }).GetAwaiter().GetResult();
        }

        /// <summary>
        /// A state outside the allowed list throws with both in the message. For example, Failed
        /// with "can not be renamed" gives "Database X is Failed and can not be renamed".
        /// </summary>
        private void CheckDatabaseState(string databaseName, DatabaseState[] allowedStates, string exceptionMessage)
        {
            var state = GetDatabaseState(databaseName).Value;
            if (!allowedStates.Contains(state))
            {
                throw new PilotServerException($"Database {databaseName} is {state} and {exceptionMessage}");
            }
        }

        /// <summary>
        /// Goes through GetDatabaseCore, so it runs without the Running or ReadOnly check.
        /// </summary>
        public void ReindexDatabase(string databaseName)
        {
            GetDatabaseCore(databaseName).ServerSearchIndexUpdater.ReindexObjects();
        }

        /// <summary>
        /// The existence checks run on the caller's thread. The state check runs inside the old
        /// name's queue, so it sees the state after pending work. With save false, as from
        /// OnDatabaseRenamed, the database is also initialised under the new name inside the queue.
        /// With save true, restarting is left to the caller.
        /// </summary>
        private void RenameDatabaseInternal(string oldDatabaseName, string newDatabaseName, bool save = true)
        {
            if (!_databaseStateStorage.Exists(oldDatabaseName))
            {
                throw new PilotServerException("Database [" + oldDatabaseName + "] does not exist");
            }
            if (_databaseStateStorage.Exists(newDatabaseName))
            {
                throw new PilotServerException("Database [" + newDatabaseName + "] already exists");
            }
            _backgroundWorker.EnqueueAsync(oldDatabaseName, () =>
            {
                CheckDatabaseState(oldDatabaseName, new[] { DatabaseState.Running, DatabaseState.Suspended }, "can not be renamed");
                _databasePool.RemoveDatabase(oldDatabaseName);
                _fileArchivesFactory.DeleteDatabase(oldDatabaseName);
                _databaseStateStorage.Rename(oldDatabaseName, newDatabaseName, save);
                if (!save)
                {
                    // InitDatabase queues its update on the new name's queue and does not wait, so
                    // this work item is not blocked by it.
                    InitDatabase(newDatabaseName);
                }

                // The old name's queue is removed last, from within its own work item.
                _backgroundWorker.RemoveQueue(oldDatabaseName);
            }).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Writes Guid.Empty as the stored database id through a storage writer. Any failure marks
        /// the database Failed and is rethrown as PilotServerException carrying only the message.
        /// </summary>
        private async Task ResetDatabaseIdSafeAsync(string databaseName)
        {
            try
            {
                var connectionData = _databaseStateStorage.GetDatabaseConnectionData(databaseName);
                using (var streamStorage = _storageFactory.GetStoragePool(connectionData))
                {
                    await streamStorage.UseWriterAsync(async writer =>
                    {
                        await writer.UpdateDatabaseIdAsync(Guid.Empty);
                    });
                }
            }
            catch (Exception ex)
            {
                _databaseStateStorage.SetDatabaseState(databaseName, DatabaseState.Failed, true, ex.Message);
                throw new PilotServerException(ex.Message);
            }
        }

        /// <summary>
        /// Disposes the background queue, then the pool, then the Redis subscriptions and the
        /// connection-state registration.
        /// </summary>
        public void Dispose()
        {
            _backgroundWorker.Dispose();
            _databasePool.Dispose();
            _redisDatabaseChangedSubscription?.Dispose();
            _redisConnectionStateProvider?.Unsubscribe(this);
            _redisDatabaseStateSubscription?.Dispose();
        }

        /// <summary>
        /// A blank or whitespace indexPath becomes null, so "  " is stored as no index path. The
        /// configuration add is awaited synchronously before InitDatabase runs.
        /// </summary>
        public void AddDatabase(string databaseName, string databaseFullPath, List<FileArchiveRecord> fileArchives, string indexPath = null)
        {
            _databasesConfiguration.AddDatabaseAsync(databaseName, databaseFullPath, fileArchives, _storageFactory, string.IsNullOrWhiteSpace(indexPath) ? null : indexPath).GetAwaiter().GetResult();
            InitDatabase(databaseName);
        }
        /// <summary>
        /// Does nothing when the file is missing or its directory is null. It clears the flag on
        /// all files in the directory, not only the database file. Failures are logged at Info and
        /// swallowed, so a start is not stopped by them.
        /// </summary>
        private void RemoveReadOnlyFlagFromDatabaseFile(string databaseName)
        {
            var connectionData = _databaseStateStorage.GetDatabaseConnectionData(databaseName);
            if (!File.Exists(connectionData.ConnectionData))
            {
                return;
            }
            var dbDir = Path.GetDirectoryName(connectionData.ConnectionData);
            if (dbDir == null)
            {
                return;
            }
            try
            {
                DirectoryHelper.RemoveReadOnlyFlagFromFilesInDirectory(dbDir);
            }
            catch (Exception e)
            {
                Logger.Info("RemoveReadOnlyFlagFromDatabaseFile", e);
            }
        }

        private void InitDatabase(string databaseName, Action afterUpdate = null)
        {
            // Preparing the database is retried with no limit while it throws a transient NpgsqlException,
            // because another node may hold the lock. Any other exception escapes before anything
            // is queued.
            var connection = _databaseStateStorage.GetDatabaseConnectionData(databaseName);
            var archives = _databasesConfiguration.GetFileArchives(databaseName);
            // The node id is null when no Redis manager is present.
            var updater = ServerStorageFactory.GetDatabaseUpdater(connection, archives, _redisEventsManager?.NodeId);
            // Updating is set only after PrepareDatabase succeeds, so the state stays unchanged
            // while the loop is still retrying.
            var locked = true;
            while (locked)
            {
                try
                {
                    updater.PrepareDatabase();
                    _databaseStateStorage.SetDatabaseState(databaseName, DatabaseState.Updating, true);
                    locked = false;
                }
                catch (NpgsqlException e) when (e.IsTransient)
                {
                    Logger.InfoFormat("Failed to lock database: {0}", databaseName);
                }
            }

            // The queued task is not observed here: InitDatabase returns as soon as the state is
            // Updating. Failures inside the work item are reported through the Failed state and
            // the log.
            _backgroundWorker.EnqueueAsync(databaseName, () =>
            { 
                // A fresh session id is created for each initialisation, and it is stored only
                // after the database info has been read.
                var id = Guid.NewGuid();
                try
                {
                    Logger.InfoFormat("UpdateDatabases: {0} is updating", databaseName);
                    updater.Update(id, int.MaxValue);
                }
                catch (Exception e)
                {
                    Logger.Error("InitDatabase", e);
                    _databaseStateStorage.SetDatabaseState(databaseName, DatabaseState.Failed, true, e.Message);
                    throw new PilotServerException(e.Message);
                }
                finally
                {
                    // The updater is disposed whether or not the update succeeds, before the
                    // database is opened.
                    updater.Dispose();
                }

                // Starting is set before the database is opened. This is why GetDatabaseCore is
                // used, since CheckState would reject Starting.
                _databaseStateStorage.SetDatabaseState(databaseName, DatabaseState.Starting, true);

                try
                {
                    var databaseInfo = GetDatabaseCore(databaseName).GetDatabaseInfoAsync().GetAwaiter().GetResult();
                    // Id, session and version are stored together from one info read, then the
                    // listener is told.
                    _databasesConfiguration.SetDatabaseId(databaseName, databaseInfo.DatabaseId);
                    _databasesConfiguration.SetSessionId(databaseName, id);
                    _databasesConfiguration.SetDatabaseVersion(databaseName, databaseInfo.DatabaseVersion);
                    _databaseListener.NotifyChanged(databaseName);
                }
                catch (Exception e)
                {
                    Logger.Error("InitDatabase", e);
                    _databaseStateStorage.SetDatabaseState(databaseName, DatabaseState.Failed, true, e.Message);
                    throw new PilotServerException(e.Message);
                }

                // Runs only when both the update and the info read succeeded. RenameDatabase uses
                // it to send the Redis rename notice.
                afterUpdate?.Invoke();
                Logger.InfoFormat("UpdateDatabases: {0} is launched", databaseName);
            });
        }

        /// <summary>
        /// A missing or zero-length file returns Guid.Empty without opening it. Otherwise the id is
        /// read through a selector over the opened connection. Any error is logged and rethrown as
        /// PilotServerException with its message.
        /// </summary>
        public static Guid GetDatabaseId(string databaseFullPath)
        {
            try
            {
                if (!File.Exists(databaseFullPath) || new FileInfo(databaseFullPath).Length == 0)
                {
                    return Guid.Empty;
                }
                using (var connection = new DatabaseConnector().Connect(databaseFullPath, false))
                using (var selector = new DatabaseIdSelector(connection.AsConnectionPool()))
                {
                    return selector.GetIdAsync().GetAwaiter().GetResult();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("GetDatabaseId", ex);
                throw new PilotServerException(ex.Message);
            }
        }

        /// <summary>
        /// Reacts only when the database is Failed or Suspended, by unloading it through
        /// RemoveDatabase. All other states are ignored.
        /// </summary>
        public void NotifyChanged(string databaseName)
        {
            var state = _databaseStateStorage.GetDatabaseState(databaseName);
            if (state.Value == DatabaseState.Failed || state.Value == DatabaseState.Suspended)
            {
                RemoveDatabase(databaseName);
            }
        }

        /// <summary>
        /// Indexing progress is ignored.
        /// </summary>
        public void NotifyIndexingStateChanged(string databaseName, ushort percent)
        {
        }

        /// <summary>
        /// Redis rename from elsewhere: renames locally without the caller-side save and
        /// initialises under the new name, then notifies listeners of the new name.
        /// </summary>
        public void OnDatabaseRenamed(string oldName, string newName)
        {
            RenameDatabaseInternal(oldName, newName, false);
            _databaseListener.NotifyChanged(newName);
        }

        /// <summary>
        /// Like RemoveDatabase, but it also deletes the configuration entry and keeps the queue for
        /// that name.
        /// </summary>
        public void OnDatabaseDetached(string dbName)
        {
            _backgroundWorker.EnqueueAsync(dbName, () =>
            {
                _databasePool.RemoveDatabase(dbName);
                _databasesConfiguration.DeleteDatabase(dbName, false);
                _fileArchivesFactory.DeleteDatabase(dbName);
                _databaseRemoveNotifier.NotifyDatabaseRemoved(dbName);
            }).GetAwaiter().GetResult();
        }

        /// <summary>
        /// When the local state is not blocking, the incoming global state is handed to storage.
        /// When the local state is blocking and the incoming one is not, the database is
        /// re-initialised here. When both are blocking, nothing happens.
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
            {
                InitDatabase(data.DatabaseName);
            }
        }

        /// <summary>
        /// Every database whose state is not blocking is marked Failed with "Redis connection lost"
        /// and recorded. Databases already in a blocking state are not recorded, so they are not
        /// restarted on restore.
        /// </summary>
        void IRedisConnectionListener.OnConnectionLost()
        {
            lock (_redisConnectionStateLocker)
            {
                var currentDatabasesStates = _databaseStateStorage.GetDatabaseStates();
                foreach (var pair in currentDatabasesStates)
                {
                    if (!DatabaseStateMachine.BlockingStates.Contains(pair.Value))
                    {
                        _connectionLostDatabases.Add(pair.Key);
                        _databaseStateStorage.SetDatabaseState(pair.Key, DatabaseState.Failed, true, "Redis connection lost");
                    }
                }
            }
        }

        void IRedisConnectionListener.OnConnectionRestored()
        {
            lock (_redisConnectionStateLocker)
            {
                // A snapshot is taken because the set is modified inside the loop. Each name is
                // removed before InitDatabase runs. If InitDatabase throws for one name, the
                // exception leaves the lock and the remaining names stay recorded.
                var connectionLostDatabases = _connectionLostDatabases.ToList();
                foreach (var dbName in connectionLostDatabases)
                {
                    if (_connectionLostDatabases.Remove(dbName))
                    {
                        InitDatabase(dbName);
                    }
                }
            }
        }
    }
}
