/*
 * Lists the server administration operations as Task-returning methods. They cover databases, file
 * archives, people and organisation units, licenses, reservations, counters, administrators,
 * Active Directory and LDAP, journals, metadata and file-system browsing. Several older methods
 * carry Obsolete markers that point to a newer variant, so the compiler warns any caller still
 * using them. DReservation is an alias for the type in the Postgres connector's update-script
 * config namespace.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using DReservation = Welletec.Pilot.PostgresConnector.UpdateScripts.Config.DReservation;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.Server
{
  interface IServerAdminApiSyncSurrogate
  {
    /// <summary>
    /// The first two add-database variants take archive folders as strings and as FileArchiveRecord
    /// items respectively. Both are marked obsolete in favour of the single AddDatabaseRequest
    /// form.
    /// </summary>
    [Obsolete("Use AddDatabase3Async instead")]
    Task AddDatabaseAsync(string databaseName, string databaseFilename, List<string> faFolders);
    
    [Obsolete("Use AddDatabase3Async instead")]
    Task AddDatabase2Async(string databaseName, string databaseFilename, List<FileArchiveRecord> faRecords);
    
    /// <summary>
    /// Takes every add-database input as one AddDatabaseRequest object instead of separate
    /// arguments.
    /// </summary>
    Task AddDatabase3Async(AddDatabaseRequest addDatabaseRequest);
    
    /// <summary>
    /// Describes the archive location as a plain folder string. The variant below takes a
    /// FileArchiveRecord instead and returns a Guid in the same way.
    /// </summary>
    [Obsolete("Use AddFileArchiveToDatabase2 with FileArchiveRecord parameter instead")]
    Task<Guid> AddFileArchiveToDatabaseAsync(string database, string faName, string faFolder);
    
    Task<Guid> AddFileArchiveToDatabase2Async(string database, string faName, FileArchiveRecord faRecord);

    Task AttrSearchRebuildIndexAsync();
    
    /// <summary>
    /// Can be queried before DeleteFileArchiveFromDatabaseAsync. Both identify the archive by
    /// database name and Guid and return a bool.
    /// </summary>
    Task<bool> CanDeleteFileArchiveFromDatabaseAsync(string database, Guid faId);

    /// <summary>
    /// The obsolete org-structure methods (change, move, set people on position) return
    /// DPersonOrganisationUnitChangesetResult. ChangeOrganisationUnitsAsync replaces them, takes a
    /// database name and returns DOrgStructureChangeResult.
    /// </summary>
    [Obsolete("Use ChangeOrganisationUnits instead")]
    Task<DPersonOrganisationUnitChangesetResult> ChangeOrganisationUnitAsync(DOrganisationUnitChangesetData changes);

    Task CleanOperationAsync(string databaseName);
    
    /// <summary>
    /// Takes the archive folders as one string. CreateDatabase2Async takes a FileArchiveRecord in
    /// its place.
    /// </summary>
    [Obsolete("Use CreateDatabase2 with FileArchiveRecord parameter instead")]
    Task CreateDatabaseAsync(string databaseName, string databaseDirectory, string fileArchiveFoldersList);
    
    Task CreateDatabase2Async(string databaseName, string databaseDirectory, FileArchiveRecord fileArchiveRecordsList);

    Task CreateFolderAsync(string path);
    
    /// <summary>
    /// Takes an encryptedPassword string with the person. The marker sends callers to
    /// ChangePeopleAsync below.
    /// </summary>
    [Obsolete("Use ChangePeople instead")]
    Task<DPerson> CreatePersonAsync(DPerson person, string encryptedPassword);

    Task CreateServerAdministratorAsync(DServerAdministrator admin, string protectedPassword);
    
    Task DeleteCounterAsync(string counterName);
    
    Task<bool> DeleteFileArchiveFromDatabaseAsync(string database, Guid faId);

    Task DeleteFolderAsync(string path);

    Task DeleteLicenseFromServerAsync(Guid licenseId);

    /// <summary>
    /// Reservations can be removed by database id, by reservation id, or by database id together
    /// with an org unit id.
    /// </summary>
    Task DeleteReservationByDataBaseIdAsync(Guid databaseId);

    Task DeleteReservationByIdAsync(Guid id);

    Task DeleteReservationByOrUnitIdAsync(Guid databaseId, int orgUnitId);

    Task DeleteServerAdministratorAsync(DServerAdministrator admin);
    
    Task DetachAsNewDatabaseAsync(string databaseName);

    Task DetachDatabaseAsync(string databaseName);

    Task<Dictionary<Guid, long>> FileArchiveCapacityAsync(string database);

    Task<ActiveDirectoryAttributesMapping> GetActiveDirectoryAttributesMappingAsync();

    /// <summary>
    /// One overload takes a productId and the other takes no arguments.
    /// </summary>
    Task<IEnumerable<DActiveSession>> GetActiveSessionsAsync(int productId);
    
    Task<IEnumerable<DActiveSession>> GetActiveSessionsAsync();

    Task<List<DAdminAction>> GetAdminJournalItemsAsync(AdminJournalRequest request);

    Task<AdUser> GetAdUserAsync(string sid, string domainName);

    Task<IEnumerable<AdUser>> GetAdUsersAsync(string domainName, string searchRequest);

    Task<IEnumerable<DCounter>> GetCountersAsync();

    Task<List<AdminDatabaseInfo>> GetDatabaseInfoListAsync();

    Task<IEnumerable<string>> GetDomainsAsync();
    
    /// <summary>
    /// Check and migration results come back as raw byte arrays, selected by database name and a
    /// check timestamp. The matching state getters return DFileArchiveCheckState.
    /// </summary>
    Task<byte[]> GetFileArchiveCheckResultAsync(string databaseName, DateTime checkTimestamp);

    Task<DFileArchiveCheckState> GetFileArchiveCheckStateAsync(string databaseName);

    Task<byte[]> GetFileArchiveMigrationResultAsync(string databaseName, DateTime checkTimestamp);

    Task<IEnumerable<DFileArchiveRecordData>> GetFileArchivesInfoAsync(string databaseName);
    
    /// <summary>
    /// This overload also takes the database's full path as well as its name.
    /// </summary>
    Task<IEnumerable<DFileArchiveRecordData>> GetFileArchivesInfoAsync(string databaseName, string databaseFullPath);

    Task<DFileArchiveCheckState> GetFileMigrationCheckStateAsync(string databaseName);

    Task<IEnumerable<FileSystemNode>> GetFileSystemNodesAsync(FileSystemNode parent, string fileExtensionFilter, bool showNetworkFolders);

    Task<long> GetFreeSpaceAsync(string path);

    Task<List<DUserAction>> GetJournalItemsAsync(JournalRequest request);

    Task<LdapServer> GetLdapServerAsync();

    /// <summary>
    /// GetLdapUserAsyncAsync and GetLdapUsersAsyncAsync look users up by a single id or by a search
    /// string.
    /// </summary>
    Task<LdapUser> GetLdapUserAsyncAsync(string userId);

    Task<IEnumerable<LdapUser>> GetLdapUsersAsyncAsync(string searchRequest);
    
    /// <summary>
    /// Both overloads return a bare Task with no result value.
    /// </summary>
    Task GetLicenseConnectionsAsync();
    
    Task GetLicenseConnectionsAsync(Guid licenseId);

    Task<byte[]> GetLicenseInformationAsync();

    Task<List<byte[]>> GetLicensesInformationAsync();

    /// <summary>
    /// Takes the caller's local metadata version as a long, and UpdateMetadataAsync also returns a
    /// long.
    /// </summary>
    Task<DMetadata> GetMetadataAsync(long localVersion);

    Task<string> GetParentFolderAsync(string filePath);

    Task<IEnumerable<DReservation>> GetReservationsAsync();
    
    /// <summary>
    /// The replacement adds a licenseId argument. Both overloads return a Dictionary&lt;int,
    /// int&gt;.
    /// </summary>
    [Obsolete("Use GetReservationsCountByProducts(IEnumerable<int> products, Guid licenseId) instead")]
    Task<Dictionary<int, int>> GetReservationsCountByProductsAsync(IEnumerable<int> products);
    
    Task<Dictionary<int, int>> GetReservationsCountByProductsAsync(IEnumerable<int> products, Guid licenseId);

    Task<IEnumerable<DServerAdministrator>> GetServerAdministratorsAsync();

    Task<DPerson> ImportAdPersonAsync(string sid, string domainName);

    Task<DPerson> ImportLdapPersonAsyncAsync(string ldapLogin);

    Task<List<ServerExtensionInfo>> ListExtensionsAsync();

    Task<List<DOrganisationUnit>> LoadOrganisationUnitsAsync();

    Task<List<DPerson>> LoadPeopleAsync();
    
    [Obsolete("Use ChangeOrganisationUnits instead")]
    Task<DPersonOrganisationUnitChangesetResult> MoveOrganisationUnitsAsync(IEnumerable<int> orgUnitsToMove, int newParent);

    Task OpenDatabaseAsync(string name);

    Task RenameDatabaseAsync(string oldName, string newName);
    
    Task RenameFileArchiveAsync(string databaseName, Guid faId, string newName);

    Task RenameFolderAsync(string oldPath, string newPath);
    
    /// <summary>
    /// Takes the new license bytes and file name plus the Guid of the license being replaced.
    /// UploadLicenseToServerAsync takes only bytes and file name and returns a string.
    /// </summary>
    Task ReplaceLicenseAsync(byte[] buffer, string fileName, Guid licenseToReplace);

    Task SetActiveDirectoryAttributesMappingAsync(ActiveDirectoryAttributesMapping activeDirectoryAttributesMapping);

    Task SetDatabaseStateAsync(string databaseName, int state);

    Task SetFileArchiveAsWritableAsync(string databaseName, Guid selectedId);

    /// <summary>
    /// Takes the LDAP URL, SSL flag and thumbprint, VLV flag, username, password and LdapParameters
    /// in one call.
    /// </summary>
    Task SetLdapServerAsync(string url, bool enableSsl, string sslThumbprint, bool useVlv,  string username, string password, LdapParameters ldapParameters);

    [Obsolete("Use ChangeOrganisationUnits instead")]
    Task<DPersonOrganisationUnitChangesetResult> SetPeopleOnPositionAsync(DPersonOnPositionData data);
    
    /// <summary>
    /// validateUnlinkedFiles is optional and defaults to false when omitted.
    /// </summary>
    Task StartFileArchiveCheckAsync(string databaseName, bool validateChecksum, bool validateUnlinkedFiles = false);

    Task StartFileArchiveCleanupAsync(string databaseName, string targetFolder);
    
    Task StartFileArchiveMigrationAsync(string databaseName, Guid faFrom, Guid faTo, DateTime from, DateTime to,
      bool all, bool actual, string extMask);
    
    /// <summary>
    /// Adds a parentObjectId to the argument list above. StartFileMigrationCheckAsync has the same
    /// two-overload split.
    /// </summary>
    Task StartFileArchiveMigrationAsync(string databaseName, Guid faFrom, Guid faTo, DateTime from, DateTime to,
      bool all, bool actual, string extMask, Guid parentObjectId);

    Task StartFileMigrationCheckAsync(string databaseName, Guid faFrom, DateTime from, DateTime to, bool all, bool actual,
      string extMask);
    
    Task StartFileMigrationCheckAsync(string databaseName, Guid faFrom, DateTime from, DateTime to, bool all, bool actual,
      string extMask, Guid parentObjectId);

    /// <summary>
    /// Each Start operation has a Stop counterpart that takes only the database name.
    /// </summary>
    Task StopFileArchiveCheckAsync(string databaseName);

    Task StopFileArchiveCleanupAsync(string databaseName);

    Task StopFileArchiveMigrationAsync(string databaseName);

    Task StopFileMigrationCheckAsync(string databaseName);

    Task SyncPeopleAsync(IEnumerable<DPerson> personsForSync);

    Task UpdateCounterAsync(DCounter counter);

    Task<long> UpdateMetadataAsync(DMetadata metadata);

    /// <summary>
    /// The password argument is optional and defaults to null. The marker points callers to
    /// ChangePeopleAsync.
    /// </summary>
    [Obsolete("Use ChangePeople instead")]
    Task<DPersonOrganisationUnitChangesetResult> UpdatePersonAsync(DPerson person, string password = null);

    Task UpdateReservationsAsync(DReservation value);

    Task UpdateServerAdministratorAsync(DServerAdministrator admin, string protectedPassword);

    Task<string> UploadLicenseToServerAsync(byte[] buffer, string fileName);

    /// <summary>
    /// These database-scoped methods stand in for the obsolete person and org-unit methods. They
    /// take a changeset and return DOrgStructureChangeResult.
    /// </summary>
    Task<DOrgStructureChangeResult> ChangePeopleAsync(string databaseName, DPersonChangeset changeset);
    
    Task<DOrgStructureChangeResult> ChangeOrganisationUnitsAsync(string databaseName, DOrganisationUnitChangeset changeset);
    
    Task ReleaseSessionAsync(Guid sessionId);
    /// <summary>
    /// The result type is nullable, so callers must handle a call that returns no configuration.
    /// </summary>
    Task<DImportConfiguration?> ImportConfigurationAsync(DMetadata metadata, string databaseName);
  }
}
