/*
 * Reads and watches settings by key. Only the personal value can be changed, and only as a plain
 * string.
 */
namespace Welletec.Pilot.ProjectionsRepository
{
    public interface ISettingsProvider
    {
        ISettingValue GetSettingValue(string key);
        void Subscribe(string key, ISettingsListener listener);
        void Unsubscribe(string key, ISettingsListener listener);
        void ChangePersonalSettingValue(string key, string value);
    }
}
