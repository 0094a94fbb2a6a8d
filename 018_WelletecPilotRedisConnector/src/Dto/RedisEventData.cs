/*
 * Generic protobuf-net envelope pairing a sender Guid with a changeset payload of any type T,
 * which protobuf-net must itself be able to serialize.
 */
using System;
using System.Collections.Immutable;
using Welletec.Pilot.DataClasses;
using ProtoBuf;

namespace Welletec.Pilot.RedisConnector.Dto
{
    [ProtoContract]
    public class RedisEventData<T>
    {
        [ProtoMember(1)]
        public Guid SenderId { get; set; }

        [ProtoMember(2)]
        public T Changeset { get; set; }

        public RedisEventData() { }
        public RedisEventData(Guid senderId, T changeset)
        {
            SenderId = senderId;
            Changeset = changeset;
        }
    }
}
