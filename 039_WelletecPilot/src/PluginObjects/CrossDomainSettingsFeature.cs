/*
 * Wraps an ISettingsFeature in a MarshalByRefObject so that other application domains reach it by
 * reference. Key, Title and SetValueProvider forward directly, while Editor is converted on each
 * read to an INativeHandleContract so the WPF element can cross the boundary.
 */
using System;
using System.AddIn.Contract;
using System.AddIn.Pipeline;
using System.Security.Permissions;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginObjects
{
    internal class CrossDomainSettingsFeature : MarshalByRefObject, ISettingsFeatureCrossDomain
    {
        private readonly ISettingsFeature _settingsFeature;

        public CrossDomainSettingsFeature(ISettingsFeature settingsFeature)
        {
            _settingsFeature = settingsFeature;
        }

        public string Key => _settingsFeature.Key;

        public string Title => _settingsFeature.Title;

        public INativeHandleContract Editor => FrameworkElementAdapters.ViewToContractAdapter(_settingsFeature.Editor);

        public void SetValueProvider(ISettingValueProvider settingValueProvider)
        {
            _settingsFeature.SetValueProvider(settingValueProvider);
        }

        /// <summary>
        /// A null lease keeps this wrapper alive with no lifetime expiry.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
        public override object InitializeLifetimeService()
        {
            return (null);
        }
    }
}
