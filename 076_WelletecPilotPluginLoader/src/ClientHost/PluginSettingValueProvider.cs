/*
 * Passes GetValue and SetValue straight through to the wrapped ISettingValueProvider, with no
 * caching, checks or conversion of the string.
 */
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginLoader.ClientHost
{
    public class PluginSettingValueProvider : ISettingValueProvider
    {
        /// <summary>
        /// The provider is not null-checked, so a null provider fails on the first GetValue or
        /// SetValue.
        /// </summary>
        private readonly ISettingValueProvider _settingValueProvider;

        public PluginSettingValueProvider(ISettingValueProvider settingValueProvider)
        {
            _settingValueProvider = settingValueProvider;
        }

        public string GetValue()
        {
            return _settingValueProvider.GetValue();
        }

        public void SetValue(string value)
        {
            _settingValueProvider.SetValue(value);
        }
    }
}
