/*
 * Protobuf payload listing emoji strings for a message reaction; the constructor starts the list
 * empty.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class DMessageReactionData
    {
        public DMessageReactionData()
        {
            Emojis = new List<string>();
        }

        [ProtoMember(1)] public List<string> Emojis { get; set; }
    }
}
