/*
 * Holds a single shared protobuf-net runtime model that keeps DateTime kinds, and uses it to write
 * and read objects as Base128 length-prefixed messages. Because each message carries its own
 * length, several can be written one after another to one stream and read back in the same order.
 */
using System.IO;
using ProtoBuf;
using ProtoBuf.Meta;

namespace Welletec.Pilot.Transport
{
    internal static class ProtoSerializer
    {
        private sealed class Singleton
        {
            private Singleton() { }
            private static RuntimeTypeModel CreateModel()
            {
                var instance = RuntimeTypeModel.Create();
                // Puts DateTime.Kind on the wire, so a UTC or local value is read back with the
                // same kind instead of Unspecified.
                instance.IncludeDateTimeKind = true;
                return instance;
            }
            internal static readonly RuntimeTypeModel Value = CreateModel();
        }

        public static RuntimeTypeModel Model { get { return Singleton.Value; } }

        public static void Serialize(Stream stream, object instance)
        {
            // The object's runtime type is used, so a null instance throws here.
            Model.SerializeWithLengthPrefix(stream, instance, instance.GetType(), PrefixStyle.Base128, 0);
        }

        /// <summary>
        /// Only the first message in the array is read, and any bytes after it are ignored.
        /// </summary>
        public static object Deserialize(byte[] bytes, System.Type type)
        {
            using (var m = new MemoryStream(bytes))
            {
                return Deserialize(m, type);
            }
        }

        public static object Deserialize(Stream stream, System.Type type)
        {
            // Passing null as the existing value makes the model build a new instance of type
            // instead of merging into one.
            return Model.DeserializeWithLengthPrefix(stream, null, type, PrefixStyle.Base128, 0);
        }

        public static T Deserialize<T>(Stream stream)
        {
            return (T)Model.DeserializeWithLengthPrefix(stream, null, typeof(T), PrefixStyle.Base128, 0);
        }
    }
}
