/*
 * Writes DMetadata to a file and reads it back with protobuf-net's Serializer, closing the file
 * stream when each call ends.
 */
using System.IO;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using ProtoBuf;

namespace Welletec.Pilot.MyAdmin
{
    /// <summary>
    /// Represents strategy for metadata serialization based on protobuf library
    /// </summary>
    internal class MetadataSerialezer : IMetadataSerializer
    {
        public void Serialize(string filename, DMetadata metadata)
        {
            // File.Create overwrites an existing file.
            using (var stream = File.Create(filename))
            {
                Serializer.Serialize(stream, metadata);
            }
        }

        public DMetadata Deserialize(string filename)
        {
            // FileMode.Open throws if the file is missing.
            using (var stream = File.Open(filename, FileMode.Open, FileAccess.Read))
            {
                return Serializer.Deserialize<DMetadata>(stream);
            }
        }
    }
}
