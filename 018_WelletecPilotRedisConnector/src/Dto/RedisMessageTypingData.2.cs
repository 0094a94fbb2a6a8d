/*
 * Protobuf-net contract with a database name, a chat id, a person id and a list of recipient ids,
 * numbered 1 to 4 on the wire.
 */
using System.Collections.Generic;
using System;
using ProtoBuf;

namespace Welletec.Pilot.RedisConnector.Dto
{
    [ProtoContract]
    public class RedisMessageTypingData
    {
        [ProtoMember(1)]
        public string DatabaseName { get; set; }

        [ProtoMember(2)]
        public Guid ChatId { get; set; }

        [ProtoMember(3)]
        public int PersonId { get; set; }

        [ProtoMember(4)]
        public List<int> RecipientIdsList { get; set; }
    }
}
