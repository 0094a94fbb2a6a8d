/*
 * Reads and writes service settings as XML at the path given by the filename provider, and creates
 * a default file on first use. GetSettings tries to read first. When no file exists, it builds
 * defaults, saves them and returns them. Reads and saves share one lock object, so within one
 * instance a read never overlaps a save.
 */
using System.IO;
using Welletec.Pilot.BimUtils.SettingsData;

namespace Welletec.Pilot.BimServer.Process.BimSettings
{
    internal class ServiceSettingsProvider : IServiceSettingsProvider
    {
        private readonly ISettingsFilenameProvider _settingsFilenameProvider;
        private readonly object _lock = new object();

        public ServiceSettingsProvider(ISettingsFilenameProvider settingsFilenameProvider)
        {
            _settingsFilenameProvider = settingsFilenameProvider;
        }

        public ServiceSettings GetSettings()
        {
            var settings = Read(_settingsFilenameProvider.ServiceSettingsFilename);
            if (settings != null)
                return settings;
            // Defaults are written at once, so the next call reads them from the file instead of
            // rebuilding them.
            settings = new ServiceSettings().ToDefault();
            SaveSettings(settings);
            return settings;
        }

        public void SaveSettings(ServiceSettings settings)
        {
            Save(settings, _settingsFilenameProvider.ServiceSettingsFilename);
        }

        private ServiceSettings Read(string settingsFilename)
        {
            lock(_lock)
            {
                // A missing file returns null, which GetSettings treats as the signal to write
                // defaults.
                if (!File.Exists(settingsFilename))
                    return null;
                var reader = new StreamReader(settingsFilename);

                var result = (ServiceSettings)ServiceSettings.Serializer.Deserialize(reader);
                reader.Close();
                return result;
            }
        }

        private void Save(ServiceSettings settings, string settingsFilename)
        {
            // File.Create truncates any existing file before the new XML is written.
            lock(_lock)
                using (var stream = File.Create(settingsFilename))
                {
                    ServiceSettings.Serializer.Serialize(stream, settings);
                    stream.Close();
                }
        }
    }
}
