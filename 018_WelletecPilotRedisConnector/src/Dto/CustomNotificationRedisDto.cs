/*
 * Protobuf contract pairing a name with raw bytes; Name is wire field 1 and Data field 3, so
 * changing either number breaks decoding of existing messages.
 */
using ProtoBuf;

namespace Welletec.Pilot.RedisConnector.Dto
{
    [ProtoContract]
    public class CustomNotificationRedisDto
    {
        [ProtoMember(1)]
        public string Name { get; set; }
        [ProtoMember(3)]
        public byte[] Data { get; set; }
        public CustomNotificationRedisDto(string name, byte[] data)
        {
            Name = name;
            Data = data;
        }

        public CustomNotificationRedisDto()
        {
        }
    }
}
