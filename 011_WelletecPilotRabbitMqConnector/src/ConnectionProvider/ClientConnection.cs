/*
 * Owns one HTTP client and connection pair, rebuilding both on each start and releasing them on
 * stop, disconnect or disposal. As the connection listener it receives the connected, disconnected
 * and faulted callbacks. It forwards each outcome as a text message and reports failures to the
 * injected IConnected handler. A null connection field is what marks the offline state.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.RabbitMqConnector.ConnectionProvider.ConnectionFolder;
using Welletec.Pilot.RabbitMqConnector.ConnectionProvider.Remote;
using Welletec.Pilot.Server.Api;

namespace Welletec.Pilot.RabbitMqConnector.ConnectionProvider
{
    internal class ClientConnection : IClientConnection, IConnectionListener
    {
        private readonly IConnected _connected;
        private readonly string _serverName;

        private ConnectionCredentials _credentials;
        private HttpPilotClient _client;
        private Connection _connection;

        public event EventHandler<string> ConnectionStateMessage;

        public ClientConnection(IConnected connected, string serverName)
        {
            _connected = connected;
            _serverName = serverName;
        }

        public ConnectionState GetConnectionState()
        {
            if (_connection == null)
                return ConnectionState.NotConnected;

            // Online needs both an existing connection and its IsConnected flag; after disposal
            // this reports NotConnected.
            return !_connection.IsConnected ? ConnectionState.NotConnected : ConnectionState.Online;
        }

        public async Task<bool> Start(ConnectionCredentials credentials, int licenseCode, bool useConnectionLoop, string identityName)
        {
            // An existing live session wins: the new credentials are ignored and true is returned.
            if (GetConnectionState() == ConnectionState.Online)
                return true;

            // Releases any connection and client left from an earlier attempt before the fields
            // are replaced.
            Dispose();
            _credentials = credentials;
            _client = new HttpPilotClient(_credentials.GetConnectionString(), _credentials.GetConnectionProxy(), false);
            _connection = new Connection(_client, credentials, this);

            return await _connection.Connect(licenseCode, useConnectionLoop, identityName);
        }

        public void Stop()
        {
            if (GetConnectionState() != ConnectionState.Online)
                return;
            _connection.Disconnect();
            Dispose();
        }

        public async Task ConnectedAsync()
        {
            try
            {
                // Runs after the connection reports success; if the handler throws, the error goes
                // to IConnected and the connection is forced offline.
                var remoteApi = new RemoteApi(_client, _serverName);
                await _connected.OnConnectedAsync(remoteApi, _credentials);
                ConnectionStateMessage?.Invoke(this, "Success connection to database: " + _credentials.GetConnectionString() + "/" + _credentials.DatabaseName);
            }
            catch (Exception e)
            {
                ConnectionStateMessage?.Invoke(this, e.Message);
                await _connected.OnErrorAsync(_credentials, e.Message);
                _connection.ForceOffline();
            }
        }

        public void Disconnected(Exception exception)
        {
            // Clears both fields so later state checks report NotConnected; a null exception
            // produces no message.
            Dispose();
            if (exception != null)
            {
                ConnectionStateMessage?.Invoke(this, exception.Message);
            }
        }

        public async Task Faulted(Exception ex)
        {
            // Unlike Disconnected, this leaves the connection and client in place.
            ConnectionStateMessage?.Invoke(this, ex.Message);
            await _connected.OnErrorAsync(_credentials, ex.Message);
        }

        /// <summary>
        /// Can run repeatedly: each field is forced offline or disposed and then nulled, so a
        /// second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (_connection != null)
            {
                _connection.ForceOffline();
                _connection = null;
            }

            if (_client != null)
            {
                _client?.Dispose();
                _client = null;
            }
        }
    }
}
