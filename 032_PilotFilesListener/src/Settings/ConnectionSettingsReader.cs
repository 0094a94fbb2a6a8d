/*
 * Reads and writes ConnectionParams as XML in settings.xml under
 * CommonApplicationData\WELLETEC\CadFarmApp, the same path SettingsReader uses for
 * ListenerSettings. Resolving the path creates the folder when it is missing.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Welletec.Pilot.Common.Connection;


namespace PilotFilesListener.Settings
{
    public class ConnectionSettingsReader
    {
        public const string APP_NAME = "CadFarmApp";
        private const string SettingsName = "settings.xml";

        private static string GetSettingsPath() => Path.Combine(GetCadFarmDirectory(), SettingsName);

        public static ConnectionParams Read()
        {
            var serializer = new XmlSerializer(typeof(ConnectionParams));

            var path = GetSettingsPath();

            // A missing file yields null, not an empty ConnectionParams.
            if (File.Exists(path))
            {
                var reader = new StreamReader(path);
                var result = (ConnectionParams)serializer.Deserialize(reader);
                reader.Close();
                return  result;
            }

            return null;
        }

        public static void Save(ConnectionParams settings)
        {
            var serializer = new XmlSerializer(typeof(ConnectionParams));
            var path = GetSettingsPath();
            // File.Create truncates any existing file, so Save replaces the whole document.
            using (var writer = File.Create(path))
            {
                serializer.Serialize(writer, settings);
                writer.Close();
            }
        }

        private static string GetCadFarmDirectory()
        {
            // Built from APP_NAME, the same folder that Logger puts its Logs under.
            string directoryPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "WELLETEC", APP_NAME);
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }

            return directoryPath;
        }
    }
}
