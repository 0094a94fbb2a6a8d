/*
 * Converts objects to and from protobuf-net bytes or streams through the shared default runtime
 * model. Every stream-based call first turns on IncludeDateTimeKind so DateTime kind round-trips,
 * and the byte-array overloads wrap MemoryStream around the stream overloads.
 */
using System;
using System.IO;

namespace Welletec.Pilot.Common
{
    public class ProtoSerializer
    {
        public static void Serialize<T>(Stream destination, T instance)
        {
            // This flag lives on the process-wide default model, so it also affects other
            // protobuf-net callers.
            ProtoBuf.Meta.RuntimeTypeModel.Default.IncludeDateTimeKind = true;
            ProtoBuf.Serializer.Serialize(destination, instance);
        }

        public static byte[] Serialize<T>(T instance)
        {
            using (var stream = new MemoryStream())
            {
                Serialize(stream, instance);
                // ToArray returns only the written bytes, not the unused buffer capacity.
                return stream.ToArray();
            }
        }

        public static T Deserialize<T>(byte[] data)
        {
            using (var stream = new MemoryStream(data))
            {
                return Deserialize<T>(stream);
            }
        }

        public static T Deserialize<T>(Stream stream)
        {
            ProtoBuf.Meta.RuntimeTypeModel.Default.IncludeDateTimeKind = true;
            return ProtoBuf.Serializer.Deserialize<T>(stream);
        }

        /// <summary>
        /// Non-generic form for targets whose type is known only at runtime.
        /// </summary>
        public static Object Deserialize(Type type, Stream source)
        {
            ProtoBuf.Meta.RuntimeTypeModel.Default.IncludeDateTimeKind = true;
            return ProtoBuf.Serializer.Deserialize(type, source);
        }
    }
}
