/*
 * Opens an admin session in one call. Connect builds an HTTP client from the stored settings and
 * registers the administrator for callbacks and this object for connection loss. It then connects,
 * signs in, and blocks until the sign-in completes. The client and ServerAdministrator are stored
 * only after every step succeeds, and Disconnect later takes the client back out.
 */
using System;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.Common.DataProtection;
using Welletec.Pilot.Server.Api;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.MyAdmin
{
    /// <summary>
    /// The admin context: one connection to the server of the connection settings, signed in as
    /// a server administrator, and the server administration over it. Each Connect opens a new
    /// connection with a new ServerAdministrator; a lost connection is reported as Faulted.
    /// </summary>
    public class AdminContextWrapper : IConnector, IConnectionLostListener
    {
        private readonly IConnectionSettingsStore _connectionSettingsStore;
        private HttpPilotClient _client;

        public AdminContextWrapper(IConnectionSettingsStore connectionSettingsStore)
        {
            if (connectionSettingsStore == null)
                throw new ArgumentNullException(nameof(connectionSettingsStore));

            _connectionSettingsStore = connectionSettingsStore;
        }

        public event EventHandler<FaultedEventArgs> Faulted;

        public IServerAdministrator ServerAdministrator { get; private set; }

        public void Connect()
        {
            var settings = _connectionSettingsStore.ConnectionSettings;
            var credentials = ConnectionCredentials.GetConnectionCredentials(settings);
            var client = new HttpPilotClient(credentials.GetConnectionString(), credentials.GetConnectionProxy());
            try
            {
                var administrator = new ServerAdministrator(client.Get<IServerAdminAsyncApi>(), client.Get<IServerAdminApi>(), client.Get<IAuthenticationAsyncApi>());
                client.RegisterCallback(administrator);
                client.RegisterConnectionLostListener(this);
                client.Connect(true);
                // GetResult blocks the calling thread and rethrows the sign-in's own exception;
                // ConfigureAwait(false) keeps the continuation off the caller's synchronization
                // context.
                client.Get<IAuthenticationAsyncApi>()
                    .LoginServerAdministratorAsync(credentials.Username, credentials.Password.ConvertToUnsecureString().EncryptAes())
                    .ConfigureAwait(false).GetAwaiter().GetResult();
                // Set only after sign-in, so a failed Connect leaves the earlier client and
                // administrator in place.
                _client = client;
                ServerAdministrator = administrator;
            }
            catch
            {
                // The new client is disposed on any failure, then the exception is rethrown
                // unchanged.
                client.Dispose();
                throw;
            }
        }

        public void Disconnect()
        {
            var client = _client;
            // Cleared before disconnecting, so a second call finds null and returns at once;
            // ServerAdministrator keeps its last value.
            _client = null;
            if (client == null)
                return;
            client.Disconnect();
            client.Dispose();
        }

        void IConnectionLostListener.ConnectionLost(Exception ex)
        {
            // Only reports the loss; the client stays stored until Disconnect.
            Faulted?.Invoke(this, new FaultedEventArgs(ex));
        }
    }
}
