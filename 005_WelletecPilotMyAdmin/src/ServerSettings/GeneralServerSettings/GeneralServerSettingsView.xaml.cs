/*
 * Code-behind for the administrators list view. It registers for settings serialization under a
 * fixed name with no defaults or conversions. On load, it clears the view model's sync-success
 * flag.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.VisualElements.Tools;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Pilot.MyAdmin.ServerSettings.GeneralServerSettings
{
    /// <summary>
    /// Interaction logic for GeneralServerSettingsView.xaml
    /// </summary>
    public partial class GeneralServerSettingsView : UserControl, ISupportSettingsSerialization
    {
        public GeneralServerSettingsView()
        {
            InitializeComponent();
        }

        public string UniqueName => "Administrators list View";

        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
        }

        /// <summary>
        /// Returns false for every version and leaves value untouched.
        /// </summary>
        public bool Convert(ref object value, int version)
        {
            return false;
        }

        /// <summary>
        /// Runs on each load; data contexts that are not the settings view model are ignored.
        /// </summary>
        private void GeneralServerSettingsView_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is GeneralServerSettingsViewModel viewModel)
                viewModel.IsSyncSuccessfullyCompleted = false;
        }
    }
}
