using System.IO;
using System.Linq;
using Newtonsoft.Json;
using StackExchange.Redis;

namespace Welletec.Pilot.RedisConnector
{
    /// <summary>
    /// Converts items to the values kept in Redis and back: protobuf bytes for channels and
    /// streams, JSON text for plain fields.
    /// </summary>
    public static class RedisValueExtensions
    {
        public static RedisValue ConvertItemToProto<T>(this T item)
        {
            using (var stream = new MemoryStream())
            {
                Common.ProtoSerializer.Serialize(stream, item);
                return stream.ToArray();
            }
        }

        public static T ParseProtoResult<T>(this RedisValue value)
        {
            using (var stream = new MemoryStream((byte[])value))
            {
                return Common.ProtoSerializer.Deserialize<T>(stream);
            }
        }

        /// <summary>
        /// Stream entries are written with a single field, so the item is read from the first one.
        /// </summary>
        public static T ParseProtoResult<T>(this StreamEntry entry)
        {
            return entry.Values.First().Value.ParseProtoResult<T>();
        }

        public static RedisValue ConvertItemToJson<T>(this T item)
        {
            return JsonConvert.SerializeObject(item);
        }

        public static T ParseJsonResult<T>(this RedisValue value)
        {
            return JsonConvert.DeserializeObject<T>(value);
        }
    }
}
