using System;
using Welletec.Pilot.Client;
using Welletec.Pilot.Common;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginLoader.ClientHost
{
    /// <summary>
    /// What extensions learn of the client: a mobile client is a tablet, any other the desktop;
    /// the auto-import folder is the application settings' own.
    /// </summary>
    public class PluginClientInfo : IClientInfo
    {
        private readonly ClientFeatures _clientFeatures;
        private readonly IApplicationSettingsProvider _applicationSettingsProvider;

        public PluginClientInfo(ClientFeatures clientFeatures, IApplicationSettingsProvider applicationSettingsProvider, Uri connectionString)
        {
            _clientFeatures = clientFeatures;
            _applicationSettingsProvider = applicationSettingsProvider;
            ConnectionString = connectionString;
        }

        public ClientType GetClientType()
        {
            return _clientFeatures.HasFlag(ClientFeatures.Mobile) ? ClientType.Tablet : ClientType.Desktop;
        }

        public string AutoimportDirectory
        {
            get { return _applicationSettingsProvider.Settings.AutoimportDirectory; }
            set { _applicationSettingsProvider.Settings.AutoimportDirectory = value; }
        }

        public Uri ConnectionString { get; }
    }
}
