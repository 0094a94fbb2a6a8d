/*
 * Gets and sets one setting as a string. ISettingsFeature receives an instance through
 * SetValueProvider.
 */
namespace Welletec.Pilot.SDK
{
    public interface ISettingValueProvider
    {
        string GetValue();
        void SetValue(string value);
    }
}
