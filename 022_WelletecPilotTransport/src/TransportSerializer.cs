/*
 * Shared protobuf model plus helpers that write and read objects as Base128 length-prefixed
 * records with field number 0, so several values can follow one another in one stream. The model
 * keeps DateTime kinds and allows parseable types. Model is a public mutable static, and
 * CachedMethodInfo adds generic collection types to it.
 */
using System.IO;
using ProtoBuf;
using ProtoBuf.Meta;

namespace Welletec.Pilot.Transport
{
    public static class TransportSerializer
    {
        public static RuntimeTypeModel Model = CreateModel();

        public static void Serialize(Stream stream, object instance)
        {
            // Null writes nothing, so readers must know null positions from elsewhere, as
            // Unmarshaller does through NullParamIndices.
            if (instance == null)
                return;
            Model.SerializeWithLengthPrefix(stream, instance, instance.GetType(), PrefixStyle.Base128, 0);
        }

        public static object Deserialize(byte[] bytes, System.Type type)
        {
            using (var ms = new MemoryStream(bytes))
            {
                return Deserialize(ms, type);
            }
        }

        public static object Deserialize(Stream stream, System.Type type)
        {
            return Model.DeserializeWithLengthPrefix(stream, null, type, PrefixStyle.Base128, 0);
        }

        public static T Deserialize<T>(Stream stream)
        {
            return (T)Model.DeserializeWithLengthPrefix(stream, null, typeof(T), PrefixStyle.Base128, 0);
        }

        private static RuntimeTypeModel CreateModel()
        {
            var m = RuntimeTypeModel.Create();
            m.IncludeDateTimeKind = true;
            m.AllowParseableTypes = true;
            return m;
        }
    }
}
