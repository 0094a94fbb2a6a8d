/*
 * Loads a Configuration from an XML file once, at construction, and writes it back on Save with
 * XmlSerializer. Callers change the object returned by Configuration and then call Save. A missing
 * file yields a default Configuration, and a lock per instance keeps reads and writes from
 * overlapping.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Welletec.Pilot.Server
{
    public class ServerSettings
    {
        private readonly string _filename;
        private readonly Configuration _configuration;

        private readonly object _locker = new object();
        /// <summary>
        /// Extra types passed to XmlSerializer so that the nested parameter objects inside
        /// Configuration serialize and deserialize.
        /// </summary>
        private readonly Type[] _types = new[]
        {
            typeof(Configuration), typeof(ServerParamaters), typeof(DatabaseParameters),
            typeof(ServerAdministrator), typeof(FileArchiveParameters), typeof(TextSearchServer), typeof(LdapServer)
        };

        public ServerSettings(string filename)
        {
            _filename = filename ?? throw new ArgumentNullException(nameof(filename));
            _configuration = Deserialize();
        }

        public Configuration Configuration => _configuration;

        public void Save()
        {
            Serialize(_configuration);
        }

        private void Serialize(Configuration obj)
        {
            lock (_locker)
            {
                var serializer = new XmlSerializer(typeof(Configuration), _types);
                // File.Create overwrites any existing file, so each Save replaces the whole
                // document.
                using (var f = File.Create(_filename))
                {
                    serializer.Serialize(f, obj);
                }
            }
        }

        private Configuration Deserialize()
        {
            lock (_locker)
            {
                if (!File.Exists(_filename))
                    return new Configuration();

                var serializer = new XmlSerializer(typeof(Configuration), _types);                
                var reader = new StreamReader(_filename);
                var cfg = (Configuration)serializer.Deserialize(reader);
                reader.Close();
                return cfg;
            }
        }
    }

    public class FileArchiveParameters
    {
        /// <summary>
        /// XmlSerializer calls this constructor and then sets only the attributes present, so a
        /// missing Folder or Id keeps these defaults and IsWritable stays false; DatabaseUpdater
        /// builds a FileArchive from the first entry's Folder and Id.
        /// </summary>
        public FileArchiveParameters()
        {
            Folder = string.Empty;
            Id = Guid.Empty;
        }

        [XmlAttribute]
        public string Folder { get; set; }
        [XmlAttribute]
        public Guid Id { get; set; }
        [XmlAttribute]
        public bool IsWritable { get; set; }
    }
}
