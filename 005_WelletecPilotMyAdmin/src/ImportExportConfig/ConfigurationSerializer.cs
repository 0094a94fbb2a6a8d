/*
 * Writes configurations as XML and reads them back from either XML or the ProtoSerializer binary
 * format, choosing by file extension. Serialize always produces XML and first rewrites undefined
 * type kinds in the metadata. Deserialize sends only ".pilotcfx" files to the XML reader and every
 * other file to the binary reader.
 */
using System.IO;
using System.Xml.Serialization;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.MyAdmin.ImportExportConfig
{
    internal class ConfigurationSerializer : IConfigurationSerializer
    {
        public const string XML_FILE_EXTENSION = ".pilotcfx";
        public const string PROTO_FILE_EXTENSION = ".pilotcfg";

        public void Serialize(string filename, SConfiguration metadata)
        {
            var serializer = new XmlSerializer(typeof(SConfiguration));
            using (TextWriter writer = new StreamWriter(filename))
            {
                // Normalizes the caller's object in place, so after saving, the in-memory metadata
                // also shows Main wherever Kind was Undefined.
                NormalizeMetadata(metadata.Metadata);
                serializer.Serialize(writer, metadata);
            }
        }

        public SConfiguration Deserialize(string filename)
        {
            // The comparison is exact and case-sensitive, so "a.PILOTCFX", a file with no
            // extension and ".pilotcfg" all take the binary path.
            if (Path.GetExtension(filename) == XML_FILE_EXTENSION)
            {
                return XmlDeserialize(filename);
            }
            return ProtoDeserialize(filename);
        }

        private SConfiguration ProtoDeserialize(string filename)
        {
            using (var fileStream = File.Open(filename, FileMode.Open, FileAccess.Read))
            {
                var metadata = ProtoSerializer.Deserialize<DMetadata>(fileStream);
                // The binary format holds only metadata, so every other SConfiguration member
                // keeps its default value.
                return new SConfiguration { Metadata = metadata };
            }
        }

        private SConfiguration XmlDeserialize(string filename)
        {
            var serializer = new XmlSerializer(typeof(SConfiguration));
            using (var stream = File.Open(filename, FileMode.Open, FileAccess.Read))
            using (var reader = System.Xml.XmlReader.Create(stream))
                return (SConfiguration)serializer.Deserialize(reader);
        }

        private void NormalizeMetadata(DMetadata metadata)
        {
            foreach (var type in metadata.Types)
            {
                if (type.Kind == TypeKind.Undefined)
                {
                    type.Kind = TypeKind.Main;
                }
            }
        }
    }
}
