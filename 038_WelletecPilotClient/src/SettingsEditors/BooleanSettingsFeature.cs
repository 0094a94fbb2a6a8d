using System.Windows.Controls;
using Welletec.Pilot.Client.Dialogs.OptionsDialog.CommonSettings.SettingsFeatures;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.Client.SettingsEditors
{
    /// <summary>
    /// An on/off setting, edited by a check box with the given caption; the value is "True" or
    /// "False" (a missing or unreadable value reads as off and is written back as "False").
    /// </summary>
    class BooleanSettingsFeature : SettingsFeature
    {
        private readonly CheckBox _checkBox;
        private ISettingValueProvider _settingValueProvider;

        public BooleanSettingsFeature(string key, string title, string caption) : this(key, title, new CheckBox { Content = caption })
        {
        }

        private BooleanSettingsFeature(string key, string title, CheckBox checkBox) : base(key, title, checkBox)
        {
            _checkBox = checkBox;
            _checkBox.Checked += (s, e) => _settingValueProvider?.SetValue(bool.TrueString);
            _checkBox.Unchecked += (s, e) => _settingValueProvider?.SetValue(bool.FalseString);
        }

        public override void SetValueProvider(ISettingValueProvider settingValueProvider)
        {
            // Detached while the box takes the value, so setting it writes nothing to the old one.
            _settingValueProvider = null;
            var isChecked = bool.TryParse(settingValueProvider?.GetValue(), out var value) && value;
            _checkBox.IsChecked = isChecked;
            _settingValueProvider = settingValueProvider;
            _settingValueProvider?.SetValue(isChecked.ToString());
        }

        public override bool IsValid(string settingsItemValue)
        {
            return bool.TryParse(settingsItemValue, out _);
        }
    }
}
