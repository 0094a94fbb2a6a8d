/*
 * Callback that receives a settings key together with its ISettingValue.
 */
namespace Welletec.Pilot.ClientCore
{
    public interface ISettingsListener
    {
        void Notify(string key, ISettingValue value);
    }
}
