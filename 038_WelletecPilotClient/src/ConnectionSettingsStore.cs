using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.Server.Api;

namespace Welletec.Pilot.Client
{
    /// <summary>
    /// The connection settings of the application's settings (IApplicationSettingsProvider, the
    /// ClientApp the containers hand in): each new value is saved at once. The client's settings
    /// hold no sign-on tokens, so they are kept here for the session only.
    /// </summary>
    public class ConnectionSettingsStore : IConnectionSettingsStore
    {
        private readonly IApplicationSettingsProvider _settingsProvider;

        public ConnectionSettingsStore(IApplicationSettingsProvider settingsProvider)
        {
            _settingsProvider = settingsProvider;
        }

        public ConnectionParams ConnectionSettings
        {
            get { return _settingsProvider.Settings.ConnectionSettings; }
            set
            {
                _settingsProvider.Settings.ConnectionSettings = value;
                _settingsProvider.SaveSettings();
            }
        }

        public Tokens Tokens { get; set; }

        public string GetConnectionString()
        {
            return ConnectionCredentials.GetConnectionCredentials(ConnectionSettings).GetConnectionString();
        }
    }
}
