using System;
using log4net;
using Welletec.Pilot.BimConverters.Core.ServerOperations;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.Server.Api;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.BimServer.Process.Remote
{
    /// <summary>
    /// The BIM server's session on the Pilot server, over the client's own connection (048
    /// ClientApi on 035 HttpPilotClient): it signs in to the database of the credentials under the
    /// BIM server's licence type, hands the server api, file archive and external tasks to the
    /// processing, passes the server's callbacks on to the data source, and tells the connection
    /// listener when the session begins and ends.
    /// </summary>
    internal class RemoteSource : ClientApi, IConnectionService, IServerCallback
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(RemoteSource));

        private readonly HttpPilotClient _client;
        private readonly IConnectionListener _connectionListener;
        private IRemoteApiListener _remoteApiListener;
        private volatile bool _isConnected;

        public RemoteSource(HttpPilotClient client, ConnectionCredentials credentials, IConnectionListener connectionListener)
            : base(client, credentials, null, Constants.LICENSE_CODE, null)
        {
            _client = client;
            _connectionListener = connectionListener;
            RegisterServerCallback(this);
            RegisterConnectionLostListener(this);
        }

        public bool IsConnected => _isConnected;

        /// <summary>
        /// Signs in and opens the database; the listener gets the database on success. A refused
        /// sign-in or an unreachable server throws to the caller.
        /// </summary>
        public void StartUpConnect()
        {
            Connect();
            var dbInfo = OpenDatabase();
            _isConnected = true;
            _connectionListener.Connected(dbInfo);
        }

        public void ForceOffline(Exception exception = null)
        {
            if (!_isConnected && exception == null)
                return;
            _isConnected = false;
            try
            {
                Disconnect();
            }
            catch (Exception e)
            {
                Logger.Info("Disconnect: " + e.Message);
            }
            _connectionListener.Disconnected(exception);
        }

        public void ConnectionLost(Exception ex = null)
        {
            _isConnected = false;
            _connectionListener.Disconnected(ex ?? new TransportException("Connection to Pilot-Server is lost"));
        }

        public void SetRemoteApiListener(IRemoteApiListener listener)
        {
            _remoteApiListener = listener;
        }

        /// <summary>
        /// Each journal change goes to the server as the custom notification "IBimOperationsCallback",
        /// the call marshalled as the subscribers' proxies read it.
        /// </summary>
        public IBimOperationsCallback GetOperationsCallbackApi()
        {
            return CallUtility.CreateCallProxy<IBimOperationsCallback>(data => SendCustomNotification(nameof(IBimOperationsCallback), data));
        }

        /// <summary>
        /// The handlers registered there are served as the server's commands of this BIM server.
        /// </summary>
        public IRemoteCommandsApi GetRemoteCommandsApi()
        {
            var commandsApi = new RemoteCommandsApi(_client.Get<IServerCommandApi>(), BimConverters.Core.Constants.BimServerName);
            _client.RegisterCallback(commandsApi);
            return commandsApi;
        }

        #region IServerCallback

        public void NotifyChangeset(DChangeset changeset) => _remoteApiListener?.NotifyChangeSet(changeset);

        public void NotifyDMetadataChangeset(DMetadataChangeset changeset) => _remoteApiListener?.NotifyMetadataChanged(changeset.Version);

        public void NotifyChangeAsyncCompleted(DChangeset changeset) => _remoteApiListener?.NotifyChangeAsyncCompleted(changeset);

        public void NotifyChangeAsyncError(Guid identity, ProtoExceptionInfo exception) => _remoteApiListener?.NotifyChangeAsyncError(identity, exception);

        public void NotifyOrganisationUnitChangeset(OrganisationUnitChangeset changeset) { }

        public void NotifyPersonChangeset(PersonChangeset changeset) { }

        public void NotifySearchResult(DSearchResult searchResult) { }

        public void NotifyGeometrySearchResult(DGeometrySearchResult searchResult) { }

        public void NotifyDNotificationChangeset(DNotificationChangeset changeset) { }

        public void NotifyCommandResult(Guid requestId, byte[] data, ServerCommandResult result) { }

        public void NotifyCustomNotification(string name, byte[] data) { }

        public void NotifyAccessChangeset(Guid objectId) { }

        public void NotifySettingsChangeset(string settingKey) { }

        #endregion
    }
}
