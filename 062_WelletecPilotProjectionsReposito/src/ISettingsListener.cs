/*
 * Receives a setting's key together with its value.
 */
namespace Welletec.Pilot.ProjectionsRepository
{
    public interface ISettingsListener
    {
        void Notify(string key, ISettingValue value);
    }
}
