/*
 * Builds and owns the server-side state of one database. The constructor reads the database id and
 * version from storage, then picks single-server or Redis-backed implementations of metadata
 * storage, server commands and search host updating, depending on whether a Redis manager was
 * supplied. It also wires automation, the working-days calendar and server extensions into one
 * shared automation service provider. Extensions, extension activities and the automation handler
 * are registered as metadata change listeners so they follow later changes. The invalidate methods
 * pull org units or people changed since the highest known change id into the metadata storage,
 * and Dispose releases the owned components and Redis subscriptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.RabbitMq.Interfaces;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.Server.Automation;
using Welletec.Pilot.Server.Automation.Activities;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Extensions;
using Welletec.Pilot.Server.ExternalTasks.Service;
using Welletec.Pilot.Server.ExtendedLog;
using Welletec.Pilot.Server.Notifications;
using Welletec.Pilot.Server.Redis;
using Welletec.Pilot.Server.ServerCommandApi;
using Welletec.Pilot.Server.Utils;
using Welletec.Pilot.Server.WorkingDaysCalendar;
using Welletec.Pilot.ServerExtensions.SDK;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.ExternalTasks;
using Welletec.Pilot.AutomationScripts;
using Welletec.Pilot.Automation;
using log4net;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.Search;
using Welletec.Pilot.Core.WorkingDaysCalendar;
using DDatabaseInfo = Welletec.Pilot.DataClasses.DDatabaseInfo;

namespace Welletec.Pilot.Server
{
    /// <summary>
    /// Its metadata properties forward to MetadataStorage, and the remaining properties expose
    /// components built or received in the constructor.
    /// </summary>
    class Database : IDisposableDatabase
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(Database));

        private readonly IServerSearchIndexUpdater _indexUpdater;
        /// <summary>
        /// Filled by SubcribeRedisCallback so Dispose can release every Redis subscription; it
        /// stays empty when there is no Redis manager.
        /// </summary>
        private readonly IList<IDisposable> _subscriptions = new List<IDisposable>();
        private ChangesetCompletedNotifier _changesetNotifier;
        private DatabaseBackendBase _backend;
        private IServerCalendarObserver _calendarObserver;

        public Database(IServerStoragePool serverStoragePool, IFileArchiveAsync fileArchive, IObjectSecurity objectSecurity, IDomainInfoProvider domainInfoProvider,
            IExtendedLoggerFactory objectChangeLoggerFactory, IServerSearchIndexUpdater indexUpdater, ICachingLayer cachingLayer, INotificationClasses notificationClasses,
            IRedisDatabaseManager redisManager, IExternalTasksQueueManager externalTasksQueueManager, string databaseName, IMetricsEvents metricsEvents, IDatabasesConfiguration databasesConfiguration,
            IServerApiFactoryRegistry serverApiFactoryRegistry, IChangesetQueue changesetQueue)
        {
            // Storage pool, caching layer, file archive, security and domain info must be
            // non-null; the other dependencies are stored without a check, and a null Redis
            // manager selects the non-clustered implementations below.
            ServerStoragePool = serverStoragePool ?? throw new ArgumentNullException(nameof(serverStoragePool));
            CachingLayer = cachingLayer ?? throw new ArgumentNullException(nameof(cachingLayer));
            ChangesetQueue = changesetQueue;
            _indexUpdater = indexUpdater;
            FileArchive = fileArchive ?? throw new ArgumentNullException(nameof(fileArchive));
            ObjectSecurity = objectSecurity ?? throw new ArgumentNullException(nameof(objectSecurity));
            DomainInfoProvider = domainInfoProvider ?? throw new ArgumentNullException(nameof(domainInfoProvider));
            RedisManager = redisManager;
            ExternalTasksQueueManager = externalTasksQueueManager;
            // Waits synchronously on both reads so the id and version are set before the object
            // change logger and the extension manager use the id.
            DatabaseId = ServerStoragePool.Reader.GetDatabaseIdAsync().GetAwaiter().GetResult();
            DatabaseVersion = ServerStoragePool.Reader.GetDatabaseVersionAsync().GetAwaiter().GetResult();
            Name = databaseName;
            ObjectChangeLogger = objectChangeLoggerFactory.CreateObjectChangeLogger(DatabaseId);
            // A null Redis manager means single-server mode, so metadata lives over the caching
            // layer alone; otherwise the Redis-backed storage is used. The same choice is made
            // again for the command service and the search host updater.
            MetadataStorage = RedisManager == null ? (IMetadataStorage)new MetadataStorage(cachingLayer) : new RedisMetadataStorage(cachingLayer, RedisManager);

            // One provider instance is shared by all automation parts; services registered later
            // in this constructor, even after the event handler is created, go into this same
            // instance.
            var serviceProvider = new AutomationServiceProvider();
            serviceProvider.RegisterService(objectChangeLoggerFactory.CreateAutomationLogger());
            // Activity types are resolved from the assembly that contains SendNotifications.
            var automationTypesResolver = new AutomationTypesResolver(typeof(SendNotifications).Assembly);
            serviceProvider.RegisterService<IExternalActivityTypeService>(new ExternalActivityTypeService(automationTypesResolver.Resolve()));
            var fileProvider = new AutomationFileProvider(fileArchive);
            serviceProvider.RegisterService<IAutomationFileProvider>(fileProvider);
            AutomationServiceProvider = serviceProvider;

            ServerCommandService = RedisManager == null ? new ServerCommandService()
                : new RedisServerCommandService(RedisManager);
            CustomNotificationManager = new CustomNotificationManager();

            // Does nothing without a Redis manager, because SubcribeRedisCallback then gets no
            // subscription back.
            SubcribeRedisCallback(indexUpdater);

            // RedisProcessor is created only in clustered mode with notification classes supplied,
            // and stays null otherwise.
            if (RedisManager != null && notificationClasses != null)
            {
                // Receives this partly built instance; members assigned later in the constructor
                // are still unset at this point.
                RedisProcessor = new RedisProcessor(notificationClasses.NotificationService, notificationClasses.AdminNotificationService,
                    notificationClasses.Notifier, notificationClasses.Rules, this);
            }

            // The notifier is exposed as ChangesetListener, subscribed to Redis and handed to the
            // calendar observer, so it must be created before the observer.
            _changesetNotifier = new ChangesetCompletedNotifier();
            SubcribeRedisCallback(_changesetNotifier);

            // The backend wraps this database with a file storage handler over the archive, and it
            // is later passed to both the calendar observer and extension initialisation.
            _backend = new DatabaseBackendBase(this, new FileStorageHandler(this.FileArchive));

            _calendarObserver = new ServerCalendarObserver(MetadataStorage.TypesCache, _changesetNotifier, _backend, cachingLayer);
            // LoadAsync is started without awaiting it, so the constructor carries on while the
            // calendar loads and registers the observer's working-days calculator right away.
            _calendarObserver.LoadAsync();
            serviceProvider.RegisterService<IAsyncWorkingDaysCalculator>(_calendarObserver.WorkingDaysCalculator);

            // Created before the extensions because their initialisation receives it, but it is
            // registered with the automation provider only at the end of the constructor.
            var externalTasksService = new ExternalTaskServiceAsync(externalTasksQueueManager ,serverStoragePool, ServerCommandService, Name);
            // Path.GetTempPath is passed as a delegate, not called here.
            var extensionManager = new ServerExtensionManager(serverStoragePool.Reader, fileArchive, databasesConfiguration,Path.GetTempPath, DatabaseId);
            // Initialisation is waited on synchronously, so extensions are fully loaded before
            // they are listed, resolved for API factories and registered as metadata listeners.
            extensionManager.InitAsync(metricsEvents, _calendarObserver.WorkingDaysCalculator, _backend, externalTasksService).GetAwaiter().GetResult();
            ServerExtensionManager = extensionManager;
            MetadataStorage.AddMetadataChangedListener(extensionManager);
            foreach (var extension in extensionManager.ListExtensions())
            {
                Logger.Info($"Extension {extension.Name} version {extension.Version} - loaded");
            }

            // Factories supplied by extensions are added to the shared server registry, which this
            // class does not clear in Dispose.
            var extensionApiFactories = extensionManager.Resolve<IServerApiFactory>();
            foreach (var extensionApiFactory in extensionApiFactories)
            {
                serverApiFactoryRegistry.Register(extensionApiFactory);
            }

            var extensionActivityService = new ServerExtensionActivityService(extensionManager);
            MetadataStorage.AddMetadataChangedListener(extensionActivityService);
            serviceProvider.RegisterService<IExtensionsActivityService>(extensionActivityService);

            var activityRegistryService = new ActivityRegistryService();
            serviceProvider.RegisterService<IActivityRegistryService>(activityRegistryService);
            // Metadata reads MetadataStorage.Metadata, so this must come after MetadataStorage is
            // assigned. Automation fires on the Server trigger.
            AutomationEventHandler = new AutomationEventHandler(serviceProvider, new AutomationEventAnalyzer(), Metadata, TriggerType.Server, b => new ModifierBase(b, false));
            MetadataStorage.AddMetadataChangedListener(AutomationEventHandler);

            SearchesHostUpdater = RedisManager == null ? new MonolithSearchesHostUpdater(indexUpdater)
                : new ClusterSearchesHostUpdater(RedisManager, indexUpdater);

            serviceProvider.RegisterService<IExternalTaskServiceAsync>(externalTasksService);
        }

        public RedisProcessor RedisProcessor { get; }

        public bool IsDisposed { get; private set; }

        public string Name { get; }

        public Guid DatabaseId { get; }

        /// <summary>
        /// Database own version
        /// </summary>
        public long DatabaseVersion { get; }

        /// <summary>
        /// Exposes the notifier only through its listener interface.
        /// </summary>
        public IChangesetListener ChangesetListener => _changesetNotifier;

        public IServerCalendarObserver CalendarObserver => _calendarObserver;

        public IDatabaseBackend DatabaseBackend => _backend;

        /// <summary>
        /// These forward to MetadataStorage on every read, so each access reflects whatever the
        /// storage currently returns.
        /// </summary>
        public INMetadata Metadata => MetadataStorage.Metadata;
        public IReadOnlyDictionary<int, INPerson> People => MetadataStorage.People;
        public IReadOnlyDictionary<int, INOrganisationUnit> OrganisationUnits => MetadataStorage.OrganisationUnits;
        public IReadOnlyDictionary<int, INPerson> PeopleByPositions => MetadataStorage.PeopleByPositions;
        public IReadOnlyDictionary<string, List<INPerson>> PeopleByLogin => MetadataStorage.PeopleByLogin;
        public IReadOnlyDictionary<string, INUserState> UserStatesByIds => MetadataStorage.UserStatesByIds;

        public IObjectSecurity ObjectSecurity { get; }

        public IChangesetQueue ChangesetQueue { get; }

        public IAutomationEventHandler AutomationEventHandler { get; }

        public AutomationServiceProvider AutomationServiceProvider { get; }

        public IServerCommandService ServerCommandService { get; }

        public IServerExtensionManager ServerExtensionManager { get; }

        public ICustomNotificationManager CustomNotificationManager { get; }

        public IRedisDatabaseManager RedisManager { get; }

        public IExternalTasksQueueManager ExternalTasksQueueManager { get; }

        /// <summary>
        /// Clustered mode depends solely on whether a Redis manager was supplied.
        /// </summary>
        public bool IsClustered => RedisManager != null;

        /// <summary>
        /// Only LastChangeset is awaited from the caching layer; the other fields come from
        /// in-memory state.
        /// </summary>
        public async Task<DDatabaseInfo> GetDatabaseInfoAsync()
        {
            var info = new DDatabaseInfo
            {
                LastChangeset = await CachingLayer.GetLastChangesetAsync(),
                MetadataVersion = Metadata.Version,
                DatabaseId = DatabaseId,
                DatabaseVersion = DatabaseVersion,
                LastPersonChange = MetadataStorage.GetLastPeopleChangeId(),
                LastOrgUnitChange = MetadataStorage.GetLastOrgUnitsChangeId(),
            };
            return info;
        }

        /// <summary>
        /// Incremental refresh: takes the highest LastChange among the cached org units, loads the
        /// units the reader reports as changed since then and returns the new highest change id, or
        /// the old one when nothing changed. Example: with a cached maximum of 40 and reloaded
        /// units at 42 and 45, the storage is updated and 45 is returned.
        /// </summary>
        public async Task<long> InvalidateOrgUnitsAsync(IServerStorageReader reader)
        {
            var lastKnownOrgUnitChange = OrganisationUnits.MaxOrDefault(x => x.LastChange);
            var changedOrgUnits = await reader.LoadOrganisationUnitsChangedAsync(lastKnownOrgUnitChange);
            if (changedOrgUnits.Any())
            {
                MetadataStorage.OnOrganisationUnitsChanged(changedOrgUnits);
                return changedOrgUnits.Max(x => x.LastChange);
            }
            return lastKnownOrgUnitChange;
        }

        /// <summary>
        /// Same incremental pattern as InvalidateOrgUnitsAsync, applied to people.
        /// </summary>
        public async Task<long> InvalidatePeopleAsync(IServerStorageReader reader)
        {
            var lastKnownPersonChange = People.MaxOrDefault(x => x.LastChange);
            var changedPeople = await reader.LoadPeopleChangedAsync(lastKnownPersonChange);
            if (changedPeople.Any())
            {
                MetadataStorage.OnPeopleChanged(changedPeople);
                return changedPeople.Max(x => x.LastChange);
            }
            return lastKnownPersonChange;
        }

        /// <summary>
        /// Accepts any callback listener, not only the index updater; with no Redis manager the
        /// null-conditional call yields null and nothing is stored.
        /// </summary>
        private void SubcribeRedisCallback(IRedisCallbackListener indexUpdater)
        {
            var subscription = RedisManager?.Subscribe(indexUpdater);
            if (subscription != null) _subscriptions.Add(subscription);
        }

        /// <summary>
        /// Keys the loaded units by Id; ToDictionary throws if two units share an Id.
        /// </summary>
        private async Task<IReadOnlyDictionary<int, INOrganisationUnit>> LoadOrgUnitsAsync(IServerStorage serverStorage)
        {
            var orgUnits = await serverStorage.LoadOrganisationUnitsAsync();
            return orgUnits.ToDictionary(x => x.Id, x => (INOrganisationUnit)x);
        }

        /// <summary>
        /// Keys the loaded people by Id; ToDictionary throws if two people share an Id.
        /// </summary>
        private async Task<IReadOnlyDictionary<int, INPerson>> LoadPeopleAsync(IServerStorage serverStorage)
        {
            var people = await serverStorage.LoadPeopleAsync();
            return people.ToDictionary(x => x.Id, x => (INPerson)x);
        }

        public IServerStoragePool ServerStoragePool { get; }

        public IMetadataStorage MetadataStorage { get; }

        public ICachingLayer CachingLayer { get; }

        public IServerSearchIndexUpdater ServerSearchIndexUpdater => _indexUpdater;
        /// <summary>
        /// Reads the index updater's host on every access.
        /// </summary>
        public ISearchesHost SearchesHost => _indexUpdater.SearchesHost;

        public IFileArchiveAsync FileArchive { get; }

        public IDomainInfoProvider DomainInfoProvider { get; }

        public IObjectChangeLogger ObjectChangeLogger { get; }

        public ISearchesHostUpdater SearchesHostUpdater { get; }

        /// <summary>
        /// IsDisposed is set only after every component has been released, so a call made after a
        /// completed dispose does nothing.
        /// </summary>
        public void Dispose()
        {
            if (IsDisposed) return;

            DisposeLogged(MetadataStorage, nameof(MetadataStorage));
            DisposeLogged(ObjectChangeLogger, nameof(ObjectChangeLogger));
            DisposeLogged(FileArchive, nameof(FileArchive));
            DisposeLogged(RedisManager, nameof(RedisManager));
            DisposeLogged(RedisProcessor, nameof(RedisProcessor));
            DisposeLogged(ServerCommandService, nameof(ServerCommandService));
            DisposeLogged(CalendarObserver, nameof(CalendarObserver));
            DisposeLogged(ServerExtensionManager, nameof(ServerExtensionManager));
            DisposeLogged(SearchesHostUpdater, nameof(SearchesHostUpdater));

            // Releases each Redis callback subscription collected by SubcribeRedisCallback.
            foreach (var subscription in _subscriptions) DisposeLogged(subscription, "subscription");

            IsDisposed = true;
        }

        /// <summary>
        /// Adds the database name to the label passed, together with this class's logger, to the
        /// DisposeLogged extension.
        /// </summary>
        private void DisposeLogged(IDisposable component, string componentName)
        {
            component.DisposeLogged(Logger, $"{componentName} of database {Name}");
        }
    }
}
