/*
 * Builds each named database on first request, together with its message database, storage pools,
 * caching layer and search indexes, and keeps the result so later requests reuse it. Names are
 * compared case-insensitively, and each name gets its own lock object so that creating, removing
 * and disposing one database does not wait on another. RemoveDatabase and Dispose release the two
 * databases first and then the supporting components kept alongside them.
 */
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.Search;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Automation;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Notifications;
using Welletec.Pilot.Server.Utils;
using log4net;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using ServerSdk = Welletec.Pilot.ServerExtensions.SDK;

namespace Welletec.Pilot.Server
{
    internal class DatabasePool : IDatabasePool, IDisposable
    {
        private readonly IDatabaseFactory _factory;
        private readonly IDatabasesConfiguration _databasesConfiguration;
        private readonly IServerStorageFactory _serverStorageFactory;
        private readonly INotificationClasses _notificationClasses;
        private readonly IndexFactory _indexFactory;
        /// <summary>
        /// Each entry holds the database, its message database and the extra components created for
        /// it, which are disposed after the two databases.
        /// </summary>
        private readonly ConcurrentDictionary<string, (IDisposableDatabase database, IMessageDatabase message, IEnumerable<IDisposable> disposables)> _databases =
            new ConcurrentDictionary<string, (IDisposableDatabase, IMessageDatabase, IEnumerable<IDisposable>)>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// Lock objects per database name; this plain Dictionary is only touched inside
        /// AcquireLock, which locks on the dictionary itself.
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

        public (IDatabase db, IMessageDatabase msg) GetDatabase(string databaseName,
            IDomainInfoProvider domainInfoProvider,
            IDatabaseStateProvider stateProvider,
            IDatabaseListener databaseListener,
            IFileArchiveConfiguration faConfig,
            IMetricsEventsInvoker metricsEvents,
            IServerApiFactoryRegistry serverApiFactoryRegistry)
        {
            // The per-name lock makes the check-and-create atomic, so two concurrent first
            // requests for the same name build it once.
            lock (AcquireLock(_databaseLockers, databaseName))
            {
                if (!_databases.TryGetValue(databaseName, out var itemTuple))
                {
                    var connectionData = _databasesConfiguration.GetDatabaseConnectionData(databaseName);
                    var storagePool = CreateServerStoragePool(databaseName, connectionData);
                    var messageStoragePool = _serverStorageFactory.GetMessageStoragePool(connectionData);

                    // The caching layer reads from the main storage pool and is shared by the
                    // search index updater, the database and the message database's object loader.
                    var cachingLayer = new MemoryCachingLayer(storagePool.Reader);
                    var searchIndexUpdater = new ServerSearchIndexUpdater(stateProvider, databaseName, cachingLayer, messageStoragePool.Reader, databaseListener, _indexFactory, metricsEvents);
                    var sortFactory = MessageSearch.SortFactory;
                    var changesetQueue = _serverStorageFactory.GetChangesetQueue(storagePool, connectionData);

                    var databaseDatabase = _factory.CreateDatabase(databaseName,
                        _databasesConfiguration, domainInfoProvider, faConfig, metricsEvents,
                        serverApiFactoryRegistry, storagePool, cachingLayer, searchIndexUpdater,
                        _notificationClasses, changesetQueue);

                    // Index creation needs the types cache of the database just created, so it
                    // must run after CreateDatabase; the two discarded tuple items are not used
                    // here.
                    var (objectSearchIndex, _, messageSearchIndex, _) = searchIndexUpdater.CreateAndUpdate(
                        connectionData.IndexPath, connectionData.MessageIndexPath,
                        databaseDatabase.MetadataStorage.TypesCache);

                    // Automation services search through the object index built above.
                    var s = new AutomationSearchService(objectSearchIndex);
                    databaseDatabase.AutomationServiceProvider.RegisterService<ServerSdk.IAutomationSearchService>(s);

                    databaseDatabase.MetadataStorage.SetPeopleChangedListener(searchIndexUpdater.SearchesHost);

                    var allMessageSearch = new MessageSearch(messageSearchIndex, sortFactory.Create());

                    // The message database loads objects via the caching layer and people via the
                    // storage reader, both passed in as delegates.
                    var messagesDatabase = _factory.CreateMessageDatabase(
                        connectionData,
                        cachingLayer.GetObjectAsync,
                        id => LoadPersonAsync(id, storagePool.Reader),
                        searchIndexUpdater,
                        messageStoragePool,
                        allMessageSearch);

                    // The entry is stored only after every step has succeeded; if any step throws,
                    // nothing is cached and the next call builds again from scratch.
                    _databases[databaseName] = (databaseDatabase, messagesDatabase, new List<IDisposable>
                    {
                        searchIndexUpdater,
                        objectSearchIndex,
                        messageSearchIndex,
                        storagePool,
                        messageStoragePool
                    });

                    return (databaseDatabase, messagesDatabase);
                }

                return (itemTuple.database, itemTuple.message);
            }
        }

        private async Task<INPerson> LoadPersonAsync(int id, IServerStorageReader reader)
        {
            var p = await reader.LoadPersonAsync(id);
            // Only the first item of the reader's result tuple, the person, is returned.
            return p.Item1;
        }

        /// <summary>
        /// Does nothing when the name is not in the pool.
        /// </summary>
        public void RemoveDatabase(string databaseName)
        {
            lock (AcquireLock(_databaseLockers, databaseName))
            {
                if (_databases.TryRemove(databaseName, out var elem))
                {
                    DisposeDatabase(databaseName, elem.database, elem.message, elem.disposables);
                }
            }
        }

        private IServerStoragePool CreateServerStoragePool(string databaseName, IDatabaseConnectionData connectionData)
        {
            // Warm-up reads the whole file named by the connection data into Stream.Null before
            // the pool opens it; FileShare.ReadWrite lets other handles keep the file open for
            // writing meanwhile.
            if (_databasesConfiguration.ShouldWarmUpDatabase(databaseName))
            {
                using (var fs = File.Open(connectionData.ConnectionData, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    fs.CopyTo(Stream.Null);
                }
            }
                    
            return _serverStorageFactory.GetStoragePool(connectionData);
        }

        /// <summary>
        /// Returns the same lock object for a name every time, creating it on first use; name
        /// matching is case-insensitive like the pool itself.
        /// </summary>
        private static object AcquireLock(Dictionary<string, object> lockers, string name)
        {
            lock (lockers)
            {
                if (!lockers.TryGetValue(name, out var locker))
                {
                    locker = new object();
                    lockers[name] = locker;
                }
                return locker;
            }
        }

        public void Dispose()
        {
            // Each entry is disposed under its own name lock, taken from database.Name rather than
            // from the dictionary key.
            foreach (var (database, messages, disposables) in _databases.Values)
            {
                lock (AcquireLock(_databaseLockers, database.Name))
                {
                    DisposeDatabase(database.Name, database, messages, disposables);
                }
            }
        }

        private static void DisposeDatabase(string databaseName,
            IDisposableDatabase database, IMessageDatabase messages, IEnumerable<IDisposable> disposables)
        {
            // Order is database, then message database, then the kept components in the order they
            // were listed when created.
            DisposableExtensions.DisposeLogged(database, Logger, "database " + databaseName);
            DisposableExtensions.DisposeLogged(messages, Logger, "messages of database " + databaseName);
            foreach (var disposable in disposables)
            {
                DisposableExtensions.DisposeLogged(disposable, Logger, "component of database " + databaseName);
            }
        }

        private static readonly ILog Logger = LogManager.GetLogger(typeof(DatabasePool));
    }
}
