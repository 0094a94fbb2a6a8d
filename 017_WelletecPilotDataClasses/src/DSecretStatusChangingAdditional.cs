/*
 * Protobuf payload holding the secret flag's value after a change.
 */
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class DSecretStatusChangingAdditional
    {
        [ProtoMember(1)] public bool NewIsSecret { get; set; }
    }
}
