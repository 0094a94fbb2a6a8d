/*
 * Saves and restores the placement of the window that hosts this task explorer, and gives the view
 * keyboard focus once it is shown. On Loaded, the owner window is found, stored settings are
 * restored into SavedState and applied to that window. On Unloaded or dispatcher shutdown, the
 * current window state is captured and saved again.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Tasks
{
    public partial class TasksExplorerView : UserControl, ISupportSettingsSerialization
    {
        /// <summary>
        /// Set only in ViewLoaded. It stays null when the view is not inside a Window, which turns
        /// off both restore and save.
        /// </summary>
        private Window _ownerWindow;
        public TasksExplorerView()
        {
            InitializeComponent();

            Loaded += ViewLoaded;
            Unloaded += (s, a) => SaveState();
            Dispatcher.ShutdownStarted += (s, a) => SaveState();
        }

        [SerializableSetting(StoreKind.UserSettings)]
        public WindowStateS SavedState { get; set; }

        private void ViewLoaded(object sender, RoutedEventArgs e)
        {
            _ownerWindow = this.FindParent<Window>();

            if (_ownerWindow != null)
            {
                // Restore runs first so that SavedState holds the stored value when ApplyToWindow
                // reads it.
                SettingsSerializer.Current.Restore(this);
                WindowStateS.ApplyToWindow(_ownerWindow, SavedState);
            }

            // Queued at Background priority so activation and focus run after higher-priority
            // dispatcher work such as layout. Moving focus Down passes it to the first focusable
            // element inside the view.
            Dispatcher.RunAsync(
                () =>
                {
                    if (_ownerWindow != null)
                    {
                        _ownerWindow.Activate();
                    }

                    Focus();
                    MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Down));
                }, System.Windows.Threading.DispatcherPriority.Background);
            
        }

        private void SaveState()
        {
            if (_ownerWindow == null)
            {
                return;
            }

            SavedState = WindowStateS.GetWindowState(_ownerWindow);
            SettingsSerializer.Current.Save(this);
        }

        public string UniqueName
        {
            // Fixed key under which the serializer keeps this view's settings.
            get { return "TasksExplorerView"; }
        }
        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
        }
    }
}
