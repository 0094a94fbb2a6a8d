/*
 * Keeps connection parameters and tokens inside the application settings, saving after each
 * assignment, and builds a connection string from the stored parameters.
 */
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.Server.Api;

namespace Welletec.Pilot.ThreeDStorageLinux.Dialogs
{
    public class ConnectionSettingsStore : IConnectionSettingsStore
    {
        private readonly IApplicationSettingsProvider _settingsProvider;

        public ConnectionSettingsStore(IApplicationSettingsProvider settingsProvider)
        {
            _settingsProvider = settingsProvider;
        }
        public ConnectionParams ConnectionSettings
        {
            get => _settingsProvider.Settings.ConnectionSettings;
            set
            {
                _settingsProvider.Settings.ConnectionSettings = value;
                // SaveSettings runs on every assignment, so each new value is persisted at once
                // rather than held until some later save.
                _settingsProvider.SaveSettings();
            }
        }

        public Tokens Tokens
        {
            get => _settingsProvider.Settings.Tokens;
            set
            {
                _settingsProvider.Settings.Tokens = value;
                _settingsProvider.SaveSettings();
            }
        }

        /// <summary>
        /// Reads ConnectionSettings afresh on each call, so the string always follows the latest
        /// assigned parameters.
        /// </summary>
        public string GetConnectionString() => ConnectionCredentials
            .GetConnectionCredentials(ConnectionSettings)
            .GetConnectionString();
    }
}
