/*
 * Generic protobuf-net envelope that tags a payload with the sending node's id.
 * RedisManagerBase.HandleRedisEvent unwraps it, drops envelopes whose SenderId equals its own
 * NodeId, and ignores a null Changeset.
 */
using System;
using ProtoBuf;

namespace Welletec.Pilot.RedisConnector.Dto
{
    [ProtoContract]
    public class RedisEventData<T>
    {
        public RedisEventData()
        {
        }

        public RedisEventData(Guid senderId, T changeset)
        {
            SenderId = senderId;
            Changeset = changeset;
        }

        [ProtoMember(1)]
        public Guid SenderId { get; set; }

        [ProtoMember(2)]
        public T Changeset { get; set; }
    }
}
