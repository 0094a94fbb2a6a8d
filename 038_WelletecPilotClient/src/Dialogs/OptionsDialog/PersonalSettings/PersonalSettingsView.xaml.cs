/*
 * Code-behind for the personal settings view that remembers its owner window's placement. On load
 * it finds the parent window and restores the saved state into it; on unload or when shutdown
 * starts, it captures that window's state and saves it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Dialogs.OptionsDialog.PersonalSettings
{
    /// <summary>
    /// Interaction logic for PersonalSettingsView.xaml
    /// </summary>
    public partial class PersonalSettingsView : ISupportSettingsSerialization
    {
        private Window _ownerWindow;
        

        public PersonalSettingsView()
        {
            this.InitializeComponent();
            Loaded += ViewLoaded;
            // State is saved both on Unloaded and when the dispatcher starts shutting down, so it
            // is captured even if the view isn't unloaded before the application exits.
            Unloaded += (s, a) => SaveState();
            WeakEvents.SubscribeShutdownStarted(Dispatcher, this, o => o.SaveState());
        }

        public string UniqueName => nameof(PersonalSettingsView);

        [SerializableSetting]
        public WindowStateS SavedState { get; set; }

        private void ViewLoaded(object sender, RoutedEventArgs e)
        {
            _ownerWindow = LayoutHelper.FindParent<Window>(this);
            if (_ownerWindow != null)
            {
                SettingsSerializer.Current.Restore(this);
                WindowStateS.ApplyToWindow(_ownerWindow, SavedState);
            }
        }

        private void SaveState()
        {
            // _ownerWindow is set only in ViewLoaded, so a view that never loaded, or had no
            // parent window, saves nothing.
            if(_ownerWindow == null)
                return;

            SavedState = WindowStateS.GetWindowState(_ownerWindow);
            SettingsSerializer.Current.Save(this);
        }

        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {

        }

        /// <summary>
        /// Always returns false and leaves value unchanged for every version.
        /// </summary>
        public bool Convert(ref object value, int version)
        {
            return false;
        }
    }
}
