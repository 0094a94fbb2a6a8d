/*
 * Protobuf-contract status numbered from 1, so zero matches no member.
 */
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public enum ActivityStatus
    {
        Active = 1,
        Vacation = 2,
        Dismissed = 3
    }
}
