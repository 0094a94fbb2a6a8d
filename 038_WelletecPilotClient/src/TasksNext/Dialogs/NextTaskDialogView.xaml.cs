/*
 * Code-behind for the task dialog view that keeps the hosting window's placement in user settings
 * under the unique name "TaskDialog". On load it finds the owning Window, restores the saved
 * settings and applies `SavedState` to that window. On unload, or when dispatcher shutdown starts,
 * it captures the window's state and saves it. Nothing is saved until a load has located a window.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.TasksNext.Dialogs
{
    public partial class NextTaskDialogView : ISupportSettingsSerialization
    {
        private Window _ownerWindow;

        public NextTaskDialogView()
        {
            InitializeComponent();
            Loaded += ViewLoaded;
            Unloaded += (s, a) => { SaveState(); };
            Dispatcher.SubscribeShutdownStarted(this, o => { o.SaveState(); });
        }

        [SerializableSetting(StoreKind.UserSettings, Version = 1)]
        public WindowStateS SavedState { get; set; }

        private void SaveState()
        {
            var window = _ownerWindow;
            // `_ownerWindow` is set only in `ViewLoaded`, so an unload or shutdown before loading
            // saves nothing.
            if (window == null)
                return;

            SavedState = WindowStateS.GetWindowState(window);
            SettingsSerializer.Current.Save(this);
        }

        private void ViewLoaded(object sender, RoutedEventArgs e)
        {
            _ownerWindow = this.FindParent<Window>();
            // Restore runs before `ApplyToWindow` so that `SavedState` already holds the stored
            // value when it is applied.
            SettingsSerializer.Current.Restore(this);
            WindowStateS.ApplyToWindow(_ownerWindow, SavedState);
            Focus();
        }

        public string UniqueName => "TaskDialog";

        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
        }

        public bool Convert(ref object value, int version)
        {
            return false;
        }
    }
}
