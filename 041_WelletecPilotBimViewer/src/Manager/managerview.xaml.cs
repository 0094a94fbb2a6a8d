/*
 * Code-behind for the manager view that persists the selected tab through the settings serializer.
 * It restores the tab once after the view first loads and saves it when the attached IsUnloading
 * value turns true. Setting ViewModel also registers this view with the view model, so the view
 * model's Dispose disposes it and releases the hosting window source.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;
using Welletec.Pilot.BimViewer.Controls;
using Welletec.Pilot.BimViewer.Tools.SettingsSerialization;

namespace Welletec.Pilot.BimViewer.Manager
{
    public partial class ManagerView : UserControl, ISupportSettingsSerialization, IDisposable
    {
        /// <summary>
        /// The default of false means state is saved only on an explicit change to true.
        /// </summary>
        public static readonly DependencyProperty IsUnloadingProperty = DependencyProperty.RegisterAttached("IsUnloading", typeof(bool), typeof(ManagerView), new PropertyMetadata(false, IsUnloadingChanged));

        public static void SetIsUnloading(DependencyObject element, bool value)
        {
            element.SetValue(IsUnloadingProperty, value);
        }

        public static bool GetIsUnloading(DependencyObject element)
        {
            return (bool)element.GetValue(IsUnloadingProperty);
        }

        private static void IsUnloadingChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Assumes the owner is a ManagerView; setting this property on any other element
            // throws on this cast.
            var me = (ManagerView)sender;
            if ((bool?)e.NewValue != true)
                return;

            me.SaveState();
        }

        public ManagerView()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing keeps the restore to a single run, even if the control is loaded
            // again.
            Loaded -= OnLoaded;
            // Background priority runs the restore after the dispatcher finishes higher-priority
            // work such as layout.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                RestoreState();
            }), DispatcherPriority.Background);
        }

        public ManagerViewModel ViewModel
        {
            get => (ManagerViewModel) DataContext;
            set
            {
                DataContext = value;
                // A null value throws here, after DataContext has already been set.
                value.SetManagerView(this);
            }
        }

        [SerializableSetting]
        public int SelectedTabIndex
        {
            get => managerViewTabControl.SelectedIndex;
            set => managerViewTabControl.SelectedIndex = value;
        }

        public string UniqueName => "ManagerView";

        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
            // Index 0 is used when nothing is stored; Add throws if the dictionary already holds
            // this name.
            defaultValuesByName.Add(nameof(SelectedTabIndex), 0);
        }

        private void RestoreState()
        {
            SettingsSerializer.Current.Restore(this);
        }

        private void SaveState()
        {
             SettingsSerializer.Current.Save(this);
        }

        public void Dispose()
        {
            (PresentationSource.FromVisual(this) as HwndSource)?.Dispose();
        }
    }
}
