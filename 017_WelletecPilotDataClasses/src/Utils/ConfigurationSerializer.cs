/*
 * Writes configurations as XML and reads them back from XML or protobuf, choosing the reader by
 * file extension. Serialize writes only XML through XmlSerializer, after rewriting Service type
 * kinds to System. Deserialize reads XML only for the .pilotcfx extension and treats any other
 * name as a protobuf DMetadata stream, which it wraps in a new SConfiguration.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.DataClasses.Utils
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
                // Rewrites the caller's metadata in place, so Service kinds stay System after
                // Serialize returns.
                NormalizeMetadata(metadata.Metadata);
                serializer.Serialize(textWriter, metadata);
            }
        }

        public SConfiguration Deserialize(string filename)
        {
            // The comparison is exact and case-sensitive, so "a.PILOTCFX" or a name with no
            // extension goes to the protobuf reader.
            if (Path.GetExtension(filename) == XML_FILE_EXTENSION)
                return XmlDeserialize(filename);
            return ProtoDeserialize(filename);
        }

        private SConfiguration ProtoDeserialize(string filename)
        {
            // FileShare.Read lets other readers open the file while it is being read here.
            using (var file = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // The protobuf file holds a bare DMetadata, not a whole SConfiguration, hence the
                // wrapping below.
                var metadata = ProtoSerializer.Deserialize<DMetadata>(file);
                return new SConfiguration { Metadata = metadata };
            }
        }

        private SConfiguration XmlDeserialize(string filename)
        {
            var serializer = new XmlSerializer(typeof(SConfiguration));
            using (var fileStream = File.Open(filename, FileMode.Open, FileAccess.Read))
            using (var reader = XmlReader.Create(fileStream))
                return (SConfiguration)serializer.Deserialize(reader);
        }

        private void NormalizeMetadata(DMetadata metadata)
        {
            foreach (var type in metadata.Types)
            {
                if (type.Kind == TypeKind.Service)   //for backward compatibility
                    type.Kind = TypeKind.System;
            }
        }
    }
}
