/*
 * Adapts an IServerCallback to IClosableServerCallback by pairing it with an ISessionCallback.
 * Notification methods pass their arguments unchanged to the server callback, and the Closed event
 * is taken from the session callback.
 */
using System;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Server.Transport;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.Server
{
    internal class ClosableServerCallback : IClosableServerCallback
    {
        /// <summary>
        /// Target of the forwarded Notify calls, stored exactly as the constructor receives it.
        /// </summary>
        private readonly IServerCallback _serverCallback;
        /// <summary>
        /// Used only for its Closed event, and no notifications are sent to it.
        /// </summary>
        private readonly ISessionCallback _sessionCallback;

        public ClosableServerCallback(IServerCallback serverCallback, ISessionCallback sessionCallback)
        {
            _serverCallback = serverCallback;
            _sessionCallback = sessionCallback;
        }

        /// <summary>
        /// Handlers are attached to and removed from the session callback's event directly. This
        /// class keeps no handler list, and the session decides when Closed is raised and with
        /// which sender.
        /// </summary>
        public event EventHandler Closed
        {
            add => _sessionCallback.Closed += value;
            remove => _sessionCallback.Closed -= value;
        }

        public void NotifyChangeset(DChangeset changeset)
        {
            _serverCallback.NotifyChangeset(changeset);
        }

        public void NotifyOrganisationUnitChangeset(OrganisationUnitChangeset changeset)
        {
            _serverCallback.NotifyOrganisationUnitChangeset(changeset);
        }

        public void NotifyPersonChangeset(PersonChangeset changeset)
        {
            _serverCallback.NotifyPersonChangeset(changeset);
        }

        public void NotifyDMetadataChangeset(DMetadataChangeset changeset)
        {
            _serverCallback.NotifyDMetadataChangeset(changeset);
        }

        public void NotifySearchResult(DSearchResult searchResult)
        {
            _serverCallback.NotifySearchResult(searchResult);
        }

        public void NotifyGeometrySearchResult(DGeometrySearchResult searchResult)
        {
            _serverCallback.NotifyGeometrySearchResult(searchResult);
        }

        public void NotifyDNotificationChangeset(DNotificationChangeset changeset)
        {
            _serverCallback.NotifyDNotificationChangeset(changeset);
        }

        /// <summary>
        /// Arguments, including the byte payload, are passed through as the same references, and
        /// this class neither copies nor inspects them.
        /// </summary>
        public void NotifyCommandResult(Guid requestId, byte[] data, ServerCommandResult result)
        {
            _serverCallback.NotifyCommandResult(requestId, data, result);
        }

        public void NotifyChangeAsyncCompleted(DChangeset changeset)
        {
            _serverCallback.NotifyChangeAsyncCompleted(changeset);
        }

        public void NotifyChangeAsyncError(Guid identity, ProtoExceptionInfo exception)
        {
            _serverCallback.NotifyChangeAsyncError(identity, exception);
        }

        public void NotifyCustomNotification(string name, byte[] data)
        {
            _serverCallback.NotifyCustomNotification(name, data);
        }

        public void NotifyAccessChangeset(Guid objectId)
        {
        }

        public void NotifySettingsChangeset(string settingKey)
        {
            _serverCallback.NotifySettingsChangeset(settingKey);
        }
    }
}
