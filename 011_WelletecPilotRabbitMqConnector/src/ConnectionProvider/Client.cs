/*
 * Exposes connect, disconnect and status operations for one named client, and turns each outcome
 * into a ConnectionStateMessage event that carries the current state and a text. The actual
 * connection work goes to a ClientConnection created once in the constructor, and its string
 * messages are rewrapped through the same handler. Connect either reads saved settings or takes
 * explicit credentials. Only the explicit path writes settings back, and only after a successful
 * start.
 */
using System;
using System.Security;
using System.Threading.Tasks;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.RabbitMqConnector.ConnectionProvider.ConnectionFolder;
using Welletec.Pilot.RabbitMqConnector.ConnectionProvider.Settings;
using Welletec.Pilot.Server.Api;
using ConnectionState = Welletec.Pilot.Common.Connection.ConnectionState;

namespace Welletec.Pilot.RabbitMqConnector.ConnectionProvider
{
    public class Client : IConnectionClient
    {
        private readonly string _serverName;
        private readonly IConnectionSettingsReader _settingsProvider;
        private readonly ClientConnection _clientConnection;
        /// <summary>
        /// Set only by the settings-based Connect; the explicit-credentials overload keeps its
        /// credentials local, so GetConnectionCredentials returns whatever the last settings-based
        /// attempt stored, or null.
        /// </summary>
        private ConnectionCredentials _credentials;

        public event EventHandler<ConnectionStateEventArgs> ConnectionStateMessage;

        public Client(IConnected connected, IServerName serverName, IConnectionSettingsReader settingsProvider)
        {
            _serverName = serverName.Name;
            _settingsProvider = settingsProvider;
            _clientConnection = new ClientConnection(connected, _serverName);
            _clientConnection.ConnectionStateMessage += OnConnectionStateMessage;
        }

        /// <summary>
        /// Returns at once with a message when already online or when Load returns null. Otherwise
        /// the Task&lt;bool&gt; from Start is returned as a plain Task, so callers cannot see
        /// whether the start succeeded.
        /// </summary>
        public Task Connect(int licenseCode)
        {
            if (_clientConnection.GetConnectionState() == ConnectionState.Online)
            {
                OnConnectionStateMessage(this, _serverName + " is already connected to Pilot-Server");
                return Task.CompletedTask;
            }

            var settingsData = _settingsProvider.Load();
            if (settingsData == null)
            {
                OnConnectionStateMessage(this, "The settings file was not found. Please configure the connection to Pilot-Server.");
                return Task.CompletedTask;
            }
            _credentials = ConnectionCredentials.GetConnectionCredentials(settingsData.ConnectionParams);
            return _clientConnection.Start(_credentials, licenseCode, true, _serverName);
        }

        public async Task Connect(string url, string login, SecureString pass, int licenseCode)
        {
            // Stops any running session first, so the new credentials replace the old connection
            // instead of being skipped by the online check inside Start.
            DisconnectCore();

            if (_clientConnection.GetConnectionState() == ConnectionState.Online)
            {
                OnConnectionStateMessage(this, _serverName + " is already connected to Pilot-Server");
                return;
            }

            var credentials = ConnectionCredentials.GetConnectionCredentials(new ConnectionParams
            {
                Password = pass,
                Server = url,
                UserName = login
            });

            // Passes false for the loop flag, unlike the settings-based overload, and saves the
            // parameters only when Start reports true.
            var connected= await _clientConnection.Start(credentials, licenseCode, false, _serverName);
            if (connected)
            {
                ChangeConnectionParams(url, login, pass);
            }
        }

        public ConnectionCredentials GetConnectionCredentials()
        {
            return _credentials;
        }

        public void Disconnect()
        {
            if (_clientConnection.GetConnectionState() == ConnectionState.NotConnected)
            {
                OnConnectionStateMessage(this, _serverName + " is already offline");
                return;
            }

            DisconnectCore();
            OnConnectionStateMessage(this, _serverName + " is offline");
        }

        public ConnectionState GetStatus()
        {
            return _clientConnection.GetConnectionState();
        }

        private void DisconnectCore()
        {
            _clientConnection.Stop();
        }

        private void ChangeConnectionParams(string url, string login, SecureString pass)
        {
            try
            {
                // The nested initializer fills the ServerConnectionParams instance that the
                // ConnectionSettings constructor created; Version stays 0 and the remaining
                // parameters keep their defaults.
                var settings = new ConnectionSettings
                {
                    ConnectionParams = { Server = url, UserName = login, Password = pass }
                };
                _settingsProvider.Save(settings);
            }
            catch (Exception exception)
            {
                // A failed save becomes a message carrying the full exception text instead of
                // propagating to the caller.
                OnConnectionStateMessage(this, exception.ToString());
            }
        }

        private void OnConnectionStateMessage(object sender, string message)
        {
            // The state is read when the message is raised, so a message sent during teardown
            // reports the state at that moment.
            ConnectionStateMessage?.Invoke(sender, new ConnectionStateEventArgs(_clientConnection.GetConnectionState(), message));
        }
        
        public void Dispose()
        {
            _clientConnection?.Dispose();
        }
    }
}
