/*
 * Supplies a ServiceSettings instance on request.
 */
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.BimUtils.SettingsData
{
    public interface IBimSettingsProvider
    {
        ServiceSettings GetServiceSettings();
    }
}
