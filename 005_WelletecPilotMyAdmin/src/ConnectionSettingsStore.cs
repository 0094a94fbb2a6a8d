using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.Server.Api;

namespace Welletec.Pilot.MyAdmin
{
    /// <summary>
    /// The connection settings MyAdmin was started with: the server address and the server
    /// administrator's login and password, kept for the run.
    /// </summary>
    public class ConnectionSettingsStore : IConnectionSettingsStore
    {
        public ConnectionSettingsStore(ConnectionParams connectionSettings)
        {
            ConnectionSettings = connectionSettings;
            Tokens = Tokens.Empty;
        }

        public ConnectionParams ConnectionSettings { get; set; }

        public Tokens Tokens { get; set; }

        public string GetConnectionString() => ConnectionCredentials
            .GetConnectionCredentials(ConnectionSettings)
            .GetConnectionString();
    }
}
