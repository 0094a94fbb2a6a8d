/*
 * Protobuf-serializable message naming a detached database by DbName alone.
 */
using ProtoBuf;

namespace Welletec.Pilot.RedisConnector
{
    [ProtoContract]
    public class DatabaseDetachedNotification
    {
        [ProtoMember(1)]
        public string DbName { get; set; }
    }
}
