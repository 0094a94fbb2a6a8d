/*
 * Declares every server-administration call as a Task. The calls cover database lifecycle, file
 * archives and their long-running check, cleanup and migration jobs, and counters. They also cover
 * people and organisation units, licences and reservations, administrators, directory lookups,
 * journals, metadata and server settings. Most calls take the database name first as a plain
 * string, and later variants of a call sit beside earlier ones with a number suffix or an extra
 * parameter.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using DReservation = Welletec.Pilot.PostgresConnector.UpdateScripts.Config.DReservation;

namespace Welletec.Pilot.Server.Api.Contracts
{
    /// <summary>
    /// Server administration: databases, file archives, people and org structure, licences,
    /// reservations, directory (LDAP/AD) settings and journals. Every call names the database it
    /// works on where one is needed. The sync "IServerAdminApi" is served over this interface.
    /// </summary>
    public interface IServerAdminAsyncApi
    {
        /// <summary>
        /// The 2 variant takes a FileArchiveRecord in place of the folder string; both variants
        /// return a Guid.
        /// </summary>
        Task<Guid> AddFileArchiveToDatabaseAsync(string database, string faName, string faFolder);
        Task<Guid> AddFileArchiveToDatabase2Async(string database, string faName, FileArchiveRecord faRecord);
        Task AttrSearchRebuildIndexAsync(string databaseName);
        /// <summary>
        /// CanDeleteFileArchiveFromDatabaseAsync and DeleteFileArchiveFromDatabaseAsync take the
        /// same database and archive id, and both answer with a bool.
        /// </summary>
        Task<bool> CanDeleteFileArchiveFromDatabaseAsync(string database, Guid faId);
        Task<DOrgStructureChangeResult> ChangeOrganisationUnitsAsync(string databaseName, DOrganisationUnitChangeset changeset);
        Task<DPersonOrganisationUnitChangesetResult> ChangeOrganisationUnitAsync(string databaseName, DOrganisationUnitChangesetData changes);
        Task CleanOperationAsync(string databaseName);
        /// <summary>
        /// Create and add calls come in string-based and FileArchiveRecord-based forms;
        /// AddDatabase3Async bundles its arguments into one AddDatabaseRequest.
        /// </summary>
        Task CreateDatabaseAsync(string databaseName, string databaseDirectory, string fileArchiveFoldersList);
        Task CreateDatabase2Async(string databaseName, string databaseDirectory, FileArchiveRecord fileArchiveRecord);
        Task AddDatabaseAsync(string databaseName, string databaseFilename, List<string> faFolders);
        Task AddDatabase2Async(string databaseName, string databaseFilename, List<FileArchiveRecord> faRecords);
        Task AddDatabase3Async(AddDatabaseRequest addDatabaseRequest);
        Task CreateFolderAsync(string path);
        /// <summary>
        /// Creating a person or an administrator takes the password as a string argument beside the
        /// record.
        /// </summary>
        Task<DPerson> CreatePersonAsync(string databaseName, DPerson person, string encryptedPassword);
        Task CreateServerAdministratorAsync(DServerAdministrator admin, string protectedPassword);
        Task DeleteCounterAsync(string databaseName, string counterName);
        Task<bool> DeleteFileArchiveFromDatabaseAsync(string database, Guid faId);
        Task DeleteFolderAsync(string path);
        Task DeleteLicenseFromServerAsync(Guid licenseId);
        Task DeleteReservationByDataBaseIdAsync(Guid databaseId);
        Task DeleteReservationByIdAsync(Guid id);
        Task DeleteReservationByOrUnitIdAsync(Guid databaseId, int orgUnitId);
        /// <summary>
        /// A second overload further down adds a licenseId; both return an int-to-int dictionary
        /// for the given product ids.
        /// </summary>
        Task<Dictionary<int, int>> GetReservationsCountByProductsAsync(IEnumerable<int> products);
        Task DeleteServerAdministratorAsync(DServerAdministrator admin);
        Task DetachAsNewDatabaseAsync(string databaseName);
        Task DetachDatabaseAsync(string databaseName);
        Task<Dictionary<Guid, long>> FileArchiveCapacityAsync(string database);
        Task<LdapUser> FindLdapUserAsync(string userId);
        Task<IEnumerable<LdapUser>> FindLdapUsersAsync(string searchRequest);
        /// <summary>
        /// The overload without productId takes no filter argument; both overloads return
        /// DActiveSession items.
        /// </summary>
        Task<IEnumerable<DActiveSession>> GetActiveSessionsAsync(int productId);
        Task<IEnumerable<DActiveSession>> GetActiveSessionsAsync();
        Task<List<DAdminAction>> GetAdminJournalItemsAsync(AdminJournalRequest request);
        Task<AdUser> GetAdUserAsync(string sid, string domainName);
        Task<IEnumerable<AdUser>> GetAdUsersAsync(string domainName, string searchRequest);
        Task<IEnumerable<DCounter>> GetCountersAsync(string databaseName);
        Task<List<AdminDatabaseInfo>> GetDatabaseInfoListAsync();
        Task<IEnumerable<string>> GetDomainsAsync();
        /// <summary>
        /// Check and migration results come back as raw byte arrays, chosen by database name and a
        /// check timestamp, while the matching state calls return DFileArchiveCheckState.
        /// </summary>
        Task<byte[]> GetFileArchiveCheckResultAsync(string databaseName, DateTime checkTimestamp);
        Task<DFileArchiveCheckState> GetFileArchiveCheckStateAsync(string databaseName);
        Task<byte[]> GetFileArchiveMigrationResultAsync(string databaseName, DateTime checkTimestamp);
        /// <summary>
        /// This overload takes the database file path as a second argument; the other takes the
        /// name alone.
        /// </summary>
        Task<IEnumerable<DFileArchiveRecordData>> GetFileArchivesInfoAsync(string databaseName, string databaseFullPath);
        Task<IEnumerable<DFileArchiveRecordData>> GetFileArchivesInfoAsync(string databaseName);
        Task<DFileArchiveCheckState> GetFileMigrationCheckStateAsync(string databaseName);
        Task<IEnumerable<FileSystemNode>> GetFileSystemNodesAsync(FileSystemNode parent, string fileExtensionFilter, bool showNetworkFolders);
        Task<long> GetFreeSpaceAsync(string path);
        Task<List<DUserAction>> GetJournalItemsAsync(string databaseName, JournalRequest request);
        /// <summary>
        /// The return type is written with its full namespace; SetLdapServerAsync takes the same
        /// settings as separate arguments rather than this object.
        /// </summary>
        Task<Welletec.Pilot.DataClasses.LdapServer> GetLdapServerAsync();
        Task SetLdapServerAsync(string url, bool enableSsl, string sslThumbprint, bool useVlv, string username, string password, LdapParameters ldapParameters);
        Task<ActiveDirectoryAttributesMapping> GetActiveDirectoryAttributesMappingAsync();
        Task SetActiveDirectoryAttributesMappingAsync(ActiveDirectoryAttributesMapping activeDirectoryAttributesMapping);
        /// <summary>
        /// Both GetLicenseConnectionsAsync overloads return a bare Task, so a caller learns only
        /// completion or failure from them.
        /// </summary>
        Task GetLicenseConnectionsAsync();
        Task GetLicenseConnectionsAsync(Guid licenseId);
        Task<byte[]> GetLicenseInformationAsync();
        Task<List<byte[]>> GetLicensesInformationAsync();
        Task<DMetadata> GetMetadataAsync(string databaseName, long localVersion);
        Task<string> GetParentFolderAsync(string filePath);
        Task<IEnumerable<DReservation>> GetReservationsAsync();
        Task<Dictionary<int, int>> GetReservationsCountByProductsAsync(IEnumerable<int> products, Guid licenseId);
        Task<IEnumerable<DServerAdministrator>> GetServerAdministratorsAsync();
        /// <summary>
        /// People and organisation units each have a full-load overload and an overload that takes
        /// a long lastKnownChange.
        /// </summary>
        Task<List<DPerson>> LoadPeopleAsync(string databaseName, long lastKnownChange);
        Task<DPerson> ImportAdPersonAsync(string databaseName, string sid, string domainName);
        Task<DPerson> ImportLdapPersonAsync(string databaseName, string ldapLogin);
        Task<List<ServerExtensionInfo>> ListExtensionsAsync(string databaseName);
        Task<ScriptValidationResult> ValidateCSharpScriptAsync(string csharpScript);
        Task<List<DOrganisationUnit>> LoadOrganisationUnitsAsync(string databaseName);
        Task<List<DOrganisationUnit>> LoadOrganisationUnitsAsync(string databaseName, long lastKnownChange);
        Task<DOrgStructureChangeResult> ChangePeopleAsync(string databaseName, DPersonChangeset changeset);
        Task<List<DPerson>> LoadPeopleAsync(string databaseName);
        /// <summary>
        /// Moves the listed organisation unit ids under the unit with id newParent and returns a
        /// changeset result.
        /// </summary>
        Task<DPersonOrganisationUnitChangesetResult> MoveOrganisationUnitsAsync(string databaseName, IEnumerable<int> orgUnitsToMove, int newParent);
        Task RenameDatabaseAsync(string oldName, string newName);
        Task RenameFileArchiveAsync(string databaseName, Guid faId, string newName);
        Task RenameFolderAsync(string oldPath, string newPath);
        Task ReplaceLicenseAsync(byte[] buffer, string fileName, Guid licenseToReplace);
        Task SetDatabaseStateAsync(string databaseName, int state);
        Task SetFileArchiveAsWritableAsync(string databaseName, Guid selectedId);
        Task<DPersonOrganisationUnitChangesetResult> SetPeopleOnPositionAsync(string databaseName, DPersonOnPositionData data);
        /// <summary>
        /// Long-running archive jobs are started and stopped by separate calls keyed by database
        /// name; validateUnlinkedFiles is false unless the caller passes it.
        /// </summary>
        Task StartFileArchiveCheckAsync(string databaseName, bool validateChecksum, bool validateUnlinkedFiles = false);
        Task StartFileArchiveCleanupAsync(string databaseName, string targetFolder);
        /// <summary>
        /// The second overload of each migration call adds a parentObjectId Guid after the same
        /// eight arguments; for migration checks it comes after the same seven.
        /// </summary>
        Task StartFileArchiveMigrationAsync(string databaseName, Guid faFrom, Guid faTo, DateTime from, DateTime to, bool all, bool actual, string extMask);
        Task StartFileArchiveMigrationAsync(string databaseName, Guid faFrom, Guid faTo, DateTime from, DateTime to, bool all, bool actual, string extMask, Guid parentObjectId);
        Task StartFileMigrationCheckAsync(string databaseName, Guid faFrom, DateTime from, DateTime to, bool all, bool actual, string extMask);
        Task StartFileMigrationCheckAsync(string databaseName, Guid faFrom, DateTime from, DateTime to, bool all, bool actual, string extMask, Guid parentObjectId);
        Task StopFileArchiveCheckAsync(string databaseName);
        Task StopFileArchiveCleanupAsync(string databaseName);
        Task StopFileArchiveMigrationAsync(string databaseName);
        Task StopFileMigrationCheckAsync(string databaseName);
        Task SyncPeopleAsync(string databaseName, IEnumerable<DPerson> personsForSync);
        Task SyncAllPeopleAsync(string databaseName);
        Task UpdateCounterAsync(string databaseName, DCounter counter);
        Task<long> UpdateMetadataAsync(string databaseName, DMetadata metadata);
        /// <summary>
        /// password defaults to null, so a person can be updated without passing one.
        /// </summary>
        Task<DPersonOrganisationUnitChangesetResult> UpdatePersonAsync(string databaseName, DPerson person, string password = null);
        Task UpdateReservationsAsync(DReservation value);
        Task UpdateServerAdministratorAsync(DServerAdministrator admin, string protectedPassword);
        Task<string> UploadLicenseToServerAsync(byte[] buffer, string fileName);
        Task ReleaseSessionAsync(Guid sessionId);
        /// <summary>
        /// Unlike the other database calls, ImportConfigurationAsync takes the database name
        /// second, after the metadata.
        /// </summary>
        Task<DImportConfiguration> ImportConfigurationAsync(DMetadata metadata, string databaseName);
        Task<IdpImportMappings> GetIdpImportMappingsAsync();
        /// <summary>
        /// URL handler configuration is read and written as a whole UrlHandlerConfiguration object.
        /// </summary>
        Task<UrlHandlerConfiguration> GetUrlHandlerConfigurationAsync();
        Task SetUrlHandlerConfigurationAsync(UrlHandlerConfiguration config);
    }
}
