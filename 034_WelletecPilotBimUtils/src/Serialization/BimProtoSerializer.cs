/*
 * Turns a protobuf-net contract object into LZ4-pickled bytes and back. Serialize writes protobuf
 * and then pickles it, and Deserialize unpickles before parsing, so data must pass through both
 * methods as a pair.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using K4os.Compression.LZ4;
using ProtoBuf;

namespace Welletec.Pilot.BimUtils.Serialization
{
    public class BimProtoSerializer
    {
        public static byte[] Serialize<T>(T obj)
        {
            using var rawData = new MemoryStream();
            Serializer.Serialize(rawData, obj);
            return LZ4Pickler.Pickle(rawData.ToArray());
        }

        public static T Deserialize<T>(byte[] data)
        {

            // A null buffer gives default(T), which is null for reference types, instead of an
            // exception.
            if (data == null)
                return default;

            var pickled = LZ4Pickler.Unpickle(data);
            using var rawData = new MemoryStream(pickled);
            return Serializer.Deserialize<T>(rawData);
        }
    }
}
