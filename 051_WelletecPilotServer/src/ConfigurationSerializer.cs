/*
 * Loads and saves the Configuration graph as XML at one file path, with a lock so that calls on
 * the same instance do not overlap. Saving writes a temporary file first and then swaps it in.
 * Loading returns a default Configuration when the file does not exist.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server
{
    public class ConfigurationSerializer
    {
        private readonly string _filePath;
        private readonly object _locker = new object();
        /// <summary>
        /// Extra types passed to XmlSerializer along with Configuration.
        /// </summary>
        private readonly Type[] _types = new[]
        {
            typeof (Configuration), typeof(ServerParamaters), typeof(DatabaseParameters), typeof(ServerAdministrator),  typeof(FileArchiveParameters),
            typeof(TextSearchServer), typeof(LdapServer)
        };

        public ConfigurationSerializer(string filePath)
        {
            _filePath = filePath;
        }

        public void Serialize(Configuration configuration)
        {
            lock (_locker)
            {
                var tempPath = _filePath + ".tmp";
                var bakPath = _filePath + ".bak";
                var serializer = new XmlSerializer(typeof(Configuration), _types);
                // File.Create overwrites any .tmp file left over from an earlier save.
                using (var file = File.Create(tempPath))
                {
                    serializer.Serialize(file, configuration);
                }

                if (File.Exists(_filePath))
                {
                    // File.Replace swaps in the new file and keeps the old contents as .bak, which
                    // is then deleted. A serialization failure throws before this point, so the
                    // target file is not left half-written.
                    File.Replace(tempPath, _filePath, bakPath);
                    File.Delete(bakPath);
                }
                else
                {
                    // With no existing file there is nothing to back up, so the temporary file is
                    // simply renamed.
                    File.Move(tempPath, _filePath);
                }
            }
        }

        public Configuration Deserialize()
        {
            lock (_locker)
            {
                if (!File.Exists(_filePath))
                    return new Configuration();

                var serializer = new XmlSerializer(typeof(Configuration), _types);
                TextReader reader = new StreamReader(_filePath);
                var configuration = (Configuration)serializer.Deserialize(reader);
                reader.Close();
                return configuration;
            }
        }
    }
}
