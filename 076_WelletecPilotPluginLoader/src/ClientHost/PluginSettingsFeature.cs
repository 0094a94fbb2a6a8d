/*
 * Adapts a settings feature reached through a cross-domain contract to the SDK's ISettingsFeature,
 * so client code works with plain SDK and WPF types. Key and Title pass straight through, the
 * editor contract becomes a WPF element, and the SDK value provider is wrapped before being handed
 * across.
 */
using System.AddIn.Pipeline;
using System.Windows;
using Welletec.Pilot.PluginObjects;

namespace Welletec.Pilot.PluginLoader.ClientHost
{
    internal class PluginSettingsFeature : Welletec.Pilot.SDK.ISettingsFeature
    {
        private readonly ISettingsFeatureCrossDomain _settingsFeatureCrossDomain;

        public PluginSettingsFeature(ISettingsFeatureCrossDomain settingsFeatureCrossDomain)
        {
            _settingsFeatureCrossDomain = settingsFeatureCrossDomain;
        }

        public string Key => _settingsFeatureCrossDomain.Key;

        public string Title => _settingsFeatureCrossDomain.Title;

        /// <summary>
        /// The System.AddIn adapter turns the editor contract into a FrameworkElement that WPF can
        /// host here.
        /// </summary>
        public FrameworkElement Editor => FrameworkElementAdapters.ContractToViewAdapter(_settingsFeatureCrossDomain.Editor);

        public void SetValueProvider(Welletec.Pilot.SDK.ISettingValueProvider settingValueProvider)
        {
            // The SDK provider is wrapped so the cross-domain side receives its own
            // PluginSettingValueProvider type.
            var settingValueProviderCrossDomain = new PluginSettingValueProvider(settingValueProvider);
            _settingsFeatureCrossDomain.SetValueProvider(settingValueProviderCrossDomain);
        }

        public void Validate(string settingsItemValue)
        {
        }
    }
}
