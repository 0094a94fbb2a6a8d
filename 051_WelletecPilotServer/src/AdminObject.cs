/*
 * Serves one authenticated administrator connection. It covers databases, people and organisation
 * units, metadata, licenses, reservations, counters, server folders and long-running file-archive
 * operations. Most async members are thin wrappers: they either await a manager call or run the
 * matching synchronous method and hand back a completed task. Each database named in a call is
 * opened lazily through GetDatabase, which caches the database, its logic object and an admin
 * action logger per name, and reopens an entry once its database has been disposed. Changes
 * applied through the database logic are broadcast both to admin callbacks and to client
 * notification callbacks, carrying the newest change counter or metadata version. The constructor
 * registers this connection's admin callback with the pool, and DisposeAsync unregisters it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Utils;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.ConfigurationController;
using Welletec.Pilot.DataClasses;
using DReservation = Welletec.Pilot.PostgresConnector.UpdateScripts.Config.DReservation;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.Server.ActionsLogger;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Server.Config;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Core.Config;
using Welletec.Pilot.Server.Core.gRPC.Events;
using Welletec.Pilot.Server.Core.ScriptCompiler;
using Welletec.Pilot.Server.FileArchiveChecker;
using Welletec.Pilot.Server.Security;
using Welletec.Pilot.Transport;
using log4net;
using UrlHandlerConfiguration = Welletec.Pilot.DataClasses.UrlHandlerConfiguration;
using LdapServer = Welletec.Pilot.DataClasses.LdapServer;
using FileHelper = Welletec.Pilot.Common.Utils.FileHelper;

namespace Welletec.Pilot.Server
{
    /// <summary>
    /// One instance belongs to one admin session. The login and IP captured from the authentication
    /// object at construction are passed to the logged people, organisation-unit, metadata and
    /// administrator changes, so every such change is attributed to this caller.
    /// </summary>
    public class AdminObject : IAdminObject, IServerAdminAsyncApi, IAsyncDisposable
    {
        /// <summary>
        /// Per-name cache of opened databases, filled on first use by GetDatabaseCore. GetDatabase
        /// removes and rebuilds an entry once its database reports IsDisposed.
        /// </summary>
        private readonly ConcurrentDictionary<string, (IDatabase, IDatabaseLogic, IAdminActionLogger)> _openedDatabases = new ConcurrentDictionary<string, (IDatabase, IDatabaseLogic, IAdminActionLogger)>();
        private readonly IDatabaseProvider _databaseProvider;
        /// <summary>
        /// Client notification registry. It receives the same person, organisation-unit and
        /// metadata changesets as admins, and drops client registrations when a database is
        /// detached or a person is deleted.
        /// </summary>
        private readonly INotificationServiceRegistry _callbackPool;
        /// <summary>
        /// Person registrations are removed here for each person that a people change marks as
        /// deleted.
        /// </summary>
        private readonly IPersonNotifierRegistry _notifier;
        private readonly IDatabaseAdministratorManager _databaseAdministratorManager;
        private readonly IServerAdminManager _adminManager;
        /// <summary>
        /// Reservation store. Each mutation below is followed by NotifyReservations;
        /// ReplaceLicenseAsync also uses it to move reservations between licenses.
        /// </summary>
        private readonly IReservationSettingsConnector _reservationConnector;
        private readonly IServerAdminCallback _adminCallback;
        /// <summary>
        /// Shared admin callback pool. The constructor registers _adminCallback globally, and
        /// GetDatabaseCore registers it again per database name as each database is opened.
        /// </summary>
        private readonly IAdminCallbackPool _adminCallbackPool;
        private readonly ILicenseConnectionPool _licenseConnectionPool;
        private readonly IFileArchiveOperationsFactory _fileArchiveOperationsFactory;
        private readonly IFileArchiveOperationsPool _fileArchiveOperationsPool;
        /// <summary>
        /// Event kinds handed to every AdminActionLogger that GetDatabaseCore creates.
        /// </summary>
        private readonly HashSet<EventKind> _ignoreUserActionsLogging;
        private readonly IFileArchiveConfiguration _fileArchiveConfiguration;
        /// <summary>
        /// Created once per instance and given to the operations factory. GetFileArchiveCheckResult
        /// asks the same logger for log paths, so results are read from where the operations write
        /// them.
        /// </summary>
        private readonly FileArchiveOperationLogger _faOperationsLogger;
        private readonly IDatabaseLogicFactory _databaseLogicFactory;
        private readonly IFileSystemProvider _fileSystemProvider;
        /// <summary>
        /// Whether this is null picks the license and session mode. Non-null means licenses are
        /// written to the configuration database and sessions are released through it. Null means
        /// licenses live as files in the local license folder and the license pool handles
        /// sessions.
        /// </summary>
        private readonly IRedisEventsManager _redisEventsManager;
        private readonly IAuthenticationObject _auth;
        /// <summary>
        /// Computed once from the authenticated endpoint and reused for each logged change.
        /// </summary>
        private readonly string _ipAddress;

        /// <summary>
        /// Wrappers of this form run the synchronous method before returning. Exceptions are
        /// therefore thrown straight to the caller rather than stored in the returned task.
        /// </summary>
        public Task<List<AdminDatabaseInfo>> GetDatabaseInfoListAsync()
        {
            return Task.FromResult(GetDatabaseInfoList());
        }

        /// <summary>
        /// The whole folder list string becomes a single FileArchiveRecord. Admins are notified
        /// only after creation completes; if creation throws, no changeset is sent.
        /// </summary>
        public async Task CreateDatabaseAsync(string databaseName, string databaseDirectory, string fileArchiveFoldersList)
        {
            await _databaseAdministratorManager.CreateDatabaseAsync(databaseName, databaseDirectory, new FileArchiveRecord(fileArchiveFoldersList));
            _adminCallbackPool.NotifyChangeset(new DatabaseChangeset(databaseName));
        }

        public async Task CreateDatabase2Async(string databaseName, string databaseDirectory, FileArchiveRecord fileArchiveRecord)
        {
            await _databaseAdministratorManager.CreateDatabaseAsync(databaseName, databaseDirectory, fileArchiveRecord);
            _adminCallbackPool.NotifyChangeset(new DatabaseChangeset(databaseName));
        }

        /// <summary>
        /// Each folder string becomes its own FileArchiveRecord, so a list of three folders yields
        /// three records.
        /// </summary>
        public Task AddDatabaseAsync(string databaseName, string databaseFilename, List<string> faFolders)
        {
            AddDatabase(databaseName, databaseFilename, faFolders.Select(x => new FileArchiveRecord(x)).ToList());
            return Task.CompletedTask;
        }

        public Task AddDatabase2Async(string databaseName, string databaseFilename, List<FileArchiveRecord> faRecords)
        {
            AddDatabase(databaseName, databaseFilename, faRecords);
            return Task.CompletedTask;
        }

        public Task AddDatabase3Async(AddDatabaseRequest addDatabaseRequest)
        {
            AddDatabase(addDatabaseRequest);
            return Task.CompletedTask;
        }

        public Task DetachDatabaseAsync(string databaseName)
        {
            DetachDatabase(databaseName);
            return Task.CompletedTask;
        }

        public Task DetachAsNewDatabaseAsync(string databaseName)
        {
            DetachAsNewDatabase(databaseName);
            return Task.CompletedTask;
        }

        public Task<IEnumerable<FileSystemNode>> GetFileSystemNodesAsync(FileSystemNode parent, string fileExtensionFilter, bool showNetworkFolders)
        {
            return Task.FromResult(GetFileSystemNodes(parent, fileExtensionFilter, showNetworkFolders));
        }

        public Task RenameFolderAsync(string oldPath, string newPath)
        {
            RenameFolder(oldPath, newPath);
            return Task.CompletedTask;
        }

        public Task DeleteFolderAsync(string path)
        {
            DeleteFolder(path);
            return Task.CompletedTask;
        }

        public Task CreateFolderAsync(string path)
        {
            CreateFolder(path);
            return Task.CompletedTask;
        }

        public Task<long> GetFreeSpaceAsync(string path)
        {
            return Task.FromResult(GetFreeSpace(path));
        }

        public Task<string> GetParentFolderAsync(string filePath)
        {
            return Task.FromResult(GetParentFolder(filePath));
        }

        /// <summary>
        /// The raw int is cast to DatabaseState by SetDatabaseState before reaching the manager.
        /// </summary>
        public Task SetDatabaseStateAsync(string databaseName, int state)
        {
            SetDatabaseState(databaseName, state);
            return Task.CompletedTask;
        }

        public Task<List<DPerson>> LoadPeopleAsync(string databaseName)
        {
            return Task.FromResult(LoadPeople(databaseName));
        }

        /// <summary>
        /// Delta variant: the database logic returns only people changed after lastKnownChange,
        /// unlike the full snapshot overload above.
        /// </summary>
        public Task<List<DPerson>> LoadPeopleAsync(string databaseName, long lastKnownChange)
        {
            return Task.FromResult(LoadPeople(databaseName, lastKnownChange));
        }

        public Task<IEnumerable<string>> GetDomainsAsync()
        {
            return Task.FromResult(GetDomains());
        }

        public Task<IEnumerable<AdUser>> GetAdUsersAsync(string domainName, string searchRequest)
        {
            return Task.FromResult(GetAdUsers(domainName, searchRequest));
        }

        public Task<AdUser> GetAdUserAsync(string sid, string domainName)
        {
            return Task.FromResult(GetAdUser(sid, domainName));
        }

        public Task<IEnumerable<LdapUser>> FindLdapUsersAsync(string searchRequest)
        {
            return GetLdapUsersAsync(searchRequest);
        }

        public Task<LdapUser> FindLdapUserAsync(string userId)
        {
            return GetLdapUserAsync(userId);
        }

        public Task<UrlHandlerConfiguration> GetUrlHandlerConfigurationAsync()
        {
            return Task.FromResult(_adminManager.GetUrlHandlerConfiguration());
        }

        public Task SetUrlHandlerConfigurationAsync(UrlHandlerConfiguration config)
        {
            _adminManager.SetUrlHandlerConfiguration(config);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Only the ids of the passed persons are used, collected into a set so the predicate is a
        /// constant-time lookup. Duplicate ids collapse, and an empty input yields a predicate that
        /// matches nobody.
        /// </summary>
        public Task SyncPeopleAsync(string databaseName, IEnumerable<DPerson> personsForSync)
        {
            var idsToSync = new HashSet<int>(personsForSync.Select(x => x.Id));
            return SyncPeopleCoreAsync(databaseName, p => idsToSync.Contains(p.Id));
        }

        /// <summary>
        /// Selects every person not marked deleted.
        /// </summary>
        public Task SyncAllPeopleAsync(string databaseName)
        {
            return SyncPeopleCoreAsync(databaseName, p => p.IsDeleted.Equals(false));
        }

        /// <summary>
        /// The logic computes a changeset from the matching people. Applying it through
        /// ChangePeopleAsync means synced changes are logged, broadcast and cleaned up for deleted
        /// people in the same way as manual edits.
        /// </summary>
        private async Task SyncPeopleCoreAsync(string databaseName, Func<INPerson, bool> shouldSync)
        {
            var (_, databaseLogic, _) = GetDatabase(databaseName);
            var changeset = await databaseLogic.SyncPeopleAsync(shouldSync);
            await ChangePeopleAsync(databaseName, changeset);
        }

        public Task<List<DOrganisationUnit>> LoadOrganisationUnitsAsync(string databaseName)
        {
            return Task.FromResult(LoadOrganisationUnits(databaseName));
        }

        public Task<List<DOrganisationUnit>> LoadOrganisationUnitsAsync(string databaseName, long lastKnownChange)
        {
            return Task.FromResult(LoadOrganisationUnits(databaseName, lastKnownChange));
        }

        public Task<DMetadata> GetMetadataAsync(string databaseName, long localVersion)
        {
            return Task.FromResult(GetMetadata(databaseName, localVersion));
        }

        public Task RenameDatabaseAsync(string oldName, string newName)
        {
            RenameDatabase(oldName, newName);
            return Task.CompletedTask;
        }

        public Task<IEnumerable<DServerAdministrator>> GetServerAdministratorsAsync()
        {
            return Task.FromResult(GetServerAdministrators());
        }

        public Task CreateServerAdministratorAsync(DServerAdministrator admin, string protectedPassword)
        {
            CreateServerAdministrator(admin, protectedPassword);
            return Task.CompletedTask;
        }

        public Task UpdateServerAdministratorAsync(DServerAdministrator admin, string protectedPassword)
        {
            UpdateServerAdministrator(admin, protectedPassword);
            return Task.CompletedTask;
        }

        public Task DeleteServerAdministratorAsync(DServerAdministrator admin)
        {
            DeleteServerAdministrator(admin);
            return Task.CompletedTask;
        }

        public Task GetLicenseConnectionsAsync()
        {
            GetLicenseConnections();
            return Task.CompletedTask;
        }

        public Task GetLicenseConnectionsAsync(Guid licenseId)
        {
            GetLicenseConnections(licenseId);
            return Task.CompletedTask;
        }

        public Task AttrSearchRebuildIndexAsync(string databaseName)
        {
            AttrSearchRebuildIndex(databaseName);
            return Task.CompletedTask;
        }

        public Task UpdateReservationsAsync(DReservation value)
        {
            UpdateReservations(value);
            return Task.CompletedTask;
        }

        public Task<IEnumerable<DReservation>> GetReservationsAsync()
        {
            return Task.FromResult(GetReservations());
        }

        public Task DeleteReservationByDataBaseIdAsync(Guid databaseId)
        {
            DeleteReservationByDataBaseId(databaseId);
            return Task.CompletedTask;
        }

        public Task DeleteReservationByIdAsync(Guid id)
        {
            DeleteReservationById(id);
            return Task.CompletedTask;
        }

        public Task DeleteReservationByOrUnitIdAsync(Guid databaseId, int orgUnitId)
        {
            DeleteReservationByOrUnitId(databaseId, orgUnitId);
            return Task.CompletedTask;
        }

        /// <summary>
        /// This overload passes licenseId through to the reservation store, which returns a count
        /// per product id.
        /// </summary>
        public Task<Dictionary<int, int>> GetReservationsCountByProductsAsync(IEnumerable<int> products, Guid licenseId)
        {
            return Task.FromResult(GetReservationsCountByProducts(products, licenseId));
        }

        public Task<IEnumerable<DActiveSession>> GetActiveSessionsAsync(int productId)
        {
            return GetActiveSessionsAsync();
        }

        public Task<DFileArchiveCheckState> GetFileArchiveCheckStateAsync(string databaseName)
        {
            return Task.FromResult(GetFileArchiveCheckState(databaseName));
        }

        public Task<byte[]> GetFileArchiveCheckResultAsync(string databaseName, DateTime checkTimestamp)
        {
            return Task.FromResult(GetFileArchiveCheckResult(databaseName, checkTimestamp));
        }

        /// <summary>
        /// validateUnlinkedFiles defaults to false, and that default is carried through to the
        /// synchronous starter and the factory.
        /// </summary>
        public Task StartFileArchiveCheckAsync(string databaseName, bool validateChecksum, bool validateUnlinkedFiles = false)
        {
            StartFileArchiveCheck(databaseName, validateChecksum, validateUnlinkedFiles);
            return Task.CompletedTask;
        }

        public Task StopFileArchiveCheckAsync(string databaseName)
        {
            StopFileArchiveCheck(databaseName);
            return Task.CompletedTask;
        }

        public Task<DFileArchiveCheckState> GetFileMigrationCheckStateAsync(string databaseName)
        {
            return Task.FromResult(GetFileMigrationCheckState(databaseName));
        }

        /// <summary>
        /// Overload without a parent object: it forwards Guid.Empty as parentObjectId.
        /// </summary>
        public Task StartFileMigrationCheckAsync(string databaseName, Guid faFrom, DateTime from, DateTime to, bool all, bool actual, string extMask)
            => StartFileMigrationCheckAsync(databaseName, faFrom, from, to, all, actual, extMask, Guid.Empty);

        public Task StartFileMigrationCheckAsync(string databaseName, Guid faFrom, DateTime from, DateTime to, bool all, bool actual, string extMask, Guid parentObjectId)
        {
            StartFileMigrationCheck(databaseName, faFrom, from, to, all, actual, extMask, parentObjectId);
            return Task.CompletedTask;
        }

        public Task StopFileMigrationCheckAsync(string databaseName)
        {
            StopFileMigrationCheck(databaseName);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Overload without a parent object: it forwards Guid.Empty as parentObjectId.
        /// </summary>
        public Task StartFileArchiveMigrationAsync(string databaseName, Guid faFrom, Guid faTo, DateTime from, DateTime to, bool all, bool actual, string extMask)
            => StartFileArchiveMigrationAsync(databaseName, faFrom, faTo, from, to, all, actual, extMask, Guid.Empty);

        public Task StartFileArchiveMigrationAsync(string databaseName, Guid faFrom, Guid faTo, DateTime from, DateTime to, bool all, bool actual, string extMask, Guid parentObjectId)
        {
            StartFileArchiveMigration(databaseName, faFrom, faTo, from, to, all, actual, extMask, parentObjectId);
            return Task.CompletedTask;
        }

        public Task StopFileArchiveMigrationAsync(string databaseName)
        {
            StopFileArchiveMigration(databaseName);
            return Task.CompletedTask;
        }

        public Task StartFileArchiveCleanupAsync(string databaseName, string targetFolder)
        {
            StartFileArchiveCleanup(databaseName, targetFolder);
            return Task.CompletedTask;
        }

        public Task StopFileArchiveCleanupAsync(string databaseName)
        {
            StopFileArchiveCleanup(databaseName);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Migration results come from the same per-database, per-timestamp log as check results.
        /// </summary>
        public Task<byte[]> GetFileArchiveMigrationResultAsync(string databaseName, DateTime checkTimestamp)
        {
            return Task.FromResult(GetFileArchiveMigrationResult(databaseName, checkTimestamp));
        }

        public Task CleanOperationAsync(string databaseName)
        {
            CleanOperation(databaseName);
            return Task.CompletedTask;
        }

        public Task SetLdapServerAsync(string url, bool enableSsl, string sslThumbprint, bool useVlv, string username, string password, LdapParameters ldapParameters)
        {
            SetLdapServer(url, enableSsl, sslThumbprint, useVlv, username, password, ldapParameters);
            return Task.CompletedTask;
        }

        public Task<LdapServer> GetLdapServerAsync()
        {
            return Task.FromResult(GetLdapServer());
        }

        public Task SetActiveDirectoryAttributesMappingAsync(ActiveDirectoryAttributesMapping activeDirectoryAttributesMapping)
        {
            SetActiveDirectoryAttributesMapping(activeDirectoryAttributesMapping);
            return Task.CompletedTask;
        }

        public Task<ActiveDirectoryAttributesMapping> GetActiveDirectoryAttributesMappingAsync()
        {
            return Task.FromResult(GetActiveDirectoryAttributesMapping());
        }

        /// <summary>
        /// Unpacks the request into positional arguments. The order must match the manager's
        /// parameter list, since several arguments share types.
        /// </summary>
        public Task<List<DAdminAction>> GetAdminJournalItemsAsync(AdminJournalRequest request)
        {
            return _adminManager.GetAdminActionsAsync(request.UserName, request.Ip, request.StartDate, request.EndDate,
                request.EventKinds, request.FromId, request.Count);
        }

        public Task<List<ServerExtensionInfo>> ListExtensionsAsync(string databaseName)
        {
            return Task.FromResult(ListExtensions(databaseName));
        }

        /// <summary>
        /// The dependencies are stored first, because the file archive configuration read from the
        /// provider is needed to build the operations factory at the end. _auth must already carry
        /// an endpoint, since the IP string is taken from it here.
        /// </summary>
        public AdminObject(IDatabaseProvider databaseProvider,
            INotificationServiceRegistry callbackPool,
            IPersonNotifierRegistry notifier,
            IDatabaseAdministratorManager databaseAdministratorManager,
            IServerAdminManager adminManager,
            IReservationSettingsConnector reservationConnector,
            IServerAdminCallback adminCallback,
            IAdminCallbackPool adminCallbackPool,
            ILicenseConnectionPool licenseConnectionPool,
            IDatabaseLogicFactory databaseLogicFactory,
            IFileSystemProvider fileSystemProvider,
            IAuthenticationObject auth,
            IFileArchiveOperationsPool faOpsPool,
            IServerStorageFactory storageFactory,
            IRedisEventsManager redisEventsManager,
            HashSet<EventKind> ignoreUserActionsLogging)
        {
            _databaseProvider = databaseProvider;
            _callbackPool = callbackPool;
            _notifier = notifier;
            _databaseAdministratorManager = databaseAdministratorManager;
            _adminManager = adminManager;
            _reservationConnector = reservationConnector;
            _adminCallback = adminCallback;
            _adminCallbackPool = adminCallbackPool;
            _licenseConnectionPool = licenseConnectionPool;

            // Read once and shared by the operations factory and GetFaManagerForDatabase, so both
            // see the same cached file archives.
            _fileArchiveConfiguration = _databaseProvider.GetFileArchiveConfiguration();
            _databaseLogicFactory = databaseLogicFactory;
            _fileSystemProvider = fileSystemProvider;
            _auth = auth;
            _ipAddress = _auth.EndPoint.Address.ToString();
            _fileArchiveOperationsPool = faOpsPool;
            _ignoreUserActionsLogging = ignoreUserActionsLogging;

            // Subscribes this session to global admin notifications. DisposeAsync removes this
            // registration, so the object stays subscribed until it is disposed.
            _adminCallbackPool.RegisterCallback(_adminCallback);
            _redisEventsManager = redisEventsManager;
            // Each session gets its own operation logger, and the factory below receives that same
            // instance.
            _faOperationsLogger = new FileArchiveOperationLogger();
            _fileArchiveOperationsFactory = new FileArchiveOperationsFactory(_fileArchiveConfiguration, _faOperationsLogger,
                storageFactory);
        }

        /// <summary>
        /// Undoes the constructor's global registration only. The per-database registrations made
        /// in GetDatabaseCore are not touched here. No asynchronous work is done.
        /// </summary>
        public ValueTask DisposeAsync()
        {
            _adminCallbackPool.UnregisterCallback(_adminCallback);
            return ValueTask.CompletedTask;
        }

        /// <summary>
        /// The manager is checked first, so an unknown name fails with a plain "does not exist"
        /// error before any open is attempted. GetDatabase then opens and caches the database; its
        /// return value is discarded.
        /// </summary>
        public void OpenDatabase(string databaseName)
        {
            var databaseFile = _databaseAdministratorManager.GetDatabaseFile(databaseName);
            if (string.IsNullOrEmpty(databaseFile))
                throw new PilotServerException("Selected database does not exist");
            GetDatabase(databaseName);
        }

        public List<AdminDatabaseInfo> GetDatabaseInfoList()
        {
            return _databaseAdministratorManager.GetDatabaseInfoList();
        }

        public void CreateDatabase(string databaseName, string databaseDirectory, FileArchiveRecord fileArchiveFoldersList)
        {
            // Blocks on the async manager call. GetAwaiter().GetResult() rethrows the original
            // exception rather than an AggregateException. The notification is sent only after the
            // call succeeds.
            _databaseAdministratorManager.CreateDatabaseAsync(databaseName, databaseDirectory, fileArchiveFoldersList).GetAwaiter().GetResult();
            _adminCallbackPool.NotifyChangeset(new DatabaseChangeset(databaseName));
        }

        public void AddDatabase(string databaseName, string databaseFilename, List<FileArchiveRecord> faFolders)
        {
            _databaseAdministratorManager.AddDatabaseAsync(databaseName, databaseFilename, faFolders).GetAwaiter().GetResult();
            _adminCallbackPool.NotifyChangeset(new DatabaseChangeset(databaseName));
        }

        public void AddDatabase(AddDatabaseRequest addDatabaseRequest)
        {
            // Same flow as the overload above, with the name taken from the request for the
            // notification.
            _databaseAdministratorManager.AddDatabaseAsync(addDatabaseRequest).GetAwaiter().GetResult();
            _adminCallbackPool.NotifyChangeset(new DatabaseChangeset(addDatabaseRequest.DatabaseName));
        }
        
        public void SetDatabaseState(string databaseName, int state)
        {
            // The int is converted with a plain enum cast, which accepts any value. Interpreting
            // the state is left to the manager.
            _databaseAdministratorManager.SetDatabaseState(databaseName, (DatabaseState)state);
            _adminCallbackPool.NotifyChangeset(new DatabaseChangeset(databaseName));
        }

        public void RenameDatabase(string oldName, string newName)
        {
            _databaseAdministratorManager.RenameDatabase(oldName, newName);
            _adminCallbackPool.NotifyChangeset(new DatabaseChangeset(oldName));
        }

        public void DetachDatabase(string databaseName)
        {
            // Clients of the database are unregistered from notifications before the manager
            // detaches it. The admin changeset is sent afterwards so admin views refresh to the
            // new state.
            _callbackPool.UnregisterClients(databaseName);
            _databaseAdministratorManager.DetachDatabase(databaseName);
            _adminCallbackPool.NotifyChangeset(new DatabaseChangeset(databaseName));
        }

        public void DetachAsNewDatabase(string databaseName)
        {
            // Same order as DetachDatabase: client registrations first, then the manager call,
            // then the admin notification.
            _callbackPool.UnregisterClients(databaseName);
            _databaseAdministratorManager.DetachAsNewDatabase(databaseName);
            _adminCallbackPool.NotifyChangeset(new DatabaseChangeset(databaseName));
        }

        public IEnumerable<FileSystemNode> GetFileSystemNodes(FileSystemNode parent, string fileExtensionFilter, bool showNetworkFolders)
        {
            return _fileSystemProvider.GetChildNodes(parent, fileExtensionFilter, showNetworkFolders);
        }

        public void RenameFolder(string oldPath, string newPath)
        {
            // UsingCatch turns IOException (including directory-not-found) into
            // PilotServerException. Other exceptions, such as UnauthorizedAccessException, pass
            // through unchanged.
            UsingCatch(() => Directory.Move(oldPath, newPath));
        }

        public void DeleteFolder(string path)
        {
            // The true flag deletes the folder together with all its files and subfolders.
            UsingCatch(() => Directory.Delete(path, true));
        }

        public void CreateFolder(string path)
        {
            // Directory.CreateDirectory succeeds silently on an existing folder. This explicit
            // check is what reports a duplicate path as an error.
            if (Directory.Exists(path))
                throw new PilotServerException($@"Directory {path} already exists");
            UsingCatch(() => Directory.CreateDirectory(path));
        }

        public long GetFreeSpace(string path)
        {
            return UsingCatch(() => FileHelper.GetFreeSpace(path));
        }

        public string GetParentFolder(string filePath)
        {
            // Path.GetDirectoryName strips the last segment, so a path to a database file yields
            // its containing folder. It returns null for a root path or null input, and that null
            // is returned as is.
            return UsingCatch(() => Path.GetDirectoryName(filePath));
        }

        public void SetLdapServer(string url, bool enableSsl, string sslThumbprint, bool useVlv, string username, string password, LdapParameters ldapParameters)
        {
            _adminManager.SetLdapServer(url, enableSsl, sslThumbprint, useVlv, username, password, ldapParameters);
        }

        public LdapServer GetLdapServer()
        {
            return _adminManager.GetLdapServer();
        }

        public void SetActiveDirectoryAttributesMapping(ActiveDirectoryAttributesMapping activeDirectoryAttributesMapping)
        {
            _adminManager.SetActiveDirectoryAttributesMapping(activeDirectoryAttributesMapping);
        }
        public ActiveDirectoryAttributesMapping GetActiveDirectoryAttributesMapping()
        {
            return _adminManager.GetActiveDirectoryAttributesMapping();
        }

        /// <summary>
        /// Imports the user from AD
        /// </summary>
        /// <param name="databaseName">Database name for importing user</param>
        /// <param name="sid">SID if the user (unique identifier)</param>
        /// <param name="domainName">Domain name from which the user is imported</param>
        public async Task<DPerson> ImportAdPersonAsync(string databaseName, string sid, string domainName)
        {
            // Looks the user up through the database's own domain provider. It then submits a
            // create change (no old value) and returns the first changed person. If the result
            // holds no people, First throws InvalidOperationException.
            var (database, _, _) = GetDatabase(databaseName);

            var domainUser = database.DomainInfoProvider.GetAdUser(sid, domainName);
            if (domainUser == null)
                throw new PilotServerException($@"cannot find ad user with sid: {sid} and domain name: {domainName}");

            var changeset = new DPersonChangeset(new DPersonChangeData(null, domainUser.AsPerson()));
            var result = await ChangePeopleAsync(databaseName, changeset);
            return result.ChangedPeople.First();
        }

        /// <summary>
        /// Импортирует пользователя LDAP
        /// </summary>
        /// <param name="databaseName">База данных, в которую производится импорт</param>
        /// <param name="ldapLogin">Логин, по которому производится импорт</param>
        public async Task<DPerson> ImportLdapPersonAsync(string databaseName, string ldapLogin)
        {
            // Same flow as the AD import, but lookup is by login through the asynchronous LDAP
            // query. The error text refers to the login as a DN.
            var (database, _, _) = GetDatabase(databaseName);

            var ldapUser = await database.DomainInfoProvider.GetLdapUserAsync(ldapLogin);
            if (ldapUser == null)
                throw new PilotServerException($@"cannot find LDAP user with DN: {ldapLogin}");

            var changeset = new DPersonChangeset(new DPersonChangeData(null, ldapUser.AsPerson()));
            var result = await ChangePeopleAsync(databaseName, changeset);
            return result.ChangedPeople.First();
        }

        public IEnumerable<string> GetDomains()
        {
            return _adminManager.GetDomains();
        }

        public IEnumerable<AdUser> GetAdUsers(string domainName, string searchRequest)
        {
            // ToList materialises the manager's sequence, so the search runs here and not later
            // during enumeration.
            return _adminManager.GetAdUsers(domainName, searchRequest).ToList();
        }

        public Task<IEnumerable<LdapUser>> GetLdapUsersAsync(string searchRequest)
        {
            return _adminManager.GetLdapUsersAsync(searchRequest);
        }

        public Task<LdapUser> GetLdapUserAsync(string userId)
        {
            return _adminManager.GetLdapUserAsync(userId);
        }

        public AdUser GetAdUser(string sid, string domainName)
        {
            return _adminManager.GetAdUser(sid, domainName);
        }

        public List<DPerson> LoadPeople(string databaseName)
        {
            var (database, _, _) = GetDatabase(databaseName);
            // Full snapshot built from the in-memory People collection, taking each entry's Dto.
            return database.People.Select(x => x.Value.Dto).ToList();
        }

        public List<DPerson> LoadPeople(string databaseName, long lastKnownChange)
        {
            var (_, logic, _) = GetDatabase(databaseName);
            return logic.GetPeople(lastKnownChange);
        }

        public async Task<DPersonOrganisationUnitChangesetResult> UpdatePersonAsync(string databaseName, DPerson person, string password = null)
        {
            var (database, _, _) = GetDatabase(databaseName);
            var changeset = person.AsChangeset(database.People, password);
            var updateResult = await ChangePeopleAsync(databaseName, changeset);
            return new DPersonOrganisationUnitChangesetResult(updateResult.ChangedOrgUnits, updateResult.ChangedPeople);
        }

        /// <summary>
        /// Central path for people changes. The logic applies the changeset and logs it under this
        /// admin's login and IP. Both pools are then notified, and finally each deleted person's
        /// client and person registrations are removed. Because notification comes first, deleted
        /// people's clients are still registered when the changeset is sent.
        /// </summary>
        public async Task<DOrgStructureChangeResult> ChangePeopleAsync(string databaseName, DPersonChangeset changeset)
        {
            (IDatabase _, IDatabaseLogic databaseLogic, IAdminActionLogger adminActionLogger) = GetDatabase(databaseName);
            DOrgStructureChangeResult result = await databaseLogic.ChangePeopleByServerAdminAsync(changeset, _ipAddress, _auth.UserLogin, adminActionLogger);

            OnPeopleChanged(databaseName, result.ChangedPeople);
            OnOrganisationUnitChanged(databaseName, result.ChangedOrgUnits);
            // Deleted people are found by their IsDeleted flag in the returned list. Their clients
            // are unregistered by login, and their person registration by id.
            foreach (DPerson person in result.ChangedPeople.Where(x => x.IsDeleted))
            {
                _callbackPool.UnregisterClientByLogin(databaseName, person.Login);
                await _notifier.UnregisterPersonAsync(databaseName, person.Id);
            }

            return result;
        }

        /// <summary>
        /// Applies an org-unit changeset and notifies about both lists. A unit change can alter
        /// people as well, so both are broadcast. No registrations are removed here.
        /// </summary>
        public async Task<DOrgStructureChangeResult> ChangeOrganisationUnitsAsync(string databaseName, DOrganisationUnitChangeset changeset)
        {
            var (_, databaseLogic, adminActionLogger) = GetDatabase(databaseName);

            DOrgStructureChangeResult result = await databaseLogic.ChangeOrganisationUnitsByServerAdminAsync(changeset, _ipAddress, _auth.UserLogin, adminActionLogger);
            
            OnPeopleChanged(databaseName, result.ChangedPeople);
            OnOrganisationUnitChanged(databaseName, result.ChangedOrgUnits);

            return result;
        }

        public async Task<DPerson> CreatePersonAsync(string databaseName, DPerson person, string encryptedPassword)
        {
            // Validation happens before any change is built, so invalid input never reaches the
            // database logic.
            if (person == null)
            {
                throw new PilotServerException("Your should specify the person");
            }

            if (string.IsNullOrEmpty(person.Login))
            {
                throw new PilotServerException("Login can not be null or empty");
            }

            if (string.IsNullOrEmpty(person.Sid) && (person.Login.Contains("\\") || person.Login.Contains("/")))
            {
                throw new PilotServerException("Illegal characters in login");
            }

            var change = new DPersonChangeData(null, person, encryptedPassword);
            var changeset = new DPersonChangeset(change);
            var result = await ChangePeopleAsync(databaseName, changeset);
            // The null-conditional returns null if ChangedPeople is null. An empty list still
            // makes First throw.
            return result.ChangedPeople?.First();
        }

        public List<DOrganisationUnit> LoadOrganisationUnits(string databaseName)
        {
            var (database, _, _) = GetDatabase(databaseName);
            // Full snapshot from the in-memory OrganisationUnits collection.
            return database.OrganisationUnits.Select(x=>x.Value.Dto).ToList();
        }

        public List<DOrganisationUnit> LoadOrganisationUnits(string databaseName, long lastKnownChange)
        {
            var (_, logic, _) = GetDatabase(databaseName);
            // Delta variant: only units changed after lastKnownChange.
            return logic.GetOrganisationUnits(lastKnownChange);
        }

        public async Task<DPersonOrganisationUnitChangesetResult> ChangeOrganisationUnitAsync(string databaseName, DOrganisationUnitChangesetData data)
        {
            var (database, databaseLogic, adminActionLogger) = GetDatabase(databaseName);
            // AsChangeset builds old/new pairs against the current in-memory units.
            var changeset = data.AsChangeset(database.OrganisationUnits);

            DOrgStructureChangeResult changed = await databaseLogic.ChangeOrganisationUnitsByServerAdminAsync(changeset, _ipAddress, _auth.UserLogin, adminActionLogger);

            // Notifications use the opened database's Name, not the argument string.
            OnPeopleChanged(database.Name, changed.ChangedPeople);
            OnOrganisationUnitChanged(database.Name, changed.ChangedOrgUnits);

            var result = new DPersonOrganisationUnitChangesetResult(changed.ChangedOrgUnits, changed.ChangedPeople);
            // A created id is computed from the change result only when the request contained a
            // creation.
            if (data.Created != null)
                result.CreatedId = data.GetCreatedId(changed);

            return result;
        }

        public async Task<DPersonOrganisationUnitChangesetResult> MoveOrganisationUnitsAsync(string databaseName, IEnumerable<int> orgUnitsToMove, int newParent)
        {
            var (database, databaseLogic, adminActionLogger) = GetDatabase(databaseName);
            var changes = new List<DOrganisationUnitChangeData>();
            // Each unit is cloned and only its ParentId is changed. The original Dto and the
            // modified clone form one change entry. All moves go into a single changeset, so they
            // are applied and logged together. Duplicate ids produce duplicate entries, and an
            // empty list still submits an empty changeset.
            foreach (var orgUnitId in orgUnitsToMove)
            {
                var orgUnit = database.OrganisationUnits[orgUnitId];
                var changed = orgUnit.Clone();
                changed.ParentId = newParent;
                changes.Add(new DOrganisationUnitChangeData(orgUnit.Dto, changed));
            }

            var changeset = new DOrganisationUnitChangeset(changes.ToArray());
            var result = await databaseLogic.ChangeOrganisationUnitsByServerAdminAsync(changeset, _ipAddress, _auth.UserLogin, adminActionLogger);

            OnPeopleChanged(database.Name, result.ChangedPeople);
            OnOrganisationUnitChanged(database.Name, result.ChangedOrgUnits);

            return new DPersonOrganisationUnitChangesetResult(result.ChangedOrgUnits, result.ChangedPeople);
        }

        public async Task<DPersonOrganisationUnitChangesetResult> SetPeopleOnPositionAsync(string databaseName, DPersonOnPositionData data)
        {
            var (database, databaseLogic, adminActionLogger) = GetDatabase(databaseName);
            // The position data is converted into an org-unit changeset against the current units,
            // then applied like any other unit change.
            var result = await databaseLogic.ChangeOrganisationUnitsByServerAdminAsync(data.AsChangeset(database.OrganisationUnits), _ipAddress, _auth.UserLogin, adminActionLogger);

            OnPeopleChanged(database.Name, result.ChangedPeople);
            OnOrganisationUnitChanged(database.Name, result.ChangedOrgUnits);
            return new DPersonOrganisationUnitChangesetResult(result.ChangedOrgUnits, result.ChangedPeople);
        }

        /// <summary>
        /// An empty list sends nothing. Otherwise only the highest LastChange is broadcast, so
        /// listeners fetch everything newer than what they know. For values 41, 57 and 43, the
        /// changeset carries 57.
        /// </summary>
        private void OnPeopleChanged(string databaseName, IReadOnlyList<DPerson> changed)
        {
            if (changed.Count == 0)
            {
                return;
            }
            var lastChanged = changed.Max(p => p.LastChange);
            _adminCallbackPool.NotifyChangeset(databaseName, new PersonChangeset(lastChanged));
            _callbackPool.NotifyChangeset(databaseName, new PersonChangeset(lastChanged));
        }

        /// <summary>
        /// Same rule as OnPeopleChanged, applied to organisation units: nothing on empty, otherwise
        /// the maximum LastChange is sent to both pools.
        /// </summary>
        private void OnOrganisationUnitChanged(string databaseName, IReadOnlyList<DOrganisationUnit> changed)
        {
            if (changed.Count == 0)
            {
                return;
            }
            var lastChanged = changed.Max(ou => ou.LastChange);
            _adminCallbackPool.NotifyChangeset(databaseName, new OrganisationUnitChangeset(lastChanged));
            _callbackPool.NotifyChangeset(databaseName, new OrganisationUnitChangeset(lastChanged));
        }

        public DMetadata GetMetadata(string databaseName, long localVersion)
        {
            var (database, _, _) = GetDatabase(databaseName);
            // Returns the current metadata Dto of the opened database.
            return database.Metadata.Dto;
        }

        public async Task<long> UpdateMetadataAsync(string databaseName, DMetadata metadata)
        {
            var (_, databaseLogic, logger) = GetDatabase(databaseName);
            // The logic saves and logs the metadata and returns the new version. That version is
            // broadcast to admins and clients and then returned.
            long version = await databaseLogic.UpdateMetadataAsync(_ipAddress, _auth.UserLogin, metadata, logger);
            _adminCallbackPool.NotifyChangeset(databaseName, new DMetadataChangeset(version));
            _callbackPool.NotifyChangeset(databaseName, new DMetadataChangeset(version));

            return version;
        }

        public IEnumerable<DServerAdministrator> GetServerAdministrators()
        {
            return _adminManager.GetServerAdministrators();
        }

        public void CreateServerAdministrator(DServerAdministrator admin, string protectedPassword)
        {
            // The password arrives encrypted and is decrypted with AesEx before the manager sees
            // it. The acting login and endpoint are recorded with the change.
            _adminManager.CreateAdministrator(admin, AesEx.DecryptAes(protectedPassword), _auth.UserLogin, _auth.EndPoint);
        }

        public void UpdateServerAdministrator(DServerAdministrator admin, string protectedPassword)
        {
            var password = AesEx.DecryptAes(protectedPassword);
            // An empty decrypted password is passed on as null rather than as an empty string.
            _adminManager.UpdateAdministrator(admin, string.IsNullOrEmpty(password) ? null : password, _auth.UserLogin, _auth.EndPoint);
        }

        public void DeleteServerAdministrator(DServerAdministrator admin)
        {
            _adminManager.DeleteAdministrator(admin, _auth.UserLogin, _auth.EndPoint);
        }

        /// <summary>
        /// Failures are not thrown. The error text is logged and returned, and an empty string
        /// means success. An invalid cast of the configuration in scalable mode is caught the same
        /// way.
        /// </summary>
        public async Task<string> UploadLicenseToServerAsync(byte[] buffer, string fileName)
        {
            var databasesConfiguration = _databaseProvider.GetConfiguration();
            try
            {
                using (var stream = new MemoryStream(buffer))
                {
                    // A file whose license XML cannot be parsed yields Guid.Empty here rather than
                    // an exception.
                    var licenseId = GetLicenseId(stream);
                    if (_redisEventsManager != null)
                    {
                        // Scalable mode stores the raw bytes with their id and file name in the
                        // configuration database, then raises a license-changed event.
                        var scalableConfig = (ServerConfigurationScale)databasesConfiguration;
                        scalableConfig.ConfigDbConnector.WriteLicenseConfig(buffer, licenseId, fileName);
                        _redisEventsManager.NotifyLicenseChanged();
                    }
                    else
                    {
                        // Local mode writes the file into the license folder, creating the folder
                        // first if it is missing.
                        var licenseFilePath = SpecialDirectoryProvider.GetLicensesFileName(fileName);
                        if (!Directory.Exists(SpecialDirectoryProvider.LicenseFolder))
                            Directory.CreateDirectory(SpecialDirectoryProvider.LicenseFolder);
                        FileUtils.PutFileChunkToServer(licenseFilePath, buffer, 0);
                        // GetLicenseId read the stream to its end. The position must be reset, or
                        // the pool would receive an empty stream.
                        stream.Position = 0;
                        await _licenseConnectionPool.AddLicenseAsync(stream, fileName);
                    }
                }
                return string.Empty;
            }
            catch (Exception e)
            {
                var error = "Unable to save license: " + e.Message;
                LogManager.GetLogger(typeof(AdminObject)).Error(error, e);
                return error;
            }
        }

        /// <summary>
        /// Reservations are moved to the new license id before the old license is deleted. When the
        /// new file carries the same id, reservation deletion is turned off so the moved
        /// reservations survive. Replacing A with B moves A's reservations to B; replacing A with a
        /// renewed A keeps them.
        /// </summary>
        public async Task ReplaceLicenseAsync(byte[] buffer, string fileName, Guid licenseToReplace)
        {
            bool needToDeleteReservation = true;
            using (var stream = new MemoryStream(buffer))
            {
                var licenseId = GetLicenseId(stream);
                if (licenseId == licenseToReplace)
                    needToDeleteReservation = false;
                _reservationConnector.MoveToNewLicense(licenseToReplace, licenseId);
            }
            // Deletion runs before the upload, so the old license is gone before the new one is
            // stored.
            await DeleteLicenseFromServerAsync(licenseToReplace, needToDeleteReservation);
            await UploadLicenseToServerAsync(buffer, fileName);
        }

        public Task DeleteLicenseFromServerAsync(Guid licenseId)
        {
            return DeleteLicenseFromServerAsync(licenseId, true);
        }

        /// <summary>
        /// Errors are logged and swallowed, so callers see a completed task whether or not deletion
        /// succeeded.
        /// </summary>
        public async Task DeleteLicenseFromServerAsync(Guid licenseId, bool deleteReservation)
        {
            var databasesConfiguration = _databaseProvider.GetConfiguration();
            try
            {
                // if we want to release the license we shouldn't keep any reservations with it
                if (deleteReservation)
                    _reservationConnector.DeleteByLicense(licenseId);

                if (_redisEventsManager != null)
                {
                    var scalableConfig = (ServerConfigurationScale)databasesConfiguration;
                    // Scalable mode deletes the stored configuration, raises the event, tells
                    // admins the license list changed, and returns without touching local files.
                    scalableConfig.ConfigDbConnector.DeleteLicenseConfig(licenseId);
                    _redisEventsManager.NotifyLicenseChanged();
                    _adminCallbackPool.NotifyLicenseListChanged();
                    return;
                }

                var path = SpecialDirectoryProvider.LicenseFolder;
                // Every file in the license folder is parsed, and those whose license-id equals
                // the requested one are collected. A missing folder throws here and is caught
                // below.
                var files = Directory.GetFiles(path);
                var filesToDelete = new List<string>();
                foreach (var file in files)
                {
                    using (var stream = File.OpenRead(file))
                    {
                        var licenseIdInFile = GetLicenseId(stream);
                        if (licenseId == licenseIdInFile)
                            filesToDelete.Add(file);
                    }
                }
                
                // The license is removed from the holder before its files are deleted.
                await _licenseConnectionPool.LicenseHolder.RemoveLicenseAsync(licenseId);
                
                foreach (var file in filesToDelete)
                {
                    // Deletes each matched license file through FileUtils.SafeDelete.
                    FileUtils.SafeDelete(file);
                }
                
                _adminCallbackPool.NotifyLicenseListChanged();               
            }
            catch (Exception e)
            {
                var error = "Unable to delete license: " + e.Message;
                LogManager.GetLogger(typeof(AdminObject)).Error(error, e);
            }
        }

        /// <summary>
        /// Loads the whole XML document and takes the first "license-id" element at any depth, then
        /// parses its text as a Guid. Any failure is logged and returns Guid.Empty: invalid XML, a
        /// missing element, or text that is not a Guid. The stream is left at its end.
        /// </summary>
        private static Guid GetLicenseId(Stream stream)
        {
            try
            {
                var xmlDocument = new XmlDocument { PreserveWhitespace = true };
                xmlDocument.Load(stream);
                var licenseInfo = xmlDocument.GetElementsByTagName("license-id");
                return new Guid(licenseInfo[0].InnerText);
            }
            catch (Exception e)
            {
                LogManager.GetLogger(typeof(AdminObject)).Error("Failed to parse file", e);
                return Guid.Empty;
            }
        }

        /// <summary>
        /// The first entry of the holder's license data, or null when the list is empty.
        /// </summary>
        public async Task<byte[]> GetLicenseInformationAsync()
        {
            var licenses = await GetLicensesInformationAsync();
            return licenses.FirstOrDefault();
        }

        public Task<List<byte[]>> GetLicensesInformationAsync()
        {
            return _licenseConnectionPool.LicenseHolder.GetLicenseDataAsync();
        }

        public void GetLicenseConnections()
        {
            _licenseConnectionPool.NotifyAllLicensesAsync();
        }

        public void GetLicenseConnections(Guid licenseId)
        {
            _licenseConnectionPool.NotifyLicenseConnectionsAsync(licenseId);
        }

        public IEnumerable<DActiveSession> GetActiveSessions(int productId)
        {
            // Blocks on the async session query; productId does not reach it.
            return GetActiveSessionsAsync().GetAwaiter().GetResult();
        }

        public Task<Dictionary<int, int>> GetReservationsCountByProductsAsync(IEnumerable<int> products)
        {
            return Task.FromResult(new Dictionary<int, int>());
        }

        public Task<IEnumerable<DActiveSession>> GetActiveSessionsAsync()
        {
            return _licenseConnectionPool.GetActiveSessionsAsync();
        }

        public Task<Guid> AddFileArchiveToDatabaseAsync(string database, string faName, string faFolder)
        {
            // A single folder string is wrapped in a FileArchiveRecord and handled by the
            // record-based method.
            return AddFileArchiveToDatabase2Async(database, faName, new FileArchiveRecord(faFolder));
        }
        
        public async Task ReleaseSessionAsync(Guid sessionId)
        {
            // Session release follows the same mode switch as licenses: through the events manager
            // when present, otherwise through the license pool.
            if (_redisEventsManager != null)
            {
                await _redisEventsManager.ReleaseSessionAsync(sessionId);
                return;
            }
            await _licenseConnectionPool.NotifySessionReleaseAsync(sessionId);
        }

        public async Task<DImportConfiguration> ImportConfigurationAsync(DMetadata metadata, string databaseName)
        {
            // Input is validated first, so invalid metadata throws before the current metadata is
            // read or anything is saved.
            PersistedInputValidator.Validate(metadata);

            var currentMetadata = await GetMetadataAsync(databaseName, 0);

            // The importer starts from the database's current metadata and merges the imported
            // configuration into it.
            var configImporter = new ImportConfigurationController(currentMetadata);

            var result = await configImporter.ImportAsync(new SConfiguration { Metadata = metadata });

            // Saving through UpdateMetadataAsync means the import is logged and both pools get the
            // new version, the same as a manual metadata edit.
            await UpdateMetadataAsync(databaseName, result.Metadata);

            return result;
        }

        public Task<IdpImportMappings> GetIdpImportMappingsAsync()
        {
            var idp = _adminManager.GetOidcServer();
            // Yields null when no OIDC server is configured.
            return Task.FromResult(idp?.ImportMappings);
        }

        public Task<ScriptValidationResult> ValidateCSharpScriptAsync(string csharpScript)
        {
            // An empty or null script counts as valid without compiling.
            if (string.IsNullOrEmpty(csharpScript))
                return Task.FromResult(ScriptValidationResult.Success);

            // Compiles in diagnostics mode with the temp folder as working path. The compiler is
            // disposed once the result has been converted.
            using (var compiler = new CSharpCompiler(Path.GetTempPath()))
            {
                var compileResult = compiler.Compile(csharpScript, CompilerMode.Diagnostics);
                return Task.FromResult(compileResult.EmitResult.AsScriptValidationResult());
            }
        }

        public async Task<IEnumerable<DCounter>> GetCountersAsync(string databaseName)
        {
            // Counter calls go straight to the database logic; no admin action logger or change
            // notification is involved.
            var (_, databaseLogic, _) = GetDatabase(databaseName);
            return await databaseLogic.GetCountersAsync();
        }

        public async Task UpdateCounterAsync(string databaseName, DCounter counter)
        {
            var (_, databaseLogic, _) = GetDatabase(databaseName);
            await databaseLogic.UpdateCounterAsync(counter);
        }

        public async Task DeleteCounterAsync(string databaseName, string counterName)
        {
            var (_, databaseLogic, _) = GetDatabase(databaseName);
            await databaseLogic.DeleteCounterAsync(counterName);
        }

        public void UpdateReservations(DReservation reservation)
        {
            // Each reservation mutation is followed by NotifyReservations so admin views reload;
            // reads notify nobody.
            _reservationConnector.InsertOrUpdate(reservation);
            _adminCallbackPool.NotifyReservations();
        }

        public IEnumerable<DReservation> GetReservations()
        {
            return _reservationConnector.Get();
        }

        public void DeleteReservationByDataBaseId(Guid databaseId)
        {
            _reservationConnector.DeleteByDatabaseId(databaseId);
            _adminCallbackPool.NotifyReservations();
        }

        public void DeleteReservationById(Guid id)
        {
            _reservationConnector.DeleteById(id);
            _adminCallbackPool.NotifyReservations();
        }

        public void DeleteReservationByOrUnitId(Guid databaseId, int orgUnitId)
        {
            _reservationConnector.DeleteByOrgUnit(databaseId, orgUnitId);
            _adminCallbackPool.NotifyReservations();
        }

        public Dictionary<int, int> GetReservationsCountByProducts(IEnumerable<int> products, Guid licenseId)
        {
            return _reservationConnector.GetAmountForProducts(products, licenseId);
        }

        public async Task<Guid> AddFileArchiveToDatabase2Async(string databaseName, string faName, FileArchiveRecord faRecord)
        {
            // The id is generated here and returned only if the manager call completes, so a
            // failed add never hands out an id.
            var faId = Guid.NewGuid();
            await GetFaManagerForDatabase(databaseName).AddFileArchiveAsync(faId, faRecord, faName);
            return faId;
        }

        public async Task<bool> DeleteFileArchiveFromDatabaseAsync(string databaseName, Guid faId)
        {
            // Returns true after a completed delete; a failure surfaces as an exception.
            await GetFaManagerForDatabase(databaseName).DeleteFileArchiveAsync(faId);
            return true;
        }

        public async Task RenameFileArchiveAsync(string databaseName, Guid faId, string newName)
        {
            var (_, databaseLogic, _) = GetDatabase(databaseName);
            // The current record is looked up so its creation date and writability can be passed
            // back unchanged while only the name changes. An unknown id makes First throw.
            var allFa = await databaseLogic.GetFileArchivesInfoAsync();
            var fa = allFa.First(f => f.Id == faId);
            await databaseLogic.UpdateFileArchiveRecordAsync(faId, newName, fa.CreationDate, fa.IsWritable);
        }

        public async Task<bool> CanDeleteFileArchiveFromDatabaseAsync(string databaseName, Guid faId)
        {
            // The capacity map goes from archive id to file count. An id missing from it raises
            // ArgumentException. With {A: 0, B: 12}, A can be deleted and B cannot.
            var archiveProperties = await FileArchiveCapacityAsync(databaseName);
            var hasResult = archiveProperties.TryGetValue(faId, out var filesCount);
            if (!hasResult)
                throw new ArgumentException("Can not retrieve properties for the file archive with guid" + faId.ToString(), nameof(faId));

            return filesCount == 0;
        }

        public async Task SetFileArchiveAsWritableAsync(string databaseName, Guid selectedId)
        {
            await GetFaManagerForDatabase(databaseName).SetWritableAsync(selectedId);
        }

        public Task<Dictionary<Guid, long>> FileArchiveCapacityAsync(string databaseName)
        {
            var (_, databaseLogic, _) = GetDatabase(databaseName);
            return databaseLogic.FileArchiveCapacityAsync();
        }
        
        public async Task<IEnumerable<DFileArchiveRecordData>> GetFileArchivesInfoAsync(string databaseName)
        {
            var (_, databaseLogic, _) = GetDatabase(databaseName);
            return await databaseLogic.GetFileArchivesInfoAsync();
        }

        public async Task<IEnumerable<DFileArchiveRecordData>> GetFileArchivesInfoAsync(string databaseName, string databaseFullPath)
        {
            // Reads archive records straight from a database file by path through the static
            // DatabaseLogic, without opening it through the cache. The file must exist.
            if(!File.Exists(databaseFullPath)) throw new PilotServerException("Database path does not exist");
            return await DatabaseLogic.GetFileArchivesInfoAsync(databaseFullPath);
        }

        /// <summary>
        /// The "as" cast yields null when the cached archive object does not implement
        /// IFileArchiveManagement.
        /// </summary>
        private IFileArchiveManagement GetFaManagerForDatabase(string databaseName) 
            => _fileArchiveConfiguration.GetCachedFileArchive(databaseName) as IFileArchiveManagement;

        public void StartFileArchiveCheck(string databaseName, bool validateChecksum, bool validateUnlinkedFiles = false)
        {
            // Connection data comes from the current configuration. The pool keys the new
            // operation by database name, which is the same key the Stop and state methods use to
            // find it.
            IDatabaseConnectionData connectionData = _databaseProvider.GetConfiguration().GetDatabaseConnectionData(databaseName);
            IFileArchiveOperation operation = _fileArchiveOperationsFactory.GetCheckOperation(databaseName, connectionData, validateChecksum, validateUnlinkedFiles);
            _fileArchiveOperationsPool.StartNew(operation, databaseName);
        }

        public void StopFileArchiveCheck(string databaseName)
        {
            // Opens whatever operation the pool holds under this database name and stops it,
            // whatever its kind. Returns quietly when there is none.
            IFileArchiveOperation op = _fileArchiveOperationsPool.Open(databaseName);
            if (op == null)
                return;

            op.Stop();
        }

        public void StartFileMigrationCheck(string databaseName, Guid faFrom, DateTime from, DateTime to, bool all, bool actual, string extMask, Guid parentObjectId)
        {
            IDatabaseConnectionData connectionData = _databaseProvider.GetConfiguration().GetDatabaseConnectionData(databaseName);
            IFileArchiveOperation operation = _fileArchiveOperationsFactory.GetMigrationAnalysisOperation(databaseName, connectionData, faFrom, from, to, all, actual, extMask, parentObjectId);
            _fileArchiveOperationsPool.StartNew(operation, databaseName);
        }

        public void StopFileMigrationCheck(string databaseName)
        {
            IFileArchiveOperation op = _fileArchiveOperationsPool.Open(databaseName);
            if (op == null)
                return;

            op.Stop();
        }

        public void StartFileArchiveMigration(string databaseName, Guid faFrom, Guid faTo, DateTime from, DateTime to, bool all, bool actual, string extMask, Guid parentObjectId)
        {
            // Migration needs the database's storage pool, so the database is opened through the
            // cache first. That throws an offline exception if the database is unavailable.
            var (database, _, _) = GetDatabase(databaseName);
            IDatabaseConnectionData connectionData = _databaseProvider.GetConfiguration().GetDatabaseConnectionData(databaseName);
            IFileArchiveOperation operation = _fileArchiveOperationsFactory.GetMigrationOperation(databaseName, connectionData, database.ServerStoragePool, faFrom, faTo, from, to, all, actual, extMask, parentObjectId);
            _fileArchiveOperationsPool.StartNew(operation, databaseName);
        }

        public void StopFileArchiveMigration(string databaseName)
        {
            IFileArchiveOperation op = _fileArchiveOperationsPool.Open(databaseName);
            if (op == null)
                return;

            op.Stop();
        }

        public void StartFileArchiveCleanup(string databaseName, string targetFolder)
        {
            IDatabaseConnectionData connectionData = _databaseProvider.GetConfiguration().GetDatabaseConnectionData(databaseName);
            // The cleanup operation targets the given folder and is started under the database's
            // pool key like the other operations.
            IFileArchiveOperation operation = _fileArchiveOperationsFactory.GetCleaningOperation(databaseName, connectionData, targetFolder);
            _fileArchiveOperationsPool.StartNew(operation, databaseName);
        }

        public void StopFileArchiveCleanup(string databaseName)
        {
            IFileArchiveOperation op = _fileArchiveOperationsPool.Open(databaseName);
            if (op == null)
                return;

            op.Stop();
        }

        public byte[] GetFileArchiveMigrationResult(string databaseName, DateTime checkTimestamp)
        {
            return GetFileArchiveCheckResult(databaseName, checkTimestamp);
        }

        public DFileArchiveCheckState GetFileArchiveCheckState(string databaseName)
        {
            // Null when no operation is registered for the database.
            IFileArchiveOperation op = _fileArchiveOperationsPool.Open(databaseName);
            return op == null ? null : CheckState2DValue(op);
        }

        public DFileArchiveCheckState GetFileMigrationCheckState(string databaseName)
        {
            IFileArchiveOperation op = _fileArchiveOperationsPool.Open(databaseName);
            if (op == null)
                return null;

            // Only migration operations report a migration state; any other kind yields null.
            if (!(op is IFileArchiveMigrationOperation faOp))
                return null;

            return CheckState2DValue(faOp);
        }

        private static DFileArchiveCheckState CheckState2DValue(IFileArchiveOperation op)
        {
            // Copies the common progress fields. Error keeps only the exception message.
            var state = new DFileArchiveCheckState
            {
                StartTime = op.StartTime,
                State = op.State,
                CheckedCount = op.CheckedCount,
                TotalCount = op.TotalCount,
                ErrorsCount = op.ErrorsCount,
                Error = op.Error?.Message,
                HasErrors = op.HasErrors,
                MismatchInfo = op.MismatchDiagnostics,
                Stage = op.Stage
            };

            // Migration operations add size and match counts, and their own mismatch diagnostics
            // replace the ones copied above.
            if (op is IFileArchiveMigrationOperation faOp)
            {
                state.TotalSize = faOp.TotalSize;
                state.MatchedCount = faOp.MatchedCount;
                state.MismatchInfo = faOp.MismatchDiagnostics;
            }

            return state;
        }

        public byte[] GetFileArchiveCheckResult(string databaseName, DateTime checkTimestamp)
        {
            // The path is derived from database name and timestamp. Any read failure, such as a
            // missing file, returns null instead of throwing.
            var path = _faOperationsLogger.GetLogFilePath(databaseName, checkTimestamp);
            try
            {
                return File.ReadAllBytes(path);
            }
            catch
            {
                return null;
            }
        }

        public void CleanOperation(string databaseName)
        {
            _fileArchiveOperationsPool.CleanOperation(databaseName);
        }

        public async Task<List<DUserAction>> GetJournalItemsAsync(string databaseName, JournalRequest request)
        {
            var (database, _, _) = GetDatabase(databaseName);
            // Reads user actions from the database's storage reader, filtered by the request's
            // person, event kinds, dates, object types and paging values.
            return await database.ServerStoragePool.Reader.GetUserActionsAsync(request.PersonId, request.EventKinds,
                request.StartDate, request.EndDate, request.FromId, request.Count, request.ObjectTypesIds);
        }

        public List<ServerExtensionInfo> ListExtensions(string databaseName)
        {
            var (database, _, _) = GetDatabase(databaseName);
            return database.ServerExtensionManager.ListExtensions().AsList();
        }

        public void AttrSearchRebuildIndex(string databaseName)
        {
            // Rebuilds the attribute search index through the manager, then notifies admins that
            // the database changed.
            _databaseAdministratorManager.IndexDatabase(databaseName);
            _adminCallbackPool.NotifyChangeset(new DatabaseChangeset(databaseName));
        }

        /// <summary>
        /// Returns the cached tuple. If the database was disposed, only the caller that actually
        /// removes the entry rebuilds it; a concurrent caller that loses the removal keeps the
        /// disposed tuple and gets the offline exception. A rebuilt database that is still disposed
        /// also throws.
        /// </summary>
        private (IDatabase, IDatabaseLogic, IAdminActionLogger) GetDatabase(string databaseName)
        {
            var result = GetDatabaseCore(databaseName);

            //current database instance was offline
            if (result.Item1.IsDisposed && _openedDatabases.TryRemove(databaseName, out _))
            {
                result = GetDatabaseCore(databaseName);
            }

            if (result.Item1.IsDisposed)
                throw new PilotServerOfflineException($"Database [{databaseName}] is unavailable");

            return result;
        }

        private (IDatabase, IDatabaseLogic, IAdminActionLogger) GetDatabaseCore(string databaseName)
        {
            // The factory runs only on a cache miss. It opens the database, creates its logger and
            // logic, and registers this session's admin callback for that database name.
            return _openedDatabases.GetOrAdd(databaseName, name =>
            {
                var database = _databaseProvider.GetDatabase(databaseName);
                var logger = new AdminActionLogger(database, _ignoreUserActionsLogging);
                var databaseLogic = _databaseLogicFactory.Create(database);
                _adminCallbackPool.RegisterCallback(databaseName, _adminCallback);
                return (database, databaseLogic, logger);
            });
        }

        /// <summary>
        /// Converts only IOException into PilotServerException. Just the message is carried over;
        /// any other exception type passes through unchanged.
        /// </summary>
        private T UsingCatch<T>(Func<T> action)
        {
            try
            {
                return action.Invoke();
            }
            catch (IOException ex)
            {
                throw new PilotServerException(ex.Message);
            }
        }

        /// <summary>
        /// Void form of the same IOException translation, used by the folder rename, delete and
        /// create methods.
        /// </summary>
        private void UsingCatch(Action action)
        {
            try
            {
                action.Invoke();
            }
            catch (IOException ex)
            {
                throw new PilotServerException(ex.Message);
            }
        }
    }
}
