/*
 * Code-behind for the merger layout root. It restores the root grid's layout on Loaded and saves
 * it on Unloaded and at dispatcher shutdown under the key "XpsMergerView". Each save also stores
 * the view model's own settings when the view model implements ISupportSettingsSerialization.
 */
using System.Collections.Generic;
using System.Windows;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.XpsMerger.ViewModels;

namespace Welletec.Pilot.XpsMerger
{
    /// <summary>
    /// Interaction logic for MergerView.xaml
    /// </summary>
    public partial class MergerView : ISupportSettingsSerialization
    {
        public MergerView()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            WeakEvents.SubscribeShutdownStarted(Dispatcher, this, d => d.SaveState());
        }

        public MergerViewModelBase ViewModel
        {
            get { return DataContext as MergerViewModelBase; }
        }

        #region GridInfo

        [SerializableSetting(Version = 1)]
        public GridInfoS GridInfo
        {
            get
            {
                // Snapshot of the root grid's layout; the setter applies a stored snapshot back to
                // the same grid.
                return GridInfoS.FromGrid(AUIDXpsMergerLayoutRoot);
            }

            set
            {
                GridInfoS.ApplyToGrid(AUIDXpsMergerLayoutRoot, value);
            }
        }

        #endregion

        private void SaveState()
        {
            SettingsSerializer.Current.Save(this);

            // A view model that does not implement ISupportSettingsSerialization is skipped.
            var serializable = ViewModel as ISupportSettingsSerialization;
            if (serializable != null)
            {
                SettingsSerializer.Current.Save(serializable);
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            SaveState();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            SettingsSerializer.Current.Restore(this);
        }

        public string UniqueName
        {
            get { return "XpsMergerView"; }
        }

        /// <summary>
        /// No default values are supplied for GridInfo.
        /// </summary>
        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
            
        }

        public bool Convert(ref object value, int version)
        {
            return false;
        }
    }
}
