namespace Welletec.Pilot.Client.SettingsEditors.CommonTaskGroupings
{
    /// <summary>
    /// The task groupings editor of the settings dialogs; its DataContext is a
    /// CommonTaskGroupingsEditorViewModel.
    /// </summary>
    public partial class CommonTaskGroupingsEditor
    {
        public CommonTaskGroupingsEditor()
        {
            InitializeComponent();
        }

        public void SaveSettings()
        {
            (DataContext as CommonTaskGroupingsEditorViewModel)?.SaveSettings();
        }
    }
}
