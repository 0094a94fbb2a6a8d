/*
 * Runs the server-side administration API for one authenticated admin connection. Each
 * Task-returning API member wraps a synchronous method, or forwards to an async one, and that
 * method hands the work to a manager, a per-database logic object, the license pool, the
 * reservation connector or the file archive operation pool. Open databases are cached in
 * _openedDatabases as a database, its logic and its admin action logger; GetDatabase fills the
 * cache lazily and rebuilds entries whose database has been disposed. After a change, a changeset
 * is broadcast to the admin callback pool and often also to the client notification registry.
 * License and session calls take a Redis-backed branch when a Redis events manager is injected,
 * and the local license folder and pool otherwise.
 */
using System;
using System.Threading.Tasks;
using System.Xml;
using Welletec.Pilot.Core.ConfigurationController;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Server.Config;
using System.Collections.Generic;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Core.Config;
using Welletec.Pilot.Server.Core.ObjectModifier;
using Welletec.Pilot.Server.Core.ScriptCompiler;
using Welletec.Pilot.Server.ActionsLogger;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Utils;
using System.IO;
using System.Collections.Concurrent;
using System.Linq;
using Welletec.Pilot.Server.FileArchiveChecker;
using System.Collections.Immutable;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.Server.Security;

namespace Welletec.Pilot.Server
{
    /// <summary>
    /// Stamps the caller's IP address and login from _auth on the people, org unit and metadata
    /// changes it submits. It registers its admin callback with the pool in the constructor and in
    /// GetDatabaseCore, and removes the constructor's registration in DisposeAsync.
    /// </summary>
    public class AdminObject : IAdminObject, IServerAdminAsyncApi, IAsyncDisposable
    {
        private readonly IDatabaseProvider _databaseProvider;
        private readonly INotificationServiceRegistry _callbackPool;
        private readonly IPersonNotifierRegistry _notifier;
        private readonly IDatabaseAdministratorManager _databaseAdministratorManager;
        private readonly IServerAdminManager _adminManager;
        private readonly IReservationSettingsConnector _reservationConnector;
        private readonly IServerAdminCallback _adminCallback;
        private readonly IAdminCallbackPool _adminCallbackPool;
        private readonly ILicenseConnectionPool _licenseConnectionPool;
        private readonly IFileArchiveOperationsFactory _fileArchiveOperationsFactory;
        private readonly IFileArchiveOperationsPool _fileArchiveOperationsPool;
        /// <summary>
        /// Keyed by database name. Entries are added by GetDatabaseCore and removed only by
        /// GetDatabase, when the cached database reports IsDisposed. GetOrAdd on a
        /// ConcurrentDictionary may run its factory more than once under contention, but only one
        /// result is stored.
        /// </summary>
        private readonly ConcurrentDictionary<string, (IDatabase, IDatabaseLogic, IAdminActionLogger)> _openedDatabases = new ConcurrentDictionary<string, (IDatabase, IDatabaseLogic, IAdminActionLogger)>();
        /// <summary>
        /// Handed to every AdminActionLogger created in GetDatabaseCore.
        /// </summary>
        private readonly HashSet<EventKind> _ignoreUserActionsLogging;
        private readonly IFileArchiveConfiguration _fileArchiveConfiguration;
        /// <summary>
        /// Shared by the operations factory, whose operations write logs through it, and by
        /// GetFileArchiveCheckResult, which reads a log back by database name and timestamp.
        /// </summary>
        private readonly FileArchiveOperationLogger _faOperationsLogger;
        private readonly IDatabaseLogicFactory _databaseLogicFactory;
        private readonly IFileSystemProvider _fileSystemProvider;
        private readonly IRedisEventsManager _redisEventsManager;
        private readonly IAuthenticationObject _auth;
        /// <summary>
        /// Computed once in the constructor and reused for every change this object submits.
        /// </summary>
        private readonly string _ipAddress;

        /// <summary>
        /// Most async wrappers below call a synchronous method and return Task.FromResult or
        /// Task.CompletedTask. The work therefore runs on the caller's thread before the task is
        /// returned, and an exception is thrown directly instead of arriving in a faulted task.
        /// </summary>
        public Task<List<AdminDatabaseInfo>> GetDatabaseInfoListAsync()
        {
            return Task.FromResult(GetDatabaseInfoList());
        }

        /// <summary>
        /// The admin notification is sent only after creation has been awaited, so a failed
        /// creation throws and no notification goes out.
        /// </summary>
        public async Task CreateDatabaseAsync(string databaseName, string databaseDirectory, string fileArchiveFoldersList)
        {
            await _databaseAdministratorManager.CreateDatabaseAsync(databaseName, databaseDirectory, new FileArchiveRecord(fileArchiveFoldersList));
            _adminCallbackPool.NotifyChangeset(new DatabaseChangeset(databaseName));
        }

        /// <summary>
        /// Same as CreateDatabaseAsync, but the caller supplies a complete FileArchiveRecord
        /// instead of a folder string.
        /// </summary>
        public async Task CreateDatabase2Async(string databaseName, string databaseDirectory, FileArchiveRecord fileArchiveRecord)
        {
            await _databaseAdministratorManager.CreateDatabaseAsync(databaseName, databaseDirectory, fileArchiveRecord);
            _adminCallbackPool.NotifyChangeset(new DatabaseChangeset(databaseName));
        }

        /// <summary>
        /// Each folder string becomes one FileArchiveRecord, so two folders give two records. A
        /// null list makes LINQ's Select throw ArgumentNullException before the manager is called.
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

        /// <summary>
        /// Client registrations, detaching and admin notification all happen synchronously inside
        /// DetachDatabase.
        /// </summary>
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
        /// This overload is the incremental load; the one above returns the full list from memory.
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

        /// <summary>
        /// Returns the manager's task directly without awaiting it, so exceptions surface when the
        /// caller awaits.
        /// </summary>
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
        /// Ids go into a HashSet so the per-person predicate is a constant-time lookup, and
        /// duplicate entries collapse. Ids 5, 5 and 7 give {5, 7}, and only people with those ids
        /// are synced. A null sequence throws ArgumentNullException from Select.
        /// </summary>
        public Task SyncPeopleAsync(string databaseName, IEnumerable<DPerson> personsForSync)
        {
            var idsToSync = new HashSet<int>(personsForSync.Select(x => x.Id));
            return SyncPeopleCoreAsync(databaseName, p => idsToSync.Contains(p.Id));
        }

        /// <summary>
        /// Selects every person whose IsDeleted is false.
        /// </summary>
        public Task SyncAllPeopleAsync(string databaseName)
        {
            return SyncPeopleCoreAsync(databaseName, p => p.IsDeleted.Equals(false));
        }

       
        /// <summary>
        /// The logic computes a changeset, which is then applied through ChangePeopleAsync. Synced
        /// people therefore go through the same logging, notifications and client unregistration as
        /// manual edits.
        /// </summary>
        private async Task SyncPeopleCoreAsync(string databaseName, Func<INPerson, bool> shouldSync)
        {
            DPersonChangeset result = await GetDatabase(databaseName).Item2.SyncPeopleAsync(shouldSync);
            await ChangePeopleAsync(databaseName, result);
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

        /// <summary>
        /// Gives no data back. Results reach admins through the license pool's notifications.
        /// </summary>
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

        public Task<Dictionary<int, int>> GetReservationsCountByProductsAsync(IEnumerable<int> products, Guid licenseId)
        {
            return Task.FromResult(GetReservationsCountByProducts(products, licenseId));
        }

        public Task<IEnumerable<DActiveSession>> GetActiveSessionsAsync(int productId) => GetActiveSessionsAsync();

        public Task<DFileArchiveCheckState> GetFileArchiveCheckStateAsync(string databaseName)
        {
            return Task.FromResult(GetFileArchiveCheckState(databaseName));
        }

        public Task<byte[]> GetFileArchiveCheckResultAsync(string databaseName, DateTime checkTimestamp)
        {
            return Task.FromResult(GetFileArchiveCheckResult(databaseName, checkTimestamp));
        }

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
        /// Supplies Guid.Empty as parentObjectId to the eight-argument overload.
        /// </summary>
        public Task StartFileMigrationCheckAsync(string databaseName, Guid faFrom, DateTime from, DateTime to, bool all, bool actual, string extMask)
        {
            return StartFileMigrationCheckAsync(databaseName, faFrom, from, to, all, actual, extMask, Guid.Empty);
        }

        public Task StartFileMigrationCheckAsync(string databaseName, Guid faFrom, DateTime from, DateTime to,
            bool all, bool actual, string extMask, Guid parentObjectId)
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
        /// Supplies Guid.Empty as parentObjectId to the nine-argument overload.
        /// </summary>
        public Task StartFileArchiveMigrationAsync(string databaseName, Guid faFrom, Guid faTo, DateTime from, DateTime to, bool all, bool actual, string extMask)
        {
            return StartFileArchiveMigrationAsync(databaseName, faFrom, faTo, from, to, all, actual, extMask, Guid.Empty);
        }

        public Task StartFileArchiveMigrationAsync(string databaseName, Guid faFrom, Guid faTo, DateTime from, DateTime to,
            bool all, bool actual, string extMask, Guid parentObjectId)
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
        /// Unpacks the request into separate filter arguments for the admin manager. A null request
        /// throws NullReferenceException here.
        /// </summary>
        public Task<List<DAdminAction>> GetAdminJournalItemsAsync(AdminJournalRequest request)
        {
            return _adminManager.GetAdminActionsAsync(request.UserName,
                                                      request.Ip,
                                                      request.StartDate,
                                                      request.EndDate,
                                                      request.EventKinds,
                                                      request.FromId,
                                                      request.Count);
        }

        public Task<List<ServerExtensionInfo>> ListExtensionsAsync(string databaseName)
        {
            return Task.FromResult(ListExtensions(databaseName));
        }

        /// <summary>
        /// Everything is assigned from the injected services except the file archive configuration,
        /// which is read from the provider, and the operations logger and factory, which are
        /// created here. Each AdminObject therefore has its own logger and factory, and
        /// storageFactory is used only to build that factory and is not kept.
        /// </summary>
        public AdminObject(
            IDatabaseProvider databaseProvider,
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
            _fileArchiveConfiguration = _databaseProvider.GetFileArchiveConfiguration();
            _databaseLogicFactory = databaseLogicFactory;
            _fileSystemProvider = fileSystemProvider;
            _auth = auth;
            // Needs _auth.EndPoint to be set when this object is constructed.
            _ipAddress = _auth.EndPoint.Address.ToString();
            _fileArchiveOperationsPool = faOpsPool;
            _ignoreUserActionsLogging = ignoreUserActionsLogging;

            // A registration without a database name. Per-database registrations are added in
            // GetDatabaseCore when an entry is first cached.
            _adminCallbackPool.RegisterCallback(_adminCallback);
            _redisEventsManager = redisEventsManager;

            _faOperationsLogger = new FileArchiveOperationLogger();
            _fileArchiveOperationsFactory = new FileArchiveOperationsFactory(_fileArchiveConfiguration, _faOperationsLogger, storageFactory);
        }

        /// <summary>
        /// Reverses the registration made in the constructor.
        /// </summary>
        public ValueTask DisposeAsync()
        {
            _adminCallbackPool.UnregisterCallback(_adminCallback);
            return ValueTask.CompletedTask;
        }

        /// <summary>
        /// Checks the manager for a database file first, because GetDatabase would otherwise ask
        /// the provider to open an unknown name. A null or empty file path means the name is not
        /// configured. GetDatabase then caches the database and registers the admin callback for
        /// it.
        /// </summary>
        public void OpenDatabase(string databaseName)
        {
            if (string.IsNullOrEmpty(_databaseAdministratorManager.GetDatabaseFile(databaseName)))
            {
                throw new PilotServerException("Selected database does not exist");
            }
            GetDatabase(databaseName);
        }

        public List<AdminDatabaseInfo> GetDatabaseInfoList()
        {
            return _databaseAdministratorManager.GetDatabaseInfoList();
        }

        /// <summary>
        /// GetAwaiter().GetResult() blocks until the async call finishes and rethrows its original
        /// exception rather than an AggregateException, so no notification is sent on failure.
        /// </summary>
        public void CreateDatabase(string databaseName, string databaseDirectory, FileArchiveRecord fileArchiveFoldersList)
        {
            _databaseAdministratorManager.CreateDatabaseAsync(databaseName, databaseDirectory, fileArchiveFoldersList)
                                         .GetAwaiter().GetResult();
            _adminCallbackPool.NotifyChangeset(new DatabaseChangeset(databaseName));
        }

        public void AddDatabase(string databaseName, string databaseFilename, List<FileArchiveRecord> faFolders)
        {
            _databaseAdministratorManager.AddDatabaseAsync(databaseName, databaseFilename, faFolders)
                                         .GetAwaiter().GetResult();
            _adminCallbackPool.NotifyChangeset(new DatabaseChangeset(databaseName));
        }

        public void AddDatabase(AddDatabaseRequest addDatabaseRequest)
        {
            _databaseAdministratorManager.AddDatabaseAsync(addDatabaseRequest)
                                         .GetAwaiter()
                                         .GetResult();
            _adminCallbackPool.NotifyChangeset(new DatabaseChangeset(addDatabaseRequest.DatabaseName));
        }

        /// <summary>
        /// Casting int to an enum in C# does not check that the value is a defined member, so a
        /// value such as 99 reaches the manager as an undefined DatabaseState.
        /// </summary>
        public void SetDatabaseState(string databaseName, int state)
        {
            _databaseAdministratorManager.SetDatabaseState(databaseName, (DatabaseState)state);
            _adminCallbackPool.NotifyChangeset(new DatabaseChangeset(databaseName));
        }

        /// <summary>
        /// The changeset is built from oldName.
        /// </summary>
        public void RenameDatabase(string oldName, string newName)
        {
            _databaseAdministratorManager.RenameDatabase(oldName, newName);
            _adminCallbackPool.NotifyChangeset(new DatabaseChangeset(oldName));
        }

        /// <summary>
        /// Client registrations for the database are removed before the manager detaches it, and
        /// admins are notified last. The cached entry in _openedDatabases stays until GetDatabase
        /// finds its database disposed.
        /// </summary>
        public void DetachDatabase(string databaseName)
        {
            _callbackPool.UnregisterClients(databaseName);
            _databaseAdministratorManager.DetachDatabase(databaseName);
            _adminCallbackPool.NotifyChangeset(new DatabaseChangeset(databaseName));
        }

        /// <summary>
        /// Same order as DetachDatabase, using the manager's DetachAsNewDatabase.
        /// </summary>
        public void DetachAsNewDatabase(string databaseName)
        {
            _callbackPool.UnregisterClients(databaseName);
            _databaseAdministratorManager.DetachAsNewDatabase(databaseName);
            _adminCallbackPool.NotifyChangeset(new DatabaseChangeset(databaseName));
        }

        public IEnumerable<FileSystemNode> GetFileSystemNodes(FileSystemNode parent, string fileExtensionFilter, bool showNetworkFolders)
        {
            return _fileSystemProvider.GetChildNodes(parent, fileExtensionFilter, showNetworkFolders);
        }

        /// <summary>
        /// Only IOException is converted to PilotServerException. Other failures, such as
        /// UnauthorizedAccessException, reach the caller unchanged.
        /// </summary>
        public void RenameFolder(string oldPath, string newPath)
        {
            UsingCatch(() => Directory.Move(oldPath, newPath));
        }

        /// <summary>
        /// The true argument deletes the directory together with all its contents.
        /// </summary>
        public void DeleteFolder(string path)
        {
            UsingCatch(() => Directory.Delete(path, true));
        }

        /// <summary>
        /// Directory.CreateDirectory succeeds without error when the directory already exists, so
        /// the explicit check is what makes a duplicate create fail.
        /// </summary>
        public void CreateFolder(string path)
        {
            if (Directory.Exists(path))
            {
                throw new PilotServerException($"Directory {path} already exists");
            }

            UsingCatch(() => Directory.CreateDirectory(path));
        }

        /// <summary>
        /// GetFreeSpace is an extension method on string; its IOExceptions are converted like the
        /// folder operations.
        /// </summary>
        public long GetFreeSpace(string path)
        {
            return UsingCatch(() => path.GetFreeSpace());
        }

        /// <summary>
        /// Path.GetDirectoryName("/data/db/main.db") gives "/data/db". For a root path it returns
        /// null, and that null is passed back to the caller.
        /// </summary>
        public string GetParentFolder(string filePath)
        {
            return UsingCatch(() => Path.GetDirectoryName(filePath));
        }

        /// <summary>
        /// The LDAP and Active Directory settings members below pass straight through to the admin
        /// manager.
        /// </summary>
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
        /// Looks the user up through the selected database's own DomainInfoProvider rather than the
        /// admin manager, so the database must be openable. A null result fails with the sid and
        /// domain in the message.
        /// </summary>
        public async Task<DPerson> ImportAdPersonAsync(string databaseName, string sid, string domainName)
        {
            DomainUser result = GetDatabase(databaseName).Item1.DomainInfoProvider.GetAdUser(sid, domainName);
            if (result == null)
            {
                throw new PilotServerException($"cannot find ad user with sid: {sid} and domain name: {domainName}");
            }

            // Change data with null as its first argument has the same shape CreatePersonAsync
            // uses for a new person. The created person is taken as the first entry of
            // ChangedPeople, and First throws if that list is empty.
            var adPersonChangeset = new DPersonChangeset(new DPersonChangeData(null, result.AsPerson()));
            return (await ChangePeopleAsync(databaseName, adPersonChangeset)).ChangedPeople.First();
        }

        /// <summary>
        /// Same flow as ImportAdPersonAsync, except the lookup is awaited and uses the LDAP login.
        /// </summary>
        public async Task<DPerson> ImportLdapPersonAsync(string databaseName, string ldapLogin)
        {
            LdapUser result = await GetDatabase(databaseName).Item1.DomainInfoProvider.GetLdapUserAsync(ldapLogin);
            if (result == null)
            {
                throw new PilotServerException($"cannot find LDAP user with DN: {ldapLogin}");
            }

            var ldapPersonChangeset = new DPersonChangeset(new DPersonChangeData(null, result.AsPerson()));
            return (await ChangePeopleAsync(databaseName, ldapPersonChangeset)).ChangedPeople.First();
        }

        public IEnumerable<string> GetDomains()
        {
            return _adminManager.GetDomains();
        }

        /// <summary>
        /// ToList runs the manager's query now, so it finishes before the call returns instead of
        /// on later enumeration.
        /// </summary>
        public IEnumerable<AdUser> GetAdUsers(string domainName, string searchRequest)
        {
            return _adminManager.GetAdUsers(domainName, searchRequest).ToList();
        }

        /// <summary>
        /// Returns the manager's task directly without awaiting it.
        /// </summary>
        public Task<IEnumerable<LdapUser>> GetLdapUsersAsync(string searchRequest)
        {
            return _adminManager.GetLdapUsersAsync(searchRequest);
        }

        public Task<LdapUser> GetLdapUserAsync(string userId) => _adminManager.GetLdapUserAsync(userId);

        public AdUser GetAdUser(string sid, string domainName)
        {
            return _adminManager.GetAdUser(sid, domainName);
        }

        /// <summary>
        /// Projects the Dto of every entry in the in-memory People collection of the opened
        /// database.
        /// </summary>
        public List<DPerson> LoadPeople(string databaseName)
        {
            return GetDatabase(databaseName)
                   .Item1.People
                   .Select(x => x.Value.Dto)
                   .ToList();
        }

        /// <summary>
        /// Delegates to the database logic's GetPeople with the caller's last known change value
        /// instead of reading the in-memory collection.
        /// </summary>
        public List<DPerson> LoadPeople(string databaseName, long lastKnownChange)
        {
            return GetDatabase(databaseName)
                   .Item2.GetPeople(lastKnownChange);
        }

        /// <summary>
        /// The changeset is built from the person, the database's current People collection and the
        /// optional password, then applied through ChangePeopleAsync. Its result is repackaged as
        /// org units plus people.
        /// </summary>
        public async Task<DPersonOrganisationUnitChangesetResult> UpdatePersonAsync(string databaseName, DPerson person, string password = null)
        {
            var database = GetDatabase(databaseName).Item1;
            DPersonChangeset personChangeset = person.AsChangeset(database.People, password);
            var res = await ChangePeopleAsync(databaseName, personChangeset);
            return new DPersonOrganisationUnitChangesetResult(res.ChangedOrgUnits, res.ChangedPeople);
        }

        /// <summary>
        /// Central path for every people change in this class. The changeset is submitted with the
        /// caller's IP, login and this database's action logger. Notifications for changed people
        /// and org units follow, and then per-person cleanup for deletions.
        /// </summary>
        public async Task<DOrgStructureChangeResult> ChangePeopleAsync(string databaseName, DPersonChangeset changeset)
        {
            var (database, databaseLogic, actionLogger) = GetDatabase(databaseName);
            var result = await databaseLogic.ChangePeopleByServerAdminAsync(changeset, _ipAddress, _auth.UserLogin, actionLogger);
            OnPeopleChanged(databaseName, result.ChangedPeople);
            OnOrganisationUnitChanged(databaseName, result.ChangedOrgUnits);

            // For each person the result marks as deleted, client connections are dropped by login
            // and the person is unregistered from the person notifier. This runs after the change
            // notifications above.
            foreach (var person in result.ChangedPeople.Where(x => x.IsDeleted))
            {
                _callbackPool.UnregisterClientByLogin(databaseName, person.Login);
                await _notifier.UnregisterPersonAsync(databaseName, person.Id);
            }
            return result;
        }

        /// <summary>
        /// Same submission and notifications as ChangePeopleAsync, without the per-person
        /// unregistration loop.
        /// </summary>
        public async Task<DOrgStructureChangeResult> ChangeOrganisationUnitsAsync(string databaseName, DOrganisationUnitChangeset changeset)
        {
            var (database, databaseLogic, actionLogger) = GetDatabase(databaseName);
            var result = await databaseLogic.ChangeOrganisationUnitsByServerAdminAsync(changeset, _ipAddress, _auth.UserLogin, actionLogger);
            OnPeopleChanged(databaseName, result.ChangedPeople);
            OnOrganisationUnitChanged(databaseName, result.ChangedOrgUnits);
            return result;
        }
        /// <summary>
        /// A null person and an empty login are rejected. The slash and backslash check applies
        /// only when Sid is empty: "corp\\jdoe" with a Sid passes, and without one it is rejected.
        /// </summary>
        public async Task<DPerson> CreatePersonAsync(string databaseName, DPerson person, string encryptedPassword)
        {
            if (person == null) throw new PilotServerException("Your should specify the person");
            if (string.IsNullOrEmpty(person.Login)) throw new PilotServerException("Login can not be null or empty");
            if (string.IsNullOrEmpty(person.Sid))
            {
                if (person.Login.Contains("\\") || person.Login.Contains("/"))
                    throw new PilotServerException("Illegal characters in login");
            }

            // The encrypted password goes into the change data as received; it is not decrypted
            // here.
            var personToCreate = new DPersonChangeData(null, person, encryptedPassword);
            var changeset = new DPersonChangeset(personToCreate);
            List<DPerson> createdPerson = (await ChangePeopleAsync(databaseName, changeset)).ChangedPeople;
            // A null ChangedPeople list yields null, and an empty list makes First throw.
            return createdPerson?.First();
        }

        /// <summary>
        /// Projects the Dto of every in-memory organisation unit.
        /// </summary>
        public List<DOrganisationUnit> LoadOrganisationUnits(string databaseName)
        {
            return GetDatabase(databaseName).Item1
                  .OrganisationUnits
                  .Select(x => x.Value.Dto)
                  .ToList();
        }

        /// <summary>
        /// Incremental variant, delegated to the database logic with the caller's last known change
        /// value.
        /// </summary>
        public List<DOrganisationUnit> LoadOrganisationUnits(string databaseName, long lastKnownChange)
        {
            return GetDatabase(databaseName).Item2
                  .GetOrganisationUnits(lastKnownChange);
        }

        /// <summary>
        /// The changeset is built against the current OrganisationUnits collection. Notifications
        /// use the database's own Name rather than the databaseName argument.
        /// </summary>
        public async Task<DPersonOrganisationUnitChangesetResult> ChangeOrganisationUnitAsync(string databaseName, DOrganisationUnitChangesetData data)
        {
            var (database, databaseLogic, actionLogger) = GetDatabase(databaseName);
            var changeset = data.AsChangeset(database.OrganisationUnits);
            var result = await databaseLogic.ChangeOrganisationUnitsByServerAdminAsync(changeset, _ipAddress, _auth.UserLogin, actionLogger);
            OnPeopleChanged(database.Name, result.ChangedPeople);
            OnOrganisationUnitChanged(database.Name, result.ChangedOrgUnits);

            var res = new DPersonOrganisationUnitChangesetResult(result.ChangedOrgUnits, result.ChangedPeople);
            // CreatedId is filled only when the request created a unit; data.GetCreatedId derives
            // it from the result.
            if (data.Created != null)
            { 
                res.CreatedId = data.GetCreatedId(result);
            }
            return res;
        }

        /// <summary>
        /// Each id is looked up in the current OrganisationUnits, cloned, and the clone gets the
        /// new parent. The current Dto and the modified clone form one change item. Moving [3, 4]
        /// under 10 yields two items with ParentId 10, submitted as a single changeset. An empty
        /// list submits an empty changeset.
        /// </summary>
        public async Task<DPersonOrganisationUnitChangesetResult> MoveOrganisationUnitsAsync(string databaseName, IEnumerable<int> orgUnitsToMove, int newParent)
        {
            var (database, databaseLogic, actionLogger) = GetDatabase(databaseName);
            var changeDataList = new List<DOrganisationUnitChangeData>();
            foreach (var orgUnitId in orgUnitsToMove)
            {
                INOrganisationUnit orgUnit = database.OrganisationUnits[orgUnitId];
                DOrganisationUnit newOrgUnit = orgUnit.Clone();
                newOrgUnit.ParentId = newParent;

                changeDataList.Add(new DOrganisationUnitChangeData(orgUnit.Dto, newOrgUnit));
            }

            var changeset = new DOrganisationUnitChangeset(changeDataList.ToArray());
            var result = await databaseLogic.ChangeOrganisationUnitsByServerAdminAsync(changeset, _ipAddress, _auth.UserLogin, actionLogger);
            OnPeopleChanged(database.Name, result.ChangedPeople);
            OnOrganisationUnitChanged(database.Name, result.ChangedOrgUnits);
            return new DPersonOrganisationUnitChangesetResult(result.ChangedOrgUnits, result.ChangedPeople);
        }

        /// <summary>
        /// Same submit-and-notify sequence as the other org unit changes, with the changeset built
        /// by data.AsChangeset from the current OrganisationUnits.
        /// </summary>
        public async Task<DPersonOrganisationUnitChangesetResult> SetPeopleOnPositionAsync(string databaseName, DPersonOnPositionData data)
        {
            var (database, databaseLogic, actionLogger) = GetDatabase(databaseName);
            var changeset = data.AsChangeset(database.OrganisationUnits);
            var result = await databaseLogic.ChangeOrganisationUnitsByServerAdminAsync(changeset, _ipAddress, _auth.UserLogin, actionLogger);
            OnPeopleChanged(database.Name, result.ChangedPeople);
            OnOrganisationUnitChanged(database.Name, result.ChangedOrgUnits);
            return new DPersonOrganisationUnitChangesetResult(result.ChangedOrgUnits, result.ChangedPeople);
        }

        /// <summary>
        /// An empty list sends nothing, so Max is never called on an empty list. Otherwise the
        /// highest LastChange is sent: values 41, 45 and 43 send 45, to both the admin pool and the
        /// client registry.
        /// </summary>
        private void OnPeopleChanged(string databaseName, IReadOnlyList<DPerson> changed)
        {
            if (changed.Count == 0) return;

            var lastChange = changed.Max(p => p.LastChange);
            _adminCallbackPool.NotifyChangeset(databaseName, new PersonChangeset(lastChange));
            _callbackPool.NotifyChangeset(databaseName, new PersonChangeset(lastChange));
        }

        /// <summary>
        /// Same rule as OnPeopleChanged, applied to org units.
        /// </summary>
        private void OnOrganisationUnitChanged(string databaseName, IReadOnlyList<DOrganisationUnit> changed)
        {
            if (changed.Count == 0) return;
            var lastChange = changed.Max(ou => ou.LastChange);
            _adminCallbackPool.NotifyChangeset(databaseName, new OrganisationUnitChangeset(lastChange));
            _callbackPool.NotifyChangeset(databaseName, new OrganisationUnitChangeset(lastChange));
        }

        /// <summary>
        /// Returns the Dto of the in-memory metadata of the opened database.
        /// </summary>
        public DMetadata GetMetadata(string databaseName, long localVersion)
        {
            return GetDatabase(databaseName).Item1.Metadata.Dto;
        }

        /// <summary>
        /// The version number returned by the logic is broadcast to admins and clients and then
        /// returned to the caller.
        /// </summary>
        public async Task<long> UpdateMetadataAsync(string databaseName, DMetadata metadata)
        {
            var (database, databaseLogic, actionLogger) = GetDatabase(databaseName);
            long newVersion = await databaseLogic.UpdateMetadataAsync(_ipAddress, _auth.UserLogin, metadata, actionLogger);
            _adminCallbackPool.NotifyChangeset(databaseName, new DMetadataChangeset(newVersion));
            _callbackPool.NotifyChangeset(databaseName, new DMetadataChangeset(newVersion));
            return newVersion;
        }

        public IEnumerable<DServerAdministrator> GetServerAdministrators()
        {
            return _adminManager.GetServerAdministrators();
        }

        /// <summary>
        /// The password arrives AES-protected and is decrypted with the DecryptAes extension before
        /// it reaches the manager. The acting login and endpoint are passed along.
        /// </summary>
        public void CreateServerAdministrator(DServerAdministrator admin, string protectedPassword)
        {
            _adminManager.CreateAdministrator(admin, protectedPassword.DecryptAes(), _auth.UserLogin, _auth.EndPoint);
        }

        public void UpdateServerAdministrator(DServerAdministrator admin, string protectedPassword)
        {
            // An empty decrypted password is passed to the manager as null.
            var password = protectedPassword.DecryptAes();
            _adminManager.UpdateAdministrator(admin, string.IsNullOrEmpty(password) ? null : password, _auth.UserLogin, _auth.EndPoint);
        }

        public void DeleteServerAdministrator(DServerAdministrator admin)
        {
            _adminManager.DeleteAdministrator(admin, _auth.UserLogin, _auth.EndPoint);
        }

        /// <summary>
        /// Reports the result as a string: empty on success, and a logged "Unable to save license"
        /// message on any exception. GetLicenseId does not throw on bad XML; it returns Guid.Empty.
        /// </summary>
        public async Task<string> UploadLicenseToServerAsync(byte[] buffer, string fileName)
        {
            IDatabasesConfiguration config = _databaseProvider.GetConfiguration();
            try
            {
                using (var ms = new MemoryStream(buffer))
                {
                    var licenseId = GetLicenseId(ms);

                    // With Redis, the license is stored through the scale configuration's config
                    // database connector and a change event is published. Otherwise it is written
                    // to the local license folder and loaded into the connection pool.
                    if (_redisEventsManager != null)
                    {
                        (config as ServerConfigurationScale).ConfigDbConnector.WriteLicenseConfig(buffer, licenseId, fileName);
                        _redisEventsManager.NotifyLicenseChanged();
                    }
                    else
                    {
                        var fullName = SpecialDirectoryProvider.GetLicensesFileName(fileName);
                        if (!Directory.Exists(SpecialDirectoryProvider.LicenseFolder))
                        {
                            Directory.CreateDirectory(SpecialDirectoryProvider.LicenseFolder);
                        }
                        FileUtils.PutFileChunkToServer(fullName, buffer, 0);
                        // Rewinds the stream, because GetLicenseId's XmlDocument.Load has already
                        // read it; without this AddLicenseAsync would read an empty stream.
                        ms.Position = 0;
                        await _licenseConnectionPool.AddLicenseAsync(ms, fileName);
                    }
                }
                return string.Empty;
            }
            catch (Exception e)
            {
                var msg = "Unable to save license: " + e.Message;
                log4net.LogManager.GetLogger(typeof(AdminObject)).Error(msg, e);
                return msg;
            }
        }

        /// <summary>
        /// The new file's id decides whether reservations are deleted. Replacing A with another
        /// file whose id is A keeps them; replacing A with B moves them from A to B, then deletes A
        /// with reservation deletion. The old license is deleted before the new one is uploaded.
        /// </summary>
        public async Task ReplaceLicenseAsync(byte[] buffer, string fileName, Guid licenseToReplace)
        {
            var shouldDelereReservations = true;

            using (var ms = new MemoryStream(buffer))
            {
                var licenseId = GetLicenseId(ms);
                if (licenseId == licenseToReplace)
                {
                    shouldDelereReservations = false;
                }
                _reservationConnector.MoveToNewLicense(licenseToReplace, licenseId);
            }

            await DeleteLicenseFromServerAsync(licenseToReplace, shouldDelereReservations);
            await UploadLicenseToServerAsync(buffer, fileName);
        }

        public Task DeleteLicenseFromServerAsync(Guid licenseId) => DeleteLicenseFromServerAsync(licenseId, deleteReservation: true);

        /// <summary>
        /// Reservations for the license are deleted first when requested, then the license is
        /// removed from Redis config or from the local folder and pool, and admins are notified.
        /// Exceptions are logged and not rethrown, so the caller sees no failure.
        /// </summary>
        public async Task DeleteLicenseFromServerAsync(Guid licenseId, bool deleteReservation)
        {
            IDatabasesConfiguration config = _databaseProvider.GetConfiguration();
            try
            {
                if (deleteReservation)
                {
                    _reservationConnector.DeleteByLicense(licenseId);
                }

                if (_redisEventsManager != null)
                {
                    (config as ServerConfigurationScale).ConfigDbConnector.DeleteLicenseConfig(licenseId);
                    _redisEventsManager.NotifyLicenseChanged();
                    _adminCallbackPool.NotifyLicenseListChanged();
                }
                else
                {
                    // Every file in the license folder is parsed for its id, and those matching
                    // licenseId are collected.
                    var files = Directory.GetFiles(SpecialDirectoryProvider.LicenseFolder);
                    var toDelete = new List<string>();
                    foreach (var file in files)
                    {
                        // The using block closes each file before any deletion happens; matches
                        // are deleted only after the scan.
                        using (var stream = File.OpenRead(file))
                        {
                            var processedId = GetLicenseId(stream);
                            if (licenseId == processedId)
                            {
                                toDelete.Add(file);
                            }
                        }
                    }

                    // The license is removed from the pool's holder before its files are deleted.
                    await _licenseConnectionPool.LicenseHolder.RemoveLicenseAsync(licenseId);

                    foreach (var file in toDelete)
                    {
                        FileUtils.SafeDelete(file);
                    }
                    _adminCallbackPool.NotifyLicenseListChanged();
                }
            }
            catch (Exception e)
            {
                var msg = "Unable to delete license: " + e.Message;
                log4net.LogManager.GetLogger(typeof(AdminObject)).Error(msg, e);
            }
        }

        /// <summary>
        /// Loads the XML with whitespace preserved and parses the text of the first license-id
        /// element as a Guid. Any failure, such as invalid XML, no such element or text that isn't
        /// a Guid, is logged and returns Guid.Empty.
        /// </summary>
        private static Guid GetLicenseId(Stream stream)
        {
            try
            {
                var doc = new XmlDocument {PreserveWhitespace = true};
                doc.Load(stream);
                var id = new Guid(doc.GetElementsByTagName("license-id")[0].InnerText);
                return id;
            }
            catch (Exception e)
            {
                log4net.LogManager.GetLogger(typeof(AdminObject)).Error("Failed to parse file", e);
                return Guid.Empty;
            }
        }

        /// <summary>
        /// Returns the first license data entry, or null when there is none.
        /// </summary>
        public async Task<byte[]> GetLicenseInformationAsync()
        {
            return (await GetLicensesInformationAsync()).FirstOrDefault();
        }

        public Task<List<byte[]>> GetLicensesInformationAsync()
        {
            return _licenseConnectionPool.LicenseHolder.GetLicenseDataAsync();
        }

        /// <summary>
        /// Returns nothing; results are delivered through the license pool's notifications.
        /// </summary>
        public void GetLicenseConnections()
        {
            _licenseConnectionPool.NotifyAllLicensesAsync();
        }

        public void GetLicenseConnections(Guid licenseId)
        {
            _licenseConnectionPool.NotifyLicenseConnectionsAsync(licenseId);
        }

        /// <summary>
        /// Blocks on the async call; GetResult rethrows the original exception.
        /// </summary>
        public IEnumerable<DActiveSession> GetActiveSessions(int productId)
        {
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

        /// <summary>
        /// Wraps the folder in a FileArchiveRecord and reuses the record-based overload.
        /// </summary>
        public Task<Guid> AddFileArchiveToDatabaseAsync(string database, string faName, string faFolder)
        {
            return AddFileArchiveToDatabase2Async(database, faName, new FileArchiveRecord(faFolder));
        }

        /// <summary>
        /// Uses the same Redis-or-local split as the license methods.
        /// </summary>
        public async Task ReleaseSessionAsync(Guid sessionId)
        {
            if (_redisEventsManager != null)
            {
                await _redisEventsManager.ReleaseSessionAsync(sessionId);
            }
            else
            {
                await _licenseConnectionPool.NotifySessionReleaseAsync(sessionId);
            }
        }

        /// <summary>
        /// The incoming metadata is validated first. The controller starts from the current
        /// metadata, read with version 0, and its result is stored through UpdateMetadataAsync,
        /// which also sends the version notifications.
        /// </summary>
        public async Task<DImportConfiguration> ImportConfigurationAsync(DMetadata metadata, string databaseName)
        {
            PersistedInputValidator.Validate(metadata);
            var controller = new ImportConfigurationController(await GetMetadataAsync(databaseName, 0));
            var importResult = await controller.ImportAsync(new SConfiguration { Metadata = metadata });
            await UpdateMetadataAsync(databaseName, importResult.Metadata);
            return importResult;
        }

        public Task<IdpImportMappings> GetIdpImportMappingsAsync()
        {
            // Returns null when the admin manager has no OIDC server.
            return Task.FromResult(_adminManager.GetOidcServer()?.ImportMappings);
        }

        /// <summary>
        /// A null or empty script counts as valid without compiling. Otherwise it is compiled in
        /// validate mode with the temp path, and the compiler is disposed when the method returns
        /// through the using declaration.
        /// </summary>
        public Task<ScriptValidationResult> ValidateCSharpScriptAsync(string csharpScript)
        {
            if (string.IsNullOrEmpty(csharpScript)) return Task.FromResult(ScriptValidationResult.Success);

            using var compiler = new CSharpCompiler(Path.GetTempPath());
            var result = compiler.Compile(csharpScript, CompilerMode.Validate);
            return Task.FromResult(result.EmitResult.AsScriptValidationResult());
        }

        /// <summary>
        /// The counter methods forward to the database logic and send no notifications.
        /// </summary>
        public async Task<IEnumerable<DCounter>> GetCountersAsync(string databaseName)
        {
            var databaseLogic = GetDatabase(databaseName).Item2;
            return await databaseLogic.GetCountersAsync();
        }

        public async Task UpdateCounterAsync(string databaseName, DCounter counter)
        {
            var databaseLogic = GetDatabase(databaseName).Item2;
            await databaseLogic.UpdateCounterAsync(counter);
        }

        public async Task DeleteCounterAsync(string databaseName, string counterName)
        {
            var databaseLogic = GetDatabase(databaseName).Item2;
            await databaseLogic.DeleteCounterAsync(counterName);
        }

        /// <summary>
        /// Each reservation change is followed by NotifyReservations to admins; the read methods
        /// send nothing.
        /// </summary>
        public void UpdateReservations(DReservation reservation)
        {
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

        /// <summary>
        /// The id is generated here and returned once the file archive manager has added the
        /// archive, so the caller learns it only from the return value.
        /// </summary>
        public async Task<Guid> AddFileArchiveToDatabase2Async(string databaseName, string faName, FileArchiveRecord faRecord)
        {
            var faId = Guid.NewGuid();
            await GetFaManagerForDatabase(databaseName).AddFileArchiveAsync(faId, faRecord, faName);
            return faId;
        }

        /// <summary>
        /// Returns true after the delete completes; a failed delete surfaces as an exception.
        /// </summary>
        public async Task<bool> DeleteFileArchiveFromDatabaseAsync(string databaseName, Guid faId)
        {
            await GetFaManagerForDatabase(databaseName).DeleteFileArchiveAsync(faId);
            return true;
        }

        /// <summary>
        /// Reads the existing record to keep its CreationDate and IsWritable, because the update
        /// call takes all three fields. First throws when no archive has that id.
        /// </summary>
        public async Task RenameFileArchiveAsync(string databaseName, Guid faId, string newName)
        {
            var databaseLogic = GetDatabase(databaseName).Item2;

            var faInfo = (await databaseLogic.GetFileArchivesInfoAsync()).First(f => f.Id == faId);
            await databaseLogic.UpdateFileArchiveRecordAsync(faId, newName, faInfo.CreationDate, faInfo.IsWritable);
        }

        /// <summary>
        /// With capacities {A: 0, B: 1024}, A returns true and B false, and an id not in the map
        /// throws ArgumentException.
        /// </summary>
        public async Task<bool> CanDeleteFileArchiveFromDatabaseAsync(string databaseName, Guid faId)
        {
            var capacityList = await FileArchiveCapacityAsync(databaseName);
            if (!capacityList.TryGetValue(faId, out var capacity))
            {
                throw new ArgumentException("Can not retrieve properties for the file archive with guid" + faId, nameof(faId));
            }
            return capacity == 0;
        }

        public async Task SetFileArchiveAsWritableAsync(string databaseName, Guid selectedId)
        {
            await GetFaManagerForDatabase(databaseName).SetWritableAsync(selectedId);
        }

        public Task<Dictionary<Guid, long>> FileArchiveCapacityAsync(string databaseName)
        {
            var databaseLogic = GetDatabase(databaseName).Item2;
            return databaseLogic.FileArchiveCapacityAsync();
        }

        public async Task<IEnumerable<DFileArchiveRecordData>> GetFileArchivesInfoAsync(string databaseName)
        {
            var databaseLogic = GetDatabase(databaseName).Item2;
            return await databaseLogic.GetFileArchivesInfoAsync();
        }

        /// <summary>
        /// Reads archive info straight from the database file through the static DatabaseLogic
        /// method, bypassing the cache, after checking that the file exists.
        /// </summary>
        public async Task<IEnumerable<DFileArchiveRecordData>> GetFileArchivesInfoAsync(string databaseName, string databaseFullPath)
        {
            if (!File.Exists(databaseFullPath)) throw new PilotServerException("Database path does not exist");
            return await DatabaseLogic.GetFileArchivesInfoAsync(databaseFullPath);
        }

        /// <summary>
        /// Takes the cached file archive for the database and casts it with as, giving null if it
        /// does not implement IFileArchiveManagement.
        /// </summary>
        private IFileArchiveManagement GetFaManagerForDatabase(string databaseName)
        {
            return _fileArchiveConfiguration.GetCachedFileArchive(databaseName) as IFileArchiveManagement;
        }

        /// <summary>
        /// Each start method builds an operation from the current connection data and registers it
        /// in the pool under the database name. The Stop and state methods open whatever operation
        /// is registered under that name, so any Stop method stops the current operation of that
        /// database whatever its kind.
        /// </summary>
        public void StartFileArchiveCheck(string databaseName, bool validateChecksum, bool validateUnlinkedFiles = false)
        {
            IDatabaseConnectionData connectionInfo = _databaseProvider.GetConfiguration().GetDatabaseConnectionData(databaseName);
            var operation = _fileArchiveOperationsFactory.GetCheckOperation(databaseName, connectionInfo, validateChecksum, validateUnlinkedFiles);
            _fileArchiveOperationsPool.StartNew(operation, databaseName);
        }

        public void StopFileArchiveCheck(string databaseName)
        {
            var operation = _fileArchiveOperationsPool.Open(databaseName);
            operation?.Stop();
        }

        public void StartFileMigrationCheck(string databaseName, Guid faFrom, DateTime from, DateTime to, bool all, bool actual, string extMask, Guid parentObjectId)
        {
            IDatabaseConnectionData connectionInfo = _databaseProvider.GetConfiguration().GetDatabaseConnectionData(databaseName);
            var operation = _fileArchiveOperationsFactory.GetMigrationAnalysisOperation(databaseName, connectionInfo, faFrom, from, to, all, actual, extMask, parentObjectId);
            _fileArchiveOperationsPool.StartNew(operation, databaseName);
        }

        public void StopFileMigrationCheck(string databaseName)
        {
            var operation = _fileArchiveOperationsPool.Open(databaseName);
            operation?.Stop();
        }

        /// <summary>
        /// Unlike the other operations, migration needs the opened database's ServerStoragePool, so
        /// GetDatabase runs first and may throw if the database is offline.
        /// </summary>
        public void StartFileArchiveMigration(string databaseName, Guid faFrom, Guid faTo, DateTime from, DateTime to, bool all, bool actual, string extMask, Guid parentObjectId)
        {
            var database = GetDatabase(databaseName).Item1;
            IDatabaseConnectionData connectionInfo = _databaseProvider.GetConfiguration().GetDatabaseConnectionData(databaseName);
            var operation = _fileArchiveOperationsFactory.GetMigrationOperation(databaseName, connectionInfo, database.ServerStoragePool, faFrom, faTo, from, to, all, actual, extMask, parentObjectId);
            _fileArchiveOperationsPool.StartNew(operation, databaseName);
        }

        public void StopFileArchiveMigration(string databaseName)
        {
            var operation = _fileArchiveOperationsPool.Open(databaseName);
            operation?.Stop();
        }

        public void StartFileArchiveCleanup(string databaseName, string targetFolder)
        {
            IDatabaseConnectionData connectionInfo = _databaseProvider.GetConfiguration().GetDatabaseConnectionData(databaseName);
            var operation = _fileArchiveOperationsFactory.GetCleaningOperation(databaseName, connectionInfo, targetFolder);
            _fileArchiveOperationsPool.StartNew(operation, databaseName);
        }

        public void StopFileArchiveCleanup(string databaseName)
        {
            var operation = _fileArchiveOperationsPool.Open(databaseName);
            operation?.Stop();
        }

        /// <summary>
        /// Migration results come from the same log file lookup as check results.
        /// </summary>
        public byte[] GetFileArchiveMigrationResult(string databaseName, DateTime checkTimestamp)
        {
            return GetFileArchiveCheckResult(databaseName, checkTimestamp);
        }

        /// <summary>
        /// Returns null when no operation is registered for the database.
        /// </summary>
        public DFileArchiveCheckState GetFileArchiveCheckState(string databaseName)
        {
            var checkOperation = _fileArchiveOperationsPool.Open(databaseName);
            return checkOperation == null ? null : CheckState2DValue(checkOperation);
        }

        /// <summary>
        /// Also returns null when the registered operation is not a migration.
        /// </summary>
        public DFileArchiveCheckState GetFileMigrationCheckState(string databaseName)
        {
            var operation = _fileArchiveOperationsPool.Open(databaseName);
            if (operation == null) return null;

            if (!(operation is IFileArchiveMigrationOperation migrationOperation)) return null;

            return CheckState2DValue(migrationOperation);
        }

        /// <summary>
        /// Copies the progress fields common to all operations. For a migration operation it adds
        /// size and match counts, and writes MismatchInfo again from the migration interface's
        /// MismatchDiagnostics.
        /// </summary>
        private static DFileArchiveCheckState CheckState2DValue(IFileArchiveOperation op)
        {
            var collectingResult = new DFileArchiveCheckState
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
            if (op is IFileArchiveMigrationOperation migrationOperation)
            {
                collectingResult.TotalSize = migrationOperation.TotalSize;
                collectingResult.MatchedCount = migrationOperation.MatchedCount;
                collectingResult.MismatchInfo = migrationOperation.MismatchDiagnostics;
            }
            return collectingResult;
        }

        /// <summary>
        /// The log file is located by database name and timestamp, and any read failure, such as a
        /// missing file, returns null.
        /// </summary>
        public byte[] GetFileArchiveCheckResult(string databaseName, DateTime checkTimestamp)
        {
            var filepath = _faOperationsLogger.GetLogFilePath(databaseName, checkTimestamp);
            try
            {
                return File.ReadAllBytes(filepath);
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

        /// <summary>
        /// Reads user actions for the opened database from its storage reader, using the request's
        /// filters.
        /// </summary>
        public async Task<List<DUserAction>> GetJournalItemsAsync(string databaseName, JournalRequest request)
        {
            var database = GetDatabase(databaseName).Item1;
            return await database.ServerStoragePool.Reader.GetUserActionsAsync(request.PersonId, request.EventKinds,
                request.StartDate, request.EndDate, request.FromId, request.Count, request.ObjectTypesIds);
        }

        public List<ServerExtensionInfo> ListExtensions(string databaseName)
        {
            var database = GetDatabase(databaseName).Item1;
            return database.ServerExtensionManager.ListExtensions().AsList();
        }

        /// <summary>
        /// After the manager re-indexes the database, admins get a database changeset.
        /// </summary>
        public void AttrSearchRebuildIndex(string databaseName)
        {
            _databaseAdministratorManager.IndexDatabase(databaseName);
            _adminCallbackPool.NotifyChangeset(new DatabaseChangeset(databaseName));
        }

        /// <summary>
        /// If the cached database is disposed and this call removes the entry, the entry is built
        /// once more. With "Main" detached, the first call removes it and the provider is asked
        /// again. A live result is returned and stays cached; a disposed one, or losing the removal
        /// to another thread, ends in PilotServerOfflineException.
        /// </summary>
        private (IDatabase, IDatabaseLogic, IAdminActionLogger) GetDatabase(string databaseName)
        {
            var (database, logic, logger) = GetDatabaseCore(databaseName);
            if (database.IsDisposed && _openedDatabases.TryRemove(databaseName, out _))
            {
                (database, logic, logger) = GetDatabaseCore(databaseName);
            }
            if (database.IsDisposed)
                throw new PilotServerOfflineException($"Database [{databaseName}] is unavailable");
            return (database, logic, logger);
        }

        /// <summary>
        /// The factory opens the database through the provider, creates its logger and logic, and
        /// registers the admin callback for that database name. Registration therefore happens
        /// whenever a new entry is built, including after GetDatabase evicts a disposed one.
        /// </summary>
        private (IDatabase, IDatabaseLogic, IAdminActionLogger) GetDatabaseCore(string databaseName)
        {
            return _openedDatabases.GetOrAdd(databaseName, name =>
            {
                var database = _databaseProvider.GetDatabase(databaseName);
                var logger = new AdminActionLogger(database, _ignoreUserActionsLogging);
                IDatabaseLogic databaseLogic = _databaseLogicFactory.Create(database);

                _adminCallbackPool.RegisterCallback(databaseName, _adminCallback);

                return (database, databaseLogic, logger);
            });
        }

        /// <summary>
        /// Only IOException and its subclasses, such as DirectoryNotFoundException, are converted.
        /// The message is kept and the original exception is not attached as an inner exception.
        /// </summary>
        private T UsingCatch<T>(Func<T> action)
        {
            try
            {
                return action.Invoke();
            }
            catch (IOException e)
            {
                throw new PilotServerException(e.Message);
            }
        }

        /// <summary>
        /// Void counterpart of the generic UsingCatch, with the same conversion rule.
        /// </summary>
        private void UsingCatch(Action action)
        {
            try
            {
                action.Invoke();
            }
            catch (IOException e)
            {
                throw new PilotServerException(e.Message);
            }
        }
    }
}
