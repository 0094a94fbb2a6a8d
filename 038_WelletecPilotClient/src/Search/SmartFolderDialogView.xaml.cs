/*
 * Code-behind for the smart folder dialog window. It restores the saved window placement when
 * loaded and saves it when closed. SettingsSerializer stores it under UniqueName through the
 * SavedState property.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using Welletec.Pilot.Common;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Search
{
    public partial class SmartFolderDialogView : ISupportSettingsSerialization
    {
        public SmartFolderDialogView()
        {
            InitializeComponent();

            Loaded += ViewLoaded;
            Closed += ViewClosed;
        }

        public ImageSource AppIcon
        {
            get
            {
                // Falls back to the calling assembly when there is no entry assembly. The icon is
                // read at 16 pixels from that assembly's resources.
                var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly();
                return ImageLoader.LoadIcon(assembly.GetName().Name, "Images/icon.ico", 16);
            }
        }

        /// <summary>
        /// This attribute marks SavedState as the value that Restore and Save persist.
        /// </summary>
        [SerializableSetting]
        public WindowStateS SavedState
        {
            get { return WindowStateS.GetWindowState(this); }
            set { WindowStateS.ApplyToWindow(this, value); }
        }

        private void ViewLoaded(object sender, RoutedEventArgs e)
        {
            SettingsSerializer.Current.Restore(this);
        }

        private void ViewClosed(object sender, System.EventArgs e)
        {
            SettingsSerializer.Current.Save(this);
        }

        public string UniqueName
        {
            get
            {
                return "Object properties view dialog";
            }
        }

        /// <summary>
        /// Adds no defaults; SavedState stays at whatever the window already has when nothing is
        /// stored.
        /// </summary>
        public void FillDefaultValues(System.Collections.Generic.Dictionary<string, object> defaultValuesByName)
        {
        }

        /// <summary>
        /// Returns false for any stored value and version, and changes nothing.
        /// </summary>
        public bool Convert(ref object value, int version)
        {
            return false;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
