/*
 * Loads and saves the whole service settings object as one unit.
 */
using Welletec.Pilot.BimUtils.SettingsData;

namespace Welletec.Pilot.BimServer.Process.BimSettings
{
    public interface IServiceSettingsProvider
    {
        ServiceSettings GetSettings();
        void SaveSettings(ServiceSettings settings);
    }
}
