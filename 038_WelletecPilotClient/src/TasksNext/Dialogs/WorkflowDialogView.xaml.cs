/*
 * Keeps the dialog's owner window placement and its content grid layout between runs through the
 * settings serializer. On load, the view finds its enclosing Window, restores its settings, and
 * then applies the saved window state. When the view unloads or the dispatcher begins shutting
 * down, it reads the window state and saves.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.TasksNext.Dialogs
{
    /// <summary>
    /// Логика взаимодействия для WorkflowDialogView.xaml
    /// </summary>
    public partial class WorkflowDialogView : ISupportSettingsSerialization
    {
        private Window _ownerWindow;

        public WorkflowDialogView()
        {
            InitializeComponent();
            Loaded += ViewLoaded;
            Unloaded += (s, a) => SaveState();

            // Saves on dispatcher shutdown too, since the view may not unload before the
            // application ends.
            Dispatcher.SubscribeShutdownStarted(this, o => o.SaveState());
        }

        [SerializableSetting(StoreKind.Local, Version = 1)]
        public WindowStateS SavedState { get; set; }

        [SerializableSetting(StoreKind.Local)]
        public GridInfoS GridInfo
        {
            get
            {
                // Before the grid exists, an empty GridInfoS is returned, and the setter drops
                // incoming values.
                return contentGrid == null ? new GridInfoS() : GridInfoS.FromGrid(contentGrid);
            }

            set
            {
                if (contentGrid != null)
                {
                    GridInfoS.ApplyToGrid(contentGrid, value);
                }
            }
        }

        private void SaveState()
        {
            // If ViewLoaded has not yet found an owner window, nothing is saved.
            if (_ownerWindow == null)
            {
                return;
            }
            SavedState = WindowStateS.GetWindowState(_ownerWindow);
            SettingsSerializer.Current.Save(this);
        }

        private void ViewLoaded(object sender, RoutedEventArgs e)
        {
            _ownerWindow = LayoutHelper.FindParent<Window>(this);
            // Settings are restored before SavedState is applied to the window.
            SettingsSerializer.Current.Restore(this);
            WindowStateS.ApplyToWindow(_ownerWindow, SavedState);
            Focus();
        }

        #region ISupportSettingsSerialization

        public string UniqueName
        {
            get { return "WorkflowDialog"; }
        }

        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
        }

        public bool Convert(ref object value, int version)
        {
            return false;
        }

        #endregion
    }
}
