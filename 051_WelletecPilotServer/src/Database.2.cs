/*
 * Builds and holds the runtime parts of one database. The constructor reads the database id and
 * version from the storage pool's reader and creates the object change logger for that id. It then
 * chooses in-memory or Redis-backed metadata storage, server command service and search-host
 * updater, depending on whether a Redis manager was supplied. It fills an automation service
 * provider with logging, file access, working-days, extension-activity, activity-registry and
 * external-task services, and registers the extension manager, extension activity service and
 * automation handler as metadata listeners. People, org-unit and metadata views read through to
 * the metadata storage. Dispose releases the components and the Redis subscriptions, and repeated
 * calls do nothing.
 */
using Welletec.Pilot.AutomationScripts;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.Search;
using Welletec.Pilot.Core.WorkingDaysCalendar;
using Welletec.Pilot.ServerExtensions.SDK;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.RabbitMq.Interfaces;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.JsonConverter.Contracts;
using Welletec.Pilot.JsonConverter.Contracts.Models;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.Server.Automation;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.ExternalTasks.Service;
using Welletec.Pilot.Server.Extensions;
using Welletec.Pilot.Server.ExtendedLog;
using Welletec.Pilot.Server.Notifications;
using Welletec.Pilot.Server.Redis;
using Welletec.Pilot.Server.ServerCommandApi;
using Welletec.Pilot.Server.Utils;
using Welletec.Pilot.Server.WorkingDaysCalendar;
using log4net;
using log4net.Core;
using log4net.Repository.Hierarchy;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Automation;

namespace Welletec.Pilot.Server
{
    class Database : IDisposableDatabase
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(Database));
        private readonly IServerSearchIndexUpdater _indexUpdater;
        private ChangesetCompletedNotifier _changesetNotifier;
        private DatabaseBackendBase _backend;
        private IServerCalendarObserver _calendarObserver;
        
        /// <summary>
        /// Unsubscribe handles returned by RedisManager.Subscribe. Entries are added only when a
        /// Redis manager is present, and they are disposed last in Dispose.
        /// </summary>
        private readonly IList<IDisposable> _subscriptions = new List<IDisposable>();

        public Database(IServerStoragePool serverStoragePool,
            IFileArchiveAsync fileArchive,
            IObjectSecurity objectSecurity,
            IDomainInfoProvider domainInfoProvider,
            IExtendedLoggerFactory objectChangeLoggerFactory,
            IServerSearchIndexUpdater indexUpdater,
            ICachingLayer cachingLayer,
            INotificationClasses notificationClasses,
            IRedisDatabaseManager redisManager,
            IExternalTasksQueueManager externalTasksQueueManager,
            string databaseName,
            IMetricsEvents metricsEvents,
            IDatabasesConfiguration databasesConfiguration,
            IServerApiFactoryRegistry serverApiFactoryRegistry,
            IChangesetQueue changesetQueue)
        {
            // Only the storage pool, caching layer, file archive, object security and domain info
            // provider are null-checked. A null redisManager is a supported case that selects the
            // non-clustered implementations below.
            ServerStoragePool = serverStoragePool ?? throw new ArgumentNullException(nameof(serverStoragePool));
            CachingLayer = cachingLayer ?? throw new ArgumentNullException(nameof(cachingLayer));
            ChangesetQueue = changesetQueue;
            _indexUpdater = indexUpdater;
            FileArchive = fileArchive ?? throw new ArgumentNullException(nameof(fileArchive));
            ObjectSecurity = objectSecurity ?? throw new ArgumentNullException(nameof(objectSecurity));
            DomainInfoProvider = domainInfoProvider ?? throw new ArgumentNullException(nameof(domainInfoProvider));
            RedisManager = redisManager;
            ExternalTasksQueueManager = externalTasksQueueManager;

            // The id must be known before the next lines run, because the object change logger is
            // created for it, so the async reads are blocked on here.
            DatabaseId = ServerStoragePool.Reader.GetDatabaseIdAsync().GetAwaiter().GetResult();
            DatabaseVersion = ServerStoragePool.Reader.GetDatabaseVersionAsync().GetAwaiter().GetResult();

            Name = databaseName;
            ObjectChangeLogger = objectChangeLoggerFactory.CreateObjectChangeLogger(DatabaseId);

            // Without Redis, metadata is kept in MetadataStorage over the caching layer; with
            // Redis, RedisMetadataStorage also receives the manager.
            MetadataStorage = RedisManager == null
                ? (IMetadataStorage)new MetadataStorage(cachingLayer)
                : new RedisMetadataStorage(cachingLayer, RedisManager);

            // Services are added to this provider throughout the constructor. The working-days
            // calculator is added only after the calendar observer exists, and the external task
            // service is added as the last step.
            var provider = new AutomationServiceProvider();
            provider.RegisterService<IAutomationLogger>(objectChangeLoggerFactory.CreateAutomationLogger());

            // Activity types are resolved from the assembly that contains SendNotifications.
            var resolver = new AutomationTypesResolver(typeof(Automation.Activities.SendNotifications).Assembly);
            provider.RegisterService<IExternalActivityTypeService>(
                new ExternalActivityTypeService(resolver.Resolve()));

            var fileProvider = new AutomationFileProvider(fileArchive);
            provider.RegisterService<IAutomationFileProvider>(fileProvider);
            AutomationServiceProvider = provider;

            ISearchesHostUpdater searchesHostUpdaterContract;

            IServerCommandService serverCommandServiceContract;
            // The service is assigned to both the local contract variable and the
            // ServerCommandService property. Both branches end with the same object in each.
            if (RedisManager == null)
            {
                serverCommandServiceContract = new ServerCommandService();
                ServerCommandService = serverCommandServiceContract;
            }
            else
            {
                serverCommandServiceContract = new RedisServerCommandService(RedisManager);
                ServerCommandService = serverCommandServiceContract;
            }

            CustomNotificationManager = new CustomNotificationManager();

            // Does nothing when RedisManager is null, because SubcribeRedisCallback uses a
            // null-conditional call.
            SubcribeRedisCallback(indexUpdater);

            ExternalTaskServiceAsync externalTaskServiceAsync;

            // RedisProcessor is created only when both Redis and the notification classes are
            // available; otherwise the property stays null. The processor is given this database
            // instance.
            if (RedisManager != null && notificationClasses != null)
            {
                RedisProcessor = new RedisProcessor(notificationClasses.NotificationService,
                    notificationClasses.AdminNotificationService,
                    notificationClasses.Notifier,
                    notificationClasses.Rules,
                    this);
            }

            // The same notifier is subscribed to Redis, handed to the calendar observer and
            // exposed as ChangesetListener.
            _changesetNotifier = new ChangesetCompletedNotifier();
            SubcribeRedisCallback(_changesetNotifier);

            // The backend has to exist before the calendar observer and the extension manager
            // initialisation, since both receive it.
            _backend = new DatabaseBackendBase(this, new FileStorageHandler(FileArchive));
            _calendarObserver = new ServerCalendarObserver(MetadataStorage.TypesCache, _changesetNotifier, _backend, cachingLayer);
            _calendarObserver.LoadAsync();

            provider.RegisterService<IAsyncWorkingDaysCalculator>(_calendarObserver.WorkingDaysCalculator);
            // The external task service is built here so that the extension manager can receive
            // it. It is registered with the automation provider only at the end of the
            // constructor.
            externalTaskServiceAsync = new ExternalTaskServiceAsync(externalTasksQueueManager, serverStoragePool, ServerCommandService, Name);

            var serverExtensionManager = new ServerExtensionManager(
                serverStoragePool.Reader,
                fileArchive,
                databasesConfiguration,
                () => Path.GetTempPath(),
                DatabaseId);
            // Initialisation blocks the constructor. It needs the calendar observer's working-days
            // calculator, the backend and the external task service, which is why these are
            // created first.
            serverExtensionManager
                .InitAsync(metricsEvents, _calendarObserver.WorkingDaysCalculator, _backend, externalTaskServiceAsync)
                .GetAwaiter().GetResult();
            ServerExtensionManager = serverExtensionManager;
            // The extension manager is added as a metadata listener only after its initialisation
            // has finished.
            MetadataStorage.AddMetadataChangedListener(serverExtensionManager);

            foreach (var ext in serverExtensionManager.ListExtensions())
                Logger.Info($"Extension {ext.Name} version {ext.Version} - loaded");

            //additional APIs
            foreach (var extension in serverExtensionManager.Resolve<IServerApiFactory>())
                serverApiFactoryRegistry.Register(extension);

            var extensionActivityService = new ServerExtensionActivityService(serverExtensionManager);
            MetadataStorage.AddMetadataChangedListener(extensionActivityService);
            provider.RegisterService<IExtensionsActivityService>(extensionActivityService);

            var registryService = new ActivityRegistryService();
            provider.RegisterService<IActivityRegistryService>(registryService);

            // The handler receives the provider and the metadata current at this point, with
            // BeforeStatusChange as its trigger type. It is then registered as a listener so that
            // it sees later metadata changes.
            AutomationEventHandler = new Welletec.Pilot.Automation.AutomationEventHandler(
                provider,
                new AutomationEventAnalyzer(),
                Metadata,
                TriggerType.BeforeStatusChange,
                b => new ModifierBase(b, false));

            MetadataStorage.AddMetadataChangedListener(AutomationEventHandler);

            // A monolith updater wraps the index updater directly, while the cluster updater also
            // receives the Redis manager.
            if (RedisManager == null)
            {
                searchesHostUpdaterContract = new MonolithSearchesHostUpdater(indexUpdater);
                SearchesHostUpdater = searchesHostUpdaterContract;
            }
            else
            {
                searchesHostUpdaterContract = new ClusterSearchesHostUpdater(RedisManager, indexUpdater);
                SearchesHostUpdater = searchesHostUpdaterContract;
            }
            provider.RegisterService<IExternalTaskServiceAsync>(externalTaskServiceAsync);
        }
        
        public RedisProcessor RedisProcessor { get; }

        #region Component implementation

        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Уникальное имя базы данных
        /// </summary>
        public string Name { get; }

        public Guid DatabaseId { get; }
        public long DatabaseVersion { get; }

        public IChangesetListener ChangesetListener => _changesetNotifier;

        public IServerCalendarObserver CalendarObserver => _calendarObserver;

        public IDatabaseBackend DatabaseBackend => _backend;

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
        /// True exactly when a Redis manager was passed to the constructor.
        /// </summary>
        public bool IsClustered => RedisManager != null;

        /// <summary>
        /// Combines the last changeset from the caching layer with the metadata version, database
        /// id and version, and the last org-unit and person change ids from the metadata storage.
        /// Only the changeset read is awaited.
        /// </summary>
        public async Task<DDatabaseInfo> GetDatabaseInfoAsync()
        {
            return new DDatabaseInfo()
            {
                LastChangeset = await CachingLayer.GetLastChangesetAsync(),
                MetadataVersion = Metadata.Version,
                DatabaseId = DatabaseId,
                LastOrgUnitChange = MetadataStorage.GetLastOrgUnitsChangeId(),
                LastPersonChange = MetadataStorage.GetLastPeopleChangeId(),
                DatabaseVersion = DatabaseVersion
            };
        }

        /// <summary>
        /// Refreshes org units incrementally from the highest LastChange already held. For example,
        /// if the highest known value is 120 and the reader returns units with 121 and 125, the
        /// storage is updated and 125 is returned. If the reader returns nothing, 120 is returned
        /// and the storage is left untouched.
        /// </summary>
        public async Task<long> InvalidateOrgUnitsAsync(IServerStorageReader reader)
        {
            var lastKnownOrgUnitChange = OrganisationUnits.MaxOrDefault(x => x.LastChange);
            var newOrgUnits = await reader.LoadOrganisationUnitsChangedAsync(lastKnownOrgUnitChange);
            if (newOrgUnits.Any())
            {
                MetadataStorage.OnOrganisationUnitsChanged(newOrgUnits);
                return newOrgUnits.Max(x => x.LastChange);
            }

            return lastKnownOrgUnitChange;
        }

        /// <summary>
        /// Works the same way as InvalidateOrgUnitsAsync, but for people. The return value is the
        /// highest LastChange now known.
        /// </summary>
        public async Task<long> InvalidatePeopleAsync(IServerStorageReader reader)
        {
            var lastKnownPersonChange = People.MaxOrDefault(x => x.LastChange);
            var newPeople = await reader.LoadPeopleChangedAsync(lastKnownPersonChange);
            if (newPeople.Any())
            {
                MetadataStorage.OnPeopleChanged(newPeople);
                return newPeople.Max(x => x.LastChange);
            }

            return lastKnownPersonChange;
        }

        public void Dispose()
        {
            // A second call returns immediately; IsDisposed becomes true only after every
            // component and subscription has been passed to DisposeLogged.
            if (IsDisposed)
                return;

            DisposeLogged(MetadataStorage, nameof(MetadataStorage));
            DisposeLogged(ObjectChangeLogger, nameof(ObjectChangeLogger));
            DisposeLogged(FileArchive, nameof(FileArchive));
            DisposeLogged(RedisManager, nameof(RedisManager));
            DisposeLogged(RedisProcessor, nameof(RedisProcessor));
            DisposeLogged(ServerCommandService, nameof(ServerCommandService));
            DisposeLogged(CalendarObserver, nameof(CalendarObserver));
            DisposeLogged(ServerExtensionManager, nameof(ServerExtensionManager));
            DisposeLogged(SearchesHostUpdater, nameof(SearchesHostUpdater));

            foreach (var subscription in _subscriptions)
                DisposeLogged(subscription, "subscription");
            IsDisposed = true;
        }

        private void DisposeLogged(IDisposable component, string componentName)
        {
            // The database name is appended so that log entries from several databases can be told
            // apart.
            component.DisposeLogged(Logger, componentName + " of database " + Name);
        }

        /// <summary>
        /// Used for both the search index updater and the changeset notifier. When there is no
        /// Redis manager, or Subscribe returns null, nothing is stored.
        /// </summary>
        private void SubcribeRedisCallback(IRedisCallbackListener indexUpdater)
        {
            var redisUnsubscriber = RedisManager?.Subscribe(indexUpdater);
            if (redisUnsubscriber != null)
            {
                _subscriptions.Add(redisUnsubscriber);
            }
        }

        /// <summary>
        /// Loads every org unit into a dictionary keyed by Id. ToDictionary throws
        /// ArgumentException if two units share an Id.
        /// </summary>
        private async Task<IReadOnlyDictionary<int, INOrganisationUnit>> LoadOrgUnitsAsync(IServerStorage serverStorage)
        {
            var orgUnits = await serverStorage.LoadOrganisationUnitsAsync();
            return orgUnits.ToDictionary(x => x.Id, x => (INOrganisationUnit)x);
        }

        /// <summary>
        /// Loads every person into a dictionary keyed by Id; a duplicate Id makes ToDictionary
        /// throw.
        /// </summary>
        private async Task<IReadOnlyDictionary<int, INPerson>> LoadPeopleAsync(IServerStorage serverStorage)
        {
            var people = await serverStorage.LoadPeopleAsync();
            return people.ToDictionary(x => x.Id, x => (INPerson)x);
        }
        #endregion

        /// <summary>
        /// Хранилище базы данных
        /// </summary>
        public IServerStoragePool ServerStoragePool { get; }

        public IMetadataStorage MetadataStorage { get; }

        public ICachingLayer CachingLayer { get; }

        public IServerSearchIndexUpdater ServerSearchIndexUpdater => _indexUpdater;

        /// <summary>
        ///  Дает возможность подписаться на пополнение индекса новыми объектами.
        /// </summary>
        public ISearchesHost SearchesHost => _indexUpdater.SearchesHost;

        /// <summary>
        /// Провайдер для работы с файлами 
        /// </summary>
        public IFileArchiveAsync FileArchive { get; }

        public IDomainInfoProvider DomainInfoProvider { get; }

        /// <summary>
        /// Лоер объектнго журнала 
        /// </summary>
        public IObjectChangeLogger ObjectChangeLogger { get; }

        public ISearchesHostUpdater SearchesHostUpdater { get; }
    }
}
