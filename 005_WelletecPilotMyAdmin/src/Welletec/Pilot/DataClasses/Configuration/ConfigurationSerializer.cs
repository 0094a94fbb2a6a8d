/*
 * Saves a configuration as XML and loads one back from either XML or a binary protobuf form,
 * chosen by the file's extension. Writing always produces XML, and first rewrites in place every
 * type of kind Unknown to File in the caller's object. Reading the binary form yields only
 * metadata, wrapped in a new configuration.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Welletec.Pilot.DataClasses.Configuration
{
    public class ConfigurationSerializer : IConfigurationSerializer
    {
        public const string XML_FILE_EXTENSION = ".pilotcfx";
        public const string PROTO_FILE_EXTENSION = ".pilotcfg";

        public void Serialize(string filename, SConfiguration metadata)
        {
            var serializer = new XmlSerializer(typeof(SConfiguration));
            using (TextWriter textWriter = new StreamWriter(filename))
            {
                // Runs before serializing so the written XML holds File instead of Unknown; the
                // caller's metadata stays changed afterwards.
                NormalizeMetadata(metadata.Metadata);
                serializer.Serialize(textWriter, metadata);
            }
        }

        public SConfiguration Deserialize(string filename)
        {
            // The match is exact and case-sensitive, so "a.PILOTCFX" or any other extension,
            // including none, falls through to the binary reader.
            if (Path.GetExtension(filename) == XML_FILE_EXTENSION)
            {
                return XmlDeserialize(filename);
            }

            return ProtoDeserialize(filename);
        }

        private SConfiguration ProtoDeserialize(string filename)
        {
            using (var stream = System.IO.File.Open(filename, FileMode.Open, FileAccess.Read))
            {
                var metadata = ProtoSerializer.Deserialize<DMetadata>(stream);
                return new SConfiguration { Metadata = metadata };
            }
        }

        private SConfiguration XmlDeserialize(string filename)
        {
            var serializer = new XmlSerializer(typeof(SConfiguration));
            using (var fs = System.IO.File.Open(filename, FileMode.Open, FileAccess.Read))
            using (var reader = XmlReader.Create(fs))
            {
                return (SConfiguration)serializer.Deserialize(reader);
            }
        }

        private void NormalizeMetadata(DMetadata metadata)
        {
            foreach (var type in metadata.Types)
            {
                if (type.Kind == TypeKind.Unknown)
                {
                    type.Kind = TypeKind.File;
                }
            }
        }
    }
}
