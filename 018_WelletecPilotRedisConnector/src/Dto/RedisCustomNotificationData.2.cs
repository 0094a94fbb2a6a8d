/*
 * Protobuf-net contract that pairs a notification name with an opaque byte payload. The empty
 * constructor serves deserialization, and the other builds outgoing instances.
 */
using ProtoBuf;

namespace Welletec.Pilot.RedisConnector.Dto
{
    [ProtoContract]
    public class RedisCustomNotificationData
    {
        [ProtoMember(1)]
        public string Name { get; set; }

        [ProtoMember(2)]
        public byte[] Data { get; set; }

        public RedisCustomNotificationData()
        {
        }

        public RedisCustomNotificationData(string name, byte[] data)
        {
            Name = name;
            Data = data;
        }
    }
}
