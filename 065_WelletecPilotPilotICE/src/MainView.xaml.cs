/*
 * Code-behind for the main window, which also persists its own placement. SavedState reads and
 * applies the window state. The serializer restores it when the window loads and saves it when the
 * dispatcher starts shutting down, with maximized as the default. Closing the window only hides
 * it, along with the docking manager's floating windows, so the process keeps running. ShowWindow
 * activates the window again and makes those floating windows visible.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Media;
using Welletec.Pilot.Client;
using Welletec.Pilot.Client.Tools;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.Updater.Interface;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.ObjectBuilder2;
using ISupportSettingsSerialization = Welletec.Pilot.Common.ISupportSettingsSerialization;
using SerializableSettingAttribute = Welletec.Pilot.Common.SerializableSettingAttribute;
using SettingsSerializer = Welletec.Pilot.Common.SettingsSerializer;
using StoreKind = Welletec.Pilot.Common.StoreKind;

namespace Welletec.Pilot.PilotICE
{
    public partial class MainView : ISupportSettingsSerialization
    {
        public MainView()
        {
            InitializeComponent();
            VisualTextHintingMode = TextHintingMode.Fixed;    
            VisualTextRenderingMode = TextRenderingMode.ClearType;
            Loaded += OnMainViewLoaded;
            // Saving is tied to dispatcher shutdown rather than to closing, because OnClosing
            // cancels every close and the window never actually closes on its own.
            Dispatcher.ShutdownStarted += DispatcherOnShutdownStarted;
        }

        [SerializableSetting(StoreKind.Roaming, false, 0)]
        public WindowStateS SavedState
        {
            get { return WindowStateS.GetWindowState(this); }
            set { WindowStateS.ApplyToWindow(this, value); }
        }

        string ISupportSettingsSerialization.UniqueName
        {
            get { return "Main Window"; }
        }

        public void HideWindow()
        {
            // Floating docking windows are separate windows, so they are collapsed explicitly;
            // otherwise they would stay on screen after the main window hides.
            Visibility = Visibility.Collapsed;
            Hide();
            if (tabHostView.tabDockingManager != null)
                tabHostView.tabDockingManager.FloatingWindows.ForEach(w => w.Visibility = Visibility.Collapsed); 
        }

        public void ShowWindow()
        {
            MainWindowHelper.ActivateMainWindow();
            // Brings back the floating windows that HideWindow collapsed. The null check skips
            // this step when there is no docking manager.
            if (tabHostView.tabDockingManager != null)
                tabHostView.tabDockingManager.FloatingWindows.ForEach(w => w.Visibility = Visibility.Visible);
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            HideWindow();
            // Cancelling keeps the same window object alive so ShowWindow can bring it back.
            // Ending the application therefore has to happen by another route, such as the exit
            // command.
            e.Cancel = true;
        }

        private void DispatcherOnShutdownStarted(object sender, EventArgs eventArgs)
        {
            SettingsSerializer.Current.Save(this);
            // The check keeps the notification element from being disposed a second time if
            // something else already disposed it.
            if (!tiNotification.IsDisposed)
                tiNotification.Dispose();
        }

        private void OnMainViewLoaded(object sender, RoutedEventArgs e)
        {
            // Restoring inside Loaded applies the saved state to a window that is already
            // initialized. The clipboard monitor is attached to the application's main window at
            // the same point.
            SettingsSerializer.Current.Restore(this);
            ClipboardMonitor.Init(Application.Current.MainWindow);
        }

        void ISupportSettingsSerialization.FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
            // The key is taken from a lambda over SavedState rather than written out, so it keeps
            // matching the property's name.
            defaultValuesByName[Properties.GetName<MainView>(v => v.SavedState)] = WindowStateS.Maximized;
        }
    }
}
