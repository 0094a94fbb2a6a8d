/*
 * Bridges the client's local storage and the server. Request methods call the server API
 * synchronously, turn the returned D-type records into their N-type read-only wrappers and push
 * them to the storage listener. The IServerCallback methods do the same for data the server pushes
 * on its own. Async authentication and external-task calls are blocked on with
 * GetAwaiter().GetResult(), so their exceptions reach the caller unwrapped. Nothing is cached
 * here; the only shared state is the injected APIs and listeners. Errors are split by an exception
 * filter on ReconnectCouldHelp: a failure it marks is never caught, and any other goes to the
 * listener where the method has a way to report it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Transport;
using log4net;

namespace Welletec.Pilot.LocalStorage
{
    /// <summary>
    /// The client's requests to the server and the server's callbacks. Each request calls the
    /// server and hands the answer to the listener; each callback goes to the listener. A request
    /// the server refuses is reported to the listener where it has an error for it; a broken
    /// connection is thrown, so the caller's queue keeps the request until it reconnects.
    /// </summary>
    class RemoteStorage : IRemoteStorage, IServerCallback
    {
        /// <summary>
        /// Written to only when a changeset is refused in SaveChanges.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(RemoteStorage));

        private readonly IServerApi _serverApi;
        private readonly IAuthenticationAsyncApi _authenticationApi;
        private readonly IExternalTasksAsyncApi _externalTasksApi;
        private readonly IRemoteStorageListener _listener;
        private readonly ILicenseInfoListener _licenseInfoListener;

        /// <summary>
        /// The server API, the authentication API and the listener are required and throw
        /// ArgumentNullException when null; the external tasks API and the license info listener
        /// may be null, and LoadLicenseInformation then skips the license listener.
        /// </summary>
        public RemoteStorage(IServerApi serverApi, IAuthenticationAsyncApi authenticationApi, IExternalTasksAsyncApi externalTasksApi,
            IRemoteStorageListener listener, ILicenseInfoListener licenseInfoListener)
        {
            _serverApi = serverApi ?? throw new ArgumentNullException(nameof(serverApi));
            _authenticationApi = authenticationApi ?? throw new ArgumentNullException(nameof(authenticationApi));
            _externalTasksApi = externalTasksApi;
            _listener = listener ?? throw new ArgumentNullException(nameof(listener));
            _licenseInfoListener = licenseInfoListener;
        }

        #region IRemoteStorage

        public void LoadMetadata(long localVersion)
        {
            var metadata = _serverApi.GetMetadata(localVersion);
            // A null answer means there is nothing to report, and the listener is then not called
            // at all.
            if (metadata != null)
                _listener.UpdateMetadata(new NMetadata(metadata));
        }

        /// <summary>
        /// Ids the server did not return are reported as non-existent.
        /// </summary>
        public void LoadObjects(IEnumerable<Guid> ids)
        {
            // The ids are read once into an array, so the enumerable is not run again for the
            // server call and the missing-id check.
            var requested = ids.ToArray();
            // No ids means no server call and no listener call.
            if (requested.Length == 0)
                return;

            // A null answer is treated as an empty one, so every requested id is then reported as
            // non-existent.
            var objects = _serverApi.GetObjects(requested) ?? new List<DObject>();
            if (objects.Count > 0)
                _listener.UpdateObjects(objects.Select(o => (INObject)new NObject(o)).ToList());

            // Example: requested A, B and C, and the server returns A and C; the listener gets A
            // and C as objects and then B as non-existent. Except also drops repeated ids, so an
            // id asked for twice is reported once.
            var missing = requested.Except(objects.Select(o => o.Id)).ToList();
            if (missing.Count > 0)
                _listener.UpdateNonExistentObjects(missing);
        }

        public void LoadHistoryItems(IEnumerable<Guid> ids)
        {
            var items = _serverApi.GetHistoryItems(ids.ToArray());
            // The listener is called even when nothing came back, with an empty list; the history
            // records are cast to the interface, not wrapped.
            _listener.UpdateHistoryItems((items ?? Enumerable.Empty<DHistoryItem>()).Cast<INHistoryItem>().ToList());
        }

        public void LoadChangesets(long first, long last)
        {
            var changesets = _serverApi.GetChangesets(first, last);
            // As with history items, a null answer still reaches the listener as an empty list.
            _listener.AddChangesets((changesets ?? new List<DChangeset>()).Select(c => (INChangeset)new NChangeset(c)).ToList());
        }

        public void SaveChanges(INChangesetData changesetData)
        {
            try
            {
                // On success the listener gets the changeset the server stored; the same
                // SaveCompleted and ErrorOccurred calls also arrive through
                // NotifyChangeAsyncCompleted and NotifyChangeAsyncError.
                var changeset = _serverApi.Change(changesetData.Dto);
                _listener.SaveCompleted(new NChangeset(changeset));
            }
            catch (Exception e) when (!e.ReconnectCouldHelp())
            {
                // Only an error that ReconnectCouldHelp rejects gets here; it is logged and
                // reported under the changeset identity, so the listener can match it to the
                // pending save.
                Logger.Error($"Changeset {changesetData.Identity} refused", e);
                _listener.ErrorOccurred(changesetData.Identity, e);
            }
        }

        public void LoadPeople()
        {
            _listener.UpdatePeople(_serverApi.LoadPeople().Select(p => (INPerson)new NPerson(p)).ToList());
        }

        /// <summary>
        /// Asks only for the people changed after lastKnownChange; the parameterless overload loads
        /// them all.
        /// </summary>
        public void LoadPeople(long lastKnownChange)
        {
            _listener.UpdatePeople(_serverApi.LoadPeople(lastKnownChange).Select(p => (INPerson)new NPerson(p)).ToList());
        }

        public void LoadOrganisationUnits()
        {
            _listener.UpdateOrganisationUnits(_serverApi.LoadOrganisationUnits().Select(u => (INOrganisationUnit)new NOrganisationUnit(u)).ToList());
        }

        public void LoadOrganisationUnits(long lastKnownChange)
        {
            _listener.UpdateOrganisationUnits(_serverApi.LoadOrganisationUnits(lastKnownChange).Select(u => (INOrganisationUnit)new NOrganisationUnit(u)).ToList());
        }

        public void AddSearch(DSearchDefinition searchDefinition)
        {
            _serverApi.AddSearch(searchDefinition);
        }

        public void RemoveSearch(Guid searchDefinitionId)
        {
            _serverApi.RemoveSearch(searchDefinitionId);
        }

        public void LoadLicenseInformation()
        {
            // Every failure propagates from here; only the overload with a listener reports
            // refusals.
            var license = _authenticationApi.GetConsumedLicenseInformationAsync().GetAwaiter().GetResult();
            _licenseInfoListener?.OnLicenseInfoReceived(license);
        }

        /// <summary>
        /// The productId is not sent to the server; it is only passed back to the listener with the
        /// license information.
        /// </summary>
        public void LoadLicenseInformation(int productId, IRemoteLicenseListener listener)
        {
            try
            {
                var license = _authenticationApi.GetConsumedLicenseInformationAsync().GetAwaiter().GetResult();
                listener.OnLicenseInfoReceived(license, productId);
            }
            catch (Exception e) when (!e.ReconnectCouldHelp())
            {
                listener.OnError(e);
            }
        }

        /// <summary>
        /// The server decides; a refusal goes to the listener as an error.
        /// </summary>
        public void ConsumeLicense(int productId, IRemoteLicenseListener listener)
        {
            try
            {
                _authenticationApi.ConsumeLicenseAsync(productId).GetAwaiter().GetResult();
                // OnSuccess is called only after the consume call completes without throwing.
                listener.OnSuccess(true);
            }
            catch (Exception e) when (!e.ReconnectCouldHelp())
            {
                listener.OnError(e);
            }
        }

        /// <summary>
        /// There is no listener here: any failure, a refusal included, propagates to the caller.
        /// </summary>
        public void ReleaseLicense(int productId)
        {
            _authenticationApi.ReleaseLicenseAsync(productId).GetAwaiter().GetResult();
        }

        /// <summary>
        /// The requestId is handed back with the answer so the listener can match it to its
        /// request; settings pushed by the server use an empty id instead.
        /// </summary>
        public void LoadCommonSettings(Guid requestId)
        {
            _listener.UpdateSettings(requestId, new NSettings(_serverApi.GetCommonSettings()));
        }

        public void LoadPersonalSettings(Guid requestId)
        {
            _listener.UpdateSettings(requestId, new NSettings(_serverApi.GetPersonalSettings()));
        }

        public void ChangeSettings(INSettingsChange change)
        {
            _serverApi.ChangeSettings(change.Dto);
            // Completion is reported only after the server call returns; a failure propagates and
            // the listener is not told.
            _listener.SettingsSaveCompleted(change.Identity);
        }

        public void UpdatePerson(DPersonUpdateInfo updateInfo)
        {
            _serverApi.UpdatePerson(updateInfo);
        }

        public void UpdateOrganisationUnit(DOrganisationUnitUpdateInfo updateInfo)
        {
            _serverApi.UpdateOrganisationUnit(updateInfo);
        }

        /// <summary>
        /// The result comes back through NotifyCommandResult; a refused call is the command's error.
        /// </summary>
        public void InvokeServerCommand(string commandName, Guid requestId, byte[] data)
        {
            try
            {
                _serverApi.InvokeCommand(commandName, requestId, data);
            }
            catch (Exception e) when (!e.ReconnectCouldHelp())
            {
                _listener.UpdateCommandError(requestId, e);
            }
        }

        public void SendCustomNotification(string name, byte[] data)
        {
            _serverApi.SendCustomNotification(name, data);
        }

        public void SubscribeCustomNotifications(string name)
        {
            _serverApi.SubscribeCustomNotification(name);
        }

        public void UnsubscribeCustomNotifications(string name)
        {
            _serverApi.UnsubscribeCustomNotification(name);
        }

        /// <summary>
        /// Blocks until the server call completes; it needs the external tasks API to have been
        /// given to the constructor.
        /// </summary>
        public void CreateExternalTask(INExternalTask task)
        {
            _externalTasksApi.CreateExternalTaskAsync(task.Dto).GetAwaiter().GetResult();
        }

        public void CancelTask(Guid id)
        {
            _externalTasksApi.CancelTaskAsync(id).GetAwaiter().GetResult();
        }

        #endregion

        #region IServerCallback

        public void NotifyChangeset(DChangeset changeset)
        {
            // Waits for a connect in progress (RemoteStorageConnector holds the listener).
            lock (_listener)
                _listener.AddChangesets(new INChangeset[] { new NChangeset(changeset) });
        }

        public void NotifyOrganisationUnitChangeset(OrganisationUnitChangeset changeset)
        {
            var changed = changeset.Changed.Select(u => (INOrganisationUnit)new NOrganisationUnit(u)).ToList();
            if (changed.Count > 0)
                _listener.UpdateOrganisationUnits(changed);
            // The last change id is reported even when no unit changed, so the listener learns the
            // latest id even from an empty changeset.
            _listener.NotifyOrganisationUnitChanged(changeset.LastChangeId);
        }

        public void NotifyPersonChangeset(PersonChangeset changeset)
        {
            var changed = changeset.Changed.Select(p => (INPerson)new NPerson(p)).ToList();
            if (changed.Count > 0)
                _listener.UpdatePeople(changed);
            // Same order as for organisation units: the changed people first, then the last change
            // id, even when no one changed.
            _listener.NotifyPersonChanged(changeset.LastChangeId);
        }

        /// <summary>
        /// The callback names only the new version; the metadata itself is read from the server.
        /// </summary>
        public void NotifyDMetadataChangeset(DMetadataChangeset changeset)
        {
            // Example: a changeset announcing version 10 calls LoadMetadata(9), the same call a
            // client at local version 9 would make.
            LoadMetadata(changeset.Version - 1);
        }

        public void NotifySearchResult(DSearchResult searchResult)
        {
            // Only the search definition id, the found ids and the total are copied; NSearchResult
            // turns a null found list into an empty one.
            _listener.UpdateSearchResult(NSearchResult.Create(searchResult.SearchDefinitionId, searchResult.Found, searchResult.TotalResults));
        }

        public void NotifyGeometrySearchResult(DGeometrySearchResult searchResult)
        {
            _listener.UpdateGeometrySearchResult(new NGeometrySearchResult(searchResult));
        }

        public void NotifyDNotificationChangeset(DNotificationChangeset changeset)
        {
            // A null Changed list still reaches the listener, as an empty list.
            _listener.UpdateNotifications((changeset.Changed ?? Enumerable.Empty<DNotification>()).Select(n => (INNotification)new NNotification(n)).ToList());
        }

        public void NotifyCommandResult(Guid requestId, byte[] data, ServerCommandResult result)
        {
            _listener.UpdateCommandResult(requestId, data, result);
        }

        public void NotifyChangeAsyncCompleted(DChangeset changeset)
        {
            _listener.SaveCompleted(new NChangeset(changeset));
        }

        public void NotifyChangeAsyncError(Guid identity, ProtoExceptionInfo exception)
        {
            // The serialized exception info from the server is turned back into an exception
            // before it reaches the listener, the same form the refusal path of SaveChanges uses.
            _listener.ErrorOccurred(identity, ProtoExceptionInfo.Deserialize(exception));
        }

        public void NotifyCustomNotification(string name, byte[] data)
        {
            _listener.NotifyCustomNotification(name, data);
        }

        public void NotifyAccessChangeset(Guid objectId)
        {
            _listener.UpdateAccessChange(objectId);
        }

        /// <summary>
        /// The callback names only the changed key; the personal settings of that key are read
        /// from the server and given to the listener as an unrequested answer (empty request id).
        /// </summary>
        public void NotifySettingsChangeset(string settingKey)
        {
            _listener.UpdateSettings(Guid.Empty, new NSettings(_serverApi.GetPersonalSettings(settingKey)));
        }

        #endregion
    }
}
