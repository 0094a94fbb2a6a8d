/*
 * Reads setting values by key, subscribes and unsubscribes listeners per key, and writes only the
 * personal part of a value.
 */
namespace Welletec.Pilot.ClientCore
{
    public interface ISettingsProvider
    {
        ISettingValue GetSettingValue(string key);
        void Subscribe(string key, ISettingsListener listener);
        void Unsubscribe(string key, ISettingsListener listener);

        void ChangePersonalSettingValue(string key, string value);
    }
}
