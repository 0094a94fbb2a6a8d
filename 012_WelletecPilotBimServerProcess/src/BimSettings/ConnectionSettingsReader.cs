/*
 * Loads and stores the server connection settings as XML in settings.xml inside the BIM server
 * directory, through one shared XmlSerializer for the Settings type. Read returns null when the
 * file is absent, and Save creates or overwrites the file.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Welletec.Pilot.Common.Connection;

namespace Welletec.Pilot.BimServer.Process.BimSettings
{
    [Serializable]
    public class Settings
    {
        public static readonly XmlSerializer Serializer = new XmlSerializer(typeof(Settings));

        public Settings()
        {
            // Filling ConnectionParams here means a freshly built Settings never holds a null
            // connection block.
            ConnectionParams = new ServerConnectionParams();
        }

        public ServerConnectionParams ConnectionParams { get; set; }
        public int Version;
    }

    public class ServerConnectionParams : ConnectionParams
    {
        public ServerConnectionParams()
        {

        }
    }

    public static class ConnectionSettingsReader
    {
        const string SettingsName = "settings.xml";

        public static string GetSettingsPath()
        {
            return Path.Combine(ProcessUtils.Instance.GetBimServerDirectory() ,SettingsName);
        }

        public static Settings Read()
        {
            var path = GetSettingsPath();
            if (File.Exists(path))
            {
                var reader = new StreamReader(path);
                var result = (Settings)Settings.Serializer.Deserialize(reader);
                reader.Close();
                return result;
            }
            // A missing file gives null rather than defaults, so callers must handle that case.
            return null;
        }

        public static void Save(Settings settings)
        {
            // File.Create truncates an existing file, so each save replaces the whole previous
            // content.
            using (var stream = File.Create(GetSettingsPath()))
            {
                Settings.Serializer.Serialize(stream, settings);
                stream.Close();
            }
        }
    }
}
