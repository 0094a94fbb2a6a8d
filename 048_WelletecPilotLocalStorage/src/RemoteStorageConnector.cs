using System;
using Welletec.Pilot.Server.Api.Contracts;
using log4net;

namespace Welletec.Pilot.LocalStorage
{
    /// <summary>
    /// Opens the connection through the client's connector and then the database on the server;
    /// the listener hears of the database each time the connection is made, so it can catch up on
    /// what it missed while offline.
    /// </summary>
    class RemoteStorageConnector : IConnector
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(RemoteStorageConnector));

        private readonly IServerApi _serverApi;
        private readonly IConnector _connector;
        private readonly IRemoteConnectionListener _listener;

        public RemoteStorageConnector(IServerApi serverApi, IConnector connector, IRemoteConnectionListener listener)
        {
            _serverApi = serverApi ?? throw new ArgumentNullException(nameof(serverApi));
            _connector = connector ?? throw new ArgumentNullException(nameof(connector));
            _listener = listener ?? throw new ArgumentNullException(nameof(listener));
        }

        public void Connect()
        {
            _connector.Connect();
            // The server's changeset callbacks (RemoteStorage, on the transport's thread) take the
            // same lock, so a changeset made after the server read its last one reaches the
            // listener after the database info, not before it (which would revert it as unknown).
            lock (_listener)
            {
                var info = _serverApi.OpenDatabase();
                Logger.InfoFormat("Database {0} opened", info.DatabaseId);
                _listener.Connected(info, true);
            }
        }

        public void Disconnect()
        {
            _connector.Disconnect();
        }

        public void BreakConnection()
        {
            _connector.BreakConnection();
        }

        public void RestoreConnection()
        {
            _connector.RestoreConnection();
        }
    }
}
