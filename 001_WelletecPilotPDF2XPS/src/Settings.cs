/*
 * Keeps two boolean flags in an XML file under the user's application data folder and exposes them
 * with change notification. The constructor loads the file once. Each property set writes the
 * whole container back to disk and then raises PropertyChanged, which MainMenu listens for.
 * SettingsContainer is the serialized shape, with both flags defaulting to true.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Xml.Serialization;
using Caliburn.Micro;
using Welletec.Pilot.PDF2XPS.Commands;

namespace Welletec.Pilot.PDF2XPS
{
    [Export(typeof(ISettings))]
    public class Settings : PropertyChangedBase, ISettings, ISettingsContainer
    {
        private static readonly string SettingsFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Welletec", "PDF2XPS");

        private static readonly string SettingsPath = Path.Combine(
            SettingsFolder, "Settings.xml");

        private SettingsContainer _settings;

        internal Settings()
        {
            // Starting from a fresh container means a file without some elements still leaves
            // those flags true.
            _settings = new SettingsContainer();
            LoadSettings();
        }

        private void LoadSettings()
        {
            try
            {
                var settingsFileSerializer = new XmlSerializer(typeof(SettingsContainer));
                using (var settingsFile = new StreamReader(SettingsPath))
                {
                    // If the file deserializes to something other than a SettingsContainer, the
                    // defaults are kept.
                    if (settingsFileSerializer.Deserialize(settingsFile) is SettingsContainer settings)
                    {
                        _settings = settings;
                    }
                }
            }
            catch (Exception)
            {
                // After any load failure, such as no file on first run, both flags go through
                // their setters. This saves the file and raises notifications during construction.
                IsEnabled = true;
                IsNeedToUseLicense = true;
            }
        }

        private void SaveSettings()
        {
            Directory.CreateDirectory(SettingsFolder);

            var settingsFileSerializer = new XmlSerializer(typeof(SettingsContainer));
            // FileMode.Create truncates an existing file, and any I/O exception propagates to the
            // code that set the property.
            using (var settingsFile = new FileStream(
                SettingsPath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
            {
                settingsFileSerializer.Serialize(settingsFile, _settings);
            }
        }

        public bool IsEnabled
        {
            get { return _settings.IsEnabled; }
            // Saves and notifies even when the new value equals the old one.
            set
            { 
                _settings.IsEnabled = value;
                SaveSettings();
                NotifyOfPropertyChange(nameof(IsEnabled));
            }
        }

        public bool IsNeedToUseLicense
        {
            get { return _settings.IsNeedToUseLicense; }
            set
            {
                _settings.IsNeedToUseLicense = value;
                SaveSettings();
                NotifyOfPropertyChange(nameof(IsNeedToUseLicense));
            }
        }
    }
    
    /// <summary>
    /// A public type with a parameterless constructor and settable properties, as XmlSerializer
    /// needs. Elements missing from the file keep the initializer value true.
    /// </summary>
    public class SettingsContainer : ISettingsContainer
    {
        public bool IsEnabled { get; set; } = true;
        public bool IsNeedToUseLicense { get; set; } = true;
    }
}
