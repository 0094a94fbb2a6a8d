/*
 * Wraps an AdminObject so that each administration call first passes a check against the session's
 * IAuthenticationObject and is then forwarded to the wrapped object, mostly with the same
 * arguments. Nearly every public method names the AdminAccess right it needs and calls Require,
 * which tests that right with Has, or RequireAny, which tests an OR-combined set with HasAny. Both
 * reach the wrapped object only through the AdminObject property, which throws when no
 * administrator is authorized. Two read methods reshape their results after the call: database
 * lists lose storage and connection details without ViewDatabaseInfo, and the administrator list
 * is narrowed to the caller's own account without ManageAdministrators. Rights are read from _auth
 * on every call, so nothing about them is cached here.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using DReservation = Welletec.Pilot.PostgresConnector.UpdateScripts.Config.DReservation;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.Server;

using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using System;

internal class AdminObjectAuthChecker : IAdminObject, IServerAdminAsyncApi
{
    /// <summary>
    /// Session authentication state, queried on each call for IsAdminAuthorized, AdminAccess and
    /// UserLogin, so the checks follow whatever values it holds at that moment.
    /// </summary>
    private readonly IAuthenticationObject _auth;
    /// <summary>
    /// The wrapped object; members read it only through the AdminObject property, so none of them
    /// reaches it without passing the authorization test.
    /// </summary>
    private AdminObject _adminObjectUnchecked;

    /// <summary>
    /// Stores both references without checking anything, because the AdminObject setter does not
    /// consult _auth. The wrapper can therefore be built before an administrator signs in, and
    /// checks start only with the first member call.
    /// </summary>
    public AdminObjectAuthChecker(IAuthenticationObject auth, AdminObject adminObject)
    {
        _auth = auth;
        AdminObject = adminObject;
    }

    /// <summary>
    /// The getter is the single gate for being signed in as administrator. Require and RequireAny
    /// read it before looking at rights, so a caller who is not authorized gets
    /// PilotServerException rather than AdminAccessDeniedException, even when the rights are
    /// missing as well.
    /// </summary>
    private AdminObject AdminObject
    {
        get
        {
            if (!_auth.IsAdminAuthorized)
            {
                throw new PilotServerException("There is no authorized administrator");
            }
            return _adminObjectUnchecked;
        }
        set => _adminObjectUnchecked = value;
    }

    /// <summary>
    /// Returns the wrapped object once both checks pass, so each public method can check and
    /// forward in one expression. The Task-returning members call it without async, so a failed
    /// check throws straight from the call instead of producing a faulted Task; callers must be
    /// ready for either.
    /// </summary>
    private AdminObject Require(AdminAccess required)
    {
        var adminObject = AdminObject;
        if (!_auth.AdminAccess.Has(required))
        {
            throw new AdminAccessDeniedException($"Access denied. The operation requires the access rights: {required}.");
        }

        return adminObject;
    }

    /// <summary>
    /// Same flow as Require, but the rights test is HasAny, and callers pass several rights joined
    /// with |. The exception message says that any of the listed rights is required, not all of
    /// them.
    /// </summary>
    private AdminObject RequireAny(AdminAccess required)
    {
        var adminObject = AdminObject;
        if (!_auth.AdminAccess.HasAny(required))
        {
            throw new AdminAccessDeniedException($"Access denied. The operation requires any of the access rights: {required}.");
        }

        return adminObject;
    }

    /// <summary>
    /// Adding, creating, renaming, detaching and changing the state of databases are all gated by
    /// ManageDatabases. The sync and async overloads share the right, so neither path is weaker
    /// than the other.
    /// </summary>
    public void AddDatabase(string databaseName, string databaseFilename, List<FileArchiveRecord> faFolders)
    {
        Require(AdminAccess.ManageDatabases).AddDatabase(databaseName, databaseFilename, faFolders);
    }

    /// <summary>
    /// Returns the wrapped object's Task without awaiting it. The wrapper adds no continuation, so
    /// completion and faults of the operation come straight from AdminObject.
    /// </summary>
    public Task AddDatabaseAsync(string databaseName, string databaseFilename, List<string> faFolders)
    {
        return Require(AdminAccess.ManageDatabases).AddDatabaseAsync(databaseName, databaseFilename, faFolders);
    }

    public Task AddDatabase2Async(string databaseName, string databaseFilename, List<FileArchiveRecord> fileArchiveRecords)
    {
        return Require(AdminAccess.ManageDatabases).AddDatabase2Async(databaseName, databaseFilename, fileArchiveRecords);
    }

    public Task AddDatabase3Async(AddDatabaseRequest addDatabaseRequest)
    {
        return Require(AdminAccess.ManageDatabases).AddDatabase3Async(addDatabaseRequest);
    }

    /// <summary>
    /// Changes to file archives inside an existing database use ManageDatabaseInfo rather than
    /// ManageDatabases. An administrator can thus be allowed to maintain archives without being
    /// able to add or remove whole databases.
    /// </summary>
    public Task<Guid> AddFileArchiveToDatabaseAsync(string database, string faName, string faFolder)
    {
        return Require(AdminAccess.ManageDatabaseInfo).AddFileArchiveToDatabaseAsync(database, faName, faFolder);
    }

    public Task<Guid> AddFileArchiveToDatabase2Async(string databaseName, string faName, FileArchiveRecord faRecord)
    {
        return Require(AdminAccess.ManageDatabaseInfo).AddFileArchiveToDatabase2Async(databaseName, faName, faRecord);
    }

    /// <summary>
    /// Rebuilding the attribute search index counts as database maintenance and uses
    /// ManageDatabaseInfo, like the archive checks, cleanups and migrations further down.
    /// </summary>
    public Task AttrSearchRebuildIndexAsync(string databaseName)
    {
        return Require(AdminAccess.ManageDatabaseInfo).AttrSearchRebuildIndexAsync(databaseName);
    }

    public Task<bool> CanDeleteFileArchiveFromDatabaseAsync(string databaseName, Guid faId)
    {
        // Asking whether an archive can be deleted is gated by ViewDatabaseInfo, while the
        // deletion itself requires ManageDatabaseInfo. Holding one right does not grant the
        // other.
        return Require(AdminAccess.ViewDatabaseInfo).CanDeleteFileArchiveFromDatabaseAsync(databaseName, faId);
    }

    /// <summary>
    /// Every write to the organisation structure requires EditOrgStructure: units, people,
    /// positions, directory imports and syncs. The matching reads use ViewOrgStructure.
    /// </summary>
    public Task<DOrgStructureChangeResult> ChangeOrganisationUnitsAsync(string databaseName, DOrganisationUnitChangeset changeset)
    {
        return Require(AdminAccess.EditOrgStructure).ChangeOrganisationUnitsAsync(databaseName, changeset);
    }

    public Task<DPersonOrganisationUnitChangesetResult> ChangeOrganisationUnitAsync(string databaseName, DOrganisationUnitChangesetData changes)
    {
        return Require(AdminAccess.EditOrgStructure).ChangeOrganisationUnitAsync(databaseName, changes);
    }

    public void CleanOperation(string databaseName)
    {
        Require(AdminAccess.ManageDatabaseInfo).CleanOperation(databaseName);
    }

    public Task CleanOperationAsync(string databaseName)
    {
        return Require(AdminAccess.ManageDatabaseInfo).CleanOperationAsync(databaseName);
    }

    public void CreateDatabase(string databaseName, string databaseDirectory, FileArchiveRecord fileArchiveFoldersList)
    {
        Require(AdminAccess.ManageDatabases).CreateDatabase(databaseName, databaseDirectory, fileArchiveFoldersList);
    }

    public Task CreateDatabaseAsync(string databaseName, string databaseDirectory, string fileArchiveFoldersList)
    {
        return Require(AdminAccess.ManageDatabases).CreateDatabaseAsync(databaseName, databaseDirectory, fileArchiveFoldersList);
    }

    public Task CreateDatabase2Async(string databaseName, string databaseDirectory, FileArchiveRecord fileArchiveRecord)
    {
        return Require(AdminAccess.ManageDatabases).CreateDatabase2Async(databaseName, databaseDirectory, fileArchiveRecord);
    }

    public void CreateFolder(string path)
    {
        // Folder operations accept either ManageDatabaseInfo or ManageDatabases, because creating a
        // database also requires choosing and preparing folders on the server.
        RequireAny(AdminAccess.ManageDatabaseInfo | AdminAccess.ManageDatabases).CreateFolder(path);
    }

    public Task CreateFolderAsync(string path)
    {
        return RequireAny(AdminAccess.ManageDatabaseInfo | AdminAccess.ManageDatabases).CreateFolderAsync(path);
    }

    /// <summary>
    /// The encrypted password is passed on as given; the wrapper neither reads nor alters it.
    /// </summary>
    public Task<DPerson> CreatePersonAsync(string databaseName, DPerson person, string encryptedPassword)
    {
        return Require(AdminAccess.EditOrgStructure).CreatePersonAsync(databaseName, person, encryptedPassword);
    }

    /// <summary>
    /// Creating, updating and deleting administrator accounts all need ManageAdministrators.
    /// Without that right a caller can still read its own account through
    /// GetServerAdministratorsAsync.
    /// </summary>
    public void CreateServerAdministrator(DServerAdministrator admin, string protectedPassword)
    {
        Require(AdminAccess.ManageAdministrators).CreateServerAdministrator(admin, protectedPassword);
    }

    public Task CreateServerAdministratorAsync(DServerAdministrator admin, string protectedPassword)
    {
        return Require(AdminAccess.ManageAdministrators).CreateServerAdministratorAsync(admin, protectedPassword);
    }

    /// <summary>
    /// Counters are configuration. Deleting or updating one requires EditConfiguration, while
    /// listing them through GetCountersAsync requires only ViewConfiguration.
    /// </summary>
    public Task DeleteCounterAsync(string databaseName, string counterName)
    {
        return Require(AdminAccess.EditConfiguration).DeleteCounterAsync(databaseName, counterName);
    }

    /// <summary>
    /// Returns the wrapped object's bool unchanged. CanDeleteFileArchiveFromDatabaseAsync is not
    /// consulted here, so whether to ask first is up to the caller.
    /// </summary>
    public Task<bool> DeleteFileArchiveFromDatabaseAsync(string databaseName, Guid faId)
    {
        return Require(AdminAccess.ManageDatabaseInfo).DeleteFileArchiveFromDatabaseAsync(databaseName, faId);
    }

    public void DeleteFolder(string path)
    {
        RequireAny(AdminAccess.ManageDatabaseInfo | AdminAccess.ManageDatabases).DeleteFolder(path);
    }

    public Task DeleteFolderAsync(string path)
    {
        return RequireAny(AdminAccess.ManageDatabaseInfo | AdminAccess.ManageDatabases).DeleteFolderAsync(path);
    }

    /// <summary>
    /// All license and reservation members require ManageLicenses, reads as well as writes; no
    /// separate view right is used for them.
    /// </summary>
    public Task DeleteLicenseFromServerAsync(Guid licenseId)
    {
        return Require(AdminAccess.ManageLicenses).DeleteLicenseFromServerAsync(licenseId);
    }

    public Task DeleteReservationByDataBaseIdAsync(Guid databaseId)
    {
        return Require(AdminAccess.ManageLicenses).DeleteReservationByDataBaseIdAsync(databaseId);
    }

    public Task DeleteReservationByIdAsync(Guid id)
    {
        return Require(AdminAccess.ManageLicenses).DeleteReservationByIdAsync(id);
    }

    public Task DeleteReservationByOrUnitIdAsync(Guid databaseId, int orgUnitId)
    {
        return Require(AdminAccess.ManageLicenses).DeleteReservationByOrUnitIdAsync(databaseId, orgUnitId);
    }

    /// <summary>
    /// The single-argument form goes to the wrapped object's two-argument overload with Guid.Empty
    /// as the license id. It runs under the same ManageLicenses check as the public two-argument
    /// form.
    /// </summary>
    public Task<Dictionary<int, int>> GetReservationsCountByProductsAsync(IEnumerable<int> products)
    {
        return Require(AdminAccess.ManageLicenses).GetReservationsCountByProductsAsync(products, Guid.Empty);
    }

    public void DeleteServerAdministrator(DServerAdministrator admin)
    {
        Require(AdminAccess.ManageAdministrators).DeleteServerAdministrator(admin);
    }

    public Task DeleteServerAdministratorAsync(DServerAdministrator admin)
    {
        return Require(AdminAccess.ManageAdministrators).DeleteServerAdministratorAsync(admin);
    }

    /// <summary>
    /// Both detach variants change a whole database and so sit under ManageDatabases, like renaming
    /// and state changes.
    /// </summary>
    public Task DetachAsNewDatabaseAsync(string databaseName)
    {
        return Require(AdminAccess.ManageDatabases).DetachAsNewDatabaseAsync(databaseName);
    }

    public Task DetachDatabaseAsync(string databaseName)
    {
        return Require(AdminAccess.ManageDatabases).DetachDatabaseAsync(databaseName);
    }

    /// <summary>
    /// Reading archive capacities needs ViewDatabaseInfo, the same right that decides whether
    /// GetDatabaseInfoList reveals archive details.
    /// </summary>
    public Task<Dictionary<Guid, long>> FileArchiveCapacityAsync(string databaseName)
    {
        return Require(AdminAccess.ViewDatabaseInfo).FileArchiveCapacityAsync(databaseName);
    }

    /// <summary>
    /// All three session-listing overloads need ViewActiveSessions, whether or not a product filter
    /// is given.
    /// </summary>
    public IEnumerable<DActiveSession> GetActiveSessions(int productId)
    {
        return Require(AdminAccess.ViewActiveSessions).GetActiveSessions(productId);
    }

    public Task<IEnumerable<DActiveSession>> GetActiveSessionsAsync(int productId)
    {
        return Require(AdminAccess.ViewActiveSessions).GetActiveSessionsAsync(productId);
    }

    public Task<IEnumerable<DActiveSession>> GetActiveSessionsAsync()
    {
        return Require(AdminAccess.ViewActiveSessions).GetActiveSessionsAsync();
    }

    /// <summary>
    /// The administrator journal and the user action journal are guarded by separate rights,
    /// ViewAdminJournal and ViewUserActionJournal (see GetJournalItemsAsync). Holding one does not
    /// open the other.
    /// </summary>
    public Task<List<DAdminAction>> GetAdminJournalItemsAsync(AdminJournalRequest request)
    {
        return Require(AdminAccess.ViewAdminJournal).GetAdminJournalItemsAsync(request);
    }

    public Task<AdUser> GetAdUserAsync(string sid, string domainName)
    {
        // Directory lookups are open to both EditOrgStructure and ManageAdministrators, since both importing
        // people and creating administrators need to find directory accounts.
        return RequireAny(AdminAccess.EditOrgStructure | AdminAccess.ManageAdministrators).GetAdUserAsync(sid, domainName);
    }

    public Task<IEnumerable<LdapUser>> FindLdapUsersAsync(string searchRequest)
    {
        return RequireAny(AdminAccess.EditOrgStructure | AdminAccess.ManageAdministrators).FindLdapUsersAsync(searchRequest);
    }

    public Task<LdapUser> FindLdapUserAsync(string userId)
    {
        return RequireAny(AdminAccess.EditOrgStructure | AdminAccess.ManageAdministrators).FindLdapUserAsync(userId);
    }

    public Task<IEnumerable<AdUser>> GetAdUsersAsync(string domainName, string searchRequest)
    {
        return RequireAny(AdminAccess.EditOrgStructure | AdminAccess.ManageAdministrators).GetAdUsersAsync(domainName, searchRequest);
    }

    public Task<IEnumerable<DCounter>> GetCountersAsync(string databaseName)
    {
        return Require(AdminAccess.ViewConfiguration).GetCountersAsync(databaseName);
    }

    /// <summary>
    /// Two rights combine here. ViewDatabases decides whether the list is returned at all, and
    /// ViewDatabaseInfo decides whether its entries keep their location, connection strings and
    /// archive lists. With ViewDatabases alone, each entry comes back with those three string
    /// fields null and FileArchives empty.
    /// </summary>
    public List<AdminDatabaseInfo> GetDatabaseInfoList()
    {
        return WithoutDeniedDetails(Require(AdminAccess.ViewDatabases).GetDatabaseInfoList());
    }

    public async Task<List<AdminDatabaseInfo>> GetDatabaseInfoListAsync()
    {
        // The list is awaited before filtering because WithoutDeniedDetails needs the list itself.
        // This method is async, so a failed check here surfaces as a faulted Task rather than as
        // an exception thrown from the call.
        var databases = await Require(AdminAccess.ViewDatabases).GetDatabaseInfoListAsync();
        return WithoutDeniedDetails(databases);
    }

    /// <summary>
    /// Hides storage and connection details from administrators without ViewDatabaseInfo.
    /// The items are changed in place and the same list instance is returned, so any other holder
    /// of those objects sees the cleared fields too. The list is assumed non-null: when the right
    /// is missing, the foreach would throw on null.
    /// </summary>
    private List<AdminDatabaseInfo> WithoutDeniedDetails(List<AdminDatabaseInfo> databases)
    {
        if (_auth.AdminAccess.Has(AdminAccess.ViewDatabaseInfo))
        {
            return databases;
        }

        foreach (var database in databases)
        {
            database.DatabaseLocation = null;
            database.PostgresConnectionString = null;
            database.RedisConnectionString = null;
            // A fresh empty list is stored instead of null, so code that iterates FileArchives on
            // a returned entry sees zero archives and does not hit a null.
            database.FileArchives = new List<DFileArchiveInfo>();
        }

        return databases;
    }

    public IEnumerable<string> GetDomains()
    {
        return RequireAny(AdminAccess.EditOrgStructure | AdminAccess.ManageAdministrators).GetDomains();
    }

    public Task<IEnumerable<string>> GetDomainsAsync()
    {
        return RequireAny(AdminAccess.EditOrgStructure | AdminAccess.ManageAdministrators).GetDomainsAsync();
    }

    /// <summary>
    /// Check and migration results come back as raw bytes from the wrapped object. Reading them
    /// needs only ViewDatabaseInfo, while starting or stopping the runs needs ManageDatabaseInfo.
    /// </summary>
    public Task<byte[]> GetFileArchiveCheckResultAsync(string databaseName, DateTime checkTimestamp)
    {
        return Require(AdminAccess.ViewDatabaseInfo).GetFileArchiveCheckResultAsync(databaseName, checkTimestamp);
    }

    public Task<DFileArchiveCheckState> GetFileArchiveCheckStateAsync(string databaseName)
    {
        return Require(AdminAccess.ViewDatabaseInfo).GetFileArchiveCheckStateAsync(databaseName);
    }

    public Task<byte[]> GetFileArchiveMigrationResultAsync(string databaseName, DateTime checkTimestamp)
    {
        return Require(AdminAccess.ViewDatabaseInfo).GetFileArchiveMigrationResultAsync(databaseName, checkTimestamp);
    }

    public Task<IEnumerable<DFileArchiveRecordData>> GetFileArchivesInfoAsync(string databaseName, string databaseFullPath)
    {
        return Require(AdminAccess.ViewDatabaseInfo).GetFileArchivesInfoAsync(databaseName, databaseFullPath);
    }

    public Task<IEnumerable<DFileArchiveRecordData>> GetFileArchivesInfoAsync(string databaseName)
    {
        return Require(AdminAccess.ViewDatabaseInfo).GetFileArchivesInfoAsync(databaseName);
    }

    public Task<DFileArchiveCheckState> GetFileMigrationCheckStateAsync(string databaseName)
    {
        return Require(AdminAccess.ViewDatabaseInfo).GetFileMigrationCheckStateAsync(databaseName);
    }

    /// <summary>
    /// Browsing the server file system shares the either-of rule with creating, renaming and
    /// deleting folders. Anyone allowed to pick a folder here may also change folders through those
    /// members.
    /// </summary>
    public Task<IEnumerable<FileSystemNode>> GetFileSystemNodesAsync(FileSystemNode parent, string fileExtensionFilter,
        bool showNetworkFolders)
    {
        return RequireAny(AdminAccess.ManageDatabaseInfo | AdminAccess.ManageDatabases)
            .GetFileSystemNodesAsync(parent, fileExtensionFilter, showNetworkFolders);
    }

    public long GetFreeSpace(string path)
    {
        return RequireAny(AdminAccess.ManageDatabaseInfo | AdminAccess.ManageDatabases).GetFreeSpace(path);
    }

    public Task<long> GetFreeSpaceAsync(string path)
    {
        return RequireAny(AdminAccess.ManageDatabaseInfo | AdminAccess.ManageDatabases).GetFreeSpaceAsync(path);
    }

    public Task<List<DUserAction>> GetJournalItemsAsync(string databaseName, JournalRequest request)
    {
        return Require(AdminAccess.ViewUserActionJournal).GetJournalItemsAsync(databaseName, request);
    }

    public Task<LdapServer> GetLdapServerAsync()
    {
        // Reading the LDAP server settings is allowed to any of three rights. Changing them at 571
        // requires ManageServerSettings alone.
        return RequireAny(AdminAccess.EditOrgStructure | AdminAccess.ManageServerSettings | AdminAccess.ManageAdministrators).GetLdapServerAsync();
    }

    public Task<ActiveDirectoryAttributesMapping> GetActiveDirectoryAttributesMappingAsync()
    {
        return RequireAny(AdminAccess.EditOrgStructure | AdminAccess.ManageServerSettings | AdminAccess.ManageAdministrators).GetActiveDirectoryAttributesMappingAsync();
    }

    /// <summary>
    /// Writing the attribute mapping requires ManageServerSettings alone, although reading it
    /// through GetActiveDirectoryAttributesMappingAsync also accepts EditOrgStructure or
    /// ManageAdministrators.
    /// </summary>
    public Task SetActiveDirectoryAttributesMappingAsync(ActiveDirectoryAttributesMapping activeDirectoryAttributesMapping)
    {
        return Require(AdminAccess.ManageServerSettings).SetActiveDirectoryAttributesMappingAsync(activeDirectoryAttributesMapping);
    }

    public void GetLicenseConnections()
    {
        Require(AdminAccess.ManageLicenses).GetLicenseConnections();
    }

    public void GetLicenseConnections(Guid licenseId)
    {
        Require(AdminAccess.ManageLicenses).GetLicenseConnections(licenseId);
    }

    public Task GetLicenseConnectionsAsync()
    {
        return Require(AdminAccess.ManageLicenses).GetLicenseConnectionsAsync();
    }

    public Task GetLicenseConnectionsAsync(Guid licenseId)
    {
        return Require(AdminAccess.ManageLicenses).GetLicenseConnectionsAsync(licenseId);
    }

    public Task<byte[]> GetLicenseInformationAsync()
    {
        return Require(AdminAccess.ManageLicenses).GetLicenseInformationAsync();
    }

    public Task<List<byte[]>> GetLicensesInformationAsync()
    {
        return Require(AdminAccess.ManageLicenses).GetLicensesInformationAsync();
    }

    /// <summary>
    /// localVersion passes through untouched. ViewConfiguration is enough to read metadata, while
    /// writing it through UpdateMetadataAsync or ImportConfigurationAsync needs EditConfiguration.
    /// </summary>
    public DMetadata GetMetadata(string databaseName, long localVersion)
    {
        return Require(AdminAccess.ViewConfiguration).GetMetadata(databaseName, localVersion);
    }

    public Task<DMetadata> GetMetadataAsync(string databaseName, long localVersion)
    {
        return Require(AdminAccess.ViewConfiguration).GetMetadataAsync(databaseName, localVersion);
    }

    /// <summary>
    /// Even this path-only query sits behind the folder rights, like the other file system helpers.
    /// </summary>
    public Task<string> GetParentFolderAsync(string filePath)
    {
        return RequireAny(AdminAccess.ManageDatabaseInfo | AdminAccess.ManageDatabases).GetParentFolderAsync(filePath);
    }

    public IEnumerable<DReservation> GetReservations()
    {
        return Require(AdminAccess.ManageLicenses).GetReservations();
    }

    public Task<IEnumerable<DReservation>> GetReservationsAsync()
    {
        return Require(AdminAccess.ManageLicenses).GetReservationsAsync();
    }

    public Task<Dictionary<int, int>> GetReservationsCountByProductsAsync(IEnumerable<int> products, Guid licenseId)
    {
        return Require(AdminAccess.ManageLicenses).GetReservationsCountByProductsAsync(products, licenseId);
    }

    /// <summary>
    /// Unlike the other members, this one reads AdminObject directly, so any authorized
    /// administrator may call it whatever rights it holds; the rights decide only how much of the
    /// list comes back. Being async, a missing authorization shows up as a faulted Task.
    /// </summary>
    public async Task<IEnumerable<DServerAdministrator>> GetServerAdministratorsAsync()
    {
        var administrators = await AdminObject.GetServerAdministratorsAsync();
        // With ManageAdministrators, every administrator account is returned.
        if (_auth.AdminAccess.Has(AdminAccess.ManageAdministrators))
        {
            return administrators;
        }
        // Without ManageAdministrators, only accounts whose Login equals _auth.UserLogin ignoring
        // case remain. For example, a caller signed in as "Admin" still sees an account stored as
        // "admin", and gets an empty sequence when none match. Where is deferred, so the filter
        // runs, and reads UserLogin, only when the caller enumerates the result.
        return administrators.Where(a => a.Login.Equals(_auth.UserLogin, StringComparison.InvariantCultureIgnoreCase));
    }

    /// <summary>
    /// The incremental overload with lastKnownChange and the full loads share ViewOrgStructure, so
    /// partial and full reads of people are equally open.
    /// </summary>
    public Task<List<DPerson>> LoadPeopleAsync(string databaseName, long lastKnownChange)
    {
        return Require(AdminAccess.ViewOrgStructure).LoadPeopleAsync(databaseName, lastKnownChange);
    }

    /// <summary>
    /// Importing a directory account writes a person into the database and so needs
    /// EditOrgStructure alone, although looking the account up beforehand also accepts
    /// ManageAdministrators.
    /// </summary>
    public Task<DPerson> ImportAdPersonAsync(string databaseName, string sid, string domainName)
    {
        return Require(AdminAccess.EditOrgStructure).ImportAdPersonAsync(databaseName, sid, domainName);
    }

    public Task<DPerson> ImportLdapPersonAsync(string databaseName, string ldapLogin)
    {
        return Require(AdminAccess.EditOrgStructure).ImportLdapPersonAsync(databaseName, ldapLogin);
    }


    /// <summary>
    /// Listing the server extensions of a database is treated as database detail and needs
    /// ViewDatabaseInfo in both overloads.
    /// </summary>
    public List<ServerExtensionInfo> ListExtensions(string databaseName)
    {
        return Require(AdminAccess.ViewDatabaseInfo).ListExtensions(databaseName);
    }

    public Task<List<ServerExtensionInfo>> ListExtensionsAsync(string databaseName)
    {
        return Require(AdminAccess.ViewDatabaseInfo).ListExtensionsAsync(databaseName);
    }

    public Task<ScriptValidationResult> ValidateCSharpScriptAsync(string csharpScript)
    {
        // Script validation is gated by EditConfiguration, the same right as
        // UpdateCounterAsync and UpdateMetadataAsync.
        return Require(AdminAccess.EditConfiguration).ValidateCSharpScriptAsync(csharpScript);
    }

    public void OpenDatabase(string name)
    {
        // Opening a database needs only ViewDatabases, not ManageDatabases.
        Require(AdminAccess.ViewDatabases).OpenDatabase(name);
    }

    public List<DOrganisationUnit> LoadOrganisationUnits(string databaseName)
    {
        return Require(AdminAccess.ViewOrgStructure).LoadOrganisationUnits(databaseName);
    }

    public Task<List<DOrganisationUnit>> LoadOrganisationUnitsAsync(string databaseName)
    {
        return Require(AdminAccess.ViewOrgStructure).LoadOrganisationUnitsAsync(databaseName);
    }

    public Task<List<DOrganisationUnit>> LoadOrganisationUnitsAsync(string databaseName, long lastKnownChange)
    {
        return Require(AdminAccess.ViewOrgStructure).LoadOrganisationUnitsAsync(databaseName, lastKnownChange);
    }

    public Task<DOrgStructureChangeResult> ChangePeopleAsync(string databaseName, DPersonChangeset changeset)
    {
        return Require(AdminAccess.EditOrgStructure).ChangePeopleAsync(databaseName, changeset);
    }

    public List<DPerson> LoadPeople(string databaseName)
    {
        return Require(AdminAccess.ViewOrgStructure).LoadPeople(databaseName);
    }

    public Task<List<DPerson>> LoadPeopleAsync(string databaseName)
    {
        return Require(AdminAccess.ViewOrgStructure).LoadPeopleAsync(databaseName);
    }

    public Task<DPersonOrganisationUnitChangesetResult> MoveOrganisationUnitsAsync(string databaseName, IEnumerable<int> orgUnitsToMove, int newParent)
    {
        return Require(AdminAccess.EditOrgStructure).MoveOrganisationUnitsAsync(databaseName, orgUnitsToMove, newParent);
    }

    public void RenameDatabase(string oldName, string newName)
    {
        Require(AdminAccess.ManageDatabases).RenameDatabase(oldName, newName);
    }

    public Task RenameDatabaseAsync(string oldName, string newName)
    {
        return Require(AdminAccess.ManageDatabases).RenameDatabaseAsync(oldName, newName);
    }

    /// <summary>
    /// Renaming an archive changes only database information, so it uses ManageDatabaseInfo rather
    /// than the ManageDatabases right that RenameDatabase needs.
    /// </summary>
    public Task RenameFileArchiveAsync(string databaseName, Guid faId, string newName)
    {
        return Require(AdminAccess.ManageDatabaseInfo).RenameFileArchiveAsync(databaseName, faId, newName);
    }

    public void RenameFolder(string oldPath, string newPath)
    {
        RequireAny(AdminAccess.ManageDatabaseInfo | AdminAccess.ManageDatabases).RenameFolder(oldPath, newPath);
    }

    public Task RenameFolderAsync(string oldPath, string newPath)
    {
        return RequireAny(AdminAccess.ManageDatabaseInfo | AdminAccess.ManageDatabases).RenameFolderAsync(oldPath, newPath);
    }

    /// <summary>
    /// The license bytes and file name are forwarded unchanged together with the id of the license
    /// being replaced.
    /// </summary>
    public Task ReplaceLicenseAsync(byte[] buffer, string fileName, Guid licenseToReplace)
    {
        return Require(AdminAccess.ManageLicenses).ReplaceLicenseAsync(buffer, fileName, licenseToReplace);
    }

    /// <summary>
    /// The state is an int handed straight to the wrapped object; no range is checked in this
    /// wrapper.
    /// </summary>
    public void SetDatabaseState(string databaseName, int state)
    {
        Require(AdminAccess.ManageDatabases).SetDatabaseState(databaseName, state);
    }

    public Task SetDatabaseStateAsync(string databaseName, int state)
    {
        return Require(AdminAccess.ManageDatabases).SetDatabaseStateAsync(databaseName, state);
    }

    public Task SetFileArchiveAsWritableAsync(string databaseName, Guid selectedId)
    {
        return Require(AdminAccess.ManageDatabaseInfo).SetFileArchiveAsWritableAsync(databaseName, selectedId);
    }

    /// <summary>
    /// The URL, TLS settings, credentials and parameters are passed on exactly as given, under
    /// ManageServerSettings only.
    /// </summary>
    public Task SetLdapServerAsync(string url, bool enableSsl, string sslThumbprint, bool useVlv, string username,
        string password, LdapParameters ldapParameters)
    {
        return Require(AdminAccess.ManageServerSettings).SetLdapServerAsync(url, enableSsl, sslThumbprint, useVlv, username, password, ldapParameters);
    }

    public Task<DPersonOrganisationUnitChangesetResult> SetPeopleOnPositionAsync(string databaseName, DPersonOnPositionData data)
    {
        return Require(AdminAccess.EditOrgStructure).SetPeopleOnPositionAsync(databaseName, data);
    }

    /// <summary>
    /// validateUnlinkedFiles defaults to false here and is always passed explicitly, so any default
    /// on the wrapped object's side never applies through this path.
    /// </summary>
    public Task StartFileArchiveCheckAsync(string databaseName, bool validateChecksum, bool validateUnlinkedFiles = false)
    {
        return Require(AdminAccess.ManageDatabaseInfo).StartFileArchiveCheckAsync(databaseName, validateChecksum, validateUnlinkedFiles);
    }

    public Task StartFileArchiveCleanupAsync(string databaseName, string targetFolder)
    {
        return Require(AdminAccess.ManageDatabaseInfo).StartFileArchiveCleanupAsync(databaseName, targetFolder);
    }

    public Task StartFileArchiveMigrationAsync(string databaseName, Guid faFrom, Guid faTo,
        DateTime @from, DateTime to,
        bool all, bool actual, string extMask)
    {
        return Require(AdminAccess.ManageDatabaseInfo).StartFileArchiveMigrationAsync(databaseName, faFrom, faTo, from, to, all, actual, extMask);
    }

    public Task StartFileArchiveMigrationAsync(string databaseName, Guid faFrom, Guid faTo,
        DateTime @from, DateTime to,
        bool all, bool actual, string extMask, Guid parentObjectId)
    {
        return Require(AdminAccess.ManageDatabaseInfo).StartFileArchiveMigrationAsync(databaseName, faFrom, faTo, from, to, all, actual, extMask, parentObjectId);
    }

    public Task StartFileMigrationCheckAsync(string databaseName, Guid faFrom,
        DateTime @from, DateTime to,
        bool all, bool actual, string extMask)
    {
        return Require(AdminAccess.ManageDatabaseInfo).StartFileMigrationCheckAsync(databaseName, faFrom, from, to, all, actual, extMask);
    }

    public Task StartFileMigrationCheckAsync(string databaseName, Guid faFrom,
        DateTime @from, DateTime to,
        bool all, bool actual, string extMask, Guid parentObjectId)
    {
        return Require(AdminAccess.ManageDatabaseInfo).StartFileMigrationCheckAsync(databaseName, faFrom, from, to, all, actual, extMask, parentObjectId);
    }

    /// <summary>
    /// Stopping needs the same ManageDatabaseInfo as starting, so whoever may start a check,
    /// cleanup or migration may also stop it.
    /// </summary>
    public Task StopFileArchiveCheckAsync(string databaseName)
    {
        return Require(AdminAccess.ManageDatabaseInfo).StopFileArchiveCheckAsync(databaseName);
    }

    public Task StopFileArchiveCleanupAsync(string databaseName)
    {
        return Require(AdminAccess.ManageDatabaseInfo).StopFileArchiveCleanupAsync(databaseName);
    }

    public Task StopFileArchiveMigrationAsync(string databaseName)
    {
        return Require(AdminAccess.ManageDatabaseInfo).StopFileArchiveMigrationAsync(databaseName);
    }

    public Task StopFileMigrationCheckAsync(string databaseName)
    {
        return Require(AdminAccess.ManageDatabaseInfo).StopFileMigrationCheckAsync(databaseName);
    }

    /// <summary>
    /// The selective sync and the full sync in SyncAllPeopleAsync both require EditOrgStructure.
    /// </summary>
    public Task SyncPeopleAsync(string databaseName, IEnumerable<DPerson> personsForSync)
    {
        return Require(AdminAccess.EditOrgStructure).SyncPeopleAsync(databaseName, personsForSync);
    }

    public Task SyncAllPeopleAsync(string databaseName)
    {
        return Require(AdminAccess.EditOrgStructure).SyncAllPeopleAsync(databaseName);
    }

    public Task UpdateCounterAsync(string databaseName, DCounter counter)
    {
        return Require(AdminAccess.EditConfiguration).UpdateCounterAsync(databaseName, counter);
    }

    public Task<long> UpdateMetadataAsync(string databaseName, DMetadata metadata)
    {
        return Require(AdminAccess.EditConfiguration).UpdateMetadataAsync(databaseName, metadata);
    }

    /// <summary>
    /// password defaults to null, and that null is forwarded as it is; what null means is left to
    /// the wrapped object.
    /// </summary>
    public Task<DPersonOrganisationUnitChangesetResult> UpdatePersonAsync(string databaseName, DPerson person,
        string password = null)
    {
        return Require(AdminAccess.EditOrgStructure).UpdatePersonAsync(databaseName, person, password);
    }

    public void UpdateReservations(DReservation reservation)
    {
        Require(AdminAccess.ManageLicenses).UpdateReservations(reservation);
    }

    public Task UpdateReservationsAsync(DReservation value)
    {
        return Require(AdminAccess.ManageLicenses).UpdateReservationsAsync(value);
    }

    public void UpdateServerAdministrator(DServerAdministrator admin, string protectedPassword)
    {
        Require(AdminAccess.ManageAdministrators).UpdateServerAdministrator(admin, protectedPassword);
    }

    public Task UpdateServerAdministratorAsync(DServerAdministrator admin, string protectedPassword)
    {
        return Require(AdminAccess.ManageAdministrators).UpdateServerAdministratorAsync(admin, protectedPassword);
    }

    /// <summary>
    /// The string returned by the wrapped object is handed back unchanged.
    /// </summary>
    public Task<string> UploadLicenseToServerAsync(byte[] buffer, string fileName)
    {
        return Require(AdminAccess.ManageLicenses).UploadLicenseToServerAsync(buffer, fileName);
    }

    public Task ReleaseSessionAsync(Guid sessionId)
    {
        // Releasing a session uses TerminateSessions, a separate right from ViewActiveSessions, which
        // only lists sessions.
        return Require(AdminAccess.TerminateSessions).ReleaseSessionAsync(sessionId);
    }

    /// <summary>
    /// Importing a configuration writes metadata and so needs EditConfiguration. Its argument
    /// order, metadata before databaseName, differs from UpdateMetadataAsync.
    /// </summary>
    public Task<DImportConfiguration> ImportConfigurationAsync(DMetadata metadata, string databaseName)
    {
        return Require(AdminAccess.EditConfiguration).ImportConfigurationAsync(metadata, databaseName);
    }

    /// <summary>
    /// Reading the identity provider import mappings accepts the same three rights as reading the
    /// LDAP settings and the attribute mapping.
    /// </summary>
    public Task<IdpImportMappings> GetIdpImportMappingsAsync()
    {
        return RequireAny(AdminAccess.EditOrgStructure | AdminAccess.ManageServerSettings | AdminAccess.ManageAdministrators).GetIdpImportMappingsAsync();
    }

    public Task<UrlHandlerConfiguration> GetUrlHandlerConfigurationAsync()
    {
        // Both reading and writing the URL handler configuration require
        // ManageServerSettings.
        return Require(AdminAccess.ManageServerSettings).GetUrlHandlerConfigurationAsync();
    }

    public Task SetUrlHandlerConfigurationAsync(UrlHandlerConfiguration config)
    {
        return Require(AdminAccess.ManageServerSettings).SetUrlHandlerConfigurationAsync(config);
    }
}
