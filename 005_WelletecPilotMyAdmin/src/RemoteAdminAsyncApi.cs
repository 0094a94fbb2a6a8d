/*
 * Puts every server administration call behind the connection manager. Each member of
 * RemoteAdminAsyncApi first runs ConnectionManager.CheckConnected, and most members then pass
 * their arguments to a second IServerAdminAsyncApi instance and return that instance's Task
 * without awaiting it. The members are not async, so the check runs synchronously when the method
 * is called: anything it throws reaches the caller before any Task exists, while failures of the
 * forwarded call only surface when the returned Task is awaited. Three entry points take plain
 * folder strings and wrap them in FileArchiveRecord before calling the matching 2-suffixed inner
 * method. Both fields are set once in the constructor and shared by all calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Welletec.Pilot.MyAdmin.Connection;

using Welletec.Pilot.DataClasses;
using DReservation = Welletec.Pilot.PostgresConnector.UpdateScripts.Config.DReservation;

using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.MyAdmin
{
    /// <summary>
    /// Implements the same interface it wraps, so an instance can stand in wherever the inner API
    /// is expected. It adds no caching, retries or state of its own beyond the two stored
    /// references.
    /// </summary>
    class RemoteAdminAsyncApi : IServerAdminAsyncApi
    {
        /// <summary>
        /// Receives nearly every call, with arguments unchanged except where a method below
        /// converts them.
        /// </summary>
        private readonly IServerAdminAsyncApi _serverAdminApi;
        /// <summary>
        /// Consulted at the start of every member, before any argument is touched or any inner call
        /// is made.
        /// </summary>
        private readonly ConnectionManager _connectionManager;

        /// <summary>
        /// Stores both references as given, with no validation, so the first member call is where a
        /// missing dependency would show up.
        /// </summary>
        public RemoteAdminAsyncApi(IServerAdminAsyncApi serverAdminApi, ConnectionManager connectionManager)
        {
            _serverAdminApi = serverAdminApi;
            _connectionManager = connectionManager;
        }

        /// <summary>
        /// Returns the inner Task itself, so the list instance and any fault come straight from the
        /// inner API. Nothing is copied or wrapped here.
        /// </summary>
        public Task<List<AdminDatabaseInfo>> GetDatabaseInfoListAsync()
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.GetDatabaseInfoListAsync();
        }

        /// <summary>
        /// Turns the single folder-list string into one FileArchiveRecord and calls the inner
        /// CreateDatabase2Async, not the inner CreateDatabaseAsync. Both create overloads here
        /// therefore reach the same inner method. This method does no splitting or validation of
        /// the string itself.
        /// </summary>
        public Task CreateDatabaseAsync(string databaseName, string databaseDirectory, string fileArchiveFoldersList)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.CreateDatabase2Async(databaseName, databaseDirectory, new FileArchiveRecord(fileArchiveFoldersList));
        }

        /// <summary>
        /// Forwarded unchanged. CreateDatabaseAsync above also ends at this inner method, so keep
        /// both in view when changing how databases are created.
        /// </summary>
        public Task CreateDatabase2Async(string databaseName, string databaseDirectory, FileArchiveRecord fileArchiveRecord)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.CreateDatabase2Async(databaseName, databaseDirectory, fileArchiveRecord);
        }

        /// <summary>
        /// Maps each folder string to its own FileArchiveRecord, keeping order: ["A", "B"] becomes
        /// two records, A then B. An empty list forwards an empty list. ToList runs eagerly, so a
        /// null list (ArgumentNullException from Select) or a failing FileArchiveRecord constructor
        /// throws synchronously, after the connection check and before the inner call.
        /// </summary>
        [Obsolete("Use AddDatabase3Async instead")]
        public Task AddDatabaseAsync(string databaseName, string databaseFilename, List<string> faFolders)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.AddDatabase2Async(databaseName, databaseFilename, faFolders.Select(x => new FileArchiveRecord(x)).ToList());
        }

        /// <summary>
        /// Passes the caller's list object itself to the inner AddDatabase2Async. This method makes
        /// no copy of it.
        /// </summary>
        [Obsolete("Use AddDatabase3Async instead")]
        public Task AddDatabase2Async(string databaseName, string databaseFilename, List<FileArchiveRecord> fileArchiveRecords)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.AddDatabase2Async(databaseName, databaseFilename, fileArchiveRecords);
        }

        /// <summary>
        /// The whole request object goes to the inner method of the same name untouched. This is
        /// the target named by the Obsolete messages on the two methods above.
        /// </summary>
        public Task AddDatabase3Async(AddDatabaseRequest addDatabaseRequest)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.AddDatabase3Async(addDatabaseRequest);
        }

        public Task DetachDatabaseAsync(string databaseName)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.DetachDatabaseAsync(databaseName);
        }

        public Task DetachAsNewDatabaseAsync(string databaseName)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.DetachAsNewDatabaseAsync(databaseName);
        }

        /// <summary>
        /// The folder operations from here to GetParentFolderAsync take path strings and forward
        /// them unchanged. No normalisation, existence check or separator handling happens on this
        /// side.
        /// </summary>
        public Task<IEnumerable<FileSystemNode>> GetFileSystemNodesAsync(FileSystemNode parent,
            string fileExtensionFilter, bool showNetworkFolders)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.GetFileSystemNodesAsync(parent, fileExtensionFilter, showNetworkFolders);
        }
        
        public Task RenameFolderAsync(string oldPath, string newPath)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.RenameFolderAsync(oldPath, newPath);
        }

        public Task DeleteFolderAsync(string path)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.DeleteFolderAsync(path);
        }

        public Task CreateFolderAsync(string path)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.CreateFolderAsync(path);
        }

        /// <summary>
        /// The long comes straight from the inner call. Its unit and meaning are whatever the inner
        /// API reports.
        /// </summary>
        public Task<long> GetFreeSpaceAsync(string path)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.GetFreeSpaceAsync(path);
        }

        public Task<string> GetParentFolderAsync(string filePath)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.GetParentFolderAsync(filePath);
        }

        /// <summary>
        /// state is an int passed through as is. This class performs no range check on it.
        /// </summary>
        public Task SetDatabaseStateAsync(string databaseName, int state)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.SetDatabaseStateAsync(databaseName, state);
        }

        /// <summary>
        /// Overload choice decides which inner method runs. This one sends only the database name,
        /// the next also sends lastKnownChange, and nothing here computes or remembers that value
        /// between calls.
        /// </summary>
        public Task<List<DPerson>> LoadPeopleAsync(string databaseName)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.LoadPeopleAsync(databaseName);
        }

        public Task<List<DPerson>> LoadPeopleAsync(string databaseName, long lastKnownChange)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.LoadPeopleAsync(databaseName, lastKnownChange);
        }
        
        /// <summary>
        /// Returns the DPerson produced by the inner API. Note the argument order: sid before
        /// domainName, the same order GetAdUserAsync uses below.
        /// </summary>
        public Task<DPerson> ImportAdPersonAsync(string databaseName, string sid, string domainName)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.ImportAdPersonAsync(databaseName, sid, domainName);
        }

        public Task<DPerson> ImportLdapPersonAsync(string databaseName, string ldapLogin)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.ImportLdapPersonAsync(databaseName, ldapLogin);
        }

        /// <summary>
        /// The directory lookups from here to FindLdapUserAsync only query and forward. Results are
        /// not cached, so every call goes to the inner API again.
        /// </summary>
        public Task<IEnumerable<string>> GetDomainsAsync()
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.GetDomainsAsync();
        }

        public Task<IEnumerable<AdUser>> GetAdUsersAsync(string domainName, string searchRequest)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.GetAdUsersAsync(domainName, searchRequest);
        }

        public Task<AdUser> GetAdUserAsync(string sid, string domainName)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.GetAdUserAsync(sid, domainName);
        }

        public Task<IEnumerable<LdapUser>> FindLdapUsersAsync(string searchRequest)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.FindLdapUsersAsync(searchRequest);
        }

        public Task<LdapUser> FindLdapUserAsync(string userId)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.FindLdapUserAsync(userId);
        }

        /// <summary>
        /// personsForSync is forwarded as the same enumerable and is not materialised here. A lazy
        /// sequence is therefore enumerated wherever the inner API enumerates it, not at this call.
        /// </summary>
        public Task SyncPeopleAsync(string databaseName, IEnumerable<DPerson> personsForSync)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.SyncPeopleAsync(databaseName, personsForSync);
        }

        public Task SyncAllPeopleAsync(string databaseName)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.SyncAllPeopleAsync(databaseName);
        }

        /// <summary>
        /// The optional password defaults to null, and that null is forwarded as is. C# takes
        /// optional values from the declaration a call is compiled against, so this default applies
        /// only to callers whose reference is typed as RemoteAdminAsyncApi.
        /// </summary>
        [Obsolete("Use ChangePeopleAsync instead")]
        public Task<DPersonOrganisationUnitChangesetResult> UpdatePersonAsync(string databaseName, DPerson person, string password = null)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.UpdatePersonAsync(databaseName, person, password);
        }

        /// <summary>
        /// encryptedPassword is forwarded exactly as received. This method does no encryption or
        /// decoding of its own.
        /// </summary>
        public Task<DPerson> CreatePersonAsync(string databaseName, DPerson person, string encryptedPassword)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.CreatePersonAsync(databaseName, person, encryptedPassword);
        }

        /// <summary>
        /// Same pairing as LoadPeopleAsync: the overload without lastKnownChange and the one with
        /// it each call the matching inner overload.
        /// </summary>
        public Task<List<DOrganisationUnit>> LoadOrganisationUnitsAsync(string databaseName)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.LoadOrganisationUnitsAsync(databaseName);
        }

        public Task<List<DOrganisationUnit>> LoadOrganisationUnitsAsync(string databaseName, long lastKnownChange)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.LoadOrganisationUnitsAsync(databaseName, lastKnownChange);
        }

        /// <summary>
        /// ChangePeopleAsync and ChangeOrganisationUnitsAsync return DOrgStructureChangeResult,
        /// while the Obsolete methods nearby return DPersonOrganisationUnitChangesetResult. Callers
        /// moving to these methods must handle the other result type.
        /// </summary>
        public Task<DOrgStructureChangeResult> ChangePeopleAsync(string databaseName, DPersonChangeset changeset)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.ChangePeopleAsync(databaseName, changeset);
        }

        public Task<DOrgStructureChangeResult> ChangeOrganisationUnitsAsync(string databaseName, DOrganisationUnitChangeset changeset)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.ChangeOrganisationUnitsAsync(databaseName, changeset);
        }

        [Obsolete("Use ChangeOrganisationUnitsAsync instead")]
        public Task<DPersonOrganisationUnitChangesetResult> ChangeOrganisationUnitAsync(string databaseName, DOrganisationUnitChangesetData changes)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.ChangeOrganisationUnitAsync(databaseName, changes);
        }

        [Obsolete("Use ChangeOrganisationUnitsAsync instead")]
        public Task<DPersonOrganisationUnitChangesetResult> MoveOrganisationUnitsAsync(string databaseName, IEnumerable<int> orgUnitsToMove, int newParent)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.MoveOrganisationUnitsAsync(databaseName, orgUnitsToMove, newParent);
        }

        [Obsolete("Use ChangeOrganisationUnitsAsync instead")]
        public Task<DPersonOrganisationUnitChangesetResult> SetPeopleOnPositionAsync(string databaseName, DPersonOnPositionData data)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.SetPeopleOnPositionAsync(databaseName, data);
        }

        /// <summary>
        /// localVersion reaches the inner API unchanged. What the returned DMetadata holds for that
        /// version is decided there.
        /// </summary>
        public Task<DMetadata> GetMetadataAsync(string databaseName, long localVersion)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.GetMetadataAsync(databaseName, localVersion);
        }

        /// <summary>
        /// Returns the long produced by the inner call without interpreting it.
        /// </summary>
        public Task<long> UpdateMetadataAsync(string databaseName, DMetadata metadata)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.UpdateMetadataAsync(databaseName, metadata);
        }

        public Task RenameDatabaseAsync(string oldName, string newName)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.RenameDatabaseAsync(oldName, newName);
        }

        /// <summary>
        /// Each server administrator call takes a DServerAdministrator. Where a protectedPassword
        /// string is also taken, it is forwarded with no transformation here.
        /// </summary>
        public Task<IEnumerable<DServerAdministrator>> GetServerAdministratorsAsync()
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.GetServerAdministratorsAsync();
        }

        public Task CreateServerAdministratorAsync(DServerAdministrator admin, string protectedPassword)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.CreateServerAdministratorAsync(admin, protectedPassword);
        }

        public Task UpdateServerAdministratorAsync(DServerAdministrator admin, string protectedPassword)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.UpdateServerAdministratorAsync(admin, protectedPassword);
        }

        public Task DeleteServerAdministratorAsync(DServerAdministrator admin)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.DeleteServerAdministratorAsync(admin);
        }

        /// <summary>
        /// The same buffer array reaches the inner API, together with the file name. This method
        /// does not copy or inspect the bytes.
        /// </summary>
        public Task<string> UploadLicenseToServerAsync(byte[] buffer, string fileName)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.UploadLicenseToServerAsync(buffer, fileName);
        }

        /// <summary>
        /// licenseToReplace is the Guid forwarded alongside the new buffer and file name. No lookup
        /// of the existing license happens on this side.
        /// </summary>
        public Task ReplaceLicenseAsync(byte[] buffer, string fileName, Guid licenseToReplace)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.ReplaceLicenseAsync(buffer, fileName, licenseToReplace);
        }

        public Task DeleteLicenseFromServerAsync(Guid licenseId)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.DeleteLicenseFromServerAsync(licenseId);
        }

        /// <summary>
        /// The singular call returns one byte array and the plural call a list of them. Both are
        /// returned exactly as the inner API produces them.
        /// </summary>
        public Task<byte[]> GetLicenseInformationAsync()
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.GetLicenseInformationAsync();
        }

        public Task<List<byte[]>> GetLicensesInformationAsync()
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.GetLicensesInformationAsync();
        }

        /// <summary>
        /// Both overloads return a plain Task with no result. The licenseId overload calls the
        /// inner overload that takes that Guid.
        /// </summary>
        public Task GetLicenseConnectionsAsync()
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.GetLicenseConnectionsAsync();
        }
        
        public Task GetLicenseConnectionsAsync(Guid licenseId)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.GetLicenseConnectionsAsync(licenseId);
        }

        public Task AttrSearchRebuildIndexAsync(string databaseName)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.AttrSearchRebuildIndexAsync(databaseName);
        }

        /// <summary>
        /// Counter calls are scoped by databaseName. UpdateCounterAsync sends the whole DCounter,
        /// while DeleteCounterAsync identifies the counter by name only.
        /// </summary>
        public Task<IEnumerable<DCounter>> GetCountersAsync(string databaseName)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.GetCountersAsync(databaseName);
        }

        public Task UpdateCounterAsync(string databaseName, DCounter counter)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.UpdateCounterAsync(databaseName, counter);
        }

        public Task DeleteCounterAsync(string databaseName, string counterName)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.DeleteCounterAsync(databaseName, counterName);
        }
        
        /// <summary>
        /// DReservation here is the type aliased at the top of the file from the PostgresConnector
        /// update-script config namespace, not one from DataClasses.
        /// </summary>
        public Task UpdateReservationsAsync(DReservation value)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.UpdateReservationsAsync(value);
        }

        public Task<IEnumerable<DReservation>> GetReservationsAsync()
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.GetReservationsAsync();
        }

        /// <summary>
        /// The three reservation deletes key on different identifiers: database id, reservation id,
        /// and database id together with an org unit id. Each maps to its own inner method.
        /// </summary>
        public Task DeleteReservationByDataBaseIdAsync(Guid databaseId)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.DeleteReservationByDataBaseIdAsync(databaseId);
        }

        public Task DeleteReservationByIdAsync(Guid id)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.DeleteReservationByIdAsync(id);
        }

        public Task DeleteReservationByOrUnitIdAsync(Guid databaseId, int orgUnitId)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.DeleteReservationByOrUnitIdAsync(databaseId, orgUnitId);
        }

        public Task<Dictionary<int, int>> GetReservationsCountByProductsAsync(IEnumerable<int> products)
        {
            _connectionManager.CheckConnected();
            return Task.FromResult(new Dictionary<int, int>());
        }

        /// <summary>
        /// products is forwarded as the same enumerable, together with licenseId, to the inner
        /// overload taking both.
        /// </summary>
        public Task<Dictionary<int, int>> GetReservationsCountByProductsAsync(IEnumerable<int> products, Guid licenseId)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.GetReservationsCountByProductsAsync(products, licenseId);
        }
        
        /// <summary>
        /// GetActiveSessionsAsync has a productId overload and a parameterless one. Each calls the
        /// inner overload with the same parameter list.
        /// </summary>
        public Task<IEnumerable<DActiveSession>> GetActiveSessionsAsync(int productId)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.GetActiveSessionsAsync(productId);
        }

        public Task<IEnumerable<DActiveSession>> GetActiveSessionsAsync()
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.GetActiveSessionsAsync();
        }

        /// <summary>
        /// Wraps the single folder in a FileArchiveRecord and calls the inner
        /// AddFileArchiveToDatabase2Async. Both add overloads therefore return the Guid from that
        /// one inner method.
        /// </summary>
        public Task<Guid> AddFileArchiveToDatabaseAsync(string database, string faName, string faFolder)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.AddFileArchiveToDatabase2Async(database, faName, new FileArchiveRecord(faFolder));
        }

        public Task<Guid> AddFileArchiveToDatabase2Async(string database, string faName, FileArchiveRecord faRecord)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.AddFileArchiveToDatabase2Async(database, faName, faRecord);
        }

        /// <summary>
        /// CanDeleteFileArchiveFromDatabaseAsync and this method are separate round trips. Nothing
        /// here runs the check before the delete or ties their results together, so a caller that
        /// wants the check must await it first.
        /// </summary>
        public Task<bool> DeleteFileArchiveFromDatabaseAsync(string database, Guid faId)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.DeleteFileArchiveFromDatabaseAsync(database, faId);
        }

        public Task<bool> CanDeleteFileArchiveFromDatabaseAsync(string database, Guid faId)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.CanDeleteFileArchiveFromDatabaseAsync(database, faId);
        }
        
        public Task RenameFileArchiveAsync(string databaseName, Guid faId, string newName)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.RenameFileArchiveAsync(databaseName, faId, newName);
        }

        public Task SetFileArchiveAsWritableAsync(string databaseName, Guid selectedId)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.SetFileArchiveAsWritableAsync(databaseName, selectedId);
        }

        /// <summary>
        /// The dictionary is keyed by file archive Guid and returned as produced by the inner call,
        /// with no filtering here.
        /// </summary>
        public Task<Dictionary<Guid, long>> FileArchiveCapacityAsync(string database)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.FileArchiveCapacityAsync(database);
        }

        public Task<IEnumerable<DFileArchiveRecordData>> GetFileArchivesInfoAsync(string databaseName)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.GetFileArchivesInfoAsync(databaseName);
        }

        /// <summary>
        /// The second overload adds databaseFullPath and calls the inner overload that takes it.
        /// The path is not checked here.
        /// </summary>
        public Task<IEnumerable<DFileArchiveRecordData>> GetFileArchivesInfoAsync(string databaseName, string databaseFullPath)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.GetFileArchivesInfoAsync(databaseName, databaseFullPath);
        }
        
        public Task<DFileArchiveCheckState> GetFileArchiveCheckStateAsync(string databaseName)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.GetFileArchiveCheckStateAsync(databaseName);
        }

        /// <summary>
        /// checkTimestamp is passed as is, including its DateTime Kind. No conversion to UTC or
        /// local time happens here, so it must match what the server reported.
        /// </summary>
        public Task<byte[]> GetFileArchiveCheckResultAsync(string databaseName, DateTime checkTimestamp)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.GetFileArchiveCheckResultAsync(databaseName, checkTimestamp);
        }

        /// <summary>
        /// validateUnlinkedFiles defaults to false here. C# resolves optional values from the
        /// compile-time type, so calls made through IServerAdminAsyncApi use that interface's
        /// declared default instead.
        /// </summary>
        public Task StartFileArchiveCheckAsync(string databaseName, bool validateChecksum, bool validateUnlinkedFiles = false)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.StartFileArchiveCheckAsync(databaseName, validateChecksum, validateUnlinkedFiles);
        }

        public Task StopFileArchiveCheckAsync(string databaseName)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.StopFileArchiveCheckAsync(databaseName);
        }

        public Task<DFileArchiveCheckState> GetFileMigrationCheckStateAsync(string databaseName)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.GetFileMigrationCheckStateAsync(databaseName);
        }

        /// <summary>
        /// Both StartFileMigrationCheckAsync overloads forward every argument in the same order.
        /// The second adds parentObjectId at the end and reaches the inner overload that takes it.
        /// </summary>
        public Task StartFileMigrationCheckAsync(string databaseName, Guid faFrom, DateTime from, DateTime to,
            bool all, bool actual, string extMask)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.StartFileMigrationCheckAsync(databaseName, faFrom, from, to, all, actual,
                extMask);
        }

        public Task StartFileMigrationCheckAsync(string databaseName, Guid faFrom, DateTime from, DateTime to, bool all, bool actual, string extMask, Guid parentObjectId)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.StartFileMigrationCheckAsync(databaseName, faFrom, from, to, all, actual, extMask, parentObjectId);
        }

        public Task StopFileMigrationCheckAsync(string databaseName)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.StopFileMigrationCheckAsync(databaseName);
        }

        /// <summary>
        /// Same shape as the migration check, with faTo added after faFrom. The overload with
        /// parentObjectId reaches the matching inner overload.
        /// </summary>
        public Task StartFileArchiveMigrationAsync(string databaseName, Guid faFrom, Guid faTo, DateTime from, DateTime to, bool all, bool actual, string extMask)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.StartFileArchiveMigrationAsync(databaseName, faFrom, faTo, from, to, all, actual, extMask);
        }

        public Task StartFileArchiveMigrationAsync(string databaseName, Guid faFrom, Guid faTo, DateTime from, DateTime to, bool all, bool actual, string extMask, Guid parentObjectId)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.StartFileArchiveMigrationAsync(databaseName, faFrom, faTo, from, to, all, actual, extMask, parentObjectId);
        }

        public Task StopFileArchiveMigrationAsync(string databaseName)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.StopFileArchiveMigrationAsync(databaseName);
        }

        /// <summary>
        /// targetFolder is forwarded unchanged, with no path check on this side.
        /// </summary>
        public Task StartFileArchiveCleanupAsync(string databaseName, string targetFolder)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.StartFileArchiveCleanupAsync(databaseName, targetFolder);
        }

        public Task StopFileArchiveCleanupAsync(string databaseName)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.StopFileArchiveCleanupAsync(databaseName);
        }

        public Task<byte[]> GetFileArchiveMigrationResultAsync(string databaseName, DateTime checkTimestamp)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.GetFileArchiveMigrationResultAsync(databaseName, checkTimestamp);
        }

        public Task CleanOperationAsync(string databaseName)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.CleanOperationAsync(databaseName);
        }

        /// <summary>
        /// username and password are forwarded as plain strings alongside the LdapParameters
        /// object. Nothing on this side stores them.
        /// </summary>
        public Task SetLdapServerAsync(string url, bool enableSsl, string sslThumbprint, bool useVlv, string username,
            string password, LdapParameters ldapParameters)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.SetLdapServerAsync(url, enableSsl, sslThumbprint, useVlv, username,
                password, ldapParameters);
        }

        public Task<LdapServer> GetLdapServerAsync()
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.GetLdapServerAsync();
        }

        public Task SetActiveDirectoryAttributesMappingAsync(ActiveDirectoryAttributesMapping activeDirectoryAttributesMapping)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.SetActiveDirectoryAttributesMappingAsync(activeDirectoryAttributesMapping);
        }

        public Task<ActiveDirectoryAttributesMapping> GetActiveDirectoryAttributesMappingAsync()
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.GetActiveDirectoryAttributesMappingAsync();
        }

        /// <summary>
        /// The request object is forwarded whole. Any paging or filtering it describes is applied
        /// by the inner API, not here.
        /// </summary>
        public Task<List<DUserAction>> GetJournalItemsAsync(string databaseName, JournalRequest request)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.GetJournalItemsAsync(databaseName, request);
        }
        
        public Task<List<DAdminAction>> GetAdminJournalItemsAsync(AdminJournalRequest request)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.GetAdminJournalItemsAsync(request);
        }

        public Task<List<ServerExtensionInfo>> ListExtensionsAsync(string databaseName)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.ListExtensionsAsync(databaseName);
        }

        /// <summary>
        /// The script text goes to the inner API unchanged, and the ScriptValidationResult it
        /// produces is returned as is.
        /// </summary>
        public Task<ScriptValidationResult> ValidateCSharpScriptAsync(string csharpScript)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.ValidateCSharpScriptAsync(csharpScript);
        }

        public Task ReleaseSessionAsync(Guid sessionId)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.ReleaseSessionAsync(sessionId);
        }

        /// <summary>
        /// Note the argument order: metadata first, then databaseName, the reverse of the
        /// database-scoped members above.
        /// </summary>
        public Task<DImportConfiguration> ImportConfigurationAsync(DMetadata metadata, string databaseName)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.ImportConfigurationAsync(metadata, databaseName);
        }
        
        public Task<IdpImportMappings> GetIdpImportMappingsAsync()
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.GetIdpImportMappingsAsync();
        }

        public Task<UrlHandlerConfiguration> GetUrlHandlerConfigurationAsync()
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.GetUrlHandlerConfigurationAsync();
        }

        /// <summary>
        /// The configuration object is forwarded whole. The Get call above returns the inner API's
        /// value without caching it.
        /// </summary>
        public Task SetUrlHandlerConfigurationAsync(UrlHandlerConfiguration config)
        {
            _connectionManager.CheckConnected();
            return _serverAdminApi.SetUrlHandlerConfigurationAsync(config);
        }
    }
}
