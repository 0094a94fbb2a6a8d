/*
 * Connects a groupings editor to SettingsFeature. Each value provider that is set is passed on to
 * the editor's view model, which reloads its groupings.
 */
using Welletec.Pilot.Client.Dialogs.OptionsDialog.CommonSettings.SettingsFeatures;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.Client.SettingsEditors.CommonTaskGroupings
{
    /// <summary>
    /// The task groupings setting (common or personal), edited by a CommonTaskGroupingsEditor.
    /// </summary>
    class CommonTaskGroupingsSettingsFeature : SettingsFeature
    {
        private readonly CommonTaskGroupingsEditorViewModel _editorViewModel;

        public CommonTaskGroupingsSettingsFeature(string key, string title, CommonTaskGroupingsEditor editor) : base(key, title, editor)
        {
            // The editor's DataContext must already be a CommonTaskGroupingsEditorViewModel here;
            // otherwise this field is null.
            _editorViewModel = editor.DataContext as CommonTaskGroupingsEditorViewModel;
        }

        public override void SetValueProvider(ISettingValueProvider settingValueProvider)
        {
            _editorViewModel.SetSettingValueProvider(settingValueProvider);
        }
    }
}
