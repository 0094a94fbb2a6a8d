namespace Welletec.Pilot.Client.SettingsEditors
{
    /// <summary>
    /// The filters editor of the settings dialogs (tasks, remarks, document observer); its
    /// DataContext is a CommonTaskFiltersEditorViewModel.
    /// </summary>
    public partial class CommonTaskFiltersEditor
    {
        public CommonTaskFiltersEditor()
        {
            InitializeComponent();
        }

        public void SaveSettings()
        {
            (DataContext as CommonTaskFiltersEditorViewModel)?.SaveSettings();
        }
    }
}
