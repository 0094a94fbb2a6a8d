/*
 * Protobuf messages tagged with a database name. TypingMessageRedisDto pairs a chat id and a
 * person id with a list of recipient ids, and MessageRedisDto carries a DMessage with a map from
 * int keys to bool flags.
 */
using Welletec.Pilot.DataClasses;
using ProtoBuf;
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.RedisConnector.Dto
{
    [ProtoContract]
    public class TypingMessageRedisDto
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

    [ProtoContract]
    public class MessageRedisDto
    {
        [ProtoMember(1)]
        public string DatabaseName { get; set; }
        [ProtoMember(2)]
        public DMessage Message { get; set; }
        [ProtoMember(3)]
        public Dictionary<int, bool> Members { get; set; }
    }
}
