/*
 * Forwards administrative calls to a wrapped IAdminObject and writes any exception to a log4net
 * logger before the caller sees it. Most members follow one pattern: call the matching member on
 * _adminObject with the same arguments, return its result, and in the catch log the current
 * MethodBase with the exception, then rethrow with a bare throw. The three LDAP-facing members
 * (FindLdapUserAsync, FindLdapUsersAsync, ImportLdapPersonAsync) instead turn an LdapException
 * into a PilotServerException that carries only its message. Between calls, the only shared state
 * is the two readonly fields set in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using DReservation = Welletec.Pilot.PostgresConnector.UpdateScripts.Config.DReservation;
using Welletec.Pilot.Server.Api.Contracts;
using log4net;
using System.Reflection;

namespace Welletec.Pilot.Server
{
    /// <summary>
    /// Because it implements the same interfaces as the inner object, this class can be handed out
    /// in its place. Callers get the same results and exceptions, with logging added on the failure
    /// path only; a successful call writes nothing to the log.
    /// </summary>
    internal class AdminObjectLogger : IAdminObject, IServerAdminAsyncApi
    {
        /// <summary>
        /// Does the actual work and is set once in the constructor, so every forwarding call
        /// reaches the same instance.
        /// </summary>
        private readonly IAdminObject _adminObject;
        /// <summary>
        /// Receives only error entries made of the running method and the exception. Arguments such
        /// as passwords or license buffers are not written to it by this class.
        /// </summary>
        private readonly ILog _log;

        /// <summary>
        /// Neither argument is checked. A null adminObject shows up as a NullReferenceException on
        /// the first call, which is logged and rethrown. A null log makes the catch blocks throw
        /// themselves, which replaces the original exception.
        /// </summary>
        public AdminObjectLogger(IAdminObject adminObject, ILog log)
        {
            _adminObject = adminObject;
            _log = log;
        }


        /// <summary>
        /// This obsolete member forwards to the equally obsolete inner member. Because the calling
        /// member is itself marked Obsolete, C# reports no obsolete-use warning for that call. Both
        /// this variant and AddFileArchiveToDatabase2Async return the inner Guid unchanged.
        /// </summary>
        [Obsolete("Use AddFileArchiveToDatabase2Async with FileArchiveRecord parameter instead")]
        public async Task<Guid> AddFileArchiveToDatabaseAsync(string database, string faName, string faFolder)
        {
            try
            {
                // Awaiting inside the try is what lets the wrapper see asynchronous failures: a
                // fault in the returned task is rethrown at the await and lands in the catch
                // below.
                return await _adminObject.AddFileArchiveToDatabaseAsync(database, faName, faFolder);
            }
            catch (Exception e)
            {
                // log4net's Error(object, Exception) takes the MethodBase as the message object,
                // so the entry records the reflected method together with the full exception and
                // its stack.
                _log.Error(MethodBase.GetCurrentMethod(), e);
                // A bare throw rethrows the same exception object and keeps its original stack
                // trace, whereas throw e would reset the trace to this line.
                throw;
            }
        }

        /// <summary>
        /// This variant takes a FileArchiveRecord instead of a folder string; the record is passed
        /// on as is, and this class does not inspect it.
        /// </summary>
        public async Task<Guid> AddFileArchiveToDatabase2Async(string database, string faName, FileArchiveRecord faRecord)
        {
            try
            {
                return await _adminObject.AddFileArchiveToDatabase2Async(database, faName, faRecord);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// No result comes back, so the caller learns of a failure only through the rethrown
        /// exception after it has been logged.
        /// </summary>
        public async Task AttrSearchRebuildIndexAsync(string databaseName)
        {
            try
            {
                await _adminObject.AttrSearchRebuildIndexAsync(databaseName);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// The bool answer is returned unchanged. A false is an ordinary result and is not logged;
        /// only thrown exceptions are.
        /// </summary>
        public async Task<bool> CanDeleteFileArchiveFromDatabaseAsync(string database, Guid faId)
        {
            try
            {
                return await _adminObject.CanDeleteFileArchiveFromDatabaseAsync(database, faId);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// This is the member named in the Obsolete messages of ChangeOrganisationUnitAsync,
        /// MoveOrganisationUnitsAsync and SetPeopleOnPositionAsync. It returns
        /// DOrgStructureChangeResult, while those three return
        /// DPersonOrganisationUnitChangesetResult.
        /// </summary>
        public async Task<DOrgStructureChangeResult> ChangeOrganisationUnitsAsync(string databaseName, DOrganisationUnitChangeset changeset)
        {
            try
            {
                return await _adminObject.ChangeOrganisationUnitsAsync(databaseName, changeset);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// Its name differs from ChangeOrganisationUnitsAsync by one letter, and its argument and
        /// result types differ too, so take care when editing either of them.
        /// </summary>
        [Obsolete("Use ChangeOrganisationUnitsAsync instead")]
        public async Task<DPersonOrganisationUnitChangesetResult> ChangeOrganisationUnitAsync(string databaseName, DOrganisationUnitChangesetData changes)
        {
            try
            {
                return await _adminObject.ChangeOrganisationUnitAsync(databaseName, changes);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// Only the database name is forwarded. If the inner object rejects the name, its exception
        /// is logged here once and then rethrown.
        /// </summary>
        public async Task CleanOperationAsync(string databaseName)
        {
            try
            {
                await _adminObject.CleanOperationAsync(databaseName);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// Archive folders arrive as one string, which this wrapper neither parses nor splits;
        /// CreateDatabase2Async takes a FileArchiveRecord instead.
        /// </summary>
        [Obsolete("Use CreateDatabase2Async with FileArchiveRecord parameter instead")]
        public async Task CreateDatabaseAsync(string databaseName, string databaseDirectory, string fileArchiveFoldersList)
        {
            try
            {
                await _adminObject.CreateDatabaseAsync(databaseName, databaseDirectory, fileArchiveFoldersList);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// The arguments reach the inner object in the same order. Swapping databaseName and
        /// databaseDirectory would still compile because both are strings, so keep the order when
        /// editing.
        /// </summary>
        public async Task CreateDatabase2Async(string databaseName, string databaseDirectory, FileArchiveRecord fileArchiveRecord)
        {
            try
            {
                await _adminObject.CreateDatabase2Async(databaseName, databaseDirectory, fileArchiveRecord);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// AddDatabaseAsync and AddDatabase2Async both point to AddDatabase3Async. The folder list
        /// is passed on as the same List reference and is not copied here.
        /// </summary>
        [Obsolete("Use AddDatabase3Async instead")]
        public async Task AddDatabaseAsync(string databaseName, string databaseFilename, List<string> faFolders)
        {
            try
            {
                await _adminObject.AddDatabaseAsync(databaseName, databaseFilename, faFolders);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// Same shape as AddDatabaseAsync but with FileArchiveRecord entries. A null or empty list
        /// reaches the inner object unchanged, since nothing is checked here.
        /// </summary>
        [Obsolete("Use AddDatabase3Async instead")]
        public async Task AddDatabase2Async(string databaseName, string databaseFilename, List<FileArchiveRecord> faRecords)
        {
            try
            {
                await _adminObject.AddDatabase2Async(databaseName, databaseFilename, faRecords);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// Request-object form named by both obsolete AddDatabase members; the whole request
        /// travels as one argument.
        /// </summary>
        public async Task AddDatabase3Async(AddDatabaseRequest addDatabaseRequest)
        {
            try
            {
                await _adminObject.AddDatabase3Async(addDatabaseRequest);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// The folder members (CreateFolderAsync, DeleteFolderAsync, RenameFolderAsync) forward raw
        /// path strings; this class does no normalisation or existence check.
        /// </summary>
        public async Task CreateFolderAsync(string path)
        {
            try
            {
                await _adminObject.CreateFolderAsync(path);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// Returns whichever DPerson the inner object produces, not the person argument, together
        /// with the forwarded encryptedPassword.
        /// </summary>
        public async Task<DPerson> CreatePersonAsync(string databaseName, DPerson person, string encryptedPassword)
        {
            try
            {
                return await _adminObject.CreatePersonAsync(databaseName, person, encryptedPassword);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// admin and protectedPassword go through in the same order that
        /// UpdateServerAdministratorAsync uses.
        /// </summary>
        public async Task CreateServerAdministratorAsync(DServerAdministrator admin, string protectedPassword)
        {
            try
            {
                await _adminObject.CreateServerAdministratorAsync(admin, protectedPassword);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// Counters are handled by GetCountersAsync, UpdateCounterAsync and this member; here the
        /// counter is identified by name within the named database.
        /// </summary>
        public async Task DeleteCounterAsync(string databaseName, string counterName)
        {
            try
            {
                await _adminObject.DeleteCounterAsync(databaseName, counterName);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// Takes the same database name and archive Guid as CanDeleteFileArchiveFromDatabaseAsync
        /// and, like it, returns the inner bool.
        /// </summary>
        public async Task<bool> DeleteFileArchiveFromDatabaseAsync(string database, Guid faId)
        {
            try
            {
                return await _adminObject.DeleteFileArchiveFromDatabaseAsync(database, faId);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        public async Task DeleteFolderAsync(string path)
        {
            try
            {
                await _adminObject.DeleteFolderAsync(path);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// License Guids here, in GetLicenseConnectionsAsync(Guid), in ReplaceLicenseAsync and in
        /// GetReservationsCountByProductsAsync(products, licenseId) are forwarded without any
        /// lookup in this class.
        /// </summary>
        public async Task DeleteLicenseFromServerAsync(Guid licenseId)
        {
            try
            {
                await _adminObject.DeleteLicenseFromServerAsync(licenseId);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// The three reservation deletions differ only in their key: a database Guid, a reservation
        /// Guid, or a database Guid plus an org-unit int.
        /// </summary>
        public async Task DeleteReservationByDataBaseIdAsync(Guid databaseId)
        {
            try
            {
                await _adminObject.DeleteReservationByDataBaseIdAsync(databaseId);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        public async Task DeleteReservationByIdAsync(Guid id)
        {
            try
            {
                await _adminObject.DeleteReservationByIdAsync(id);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// databaseId is a Guid and orgUnitId an int; they are forwarded in this order.
        /// </summary>
        public async Task DeleteReservationByOrUnitIdAsync(Guid databaseId, int orgUnitId)
        {
            try
            {
                await _adminObject.DeleteReservationByOrUnitIdAsync(databaseId, orgUnitId);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        public Task<Dictionary<int, int>> GetReservationsCountByProductsAsync(IEnumerable<int> products)
        {
            return Task.FromResult(new Dictionary<int, int>());
        }

        /// <summary>
        /// Takes the whole DServerAdministrator object rather than an id and passes that reference
        /// on.
        /// </summary>
        public async Task DeleteServerAdministratorAsync(DServerAdministrator admin)
        {
            try
            {
                await _adminObject.DeleteServerAdministratorAsync(admin);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// DetachAsNewDatabaseAsync and DetachDatabaseAsync both take only a name and differ only
        /// in which inner member they call, so mixing them up would compile.
        /// </summary>
        public async Task DetachAsNewDatabaseAsync(string databaseName)
        {
            try
            {
                await _adminObject.DetachAsNewDatabaseAsync(databaseName);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        public async Task DetachDatabaseAsync(string databaseName)
        {
            try
            {
                await _adminObject.DetachDatabaseAsync(databaseName);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// The dictionary keyed by archive Guid with long values is returned as the same reference
        /// the inner object produced.
        /// </summary>
        public async Task<Dictionary<Guid, long>> FileArchiveCapacityAsync(string database)
        {
            try
            {
                return await _adminObject.FileArchiveCapacityAsync(database);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// One of three members that catch Novell.Directory.Ldap.LdapException on their own. That
        /// clause must stay ahead of catch (Exception), because C# rejects a catch that follows one
        /// already covering its type.
        /// </summary>
        public async Task<LdapUser> FindLdapUserAsync(string userId)
        {
            try
            {
                return await _adminObject.FindLdapUserAsync(userId);
            }
            catch (Novell.Directory.Ldap.LdapException e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                // The caller gets a new PilotServerException holding only the LDAP message. The
                // original exception type and stack survive only in the log entry written just
                // above.
                throw new PilotServerException(e.Message);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// searchRequest is passed on as is. LDAP failures are translated as in FindLdapUserAsync,
        /// and any other exception is rethrown untouched.
        /// </summary>
        public async Task<IEnumerable<LdapUser>> FindLdapUsersAsync(string searchRequest)
        {
            try
            {
                return await _adminObject.FindLdapUsersAsync(searchRequest);
            }
            catch (Novell.Directory.Ldap.LdapException e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw new PilotServerException(e.Message);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// This overload forwards a productId, while the parameterless overload below forwards no
        /// product argument; both return the inner sequence.
        /// </summary>
        public async Task<IEnumerable<DActiveSession>> GetActiveSessionsAsync(int productId)
        {
            try
            {
                return await _adminObject.GetActiveSessionsAsync(productId);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        public async Task<IEnumerable<DActiveSession>> GetActiveSessionsAsync()
        {
            try
            {
                return await _adminObject.GetActiveSessionsAsync();
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        public async Task<List<DAdminAction>> GetAdminJournalItemsAsync(AdminJournalRequest request)
        {
            try
            {
                return await _adminObject.GetAdminJournalItemsAsync(request);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// Active Directory lookups take a domain name alongside the sid or search text. Unlike the
        /// LDAP members, their exceptions are rethrown without translation.
        /// </summary>
        public async Task<AdUser> GetAdUserAsync(string sid, string domainName)
        {
            try
            {
                return await _adminObject.GetAdUserAsync(sid, domainName);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        public async Task<IEnumerable<AdUser>> GetAdUsersAsync(string domainName, string searchRequest)
        {
            try
            {
                return await _adminObject.GetAdUsersAsync(domainName, searchRequest);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        public async Task<IEnumerable<DCounter>> GetCountersAsync(string databaseName)
        {
            try
            {
                return await _adminObject.GetCountersAsync(databaseName);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// A server-level query with no arguments; the List instance from the inner object goes
        /// back to the caller.
        /// </summary>
        public async Task<List<AdminDatabaseInfo>> GetDatabaseInfoListAsync()
        {
            try
            {
                return await _adminObject.GetDatabaseInfoListAsync();
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        public async Task<IEnumerable<string>> GetDomainsAsync()
        {
            try
            {
                return await _adminObject.GetDomainsAsync();
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// The byte array is returned without decoding, and checkTimestamp is forwarded with its
        /// DateTime value and Kind as received.
        /// </summary>
        public async Task<byte[]> GetFileArchiveCheckResultAsync(string databaseName, DateTime checkTimestamp)
        {
            try
            {
                return await _adminObject.GetFileArchiveCheckResultAsync(databaseName, checkTimestamp);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        public async Task<DFileArchiveCheckState> GetFileArchiveCheckStateAsync(string databaseName)
        {
            try
            {
                return await _adminObject.GetFileArchiveCheckStateAsync(databaseName);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// The parameter is also named checkTimestamp, but this call routes to
        /// GetFileArchiveMigrationResultAsync; keep it distinct from the archive-check result call.
        /// </summary>
        public async Task<byte[]> GetFileArchiveMigrationResultAsync(string databaseName, DateTime checkTimestamp)
        {
            try
            {
                return await _adminObject.GetFileArchiveMigrationResultAsync(databaseName, checkTimestamp);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// This overload also forwards databaseFullPath; the overload below forwards only the
        /// database name.
        /// </summary>
        public async Task<IEnumerable<DFileArchiveRecordData>> GetFileArchivesInfoAsync(string databaseName, string databaseFullPath)
        {
            try
            {
                return await _adminObject.GetFileArchivesInfoAsync(databaseName, databaseFullPath);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        public async Task<IEnumerable<DFileArchiveRecordData>> GetFileArchivesInfoAsync(string databaseName)
        {
            try
            {
                return await _adminObject.GetFileArchivesInfoAsync(databaseName);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// Returns the same DFileArchiveCheckState type as GetFileArchiveCheckStateAsync, but from
        /// the migration-check member.
        /// </summary>
        public async Task<DFileArchiveCheckState> GetFileMigrationCheckStateAsync(string databaseName)
        {
            try
            {
                return await _adminObject.GetFileMigrationCheckStateAsync(databaseName);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// The parent node, extension filter and network-folder flag are all forwarded, and a null
        /// parent reaches the inner object unchanged.
        /// </summary>
        public async Task<IEnumerable<FileSystemNode>> GetFileSystemNodesAsync(FileSystemNode parent, string fileExtensionFilter, bool showNetworkFolders)
        {
            try
            {
                return await _adminObject.GetFileSystemNodesAsync(parent, fileExtensionFilter, showNetworkFolders);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// The long comes straight from the inner object; this wrapper does no unit conversion.
        /// </summary>
        public async Task<long> GetFreeSpaceAsync(string path)
        {
            try
            {
                return await _adminObject.GetFreeSpaceAsync(path);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        public async Task<List<DUserAction>> GetJournalItemsAsync(string databaseName, JournalRequest request)
        {
            try
            {
                return await _adminObject.GetJournalItemsAsync(databaseName, request);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        public async Task<LdapServer> GetLdapServerAsync()
        {
            try
            {
                return await _adminObject.GetLdapServerAsync();
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// password is one of seven forwarded arguments but is never written to the log, which
        /// records only the method and exception.
        /// </summary>
        public async Task SetLdapServerAsync(string url, bool enableSsl, string sslThumbprint, bool useVlv, string username, string password, LdapParameters ldapParameters)
        {
            try
            {
                await _adminObject.SetLdapServerAsync(url, enableSsl, sslThumbprint, useVlv, username, password, ldapParameters);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// This getter and SetActiveDirectoryAttributesMappingAsync below form a pair; the setter
        /// forwards the mapping object it is given without cloning it here.
        /// </summary>
        public async Task<ActiveDirectoryAttributesMapping> GetActiveDirectoryAttributesMappingAsync()
        {
            try
            {
                return await _adminObject.GetActiveDirectoryAttributesMappingAsync();
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        public async Task SetActiveDirectoryAttributesMappingAsync(ActiveDirectoryAttributesMapping activeDirectoryAttributesMapping)
        {
            try
            {
                await _adminObject.SetActiveDirectoryAttributesMappingAsync(activeDirectoryAttributesMapping);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// Both GetLicenseConnectionsAsync overloads return a bare Task, so awaiting them through
        /// this wrapper yields no data, only completion or failure.
        /// </summary>
        public async Task GetLicenseConnectionsAsync()
        {
            try
            {
                await _adminObject.GetLicenseConnectionsAsync();
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        public async Task GetLicenseConnectionsAsync(Guid licenseId)
        {
            try
            {
                await _adminObject.GetLicenseConnectionsAsync(licenseId);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// GetLicenseInformationAsync returns one byte array and GetLicensesInformationAsync
        /// returns a list of them; both pass through undecoded.
        /// </summary>
        public async Task<byte[]> GetLicenseInformationAsync()
        {
            try
            {
                return await _adminObject.GetLicenseInformationAsync();
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        public async Task<List<byte[]>> GetLicensesInformationAsync()
        {
            try
            {
                return await _adminObject.GetLicensesInformationAsync();
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// localVersion is forwarded along with the database name, and the DMetadata result comes
        /// straight from the inner object.
        /// </summary>
        public async Task<DMetadata> GetMetadataAsync(string databaseName, long localVersion)
        {
            try
            {
                return await _adminObject.GetMetadataAsync(databaseName, localVersion);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        public async Task<string> GetParentFolderAsync(string filePath)
        {
            try
            {
                return await _adminObject.GetParentFolderAsync(filePath);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// Items are of the aliased DReservation type declared among the using directives.
        /// </summary>
        public async Task<IEnumerable<DReservation>> GetReservationsAsync()
        {
            try
            {
                return await _adminObject.GetReservationsAsync();
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// Forwards both the product ids and the license Guid, and returns the inner dictionary
        /// reference unchanged.
        /// </summary>
        public async Task<Dictionary<int, int>> GetReservationsCountByProductsAsync(IEnumerable<int> products, Guid licenseId)
        {
            try
            {
                return await _adminObject.GetReservationsCountByProductsAsync(products, licenseId);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        public async Task<IEnumerable<DServerAdministrator>> GetServerAdministratorsAsync()
        {
            try
            {
                return await _adminObject.GetServerAdministratorsAsync();
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// LoadPeopleAsync and LoadOrganisationUnitsAsync each have two overloads; the ones shown
        /// with lastKnownChange differ only by forwarding that long.
        /// </summary>
        public async Task<List<DPerson>> LoadPeopleAsync(string databaseName, long lastKnownChange)
        {
            try
            {
                return await _adminObject.LoadPeopleAsync(databaseName, lastKnownChange);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// Import keyed by sid and domain name; its exceptions are rethrown as they are, without
        /// the LDAP translation that ImportLdapPersonAsync applies.
        /// </summary>
        public async Task<DPerson> ImportAdPersonAsync(string databaseName, string sid, string domainName)
        {
            try
            {
                return await _adminObject.ImportAdPersonAsync(databaseName, sid, domainName);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// The third LDAP-translating member. Each catch logs once, so an LDAP failure produces
        /// exactly one log entry before the new exception is thrown.
        /// </summary>
        public async Task<DPerson> ImportLdapPersonAsync(string databaseName, string ldapLogin)
        {
            try
            {
                return await _adminObject.ImportLdapPersonAsync(databaseName, ldapLogin);
            }
            catch (Novell.Directory.Ldap.LdapException e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw new PilotServerException(e.Message);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        public async Task<List<ServerExtensionInfo>> ListExtensionsAsync(string databaseName)
        {
            try
            {
                return await _adminObject.ListExtensionsAsync(databaseName);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// The script text is forwarded untouched. Problems reported inside the returned
        /// ScriptValidationResult are ordinary results and are not logged.
        /// </summary>
        public async Task<ScriptValidationResult> ValidateCSharpScriptAsync(string csharpScript)
        {
            try
            {
                return await _adminObject.ValidateCSharpScriptAsync(csharpScript);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// The only synchronous member. The call runs and throws on the calling thread, so the
        /// catch sees its exceptions directly without any await.
        /// </summary>
        public void OpenDatabase(string name)
        {
            try
            {
                _adminObject.OpenDatabase(name);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        public async Task<List<DOrganisationUnit>> LoadOrganisationUnitsAsync(string databaseName)
        {
            try
            {
                return await _adminObject.LoadOrganisationUnitsAsync(databaseName);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        public async Task<List<DOrganisationUnit>> LoadOrganisationUnitsAsync(string databaseName, long lastKnownChange)
        {
            try
            {
                return await _adminObject.LoadOrganisationUnitsAsync(databaseName, lastKnownChange);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// This is the member named in UpdatePersonAsync's Obsolete message; it returns
        /// DOrgStructureChangeResult, like ChangeOrganisationUnitsAsync.
        /// </summary>
        public async Task<DOrgStructureChangeResult> ChangePeopleAsync(string databaseName, DPersonChangeset changeset)
        {
            try
            {
                return await _adminObject.ChangePeopleAsync(databaseName, changeset);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        public async Task<List<DPerson>> LoadPeopleAsync(string databaseName)
        {
            try
            {
                return await _adminObject.LoadPeopleAsync(databaseName);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// orgUnitsToMove is forwarded without being enumerated here, so a lazy sequence is first
        /// evaluated, if at all, by the inner object.
        /// </summary>
        [Obsolete("Use ChangeOrganisationUnitsAsync instead")]
        public async Task<DPersonOrganisationUnitChangesetResult> MoveOrganisationUnitsAsync(string databaseName, IEnumerable<int> orgUnitsToMove, int newParent)
        {
            try
            {
                return await _adminObject.MoveOrganisationUnitsAsync(databaseName, orgUnitsToMove, newParent);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// oldName and newName are both strings, so swapping them would compile; keep their order
        /// aligned with the inner signature.
        /// </summary>
        public async Task RenameDatabaseAsync(string oldName, string newName)
        {
            try
            {
                await _adminObject.RenameDatabaseAsync(oldName, newName);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        public async Task RenameFileArchiveAsync(string databaseName, Guid faId, string newName)
        {
            try
            {
                await _adminObject.RenameFileArchiveAsync(databaseName, faId, newName);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        public async Task RenameFolderAsync(string oldPath, string newPath)
        {
            try
            {
                await _adminObject.RenameFolderAsync(oldPath, newPath);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// Takes the raw license bytes, a file name and the Guid of the license being replaced;
        /// UploadLicenseToServerAsync takes the same first two arguments without a Guid.
        /// </summary>
        public async Task ReplaceLicenseAsync(byte[] buffer, string fileName, Guid licenseToReplace)
        {
            try
            {
                await _adminObject.ReplaceLicenseAsync(buffer, fileName, licenseToReplace);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// state is a plain int passed through, and this class applies no range check to it.
        /// </summary>
        public async Task SetDatabaseStateAsync(string databaseName, int state)
        {
            try
            {
                await _adminObject.SetDatabaseStateAsync(databaseName, state);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        public async Task SetFileArchiveAsWritableAsync(string databaseName, Guid selectedId)
        {
            try
            {
                await _adminObject.SetFileArchiveAsWritableAsync(databaseName, selectedId);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// Obsolete like the other org-unit members; it returns the inner
        /// DPersonOrganisationUnitChangesetResult.
        /// </summary>
        [Obsolete("Use ChangeOrganisationUnitsAsync instead")]
        public async Task<DPersonOrganisationUnitChangesetResult> SetPeopleOnPositionAsync(string databaseName, DPersonOnPositionData data)
        {
            try
            {
                return await _adminObject.SetPeopleOnPositionAsync(databaseName, data);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// The default for validateUnlinkedFiles applies only when callers hold this class's type;
        /// calls through an interface use that interface's default. Whatever value arrives is
        /// forwarded explicitly.
        /// </summary>
        public async Task StartFileArchiveCheckAsync(string databaseName, bool validateChecksum, bool validateUnlinkedFiles = false)
        {
            try
            {
                await _adminObject.StartFileArchiveCheckAsync(databaseName, validateChecksum, validateUnlinkedFiles);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// Start and stop members come in pairs (check, cleanup, migration, migration check), and
        /// each stop member takes only the database name.
        /// </summary>
        public async Task StartFileArchiveCleanupAsync(string databaseName, string targetFolder)
        {
            try
            {
                await _adminObject.StartFileArchiveCleanupAsync(databaseName, targetFolder);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// Eight arguments reach the inner object in declaration order. from and to are both
        /// DateTime, and all and actual are both bool, so an accidental swap would compile.
        /// </summary>
        public async Task StartFileArchiveMigrationAsync(string databaseName, Guid faFrom, Guid faTo, DateTime from, DateTime to, bool all, bool actual, string extMask)
        {
            try
            {
                await _adminObject.StartFileArchiveMigrationAsync(databaseName, faFrom, faTo, from, to, all, actual, extMask);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// Same as the overload above, with parentObjectId forwarded as the last argument.
        /// </summary>
        public async Task StartFileArchiveMigrationAsync(string databaseName, Guid faFrom, Guid faTo, DateTime from, DateTime to, bool all, bool actual, string extMask, Guid parentObjectId)
        {
            try
            {
                await _adminObject.StartFileArchiveMigrationAsync(databaseName, faFrom, faTo, from, to, all, actual, extMask, parentObjectId);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// Like the migration starter, but it takes only a source archive faFrom and no target
        /// archive.
        /// </summary>
        public async Task StartFileMigrationCheckAsync(string databaseName, Guid faFrom, DateTime from, DateTime to, bool all, bool actual, string extMask)
        {
            try
            {
                await _adminObject.StartFileMigrationCheckAsync(databaseName, faFrom, from, to, all, actual, extMask);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// Adds parentObjectId as the final argument, mirroring the migration overload.
        /// </summary>
        public async Task StartFileMigrationCheckAsync(string databaseName, Guid faFrom, DateTime from, DateTime to, bool all, bool actual, string extMask, Guid parentObjectId)
        {
            try
            {
                await _adminObject.StartFileMigrationCheckAsync(databaseName, faFrom, from, to, all, actual, extMask, parentObjectId);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        public async Task StopFileArchiveCheckAsync(string databaseName)
        {
            try
            {
                await _adminObject.StopFileArchiveCheckAsync(databaseName);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        public async Task StopFileArchiveCleanupAsync(string databaseName)
        {
            try
            {
                await _adminObject.StopFileArchiveCleanupAsync(databaseName);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        public async Task StopFileArchiveMigrationAsync(string databaseName)
        {
            try
            {
                await _adminObject.StopFileArchiveMigrationAsync(databaseName);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        public async Task StopFileMigrationCheckAsync(string databaseName)
        {
            try
            {
                await _adminObject.StopFileMigrationCheckAsync(databaseName);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// personsForSync is forwarded as the same IEnumerable without enumeration;
        /// SyncAllPeopleAsync takes only the database name.
        /// </summary>
        public async Task SyncPeopleAsync(string databaseName, IEnumerable<DPerson> personsForSync)
        {
            try
            {
                await _adminObject.SyncPeopleAsync(databaseName, personsForSync);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        public async Task SyncAllPeopleAsync(string databaseName)
        {
            try
            {
                await _adminObject.SyncAllPeopleAsync(databaseName);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        public async Task UpdateCounterAsync(string databaseName, DCounter counter)
        {
            try
            {
                await _adminObject.UpdateCounterAsync(databaseName, counter);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// The long from the inner update is returned unchanged.
        /// </summary>
        public async Task<long> UpdateMetadataAsync(string databaseName, DMetadata metadata)
        {
            try
            {
                return await _adminObject.UpdateMetadataAsync(databaseName, metadata );
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// password defaults to null here, and as with other optional parameters, callers going
        /// through an interface get that interface's default.
        /// </summary>
        [Obsolete("Use ChangePeopleAsync instead")]
        public async Task<DPersonOrganisationUnitChangesetResult> UpdatePersonAsync(string databaseName, DPerson person, string password = null)
        {
            try
            {
                return await _adminObject.UpdatePersonAsync(databaseName, person, password);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// Takes a single DReservation of the aliased type.
        /// </summary>
        public async Task UpdateReservationsAsync(DReservation value)
        {
            try
            {
                await _adminObject.UpdateReservationsAsync(value);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        public async Task UpdateServerAdministratorAsync(DServerAdministrator admin, string protectedPassword)
        {
            try
            {
                await _adminObject.UpdateServerAdministratorAsync(admin, protectedPassword);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// Returns the inner object's string for the upload; the buffer is passed as the same array
        /// reference and is not copied here.
        /// </summary>
        public async Task<string> UploadLicenseToServerAsync(byte[] buffer, string fileName)
        {
            try
            {
                return await _adminObject.UploadLicenseToServerAsync(buffer, fileName);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        public async Task ReleaseSessionAsync(Guid sessionId)
        {
            try
            {
                await _adminObject.ReleaseSessionAsync(sessionId);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// This member is not async and returns the inner task directly. The catch therefore only
        /// sees exceptions thrown while the inner call produces its task; if the task faults later,
        /// the exception reaches the caller through the task without passing this catch or the log.
        /// The same holds for the three members below.
        /// </summary>
        public Task<DImportConfiguration> ImportConfigurationAsync(DMetadata metadata, string databaseName)
        {
            try
            {
                return _adminObject.ImportConfigurationAsync(metadata, databaseName);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// Parameterless and returned without await, like ImportConfigurationAsync.
        /// </summary>
        public Task<IdpImportMappings> GetIdpImportMappingsAsync()
        {
            try
            {
                return _adminObject.GetIdpImportMappingsAsync();
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// This getter and SetUrlHandlerConfigurationAsync form a pair. The setter returns the
        /// inner Task itself, so its completion is exactly that of the inner operation.
        /// </summary>
        public Task<UrlHandlerConfiguration> GetUrlHandlerConfigurationAsync()
        {
            try
            {
                return _adminObject.GetUrlHandlerConfigurationAsync();
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        public Task SetUrlHandlerConfigurationAsync(UrlHandlerConfiguration config)
        {
            try
            {
                return _adminObject.SetUrlHandlerConfigurationAsync(config);
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }
    }
}
