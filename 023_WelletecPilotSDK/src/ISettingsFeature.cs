/*
 * Describes a settings entry with a key, a title and a WPF editor element. SetValueProvider hands
 * it the provider that reads and writes the stored string.
 */
using System.Windows;

namespace Welletec.Pilot.SDK
{
    public interface ISettingsFeature
    {
        string Key { get; }
        string Title { get; }
        FrameworkElement Editor { get; }
        void SetValueProvider(ISettingValueProvider settingValueProvider);
    }
}
