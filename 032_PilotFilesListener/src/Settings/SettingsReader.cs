/*
 * Loads and stores ListenerSettings as XML at
 * SpecialDirectoryProvider.CadFarmConnectorSettingsFilename; Read returns null when the file is
 * absent.
 */
using System.IO;
using System.Xml.Serialization;

namespace PilotFilesListener.Settings
{
    public static class SettingsReader
    {
        public static ListenerSettings Read()
        {
            var serializer = new XmlSerializer(typeof(ListenerSettings));

            if (File.Exists(SpecialDirectoryProvider.CadFarmConnectorSettingsFilename))
            {
                var reader = new StreamReader(SpecialDirectoryProvider.CadFarmConnectorSettingsFilename);
                var result = (ListenerSettings)serializer.Deserialize(reader);
                reader.Close();
                return result;
            }

            return null;
        }

        public static void Save(ListenerSettings settings)
        {
            // Save always overwrites ChunkSize with 1048576 (1 MiB) before writing, so a value set
            // by the caller is not kept.
            AddRules(settings);
            var serializer = new XmlSerializer(typeof(ListenerSettings));
            // CreateDirectory does nothing if the folder exists, and File.Create then truncates
            // any existing file.
            Directory.CreateDirectory(SpecialDirectoryProvider.CadFarmConnectorFolderPath);
            using (var writer = File.Create(SpecialDirectoryProvider.CadFarmConnectorSettingsFilename))
            {
                serializer.Serialize(writer, settings);
                writer.Close();
            }
        }

        private static void AddRules(ListenerSettings settings)
        {
            settings.ChunkSize = 1048576;
        }
    }
}
