/*
 * Protobuf-net contract that carries a database name, a DMessage, and a map from int keys to bool
 * values under field 3.
 */
using System.Collections.Generic;
using ProtoBuf;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.RedisConnector.Dto
{
    [ProtoContract]
    public class RedisMessageSentData
    {
        [ProtoMember(1)]
        public string DatabaseName { get; set; }

        [ProtoMember(2)]
        public DMessage Message { get; set; }

        [ProtoMember(3)]
        public Dictionary<int, bool> Members { get; set; }
    }
}
