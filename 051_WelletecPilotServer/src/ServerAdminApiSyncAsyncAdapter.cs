/*
 * Exposes the server administration surface by passing each call on to the single IAdminObject
 * given at construction, and adds no logic beyond that. The adapter keeps one piece of shared
 * state, the name of the selected database. OpenDatabaseAsync sets it, and every parameterless or
 * database-implicit method reads it. These implicit methods call CheckDatabase first, so
 * OpenDatabaseAsync must run before any of them on the same instance. The remaining methods take a
 * database name, id or path explicitly and skip the check. The Obsolete overloads turn older
 * parameter shapes, such as plain folder strings, into FileArchiveRecord values and route them to
 * the newer backend methods.
 */
#pragma warning disable 0612


using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using DReservation = Welletec.Pilot.PostgresConnector.UpdateScripts.Config.DReservation;
using Welletec.Pilot.LicenseCore;
using Welletec.Pilot.LicenseCoreShared;
using Welletec.Pilot.Server.Api;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Transport;
using LdapServer = Welletec.Pilot.DataClasses.LdapServer;

namespace Welletec.Pilot.Server
{
    internal class ServerAdminApiSyncAsyncAdapter : IServerAdminApiSyncSurrogate
    {
        /// <summary>
        /// Backend that receives every call. It is assigned only in the constructor and never
        /// replaced, so all methods of one adapter instance reach the same admin object.
        /// </summary>
        private readonly IAdminObject _adminObject;

        /// <summary>
        /// Name of the database selected by OpenDatabaseAsync. It stays null until the first
        /// successful open, and a later open overwrites it. No shown member clears it again, so
        /// once a database is selected the guard in CheckDatabase always passes for this instance.
        /// </summary>
        private string _databaseName;

        public ServerAdminApiSyncAsyncAdapter(IAdminObject adminObject)
        {
            _adminObject = adminObject;
        }

        /// <summary>
        /// Guard for methods that act on the selected database. The callers are not async methods,
        /// so the PilotServerException is thrown directly from the call before any Task is created
        /// or returned. The caller therefore sees it at the call site rather than as a faulted
        /// task.
        /// </summary>
        private void CheckDatabase()
        {
            if (_databaseName == null)
            {
                throw new PilotServerException("There is no selected database");
            }
        }

        [Obsolete("Use AddDatabase3Async instead")]
        public Task AddDatabaseAsync(string databaseName, string databaseFilename, List<string> faFolders)
        {
            // Each folder string becomes its own FileArchiveRecord. A list of two folders gives
            // two records, and the call is then handled by the same backend method as
            // AddDatabase2Async. Select is enumerated eagerly by ToList, so a null faFolders
            // throws ArgumentNullException here rather than inside the backend.
            return _adminObject.AddDatabase2Async(databaseName, databaseFilename, faFolders.Select(x => new FileArchiveRecord(x)).ToList());
        }

        [Obsolete("Use AddDatabase3Async instead")]
        public Task AddDatabase2Async(string databaseName, string databaseFilename, List<FileArchiveRecord> faRecords)
        {
            // Same backend target as the obsolete list-of-strings overload above, but with records
            // already built by the caller.
            return _adminObject.AddDatabase2Async(databaseName, databaseFilename, faRecords);
        }

        public Task AddDatabase3Async(AddDatabaseRequest addDatabaseRequest)
        {
            return _adminObject.AddDatabase3Async(addDatabaseRequest);
        }

        [Obsolete("Use AddFileArchiveToDatabase2Async with FileArchiveRecord parameter instead")]
        public Task<Guid> AddFileArchiveToDatabaseAsync(string database, string faName, string faFolder)
        {
            // The single folder is wrapped in one FileArchiveRecord, and the Guid produced by the
            // newer backend method is returned unchanged.
            return _adminObject.AddFileArchiveToDatabase2Async(database, faName, new FileArchiveRecord(faFolder));
        }

        public Task<Guid> AddFileArchiveToDatabase2Async(string database, string faName, FileArchiveRecord faRecord)
        {
            return _adminObject.AddFileArchiveToDatabase2Async(database, faName, faRecord);
        }

        /// <summary>
        /// Uses the selected database rather than a parameter, so CheckDatabase must pass first.
        /// </summary>
        public Task AttrSearchRebuildIndexAsync()
        {
            CheckDatabase();
            return _adminObject.AttrSearchRebuildIndexAsync(_databaseName);
        }

        public Task<bool> CanDeleteFileArchiveFromDatabaseAsync(string database, Guid faId)
        {
            return _adminObject.CanDeleteFileArchiveFromDatabaseAsync(database, faId);
        }

        [Obsolete("Use ChangeOrganisationUnitsAsync instead")]
        public Task<DPersonOrganisationUnitChangesetResult> ChangeOrganisationUnitAsync(DOrganisationUnitChangesetData changes)
        {
            // Database-implicit variant. The newer ChangeOrganisationUnitsAsync further down takes
            // the database name explicitly instead.
            CheckDatabase();

            return _adminObject.ChangeOrganisationUnitAsync(_databaseName, changes);
        }

        public Task CleanOperationAsync(string databaseName)
        {
            return _adminObject.CleanOperationAsync(databaseName);
        }

        [Obsolete("Use CreateDatabase2Async with FileArchiveRecord parameter instead")]
        public Task CreateDatabaseAsync(string databaseName, string databaseDirectory, string fileArchiveFoldersList)
        {
            // The whole fileArchiveFoldersList string is placed into one FileArchiveRecord as is;
            // nothing here splits it into several folders.
            return _adminObject.CreateDatabase2Async(databaseName, databaseDirectory, new FileArchiveRecord(fileArchiveFoldersList));
        }

        public Task CreateDatabase2Async(string databaseName, string databaseDirectory, FileArchiveRecord fileArchiveRecord)
        {
            return _adminObject.CreateDatabase2Async(databaseName, databaseDirectory, fileArchiveRecord);
        }

        public Task CreateFolderAsync(string path)
        {
            return _adminObject.CreateFolderAsync(path);
        }

        /// <summary>
        /// The person is created in the selected database. The already encrypted password is
        /// forwarded untouched; no encryption happens in this adapter.
        /// </summary>
        public Task<DPerson> CreatePersonAsync(DPerson person, string encryptedPassword)
        {
            CheckDatabase();
            return _adminObject.CreatePersonAsync(_databaseName, person, encryptedPassword);
        }

        public Task CreateServerAdministratorAsync(DServerAdministrator admin, string protectedPassword)
        {
            return _adminObject.CreateServerAdministratorAsync(admin, protectedPassword);
        }

        /// <summary>
        /// Counters are scoped to the selected database here, as they are in GetCountersAsync and
        /// UpdateCounterAsync.
        /// </summary>
        public Task DeleteCounterAsync(string counterName)
        {
            CheckDatabase();
            return _adminObject.DeleteCounterAsync(_databaseName, counterName);
        }

        public Task<bool> DeleteFileArchiveFromDatabaseAsync(string database, Guid faId)
        {
            return _adminObject.DeleteFileArchiveFromDatabaseAsync(database, faId);
        }

        public Task DeleteFolderAsync(string path)
        {
            return _adminObject.DeleteFolderAsync(path);
        }

        public Task DeleteLicenseFromServerAsync(Guid licenseId)
        {
            return _adminObject.DeleteLicenseFromServerAsync(licenseId);
        }

        /// <summary>
        /// Removes reservations by database id; the two overloads below narrow this to a
        /// reservation id or to one organisation unit within a database.
        /// </summary>
        public Task DeleteReservationByDataBaseIdAsync(Guid databaseId)
        {
            return _adminObject.DeleteReservationByDataBaseIdAsync(databaseId);
        }
        public Task DeleteReservationByIdAsync(Guid id)
        {
            return _adminObject.DeleteReservationByIdAsync(id);
        }
        
        public Task DeleteReservationByOrUnitIdAsync(Guid databaseId, int orgUnitId)
        {
            return _adminObject.DeleteReservationByOrUnitIdAsync(databaseId, orgUnitId);
        }

        public Task DeleteServerAdministratorAsync(DServerAdministrator admin)
        {
            return _adminObject.DeleteServerAdministratorAsync(admin);
        }

        public Task DetachAsNewDatabaseAsync(string databaseName)
        {
            return _adminObject.DetachAsNewDatabaseAsync(databaseName);
        }

        public Task DetachDatabaseAsync(string databaseName)
        {
            return _adminObject.DetachDatabaseAsync(databaseName);
        }

        public Task<Dictionary<Guid, long>> FileArchiveCapacityAsync(string database)
        {
            return _adminObject.FileArchiveCapacityAsync(database);
        }

        public Task<ActiveDirectoryAttributesMapping> GetActiveDirectoryAttributesMappingAsync()
        {
            return _adminObject.GetActiveDirectoryAttributesMappingAsync();
        }

        public Task<IEnumerable<DActiveSession>> GetActiveSessionsAsync(int productId)
        {
            return _adminObject.GetActiveSessionsAsync(productId);
        }

        public Task<IEnumerable<DActiveSession>> GetActiveSessionsAsync()
        {
            return _adminObject.GetActiveSessionsAsync();
        }

        public Task<List<DAdminAction>> GetAdminJournalItemsAsync(AdminJournalRequest request)
        {
            return _adminObject.GetAdminJournalItemsAsync(request);
        }

        public Task<AdUser> GetAdUserAsync(string sid, string domainName)
        {
            return _adminObject.GetAdUserAsync(sid, domainName);
        }

        public Task<IEnumerable<AdUser>> GetAdUsersAsync(string domainName, string searchRequest)
        {
            return _adminObject.GetAdUsersAsync(domainName, searchRequest);
        }

        /// <summary>
        /// Reads counters of the selected database; fails through CheckDatabase if none is open.
        /// </summary>
        public Task<IEnumerable<DCounter>> GetCountersAsync()
        {
            CheckDatabase();
            return _adminObject.GetCountersAsync(_databaseName);
        }

        public Task<List<AdminDatabaseInfo>> GetDatabaseInfoListAsync()
        {
            return _adminObject.GetDatabaseInfoListAsync();
        }

        public Task<IEnumerable<string>> GetDomainsAsync()
        {
            return _adminObject.GetDomainsAsync();
        }

        public Task<byte[]> GetFileArchiveCheckResultAsync(string databaseName, DateTime checkTimestamp)
        {
            return _adminObject.GetFileArchiveCheckResultAsync(databaseName, checkTimestamp);
        }

        public Task<DFileArchiveCheckState> GetFileArchiveCheckStateAsync(string databaseName)
        {
            return _adminObject.GetFileArchiveCheckStateAsync(databaseName);
        }

        public Task<byte[]> GetFileArchiveMigrationResultAsync(string databaseName, DateTime checkTimestamp)
        {
            return _adminObject.GetFileArchiveMigrationResultAsync(databaseName, checkTimestamp);
        }

        public Task<IEnumerable<DFileArchiveRecordData>> GetFileArchivesInfoAsync(string databaseName)
        {
            return _adminObject.GetFileArchivesInfoAsync(databaseName);
        }

        public Task<IEnumerable<DFileArchiveRecordData>> GetFileArchivesInfoAsync(string databaseName, string databaseFullPath)
        {
            return _adminObject.GetFileArchivesInfoAsync(databaseName, databaseFullPath);
        }

        public Task<DFileArchiveCheckState> GetFileMigrationCheckStateAsync(string databaseName)
        {
            return _adminObject.GetFileMigrationCheckStateAsync(databaseName);
        }

        /// <summary>
        /// The parent node, extension filter and network-folder flag are forwarded as given;
        /// filtering and browsing happen in the backend.
        /// </summary>
        public Task<IEnumerable<FileSystemNode>> GetFileSystemNodesAsync(FileSystemNode parent, string fileExtensionFilter, bool showNetworkFolders)
        {
            return _adminObject.GetFileSystemNodesAsync(parent, fileExtensionFilter, showNetworkFolders);
        }

        public Task<long> GetFreeSpaceAsync(string path)
        {
            return _adminObject.GetFreeSpaceAsync(path);
        }

        /// <summary>
        /// Journal items come from the selected database. Admin journal entries, by contrast, are
        /// fetched by GetAdminJournalItemsAsync without any database scope.
        /// </summary>
        public Task<List<DUserAction>> GetJournalItemsAsync(JournalRequest request)
        {
            CheckDatabase();
            return _adminObject.GetJournalItemsAsync(_databaseName, request);
        }

        public Task<LdapServer> GetLdapServerAsync()
        {
            return _adminObject.GetLdapServerAsync();
        }

        /// <summary>
        /// The surrogate's Get method is served by the backend's FindLdapUserAsync; the same
        /// mapping applies to the plural search below.
        /// </summary>
        public Task<LdapUser> GetLdapUserAsyncAsync(string userId)
        {
            return _adminObject.FindLdapUserAsync(userId);
        }

        public Task<IEnumerable<LdapUser>> GetLdapUsersAsyncAsync(string searchRequest)
        {
            return _adminObject.FindLdapUsersAsync(searchRequest);
        }

        public Task GetLicenseConnectionsAsync()
        {
            return _adminObject.GetLicenseConnectionsAsync();
        }

        public Task GetLicenseConnectionsAsync(Guid licenseId)
        {
            return _adminObject.GetLicenseConnectionsAsync(licenseId);
        }

        public Task<byte[]> GetLicenseInformationAsync()
        {
            return _adminObject.GetLicenseInformationAsync();
        }

        public Task<List<byte[]>> GetLicensesInformationAsync()
        {
            return _adminObject.GetLicensesInformationAsync();
        }

        /// <summary>
        /// localVersion is passed through so the backend can compare it with the stored metadata of
        /// the selected database.
        /// </summary>
        public Task<DMetadata> GetMetadataAsync(long localVersion)
        {
            CheckDatabase();
            return _adminObject.GetMetadataAsync(_databaseName, localVersion);
        }

        public Task<string> GetParentFolderAsync(string filePath)
        {
            return _adminObject.GetParentFolderAsync(filePath);
        }

        /// <summary>
        /// Получить информацию о резервации
        /// </summary>
        /// <returns>Колекция резерваций</returns>
        public Task<IEnumerable<DReservation>> GetReservationsAsync()
        {
            // Returns reservations as the config-scripts DReservation type, aliased in the usings
            // to avoid a name clash.
            return _adminObject.GetReservationsAsync();
        }

        [Obsolete("Obsolete use GetReservationsCountByProductsAsync(IEnumerable<int> products, Guid licenseId) instead ")]
        public Task<Dictionary<int, int>> GetReservationsCountByProductsAsync(IEnumerable<int> products)
        {
            // Older overload without a license id. The newer overload below adds licenseId to
            // restrict the counts to one license.
            return _adminObject.GetReservationsCountByProductsAsync(products);
        }

        /// <summary>
        /// Получить количество зарезервированных лицензий по продуктам для определенной лицензии
        /// </summary>
        /// <param name="products">Лицензии по какому ключу нужно получить информацию о резервации</param>
        /// <returns>Количество зарезервированных продуктов</returns>
        public Task<Dictionary<int, int>> GetReservationsCountByProductsAsync(IEnumerable<int> products, Guid licenseId)
        {
            // The dictionary maps product ids to reserved counts as produced by the backend; this
            // method does not reshape it.
            return _adminObject.GetReservationsCountByProductsAsync(products, licenseId);
        }

        public Task<IEnumerable<DServerAdministrator>> GetServerAdministratorsAsync()
        {
            return _adminObject.GetServerAdministratorsAsync();
        }

        /// <summary>
        /// Imports an Active Directory account, found by SID and domain, as a person of the
        /// selected database.
        /// </summary>
        public Task<DPerson> ImportAdPersonAsync(string sid, string domainName)
        {
            CheckDatabase();
            return _adminObject.ImportAdPersonAsync(_databaseName, sid, domainName);
        }

        /// <summary>
        /// LDAP counterpart of ImportAdPersonAsync, keyed by login and written to the selected
        /// database.
        /// </summary>
        public Task<DPerson> ImportLdapPersonAsyncAsync(string ldapLogin)
        {
            CheckDatabase();
            return _adminObject.ImportLdapPersonAsync(_databaseName, ldapLogin);
        }

        public Task<List<ServerExtensionInfo>> ListExtensionsAsync()
        {
            CheckDatabase();
            return _adminObject.ListExtensionsAsync(_databaseName);
        }

        /// <summary>
        /// Organisation units and people below are both loaded from the selected database.
        /// </summary>
        public Task<List<DOrganisationUnit>> LoadOrganisationUnitsAsync()
        {
            CheckDatabase();
            return _adminObject.LoadOrganisationUnitsAsync(_databaseName);
        }

        public Task<List<DPerson>> LoadPeopleAsync()
        {
            CheckDatabase();
            return _adminObject.LoadPeopleAsync(_databaseName);
        }

        [Obsolete("Use ChangeOrganisationUnitsAsync instead")]
        public Task<DPersonOrganisationUnitChangesetResult> MoveOrganisationUnitsAsync(IEnumerable<int> orgUnitsToMove, int newParent)
        {
            // orgUnitsToMove and newParent are forwarded as given; the move itself happens in the
            // backend.
            CheckDatabase();
            return _adminObject.MoveOrganisationUnitsAsync(_databaseName, orgUnitsToMove, newParent);
        }

        public Task OpenDatabaseAsync(string databaseName)
        {
            // The backend open is synchronous, and the name is stored only after it returns. If
            // OpenDatabase throws, the exception leaves this method directly and the previous
            // selection stays in effect. Otherwise the already completed task is returned, because
            // no asynchronous work remains.
            _adminObject.OpenDatabase(databaseName);
            _databaseName = databaseName;

            return Task.CompletedTask;
        }

        /// <summary>
        /// Renaming goes through the explicit oldName. _databaseName is not updated here, so after
        /// renaming the selected database, later implicit calls still use the old name.
        /// </summary>
        public Task RenameDatabaseAsync(string oldName, string newName)
        {
            return _adminObject.RenameDatabaseAsync(oldName, newName);
        }

        public Task RenameFileArchiveAsync(string databaseName, Guid faId, string newName)
        {
            return _adminObject.RenameFileArchiveAsync(databaseName, faId, newName);
        }

        public Task RenameFolderAsync(string oldPath, string newPath)
        {
            return _adminObject.RenameFolderAsync(oldPath, newPath);
        }

        /// <summary>
        /// The raw license bytes and file name replace the license identified by licenseToReplace
        /// on the server.
        /// </summary>
        public Task ReplaceLicenseAsync(byte[] buffer, string fileName, Guid licenseToReplace)
        {
            return _adminObject.ReplaceLicenseAsync(buffer, fileName, licenseToReplace);
        }

        public Task SetActiveDirectoryAttributesMappingAsync(ActiveDirectoryAttributesMapping activeDirectoryAttributesMapping)
        {
            return _adminObject.SetActiveDirectoryAttributesMappingAsync(activeDirectoryAttributesMapping);
        }

        /// <summary>
        /// The integer state is passed through unchanged; this adapter gives no meaning to its
        /// values.
        /// </summary>
        public Task SetDatabaseStateAsync(string databaseName, int state)
        {
            return _adminObject.SetDatabaseStateAsync(databaseName, state);
        }

        public Task SetFileArchiveAsWritableAsync(string databaseName, Guid selectedId)
        {
            return _adminObject.SetFileArchiveAsWritableAsync(databaseName, selectedId);
        }

        /// <summary>
        /// All connection settings, including the plain username and password, are forwarded in one
        /// call; nothing is stored in the adapter.
        /// </summary>
        public Task SetLdapServerAsync(string url, bool enableSsl, string sslThumbprint, bool useVlv, string username, string password, LdapParameters ldapParameters)
        {
            return _adminObject.SetLdapServerAsync(url, enableSsl, sslThumbprint, useVlv, username, password, ldapParameters);
        }

        [Obsolete("Use ChangeOrganisationUnitsAsync instead")]
        public Task<DPersonOrganisationUnitChangesetResult> SetPeopleOnPositionAsync(DPersonOnPositionData data)
        {
            // Database-implicit, like the other obsolete org-structure methods here.
            CheckDatabase();
            return _adminObject.SetPeopleOnPositionAsync(_databaseName, data);
        }

        /// <summary>
        /// validateUnlinkedFiles defaults to false, so callers that pass only the checksum flag get
        /// a check without the unlinked-file validation.
        /// </summary>
        public Task StartFileArchiveCheckAsync(string databaseName, bool validateChecksum, bool validateUnlinkedFiles = false)
        {
            return _adminObject.StartFileArchiveCheckAsync(databaseName, validateChecksum, validateUnlinkedFiles);
        }

        public Task StartFileArchiveCleanupAsync(string databaseName, string targetFolder)
        {
            return _adminObject.StartFileArchiveCleanupAsync(databaseName, targetFolder);
        }

        /// <summary>
        /// Migration over a time window between two archives. The overload below adds
        /// parentObjectId and otherwise forwards the same arguments.
        /// </summary>
        public Task StartFileArchiveMigrationAsync(string databaseName, Guid faFrom, Guid faTo, DateTime @from, DateTime to, bool all, bool actual, string extMask)
        {
            return _adminObject.StartFileArchiveMigrationAsync(databaseName, faFrom, faTo, from, to, all, actual, extMask);
        }

        public Task StartFileArchiveMigrationAsync(string databaseName, Guid faFrom, Guid faTo, DateTime from, DateTime to,
            bool all, bool actual, string extMask, Guid parentObjectId)
        {
            return _adminObject.StartFileArchiveMigrationAsync(databaseName, faFrom, faTo, from, to, all, actual, extMask, parentObjectId);
        }

        /// <summary>
        /// Check run that precedes a migration. It takes only the source archive, unlike
        /// StartFileArchiveMigrationAsync, which needs both ends.
        /// </summary>
        public Task StartFileMigrationCheckAsync(string databaseName, Guid faFrom, DateTime from, DateTime to, bool all, bool actual, string extMask)
        {
            return _adminObject.StartFileMigrationCheckAsync(databaseName, faFrom, from, to, all, actual, extMask);
        }

        public Task StartFileMigrationCheckAsync(string databaseName, Guid faFrom, DateTime from, DateTime to, bool all,
            bool actual, string extMask, Guid parentObjectId)
        {
            return _adminObject.StartFileMigrationCheckAsync(databaseName, faFrom, from, to, all, actual, extMask, parentObjectId);
        }

        /// <summary>
        /// Each Stop method names the database whose background operation it ends; none depends on
        /// the selected database.
        /// </summary>
        public Task StopFileArchiveCheckAsync(string databaseName)
        {
            return _adminObject.StopFileArchiveCheckAsync(databaseName);
        }

        public Task StopFileArchiveCleanupAsync(string databaseName)
        {
            return _adminObject.StopFileArchiveCleanupAsync(databaseName);
        }

        public Task StopFileArchiveMigrationAsync(string databaseName)
        {
            return _adminObject.StopFileArchiveMigrationAsync(databaseName);
        }

        public Task StopFileMigrationCheckAsync(string databaseName)
        {
            return _adminObject.StopFileMigrationCheckAsync(databaseName);
        }

        /// <summary>
        /// Synchronises the given people into the selected database; the collection is forwarded as
        /// an enumerable without being materialised here.
        /// </summary>
        public Task SyncPeopleAsync(IEnumerable<DPerson> personsForSync)
        {
            CheckDatabase();
            return _adminObject.SyncPeopleAsync(_databaseName, personsForSync);
        }

        public Task UpdateCounterAsync(DCounter counter)
        {
            CheckDatabase();
            return _adminObject.UpdateCounterAsync(_databaseName, counter);
        }

        /// <summary>
        /// Returns the long produced by the backend for the updated metadata of the selected
        /// database.
        /// </summary>
        public Task<long> UpdateMetadataAsync(DMetadata metadata)
        {
            CheckDatabase();
            return _adminObject.UpdateMetadataAsync(_databaseName, metadata);
        }

        [Obsolete("Use ChangePeopleAsync instead")]
        public Task<DPersonOrganisationUnitChangesetResult> UpdatePersonAsync(DPerson person, string password = null)
        {
            CheckDatabase();
            return _adminObject.UpdatePersonAsync(_databaseName, person, password);
        }

        /// <summary>
        /// Takes the same aliased DReservation type that GetReservationsAsync returns.
        /// </summary>
        public Task UpdateReservationsAsync(DReservation value)
        {
            return _adminObject.UpdateReservationsAsync(value);
        }

        public Task UpdateServerAdministratorAsync(DServerAdministrator admin, string protectedPassword)
        {
            return _adminObject.UpdateServerAdministratorAsync(admin, protectedPassword);
        }

        /// <summary>
        /// Returns the backend's string result for the uploaded license bytes.
        /// </summary>
        public Task<string> UploadLicenseToServerAsync(byte[] buffer, string fileName)
        {
            return _adminObject.UploadLicenseToServerAsync(buffer, fileName);
        }

        /// <summary>
        /// Unlike the obsolete UpdatePersonAsync, this takes databaseName explicitly and so needs
        /// no prior OpenDatabaseAsync.
        /// </summary>
        public Task<DOrgStructureChangeResult> ChangePeopleAsync(string databaseName, DPersonChangeset changeset)
        {
            return _adminObject.ChangePeopleAsync(databaseName, changeset);
        }

        /// <summary>
        /// Explicit-database replacement for ChangeOrganisationUnitAsync,
        /// MoveOrganisationUnitsAsync and SetPeopleOnPositionAsync.
        /// </summary>
        public Task<DOrgStructureChangeResult> ChangeOrganisationUnitsAsync(string databaseName, DOrganisationUnitChangeset changeset)
        {
            return _adminObject.ChangeOrganisationUnitsAsync(databaseName, changeset);
        }

        public Task ReleaseSessionAsync(Guid sessionId)
        {
            return _adminObject.ReleaseSessionAsync(sessionId);
        }

        /// <summary>
        /// The arguments are in the order metadata then databaseName, the reverse of most methods
        /// here; the database name is explicit, not the selected one.
        /// </summary>
        public Task<DImportConfiguration> ImportConfigurationAsync(DMetadata metadata, string databaseName)
        {
            return _adminObject.ImportConfigurationAsync(metadata, databaseName);
        }
    }
}

#pragma warning restore 0612
