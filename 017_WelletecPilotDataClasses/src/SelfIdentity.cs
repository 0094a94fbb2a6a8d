/*
 * Protobuf message carrying a single string identifier.
 */
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class SelfIdentity
    {
        [ProtoMember(1)] public string Id { get; set; }
    }
}
