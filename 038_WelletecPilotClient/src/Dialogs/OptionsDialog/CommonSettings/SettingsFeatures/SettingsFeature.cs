/*
 * Basic settings feature holding a key, title and optional editor that are fixed at construction.
 * By default it ignores the value provider and accepts every value; subclasses override these two
 * virtual methods to add behaviour.
 */
using System.Windows;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.Client.Dialogs.OptionsDialog.CommonSettings.SettingsFeatures
{
    public class SettingsFeature : ISettingsFeature2
    {
        public SettingsFeature(string key, string title, FrameworkElement editor)
        {
            Key = key;
            Title = title;
            Editor = editor;
        }

        public string Key { get; }

        public string Title { get; }

        public FrameworkElement Editor { get; }

        public virtual void SetValueProvider(ISettingValueProvider settingValueProvider)
        {
        }

        public virtual bool IsValid(string settingsItemValue)
        {
            return true;
        }
    }
}
