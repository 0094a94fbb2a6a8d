using Welletec.Pilot.SDK;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.SettingsEditors
{
    /// <summary>
    /// Edits the annotation statuses setting as its stored text (the xml AnnotationStatusHelper reads);
    /// each change is written back to the setting value provider.
    /// </summary>
    internal class AnnotationsStatusesEditorViewModel : PropertyChangedBase
    {
        private ISettingValueProvider _settingValueProvider;
        private string _value;

        public void SetSettingValueProvider(ISettingValueProvider settingValueProvider)
        {
            _settingValueProvider = settingValueProvider;
            _value = settingValueProvider?.GetValue();
            NotifyOfPropertyChange(nameof(Value));
        }

        public string Value
        {
            get { return _value; }
            set
            {
                _value = value;
                _settingValueProvider?.SetValue(value);
                NotifyOfPropertyChange(nameof(Value));
            }
        }
    }
}
