/*
 * A settings feature that only holds the key, title and editor element passed in by the caller. It
 * ignores any value provider it is given and puts no limit on values.
 */
using Welletec.Pilot.SDK;
using System.Windows;

namespace Welletec.Pilot.Client.SettingsEditors
{
    class AdvancedSignatureSettings : ISettingsFeature2
    {
        public AdvancedSignatureSettings(string key, string title, FrameworkElement editor)
        {
            Key = key;
            Title = title;
            Editor = editor;
        }

        public string Key { get; }

        public string Title { get; }
        public FrameworkElement Editor { get; }
        public void SetValueProvider(ISettingValueProvider settingValueProvider)
        {
        }

        /// <summary>
        /// Every value passes, including null or an empty string, so this editor's content is never
        /// rejected here.
        /// </summary>
        public bool IsValid(string settingsItemValue)
        {
            return true;
        }
    }
}
