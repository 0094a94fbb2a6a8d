/*
 * Packs a map from Guid to lists of mesh properties into one byte buffer of exact size and reads
 * it back. Serialize first asks MeasureSerializationLength for the total size. It then writes the
 * entry count and, for each entry, the key, the list count and each item's color and placement
 * array, passing one shared offset through SerializerUtils. Deserialize reads the same fields in
 * the same order, so both methods and the size calculation must be changed together.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.BimUtils.Serialization
{
    public static class MeshPropertiesSerializer
    {
        public static byte[] Serialize(Dictionary<Guid, List<MeshProperties>> properties)
        {
            if (properties == null)
                return null;

            var offset = 0;
            // If the measured size differed from what the writes below use, they would either run
            // past the buffer end or leave unused bytes at the end.
            var bytes = new byte[MeasureSerializationLength(properties)];
            SerializerUtils.WriteInt(bytes, properties.Count, ref offset);
            foreach (var propertyPair in properties)
            {
                SerializerUtils.WriteGuid(bytes, propertyPair.Key, ref offset);

                SerializerUtils.WriteInt(bytes, propertyPair.Value.Count, ref offset);

                foreach (var meshProperties in propertyPair.Value)
                {
                    SerializerUtils.WriteUint(bytes, meshProperties.MeshColor, ref offset);
                    SerializerUtils.WriteDoubleArray(bytes, meshProperties.MeshPlacement, ref offset);
                }
            }
            return bytes;
        }

        public static Dictionary<Guid, List<MeshProperties>> Deserialize(byte[] bytes)
        {
            // A null buffer gives an empty map here, while Serialize turns a null map into null,
            // so a null map does not come back as null after a round trip.
            if (bytes == null) return new Dictionary<Guid, List<MeshProperties>>();
            var offset = 0;

            var count = SerializerUtils.ReadInt(bytes, ref offset);
            var result = new Dictionary<Guid, List<MeshProperties>>(count);
            for (var i = 0; i < count; i++)
            {
                var id = SerializerUtils.ReadGuid(bytes, ref offset);

                var meshCount = SerializerUtils.ReadInt(bytes, ref offset);
                var properties = new List<MeshProperties>(meshCount);

                for (var j = 0; j < meshCount; j++)
                {
                    var modelProperties = new MeshProperties
                    {
                        MeshColor = SerializerUtils.ReadUint(bytes, ref offset),
                        MeshPlacement = SerializerUtils.ReadDoubleArray(bytes, ref offset)
                    };
                    
                    properties.Add(modelProperties);
                }

                // The indexer assignment means a key repeated in the data replaces the earlier
                // list instead of throwing.
                result[id] = properties;
            }

            return result;
        }

        private static int MeasureSerializationLength(Dictionary<Guid, List<MeshProperties>> value)
        {
            // Four bytes cover the entry count. For example, one key holding one item with a
            // 16-value placement needs 4 + (16 + 4) + (4 + 4 + 128) = 160 bytes.
            var bytes = 4; 
            foreach (var pair in value)
            {
                bytes += 16 + 4; // guid + count

                foreach (var p in pair.Value)
                {   
                    bytes += 4; // MeshColor
                    bytes += 4; // MeshPlacement.Length
                    bytes += 8 * p.MeshPlacement.Length; // MeshPlacement
                }
            }

            return bytes;
        }
    }
}
