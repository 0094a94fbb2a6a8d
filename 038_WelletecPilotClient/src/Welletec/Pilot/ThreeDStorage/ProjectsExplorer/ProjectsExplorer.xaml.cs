/*
 * Restores and saves the state of whichever Window hosts this control, through the settings
 * serializer keyed by UniqueName. When the view loads, it finds the parent window, restores
 * SavedState into this object and applies that state to the window. On Unloaded, or when the
 * dispatcher starts shutting down, it reads the window's state back and saves it. A control loaded
 * outside any window is neither restored nor saved.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.Theme;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.Theme.Tools;

namespace Welletec.Pilot.ThreeDStorage.ProjectsExplorer
{
    public partial class ProjectsExplorer : ISupportSettingsSerialization
    {
        private Window _ownerWindow;

        public ProjectsExplorer()
        {
            InitializeComponent();
            Loaded += ViewLoaded;
            Unloaded += (s, a) => SaveState();
            WeakEvents.SubscribeShutdownStarted(Dispatcher, this, o => o.SaveState());
        }

        [SerializableSetting]
        public WindowStateS SavedState { get; set; }

        /// <summary>
        /// Does nothing until ViewLoaded has found a parent window.
        /// </summary>
        private void SaveState()
        {
            if (_ownerWindow == null)
                return;

            SavedState = WindowStateS.GetWindowState(_ownerWindow);
            SettingsSerializer.Current.Save(this);
        }

        private void ViewLoaded(object sender, RoutedEventArgs e)
        {
            _ownerWindow = this.FindParent<Window>();
            if (_ownerWindow == null)
                return;

            SettingsSerializer.Current.Restore(this);
            WindowStateS.ApplyToWindow(_ownerWindow, SavedState);
            Focus();
        }

        public string UniqueName
        {
            get { return "Projects explorer"; }
        }

        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
        }

        public bool Convert(ref object value, int version)
        {
            return false;
        }
    }
}
