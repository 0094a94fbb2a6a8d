/*
 * Protobuf-serializable message carrying a database's old and new names, tags 1 and 2.
 */
using ProtoBuf;

namespace Welletec.Pilot.RedisConnector
{
    [ProtoContract]
    public class DatabaseRenamedNotification
    {
        [ProtoMember(1)]
        public string OldName { get; set; }

        [ProtoMember(2)]
        public string NewName { get; set; }
    }
}
