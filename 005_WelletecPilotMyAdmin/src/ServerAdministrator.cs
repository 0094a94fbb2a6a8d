/*
 * Wraps the server's asynchronous admin API in blocking calls for MyAdmin's pages, and turns the
 * server's callbacks into .NET events and per-database listener notifications. Each synchronous
 * member hands its API call to Wait, which runs it on a thread-pool thread and blocks until the
 * result or exception arrives. The two LDAP lookups instead return the API's task without waiting.
 * Database, reservation and indexing notices raise the matching events. Person, organisation unit
 * and metadata changes go to listeners registered through IAdministrationEvents, kept in one
 * lock-guarded dictionary keyed by lower-cased database name and item type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Controls;
using Welletec.Pilot.DataClasses;
using DReservation = Welletec.Pilot.PostgresConnector.UpdateScripts.Config.DReservation;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.MyAdmin
{
    /// <summary>
    /// The server administration of a connected MyAdmin over the server's admin API: each call is
    /// the admin API's call of that name, waited for. Registered on the connection as the admin
    /// callback, it turns the server's notices into its events.
    /// </summary>
    public class ServerAdministrator : IServerAdministrator, IServerAdminCallback, IAdministrationEvents
    {
        /// <summary>
        /// Only this dependency is required: the constructor rejects null for it alone, so _authApi
        /// may be null and is handed on unchanged to every DatabaseContext.
        /// </summary>
        private readonly IServerAdminAsyncApi _serverAdminApi;
        private readonly IAuthenticationAsyncApi _authApi;
        private readonly RemoteFileSystem _remoteFileSystem;
        /// <summary>
        /// Keyed by (lower-cased database name, item type): for example, an
        /// IListener&lt;INPerson&gt; subscribed for "Sales" sits under ("sales", typeof(INPerson)).
        /// Values are object lists because each key holds listeners of its own T; Notify casts them
        /// back. Every read and write happens under a lock on this dictionary.
        /// </summary>
        private readonly Dictionary<(string, Type), List<object>> _listeners = new Dictionary<(string, Type), List<object>>();

        public ServerAdministrator(IServerAdminAsyncApi serverAdminApi, IServerAdminApi serverAdminSyncApi, IAuthenticationAsyncApi authApi)
        {
            if (serverAdminApi == null)
                throw new ArgumentNullException(nameof(serverAdminApi));

            _serverAdminApi = serverAdminApi;
            _authApi = authApi;
            // The remote file system is the only part built over the synchronous API; every other
            // call here goes through the async API and Wait.
            _remoteFileSystem = new RemoteFileSystem(serverAdminSyncApi);
        }

        public event EventHandler<EventArgs> UpdatedDatabases;

        public event EventHandler<EventArgs> UpdatedReservations;

        public event EventHandler<IndexingStateEventArgs> UpdatedIndexingState;

        public IRemoteFileSystem RemoteFileSystem
        {
            get { return _remoteFileSystem; }
        }

        public IEnumerable<AdminDatabaseInfo> GetDatabaseList()
        {
            return Wait(() => _serverAdminApi.GetDatabaseInfoListAsync());
        }

        /// <summary>
        /// Only the first folder is sent and the others are ignored. An empty sequence makes First
        /// throw InvalidOperationException before the server is called.
        /// </summary>
        public void CreateDatabase(string databaseName, string databaseDirectory, IEnumerable<string> fileArchiveFolders)
        {
            // The server takes the archive of a new database as one record.
            var fileArchiveFolder = fileArchiveFolders.First();
            Wait(() => _serverAdminApi.CreateDatabase2Async(databaseName, databaseDirectory, new FileArchiveRecord(fileArchiveFolder)));
        }

        public void CreateDatabase(string databaseName, string databaseDirectory, FileArchiveRecord fileArchive)
        {
            Wait(() => _serverAdminApi.CreateDatabase2Async(databaseName, databaseDirectory, fileArchive));
        }

        public void AddDatabase(string databaseName, string databaseFullPath, IEnumerable<string> fileArchiveFolders)
        {
            // ToList builds the records on the caller's thread before the lambda captures them, so
            // the folders are enumerated once and not inside the pool task.
            var records = fileArchiveFolders.Select(x => new FileArchiveRecord(x)).ToList();
            Wait(() => _serverAdminApi.AddDatabase2Async(databaseName, databaseFullPath, records));
        }

        public void DeleteDatabase(string databaseName)
        {
            throw new NotSupportedException("The server's admin API has no call that deletes a database");
        }

        public void DetachDatabase(string databaseName)
        {
            Wait(() => _serverAdminApi.DetachDatabaseAsync(databaseName));
        }

        public void DetachAsNewDatabase(string databaseName)
        {
            Wait(() => _serverAdminApi.DetachAsNewDatabaseAsync(databaseName));
        }

        public void SetDatabaseState(string databaseName, DatabaseState state)
        {
            // The state goes over the wire as its underlying int, so DatabaseState's numbering
            // must match the server's.
            Wait(() => _serverAdminApi.SetDatabaseStateAsync(databaseName, (int)state));
        }

        public IDatabaseContext OpenDatabase(string name, Guid databaseId)
        {
            // Each call makes a fresh context sharing this administrator's admin and
            // authentication APIs.
            return new DatabaseContext(name, _serverAdminApi, _authApi);
        }

        public void RenameDatabase(string oldName, string newName)
        {
            Wait(() => _serverAdminApi.RenameDatabaseAsync(oldName, newName));
        }

        public string UploadLicenseToServer(byte[] buffer)
        {
            throw new NotSupportedException("The server's admin API takes a licence with its file name");
        }

        public string DeleteLicenseFromServer()
        {
            throw new NotSupportedException("The server's admin API deletes a licence by its id");
        }

        public byte[] GetLicenseInformation()
        {
            return Wait(() => _serverAdminApi.GetLicenseInformationAsync());
        }

        public void GetLicenseConnections()
        {
            Wait(() => _serverAdminApi.GetLicenseConnectionsAsync());
        }

        public List<byte[]> GetLicensesInformation()
        {
            return Wait(() => _serverAdminApi.GetLicensesInformationAsync());
        }

        public string UploadLicenseToServer(byte[] buffer, string fileName)
        {
            // Returns the server's text for the upload; LicenseListViewModel treats a non-empty
            // text as the reason for refusal.
            return Wait(() => _serverAdminApi.UploadLicenseToServerAsync(buffer, fileName));
        }

        public void DeleteLicenseFromServer(Guid licenseId)
        {
            Wait(() => _serverAdminApi.DeleteLicenseFromServerAsync(licenseId));
        }

        public void ReplaceLicense(byte[] buffer, string fileName, Guid licenseToReplace)
        {
            Wait(() => _serverAdminApi.ReplaceLicenseAsync(buffer, fileName, licenseToReplace));
        }

        public IEnumerable<DReservation> GetAllReservations()
        {
            return Wait(() => _serverAdminApi.GetReservationsAsync());
        }

        public void DeleteReservationById(Guid id)
        {
            Wait(() => _serverAdminApi.DeleteReservationByIdAsync(id));
        }

        public List<DAdminAction> GetAdminJournalItems(AdminJournalRequest request)
        {
            return Wait(() => _serverAdminApi.GetAdminJournalItemsAsync(request));
        }

        public IEnumerable<DServerAdministrator> GetServerAdministrators()
        {
            return Wait(() => _serverAdminApi.GetServerAdministratorsAsync());
        }

        public void CreateServerAdministrator(DServerAdministrator admin, string protectedPassword)
        {
            Wait(() => _serverAdminApi.CreateServerAdministratorAsync(admin, protectedPassword));
        }

        public void UpdateServerAdministrator(DServerAdministrator admin, string protectedPassword = null)
        {
            Wait(() => _serverAdminApi.UpdateServerAdministratorAsync(admin, protectedPassword));
        }

        public void DeleteServerAdministrator(DServerAdministrator admin)
        {
            Wait(() => _serverAdminApi.DeleteServerAdministratorAsync(admin));
        }

        public void UpdateReservations(DReservation value)
        {
            Wait(() => _serverAdminApi.UpdateReservationsAsync(value));
        }

        public IEnumerable<DReservation> GetReservations(Guid databaseId, int productId)
        {
            // Filtering happens on the client: all reservations are fetched, and only those
            // matching both ids are kept. For example, for database A and product 3, only
            // reservations with DatabaseId A and ProductId 3 remain. ToList makes the result a
            // snapshot.
            return Wait(() => _serverAdminApi.GetReservationsAsync())
                .Where(x => x.DatabaseId == databaseId && x.ProductId == productId)
                .ToList();
        }

        public void DeleteReservationByDataBaseId(Guid databaseId)
        {
            Wait(() => _serverAdminApi.DeleteReservationByDataBaseIdAsync(databaseId));
        }

        public void DeleteReservationsByOrgUrgUnitId(Guid databaseId, int positionId)
        {
            Wait(() => _serverAdminApi.DeleteReservationByOrUnitIdAsync(databaseId, positionId));
        }

        public Dictionary<int, int> GetReservationsCountByProducts(IEnumerable<int> products)
        {
            return Wait(() => _serverAdminApi.GetReservationsCountByProductsAsync(products));
        }

        public IEnumerable<DActiveSession> GetActiveSessions(int productId)
        {
            return Wait(() => _serverAdminApi.GetActiveSessionsAsync(productId));
        }

        public void OnReservationsUpdated()
        {
            // Raised on whichever thread delivers the call, so subscribers such as
            // ReservationListSettingsViewModel marshal to the UI thread themselves.
            UpdatedReservations?.Invoke(this, EventArgs.Empty);
        }

        public IEnumerable<string> GetDomains()
        {
            return Wait(() => _serverAdminApi.GetDomainsAsync());
        }

        public IEnumerable<AdUser> GetAdUsers(string domainName)
        {
            // The second argument is always empty here, so a domain's users are requested with no
            // further text.
            return Wait(() => _serverAdminApi.GetAdUsersAsync(domainName, string.Empty));
        }

        public AdUser GetAdUser(string sid, string domainName)
        {
            return Wait(() => _serverAdminApi.GetAdUserAsync(sid, domainName));
        }

        public Task<LdapUser> GetLdapUserAsync(string login)
        {
            // The API's task is returned as is rather than through Wait, so the caller awaits it
            // and its exceptions surface at that await.
            return _serverAdminApi.FindLdapUserAsync(login);
        }

        public Task<IEnumerable<LdapUser>> FindLdapUsersAsync(string searchRequest)
        {
            return _serverAdminApi.FindLdapUsersAsync(searchRequest);
        }

        public ActiveDirectoryAttributesMapping GetActiveDirectoryAttributesMapping()
        {
            return Wait(() => _serverAdminApi.GetActiveDirectoryAttributesMappingAsync());
        }

        public void SetActiveDirectoryAttributesMapping(ActiveDirectoryAttributesMapping mapping)
        {
            Wait(() => _serverAdminApi.SetActiveDirectoryAttributesMappingAsync(mapping));
        }

        #region IServerAdminCallback

        public void NotifyDatabaseChanged(DatabaseChangeset changeset)
        {
            // The changeset is not read: subscribers learn only that databases changed and must
            // fetch the list again.
            UpdatedDatabases?.Invoke(this, EventArgs.Empty);
        }

        public void NotifyPersonChanged(string databaseName, PersonChangeset changeset)
        {
            // The type argument is written out so the lookup key uses typeof(INPerson), the type
            // the IListener<INPerson> subscriptions were stored under, whatever the element type
            // of Changed is.
            Notify<INPerson>(databaseName, changeset.Changed);
        }

        public void NotifyOrganisationUnitChanged(string databaseName, OrganisationUnitChangeset changeset)
        {
            // Here T is inferred from the element type of Changed, so the listeners are reached
            // only if that is the exact type they subscribed with.
            Notify(databaseName, changeset.Changed);
        }

        public void NotifyDMetadataChanged(string databaseName, DMetadataChangeset changeset)
        {
            // A metadata change carries only a version. It is wrapped in a one-element array of
            // DMetadataChanged so metadata listeners get the same list call as the other kinds.
            Notify(databaseName, new[] { new DMetadataChanged(databaseName, changeset.Version) });
        }

        public void NotifyConnectionCountFromServer(int licenseType, int licenseCount)
        {
        }

        public void NotifyReservationsChanged()
        {
            OnReservationsUpdated();
        }

        public void NotifyIndexingStateChanged(string databaseName, ushort percent)
        {
            // The percentage goes to subscribers unchanged as a ushort, together with the database
            // it belongs to.
            UpdatedIndexingState?.Invoke(this, new IndexingStateEventArgs(percent, databaseName));
        }

        public void NotifySessionsFromServer(int licenseType, int licenseCount, int sessionsCount, Guid licenseId)
        {
        }

        public void NotifyLicenseChanged()
        {
        }

        #endregion

        #region IAdministrationEvents

        /// <summary>
        /// Every explicit implementation routes to the same generic pair, so the listener's item
        /// type becomes the second part of the key.
        /// </summary>
        void IAdministrationEvents.Subscribe(string databaseName, Common.IListener<INPerson> listener) => Subscribe(databaseName, listener);

        void IAdministrationEvents.Unsubscribe(string databaseName, Common.IListener<INPerson> listener) => Unsubscribe(databaseName, listener);

        void IAdministrationEvents.Subscribe(string databaseName, Common.IListener<DOrganisationUnit> listener) => Subscribe(databaseName, listener);

        void IAdministrationEvents.Unsubscribe(string databaseName, Common.IListener<DOrganisationUnit> listener) => Unsubscribe(databaseName, listener);

        void IAdministrationEvents.Subscribe(string databaseName, Common.IListener<DMetadataChanged> listener) => Subscribe(databaseName, listener);

        void IAdministrationEvents.Unsubscribe(string databaseName, Common.IListener<DMetadataChanged> listener) => Unsubscribe(databaseName, listener);

        private void Subscribe<T>(string databaseName, Common.IListener<T> listener)
        {
            lock (_listeners)
            {
                // Lower-casing makes "Sales" and "SALES" share one entry. ToLower follows the
                // current culture, and Subscribe, Unsubscribe and Notify all use it the same way.
                var key = (databaseName.ToLower(), typeof(T));
                // The first subscriber for a key creates its list. A listener added twice is
                // stored twice and is notified twice.
                if (!_listeners.TryGetValue(key, out var listeners))
                    _listeners[key] = listeners = new List<object>();
                listeners.Add(listener);
            }
        }

        private void Unsubscribe<T>(string databaseName, Common.IListener<T> listener)
        {
            lock (_listeners)
            {
                // Remove drops one occurrence. An emptied list stays in the dictionary, and an
                // unknown name or listener changes nothing.
                if (_listeners.TryGetValue((databaseName.ToLower(), typeof(T)), out var listeners))
                    listeners.Remove(listener);
            }
        }

        private void Notify<T>(string databaseName, IEnumerable<T> changed)
        {
            List<object> listeners;
            lock (_listeners)
            {
                if (!_listeners.TryGetValue((databaseName.ToLower(), typeof(T)), out listeners))
                    return;
                // The list is copied under the lock so listeners run outside it and may subscribe
                // or unsubscribe during a notification without altering the list being walked.
                listeners = listeners.ToList();
            }
            // The changes are enumerated once, and every listener receives the same list.
            var items = changed.ToList();
            // The foreach casts each stored object back to IListener<T>. This holds because
            // Subscribe<T> stores only such listeners under a key carrying typeof(T).
            foreach (Common.IListener<T> listener in listeners)
                listener.Notify(items);
        }

        #endregion

        // The calls are waited for off the caller's thread, so a caller on the UI thread does not
        // hold the continuations of the transport.
        private static T Wait<T>(Func<Task<T>> call)
        {
            // GetAwaiter().GetResult() rethrows the call's own exception rather than an
            // AggregateException, so callers' catch blocks show the server's message directly.
            return Task.Run(call).GetAwaiter().GetResult();
        }

        private static void Wait(Func<Task> call)
        {
            Task.Run(call).GetAwaiter().GetResult();
        }
    }
}
