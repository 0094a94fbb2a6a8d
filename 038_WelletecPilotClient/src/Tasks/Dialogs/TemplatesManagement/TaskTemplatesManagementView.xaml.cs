/*
 * Remembers the size and placement of the window that hosts the template management view. On
 * Loaded it finds the owner window, restores saved settings and applies them. On Unloaded it reads
 * the window state back and saves it.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Tasks.Dialogs.TemplatesManagement
{
    /// <summary>
    /// Логика взаимодействия для TaskTemplatesManagementView.xaml
    /// </summary>
    public partial class TaskTemplatesManagementView : ISupportSettingsSerialization
    {
        private System.Windows.Window _ownerWindow;

        public TaskTemplatesManagementView()
        {
            InitializeComponent();
            Loaded += ViewLoaded;
            Unloaded += ViewUnloaded;
        }

        [SerializableSetting(Version = 2)]
        public WindowStateS SavedState { get; set; }

        public string UniqueName
        {
            get { return "TaskTemplatesManagementView"; }
        }

        /// <summary>
        /// Supplies no defaults and leaves the dictionary as it was given.
        /// </summary>
        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
        }

        private void ViewLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            _ownerWindow = LayoutHelper.FindParent<System.Windows.Window>(this);
            // Restore fills SavedState, so it must run before ApplyToWindow reads it.
            SettingsSerializer.Current.Restore(this);

            WindowStateS.ApplyToWindow(_ownerWindow, SavedState);

            Focus();
        }

        private void ViewUnloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            SaveWindowState();
        }

        private void SaveWindowState()
        {
            // If no parent window was found on load there is no state to read, so nothing is
            // saved.
            if (_ownerWindow == null)
                return;

            SavedState = WindowStateS.GetWindowState(_ownerWindow);
            SettingsSerializer.Current.Save(this);
        }
    }
}
