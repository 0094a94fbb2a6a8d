/*
 * Persists the calendar tab's grid layout as a per-user setting. The first Loaded event restores
 * saved settings and then detaches its handler. State is saved both on Unloaded and when the
 * dispatcher starts shutting down. GridInfo reads and applies the layout of
 * WorkingDaysCalendarTabLayoutRoot. FillDefaultValues supplies that grid's default layout under
 * the GridInfo name.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.WorkingDaysCalendar
{
    /// <summary>
    /// Interaction logic for WorkingDaysCalendarViewer.xaml
    /// </summary>
    public partial class WorkingDaysCalendarViewer : UserControl, ISupportSettingsSerialization
    {
        public WorkingDaysCalendarViewer()
        {
            InitializeComponent();

            Loaded += OnLoaded;
            // Saving on dispatcher shutdown covers application exit as well as the control leaving
            // the visual tree.
            WeakEvents.SubscribeShutdownStarted(Dispatcher, this, SaveState);
            Unloaded += (s, a) => SaveState(this);
        }

        [SerializableSetting(StoreKind.UserData)]
        public GridInfoS GridInfo
        {
            get => GridInfoS.FromGrid(WorkingDaysCalendarTabLayoutRoot);
            set => GridInfoS.ApplyToGrid(WorkingDaysCalendarTabLayoutRoot, value);
        }

        public string UniqueName => nameof(WorkingDaysCalendarViewer);

        /// <summary>
        /// Dictionary.Add throws if a GridInfo default is already present.
        /// </summary>
        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
            defaultValuesByName.Add(nameof(GridInfo), GridInfoEx.GetDefaultGridInfo(WorkingDaysCalendarTabLayoutRoot));
        }

        /// <summary>
        /// Returns false for any stored value and version, so older stored settings are never
        /// converted here.
        /// </summary>
        public bool Convert(ref object value, int version)
        {
            return false;
        }

        /// <summary>
        /// Unsubscribes itself after restoring, so settings are restored once per instance even if
        /// the control is loaded again.
        /// </summary>
        private static void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            var chatsViewer = (WorkingDaysCalendarViewer)sender;
            SettingsSerializer.Current.Restore(chatsViewer);
            chatsViewer.Loaded -= OnLoaded;
        }

        private static void SaveState(WorkingDaysCalendarViewer chatsViewer)
        {
            SettingsSerializer.Current.Save(chatsViewer);
        }
    }
}
