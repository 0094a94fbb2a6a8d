/*
 * Code-behind for the reports explorer view that keeps the layout of its inner grid between
 * sessions: settings are restored when the view loads and saved when it unloads or when the
 * dispatcher begins shutting down.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.ReportExplorer
{
    public partial class ReportsExplorerView : ISupportSettingsSerialization
    {
        public ReportsExplorerView()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            // Also saves when shutdown starts; the handler receives the view as v instead of
            // capturing this.
            WeakEvents.SubscribeShutdownStarted(Dispatcher, this, v => v.SaveState());
        }

        [SerializableSetting(Version = 3)]
        public GridInfoS GridInfo
        {
            get { return GridInfoS.FromGrid(mainReportsPanelView.LayoutRoot); }
            set { GridInfoS.ApplyToGrid(mainReportsPanelView.LayoutRoot, value); }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            SettingsSerializer.Current.Restore(this);
        }

        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            SaveState();
        }

        private void SaveState()
        {
            SettingsSerializer.Current.Save(this);
        }

        public string UniqueName
        {
            get { return "ReportsExplorerView"; }
        }

        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
            // The key matches the name of the GridInfo property.
            defaultValuesByName.Add("GridInfo", GridInfoEx.GetDefaultGridInfo(mainReportsPanelView.LayoutRoot));
        }

        /// <summary>
        /// Converts no stored value from any version and returns false for every input.
        /// </summary>
        public bool Convert(ref object value, int version)
        {
            return false;
        }
    }
}
