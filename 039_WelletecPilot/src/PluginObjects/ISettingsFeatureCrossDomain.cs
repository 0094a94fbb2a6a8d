/*
 * Describes a settings feature for cross-domain use, exposing its editor as an
 * INativeHandleContract instead of a WPF element.
 */
using System.AddIn.Contract;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginObjects
{
    public interface ISettingsFeatureCrossDomain 
    {
        string Key { get; }

        string Title { get; }

        INativeHandleContract Editor { get; }

        void SetValueProvider(ISettingValueProvider settingValueProvider);
    }
}
