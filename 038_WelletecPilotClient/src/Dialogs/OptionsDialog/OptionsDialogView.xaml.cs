/*
 * Code-behind for the options dialog that keeps its host window's state between openings through
 * the settings serializer, keyed by a fixed unique name. On Loaded it finds the parent Window,
 * restores SavedState and applies it to that window. On Unloaded it reads the window state back
 * and saves it. Saving is skipped when no parent window was found.
 */
using System.Collections.Generic;
using System.Windows;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Dialogs.OptionsDialog
{
    public partial class OptionsDialogView : DialogWindow, ISupportSettingsSerialization
    {
        private Window _ownerWindow;
        public OptionsDialogView()
        {
            InitializeComponent();
            Loaded += ViewLoaded;
            Unloaded += ViewUnloaded;
        }

        [SerializableSetting(Version = 2)]
        public WindowStateS SavedState { get; set; }
        public string UniqueName
        {
            get { return "General Settings dialog"; }
        }

        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
        }

        private void ViewLoaded(object sender, RoutedEventArgs e)
        {
            _ownerWindow = LayoutHelper.FindParent<Window>(this);
            // Restore must run before ApplyToWindow, because Restore is what fills SavedState.
            SettingsSerializer.Current.Restore(this);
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
    }
}
