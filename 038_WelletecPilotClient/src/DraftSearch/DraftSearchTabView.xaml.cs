/*
 * Persists the draft search panel's grid layout through the settings serializer. The layout is
 * restored when the view loads and saved both when it unloads and when application shutdown
 * starts. The GridInfo property is the serialized setting, read from and applied to the panel's
 * layout grid.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Welletec.Pilot.Common;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.DraftSearch
{
    /// <summary>
    /// Interaction logic for DraftSearchTabView.xaml
    /// </summary>
    public partial class DraftSearchTabView : ISupportSettingsSerialization
    {
        public DraftSearchTabView()
        {
            InitializeComponent();

            Loaded += OnLoaded;

            Unloaded += OnUnloaded;

            // Saving at shutdown start covers a view that is still loaded when the application
            // closes.
            Theme.Tools.WeakEvents.SubscribeShutdownStarted(Dispatcher, this, o => { o.SaveState(); });
        }

        /// <summary>
        /// Stored locally as setting version 3; the getter captures the current grid and the setter
        /// applies a restored value.
        /// </summary>
        [SerializableSetting(StoreKind.Local, Version = 3)]
        public GridInfoS GridInfo
        {
            get => GridInfoS.FromGrid(draftSearchPanelView.LayoutRoot);
            set => GridInfoS.ApplyToGrid(draftSearchPanelView.LayoutRoot, value);
        }

        private void SaveState()
        {
            SettingsSerializer.Current.Save(this);
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            SaveState();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            SettingsSerializer.Current.Restore(this);
        }

        public string UniqueName => nameof(DraftSearchTabView);
        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName) { }

        /// <summary>
        /// Always reports false, so no stored value is converted for any version.
        /// </summary>
        public bool Convert(ref object value, int version)
        {
            return false;
        }
    }
}
