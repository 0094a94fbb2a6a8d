/*
 * Code-behind for the workflow edit view that saves and restores the owner window's state and the
 * layout grid as user settings. On load it finds the parent window, restores the stored settings,
 * applies the saved window state and takes focus. State is saved on unload and when the dispatcher
 * starts shutting down.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView
{
    /// <summary>
    /// Interaction logic for WorkflowEditView.xaml
    /// </summary>
    public partial class WorkflowEditView : ISupportSettingsSerialization
    {
        public WorkflowEditView()
        {
            InitializeComponent();

            Loaded += ViewLoaded;
            Unloaded += (s, a) => SaveState();
            // Saves on dispatcher shutdown as well as on Unloaded.
            WeakEvents.SubscribeShutdownStarted(Dispatcher, this,  o => o.SaveState());
        }

        #region ISupportSettingsSerialization

        [SerializableSetting(StoreKind.User, false, 0, Version = 1)]
        public WindowStateS SavedState { get; set; }

        [SerializableSetting(StoreKind.User, false, 0, Version = 2)]
        public GridInfoS GridInfo
        {
            // The grid layout is read from and written to workflowEditLayoutRoot directly, with no
            // stored backing field.
            get { return GridInfoS.FromGrid(workflowEditLayoutRoot); }
            set { GridInfoS.ApplyToGrid(workflowEditLayoutRoot, value); }
        }

        #endregion ISupportSettingsSerialization

        private Window _ownerWindow;
        private void SaveState()
        {
            // Before the view has loaded no owner window is known, so nothing is saved.
            if (_ownerWindow == null)
                return;

            SavedState = WindowStateS.GetWindowState(_ownerWindow);
            SettingsSerializer.Current.Save(this);
        }

        private void ViewLoaded(object sender, RoutedEventArgs e)
        {
            _ownerWindow = LayoutHelper.FindParent<Window>(this);

            // Restore runs before the window state is applied, so SavedState holds the stored
            // value by then.
            SettingsSerializer.Current.Restore(this);
            WindowStateS.ApplyToWindow(_ownerWindow, SavedState);
            Focus();
        }

        #region ISupportSettingsSerialization

        public string UniqueName { get { return "Workflow Edit View"; } }

        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
            // not supported
        }

        /// <summary>
        /// Returns false for every value and version, so no stored setting is converted here.
        /// </summary>
        public bool Convert(ref object value, int version)
        {
            return false;
        }
        #endregion
    }
}
