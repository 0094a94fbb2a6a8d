/*
 * Lets an ISettingsFeature stand in where ISettingsFeature2 is required. Key, Title, Editor and
 * SetValueProvider read from or call the wrapped feature on every use.
 */
using System.Windows;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginLoader.ClientHost
{
    public class PluginSettingsFeatureAdapter: ISettingsFeature2
    {
        private readonly ISettingsFeature _feature;

        public PluginSettingsFeatureAdapter(ISettingsFeature settingsFeature)
        {
            _feature = settingsFeature;
        }

        public string Key
        {
            get { return _feature.Key; }
        }

        public string Title
        {
            get { return _feature.Title; }
        }

        public FrameworkElement Editor
        {
            get { return _feature.Editor; }
        }

        public void SetValueProvider(ISettingValueProvider settingValueProvider)
        {
            _feature.SetValueProvider(settingValueProvider);
        }

        /// <summary>
        /// Accepts every value, including null or empty, without consulting the wrapped feature, so
        /// this check never rejects an entry.
        /// </summary>
        public bool IsValid(string settingsItemValue)
        {
            return true;
        }
    }
}
