/*
 * Builds each database and its message database on first request, keeps them under a
 * case-insensitive name, and disposes them on removal or when the pool is disposed. GetDatabase
 * wires one storage pool and one memory caching layer into the database, the search index updater
 * and the message database, so they share one reader. Each name has its own lock object, so
 * building one database does not block requests for another, and two callers for the same name
 * build it only once. Components created along the way are stored with the entry so
 * DisposeDatabase can release them after the two databases.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using Welletec.Pilot.Server.Api;
using Welletec.Pilot.Server.Automation;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Notifications;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.Search;
using Welletec.Pilot.Server.Utils;
using Welletec.Pilot.ServerExtensions.SDK;
using log4net;

namespace Welletec.Pilot.Server
{
    class DatabasePool : IDatabasePool
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(DatabasePool));

        private readonly IDatabaseFactory _factory;
        private readonly IDatabasesConfiguration _databasesConfiguration;
        private readonly IServerStorageFactory _serverStorageFactory;
        private readonly INotificationClasses _notificationClasses;
        private readonly IndexFactory _indexFactory;

        /// <summary>
        /// Each entry holds the database, its message database, and the extra components to dispose
        /// with them. Keys compare case-insensitively, so "Main" and "main" are one entry.
        /// </summary>
        private readonly ConcurrentDictionary<string, (IDisposableDatabase, IMessageDatabase, IEnumerable<IDisposable>)> _databases
            = new ConcurrentDictionary<string, (IDisposableDatabase, IMessageDatabase, IEnumerable<IDisposable>)>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// Maps each database name to a lock object and is guarded by locking the dictionary itself
        /// in AcquireLock. Entries stay after RemoveDatabase, so a name keeps mapping to the same
        /// lock.
        /// </summary>
        private readonly Dictionary<string, object> _databaseLockers = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);

        public DatabasePool(IDatabaseFactory factory,
            IDatabasesConfiguration databasesConfiguration, 
            IServerStorageFactory serverStorageFactory,
            INotificationClasses notificationClasses)
        {
            _factory = factory;
            _databasesConfiguration = databasesConfiguration;
            _serverStorageFactory = serverStorageFactory;
            _notificationClasses = notificationClasses;
            _indexFactory = new IndexFactory();
        }

        public (IDatabase, IMessageDatabase) GetDatabase(string databaseName, IDomainInfoProvider domainInfoProvider, IDatabaseStateProvider stateProvider,
            IDatabaseListener databaseListener, IFileArchiveConfiguration faConfig, IMetricsEventsInvoker metricsEvents, IServerApiFactoryRegistry serverApiFactoryRegistry)
        {
            // Holding the per-name lock makes check-then-create one step for this name;
            // TryGetValue alone could let two callers build the same database.
            lock (AcquireLock(_databaseLockers, databaseName))
            {
                if (!_databases.TryGetValue(databaseName, out var result))
                {
                    var connectionData = _databasesConfiguration.GetDatabaseConnectionData(databaseName);

                    var serverStoragePool = CreateServerStoragePool(databaseName, connectionData);
                    var messageStoragePool = _serverStorageFactory.GetMessageStoragePool(connectionData);
                    // The caching layer wraps the storage pool's reader. It is handed to the index
                    // updater, to the database, and through GetObjectAsync to the message
                    // database.
                    var cachingLayer = new MemoryCachingLayer(serverStoragePool.Reader);

                    var indexUpdater = new ServerSearchIndexUpdater(stateProvider, databaseName,
                        cachingLayer,
                        messageStoragePool.Reader,
                        databaseListener,
                        _indexFactory,
                        metricsEvents);

                    var messageSortFactory = MessageSearch.SortFactory;

                    var database = _factory.CreateDatabase(databaseName, _databasesConfiguration, domainInfoProvider, faConfig, metricsEvents, serverApiFactoryRegistry,
                        serverStoragePool, cachingLayer, indexUpdater, _notificationClasses, _serverStorageFactory.GetChangesetQueue(serverStoragePool, connectionData));

                    // The indexes are created after the database because they need its metadata
                    // types cache. Of the four returned values, only the object index and the
                    // message index are kept.
                    var (objectSearchIndex, _, messageSearchIndex, _) = indexUpdater.CreateAndUpdate(connectionData.IndexPath, connectionData.MessageIndexPath, database.MetadataStorage.TypesCache, false, false);

                    var automationSearchService = new AutomationSearchService(objectSearchIndex);
                    // Automation search runs against the object index that was just created.
                    database.AutomationServiceProvider.RegisterService<IAutomationSearchService>(automationSearchService);
                    database.MetadataStorage.SetPeopleChangedListener(indexUpdater.SearchesHost);

                    var search = new MessageSearch(messageSearchIndex, messageSortFactory.Create());
                    var messages = _factory.CreateMessageDatabase(connectionData,
                        cachingLayer.GetObjectAsync,
                        async id => (await serverStoragePool.Reader.LoadPersonAsync(id)).Item1,
                        indexUpdater, messageStoragePool, search);

                    // The extras are disposed in list order: the updater, both indexes, then both
                    // storage pools. This happens after the two databases themselves are disposed.
                    _databases[databaseName] = (database, messages, new List<IDisposable>{indexUpdater, objectSearchIndex, messageSearchIndex, serverStoragePool, messageStoragePool});

                    result = (database, messages, _databases[databaseName].Item3);
                }

                return (result.Item1, result.Item2);
            }
        }

        public void RemoveDatabase(string databaseName)
        {
            lock (AcquireLock(_databaseLockers, databaseName))
            {
                // Disposal happens under the name's lock, so it cannot overlap a GetDatabase that
                // is building the same name.
                if (_databases.TryRemove(databaseName, out var value))
                    DisposeDatabase(databaseName, value.Item1, value.Item2, value.Item3);
            }
        }

        private IServerStoragePool CreateServerStoragePool(string databaseName, IDatabaseConnectionData connectionData)
        {
            if (_databasesConfiguration.ShouldWarmUpDatabase(databaseName))
            {
                // When warm-up is configured, ConnectionData is opened as a file path and read to
                // the end, with the bytes discarded. FileShare.ReadWrite lets other handles keep
                // the file open meanwhile. A missing file throws here, before any pool is made.
                using (var stream = File.Open(connectionData.ConnectionData, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    stream.CopyTo(Stream.Null);
                }
            }

            return _serverStorageFactory.GetStoragePool(connectionData);
        }

        private static object AcquireLock(Dictionary<string, object> lockers, string name)
        {
            // Locking the dictionary makes lookup-or-add a single step, since Dictionary is not
            // thread-safe. For example, two threads asking for "main" both get the one object that
            // was stored first.
            lock (lockers)
            {
                if (!lockers.TryGetValue(name, out var returnValue))
                {
                    returnValue = new object();
                    lockers[name] = returnValue;
                }

                return returnValue;
            }
        }

        public void Dispose()
        {
            foreach (var (database, messages, disposables) in _databases.Values)
            {
                // Each entry is disposed under the lock found through the name the database itself
                // reports.
                lock (AcquireLock(_databaseLockers, database.Name))
                {
                    DisposeDatabase(database.Name, database, messages, disposables);
                }
            }
        }

        private static void DisposeDatabase(string databaseName, IDisposableDatabase database, IMessageDatabase messages, IEnumerable<IDisposable> disposables)
        {
            // The database goes first, then its message database, then the extras in list order,
            // each with a label naming the database.
            database.DisposeLogged(Logger, $"database {databaseName}");
            messages.DisposeLogged(Logger, $"messages of database {databaseName}");
            foreach (var disposable in disposables)
                disposable.DisposeLogged(Logger, $"component of database {databaseName}");
        }
    }
}
