/*
 * Protobuf header naming the interface and method to call, the argument count, and which argument
 * positions were null and so not sent.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace Welletec.Pilot.Transport
{
    [ProtoContract]
    public class MarshallingMessage
    {
        [ProtoMember(1)]
        public string Interface { get; set; }

        [ProtoMember(2)]
        public string Method { get; set; }

        [ProtoMember(3)]
        public int ParamCount { get; set; }

        [ProtoMember(4)]
        public List<int> NullParamIndices { get; } = new List<int>();
    }
}
