/*
 * Code-behind that keeps the bookmark column width through SettingsSerializer under the key
 * "EditView". The width is restored on Loaded and saved on Unloaded and again when the dispatcher
 * starts shutting down.
 */
using System.Windows;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.XpsMerger.ViewModels;

namespace Welletec.Pilot.XpsMerger
{
    /// <summary>
    /// Interaction logic for EditView.xaml
    /// </summary>
    public partial class EditView : ISupportSettingsSerialization
    {
        public EditView()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            // Saves once more at dispatcher shutdown, which covers closing while the view is still
            // loaded.
            WeakEvents.SubscribeShutdownStarted(Dispatcher, this, d => d.SaveState());
        }

        public EditViewModel ViewModel { get { return DataContext as EditViewModel; } }

        #region BookmarkWidth

        /// <summary>
        /// The getter reads the column's rendered width, but the setter writes a fixed pixel width,
        /// so a restored value replaces any star or auto sizing from the markup.
        /// </summary>
        [SerializableSetting]
        public double BookmarkWidth
        {
            get
            {
                return columnDefinition.ActualWidth;
            }
            set
            {
                columnDefinition.Width = new GridLength(value);
            }
        }

        #endregion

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


        public string UniqueName
        {
            get { return "EditView"; }
        }

        public void FillDefaultValues(System.Collections.Generic.Dictionary<string, object> defaultValuesByName)
        {
            // The default is 300 pixels, keyed by the property name.
            defaultValuesByName["BookmarkWidth"] = 300;
        }

        /// <summary>
        /// Performs no conversion and returns false for any stored value and version.
        /// </summary>
        public bool Convert(ref object value, int version)
        {
            return false;
        }
    }
}
