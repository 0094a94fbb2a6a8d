/*
 * Keeps the size and position of the window hosting the object explorer view in local settings. On
 * load it finds the owning window, restores the saved state onto it, and then, at background
 * priority, activates the window and moves focus into the view. State is saved both when the view
 * unloads and when the dispatcher begins shutting down, but only after an owning window has been
 * found.
 */
using System.Windows;
using System.Windows.Threading;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Dialogs.ObjectsExplorer
{
    public partial class ObjectsExplorerView : ISupportSettingsSerialization
    {
        private Window _ownerWindow;

        public ObjectsExplorerView()
        {
            InitializeComponent();

            Loaded += ViewLoaded;
            Unloaded += (s, a) => SaveState();

            // Also saves state when the dispatcher starts shutting down, which covers the
            // application exiting while the view is still open.
            WeakEvents.SubscribeShutdownStarted(Dispatcher, this, o => o.SaveState());
        }

        [SerializableSetting(StoreKind.Local)]
        public WindowStateS SavedState { get; set; }

        private void ViewLoaded(object sender, RoutedEventArgs e)
        {
            _ownerWindow = LayoutHelper.FindParent<Window>(this);
            if (_ownerWindow != null)
            {
                // Settings are restored only when there is a window to apply them to.
                SettingsSerializer.Current.Restore(this);
                WindowStateS.ApplyToWindow(_ownerWindow, SavedState);
            }

            // Background priority lets pending higher-priority dispatcher work finish before the
            // window is activated and focus moves down to the first focusable element.
            Dispatcher.RunAsync(() =>
            {
                _ownerWindow?.Activate();
                Focus();
                MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Down));
            }, DispatcherPriority.Background);
        }

        /// <summary>
        /// Returns early when the view never loaded inside a window, so an empty state never
        /// overwrites a saved one.
        /// </summary>
        private void SaveState()
        {
            if (_ownerWindow == null)
            {
                return;
            }

            SavedState = WindowStateS.GetWindowState(_ownerWindow);
            SettingsSerializer.Current.Save(this);
        }

        public string UniqueName => "Object Explorer View";

        public void FillDefaultValues(System.Collections.Generic.Dictionary<string, object> defaultValuesByName)
        {
        }

        public bool Convert(ref object value, int version)
        {
            return false;
        }
    }
}
