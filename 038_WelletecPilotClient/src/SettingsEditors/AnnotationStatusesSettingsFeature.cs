/*
 * Settings feature for annotation statuses that hands the setting value provider on to its
 * editor's view model.
 */
using Welletec.Pilot.Client.Dialogs.OptionsDialog.CommonSettings.SettingsFeatures;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.Client.SettingsEditors
{
    class AnnotationStatusesSettingsFeature : SettingsFeature
    {
        private readonly AnnotationsStatusesEditorViewModel _editorViewModel;

        public AnnotationStatusesSettingsFeature(string key, string title, AnnotationStatusesEditor editor) : base(key, title, editor)
        {
            // The view model is captured once, here, so SetValueProvider needs the editor's
            // DataContext to already be an AnnotationsStatusesEditorViewModel at construction.
            _editorViewModel = editor.DataContext as AnnotationsStatusesEditorViewModel;
        }

        public override void SetValueProvider(ISettingValueProvider settingValueProvider)
        {
            _editorViewModel.SetSettingValueProvider(settingValueProvider);
        }
    }
}
