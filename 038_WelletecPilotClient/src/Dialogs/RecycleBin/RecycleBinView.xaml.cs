/*
 * Hosts the recycle-bin dialog content and persists its owning window's placement. On load it
 * restores saved settings, applies them to the window and moves focus inside. On unload, or when
 * the dispatcher shuts down, it hides the root list node's children and saves the window state
 * under UniqueName.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;


namespace Welletec.Pilot.Client.Dialogs.RecycleBin
{
    /// <summary>
    ///     Interaction logic for RecycleBinView.xaml
    /// </summary>
    public partial class RecycleBinView : UserControl, ISupportSettingsSerialization
    {
        private Window _ownerWindow;

        public RecycleBinView()
        {
            InitializeComponent();

            Loaded += ViewLoaded;
            Unloaded += ViewUnloaded;
            // Saving on dispatcher shutdown as well writes the state when the application exits
            // with the dialog still open; the subscription goes through WeakEvents with the view
            // as target.
            WeakEvents.SubscribeShutdownStarted<RecycleBinView>(Dispatcher, this, o => o.SaveState());
        }

        [SerializableSetting(StoreKind.All)]
        public WindowStateS SavedState { get; set; }

        private void ViewLoaded(object sender, RoutedEventArgs e)
        {
            _ownerWindow = LayoutHelper.FindParent<Window>(this);

            SettingsSerializer.Current.Restore(this);
            WindowStateS.ApplyToWindow(_ownerWindow, SavedState);

            // Activation and focus run at Background priority, after pending loading work, and
            // focus then moves down to the first focusable child.
            Dispatcher.RunAsync(
                        () =>
                        {
                            _ownerWindow?.Activate();
                            Focus();
                            MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));
                        },
                        System.Windows.Threading.DispatcherPriority.Background);
        }

        private void ViewUnloaded(object sender, RoutedEventArgs e)
        {
            OnUnloaded();
        }

        private void SaveState()
        {
            OnUnloaded();
        }

        private void OnUnloaded()
        {
            var dataContext = (RecycleBinViewModel)DataContext;
            // For the recycle-bin root node, hiding its children takes the path that stops its
            // search.
            dataContext.ObjectListViewerViewModel.ObjectsListViewModel.RootItem.ShowChildren = false;

            SavedState = WindowStateS.GetWindowState(_ownerWindow);
            SettingsSerializer.Current.Save(this);
        }


        public string UniqueName
        {
            get { return "Recycle Bin View"; }
        }

        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
        }

        /// <summary>
        /// Returning false reports that stored values are never converted between versions.
        /// </summary>
        public bool Convert(ref object value, int version)
        {
            return false;
        }
    }
}
