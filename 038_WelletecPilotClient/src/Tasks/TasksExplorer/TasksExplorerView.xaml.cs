/*
 * Code-behind that persists the host window's placement. On load it finds the owning window,
 * restores the saved settings and applies SavedState to that window. On unload or application
 * shutdown it captures the window state and saves it again. The shutdown hook is a weak
 * subscription tied to this view. Restoring and saving both depend on _ownerWindow, which is set
 * only in ViewLoaded.
 */
using System.Windows.Controls;
using System;
using System.Windows;
using System.Windows.Input;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Tasks.TasksExplorer
{
    public partial class TasksExplorerView : ISupportSettingsSerialization
    {
        private Window _ownerWindow;

        public TasksExplorerView()
        {
            InitializeComponent();
            Loaded += ViewLoaded;
            Unloaded += (s, a) => SaveState();
            WeakEvents.SubscribeShutdownStarted(Dispatcher, this, view => view.SaveState());
        }

        [SerializableSetting(StoreKind.Local)]
        public WindowStateS SavedState { get; set; }

        private void ViewLoaded(object sender, RoutedEventArgs e)
        {
            _ownerWindow = LayoutHelper.FindParent<Window>(this);
            if (_ownerWindow != null)
            {
                SettingsSerializer.Current.Restore(this);
                _ownerWindow.ApplyToWindow(SavedState);
            }
            
            // Отложенный фокус для учета торможения ПВХ на медленных машинах (PIL-9001) и последующего переключения между таблицами через Tab
            Dispatcher.RunAsync(() =>
            {
                _ownerWindow?.Activate();
                Focus();
                MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));
            }, System.Windows.Threading.DispatcherPriority.Background);
        }

        private void SaveState()
        {
            // With no owner window, as when the view never loaded or has no Window ancestor,
            // nothing is saved and the state stored earlier is kept.
            if (_ownerWindow == null)
                return;

            SavedState = _ownerWindow.GetWindowState();
            SettingsSerializer.Current.Save(this);
        }

        public string UniqueName => "TasksExplorerView";

        public void FillDefaultValues(System.Collections.Generic.Dictionary<string, object> defaultValuesByName)
        {
        }

        public bool Convert(ref object value, int version)
        {
            return false;
        }
    }
}
