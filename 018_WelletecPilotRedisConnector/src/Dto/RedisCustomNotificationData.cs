/*
 * Protobuf-net message for a named custom notification whose content is an opaque byte array; the
 * parameterless constructor is kept for deserialization.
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

        public RedisCustomNotificationData() { }

        public RedisCustomNotificationData(string name, byte[] data)
        {
            Name = name;
            Data = data;
        }
    }

}
