/*
 * Converts objects to and from bytes for solid storage: protobuf with a Base128 length prefix,
 * then Deflate at the fastest level. Deserialize reverses the steps, inflating the whole buffer
 * into memory before reading one length-prefixed message.
 */
using System.IO;
using System.IO.Compression;
using ProtoBuf;

namespace Welletec.Pilot.BimServer.Process.SolidStorage
{
    internal class SolidProtoSerializer
    {
        public static byte[] Serialize<T>(T obj)
        {
            using var streamUnComp = new MemoryStream();
            using var streamComp = new MemoryStream();
            Serializer.SerializeWithLengthPrefix(streamUnComp, obj, PrefixStyle.Base128);
            var data = streamUnComp.GetBuffer();
            using (var compressionStream = new DeflateStream(streamComp, CompressionLevel.Fastest))
            {
                compressionStream.Write(data, 0, data.Length);
                compressionStream.Flush();
            }

            return streamComp.ToArray();
        }

        public static T Deserialize<T>(byte[] data)
        {
            using var streamUnComp = new MemoryStream();
            using var streamComp = new MemoryStream(data);
            using (var decompressionStream = new DeflateStream(streamComp, CompressionMode.Decompress))
            {
                decompressionStream.CopyTo(streamUnComp);
                decompressionStream.Close();

                streamUnComp.Position = 0;
                // The length prefix tells the serializer where the message ends within the
                // inflated data.
                return Serializer.DeserializeWithLengthPrefix<T>(streamUnComp, PrefixStyle.Base128);
            }
        }
    }
}
