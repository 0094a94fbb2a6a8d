/*
 * Code-behind for the open-files panel that keeps the size and placement of its host window
 * between sessions. On Loaded it finds the parent window, restores the saved settings and applies
 * them to that window. It saves them again on Unloaded and when dispatcher shutdown starts.
 * DriveLabel is filled only when the running application provides settings; otherwise it stays
 * null.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;


namespace Welletec.Pilot.Client.Dialogs.OpenFilesPanel
{
    public partial class OpenFilesPanelView : ISupportSettingsSerialization
    {
        /// <summary>
        /// Null until the first Loaded, so a save requested earlier, such as at shutdown, does
        /// nothing.
        /// </summary>
        private Window _ownerWindow;

        [SerializableSetting]
        public WindowStateS SavedState { get; set; }
        public string DriveLabel { get; private set; }

        public OpenFilesPanelView()
        {
            this.InitializeComponent();
            Loaded += ViewLoaded;
            Unloaded += ViewUnloaded;
            // Covers the application exiting while the view is still loaded, when Unloaded may not
            // be reached.
            WeakEvents.SubscribeShutdownStarted(Dispatcher, this, o => o.SaveWindowState());

            if (Application.Current is IApplicationSettingsProvider)
            {
                var appSettingsProvider = ((IApplicationSettingsProvider)Application.Current);
                DriveLabel = appSettingsProvider.DriveLabel;
            }
        }
     
        private void ViewLoaded(object sender, RoutedEventArgs e)
        {
            _ownerWindow = this.FindParent<Window>();
            SettingsSerializer.Current.Restore(this);
            // Restore must run first, because it fills SavedState before that state is applied to
            // the window.
            WindowStateS.ApplyToWindow(_ownerWindow, SavedState);
            Focus();
        }

        private void ViewUnloaded(object sender, RoutedEventArgs e)
        {
            SaveWindowState();
        }

        private void SaveWindowState()
        {
            if (_ownerWindow == null)
                return;
            
            SavedState = WindowStateS.GetWindowState(_ownerWindow);
            SettingsSerializer.Current.Save(this);
        }

        public string UniqueName { get { return "Open files panel View"; } }
        /// <summary>
        /// Adds no defaults, so a missing setting leaves its property unchanged.
        /// </summary>
        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {

        }

        [SuppressMessage("ReSharper", "FlagArgument")]
        public bool Convert(ref object value, int version)
        {
            return false;
        }
    }
}
