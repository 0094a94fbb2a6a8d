/*
 * Code-behind for the save-as-image dialog that keeps the user's quality, folder, format and
 * extract-originals choices between sessions. Each persisted property reads and writes its control
 * directly, so restoring settings sets those controls. Settings are restored on Loaded and saved
 * on Unloaded and when dispatcher shutdown starts. FillDefaultValues adds nothing and Convert
 * always returns false, so stored values are used as they are.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Tools;

namespace Welletec.Pilot.Client.Dialogs.SaveFileDialog
{
    public partial class SaveAsImageDialogView : ISupportSettingsSerialization
    {
        [SerializableSetting]
        public string SelectedQuality
        {
            get { return qualityComboBox.SelectedItem as string; }
            set { qualityComboBox.SelectedItem = value; }
        }

        [SerializableSetting]
        public string SelectedPath
        {
            get { return folderPathTextBox.Text; }
            set
            {
                // A saved folder that no longer exists is ignored, and the box keeps its current
                // text.
                if(System.IO.Directory.Exists(value))    
                    folderPathTextBox.Text = value;
            }
        }

        [SerializableSetting]
        public string SelectedFormat
        {
            get { return formatCombobox.SelectedItem.ToString(); }
            set { formatCombobox.SelectedItem = value; }
        }

        [SerializableSetting]
        public bool ExtractOriginalImages
        {
            get
            {
                // IsChecked is null in the indeterminate state, which is read as false.
                if (extractImageCheckBox.IsChecked != null) return extractImageCheckBox.IsChecked.Value;
                return false;
            }
            set { extractImageCheckBox.IsChecked = value; }
        }

        public SaveAsImageDialogView()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            // Saves at shutdown start too, covering exit while the dialog is still loaded.
            WeakEvents.SubscribeShutdownStarted(Dispatcher, this, o => o.SaveState());
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            SettingsSerializer.Current.Restore(this);
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            SettingsSerializer.Current.Save(this);
        }

        private void SaveState()
        {
            SettingsSerializer.Current.Save(this);
        }
        public string UniqueName { get { return "Save As Image Dialog"; } }
        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {

        }

        [SuppressMessage("ReSharper", "FlagArgument")]
        public bool Convert(ref object value, int version)
        {
            return false;
        }
    }
}
