/*
 * Supplies service settings by handing each request straight to the injected settings reader, with
 * no caching or fallback of its own.
 */
using Welletec.Pilot.BimUtils.SettingsData;

namespace Welletec.Pilot.BimServer.Process.BimSettings
{
    internal class BimSettingsProvider : IBimSettingsProvider
    {
        private readonly ISettingsReader _settingsReader;

        public BimSettingsProvider(ISettingsReader settingsReader)
        {
            _settingsReader = settingsReader;
        }

        public ServiceSettings GetServiceSettings()
        {
            return _settingsReader.ReadServiceSettings();
        }
    }
}
