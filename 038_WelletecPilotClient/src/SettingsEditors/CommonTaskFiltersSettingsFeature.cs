using Welletec.Pilot.Client.Dialogs.OptionsDialog.CommonSettings.SettingsFeatures;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.Client.SettingsEditors
{
    /// <summary>
    /// A filters setting (tasks, remarks or document observer; common or personal), edited by a CommonTaskFiltersEditor.
    /// </summary>
    public class CommonTaskFiltersSettingsFeature : SettingsFeature
    {
        private readonly CommonTaskFiltersEditorViewModel _editorViewModel;

        public CommonTaskFiltersSettingsFeature(string key, string title, CommonTaskFiltersEditor editor) : base(key, title, editor)
        {
            _editorViewModel = editor.DataContext as CommonTaskFiltersEditorViewModel;
        }

        public override void SetValueProvider(ISettingValueProvider settingValueProvider)
        {
            _editorViewModel.SetSettingValueProvider(settingValueProvider);
        }
    }
}
