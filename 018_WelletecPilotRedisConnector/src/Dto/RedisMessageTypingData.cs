/*
 * Protobuf-net message about a person typing in a chat: database name, chat Guid, the typing
 * person's integer id and a list of recipient person ids.
 */
using System;
using System.Collections.Generic;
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

        public RedisMessageTypingData() { }
    }
}
