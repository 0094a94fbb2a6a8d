/*
 * Round-trips values through protobuf-net bytes; null input to either method throws
 * ArgumentNullException.
 */
using System;
using System.IO;
using ProtoBuf;

namespace Welletec.Pilot.RedisConnector.gRPC
{
    public sealed class RedisValueSerializer : IRedisValueSerializer
    {
        public byte[] Serialize<T>(T value)
        {
            if (value is null)
                throw new ArgumentNullException(nameof(value));

            using var stream = new MemoryStream();
            Serializer.Serialize(stream, value);
            // ToArray copies out only the bytes that were written to the stream.
            return stream.ToArray();
        }

        public T Deserialize<T>(byte[] bytes)
        {
            if (bytes is null)
                throw new ArgumentNullException(nameof(bytes));

            using var stream = new MemoryStream(bytes);
            return Serializer.Deserialize<T>(stream);
        }
    }
}
